/// <summary>
/// Drives one row of a quest list: it fills the row from a QuestDigest and DataManager lookups,
/// animates the row's step or treasure slots, and forwards taps to the parent object. InitQuestItem
/// sets the row up. It writes to a set of parallel per-slot arrays (effect flag, pending icon name,
/// atlas type), and Update and SetQuestIcon later consume those arrays. Textures that are not
/// loaded yet show a dummy, and Update keeps polling MapTextureManager until each one arrives. The
/// slot clear effect needs SetStepEffect, then PlayStepEffect; Update then moves it from Waiting to
/// Playing to Max and messages the parent at the end. Taps and mission clicks reach the parent
/// through SendMessage.
/// </summary>
public class QuestListItem : 	UnityEngine.MonoBehaviour
{
	public UISprite _baseSprite;
	public UITexture _IconTex;
	public UILabel _episodeNum;
	public UILabel _titleTxt;
	public UILabel _difficulty;
	public UnityEngine.GameObject _difficult_icon;
	public UILabel _apVal;
	/// <summary>
	/// Each index is one slot. The same index is used in _clearIconTex, _effectFlg, _compIconName
	/// and _compIconAtlas, and those arrays are sized from this one in Awake, so _clearIconTex
	/// needs at least as many entries.
	/// </summary>
	public UISprite[] _clearIcon;
	public UITexture[] _clearIconTex;
	public UnityEngine.GameObject _nullClearEffect;
	public UISprite _itemIcon;
	public UISprite _bonusLogo;
	public UISprite _newIcon;
	public UIAtlas _mapAtlas;
	public UIAtlas _itemAtlas;
	public NGUIColorInheritance _inheritColor;
	public UnityEngine.GameObject _nullCheckBox;
	public UnityEngine.GameObject _nullWaveInfo;
	/// <summary>
	/// Index 0 gets red markup when no continues are left, while index 1 always gets the plain
	/// text; the time, continue and extra-info label pairs are also both written on each update.
	/// </summary>
	public UILabel[] _txtWaveNum;
	public UnityEngine.GameObject _missionIcon;
	public UnityEngine.GameObject _missionIconEffect;
	public UnityEngine.GameObject _nullMissionNo;
	public UILabel _txtMissionNo;
	public TweenTransform _missionEffectTween;
	public UnityEngine.GameObject _missionEffect;
	/// <summary>
	/// UpdateCollider switches these on and off by the row's height; GetBtnCollider returns the
	/// first one.
	/// </summary>
	public UnityEngine.Collider[] _colliders;
	public UnityEngine.GameObject _nullExtraInfoR;
	/// <summary>
	/// Index 0 is shown when only the right info panel is visible, index 1 when the left panel is
	/// also visible.
	/// </summary>
	public UnityEngine.GameObject[] _infoBaseR;
	public UnityEngine.GameObject _nullTimeLimit;
	public UnityEngine.GameObject _nullContinueNum;
	public UnityEngine.GameObject _noContinueTxt;
	public UILabel[] _txtTimeLeft;
	public UILabel[] _txtContinueNum;
	public UnityEngine.GameObject _nullExtraInfoL;
	public TweenScale _tweenExtraTxt;
	public UILabel[] _extraInfoTxt;

	[UnityEngine.SerializeField]
	private UISprite _IconSprite;

	private UnityEngine.Transform _myTrans;

	private MapTextureManager _mapTexManager;

	private UnityEngine.GameObject _parentObj;

	private QuestDigest _questDigest;

	private string _questIconName;

	/// <summary>
	/// A non-empty entry means a reward icon is still waiting to be applied to that slot; the entry
	/// is emptied once the icon has been set.
	/// </summary>
	private string[] _compIconName;

	/// <summary>
	/// Card and Fragment slots are drawn through _clearIconTex with a loaded texture; Item slots
	/// use an item-atlas sprite on _clearIcon.
	/// </summary>
	private QuestListItem.AtlasType[] _compIconAtlas;

	/// <summary>
	/// Holds one effect per flagged slot, in slot order, so Update can pair them with flags using
	/// its own running index.
	/// </summary>
	private System.Collections.Generic.List<UnityEngine.GameObject> _objClearEffect;

	/// <summary>
	/// Marks slots that changed on the last play and must be animated before they show their new
	/// state.
	/// </summary>
	private bool[] _effectFlg;

	/// <summary>
	/// Set when the quest was just cleared. It blocks Execute and makes the effect's end send
	/// SetClearEffect to the parent.
	/// </summary>
	private bool _cleared;

	private bool _isPlayable;

	/// <summary>
	/// Texts cycled by TweenExtraTxt; _curInfoIdx indexes into it.
	/// </summary>
	private System.Collections.Generic.List<string> _extraInfoList;

	private int _curInfoIdx;

	private int _missionId;

	/// <summary>
	/// While true, SetMissionIcon returns at once, so the cleared mission icon stays up until
	/// EffectTweenEnd resets it.
	/// </summary>
	private bool _playMissionClearEffect;

	/// <summary>
	/// Max means idle; IsEffectPlaying reports true for the other two states.
	/// </summary>
	private QuestListItem.ClearEffectState _effectState;

	private float _counter;

	/// <summary>
	/// Stays true while any icon texture is still missing; Update calls SetQuestIcon each frame
	/// until it is false.
	/// </summary>
	private bool _setIcons;

	/// <summary>
	/// World-space y band; outside [-1.4, 1.2] the row's colliders are turned off.
	/// </summary>
	private readonly float _borderTop = 1.2f;

	private readonly float _borderBtm = -1.4f;

	private readonly string _stepFill = "main_gui_Progress_Fill_01";

	private readonly string _stepEmpty = "main_gui_Progress_Empty_01";

	private readonly string _unknownBox = "main_gui_ItemQ_01";

	private readonly UnityEngine.Vector3 _compIconSize = new UnityEngine.Vector3(32f, 32f, 1f);

	/// <summary>
	/// AP label effect colours: red for Main, Side and plain Event quests, blue for Free and
	/// Campaign quests, green for the rest.
	/// </summary>
	private readonly UnityEngine.Color _txtEffColRed = new UnityEngine.Color(1f, 0f, 0f, 0.678f);

