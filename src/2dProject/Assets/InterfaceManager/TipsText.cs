using System.Collections.Generic;

// The tips shown while a battle loads. Their texts are the localized entries TipsText_1, TipsText_2, ...
// (read again by Init after a language change); a tip without conditions may be shown anywhere.
public static class TipsText
{
	private const int _MaxTips = 200;

	public static sTipsInfo[] _data;

	static TipsText()
	{
		Init();
	}

	public static void Init()
	{
		List<sTipsInfo> list = new List<sTipsInfo>();
		for (int i = 1; i <= _MaxTips; i++) {
			string key = "TipsText_" + i;
			string text = Text.Get(key);
			if (string.IsNullOrEmpty(text) || text == key) {
				break;
			}
			list.Add(NewTips(key));
		}
		if (list.Count == 0) {
			list.Add(NewTips("TipsText_1"));
		}
		_data = list.ToArray();
	}

	private static sTipsInfo NewTips(string key)
	{
		sTipsInfo info = new sTipsInfo();
		info.text = key;
		info.eneset = new int[0];
		info.town = new int[0];
		info.area = new int[0];
		info.disp_block = new int[0];
		return info;
	}
}
