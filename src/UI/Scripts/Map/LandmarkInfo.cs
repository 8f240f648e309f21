/// <summary>
/// Plain data holders; nothing here checks ids or coordinates.
/// </summary>
public class LandmarkInfo
{
	public int placeid;		//[RM]プレイスID
	public float xpos;		//[RM]Ｘ座標
	public float ypos;		//[RM]Ｙ座標
}

public class PathInfo
{
	public int fromid;		//[RM]起点プレイスＩＤ
	public int toid;		//[RM]終点プレイスＩＤ
	public float dist;		//[RM]離れている距離
	public float rot;		//[RM]回転
}