	private readonly UnityEngine.Color _txtEffColGreen = new UnityEngine.Color(0f, 1f, 0f, 0.678f);

	private readonly UnityEngine.Color _txtEffColBlue = new UnityEngine.Color(0f, 0f, 1f, 0.678f);

	/// <summary>
	/// AP label colour used when the AP multiplier is below 1.
	/// </summary>
	private readonly UnityEngine.Color _txtColBonus = new UnityEngine.Color(1f, 0.5f, 0.5f, 1f);

	/// <summary>
	/// Alpha for steps not yet filled.
	/// </summary>
	private readonly float _disabledAlpha = 0.784f;

	/// <summary>
	/// Sizes the per-slot arrays from _clearIcon and leaves the row idle. _setIcons starts false,
	/// so Update does not touch the texture manager before InitQuestItem runs.
	/// </summary>
	private void Awake()
	{
		this._myTrans = base.transform;
		if (this._colliders.Length == 0) this._colliders = new UnityEngine.Collider[] { base.gameObject.GetComponent<UnityEngine.BoxCollider>() };	// the row's button, as the prefab held it
		// the step icons the prefab held
		if (this._clearIcon.Length == 0)
		{
			// With no slots in the prefab, three sprites and three textures are created as
			// children, so every per-slot array gets length 3.
			this._clearIcon = System.Array.ConvertAll(new int[3], i => NGUITools.AddChild<UISprite>(base.gameObject));
			this._clearIconTex = System.Array.ConvertAll(new int[3], i => NGUITools.AddChild<UITexture>(base.gameObject));
		}
		this._effectState = QuestListItem.ClearEffectState.Max;
		this._counter = 0f;
		this._objClearEffect = new System.Collections.Generic.List<UnityEngine.GameObject>();
		this._effectFlg = new bool[this._clearIcon.Length];
		this._questIconName = string.Empty;
		this._compIconName = new string[this._clearIcon.Length];
		this._compIconAtlas = new QuestListItem.AtlasType[this._clearIcon.Length];
		this._extraInfoList = null;
		// Colour inheritance stays off until InitQuestItem has finished colouring the row.
		this._inheritColor.enabled = false;
		this._setIcons = false;
		this._missionId = -1;
	}

	/// <summary>
	/// Runs in a fixed order each frame: collider culling, the pending icon retry, the step effect
	/// state machine, and the time-limit countdown.
	/// </summary>
	private void Update()
	{
		this.UpdateCollider();
		if (this._setIcons)
		{
			this.SetQuestIcon();
		}
		// Waiting counts down the delay passed to PlayStepEffect; Playing counts down the effect
		// time set when the effects start.
		QuestListItem.ClearEffectState effectState = this._effectState;
		if (effectState != QuestListItem.ClearEffectState.Waiting)
		{
			if (effectState == QuestListItem.ClearEffectState.Playing)
			{
				// When the effect time runs out, the parent is told only if the quest was just
				// cleared; either way the state returns to idle.
				this._counter -= UnityEngine.Time.deltaTime;
				if (this._counter <= 0f)
				{
					if (this._cleared)
					{
						this._parentObj.SendMessage("SetClearEffect");
					}
					this._effectState = QuestListItem.ClearEffectState.Max;
				}
			}
		}
		else
		{
			this._counter -= UnityEngine.Time.deltaTime;
			if (this._counter <= 0f)
			{
				// effectIdx walks _objClearEffect separately from i, because effects exist only
				// for flagged slots, in the order SetStepEffect created them.
				int effectIdx = 0;
				UnityEngine.Texture2D iconTexture = null;
				for (int i = 0; i < this._effectFlg.Length; i++)
				{
					if (this._effectFlg[i])
					{
						this._objClearEffect[effectIdx].SetActive(true);
						// The counter is set again for each flagged slot rather than added up.
						// With a just-cleared quest it ends at 0.5 whether one slot or three were
						// flagged.
						this._counter = 0.3f;
						if (this._cleared)
						{
							this._counter += 0.2f;
						}
						float length = this._objClearEffect[effectIdx].animation.clip.length;
						// Each effect is destroyed after its animation clip's length, so its
						// prefab needs an animation with a clip.
						UnityEngine.Object.Destroy(this._objClearEffect[effectIdx], length);
						effectIdx++;
						// A slot with a queued reward icon reveals that reward; a slot without one
						// is a quest step and turns filled.
						if (this._compIconName[i].Length > 0)
						{
							if (this._compIconAtlas[i] == QuestListItem.AtlasType.Card || this._compIconAtlas[i] == QuestListItem.AtlasType.Fragment)
							{
								this._clearIcon[i].gameObject.SetActive(false);
								this._clearIconTex[i].gameObject.SetActive(true);
								this._clearIconTex[i].enabled = false;
								// If the texture is not loaded yet, the dummy is shown and the
								// retry is re-armed. Because _effectFlg[i] is cleared below,
								// SetQuestIcon will then pick this slot up.
								iconTexture = this._mapTexManager.GetIconTexture(this._compIconName[i]);
								if (iconTexture != null)
								{
									this._clearIconTex[i].mainTexture = iconTexture;
									this._compIconName[i] = string.Empty;
								}
								else
								{
									this._clearIconTex[i].mainTexture = this._mapTexManager.GetDummyIconTex();
									this._setIcons = true;
								}
								this._clearIconTex[i].enabled = true;
							}
							else
							{
								// Item rewards are drawn from the item atlas at the fixed icon
								// size, with z set to -1, as in InitFreeQuest.
								this._clearIcon[i].enabled = false;
								this._clearIcon[i].atlas = this._itemAtlas;
								this._clearIcon[i].spriteName = this._compIconName[i];
								this._clearIcon[i].enabled = true;
								UnityEngine.Transform transform = this._clearIcon[i].transform;
								transform.localScale = this._compIconSize;
								UnityEngine.Vector3 localPosition = transform.localPosition;
								localPosition.z = -1f;
								transform.localPosition = localPosition;
							}
						}
						else
						{
							this._clearIcon[i].spriteName = this._stepFill;
							this._clearIcon[i].MakePixelPerfect();
							this._clearIcon[i].transform.localScale = new UnityEngine.Vector3(32f, 32f, 1f);
							this._clearIcon[i].alpha = 1f;
						}
						this._effectFlg[i] = false;
					}
				}
				// The objects are already set to be destroyed, so only the references are dropped.
				this._objClearEffect.Clear();
				this._effectState = QuestListItem.ClearEffectState.Playing;
			}
		}
		// Runs only when InitQuestItem turned on the time-limit panel. It re-checks the end time
		// each frame, so a quest that expires while shown turns grey and unplayable.
		if (this._nullExtraInfoR.activeSelf && this._nullTimeLimit.activeSelf)
		{
			int timeLeft = this._questDigest.flag.time.end - DataManager.getServerTime();
			string timeLeftText;
			if (timeLeft < 0)
			{
				this._isPlayable = false;
				this._newIcon.enabled = false;
				this._baseSprite.color = UnityEngine.Color.gray;
				timeLeftText = Text.Get("QuestListItem_729");
			}
			else
			{
				timeLeftText = DataManager.getDiffTime(this._questDigest.flag.time.end, true);
			}
			for (int j = 0; j < this._txtTimeLeft.Length; j++)
			{
				this._txtTimeLeft[j].text = timeLeftText;
			}
		}
	}

