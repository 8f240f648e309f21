/*
 * Builds and queries a static quest table. CreateInstance loads the quest_list text asset once and
 * passes it to CreateQuestList. That method splits the text on commas, parses each field by
 * QuestList._dataType and makes one QuestList per completed row. GetQuest looks up a quest by ID
 * and GetQuestListByTown filters by _place. Both read the table, so it must be built first.
 */
using UnityEngine;
using System.Collections;

public class QuestManager : ScriptableObject
{
	static bool _isInstanceCreated = false;
	
	public static void CreateInstance()
	{
		// The flag is set only after parsing finishes, so a load that throws leaves it false and
		// the next call tries again.
		if ( _isInstanceCreated )
		{
			return;
		}

		// クエストデータベース作成
		TextAsset textdata = Resources.Load( "Data/quest_list" ) as TextAsset;
		CreateQuestList( textdata.text );

		_isInstanceCreated = true;
	}
	
	static QuestList[] _questList = null;

	// 指定したIDでクエストを取得
	public static QuestList GetQuest( int id )
	{
		if ( _questList == null )
		{
			// DebugUtils.Assert with false logs, pauses the editor and throws, so a missing table
			// or ID surfaces as an exception.
			DebugUtils.Assert( false, "_questList == null" );
			return null;
		}

		for ( int i=0; i<_questList.Length; i++ ) {
			if ( _questList[i]._id == id )
				return _questList[i];
		}

		DebugUtils.Assert( false, "QuestList(placeID = " + id + ") == null" );
		return null;
	}

	// 指定した街IDでクエストリストを取得
	public static ArrayList GetQuestListByTown( int id )
	{
		ArrayList list = new ArrayList();
		for ( int i=0; i<_questList.Length; i++ )
		{
			if ( _questList[i]._place == id )
			{
				list.Add( _questList[i] );
			}
		}
		return list;
	}

	// クエストリスト作成
	public static void CreateQuestList( string data )
	{
		int dataSize = QuestList._dataSize;
		int dataTypeLength = QuestList._dataType.Length;

		// _dataSize sets how many rows the table holds. If the text has fewer rows, the remaining
		// slots stay null.
		_questList = new QuestList[ dataSize ];
		string[] words = data.Split( ',' );
		int typecount = 0;
		int filecount = 0;

		// One buffer is reused for every row. SetData copies each element into fields, so
		// overwriting the buffer for the next row leaves entries already built unchanged.
		object[] sendData = new object[ dataTypeLength ];

		// words[0] is never parsed. With eight types, words 1 to 8 form the first row and words 9
		// to 16 the second.
		for ( int i = 1; i < words.Length; i++ )
		{
			string input = words[i];
			int pos = input.IndexOf( '\n' );
			if ( pos == 0 )
			{
				// Drops a leading newline, which a field gets when the line before it ends with a
				// comma.
				input = input.Substring( 1 );
			}
			
			if ( QuestList._dataType[typecount] == "INT" )
			{
				int value = 0;
				bool ret = int.TryParse( input, out value );
				DebugUtils.Assert( ret, "Failed to Parse = " + input );
				sendData[typecount] = value;					// 一応型確認可能な方法でパース
			}
			else if ( QuestList._dataType[typecount] == "FLOAT" )
			{
				float value = 0f;
				// Invariant culture makes "1.5" parse the same under any device locale. A failed
				// parse leaves the value at 0.
				float.TryParse( input, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value );
				sendData[typecount] = value;					// 一応型確認可能な方法でパース
			}
			else
			{
				sendData[typecount] = input;
			}

			typecount ++;
			if ( typecount == dataTypeLength)
			{
				typecount = 0;
				_questList[ filecount ] = ScriptableObject.CreateInstance( typeof(QuestList) ) as QuestList;
				_questList[ filecount ].SetData( sendData );
				filecount ++;
			}
			//アセットバンドル書き出し時に行数を制御できないため、一行削りのチェック
			if ( filecount == dataSize )
			{
				break;
			}
		}
	}
}
