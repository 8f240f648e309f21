/*
 * Parses the comma-separated text asset "Data/motionlist" once into a fixed-size array of
 * CharaMotionList objects, then looks them up by motion ID. CreateInstance must run before
 * GetCharaMotionList, because the array stays null until then.
 */
using UnityEngine;
using System.Globalization;

public class ParameterManager : ScriptableObject
{
	private static bool _isInstanceCreated = false;

	//キャラのモーション
	private static CharaMotionList[] _charaMotion = null;

	/// <summary>
	/// インスタンスの生成
	/// </summary>
	public static void CreateInstance()
	{
		if (_isInstanceCreated)
		{
			// 作成済み
			return;
		}

		//キャラのモーション
		TextAsset motionList = Resources.Load("Data/motionlist") as TextAsset;
		CreateCharaMotionList(motionList.text);

		_isInstanceCreated = true;
	}

	//キャラのモーション
	public static CharaMotionList GetCharaMotionList(int motionID)
	{
		// Linear scan that returns the first entry whose _motionID matches, or null when none
		// does.
		foreach (CharaMotionList a in _charaMotion)
		{
			if (a._motionID == motionID)
			{
				return a;
			}
		}

		return null;
	}

	//キャラのモーション
	private static void CreateCharaMotionList(string data)
	{
		int dataSize		= CharaMotionList._dataSize;
		int dataMaxNum = CharaMotionList._dataType.Length;

		_charaMotion = new CharaMotionList[dataSize];

		// ','で分割
		string[] words = data.Split(new char[] { ',' });
		int dataID		= 0;
		int objectID	= 0;

		object[] param = new object[dataMaxNum];
		// Starts at 1, so words[0] is never read; every dataMaxNum fields make one object, e.g.
		// with three field types words[1..3] build the first and words[4..6] the second.
		for (int i = 1; i < words.Length; i++)
		{
			string word = words[i];

			// 改行削除
			int newLine = word.IndexOf('\n');
			// Only a newline at the very start of a field is dropped, so a row break after a comma
			// does not reach the parsers.
			if (newLine == 0)
			{
				word = word.Substring(1);
			}

			// 変数に合わせたデータに変換
			if (CharaMotionList._dataType[dataID] == "INT")
			{
				int tmp = 0;
				bool ret = int.TryParse(word, out tmp);
				DebugUtils.Assert(ret, "Failed to Parse = " + word);
				param[dataID] = tmp;
			}
			else if (CharaMotionList._dataType[dataID] == "FLOAT")
			{
				float tmp = 0;
				// Invariant culture keeps '.' as the decimal point whatever the device locale; an
				// unparsable value leaves 0.
				float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out tmp);
				param[dataID] = tmp;
			}
			else
			{
				param[dataID] = word;
			}

			dataID++;
			if (dataID == dataMaxNum)
			{
				dataID = 0;
				_charaMotion[objectID] = ScriptableObject.CreateInstance(typeof(CharaMotionList)) as CharaMotionList;
				_charaMotion[objectID].SetData(param);
				objectID++;
			}

			// Stops once dataSize objects exist, so any extra fields are ignored.
			if (objectID == dataSize )
			{
				break;
			}
		}	
	}
}
