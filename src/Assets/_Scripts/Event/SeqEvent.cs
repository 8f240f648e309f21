/*
 * Runs one drama scene as its own sequence and decides where play goes next. Before the sequence
 * starts, callers store the quest, chapter, battle timing, drama data and an optional next
 * sequence in the static _info through a SetDramaInfo overload. The state machine may show
 * PanelEventTitle first, waits until EventPlayer reports portraits, backgrounds and resources
 * ready, plays the drama, and then lets ExitEvent choose the next sequence. When a battle
 * completes a character quest, it shows PanelCharaQuestClear instead and, if a skill was unlocked,
 * the character's info screen.
 */
using UnityEngine;
using System;

public class SeqEvent : MonoBehaviour {

	public Camera				_uiCam;
	public EventPlayer			_eventPlayer;
	public GameObject			_nullTitle;
	public GameObject			_nullCharaClear;
	public GameObject			_nullCharaInfo;
	public GameObject[]			_edgeCoverLR;

	private dramaDataBase		_dramaDB;

	enum SeqState {
		InitDrama			= 0,

		Title				= 1,
		WaitForLoading		= 2,
		PlayingDrama		= 3,
		ClearEffect			= 4,
		CharaInfo			= 5,

		Done				= 6,

		FadeWait			= 7,

		Max					= 8,
	}
	SeqState				_state;


	QuestDigest				_questDigest;
	int						_questID;
	int						_chapterIdx;
	bool					_isBattleAfter;
	bool					_isTutorialEvent;

	PanelEventTitle			_panelTitle;
	PanelCharaQuestClear	_panelCharaClear;

	/// <summary>
	/// Static, so info stored before this component exists is still there when Start and Update
	/// read it.
	/// </summary>
	static DramaInfo		_info;

	PanelDisplayProfile		_panelProfile;



	public static void SetDramaInfo(int questID, int chapter, bool isBattleAfter, daDrama dramaData, string nextSeqName = null)
	{
		_info.questID			= questID;
		_info.chapter			= chapter;
		_info.isBattleAfter		= isBattleAfter;
		_info.dramaData			= dramaData;
		_info.isTutorial		= SequenceManager.IsTutorial();
		_info.nextSequence		= nextSeqName;
	}

	public static void SetDramaInfo(daDrama dramaData, string nextSeqName)
	{
		// Not after a battle, so ExitEvent never takes the quest-clear paths for these dramas.
		_info.questID			= -1;
		_info.chapter			= 0;
		_info.isBattleAfter		= false;
		_info.dramaData			= dramaData;
		_info.isTutorial		= SequenceManager.IsTutorial();
		_info.nextSequence		= nextSeqName;
	}


	//-----------------------
	// MonoBechaviour methods
	//-----------------------
	void Awake()
	{
		// InitDrama overwrites both from _info before either is used.
		_questID				= 210003;
		_chapterIdx				= 1;
		_panelTitle				= null;
		_panelCharaClear		= null;
		_dramaDB				= new dramaDataBase();
	}


	void Start()
	{
		SoundManager.GetBgmPlayer().Stop();

		_isTutorialEvent		= _info.isTutorial;

		_state					= SeqState.InitDrama;

		DebugUtils.Assert((_info.dramaData != null), "Drama data is undefined");
	}


