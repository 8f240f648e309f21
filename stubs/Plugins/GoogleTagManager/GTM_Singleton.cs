// Stand-in for GTM_Singleton<T> (Google Tag Manager plugin): the one shared instance of T.
public class GTM_Singleton<T> where T : class, new()
{
	static T s_Instance;

	public static T Instance
	{
		get { if (s_Instance == null) s_Instance = new T(); return s_Instance; }
	}
}