	/// <summary>
	/// Resets and rebuilds the whole row for a quest. A reused row must go through this before its
	/// slots, icons or mission state are valid. It ends with SetMissionIcon and then turns colour
	/// inheritance back on.
	/// </summary>
	public void InitQuestItem(MapTextureManager texManager, UnityEngine.GameObject parent, QuestDigest data)
	{
		this._mapTexManager = texManager;
		this._parentObj = parent;
		this._questDigest = data;
		this._cleared = false;
		this._effectState = QuestListItem.ClearEffectState.Max;
		this._inheritColor.enabled = false;
		this._baseSprite.color = UnityEngine.Color.white;
		this._isPlayable = true;
		this._newIcon.enabled = data.isNewQuest;
		this._titleTxt.text = data.name;
		float aPBonus = DataManager.various.GetAPBonus(data.quest_id);
		// The cost is truncated toward zero. For example, stamina 15 with a 0.5 bonus gives 7.5,
		// which becomes 7, and the label takes the bonus colour.
		int apCost = (int)((float)data.stamina * aPBonus);
		if (aPBonus < 1f)
		{
			this._apVal.color = this._txtColBonus;
		}
		else
		{
			this._apVal.color = UnityEngine.Color.white;
		}
		this._apVal.text = apCost.ToString();
		this._difficulty.text = data.difficulty.ToString();
		this._difficult_icon.SetActive(true);
		this._nullCheckBox.SetActive(true);
		this._nullWaveInfo.SetActive(false);
		// Clears every slot's pending state so nothing carries over from an earlier quest.
		for (int i = 0; i < this._compIconName.Length; i++)
		{
			this._effectFlg[i] = false;
			this._compIconName[i] = string.Empty;
			this._compIconAtlas[i] = QuestListItem.AtlasType.Max;
		}
		// A treasure list selects the treasure-slot layout. Step quests keep isRewardClosed true,
		// so their reward box is always drawn closed.
		bool isRewardClosed = true;
		if (data.eneset_treasure != null)
		{
			isRewardClosed = this.InitFreeQuest(data);
		}
		else
		{
			int chapter_cnt = data.chapter_cnt;
			int clearedSteps = data.stepCurrent;
			int filledSteps = clearedSteps;
			// For a just-cleared quest every step counts as cleared but one fewer is filled, so
			// the last step can animate. With chapter_cnt 3, steps 0–1 are filled and slot 2 is
			// flagged.
			if (data.quest_id == DataManager.quest.lastClearedQuestID)
			{
				clearedSteps = chapter_cnt;
				filledSteps = chapter_cnt - 1;
				this._cleared = true;
			}
			else if (PanelTown._setQuestEffect && DataManager.quest.lastPlayedQuest != null && DataManager.quest.lastPlayedQuest.quest_id == data.quest_id)
			{
				filledSteps = DataManager.quest.lastPlayedQuest.stepCurrent;
			}
			for (int j = 0; j < this._clearIcon.Length; j++)
			{
				this._clearIconTex[j].gameObject.SetActive(false);
				// Slots past the quest's step count are hidden.
				if (j >= chapter_cnt)
				{
					this._clearIcon[j].gameObject.SetActive(false);
				}
				else
				{
					this._clearIcon[j].gameObject.SetActive(true);
					this._clearIcon[j].enabled = false;
					this._clearIcon[j].atlas = this._mapAtlas;
					if (j < filledSteps)
					{
						this._clearIcon[j].spriteName = this._stepFill;
						this._clearIcon[j].alpha = 1f;
					}
					else
					{
						this._clearIcon[j].spriteName = this._stepEmpty;
						this._clearIcon[j].alpha = this._disabledAlpha;
					}
					this._clearIcon[j].enabled = true;
					this._clearIcon[j].MakePixelPerfect();
					this._clearIcon[j].transform.localScale = new UnityEngine.Vector3(32f, 32f, 1f);
				}
			}
			// Only the last newly cleared step is flagged, even if the play advanced more than one
			// step.
			if (filledSteps < clearedSteps)
			{
				this._effectFlg[clearedSteps - 1] = true;
			}
		}
		this._nullExtraInfoL.SetActive(false);
		this._nullExtraInfoR.SetActive(false);
		// A dummy texture shows until SetQuestIcon finds the real one; _setIcons arms that retry.
		this._IconTex.enabled = false;
		this._IconTex.mainTexture = this._mapTexManager.GetDummyIconTex();
		this._IconTex.enabled = true;
		this._setIcons = true;
		this._questIconName = string.Empty;
		this._IconSprite.gameObject.SetActive(false);
		this._IconTex.gameObject.SetActive(true);
		string iconName = string.Empty;
		// The icon is chosen in this order: the named "QI_" icon, then the id-based one (quest 42
		// gives "QI_000042"), as long as the server has the file; otherwise a per-type default is
		// picked below.
		string idIconName = string.Format("QI_{0:D6}", data.quest_id);
		if (data.icon != null)
		{
			iconName = "QI_" + data.icon;
		}
		if (iconName.Length > 0 && DataManager.file.isServerFileExists("Town", iconName))
		{
			this._questIconName = iconName;
		}
		else if (DataManager.file.isServerFileExists("Town", idIconName))
		{
			this._questIconName = idIconName;
		}
		if (data.type == QuestType.Main)
		{
			this._baseSprite.spriteName = "main_gui_QuestPanel_02";
			this._apVal.effectColor = this._txtEffColRed;
			if (this._questIconName.Length == 0)
			{
				this._questIconName = this._mapTexManager.GetIconTexName(MapTextureManager._iconIdMain);
			}
			EpisodeDesc episodeDesc = DataManager.episode.getEpisodeDesc(data.quest_id);
			// Indices are zero-based and shown one-based, and episodes past 10 wrap down by 10.
			// Index 12 with step 1 shows "3-2".
			int episodeNo = episodeDesc.index + 1;
			int stepNo = episodeDesc.step + 1;
			if (episodeNo > 10)
			{
				episodeNo -= 10;
			}
			this._episodeNum.gameObject.SetActive(true);
			this._episodeNum.text = string.Concat(new object[]
			{
				episodeNo,
				"-",
				stepNo
			});
		}
		else if (data.type == QuestType.Side)
		{
			this._baseSprite.spriteName = "main_gui_QuestPanel_02";
			this._apVal.effectColor = this._txtEffColRed;
			if (this._questIconName.Length == 0)
			{
				this._questIconName = this._mapTexManager.GetIconTexName(MapTextureManager._iconIdSide);
			}
			EpisodeDesc episodeDesc = DataManager.episode.getEpisodeDesc(data.quest_id);
			int episodeNo = episodeDesc.index + 1;
			int stepNo = episodeDesc.step + 1;
			this._episodeNum.gameObject.SetActive(true);
			this._episodeNum.text = episodeNo + "-" + stepNo;
		}
		else if (data.type == QuestType.Free)
		{
			// For Free quests the episode id picks the icon and is checked as an owned card. A
			// card that is not owned greys the row, makes it unplayable, replaces the title and
			// hides the difficulty.
			EpisodeDesc episodeDesc = DataManager.episode.getEpisodeDesc(data.quest_id);
			int id = episodeDesc.id;
			this._baseSprite.spriteName = "main_gui_QuestPanel_01";
			this._apVal.effectColor = this._txtEffColBlue;
			if (this._questIconName.Length == 0)
			{
				if (id > 0)
				{
					this._questIconName = this._mapTexManager.GetIconTexName(id);
				}
				else
				{
					this._questIconName = this._mapTexManager.GetIconTexName(MapTextureManager._iconIdFree);
				}
			}
			this._episodeNum.gameObject.SetActive(false);
			if (!DataManager.user.player.IsOwnedCard(id))
			{
				this._isPlayable = false;
				this._baseSprite.color = UnityEngine.Color.gray;
				this._titleTxt.text = Text.Get("QuestListItem_730");
				this._difficult_icon.SetActive(false);
				this._difficulty.text = string.Empty;
			}
		}
		else if (data.type == QuestType.Campaign)
		{
			this._baseSprite.spriteName = "main_gui_QuestPanel_01";
			this._apVal.effectColor = this._txtEffColBlue;
			if (this._questIconName.Length == 0)
			{
				this._questIconName = this._mapTexManager.GetIconTexName(MapTextureManager._iconIdChain);
			}
			int campaignNo = 0;
			int stepNo = 0;
			// Campaign numbers are shown exactly as returned, with no +1.
			DataManager.episode.getCampaginIndex(data.quest_id, out campaignNo, out stepNo);
			this._episodeNum.gameObject.SetActive(true);
			this._episodeNum.text = string.Concat(new object[]
			{
				campaignNo,
				"-",
				stepNo
			});
		}
		else if (data.type == QuestType.Event && data.eneset_treasure == null)
		{
			this._baseSprite.spriteName = "main_gui_QuestPanel_02";
			this._apVal.effectColor = this._txtEffColRed;
			if (this._questIconName.Length == 0)
			{
				this._questIconName = this._mapTexManager.GetIconTexName(MapTextureManager._iconIdEvent);
			}
			this._episodeNum.gameObject.SetActive(false);
		}
		else
		{
			this._baseSprite.spriteName = "main_gui_QuestPanel_03";
			this._apVal.effectColor = this._txtEffColGreen;
			this._episodeNum.gameObject.SetActive(false);
			// Endless quests show wave progress instead of the check boxes. For example,
			// continue_count 1 gives 0 continues left, which turns label 0 red and shows the
			// no-continue text, while continue_count 3 shows "2". A negative count leaves the
			// right panel off.
			if (data.is_infinite)
			{
				if (this._questIconName.Length == 0)
				{
					this._questIconName = this._mapTexManager.GetIconTexName(MapTextureManager._iconIdChallenge);
				}
				this._nullCheckBox.SetActive(false);
				this._nullWaveInfo.SetActive(true);
				QuestCurrent questCurrent = DataManager.quest.findCurrent(data.quest_id);
				DebugUtils.Assert(data.wave_cnt > 0, "Unable to acquire data.wave_cnt");
				int wave_cnt = data.wave_cnt;
				int wave = questCurrent.wave;
				int continuesLeft = questCurrent.continue_count - 1;
				string waveText = wave.ToString() + "/" + wave_cnt.ToString();
				if (continuesLeft == 0)
				{
					this._txtWaveNum[0].text = "[FF0000]" + waveText + "[-]";
				}
				else
				{
					this._txtWaveNum[0].text = waveText;
				}
				this._txtWaveNum[1].text = waveText;
				if (continuesLeft >= 0)
				{
					this._nullExtraInfoR.SetActive(true);
					this._nullTimeLimit.SetActive(false);
					string continueText = string.Empty;
					if (continuesLeft == 0)
					{
						this._noContinueTxt.SetActive(true);
						this._nullContinueNum.SetActive(false);
					}
					else
					{
						this._nullContinueNum.SetActive(true);
						this._noContinueTxt.SetActive(false);
						continueText = continuesLeft.ToString();
					}
					this._txtContinueNum[0].text = continueText;
					this._txtContinueNum[1].text = continueText;
				}
			}
			else if (this._questIconName.Length == 0)
			{
				if (data.type == QuestType.Other)
				{
					this._questIconName = this._mapTexManager.GetIconTexName(MapTextureManager._iconIdSpQuest);
				}
				else
				{
					this._questIconName = this._mapTexManager.GetIconTexName(MapTextureManager._iconIdFree);
				}
			}
		}
		// Before the start time the row is unplayable but not greyed. Inside the window the
		// countdown panel is shown, and Update refreshes it. After the end the row is unplayable
		// and grey, unless this quest was the last one played and it went from incomplete to
		// complete on that play.
		if (!data.is_infinite && data.isTimeLimited)
		{
			DebugUtils.Assert(data.flag != null && data.flag.time != null, "Incorrect time setting for limited time Quest");
			if (data.flag.time.start > DataManager.getServerTime())
			{
				this._isPlayable = false;
			}
			else
			{
				int timeLeft = data.flag.time.end - DataManager.getServerTime();
				if (timeLeft >= 0)
				{
					this._isPlayable = true;
					this._nullExtraInfoR.SetActive(true);
					this._nullTimeLimit.SetActive(true);
					this._nullContinueNum.SetActive(false);
					this._noContinueTxt.SetActive(false);
				}
				else
				{
					this._isPlayable = false;
					if (DataManager.quest.lastPlayedQuest == null || DataManager.quest.lastPlayedQuest.quest_id != data.quest_id || DataManager.quest.lastPlayedQuest.isComplete || !data.isComplete)
					{
						this._baseSprite.color = UnityEngine.Color.gray;
					}
				}
			}
		}
		// Lines are collected in this order: event parameters, then the fixed-helper notice, then
		// the no-continue notice.
		QuestEventData questEventData = DataManager.various.GetQuestEventData(data.quest_id);
		FixedHelperData fixedHelperData = data.getFixedHelperData();
		bool disable_continue = data.disable_continue;
		if (questEventData != null || fixedHelperData != null || disable_continue)
		{
			if (questEventData != null)
			{
				this._extraInfoList = questEventData.GetQuestEventParamTxt();
			}
			else
			{
				this._extraInfoList = new System.Collections.Generic.List<string>();
			}
			if (fixedHelperData != null)
			{
				this._extraInfoList.Add(Text.Get("QuestListItem_v2_507"));
			}
			if (disable_continue)
			{
				this._extraInfoList.Add(Text.Get("QuestListItem_v2_506"));
			}
			if (this._extraInfoList != null && this._extraInfoList.Count > 0)
			{
				this._nullExtraInfoL.SetActive(true);
				this._curInfoIdx = 0;
				this._extraInfoTxt[0].text = this._extraInfoList[0];
				this._extraInfoTxt[1].text = this._extraInfoList[0];
				// With more than one line, the scale tween starts after 1.5 and TweenExtraTxt
				// cycles through the texts.
				if (this._extraInfoList.Count > 1)
				{
					this._tweenExtraTxt.enabled = true;
					this._tweenExtraTxt.ResetForward();
					this._tweenExtraTxt.delay = 1.5f;
					this._tweenExtraTxt.Play(true);
				}
				else
				{
					this._tweenExtraTxt.enabled = false;
				}
			}
		}
		// The right panel's background depends on whether the left panel is also visible.
		if (this._nullExtraInfoR.activeSelf)
		{
			if (this._nullExtraInfoL.activeSelf)
			{
				this._infoBaseR[0].SetActive(false);
				this._infoBaseR[1].SetActive(true);
			}
			else
			{
				this._infoBaseR[0].SetActive(true);
				this._infoBaseR[1].SetActive(false);
			}
		}
		// Icon names without "QI" are drawn as an atlas sprite; Free quests always keep the
		// texture.
		if (data.type != QuestType.Free && !this._questIconName.Contains("QI"))
		{
			this._IconTex.gameObject.SetActive(false);
			this._IconSprite.gameObject.SetActive(true);
			this._IconSprite.spriteName = this._questIconName;
		}
		if (data.type != QuestType.Free && !this._questIconName.Contains("QI"))
		{
			this._IconTex.gameObject.SetActive(false);
			this._IconSprite.gameObject.SetActive(true);
			this._IconSprite.spriteName = this._questIconName;
		}
		if (data.reward_data == null || data.reward_data.box == TreasureType.None || data.reward_data.box == TreasureType.Max)
		{
			// With no reward box, Free quests show a fixed sprite tinted to the row colour; other
			// quests show nothing.
			if (data.type == QuestType.Free)
			{
				this._itemIcon.enabled = true;
				this._itemIcon.spriteName = "main_gui_icon_skill_01";
				this._itemIcon.color = this._baseSprite.color;
				this._itemIcon.MakePixelPerfect();
				this._bonusLogo.enabled = false;
			}
			else
			{
				this._itemIcon.enabled = false;
				this._bonusLogo.enabled = false;
			}
		}
		else
		{
			this.SetTreasureBoxType(data.reward_data.type, data.reward_data.box, isRewardClosed);
		}
		// Clearing the flag first keeps SetMissionIcon from returning early on a reused row.
		this._playMissionClearEffect = false;
		this._missionId = -1;
		this.SetMissionIcon();
		this._inheritColor.enabled = true;
	}