	void Update()
	{
		switch (_state) {
		case SeqState.InitDrama:
			_chapterIdx		= _info.chapter;
			_questID			= _info.questID;
			_questDigest		= DataManager.quest.getDigestProgress(_questID);

			_eventPlayer.LoadDramaData(_info.dramaData);

			_isBattleAfter		= _info.isBattleAfter;

			_dramaDB.add(_info.dramaData, true);

			// If EventPlayer cannot set up the episode, the drama is skipped and ExitEvent moves
			// on with no transition effect.
			bool loadres		= InitEvent();
			if (!loadres) {
				_state			= ExitEvent(TransitionType.None);
				break;
			}
			_state				= SeqState.WaitForLoading;

			if (_questDigest != null) {
				// The title card appears only on the first chapter: for tutorial events once the
				// tutorial is past Battle_End, otherwise only for a drama before a battle.
				if (_questDigest.currentChapterIdx == 0) {
					if (_isTutorialEvent) {
						TutorialStep step	= TutorialManager.GetCurrentTutorialStep();
						if (step > TutorialStep.Battle_End) {
							SetTitle();
							_state			= SeqState.Title;
						}
					}
					else {
						if (!_isBattleAfter) {
							SetTitle();
							_state			= SeqState.Title;
						}
					}
				}
			}
			break;


		case SeqState.Title:
			bool isTitleDone	= _panelTitle.IsTitleDone();
			if (isTitleDone) {
				// Update does nothing in FadeWait. The transition callback destroys the title,
				// returns to WaitForLoading and shows the loading icon if anything is still
				// loading.
				_state			= SeqState.FadeWait;
				SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
					NGUITools.Destroy(_panelTitle.gameObject);
					_panelTitle	= null;
					_state		= SeqState.WaitForLoading;
					if (!_eventPlayer.IsCharaTexReady() || !_eventPlayer.IsBgTexReady() || !_eventPlayer.IsResourceReady()) {
						SequenceManager.ShowLoadingIcon(true);
					}
				});
			}
			break;


		case SeqState.WaitForLoading:
			if ( true
				&& _eventPlayer.IsCharaTexReady()
				&& _eventPlayer.IsBgTexReady()
				&& _eventPlayer.IsResourceReady()
			) {
				SequenceManager.ShowLoadingIcon(false);
				SequenceManager.FinishTransition();
				_eventPlayer.StartEvent();
				_state			= SeqState.PlayingDrama;
			}
			break;


		case SeqState.PlayingDrama:
			if (_eventPlayer.IsDone()) {
				_state			= ExitEvent();
				// The skip flag is reported as 1 or 0.
				DataManager.accessor.reportScenarioPlay(_questID, _eventPlayer.dramaName, Convert.ToInt32(_eventPlayer.isSkipped));
				// Resources stay loaded when ExitEvent chose the clear effect; the ClearEffect
				// state unloads them later.
				if (_state == SeqState.Done) {
					_eventPlayer.UnloadResources();
				}
			}
			break;


