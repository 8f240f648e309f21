/*
 * Plays the card reward presentation. Callers first fill a static queue of card lists, and Start
 * takes one list, preloads its assets, and either waits for the gacha effect panel or shows the
 * first card. Update then runs a per-frame state machine over SeqState. It loads each card
 * texture, optionally plays a rare message animation, brings the card in, waits for a tap,
 * optionally plays a newcomer event, and ends on the get-list or chara info panel. The Done state
 * changes the scene according to the previous sequence name. Taps arrive through
 * FingerGestures.OnFingerTap, and while one card dismisses, the next may already be built as
 * _nextRewardCard so CardOut can swap to it without a fade.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SeqReward : MonoBehaviour {
	/// <summary>
	/// Chooses which rare message panels play before a card. For Both, the RareInfo timing and
	/// voice follow the Yggd animation, because only Pilica is tested there explicitly.
	/// </summary>
	private enum GachaEffectType
	{
		None,
		Pilica,
		Yggd,
		Both,
		Max,
	};

	/// <summary>
	/// Update has no case for FadeWait, ViewGetList, ViewCharaInfo, SendToPresentBox or Max, so the
	/// sequence idles in those states until a transition callback, a dialog or a button handler
	/// sets the next one. GoToComposoe shares the Done case.
	/// </summary>
	private enum SeqState
	{
		GachaEffect,
		SetRewardCard,
		Loading,
		RareInfo,
		CardIn,
		CardOut,
		NewCommerEvent,
		StartGetList,
		ViewGetList,
		ViewCharaInfo,
		FadeWait,
		SendToPresentBox,
		GoToComposoe,
		Done,
		Max,
	};

	#region INSPECTOR_VARIABLE
	[SerializeField]
	public Camera _camera;
	[SerializeField]
	public GameObject _nullGachaEffect;
	[SerializeField]
	public GameObject _nullRewardCard;
	[SerializeField]
	public GameObject _nullRarityEffect;
	[SerializeField]
	public GameObject _nullCharaInfo;
	[SerializeField]
	public GameObject _nullNewComer;
 	[SerializeField] 
	public GameObject _nullGetList;
	[SerializeField]
	public GameObject _nullRareInfo;
	[SerializeField]
	public GameObject _nullCommonPanel;
	[SerializeField]
	public TweenColor _fader;
	[SerializeField]
	public GameObject _nullReward;
	[SerializeField]
	public TweenRotation _shineEffect;
	[SerializeField]
	public UIButton _btnSkip;
	[SerializeField]
	public GameObject _btnCompose;    
	[SerializeField]
	public GameObject _btnSell;
	/// <summary>
	/// Toggled together by SetSideCover: shown while the chara info or get-list panel is up, hidden
	/// while cards are presented.
	/// </summary>
	[SerializeField]
	public GameObject[] _sideCover;
	#endregion INSPECTOR_VARIABLE

	#region PRIVATE_VARIABLE
	private PanelDisplayProfile _panelProfile;
	private PanelGachaEffect _gachaEffect;
	private CharaInfo _panelCardInfo;
	private PanelNewCommer _panelNewComer;
	private PanelGetCardList _panelGetList;

	/// <summary>
	/// Index of the next card SetCard will create, not of the card on screen. SetCard increments it
	/// after creating a card, so it equals the list count once the last card exists.
	/// </summary>
	private int _currentCardIndex		= 0;
	/// <summary>
	/// The card on screen. _nextRewardCard is built early while the current one dismisses, then
	/// promoted in the CardOut state.
	/// </summary>
	private RewardedCard _curRewardCard = null;
	private RewardedCard _nextRewardCard= null;

	private GameObject _rareInfoPilica	= null;
	private GameObject _rareInfoYggd	= null;
	private GachaEffectType _gachaEffectType = GachaEffectType.None;
	/// <summary>
	/// Set by SetRareGachaInfo and cleared once the voice plays in RareInfo (or by SetCard), so
	/// each rare message plays its voice at most once.
	/// </summary>
	private bool _playVoice = false;

	private SeqState _state;
	private string _lastSeq;
	/// <summary>
	/// Once a notOwnedCard is seen it stays true for the rest of the run, and the
	/// ShowToPresentBoxInfo dialog is shown before leaving the card run.
	/// </summary>
	private bool _sendToPresentBox = false;
	/// <summary>
	/// One-shot flag so the touch prompt appears once, after the card has finished entering.
	/// </summary>
	private bool _showTouchScreen = false;
	/// <summary>
	/// Decided in Awake and cleared by SetCard when a notOwnedCard appears; gates the compose and
	/// sell buttons on every panel that can show them.
	/// </summary>
	private bool _showComposeBtn = false;

	/// <summary>
	/// Static so the caller can set it before this scene loads; selects the gacha effect path and
	/// the rare messages, and is reset to false in Done.
	/// </summary>
	public	static bool _isLottery = false;
	private static List<CardInfo> _lastGetCardList = null;		// 直近にガチャで獲得したカード
	private static List<CardInfo> _currentGetCardList = null;		// 表示中の獲得したカード
	/// <summary>
	/// Each CreateNewCardList enqueues a new list and AddCardList appends to the most recent one,
	/// so cards always go to the last list created. Start dequeues exactly one list per run.
	/// </summary>
	private static Queue<List<CardInfo>> _getCardListQueue = new Queue<List<CardInfo>>();
	#endregion // PRIVATE_VARIABLE

	#region PUBLIC_METHOD
	/// <summary>
	/// CreateNewCardList must be called first: _lastGetCardList starts null, so calling this
	/// earlier throws a NullReferenceException.
	/// </summary>
	public static void AddCardList(CardInfo info)
	{
		_lastGetCardList.Add(info);
	}

	/// <summary>
	/// The same list object is held both in _lastGetCardList and in the queue, so later AddCardList
	/// calls fill the queued list in place.
	/// </summary>
	public static void CreateNewCardList()
	{
		_lastGetCardList = new List<CardInfo>();
		_getCardListQueue.Enqueue(_lastGetCardList);
	}

	/// <summary>
	/// Only empties the queue; _lastGetCardList is kept, so GetCardListNum still reports its count.
	/// </summary>
	public static void ClearNewCardList()
	{
		_getCardListQueue.Clear();
	}

	/// <summary>
	/// Counts the most recent list only, 0 before any list exists. Done clears the displayed list,
	/// so this returns 0 afterwards if that list was also the most recent one.
	/// </summary>
	public static int GetCardListNum()
	{
		if (_lastGetCardList == null) return 0;
		return _lastGetCardList.Count;
	}
	#endregion // PUBLIC_METHOD

	#region MONOBEHAVIOUR_METHOD
	/// <summary>
	/// Resets instance state before Start. The fader is shown only for a lottery so the gacha fade
	/// can play, and _state = Max keeps Update idle until Start picks a state.
	/// </summary>
	void Awake()
	{
		_nullReward.SetActive(false);
		if(!_isLottery)
		{
			_fader.gameObject.SetActive(false);
		}
		else
		{
			_fader.gameObject.SetActive(true);
		}

		_btnCompose.SetActive(false);
		_showComposeBtn = false;
		// Compose and sell are offered only outside the tutorial and when the scene was not
		// reached from Battle or Map.
		if (!SequenceManager.IsTutorial() && 
			SequenceManager.GetLastSequenceName() != "Battle" &&
			SequenceManager.GetLastSequenceName() != "Map")
		{
			_showComposeBtn = true;
		}

		_gachaEffect = null;
		_panelCardInfo = null;
		_panelNewComer = null;
		_panelGetList = null;

		_curRewardCard = null;
		_nextRewardCard= null;
		
		_rareInfoPilica = null;
		_rareInfoYggd = null;

		_sendToPresentBox = false;
		_showTouchScreen = false;

		_state = SeqState.Max;
	}

	/// <summary>
	/// With an empty queue it logs an error and jumps to Done, which still changes the scene using
	/// _lastSeq.
	/// </summary>
	void Start () {
		SoundManager.GetBgmPlayer().Stop();

		_lastSeq = SequenceManager.GetLastSequenceName();
		if(_getCardListQueue.Count == 0)
		{
			DebugUtils.LogError(Text.Get("SeqReward_v2_577"));
			_state = SeqState.Done;
			return;
		}
		_currentGetCardList = _getCardListQueue.Dequeue();
		SetSideCover(false);

		Reset();
		_currentCardIndex = 0;
		// The skip button only makes sense for several cards; SetCard later hides it on the last
		// card or disables it on newcomer cards.
		if(_currentGetCardList.Count > 1)
		{
			_btnSkip.gameObject.SetActive(true);
		}
		else
		{
			_btnSkip.gameObject.SetActive(false);
		}
		_gachaEffectType = GachaEffectType.None;

		// Recording starts only outside the tutorial with the option flag on. The pause and resume
		// calls below keep it running only while a card of rarity above 3 is shown.
		if (!SequenceManager.IsTutorial() && DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_KAMCORD))
		{
			KamcordManager.mgr.StartRecording();
		}

		// ガチャ演出を行う（演出の終了を待つ）
		if(_isLottery)
		{
			SequenceManager.ShowLoadingIcon(false);
			_nullReward.SetActive(false);
			// Lottery path: the gacha effect panel plays first, and the GachaEffect state polls
			// IsEffectEnd before calling SetCard.
			GameObject gachaEffectObject = NGUITools.AddChild(_nullGachaEffect, Resources.Load("2D/Prefab/Lottery/PanelGachaEffect") as GameObject);
			_gachaEffect = gachaEffectObject.GetComponent<PanelGachaEffect>();
			_fader.Play(true);

			// Requested here so the downloads overlap the gacha effect.
			PreloadCards ();

			_state = SeqState.GachaEffect;
		}
		// 報酬演出を行う
		else
		{
			// Reward path: SetCard runs at once and puts the state into SetRewardCard.
			PreloadCards ();
			SetCard();
			KamcordManager.mgr.PauseRecording();
		}
	}

	/// <summary>
	/// Queues low-priority downloads for every card: the full-size card texture and, for character
	/// cards, the whole-body image and the voice. IDs are padded to five digits, so ID 123 gives
	/// "cha_2d_card_00123". A single-card list also loads its 3D character, because that path can
	/// end on the chara info panel.
	/// </summary>
	private void PreloadCards()
	{
		foreach(CardInfo cardInfo in _currentGetCardList)
		{
			// カードのロード
			string cardAssetPath	= "Bundle/Card_OrgSize";
			string resName			= string.Format("cha_2d_card_{0:D5}", cardInfo.ID);
			AssetBundleManager.Get().DownloadRequest(typeof(Texture2D), cardAssetPath, resName, AssetBundleManager.ePriority.Low);

			// カードがキャラカードの場合はListにあるカードイメージもロード
			if(cardInfo.type == CardType.Character)
			{
				cardAssetPath	= "Bundle/Trimmed_Whole";
				resName			= string.Format("cha_2d_whole_{0:D5}", cardInfo.ID);
				AssetBundleManager.Get().DownloadRequest(typeof(Texture2D), cardAssetPath, resName, AssetBundleManager.ePriority.Low);

				// 1枚のみの場合は獲得カードリストで使用する３Ｄキャラも先行ロード
				if(_currentGetCardList.Count == 1)
				{
					CharacterFactory.LoadCharacter(cardInfo.ID, cardInfo.weaponid, false, eCharaType.PLAYER); 
				}

				// ボイスも先行ロード
				string cueSheetName = string.Format("VOICE_{0:D5}_1", cardInfo.ID);
				AssetBundleManager.Get().DownloadRequest(typeof(AudioClip), "Bundle/Voice", cueSheetName, AssetBundleManager.ePriority.Low);
			}
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		switch(_state)
		{
		case SeqState.GachaEffect:
			{
				if(_gachaEffect.IsEffectEnd())
				{
					_nullReward.SetActive(true);
					_gachaEffect.gameObject.SetActive(false);
					SetCard();
					KamcordManager.mgr.PauseRecording();
				}
			}
			break;
		// A one-frame step: the progress icon is shown only if the texture is not ready yet, then
		// Loading takes over.
		case SeqState.SetRewardCard:
			{
				if(_curRewardCard == null
				|| !_curRewardCard.IsTextureReady())
				{
					SequenceManager.ShowProgressIcon(true);
				}
				_state = SeqState.Loading;
			}
			break;
		case SeqState.Loading:
			{
				// Waits for the texture, then starts the shine and chooses between a rare message
				// and bringing the card in directly.
				if(_curRewardCard != null
				&& _curRewardCard.IsTextureReady())
				{
					SequenceManager.ShowProgressIcon(false);
					_shineEffect.gameObject.SetActive(true);
					_shineEffect.Play(true);

					int rarity = _curRewardCard.GetRarity();
					if ( !SequenceManager.IsTutorial() && _isLottery && _curRewardCard.GetRarity() >= 3)
					{
						// ガチャ演出発生を管理するフラグを真にする
						int flagNo = 1;
						DataManager.limitedDealConditions[flagNo].UpdateCondition(true);
					}

					// Rarity 4 to 6 marks the video as available and resumes recording; CardOut
					// and NewCommerEvent pause it again for such cards.
					if (_curRewardCard.GetRarity() > 3)
					{
						KamcordManager.mgr.SetVideoAvailable();
						KamcordManager.mgr.ResumeRecording();
					}

                    // GetGachaEffectType rolls a new random number each call, so cards of the same
                    // rarity can show different messages.
                    _gachaEffectType = GetGachaEffectType();
                    if (_isLottery && _gachaEffectType != GachaEffectType.None)
					{
						SetRareGachaInfo();
						_state = SeqState.RareInfo;
					}
					else
					{
						_curRewardCard.SetCardTexture();
						_curRewardCard.BringCardIn();
						_state = SeqState.CardIn;
						_showTouchScreen = true;
                    }
                }
			}
			break;
		case SeqState.RareInfo:
			{
				// AnimationState.time is in seconds: the voice plays at 0.33 s for Pilica or 0.5 s
				// otherwise, and the card enters at 0.7 s while the message is still playing. The
				// panel stays up until CardOut hides it.
				AnimationState anim;
				if(_gachaEffectType == GachaEffectType.Pilica)
				{
					anim = _rareInfoPilica.GetComponent<Animation>()["PilicaMessage02"];
				}
				else
				{
					anim = _rareInfoYggd.GetComponent<Animation>()["YggdMessage01"];
				}

				if(_playVoice)
				{
					if(_gachaEffectType == GachaEffectType.Pilica)
					{
						if(anim.time >= 0.33f)
						{
							SoundManager.GetSePlayer().PlaySE("VOICE_PILICA_01");
							_playVoice = false;
						}
					}
					else
					{
						if(anim.time >= 0.50f)
						{
							SoundManager.GetSePlayer().PlaySE("VOICE_YGGD_01");
							_playVoice = false;
						}
					}
				}


				if(anim.time >= 0.70f)
				{
					_curRewardCard.SetCardTexture();
					_curRewardCard.BringCardIn();
					_state = SeqState.CardIn;
					_showTouchScreen = true;
				}
			}
			break;
		// The tap itself is handled in Reward_OnFingerTap; this state only shows the touch prompt
		// once the card is fully in.
		case SeqState.CardIn:
			{
				if(_showTouchScreen && _curRewardCard.IsCardIn())
				{
					SequenceManager.ShowTouchPlease(true);
					_showTouchScreen = false;
				}
			}
			break;
		// Waits for the dismiss animation. It then leads to one of three outcomes: the newcomer
		// event, a swap to the card already built, or the end of the run.
		case SeqState.CardOut:
			{
				if(!_curRewardCard.IsCardOut()) return;

				if( _rareInfoPilica != null && _rareInfoPilica.activeSelf)
				{
					_rareInfoPilica.GetComponent<Animation>().Stop();
					_rareInfoPilica.SetActive(false);
				}
				else if(_rareInfoYggd != null && _rareInfoYggd.activeSelf)
				{
					_rareInfoYggd.GetComponent<Animation>().Stop();
					_rareInfoYggd.SetActive(false);
				}

				// The card is hidden and the newcomer panel brought in inside the transition
				// callback; NewCommerEvent then waits for the panel to finish.
				if(_curRewardCard.PlayIntroDrama())
				{
					//NewCommer出場時処理
					_state = SeqState.NewCommerEvent;
					SequenceManager.StartTransition(TransitionType.FadeWait, () => 
					{
						_curRewardCard.EnableCard(false);
						_shineEffect.gameObject.SetActive(false);
						_panelNewComer.BringPanelIn();
					});
				}
				else if(_nextRewardCard != null)
				{
					// If the next texture is not ready, the state stays CardOut and this check
					// repeats next frame.
					if(_nextRewardCard.IsTextureReady())
					{
						if (_curRewardCard.GetRarity() > 3)
						{
							KamcordManager.mgr.PauseRecording();
						}

						// The old card is destroyed before the prebuilt one is promoted, so only
						// one card is live afterwards.
						_curRewardCard.gameObject.SetActive(false);
						_curRewardCard.DestroyCard();
						NGUITools.Destroy(_curRewardCard.gameObject);
						_curRewardCard = _nextRewardCard;
						_nextRewardCard = null;
						
						_gachaEffectType = GetGachaEffectType();
                        if (_isLottery && _gachaEffectType != GachaEffectType.None)
						{
							SetRareGachaInfo();
							_state = SeqState.RareInfo;
						}
						else
						{
							_curRewardCard.SetCardTexture();
							_curRewardCard.BringCardIn();
							_state = SeqState.CardIn;
							_showTouchScreen = true;
						}
						if (_curRewardCard.GetRarity() > 3)
						{
							KamcordManager.mgr.ResumeRecording();
							KamcordManager.mgr.SetVideoAvailable();
						}
					
					}
				}
				else 
				{
					//遷移
					if(_currentGetCardList.Count == 1)
					{
						//預かり所への遷移説明
						if(_sendToPresentBox)
						{
							ShowToPresentBoxInfo(SeqState.Done);
							break;
						}

						//カードの新規表示はないので、そのまま遷移
						if(!_curRewardCard.GetCardInfo().is_new)
						{
							_state = SeqState.Done;
							break;
						}

						_state = SeqState.ViewCharaInfo;

						//NewCommer出場がないので、CharaInfoを表示して遷移する
						if(_panelCardInfo == null)
						{
							// The panel is created lazily; if no CharaInfo component is found the
							// run ends.
							bool res = CreateCharaInfoPanel();
 							if(!res)
							{
								// キャラ情報作成失敗
								_state = SeqState.Done;
								return;
							}
						}

						// The panel switch happens in the transition callback; the state was
						// already set to ViewCharaInfo, which Update ignores.
						SequenceManager.StartTransition(TransitionType.Fade, () => 
						{
							_nullReward.SetActive(false);
							SetSideCover(true);
							_panelCardInfo.Show(_curRewardCard.GetCardInfo(), _curRewardCard.GetCardTexture());
				  			if(_showComposeBtn)
							{
								_btnCompose.SetActive(true);
								_btnSell.SetActive(true);
							}
						});
					}
					else
					{
						//預かり所への遷移説明
						if(_sendToPresentBox)
						{
							// Multi-card runs show the dialog first and resume at StartGetList
							// once OK is tapped.
							ShowToPresentBoxInfo(SeqState.StartGetList);
							break;
						}

						_state = SeqState.StartGetList;
					}
				}
			}
			break;
		// The state is changed before the transition starts so this case runs only once; the list
		// panel is built in the callback.
		case SeqState.StartGetList:
			{
				_state = SeqState.ViewGetList;
				SequenceManager.StartTransition(TransitionType.Fade, () =>
				{
					CreateGetListPanel();
				});
			}
			break;
		// The reward root is hidden while the event plays. When the event is done, multi-card
		// lists continue with NextCard and a single card opens chara info.
		case SeqState.NewCommerEvent:
			{
				// エモートが終わるまでpanelを非表示
				if(_panelNewComer.IsPlayingEvent())
				{
					_nullReward.SetActive(false);  
				}
				else if(_panelNewComer.IsDone())
				{
					if (_curRewardCard.GetRarity() > 3)
					{
						KamcordManager.mgr.PauseRecording();
					}

					if(_currentGetCardList.Count > 1)
					{
						NextCard();
					}
					else
					{

						//NewCommerイベント終了後処理
						//NewCommerは１件なのでそのままカード情報を表示
						if(_panelCardInfo == null)
						{
							bool res = CreateCharaInfoPanel();
							if(!res)
							{
								// キャラ情報作成失敗
								_state = SeqState.Done;
								return;
							}
						}
						
						_state = SeqState.ViewCharaInfo;

						SequenceManager.StartTransition(TransitionType.Fade, () => 
						{
							_panelNewComer.HideEvent();
							_nullReward.SetActive(false);
							SetSideCover(true);
							_panelCardInfo.Show(_curRewardCard.GetCardInfo(), _curRewardCard.GetCardTexture());
				  			if(_showComposeBtn)
							{
								_btnCompose.SetActive(true);
								_btnSell.SetActive(true);
							}
						});
					}
				}
			}
			break;
		// The state is set to Max at the end so this runs once. Destination order: tutorial
		// handling, compose, Lottery, Present, Battle with an ending drama, otherwise Map.
		case SeqState.GoToComposoe:
		case SeqState.Done:
			{
				KamcordManager.mgr.StopRecording();

				bool isBattleEvent = DataManager.battle.hasEndingDrama;
				// In the tutorial, a battle with an ending drama goes to Event. isAfterTutor is
				// false only at the TutorialQuest_1 step, and needRestore is passed as false when
				// Event was chosen.
				if(SequenceManager.IsTutorial() && TutorialManager.IsTutorialSequence())
				{
					bool needRestore = true;
					
					// かけら関連のリワード演出の場合はそのままイベントドラマに遷移する。
					if(_lastSeq == "Battle" && isBattleEvent)
					{
						bool isAfterTutor = (TutorialManager.GetCurrentTutorialStep() != TutorialManager.TutorialStep.TutorialQuest_1);
						SeqEvent.SetDramaInfo(DataManager.battle.drama.dramaID, DataManager.battle.drama.chapter, isAfterTutor, DataManager.battle.drama, null);
						SequenceManager.ChangeSequence("Event", TransitionType.FadeWait);
						needRestore = false;
					}
					
					TutorialManager.NextTutorialSequence(needRestore);
				}
				else if(_state == SeqState.GoToComposoe)
				{
					WebViewer.DestroyWebViewInstance();
					SequenceManager.ChangeSequence("Compose");
				}
				else if(_lastSeq == "Lottery")
				{
					SequenceManager.ChangeSequence("Lottery");
				}
				else if(_lastSeq == "Present")
				{
					SequenceManager.ChangeSequence("Present");
				}
				else if(_lastSeq == "Battle" && isBattleEvent)
				{
					SeqEvent.SetDramaInfo(DataManager.battle.drama.dramaID, DataManager.battle.drama.chapter, true, DataManager.battle.drama, null);
					SequenceManager.ChangeSequence("Event", TransitionType.FadeWait);
				}
				else
				{
					SequenceManager.ChangeSequence("Map");
				}

				// Clearing the static flag makes the next run default to the reward path. Clear
				// also empties _lastGetCardList when it is the same list object.
				_isLottery = false;
				_state = SeqState.Max;
				_currentGetCardList.Clear();
			}
			break;
		}
	}

	/// <summary>
	/// Parks the state in SendToPresentBox, which Update ignores, until OK is tapped and nextState
	/// is set. The this == null check uses Unity's overloaded equality, which is true for a
	/// destroyed component, so a late callback does nothing.
	/// </summary>
	private void ShowToPresentBoxInfo(SeqState nextState)
	{
		_state = SeqState.SendToPresentBox;

		GameObject panel = NGUITools.AddChild(_nullCommonPanel, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);

		PanelCommonDialog dialog = panel.GetComponent<PanelCommonDialog>();
		dialog.SetCommonDialog(
			(res) => 
			{
				DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				if( this == null )
				{
				 	return;
				}

				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

				dialog.Dismiss(true);
				_state = nextState;
			},
			PanelCommonDialog.TitleType.Texture,
			"com_gui_Caption_Caution",
			Text.Get("SeqReward_1076"),
			true,
			false);

		dialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
	}
	#endregion

	#region PRIVATE_METHODS
	/// <summary>
	/// The tap handler is attached only while the component is enabled.
	/// </summary>
	void OnEnable()
	{
		FingerGestures.OnFingerTap += Reward_OnFingerTap;
	}
	
	void OnDisable()
	{
		// Clean up the event when this component is disabled
		FingerGestures.OnFingerTap -= Reward_OnFingerTap;

		if(_rareInfoPilica != null)
		{
			_rareInfoPilica.GetComponent<Animation>().Stop();
		}
	}

	/// <summary>
	/// Reuses an existing child named UI_Root_CharaInfo. Renaming the new instance makes FindChild
	/// find it next time. The first CharaInfo found, including inactive ones, is initialized; false
	/// means none exists.
	/// </summary>
	private bool CreateCharaInfoPanel()
	{
		// 同じキャラ情報画面を開く場合があるので、作られていなければ作り、差分データだけ更新する
		Transform charaInfo = _nullCharaInfo.transform.FindChild("UI_Root_CharaInfo");
		GameObject charaInfoObject = null;
				
		if(charaInfo == null)
		{
			charaInfoObject = NGUITools.AddChild(_nullCharaInfo, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject);
			charaInfoObject.name = "UI_Root_CharaInfo";
		}
		else
		{
			charaInfoObject = charaInfo.gameObject;
		}

		CharaInfo[] charaInfoComponents = charaInfoObject.GetComponentsInChildren<CharaInfo>(true);
		if(charaInfoComponents != null && charaInfoComponents.Length > 0)
		{
			_panelCardInfo = charaInfoComponents[0];
			_panelCardInfo.Initialize(_camera, gameObject, CharaInfo.SideMenuType.Reward);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hides the card layer and prompts, shows the side covers and buttons, then builds the list
	/// panel from the displayed card list.
	/// </summary>
	private void CreateGetListPanel()
	{
		if(_curRewardCard != null)
		{
			_curRewardCard.EnableCard(false);
		}
		
		if(_panelNewComer != null)
		{
			_panelNewComer.HideEvent();
		}
		
		_shineEffect.gameObject.SetActive(false);
		_nullReward.SetActive(false);
		SetSideCover(true);
		if(_showComposeBtn)
		{
			_btnCompose.SetActive(true);
			_btnSell.SetActive(true);
		}
		
		SequenceManager.ShowTouchPlease(false);
		SequenceManager.ShowProgressIcon(false);

		GameObject bgmObject = NGUITools.AddChild(_nullGetList, Resources.Load("2D/Prefab/Reward/Panel_GetCardList") as GameObject);
		_panelGetList = bgmObject.GetComponent<PanelGetCardList>();
		_panelGetList.CreateCardList(gameObject, _currentGetCardList, _isLottery);
	}

	/// <summary>
	/// Ends the run when every card has been created. The first card becomes current and enters
	/// SetRewardCard; later cards become _nextRewardCard and leave the state unchanged. For 3
	/// cards: Start creates card 0, a tap on card 0 creates card 1, a tap on card 1 creates card 2,
	/// and a tap on card 2 finds index 3 == Count and creates nothing.
	/// </summary>
	private void SetCard()
	{
		_playVoice = false;
		if(_currentGetCardList.Count == _currentCardIndex)
		{
			_state = SeqState.Done;
			return;
		}
		_nullReward.SetActive(true);

		CardInfo info = _currentGetCardList[_currentCardIndex];
		GameObject obj = null;

		// NewCommerのイベントがあるカードか判定
		bool existNewCommerPanel = info.is_new || info.drama != null;
		bool isOnlyVoice = false;
		if(existNewCommerPanel)
		{
			if(_panelNewComer == null)
			{
				obj = NGUITools.AddChild(_nullNewComer, Resources.Load("2D/Prefab/Reward/Panel_NewCommer") as GameObject);
				_panelNewComer = obj.GetComponent<PanelNewCommer>();
			}
			isOnlyVoice = _panelNewComer.InitPanel(_currentGetCardList[_currentCardIndex]);
		}

		obj = NGUITools.AddChild(_nullRewardCard, Resources.Load("2D/Prefab/Reward/RewardCard") as GameObject);
		RewardedCard card = obj.GetComponent<RewardedCard>();
		card.InitCard(_currentGetCardList[_currentCardIndex], _nullRarityEffect, existNewCommerPanel, isOnlyVoice);

		// Adjusted only while visible; once hidden on the last card it stays hidden for the run.
		if( _btnSkip.gameObject.activeSelf )
		{
			
			// 最後の１枚
			if(_currentCardIndex == _currentGetCardList.Count - 1)
			{
				_btnSkip.gameObject.SetActive(false);
			}
			// NewCommerイベントがあるカード
			else if(existNewCommerPanel)
			{
				_btnSkip.isEnabled = false;
			}
			else
			{
				_btnSkip.isEnabled = true;
			}
		}

		// キャラ情報カードの報酬の場合、直後にＯＳ側のアイテム追加処理が呼ばれると
		// データの更新が正しくできないため、ここで管理しておく
		if(!_sendToPresentBox && info.notOwnedCard)
		{
			// フラグの意味
			// SendToPresentBox
			// ①アイテム報酬で 有効期限があり キャラクエストサポーターの受け取りが可能なサポーター
			// NotOwnedCard
			// ②未所持のキャラカードの報酬で付与されたアイテム報酬カード
			// ①か②のどちらか
			_sendToPresentBox = true;
			// SendToPresentBoxの場合までは (_btnSellは必要ない)
			_showComposeBtn = false;
		}

		if(_curRewardCard == null)
		{
			_curRewardCard = card;
			_state = SeqState.SetRewardCard;
		}
		else
		{
			card.SetCardReady();
			_nextRewardCard = card;
		}
		_currentCardIndex ++;
	}

	/// <summary>
	/// Called after a newcomer event, from OnClickExit and from Skip. If all cards are created,
	/// several cards open the get list and a single card ends the run. Otherwise it fades, destroys
	/// both cards and calls SetCard, which builds a fresh current card because the references were
	/// cleared.
	/// </summary>
	void NextCard()
	{
		//最終カードの場合、カード一覧を表示
		if(_currentGetCardList.Count == _currentCardIndex)
		{
			//カード１枚であればそのまま遷移
			if(_currentGetCardList.Count > 1)
			{
				_state = SeqState.ViewGetList;
				SequenceManager.StartTransition(TransitionType.Fade, () =>
				{
					DestoryCurrentCards();
					CreateGetListPanel();
				});
			}
			else
			{
				_state = SeqState.Done;
			}
		}
		//次のカードへ
		else
		{
			_state = SeqState.FadeWait;
			SequenceManager.StartTransition(TransitionType.Fade, () => 
			{
				DestoryCurrentCards();

				if(_panelNewComer != null)
				{
					_panelNewComer.HideEvent();
				}

				if(_panelCardInfo != null)
				{
					_panelCardInfo.Hide();
					SetSideCover(false);
				}

				SetCard();
			});
		}
	}

	/// <summary>
	/// DestroyCard runs before the GameObject is destroyed, and nulling both references makes the
	/// next SetCard treat its card as the first.
	/// </summary>
	private void DestoryCurrentCards()
	{
		// 今のカードを消す
		if(_curRewardCard != null)
		{
			_curRewardCard.gameObject.SetActive(false);
			_curRewardCard.DestroyCard();
			NGUITools.Destroy(_curRewardCard.gameObject);
			_curRewardCard = null;
		}
		
		//次のカードを消す
		if(_nextRewardCard != null)
		{
			_nextRewardCard.gameObject.SetActive(false);
			_nextRewardCard.DestroyCard();
			NGUITools.Destroy(_nextRewardCard.gameObject);
			_nextRewardCard = null;
		}
	}

	/// <summary>
	/// Random.Range(0,100) returns 0 to 99. Rarity 4: 0–49 None, 50–99 Pilica. Rarity 5: 0–49
	/// Pilica, 50–99 Yggd. Rarity 6: 0–24 Pilica, 25–74 Yggd, 75–99 Both, so a roll of 80 gives
	/// Both. Any other rarity gives None.
	/// </summary>
	private GachaEffectType GetGachaEffectType()
	{
		if(!_isLottery) return GachaEffectType.None;
		if(!_curRewardCard.isCharacterCard()) return GachaEffectType.None;

		// レアリティ
		int rarity = _curRewardCard.GetRarity();

		// エフェクト判定
		int ran = UnityEngine.Random.Range(0,100);
		switch(rarity)
		{
		case 4:		// 演出は50%
			if(ran < 50)	return GachaEffectType.None;
			else			return GachaEffectType.Pilica;
		case 5:		// 演出は50%
			if(ran < 50)	return GachaEffectType.Pilica;
			else			return GachaEffectType.Yggd;
		case 6:		// 演出は100%
			if(ran < 25)		return GachaEffectType.Pilica;
			else if(ran < 75)	return GachaEffectType.Yggd;
			else				return GachaEffectType.Both;
		}

		//ここにはこないはず
		return GachaEffectType.None;
	}

	/// <summary>
	/// Panels are instantiated on first use and later reactivated and sampled at time 0, so Play
	/// restarts from the beginning.
	/// </summary>
	private void SetRareGachaInfo()
	{
		// ピリカ
		if(_gachaEffectType == GachaEffectType.Pilica || _gachaEffectType == GachaEffectType.Both)
		{
			if(_rareInfoPilica == null)
			{
				_rareInfoPilica = NGUITools.AddChild(_nullRareInfo, Resources.Load("2D/Prefab/Lottery/Panel_GachaMessage_Pilica") as GameObject);
			}
			else
			{
				_rareInfoPilica.SetActive(true);
				_rareInfoPilica.SampleAnimation(_rareInfoPilica.GetComponent<Animation>().clip, 0.0f);
			}
			_rareInfoPilica.GetComponent<Animation>().Play();
		}

		// ユグド
		if(_gachaEffectType == GachaEffectType.Yggd || _gachaEffectType == GachaEffectType.Both)
		{
			if(_rareInfoYggd == null)
			{
				_rareInfoYggd = NGUITools.AddChild(_nullRareInfo, Resources.Load("2D/Prefab/Lottery/Panel_GachaMessage_Yggd") as GameObject);
			}
			else
			{
				_rareInfoYggd.SetActive(true);
				_rareInfoYggd.SampleAnimation(_rareInfoYggd.GetComponent<Animation>().clip, 0.0f);
			}
			_rareInfoYggd.GetComponent<Animation>().Play();
		}

		_playVoice = true;
	}

	/// <summary>
	/// The shine stays hidden until Loading shows and plays it.
	/// </summary>
	private void Reset()
	{
		_shineEffect.Reset();
		_shineEffect.gameObject.SetActive(false);
	}

	private void SetSideCover(bool set)
	{
		for(int i = 0; i < _sideCover.Length; ++i)
		{
			_sideCover[i].SetActive(set);
		}
	}

	/// <summary>
	/// Hides the list and the compose button while the card's info is shown; OnClickExit restores
	/// them from ViewGetList.
	/// </summary>
	private void SetCharaInfoPanel(CardInfo info)
	{
		// 取得カードリストから跳んでくる場合は、初めてひらく場合に実行されるCreateCharaInfoPanelを通らないので、
		// UI_Root_CharaInfoがなければ作る
		if(_panelCardInfo == null)
		{
			bool res = CreateCharaInfoPanel();
			if(!res)
			{
				// キャラ情報作成失敗
				_state = SeqState.Done;
				return;
			}
		}

		// カードリストを非表示
		_panelGetList.gameObject.SetActive(false);
  		_btnCompose.SetActive(false);
		_panelCardInfo.Show(info);
	}

	/// <summary>
	/// In CardIn, a tap that hit the enabled skip button is left to the button. A tap on a card
	/// still entering skips its effect. A first-time weapon evolve or reinforce card shows its info
	/// instead of leaving. Otherwise the card is dismissed after a 0.25 s delay for an intro drama,
	/// 0.3 s for the last card, or 0.15 s when the next card is built early.
	/// </summary>
	private void Reward_OnFingerTap( int fingerIndex, Vector2 fingerPos )
	{
		switch(_state)
		{
		case SeqState.CardIn:
		{
			// この画面開始時にはfingerIndexが常に0
			RaycastHit lastHit = UICamera.lastHit;
			if(lastHit.collider != null && lastHit.collider == _btnSkip.collider)
			{
				if(_btnSkip.collider.enabled)
				{
					// スキップ表示中はスキップボタンに任せる
					break;
				}
			}
			if(_curRewardCard.IsCardIn())
			{
				SequenceManager.ShowTouchPlease(false);
				_showTouchScreen = false;

				if(!DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_WEAPON_EVOLVE) && _curRewardCard.GetCardType() == CardType.WeaponEvolve)
				{
					_curRewardCard.SetFirstWeaponEvolveInfo();
				}
				else if(!DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_WEAPON_REINFORCE) && _curRewardCard.GetCardType() == CardType.WeaponReinforce)
				{
					_curRewardCard.SetFirstWeaponReinforceInfo();
				}
				else
				{
					// NewCommerイベントがあるカードならカードを退場アニメに移行
				// 最終カードならカードを退場アニメに移行
					bool existIntroDrama = _curRewardCard.PlayIntroDrama();
					float time = 0.0f;
					if(existIntroDrama)
					{
						// 先に次のカードを作成しない
						time = 0.25f;
						_nextRewardCard = null;
					}
					else if(_currentCardIndex == _currentGetCardList.Count)
					{
						// 先に次のカードを作成しない
						time = 0.3f;
						_nextRewardCard = null;
					}
					else
					{
						time = 0.15f;
						SetCard();
					}
					_curRewardCard.DismissCard(time);
					_state = SeqState.CardOut;
				}
			}
			else
			{
				_curRewardCard.SkipEffect();
			}
		}
		break;
		case SeqState.NewCommerEvent:
		{
			if(_panelNewComer != null)
			{
				_panelNewComer.OnTapScreen();
			}
		}
		break;
		}
	}

	/// <summary>
	/// From the get list it returns to the list by hiding chara info; otherwise it advances with
	/// NextCard.
	/// </summary>
	private void OnClickExit()
	{
		if(_state == SeqState.ViewGetList)
		{
			SequenceManager.StartTransition(TransitionType.Fade, () =>
			{
				_panelCardInfo.Hide();
				_panelGetList.gameObject.SetActive(true);
				if(_showComposeBtn)
				{
					_btnCompose.SetActive(true);
					_btnSell.SetActive(true);
				}
			});
		}
		else
		{
			NextCard();
		}
	}

	private void ExitRewardSequence()
	{
		SequenceManager.ShowOSProgressIcon (false);
		_state = SeqState.Done;
	}

	/// <summary>
	/// Sets the static flag read by the compose sequence, then follows the compose path.
	/// </summary>
	private void OnTapSell()
	{
		SeqCompose.goToSell = true;
		OnTapCompose();
	}

	/// <summary>
	/// GoToComposoe is handled in the Done case, after the tutorial check.
	/// </summary>
	private void OnTapCompose()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		SequenceManager.ShowOSProgressIcon (false);
		if(_panelCardInfo != null)
		{
			_panelCardInfo.StopVoice();
		}
		_state = SeqState.GoToComposoe;
	}

	/// <summary>
	/// Alternates between two half-turn ranges, -181 to -359 and 0 to -180, flipping the play
	/// direction each time according to the tween's current direction.
	/// </summary>
	private void PlayEffect()
	{
		if(_shineEffect.direction == AnimationOrTween.Direction.Forward)
		{
			_shineEffect.from = new Vector3(0f, 0f, -181f);
			_shineEffect.to  = new Vector3(0f, 0f, -360f + 1f);
			_shineEffect.Play(false);
		}
		else
		{
			_shineEffect.from = new Vector3(0f, 0f, 0f);
			_shineEffect.to  = new Vector3(0f, 0f, -180f);
			_shineEffect.Play(true);
		}
	}

	private void FadeEnd()
	{
		// 次回またプレイすることがないように止めておく
		_fader.enabled = false;
		_fader.gameObject.SetActive(false);
	}

	/// <summary>
	/// Searches from the next card index for a character card that is new or has a drama and stops
	/// there, so newcomer events are never skipped. If none is found the index becomes Count and
	/// NextCard ends the run. With 5 cards, index 1 and card 3 new, the index becomes 3 and
	/// NextCard fades to card 3.
	/// </summary>
	private void Skip()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		SequenceManager.ShowTouchPlease(false);
		SequenceManager.ShowProgressIcon(false);

		_showTouchScreen = false;

		// 取得したサポーター情報カードの数が0の場合は、_currentCardIndexを次のカードに進めることができない
		// for文の"var < Max; ++var"方式から抜けるときに、if文で判定するように変更
		CardInfo info = null;
		int i = _currentCardIndex;
		for(; i < _currentGetCardList.Count; ++i)
		{
			info = _currentGetCardList[i];
			if(info.type == CardType.Character && (info.is_new || info.drama != null))
			{
				break;
			}
		}
		_currentCardIndex = i;

		//Check if card has rare gacha effect
		if(_rareInfoPilica != null && _rareInfoPilica.activeSelf)
		{
			_rareInfoPilica.GetComponent<Animation>().Stop();
			_rareInfoPilica.SetActive(false);
		}
		else if(_rareInfoYggd != null && _rareInfoYggd.activeSelf)
		{
			_rareInfoYggd.GetComponent<Animation>().Stop();
			_rareInfoYggd.SetActive(false);
		}


		NextCard();
	}
	#endregion
	
	#region CALLBACK_METHOD

	/// <summary>
	/// The profile panel is created once under the common panel and reinitialized for each id.
	/// </summary>
	private void DisplayUserProfile(string id)
	{
		if( _panelProfile == null )
		{
			GameObject go = NGUITools.AddChild(_nullCommonPanel, Resources.Load("2D/Prefab/Friend/Panel_DisplayProfile") as GameObject);
			_panelProfile = go.GetComponent<PanelDisplayProfile>();
		}
		_panelProfile.Initialize(id);
		_panelProfile.BringIn();
	}
	#endregion

}