	/// <summary>
	/// The object is deactivated first, so it stops showing and updating before NGUITools destroys
	/// it.
	/// </summary>
	public void DestroyItem()
	{
		base.gameObject.SetActive(false);
		NGUITools.Destroy(base.gameObject);
	}

	/// <summary>
	/// Applies queued slot icons and the quest icon once the texture manager can supply them. Slots
	/// still flagged for an effect are skipped, because Update's effect pass reveals those.
	/// _setIcons stays true while any texture is still missing.
	/// </summary>
	private void SetQuestIcon()
	{
		bool iconsReady = true;
		UnityEngine.Texture2D mainTexture = null;
		for (int i = 0; i < this._clearIcon.Length; i++)
		{
			if (this._compIconName[i].Length > 0)
			{
				if (!this._effectFlg[i])
				{
					if (this._compIconAtlas[i] == QuestListItem.AtlasType.Card || this._compIconAtlas[i] == QuestListItem.AtlasType.Fragment)
					{
						mainTexture = this._mapTexManager.GetIconTexture(this._compIconName[i]);
						if (mainTexture == null)
						{
							iconsReady = false;
						}
						else
						{
							this._clearIconTex[i].gameObject.SetActive(true);
							this._clearIconTex[i].enabled = false;
							this._clearIconTex[i].mainTexture = mainTexture;
							this._clearIconTex[i].enabled = true;
							this._compIconName[i] = string.Empty;
						}
					}
					else
					{
						// Atlas sprites need no loading, so they are applied and cleared at once.
						this._clearIcon[i].spriteName = this._compIconName[i];
						this._clearIcon[i].enabled = true;
						this._clearIcon[i].gameObject.SetActive(true);
						this._compIconName[i] = string.Empty;
					}
				}
			}
		}
		if (this._questIconName.Length > 0)
		{
			mainTexture = this._mapTexManager.GetIconTexture(this._questIconName);
			if (mainTexture != null)
			{
				this._IconTex.enabled = false;
				this._IconTex.mainTexture = mainTexture;
				this._IconTex.enabled = true;
			}
			else
			{
				iconsReady = false;
			}
		}
		this._setIcons = !iconsReady;
	}

