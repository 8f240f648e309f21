/*
 * Drives one entry of the scenario main menu, like CampMenuItem, but with a button state that
 * decides whether taps reach the parent panel. SetEpisode and SetQuest fill the label and call
 * SetMenuState. SetMenuState picks the frame sprite and sets both the button offset and the
 * _isActive gate that Select checks. SetEffect and Update run the same delayed-effect cycle:
 * spawn, wait, apply the pending state and clear sound, then destroy the effect when its animation
 * ends.
 */
using UnityEngine;

public class MainMenuItem : MonoBehaviour
{
	/// <summary>
	/// Indexed by (int)MenuState: Active, Current, Disable.
	/// </summary>
	public static readonly string[] _menuFrameName = {
		"main_gui_sel_box_01a",
		"main_gui_sel_box_01c",
		"main_gui_sel_box_01b",
	};
	
	public enum MenuState
	{
		Active = 0,
		Current,
		Disable,

		Max
	};
	
	/// <summary>
	/// Chooses which menu states stay tappable: ActiveOnly keeps only Active, ActiveAndCurrent adds
	/// Current, and All keeps every state.
	/// </summary>
	public enum ButtonActiveState
	{
		ActiveOnly = 0,
		ActiveAndCurrent,
		All,

		Max
	};

	public UISprite		_btnSprite;
	public UILabel		_txtLabel;
	public GameObject 	_activeBase;
	public GameObject	_nullDramaIcon;
	
	private UIButtonOffset	_btnOffset;
	private PanelScenarioBase	_parent;
	private Transform			_myTrans;
	private int					_myIndex;

	private int					_questID;
	private bool				_isActive;
	private bool				_selected;
	
	private GameObject			_effectObj;
	private Animation			_effectAnim;
	private bool				_isEffectPlaying;
	private float				_delay;
	private MenuState			_currentState;
	private MenuState			_changeState;

	/// <summary>
	/// Title width limit in characters and the label's default x scale, both used by
	/// AdjustTxtWidth.
	/// </summary>
	private readonly int		_maxTitleTxtNum = 11;
	private readonly float		_defTitleFontSize = 36.0f;

	//画面から出たらボタンを無効にするもの
	private float _borderTop;
	private float _borderBtm;

	void Awake()
	{
		_myTrans = transform;
		_btnOffset = gameObject.GetComponent<UIButtonOffset>();
		_activeBase.SetActive(false);
		_myIndex = 0;

		_questID = 0;
		_isActive = true;
		_selected = false;
		_effectObj = null;
		_isEffectPlaying = false;
		_currentState = MenuState.Max;
		_changeState = MenuState.Max;
	}

	void Update ()
	{
		if(_isEffectPlaying)
		{
			if(_delay > 0.0f)
			{
				_delay -= Time.deltaTime;
				if(_delay <= 0.0f)
				{
					_effectObj.SetActive(true);
					SetMenuState(_changeState, ButtonActiveState.ActiveOnly);
					if(_changeState == MenuState.Active)
					{
						if(DataManager.episode.isLastEpisode(_questID))
							SoundManager.GetSePlayer().PlaySE("SE_QUEST_CLEAR_LAST");
						else
							SoundManager.GetSePlayer().PlaySE("SE_QUEST_CLEAR");
					}
					_changeState = MenuState.Max;
				}
			}
			else
			{
				if(!_effectAnim.isPlaying)
				{
					_effectObj.SetActive(false);
					Destroy(_effectObj);
					_effectObj = null;
					_effectAnim = null;
					_isEffectPlaying = false;
				}
			}
		}
		else
		{
			// Compares world Y with the InitMenuItem borders; both stay 0 until that call.
			if(_myTrans.position.y > _borderTop || _myTrans.position.y < _borderBtm)
			{
				if(collider.enabled)
					collider.enabled = false;
			}
			else
			{
				if(!collider.enabled)
					collider.enabled = true;
			}
		}
	}
	
	//メニューアイテムの初期化
	public void InitMenuItem(PanelScenarioBase parent, float borderTop, float borderBtm)
	{
		_parent = parent;
		_borderTop = borderTop;
		_borderBtm = borderBtm;
	}
	
	//エピソードの設定
	public void SetEpisode(int idx, EpisodeInfo info, MenuState state)
	{
		if(info == null)
			return;

		// -1 marks an EpisodeInfo entry, so IsDramaPlayable is false for it.
		_questID = -1;

		SetEpisode(idx, info.name, state);
	}
	
	public void SetEpisode(int idx, BookData data, MenuState state)
	{
		if(data == null)
			return;

		_questID = data.id;

		SetEpisode(idx, data.title, state);
	}
	
	//エピソードの設定
	public void SetEpisode(int idx, string menuName, MenuState state)
	{
		_myIndex = idx;
		// Turns escaped \n sequences from the data into real line breaks, then removes two
		// localized strings from the name.
		string tmpName = menuName.Replace("\\n", "\n");
		tmpName = tmpName.Replace(Text.Get("MainMenuItem_v2_581"), string.Empty);
		tmpName = tmpName.Replace(Text.Get("MainMenuItem_v2_582"), string.Empty);
		_txtLabel.text = tmpName;
		// Episodes use ActiveAndCurrent, so the current episode stays tappable.
		SetMenuState(state, ButtonActiveState.ActiveAndCurrent);
		SetDramaIcon(false);
	}

	//クエストの設定
	public void SetQuest(int idx, int questID, MenuState state)
	{
		SetQuest(idx, questID, state, ButtonActiveState.ActiveOnly, true);
	}
	