		case SeqState.ClearEffect:
			if (_panelCharaClear.IsEffectDone()) {
				if (_panelCharaClear.IsAppendSkillOpen()) {
					int charaID			= _panelCharaClear.GetCharaID();
					CardInfo cardInfo	= null;
					int maxLv			= 0;
					// Picks the player's highest-level card of this character; the first one found
					// wins ties, and a card needs a level above 0 to be picked.
					foreach (var info in DataManager.user.player.card) {
						if ((info.ID == charaID) && (info.lv > maxLv)) {
							maxLv		= info.lv;
							cardInfo	= info;
						}
					}
					if (cardInfo != null) {
						SetCharaInfo(cardInfo);
						_state =		SeqState.CharaInfo;
					}
				}

				// With no skill unlock or no matching card, the sequence ends and goes to the map.
				if (_state != SeqState.CharaInfo) {
					_eventPlayer.UnloadResources();
					_state				= SeqState.Done;
					SequenceManager.ChangeSequence("Map");
				}
			}
			break;
		}
	}


	void OnDestroy()
	{
		// Frees assets left over from the drama when the sequence object is destroyed.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}


	//----------------------
	// Local Functions
	//----------------------
	bool InitEvent()
	{
		// Chapter 2 after a battle with an ending drama gives key "2E"; only that case can set the
		// clear label, and only on the last chapter.
		string episodeKey			= _chapterIdx.ToString();
		bool isClear				= false;
		if (_isBattleAfter && DataManager.battle.hasEndingDrama) {
			episodeKey				+= "E";
			if (_questDigest != null && _questDigest.isLastChapter()) {
				isClear				= true;
			}
		}
		bool res					= _eventPlayer.Initialize(episodeKey);
		if (!res) {
			return false;
		}

		_eventPlayer.SetClearLabel(isClear);

		return true;
	}


	SeqState ExitEvent()
	{
		return ExitEvent(TransitionType.Fade);
	}


	SeqState ExitEvent(TransitionType transType)
	{
		// Checks in priority order: tutorial step, explicit next sequence, finished quest after a
		// battle, any other post-battle drama, and otherwise the battle the drama leads into. Only
		// a finished character quest returns ClearEffect; every other path returns Done.
		SeqState state				= SeqState.Done;

		if (_isTutorialEvent && TutorialManager.IsTutorialSequence()) {
			TutorialManager.NextTutorialSequence(true);
		}
		else if (_info.nextSequence != null) {
			SequenceManager.ChangeSequence(_info.nextSequence);
		}
		else if (_isBattleAfter && _questDigest != null && _questDigest.isLastChapter()) {
			QuestType type			= _questDigest.type;
			if ((type == QuestType.Main) || (type == QuestType.Side) || (type == QuestType.Campaign)) {
				SeqOption.SetQuestClearEffect(type, _questID);
				SequenceManager.ChangeSequence("Option");
			}
			else if (type == QuestType.Chara) {
				state				= SeqState.ClearEffect;
				SetCharaQuestClearEffect(_questDigest);
			}
			else {
				SequenceManager.ChangeSequence("Map");
			}
		}
		else if (_isBattleAfter) {
			SequenceManager.ChangeSequence("Map");
		}
		else {
			SequenceManager.ChangeSequence("Battle", transType);
		}

		return state;
	}


	void SetTitle()
	{
		DebugUtils.Assert(_questDigest != null, "Unable to get Quest Digest");
		if (_panelTitle == null) {
			GameObject obj					= NGUITools.AddChild(_nullTitle, Resources.Load("2D/Prefab/Event/Panel_EventTitle") as GameObject);
			_panelTitle						= obj.GetComponent<PanelEventTitle>();
		}
		SequenceManager.FinishTransition();
		// The skip, skip-all and back-log controls are hidden while the title card shows.
		_eventPlayer.HideSkipButton(true);
		_eventPlayer.HideSkipAllBtn(true);
		_eventPlayer.HideBackLog();

		_panelTitle.SetTitle(_questDigest);
	}


	void SetCharaQuestClearEffect(QuestDigest digest)
	{
		GameObject obj				= NGUITools.AddChild(_nullCharaClear, Resources.Load("2D/Prefab/Event/Panel_CharaClearEffect") as GameObject);
		_panelCharaClear			= obj.GetComponent<PanelCharaQuestClear>();

		EpisodeDesc desc			= DataManager.episode.getEpisodeDesc(digest.quest_id);
		// The portrait comes from textures EventPlayer already holds, named from the episode ID;
		// 42 gives cha_2d_whole_00042.
		string tex_name				= string.Format("cha_2d_whole_{0:D5}", desc.id);
		Texture2D charaTex			= _eventPlayer.GetCharaTexture(tex_name);

		// The event player is hidden and the panel set up only once the screen has faded.
		SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
			_eventPlayer.gameObject.SetActive(false);
			_panelCharaClear.SetClearEffect(desc.id, charaTex, digest);
		});
	}


	void SetCharaInfo( CardInfo tgtInfo )
	{
		for (int idx = 0; idx < _edgeCoverLR.Length; idx++ ) {
			_edgeCoverLR[idx].SetActive(true);
		}
		
		GameObject obj				= NGUITools.AddChild(_nullCharaInfo, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject);
		CharaInfo panelCharaInfo	= obj.GetComponentInChildren<CharaInfo>();
		panelCharaInfo.Initialize ( _uiCam, gameObject, CharaInfo.SideMenuType.Ability );

		// The clear panel's root is hidden behind the fade before the card appears.
		SequenceManager.StartTransition(TransitionType.Fade, delegate() {
			_nullCharaClear.SetActive(false);
			panelCharaInfo.Show( tgtInfo );
		});
	}




	//-------------------
	// Callback methods
	//-------------------
	void OnClickExit()
	{
		// Leaves for the map from any state, unloading the drama's resources first.
		_eventPlayer.UnloadResources();
		_state						= SeqState.Done;
		SequenceManager.ChangeSequence("Map");
	}
	
	private void DisplayUserProfile(string id)
	{
		// The profile panel is created once and reused for later IDs.
		if (_panelProfile == null) {
			GameObject obj;
			obj					= NGUITools.AddChild(_nullCharaInfo, Resources.Load("2D/Prefab/Friend/Panel_DisplayProfile") as GameObject);
			_panelProfile		= obj.GetComponent<PanelDisplayProfile>();
		}

		_panelProfile.Initialize(id);
		
		_panelProfile.BringIn ();
	}
}