	/// <summary>
	/// Builds one hidden clear-effect instance per flagged slot, placed at that slot's icon, and
	/// puts the state back to idle. It returns whether any were built; PlayStepEffect depends on
	/// this list.
	/// </summary>
	public bool SetStepEffect()
	{
		this._effectState = QuestListItem.ClearEffectState.Max;
		this._objClearEffect.Clear();
		UnityEngine.GameObject clearEffect = null;
		for (int i = 0; i < this._effectFlg.Length; i++)
		{
			if (this._effectFlg[i])
			{
				clearEffect = NGUITools.AddChild(this._nullClearEffect, UnityEngine.Resources.Load("2D/Prefab/Map/QuestClearEffect") as UnityEngine.GameObject);
				UnityEngine.Vector3 localPosition = this._clearIcon[i].transform.localPosition;
				clearEffect.transform.localPosition = localPosition;
				this._objClearEffect.Add(clearEffect);
				clearEffect.SetActive(false);
			}
		}
		return this._objClearEffect.Count > 0;
	}

	/// <summary>
	/// Starts the Waiting countdown with the given delay. It returns false, leaving the state
	/// unchanged, when SetStepEffect built nothing.
	/// </summary>
	public bool PlayStepEffect(float delay)
	{
		if (this._objClearEffect.Count == 0)
		{
			return false;
		}
		this._counter = delay;
		this._effectState = QuestListItem.ClearEffectState.Waiting;
		return true;
	}

