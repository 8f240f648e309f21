/*
 * Drives one selectable entry in a scenario menu: it shows an episode, quest, cover result or
 * event as a label, picks a frame sprite by state, and passes taps to the owning panel. SetEffect
 * spawns a highlight effect under the item. Update then counts down any delay, applies the
 * deferred state and clear sound, and destroys the effect once its animation stops, so callers
 * poll IsEffectEnd. While no effect runs, Update turns the collider off whenever the item's world
 * Y leaves the range given to InitMenuItem.
 */
using UnityEngine;

public class CampMenuItem : MonoBehaviour
{
	/// <summary>
	/// Indexed by (int)MenuState, so its order must follow Active, Current, Disable; Max has no
	/// entry.
	/// </summary>
	public static readonly string[] _menuFrameName = {
		"main_gui_sel_box_03",
		"main_gui_sel_box_03a",
		"main_gui_sel_box_03b",
	};
	
	public enum MenuState
	{
		Active = 0,
		Current,
		Disable,
		
		/// <summary>
		/// Max means no state: SetMenuState ignores it, and _changeState holds it while no change
		/// is pending.
		/// </summary>
		Max
	};

	public UISprite		_btnSprite;
	public UILabel		_txtLabel;
	public UISprite		_activeBase;
	public GameObject	_nullDramaIcon;
	
	private PanelScenarioBase	_parent;
	private Transform			_myTrans;
	private int					_myIndex;
	private int					_questID;
	private bool				_selected;
	
	private GameObject			_effectObj;
	private Animation			_effectAnim;
	private bool				_isEffectPlaying;
	private float				_delay;
	private MenuState			_currentState;
	/// <summary>
	/// State to apply when a delayed effect becomes visible; Max otherwise.
	/// </summary>
	private MenuState			_changeState;
	
	//画面から出たらボタンを無効にするもの
	private float _borderTop;
	private float _borderBtm;
	
	void Awake()
	{
		_myTrans = transform;
		_activeBase.enabled = false;
		_myIndex = 0;
		_questID = 0;
		_selected = false;
		_effectObj = null;
		_effectAnim = null;
		_isEffectPlaying = false;
		_currentState = MenuState.Max;
		_changeState = MenuState.Max;
	}

	void Update ()
	{
		if(_isEffectPlaying)
		{
			// A positive delay means the effect is still hidden and its state change not yet
			// applied.
			if(_delay > 0.0f)
			{
				_delay -= Time.deltaTime;
				if(_delay <= 0.0f)
				{
					_effectObj.SetActive(true);
					SetMenuState(_changeState);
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
				// Once the delay is spent, the effect is kept until its animation stops, then
				// destroyed, and the item goes back to border checks.
				if(!_effectAnim.isPlaying)
				{
					_effectObj.SetActive(false);
					NGUITools.Destroy(_effectObj);
					_effectObj = null;
					_effectAnim = null;
					_isEffectPlaying = false;
				}
			}
		}
		else
		{
			// Compares world Y with the borders from InitMenuItem; both stay 0 until that call.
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

		SetEpisode(idx, info.name, state);
	}
	
	//エピソードの設定
	public void SetEpisode(int idx, string menuName, MenuState state)
	{
		_myIndex = idx;
		_txtLabel.text = menuName;
		SetMenuState(state);
		SetDramaIcon(false);
		SetActiveBase(false);
	}
	
	//クエストの設定
	public void SetQuest(int idx, int questID, MenuState state)
	{
		QuestDigest data = DataManager.quest.findDigest(questID);
		if( data == null )
		{
			gameObject.SetActive(false);
			DebugUtils.Assert(false, "QuestDigest == null!! quest_id = " + questID);
			return;
		}

		_myIndex = idx;
		_txtLabel.text = data.name;
		SetMenuState(state);
		if(state == MenuState.Active)
			SetDramaIcon(true);
		else
			SetDramaIcon(false);
		_questID = questID;
	}
	
	//表紙の結果（救出か全滅か）を設定
	public void SetCoverResult(bool isOp, MenuState state)
	{
		// An index of -1 marks a cover entry, and _questID becomes a flag: 0 when isOp is true, 1
		// otherwise.
		_myIndex = -1;
		if(isOp)
		{
			_questID = 0;
			_txtLabel.text = Text.Get("CampMenuItem_1077");
		}
		else
		{
			_questID = 1;
			_txtLabel.text = Text.Get("CampMenuItem_1078");
		}
		SetMenuState( state );
		if(state == MenuState.Active)
			SetDramaIcon(true);
		else
			SetDramaIcon(false);
	}
	
	public void SetEvent(int idx, BookData data, MenuState state)
	{
		_myIndex = idx;
		_txtLabel.text = data.title;
		SetMenuState(state);
		SetDramaIcon(false);
		_questID = data.id;
	}
	
	public void SetMenuState(MenuState state)
	{
		if(state == MenuState.Max)
			return;

		_btnSprite.spriteName = _menuFrameName[(int)state];
		_currentState = state;
	}

	public void SetActiveBase(bool show)
	{
		_activeBase.enabled = show;
		_selected = show;
	}
	
	public void SetDramaIcon(bool show)
	{
		_nullDramaIcon.SetActive(show);
	}

	public int GetIndex()
	{
		return _myIndex;
	}
	
	public MenuState GetMenuState()
	{
		return _currentState;
	}
	
	public bool IsSelected()
	{
		return _selected;
	}
	
	public int GetQuestID()
	{
		return _questID;
	}
	
	public void SetEffect()
	{
		SetEffect(0.0f, MenuState.Max);
	}
	
	/// <summary>
	/// With a delay of 0 or less, the state and sound apply at once. Otherwise the effect spawns
	/// inactive, and Update applies changeState after delay seconds. The parameterless overload
	/// passes Max, so the frame stays as it is.
	/// </summary>
	public void SetEffect(float delay, MenuState changeState)
	{
		_effectObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Scenario/Null_box_effect_02") as GameObject);
		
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
			SetMenuState(changeState);
			//クリアの音を鳴らす
			if(changeState == MenuState.Active)
			{
				// _questID comes from SetQuest, SetEvent or SetCoverResult, and the last-episode
				// check on it picks which clear sound plays.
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
	
	/// <summary>
	/// Forwards with no state check, unlike MainMenuItem, which ignores inactive buttons.
	/// </summary>
	void Select()
	{
		_parent.SelectMenu(gameObject);
	}
}