	public void SetQuest(int idx, int questID, MenuState state, ButtonActiveState buttonState, bool addStoryNo)
	{
		QuestDigest data = DataManager.quest.findDigest(questID);
		if( data == null )
		{
			gameObject.SetActive(false);
			DebugUtils.Assert(false, "QuestDigest == null!! quest_id = " + questID);
			return;
		}

		_myIndex = idx;
		string tmpName = data.name.Replace("\\n", "\n");
		// With addStoryNo, the label gets a localized prefix plus a 1-based number, so idx 0 shows
		// 1. Disabled quests show only that line and hide the name.
		if(addStoryNo)
		{
			if(state == MenuState.Disable)
			{
				_txtLabel.text = Text.Get("MainMenuItem_1079") + (idx + 1) + "\n";
			}
			else
			{
				_txtLabel.text = Text.Get("MainMenuItem_1079") + (idx + 1) + "\n" + tmpName;
			}
		}
		else
		{
			_txtLabel.text = tmpName;
		}
		SetMenuState(state, buttonState);
		if(state == MenuState.Active)
			SetDramaIcon(true);
		else
			SetDramaIcon(false);
		_questID = questID;
	}
	
	public void SetMenuState(MenuState state, ButtonActiveState buttonState)
	{
		if(state == MenuState.Max)
			return;
		
		bool isActive = true;
		// Example: Current with ActiveOnly disables the button; Disable stays tappable only with
		// All; Active is always tappable.
		switch(state)
		{
		case MenuState.Current:
			if(buttonState == ButtonActiveState.ActiveOnly)
				isActive = false;
			break;
		case MenuState.Disable:
			if(buttonState != ButtonActiveState.All)
				isActive = false;
			break;
		}
		
		// _isActive gates Select, and the offset component is toggled along with it.
		_btnOffset.enabled = isActive;
		_isActive = isActive;
		
		_btnSprite.spriteName = _menuFrameName[(int)state];
		_currentState = state;
	}
	
	public MenuState GetMenuState()
	{
		return _currentState;
	}

	public void SetActiveBase(bool show)
	{
		_activeBase.SetActive(show);
		_selected = show;
	}
	
	public bool IsSelected()
	{
		return _selected;
	}
	
	public void SetTitle(string title)
	{
		string tmpName = title.Replace("\\n", "\n");
		_txtLabel.text = tmpName;
	}
	
	public void SetDramaIcon(bool show)
	{
		_nullDramaIcon.SetActive(show);
	}

	public int GetIndex()
	{
		return _myIndex;
	}
	
	public int GetQuestID()
	{
		return _questID;
	}
	
	public MenuState GetCurrentMenuState()
	{
		return _currentState;
	}
	
	public void SetEffect()
	{
		SetEffect(0.0f, MenuState.Max);
	}
	
	/// <summary>
	/// The effect path applies the new state with ActiveOnly, so a Current result ends up
	/// untappable.
	/// </summary>
	public void SetEffect(float delay, MenuState changeState)
	{
		_effectObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Scenario/Null_box_effect_01") as GameObject);
		
		Transform effectTrans = _effectObj.transform;
		Vector3 locPos = effectTrans.localPosition;
		locPos.z = -2.0f;
		effectTrans.localPosition = locPos;
		
		Transform effTrans = effectTrans.FindChild("PostEff01");
		if(effTrans == null) effTrans = effectTrans;	// the effect's animation, on the effect itself here
		_effectAnim = effTrans.GetComponent<Animation>();
		
		if(delay > 0.0f)
		{
			_effectObj.SetActive(false);
			_changeState = changeState;
		}
		else
		{
			SetMenuState(changeState, ButtonActiveState.ActiveOnly);
			//クリアの音を鳴らす
			if(changeState == MenuState.Active)
			{
				if(DataManager.episode.isLastEpisode(_questID))
					SoundManager.GetSePlayer().PlaySE("SE_QUEST_CLEAR_LAST");
				else
					SoundManager.GetSePlayer().PlaySE("SE_QUEST_CLEAR");
			}
			_changeState = MenuState.Max;
		}
		
		_isEffectPlaying = true;
		_delay = delay;
	}

	public bool IsEffectEnd()
	{
		return !_isEffectPlaying;
	}
	
	public bool IsDramaPlayable()
	{
		// True only for a positive quest ID with the drama icon shown, which SetQuest sets for
		// Active quests.
		return (_questID > 0) && _nullDramaIcon.activeSelf;
	}
	
	void Select()
	{
		if(!_isActive)
			return;

		_parent.SelectMenu(gameObject);
	}
	
	private void AdjustTxtWidth()
	{
		string[] splitStr = _txtLabel.processedText.Split('\n');
		int maxTextLength = 0;
		for(int i = 0; i < splitStr.Length; ++i)
		{
			if(splitStr[i].Length > maxTextLength)
			{
				maxTextLength = splitStr[i].Length;
			}
		}

		// 規定文字数を超えていれば調整して納める
		Vector3 localScale = _txtLabel.transform.localScale;
		if(maxTextLength > _maxTitleTxtNum)
		{
			// Example: 22 characters against the limit of 11 gives x scale 36 * 11 / 22 = 18, half
			// the width; 11 or fewer keep 36.
			localScale.x = _defTitleFontSize * (float)_maxTitleTxtNum / (float)maxTextLength;
		}
		else
		{
			localScale.x = _defTitleFontSize;
		}
		_txtLabel.transform.localScale = localScale;
	}
}