	/// <summary>
	/// A negative id means the quest has no mission. Missions not yet cleared always show the icon.
	/// A cleared mission shows it only right after this quest was played, when the last challenged
	/// mission is this one and still in Challenge state; that case also arms the clear effect.
	/// </summary>
	public void SetMissionIcon()
	{
		if (this._playMissionClearEffect)
		{
			return;
		}
		this._missionId = DataManager.missionlist.IsMissionExist(this._questDigest.quest_id);
		MissionDigest missionDigest = null;
		bool showMissionIcon = false;
		if (this._missionId >= 0)
		{
			missionDigest = DataManager.missionlist.GetDigestProgress(this._missionId);
			if (missionDigest != null)
			{
				if (missionDigest.status == MissionStatus.Cleared)
				{
					if (PanelTown._setQuestEffect && DataManager.quest.lastPlayedQuest != null && DataManager.quest.lastPlayedQuest.quest_id == this._questDigest.quest_id)
					{
						MissionDigest lastChallengedMission = DataManager.missionlist.lastChallengedMission;
						if (lastChallengedMission != null && lastChallengedMission.id == missionDigest.id && lastChallengedMission.status == MissionStatus.Challenge)
						{
							showMissionIcon = true;
							this._playMissionClearEffect = true;
						}
					}
				}
				else
				{
					showMissionIcon = true;
				}
			}
		}
		this._missionIcon.SetActive(showMissionIcon);
		this._missionIconEffect.SetActive(false);
		bool showMissionNo = false;
		if (showMissionIcon)
		{
			// The mission icon replaces the new-quest mark.
			this._newIcon.enabled = false;
			this.ResetMissionFlgAnimation();
			if (missionDigest != null && missionDigest.sub_id != null && missionDigest.sub_id.Length > 0)
			{
				showMissionNo = true;
				this._txtMissionNo.text = missionDigest.sub_id;
			}
		}
		this._nullMissionNo.SetActive(showMissionNo);
		this._missionEffectTween.gameObject.SetActive(false);
		this._missionEffect.SetActive(false);
	}

	/// <summary>
	/// Works only when SetMissionIcon armed the effect and the icon is visible. It flies the effect
	/// to the target given by a PanelTown on the parent; with no PanelTown the effect is shown
	/// without moving, and the method still returns true.
	/// </summary>
	public bool SetMissionClearEffect()
	{
		if (!this._missionIcon.activeSelf || !this._playMissionClearEffect)
		{
			return false;
		}
		this._missionIconEffect.SetActive(true);
		this._missionEffectTween.gameObject.SetActive(true);
		this._missionEffect.SetActive(true);
		PanelTown panelTown = this._parentObj.GetComponent<PanelTown>();
		if (panelTown != null)
		{
			this._missionEffectTween.to = panelTown.GetEffectTargetTrans();
			this._missionEffectTween.ResetForward();
			this._missionEffectTween.Play(true);
		}
		return true;
	}

	/// <summary>
	/// Turns on the highlight when this row's mission is the one selected in PanelMissionBase.
	/// </summary>
	public void ResetMissionFlgAnimation()
	{
		if (!this._missionIcon.activeSelf || this._missionId < 0)
		{
			return;
		}
		if (PanelMissionBase._selectedQuestMission == this._missionId && !this._missionIconEffect.activeSelf)
		{
			this._missionIconEffect.SetActive(true);
		}
	}

	public bool IsCleared()
	{
		return this._cleared;
	}

	public void BringIn()
	{
		base.gameObject.SetActive(true);
	}

	public void Dismiss()
	{
		base.gameObject.SetActive(false);
	}

	public QuestDigest GetQuestDigest()
	{
		return this._questDigest;
	}

	public int GetQuestID()
	{
		return this._questDigest.quest_id;
	}

