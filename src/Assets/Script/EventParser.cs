/*
 * Parses drama script data into a character roster, a base-character map and an ordered list of
 * named quest blocks, each holding dialogue events. Both constructors fill the same three
 * collections, one from line-based text with header tags and one from a daDrama object with
 * separate character, opening and ending string arrays. After construction, callers read quests by
 * index or tag and check whether two IDs share a base character. Separate lookup methods turn
 * command strings into enum values by their position in fixed string tables.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventParser
{
    /// <summary>
    /// GetCharaPosType produces this from "L", "C" or "R"; any other token gives Max.
    /// </summary>
    public enum CharaPosType
    {
        Left,
        Center,
        Right,

        Max,
    }

    public enum SP_CommandType
    {
        Select,
        SelectA,
        SelectB,
        SelectLoop,
        SelectEnd,

        Null,
        Auto,
		Empty,

        Max,
    }

    public enum Chara_CommandType
    {
        In,
        Out,
        Damage,
        DeadEnemy,
        DeadZako,
        DeadFriend,
        Shake_V,
        Shake_H,
        Shake_Random,
        SlowSlide_L,
        SlowSlide_R,
        FastSlide_L,
        FastSlide_R,
		Fall,
		Hide,
		Show,
        Near,
        SlideTo_L,
        SlideTo_C,
		SlideTo_R,
        OutTo_L,
		OutTo_R,
		InFrom_L,
		InFrom_R,
		JumpIn,
		Tilt,
        Hover,
        
        Max, 
    }

    public enum Normal_CommandType
    {
        BGM,
		SE,
		BG,
		FadeIn,
		FadeOut,
        MulCharaOut,
		Flash,
		Wait,
		Item,
		ItemBG,
		ItemOut,
		Quake,
		QuakeStart,
		QuakeEnd,
		Issen,
		Slash,
		Claw,
		Atk,
		PastScene,
		Music,
		Rain,
        Snow,
        DarkAura,
        Fire,
        Smoke,
        Heart,
        BG_Front, 

        Max,
    }

    public enum Tutorial_CommandType
    {
        SetWindowPosition,
        ExecSeqCommand,
        SetTutorialTitle,
        SetPointer,
        HoldDrama,
        WaitOnTap,
        DisableInputExcept,
        EnableTouchBlock,
        EnableFadeBG,

        SkipText,
    
        Max,
    }

    public enum Window_CmmandType
    {
        None,

        Roud,
        TutorialPilica,
        FadeFront,
        Dialog_Fastest,
        Dialog_Faster,
        Dialog_Fast,
        DontClearDialog,

        Max,
    }


    /// <summary>
    /// Tracks which header ParseData saw last, which decides how later data lines are read; while
    /// it is still Max, lines before any header are ignored.
    /// </summary>
    private enum DataType
    {
        CharacterData,
        QuestData,
        EventItem,

        Max,
    }

    // ClassData
    public class QuestData
    {
        public string _tag; // BG Name / cancel
        public List<EventItem> _eventList; // Chara / text / Emotion

        public QuestData(string tag)
        {
            _tag = tag;
            _eventList = new List<EventItem>();
        }

        public void AddEvent(EventItem item)
        {
            _eventList.Add(item);
        }
    }

    /// <summary>
    /// One dialogue line: speaker ID and nickname, text with &lt;br&gt; already turned into
    /// newlines, screen position and window type number.
    /// </summary>
    public struct EventItem
    {
        public int _charaID;
        public string _charaNickName;
        public string _dialog;

        public CharaPosType _charaPosType;
        public int _windowType;

        public EventItem(int id, string nickName, string dialog, CharaPosType type, int window)
        {
            _charaID = id;
            _charaNickName = nickName;
            _dialog = dialog;
            _charaPosType = type;
            _windowType = window;
        }
    }

    /// <summary>
    /// Each table is matched by position: the index of the matching string is cast to the enum of
    /// the same kind. Entries must therefore stay in the same order as the enum members, and no
    /// table holds an entry for Max.
    /// </summary>
    private readonly string[] _spCommand = { "select", "selectA", "selectB", "selectLoop", "selectEnd", "null", "auto", "empty", };

    private readonly string[] _charaComand = { "in","out","dmg","dead_enemy","dead_zako","dead_friend",
											    "shake_v","shake_h","shake_random","slow_slide_l","slow_slide_r","fast_slide_l","fast_slide_r","fall", 
                                                "hide", "show", "near",
                                                "slide_to_l", "slide_to_c", "slide_to_r", "out_to_l", "out_to_r", "in_from_l", "in_from_r",
                                                "jump_in", "tilt", "hover",};
                                        
    private readonly string[] _normalCommand = {"bgm","se","bg","fadeIn","fadeOut","MulCharaOut","flash","wait","item","itemBg","itemOut", 
											    "quake","quakeStart","quakeEnd","issen","slash","claw","atk","pastScene","music", "rain", "snow", "dark_aura",
                                                "fire", "smoke", "heart", "bg_front"};

    /// <summary>
    /// Strings need not match enum names, only their order; for example "hold" at index 4 yields
    /// HoldDrama.
    /// </summary>
    private readonly string[] _tutorialCommand = {  "setWindowPosition", "execSeqCommand", "setTutorialTitle", "setPointer", "hold", 
                                                    "waitOnTap", "disableInputExcept", "disableAllInput", "enableFadeBG", "skipText"};


    /// <summary>
    /// Distinct character IDs in the order they were first declared. GetCharaList returns this same
    /// list object, so a caller that changes it also changes the parser's state.
    /// </summary>
    public List<int> _charaList;
    private List<QuestData> _questList;

    /// <summary>
    /// Maps a character ID to the base ID parsed from the part after '_' in its third field. Only
    /// IDs whose field has such a numeric suffix get an entry.
    /// </summary>
    private Dictionary<int, int> _baseCharaList;

    private int _dramaID;
    private int _chapter;


    // Constructor
    public EventParser(string eventTxt)
    {
        _charaList = new List<int>();
        _questList = new List<QuestData>();
        _baseCharaList = new Dictionary<int, int>();

        ParseData(eventTxt);
    }

    /// <summary>
    /// Reads the drama ID and chapter from the object, then builds the opening and ending quests
    /// from its arrays.
    /// </summary>
    public EventParser(daDrama drama)
    {
        _charaList = new List<int>();
        _questList = new List<QuestData>();
        _baseCharaList = new Dictionary<int, int>();

        ParseDataArray(drama);
		
    }

    // Accessor
    public List<int> GetCharaList()
    {
        return _charaList;
    }

    public int GetDramaID()
    {
        return _dramaID;
    }

    public int GetChapterID()
    {
        return _chapter;
    }

    public int GetQuestNum()
    {
        return _questList.Count;
    }

    /// <summary>
    /// Returns the position of the first quest whose tag matches exactly, or -1 if there is none.
    /// </summary>
    public int GetQuestIndex(string name)
    {
        int i = 0;
        foreach (QuestData quest in _questList)
        {
            if (quest._tag == name)
            {
                return i;
            }
            ++i;
        }

        return -1;
    }

    /// <summary>
    /// Out-of-range indexes give an empty string. If the tag contains "E", the next quest's tag is
    /// returned instead. For example, with tags "3","3E","4", index 1 yields "4", and index 1 with
    /// only "3","3E" yields an empty string because it is the last entry.
    /// </summary>
    public string GetQuestName(int idx)
    {
        if (idx < 0 || idx >= _questList.Count)
        {
            return string.Empty;
        }
        QuestData quest = _questList[idx];
        if (quest._tag.Contains("E")) {
            if (idx == (_questList.Count - 1))
                return string.Empty;
            quest = _questList[idx + 1];
        }
        return quest._tag;
    }


    /// <summary>
    /// Out-of-range indexes get a new QuestData tagged "empty" that is not added to the list, so
    /// callers never receive null.
    /// </summary>
    public QuestData GetQuestData(int idx)
    {
        if (idx < 0 || idx >= _questList.Count)
        {
            return new QuestData("empty");
        }

        return _questList[idx];
    }

    public QuestData GetQuestData(string name)
    {
        foreach (QuestData quest in _questList)
        {
            if (quest._tag == name)
            {
                return quest;
            }
        }

        return new QuestData("empty");
    }

    public bool IsQuestExist(string name)
    {
        foreach (QuestData quest in _questList)
        {
            if (quest._tag == name)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 特殊コマンドの取得
    /// </summary>
    /// <param name="cmd">対象のコマンド</param>
    /// <returns></returns>
    public SP_CommandType IsSpCommand(string cmd)
    {
        for (int i = 0; i < _spCommand.Length; ++i)
        {
            if (cmd == _spCommand[i])
            {
                return (SP_CommandType)i;
            }
        }

        return SP_CommandType.Max;
    }
    
    /// <summary>
    /// キャラコマンドの取得
    /// </summary>
    /// <param name="cmnd">対象のコマンド</param>
    /// <returns></returns>
    public Chara_CommandType IsCharaCommand(string cmd)
    {
		for( int i = 0; i < _charaComand.Length; ++i ) {
			string[] param = cmd.Split(':');
			if( param[0] == _charaComand[i] ) {
				return (Chara_CommandType)i;
			}
		}
        return Chara_CommandType.Max;
    }

    /// <summary>
    /// 通常コマンドの取得
    /// </summary>
    /// <param name="cmd">対象のコマンド</param>
    /// <returns></returns>
    public Normal_CommandType IsNormalCommand(string cmd)
    {
        for (int i = 0; i < _normalCommand.Length; ++i)
        {
            if (cmd == _normalCommand[i])
            {
                return (Normal_CommandType)i;
            }
        }

        return Normal_CommandType.Max;
    }

    public Tutorial_CommandType IsTutorialCommand(string cmd)
    {
        for (int i = 0; i < _tutorialCommand.Length; ++i)
        {
            if (cmd == _tutorialCommand[i])
            {
                return (Tutorial_CommandType)i;
            }
        }

        return Tutorial_CommandType.Max;
    }


    /// <summary>
    /// Two IDs match when both map to the same base ID, or when one maps to the other's raw ID. For
    /// example, with {105:5} and {106:5}, the pairs (105,106) and (105,5) are both true. If neither
    /// ID has an entry, the result is false even when the IDs are equal.
    /// </summary>
    public bool IsSameCharacter(int chara1, int chara2)
    {
        if (_baseCharaList.ContainsKey(chara1) && _baseCharaList.ContainsKey(chara2))
        {
            if (_baseCharaList[chara1] == _baseCharaList[chara2])
            {
                return true;
            }
        }
        else if (_baseCharaList.ContainsKey(chara1))
        {
            if (_baseCharaList[chara1] == chara2)
            {
                return true;
            }
        }
        else if (_baseCharaList.ContainsKey(chara2))
        {
            if (_baseCharaList[chara2] == chara1)
            {
                return true;
            }
        }

        return false;
    }


    private void ParseData(string data)
    {
        if (data.Length == 0)
            return;

        char[] seps = { '\r', '\n' };
        // Splitting on both CR and LF with RemoveEmptyEntries keeps CRLF line endings from
        // producing blank entries.
        string[] lines = data.Split(seps, System.StringSplitOptions.RemoveEmptyEntries);

        string str = string.Empty;
        int lineCount = -1;
        _dramaID = 0;

        DataType type = DataType.Max;

        bool ret = false;

        foreach (string line in lines)
        {
            ++lineCount;
            if (line == null || line.Length == 0)
            {
                DebugUtils.LogError("Empty Drama Line at line:" + lineCount);
                continue;
            }

            // Anything after the first line containing <END> is ignored.
            if (line.Contains("<END>"))
            {
                break;
            }

            if (line.Contains("<DramaID="))
            {
                // Everything up to and including '=' is dropped, then the last character.
                // "<DramaID=12>" becomes "12>" and then "12". A non-numeric value makes int.Parse
                // throw.
                str = line.Remove(0, line.IndexOf('=') + 1);
                str = str.Substring(0, str.Length - 1);
                _dramaID = int.Parse(str);
            }
            else if (line.Contains("<QuestData="))
            {
                type = DataType.QuestData;

                str = line.Remove(0, line.IndexOf('=') + 1);
                str = str.Substring(0, str.Length - 1);

                // The new quest becomes the last in the list, and every following data line is
                // attached to it until another header appears.
                AddQuest(str);
            }
            else if (line.Contains("<CharacterData>"))
            {
                type = DataType.CharacterData;
            }
            else if(type == DataType.CharacterData)
            {
                // Character lines need exactly three comma fields, the second a numeric ID. Other
                // lines are logged and skipped.
                string[] charaInfo = line.Split(',');

                if (charaInfo.Length != 3)
                {
                    DebugUtils.LogError("Invalid line at: " + lineCount + ", str = " + line);
                    continue;
                }

                // キャラクター情報の登録
                int id = 0;
                ret = int.TryParse(charaInfo[1], out id);

                if (!ret)
                {
                    DebugUtils.LogError("Invalid line at: " + lineCount + ", str = " + line);
                    continue;
                }

                // Repeated IDs are ignored, so the first declaration wins. This also keeps
                // _baseCharaList.Add from ever meeting a duplicate key.
                if (!IsCharaExist(id))
                {
                    _charaList.Add(id);

                    //基礎アバター
                    string baseCharaIDString = charaInfo[2];
                    if (baseCharaIDString.Contains("_"))
                    {
                        // A third field such as "abc_12" gives base ID 12. A non-numeric suffix
                        // adds no entry.
                        string baseCharaIDStr = baseCharaIDString.Substring(baseCharaIDString.IndexOf('_') + 1);
                        int baseCharaID = 0;
                        ret = int.TryParse(baseCharaIDStr, out baseCharaID);
                        if (ret)
                        {
                            _baseCharaList.Add(id, baseCharaID);
                        }
                    }
                }
            }
            else if (type == DataType.QuestData)
            {
                // キャラクターごとのイベント情報の登録
                string[] questLine = line.Split(',');

                // A quote anywhere in the line makes the text between the first and last quote the
                // dialogue. That lets the text contain commas, which the field count check below
                // would otherwise reject.
                int dTop = line.IndexOf('"') + 1;
                if (dTop >= 1)
                {
                    int dEnd = line.LastIndexOf('"');
                    // 会話を最優先
                    str = line.Substring(dTop, dEnd - dTop);
                }
                else
                {
                    // Unquoted lines need exactly five fields: nickname, ID, text, position,
                    // window.
                    if (questLine.Length != 5)
                    {
                        DebugUtils.LogError("Invalid line at: " + lineCount + ", str = " + line);
                        continue;
                    }

                    str = questLine[2];
                }

                EventItem item = new EventItem();

                item._charaNickName = questLine[0];

                int chara = 0;
                ret = int.TryParse(questLine[1], out chara);

                if (!ret)
                {
                    DebugUtils.LogError("Invalid line at: " + lineCount + ", str = " + line);
                    continue;
                }

                // A positive ID whose nickname is not "null" must already be declared in a
                // <CharacterData> section above this line; otherwise the line is dropped.
                if (chara > 0 && item._charaNickName != "null" && !_charaList.Contains(chara))
                {
                    DebugUtils.Assert(false, "Character not found in the list! id = " + chara);
                    DebugUtils.LogError("Character not found in the list: id = " + chara + ", line = " + lineCount + ", str = " + line);
                    continue;
                }

                item._charaID = chara;


                str = str.Replace("<br>", System.Environment.NewLine);	// やや汚いのでもうひとつマシな方法ないなもんかね？
                item._dialog = str;

                // Position and window are taken from the last two fields, so a quoted text that
                // splits into extra fields still finds them. For Nick,3,"Hi, there",L,0 the split
                // has six fields, and fields 4 and 5 give "L" and "0".
                int lastLine = questLine.Length - 2;
                int secEnd = questLine.Length - 1;

                item._charaPosType = GetCharaPosType(questLine[lastLine]);

                int window = 0;
                ret = int.TryParse(questLine[secEnd], out window);

                if (!ret)
                {
                    DebugUtils.LogError("Invalid line at: " + lineCount + ", str = " + line);
                    continue;
                }

                item._windowType = window;

                // A quest always exists here because type only becomes QuestData after AddQuest
                // has run.
                int questIndex = _questList.Count - 1;
                QuestData questData = _questList[questIndex];

                questData.AddEvent(item);
            }
        }
    }

    /// <summary>
    /// Unlike ParseData, this path uses int.Parse, so a malformed number throws instead of skipping
    /// the entry. Opening lines must have an unquoted nickname in field 0.
    /// </summary>
    private void ParseDataArray(daDrama data)
    {
        // An empty character array returns before the opening and ending are read, leaving no
        // quests.
        if (data.charaList.Length == 0)
            return;

        _dramaID = data.dramaID;
        _chapter = data.chapter;

        bool ret = false;

        foreach (string str in data.charaList)
        {
            string[] charaInfo = str.Split(',');

            // キャラクター情報の登録
            int id = int.Parse(charaInfo[1]);

            if (!IsCharaExist(id))
            {
                _charaList.Add(id);

                //基礎アバター
                string baseCharaIDString = charaInfo[2];
                if (baseCharaIDString.Contains("_"))
                {
                    string baseCharaIDStr = baseCharaIDString.Substring(baseCharaIDString.IndexOf('_') + 1);
                    int baseCharaID = 0;
                    ret = int.TryParse(baseCharaIDStr, out baseCharaID);
                    if (ret)
                    {
                        _baseCharaList.Add(id, baseCharaID);
                    }
                }
            }
        }

        if (data.opening != null && data.opening.Length > 0)
        {
            // The opening quest is tagged with the bare chapter number; chapter 3 gives "3".
            AddQuest(_chapter.ToString());
            
            foreach (string str in data.opening)
            {
                EventItem item = new EventItem();

                string dialog;
                
                
                // キャラクターごとのイベント情報の登録
                string[] questLine = str.Split(',');

                item._charaNickName = questLine[0];
                item._charaID = int.Parse(questLine[1]);

                // A quoted text wins only when a later closing quote exists; otherwise field 2 is
                // used.
                int dTop = str.IndexOf('"') + 1;
                if (dTop >= 1)
                {
                    int dEnd = str.LastIndexOf('"');
                    if (dEnd > dTop)
                        dialog = str.Substring(dTop, dEnd - dTop);
			        else
			            dialog = questLine[2];
                }
                else
                {
                    dialog = questLine[2];
                }

                dialog = dialog.Replace("<br>", System.Environment.NewLine);
                item._dialog = dialog;

                item._charaPosType = GetCharaPosType(questLine[questLine.Length - 2]);

                item._windowType = int.Parse(questLine[questLine.Length - 1]);

                int questIndex = _questList.Count - 1;
                QuestData questData = _questList[questIndex];

                questData.AddEvent(item);
            }
        }

        if (data.ending != null && data.ending.Length > 0)
        {
            // The "E" suffix marks the ending block; GetQuestName checks for it and skips ahead
            // past such a tag.
            AddQuest(_chapter.ToString() + "E");

            int count = 0;
            foreach (string str in data.ending)
            {
                ++count;
                EventItem item = new EventItem();
                string dialog = string.Empty;

                // キャラクターごとのイベント情報の登録
                string[] questLine = str.Split(',');
                // More than five fields means a comma sits inside a quoted nickname or text.
                if (questLine.Length > 5)
                {
                	// ,付きキャラの考慮
                    int dTop = str.IndexOf('"') + 1;
                    // A first quote beyond the first character means the nickname is plain and the
                    // quotes hold the dialogue.
                    if (dTop > 1)
                    {
                    	item._charaNickName = questLine[0];
                    	item._charaID = int.Parse(questLine[1]);

                        int dEnd = str.LastIndexOf('"');
                        // 会話を最優先
                        if( dEnd > dTop )
	                        dialog = str.Substring(dTop, dEnd - dTop);
                    }
                    else {
						// 頭が含まれていない
						// ダメージ時は次を見る
                    	int dBeg = str.IndexOf('"', (dTop + 1) );
                    	DebugUtils.Assert( (dBeg > dTop), "Error parsing dialog with string: " + str );
                    	item._charaNickName = str.Substring(dTop, dBeg - dTop);
						item._charaID = int.Parse(questLine[2]);

						int dTail = str.IndexOf('"', (dBeg + 1) );
						if( dTail == -1 ) {
							// 単独ダメージ
							dialog = questLine[3];
						}
						else {
						    int dEnd = str.LastIndexOf('"');
						    // 会話を最優先
                    		DebugUtils.Assert( (dEnd > dTail), "Error parsing dialog with string: " + str );
	                        dialog = str.Substring(dTail + 1, dEnd - dTail - 1);
						}
                    }
                }
                else {
			    	item._charaNickName = questLine[0];
			    	item._charaID = int.Parse(questLine[1]);

			        dialog = questLine[2];
                }

                

            	dialog = dialog.Replace("<br>", System.Environment.NewLine);
                item._dialog = dialog;

                item._charaPosType = GetCharaPosType(questLine[questLine.Length - 2]);

                item._windowType = int.Parse(questLine[questLine.Length - 1]);

                int questIndex = _questList.Count - 1;
                QuestData questData = _questList[questIndex];

                questData.AddEvent(item);
            }
        }
    }

    /// <summary>
    /// No duplicate check: a repeated tag adds a second quest, and tag lookups only ever find the
    /// first.
    /// </summary>
    private QuestData AddQuest(string tag)
    {
        QuestData quest = new QuestData(tag);
        _questList.Add(quest);

        return quest;
    }

    private bool IsCharaExist(int id)
    {
        foreach (int oldid in _charaList)
        {
            if (oldid == id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The comparison is exact and case-sensitive; "l" gives Max.
    /// </summary>
    private CharaPosType GetCharaPosType(string type)
    {
        if (type == "L")
        {
            return CharaPosType.Left;
        }
        else if (type == "C")
        {
            return CharaPosType.Center;
        }
        else if (type == "R")
        {
            return CharaPosType.Right;
        }

        return CharaPosType.Max;
    }
}