	public QuestType GetQuestType()
	{
		return this._questDigest.type;
	}

	public int GetMissionId()
	{
		return this._missionId;
	}

	/// <summary>
	/// True during both Waiting and Playing.
	/// </summary>
	public bool IsEffectPlaying()
	{
		return this._effectState != QuestListItem.ClearEffectState.Max;
	}

	/// <summary>
	/// Returns null if the first collider is not a BoxCollider.
	/// </summary>
	public UnityEngine.BoxCollider GetBtnCollider()
	{
		return this._colliders[0] as UnityEngine.BoxCollider;
	}

	/// <summary>
	/// Lays out treasure slots and returns whether the reward box should look closed. It returns
	/// false only for a quest that was already complete before this visit. An empty or missing
	/// treasure list hides every slot and returns true.
	/// </summary>
	private bool InitFreeQuest(QuestDigest data)
	{
		ItemDetail[] eneset_treasure = data.eneset_treasure;
		if (eneset_treasure == null || eneset_treasure.Length == 0)
		{
			for (int i = 0; i < this._clearIcon.Length; i++)
			{
				this._clearIcon[i].gameObject.SetActive(false);
				this._clearIconTex[i].gameObject.SetActive(false);
			}
			return true;
		}
		bool isRewardClosed = true;
		// A slot that was closed on the previous play and is open now gets flagged for the reveal
		// effect.
		if (PanelTown._setQuestEffect && DataManager.quest.lastPlayedQuest != null && DataManager.quest.lastPlayedQuest.quest_id == data.quest_id)
		{
			QuestDigest lastPlayedQuest = DataManager.quest.lastPlayedQuest;
			if (!lastPlayedQuest.isComplete && data.isComplete)
			{
				this._cleared = true;
			}
			ItemDetail[] lastTreasure = lastPlayedQuest.eneset_treasure;
			if (lastTreasure != null)
			{
				for (int j = 0; j < lastTreasure.Length; j++)
				{
					if (lastTreasure[j].isClosed && !eneset_treasure[j].isClosed)
					{
						this._effectFlg[j] = true;
					}
				}
			}
		}
		if (!this._cleared && data.isComplete)
		{
			isRewardClosed = false;
		}
		// There are three cases per slot: past the list it is hidden; closed or just opened, it
		// shows the unknown box; opened earlier, it shows the reward straight away.
		for (int k = 0; k < this._clearIcon.Length; k++)
		{
			this._compIconName[k] = string.Empty;
			if (k >= eneset_treasure.Length)
			{
				this._clearIcon[k].gameObject.SetActive(false);
				this._clearIconTex[k].gameObject.SetActive(false);
			}
			else if (eneset_treasure[k].isClosed || this._effectFlg[k])
			{
				this._clearIconTex[k].gameObject.SetActive(false);
				this._clearIcon[k].gameObject.SetActive(true);
				this._clearIcon[k].alpha = 1f;
				this._clearIcon[k].enabled = false;
				this._clearIcon[k].atlas = this._mapAtlas;
				this._clearIcon[k].spriteName = this._unknownBox;
				this._clearIcon[k].enabled = true;
				this._clearIcon[k].MakePixelPerfect();
				this._clearIcon[k].transform.localScale = new UnityEngine.Vector3(32f, 32f, 1f);
				UnityEngine.Vector3 localPosition = this._clearIcon[k].transform.localPosition;
				// The box sits at z 0, and revealed item icons at z -1.
				localPosition.z = 0f;
				this._clearIcon[k].transform.localPosition = localPosition;
				// A just-opened slot keeps the box for now and queues its reward, which Update's
				// effect pass reveals.
				if (this._effectFlg[k])
				{
					if (eneset_treasure[k].isCardType)
					{
						this._compIconAtlas[k] = QuestListItem.AtlasType.Card;
						this._compIconName[k] = this._mapTexManager.GetIconTexName(eneset_treasure[k].id);
					}
					else if (eneset_treasure[k].isFragment)
					{
						this._compIconAtlas[k] = QuestListItem.AtlasType.Fragment;
						this._compIconName[k] = this._mapTexManager.GetIconTexName(eneset_treasure[k].id);
						this._clearIconTex[k].shader = UnityEngine.Shader.Find("Unlit/Transparent Invert (SoftClip)");
					}
					else
					{
						this._compIconAtlas[k] = QuestListItem.AtlasType.Item;
						string iconName = string.Empty;
						string itemName = string.Empty;
						ItemTreasureBox.GetIconName(eneset_treasure[k], out iconName, out itemName);
						this._compIconName[k] = iconName;
					}
				}
			}
			else
			{
				bool isFragment = eneset_treasure[k].isFragment;
				// Card and fragment rewards show the dummy texture and queue their real texture
				// for SetQuestIcon.
				if (eneset_treasure[k].isCardType || isFragment)
				{
					this._clearIcon[k].gameObject.SetActive(false);
					this._clearIconTex[k].gameObject.SetActive(true);
					this._clearIconTex[k].enabled = false;
					this._clearIconTex[k].mainTexture = this._mapTexManager.GetDummyIconTex();
					this._clearIconTex[k].enabled = true;
					if (isFragment)
					{
						this._compIconAtlas[k] = QuestListItem.AtlasType.Fragment;
						this._clearIconTex[k].shader = UnityEngine.Shader.Find("Unlit/Transparent Invert (SoftClip)");
					}
					else
					{
						this._compIconAtlas[k] = QuestListItem.AtlasType.Card;
					}
					this._compIconName[k] = this._mapTexManager.GetIconTexName(eneset_treasure[k].id);
				}
				else
				{
					this._clearIconTex[k].gameObject.SetActive(false);
					this._clearIcon[k].gameObject.SetActive(true);
					this._clearIcon[k].alpha = 1f;
					this._clearIcon[k].enabled = false;
					this._compIconAtlas[k] = QuestListItem.AtlasType.Item;
					this._clearIcon[k].atlas = this._itemAtlas;
					string iconName = string.Empty;
					string itemName = string.Empty;
					ItemTreasureBox.GetIconName(eneset_treasure[k], out iconName, out itemName);
					this._clearIcon[k].spriteName = iconName;
					this._clearIcon[k].enabled = true;
					UnityEngine.Transform transform = this._clearIcon[k].transform;
					transform.localScale = this._compIconSize;
					UnityEngine.Vector3 localPosition = transform.localPosition;
					localPosition.z = -1f;
					transform.localPosition = localPosition;
				}
			}
		}
		return isRewardClosed;
	}

	/// <summary>
	/// Picks the reward-box sprite and the bonus logo colour. A box with no rarity, or a Normal
	/// card box, hides both. Stone and event-point boxes have their own sprite only while closed;
	/// once opened they fall through to the rarity sprites.
	/// </summary>
	private void SetTreasureBoxType(TreasureBoxType boxType, TreasureType rarityType, bool isClosed)
	{
		if (rarityType == TreasureType.None || rarityType == TreasureType.Max || (rarityType == TreasureType.Normal && boxType == TreasureBoxType.card))
		{
			this._itemIcon.enabled = false;
			this._bonusLogo.enabled = false;
			return;
		}
		this._itemIcon.enabled = true;
		this._bonusLogo.enabled = true;
		if (boxType == TreasureBoxType.stone && isClosed)
		{
			this._itemIcon.spriteName = "main_gui_icon_stone_M_01";
		}
		else if (boxType == TreasureBoxType.event_point && isClosed)
		{
			this._itemIcon.spriteName = "btl_gui_tresure_info_05";
		}
		else
		{
			// A rarity other than these three leaves the previous sprite name in place.
			switch (rarityType)
			{
			case TreasureType.Normal:
				if (isClosed)
				{
					this._itemIcon.spriteName = "btl_gui_tresure_info_01";
				}
				else
				{
					this._itemIcon.spriteName = "btl_gui_tresuer_info_01_open";
				}
				break;
			case TreasureType.Silver:
				if (isClosed)
				{
					if (boxType == TreasureBoxType.card)
					{
						this._itemIcon.spriteName = "main_gui_icon_arcana_M_02";
					}
					else
					{
						this._itemIcon.spriteName = "btl_gui_tresure_info_02";
					}
				}
				else
				{
					this._itemIcon.spriteName = "btl_gui_tresuer_info_02_open";
				}
				break;
			case TreasureType.Gold:
				if (isClosed)
				{
					if (boxType == TreasureBoxType.card)
					{
						this._itemIcon.spriteName = "main_gui_icon_arcana_M_03";
					}
					else
					{
						this._itemIcon.spriteName = "btl_gui_tresure_info_03";
					}
				}
				else
				{
					this._itemIcon.spriteName = "btl_gui_tresuer_info_03_open";
				}
				break;
			}
		}
		this._itemIcon.MakePixelPerfect();
		// The logo is white for a closed box on a playable row, grey once the box is opened, and
		// the row colour for a closed box on an unplayable row.
		if (isClosed && this._isPlayable)
		{
			this._bonusLogo.color = UnityEngine.Color.white;
		}
		else if (!isClosed)
		{
			this._bonusLogo.color = UnityEngine.Color.gray;
		}
		else
		{
			this._bonusLogo.color = this._baseSprite.color;
		}
	}

	/// <summary>
	/// Uses world y. For example, y 1.3 or -1.5 disables every collider and y 0 enables them. Each
	/// collider is written only when its state changes.
	/// </summary>
	private void UpdateCollider()
	{
		float y = this._myTrans.position.y;
		if (y > this._borderTop || y < this._borderBtm)
		{
			for (int i = 0; i < this._colliders.Length; i++)
			{
				if (this._colliders[i].enabled)
				{
					this._colliders[i].enabled = false;
				}
			}
		}
		else
		{
			for (int j = 0; j < this._colliders.Length; j++)
			{
				if (!this._colliders[j].enabled)
				{
					this._colliders[j].enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Hides every mission effect piece and clears the flag first, so SetMissionIcon can
	/// re-evaluate the icon instead of returning early.
	/// </summary>
	private void EffectTweenEnd()
	{
		this._missionEffectTween.gameObject.SetActive(false);
		this._missionEffect.SetActive(false);
		this._missionIcon.SetActive(false);
		this._missionIconEffect.SetActive(false);
		this._playMissionClearEffect = false;
		this.SetMissionIcon();
	}

	private void SelectMissionIcon()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		this._parentObj.SendMessage("ShowMissionInfo", this._missionId);
	}

	/// <summary>
	/// The touch sound plays even when the tap is refused. Cleared or unplayable rows send nothing
	/// to the parent.
	/// </summary>
	private void Execute()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		if (this._cleared || !this._isPlayable)
		{
			return;
		}
		// Hands the row's icon texture to the texture manager before the parent is told about the
		// selection.
		this._mapTexManager.SetSelectedQuestIcon((UnityEngine.Texture2D)this._IconTex.mainTexture);
		this._parentObj.SendMessage("SelectQuest", this._questDigest);
	}

	/// <summary>
	/// After a forward play, moves to the next text and plays back with no delay; after a reverse
	/// play, plays forward again after 1.5. With three texts the index goes 0, 1, 2, 0.
	/// </summary>
	private void TweenExtraTxt()
	{
		if (this._tweenExtraTxt.direction == AnimationOrTween.Direction.Forward)
		{
			this._curInfoIdx++;
			this._curInfoIdx %= this._extraInfoList.Count;
			this._extraInfoTxt[0].text = this._extraInfoList[this._curInfoIdx];
			this._extraInfoTxt[1].text = this._extraInfoList[this._curInfoIdx];
			this._tweenExtraTxt.ResetForward(false);
			this._tweenExtraTxt.delay = 0f;
			this._tweenExtraTxt.Play(false);
		}
		else
		{
			this._tweenExtraTxt.ResetForward();
			this._tweenExtraTxt.delay = 1.5f;
			this._tweenExtraTxt.Play(true);
		}
	}

	/// <summary>
	/// Max is the reset value InitQuestItem gives each slot before any reward type is known.
	/// </summary>
	private enum AtlasType
	{
		Map,
		Item,
		Card,
		Fragment,
		Max
	}

	/// <summary>
	/// Max is the idle state that Awake, InitQuestItem and SetStepEffect set.
	/// </summary>
	private enum ClearEffectState
	{
		Waiting,
		Playing,
		Max
	}
}
