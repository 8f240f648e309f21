/**
 * カード入手、DGランク到達時に表示する「ニューフェイス！」のパネル
 */

using UnityEngine;
using System.Collections;

/// <summary>
/// Update drives a state machine: BringPanelIn loads the full-body texture, then the new-face
/// animation plays, optionally followed by the meet-quest animation. A fade follows, then the drama
/// through EventPlayer, then an optional quest dialog; callers can poll IsDone for the Drama_Done
/// state.
/// </summary>
public class PanelNewCommer : MonoBehaviour {
	public UITexture _charaTex;
	public Animation _animNewComer;	// 「ニューフェイス！」演出用
	public Animation _animMeetQuest;

	FileLoader _fileLoader;

	private EventPlayer _eventPlayer;
	private CardInfo _cardInfo;			// 処理中のカード情報
	private string _charaTexName;		// キャラクターのカードテクスチャ名
	private bool _setCharaTexture;		// キャラクターのカードテクスチャをセットしたか
	private string _voiceName;
	private string _infoMsg;

	/// <summary>
	/// Max means idle; Awake and InitPanel leave the panel there until BringPanelIn starts loading.
	/// </summary>
	private SeqState _state;
	/// <summary>
	/// Seconds spent in the current effect state; OnTapScreen ignores taps until this reaches
	/// _effectWaitTime.
	/// </summary>
	private float _counter;
	private readonly float _effectWaitTime = 0.5f;

	private bool _firstTimeMeetQuest;	// はじめての出会いクエスト表示
	private bool _firstTimeCharaQuest;	// はじめてのキャラクエスト表示
	private bool _isMeetEvent;			// 出会いイベントかどうか

	/// <summary>
	/// Result of CheckCharaQuest: Meet only for encounter cards, None when no quest data is found,
	/// and Normal otherwise, even when no message was set.
	/// </summary>
	private enum CharaQuestType {	// キャラ解放クエスト結果
		Normal = 0,
		Meet,
		None,
		Max
	}

	private enum SeqState {
		WaitLoad = 0,
		LoadCharaTex,
		NewComerEffect,
		MeetQuestEffect,
		Effect_Done,
		FadeWait,
		Start_Drama,
		Drama_Playing,
		QuestInfo,
		Drama_Done,
		Max
	}


	void Awake() {
		_eventPlayer = null;
		_cardInfo = null;
		_charaTexName = string.Empty;
		_setCharaTexture = false;
		_firstTimeMeetQuest = false;
		_firstTimeCharaQuest = false;
		_isMeetEvent = false;
		_infoMsg = string.Empty;
		Dismiss();
		_state = SeqState.Max;
		_counter = 0.0f;
	}

	// キャラクターのボイスファイルの状態チェック
	private bool isVoiceReady() {

		// Reports ready when the voice does not exist or is already listed, so a missing voice
		// never blocks the panel; when the file exists but is not loaded it requests the load and
		// returns false so Update asks again next frame.
		AssetBundleManager.BundleState status = AssetBundleManager.Get().GetStatus(typeof(AudioClip), _voiceName, "Bundle/Voice");

		if(status == AssetBundleManager.BundleState.NoExist) {
			// 存在しない
			return true;
		}
		else if(status == AssetBundleManager.BundleState.FileExists) {
			// 存在する
			DebugUtils.LogError("VoiceFile: " + _voiceName + Text.Get("PanelNewCommer_v2_576"));
			AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/Voice", _voiceName);
			return false;	// リクエストしたばかりで読み込み中
		}
		else if(status == AssetBundleManager.BundleState.OnList) {
			// 読込済み
			return true;
		}
		
		return false;
	}

	void Update() {
		switch(_state) {
		// This branch only completes when BringPanelIn found the texture already held by the
		// EventPlayer; otherwise the SetCharaTexture coroutine applies the texture and advances
		// the state itself.
		case SeqState.LoadCharaTex:
			// キャラ画像取得を待つ。
			if(_setCharaTexture && _eventPlayer.IsCharaTexReady() &&
			                       isVoiceReady()) {
				SetNewComer(_eventPlayer.GetCharaTexture(_charaTexName));
				_state = SeqState.NewComerEffect;
				_counter = 0.0f;
			}
			break;
		case SeqState.NewComerEffect:
			_counter += Time.deltaTime;
			if(!_animNewComer.isPlaying) {
				CharaQuestType type = CheckCharaQuest();
				if(type == CharaQuestType.Meet) {
					_animMeetQuest.gameObject.SetActive(true);
					_animNewComer.gameObject.SetActive(false);
					_state = SeqState.MeetQuestEffect;
					_counter = 0.0f;
				} else {
					_state = SeqState.FadeWait;
					SetBG();
					// The fade callback only moves to Start_Drama; the drama then waits there
					// until the background and resources are ready.
					SequenceManager.StartTransition(TransitionType.FadeWait,
					                                delegate() {
						_state = SeqState.Start_Drama;
					});
				}
			}
			break;
		case SeqState.MeetQuestEffect:
			_counter += Time.deltaTime;
			if(!_animMeetQuest.isPlaying) {
				_state = SeqState.FadeWait;
				_counter = 0.0f;
				SetBG();
				SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
					_state = SeqState.Start_Drama;
					// Runs after the fade completes; the loading icon is shown only when something
					// is still loading, and Start_Drama hides it again.
					if(!_eventPlayer.IsBgTexReady() || !_eventPlayer.IsResourceReady()) {
						SequenceManager.ShowLoadingIcon(true);
					}
				});
			}
			break;
		case SeqState.Start_Drama:
			if(_eventPlayer.IsBgTexReady() && _eventPlayer.IsResourceReady()) {
				SequenceManager.ShowLoadingIcon(false);
				SequenceManager.FinishTransition();
				Dismiss();
				_eventPlayer.StartEvent();
				_state = SeqState.Drama_Playing;
			}
			break;
		case SeqState.Drama_Playing:
			if(_eventPlayer.IsDone()) {
				_state = SeqState.QuestInfo;
				_eventPlayer.HideSkipButton(true);	// スキップボタンを非表示にする
				_eventPlayer.HideSkipAllBtn(true);	// スキップallボタンを非表示にする
				// An empty message means CheckCharaQuest found nothing to announce, so the dialog
				// is skipped and the panel finishes at once.
				if(_infoMsg.Length > 0) {
					SetQuestInfo();
				} else {
					_state = SeqState.Drama_Done;
				}
			}
			break;
		};
	}

	void OnDestroy() {
		if(_charaTex != null)
			_charaTex.mainTexture = null;
	}

	// ニューフェイス表示初期化
	public bool InitPanel(CardInfo newCard) {
		daDrama drama = newCard.drama;	// メンバで持ってるの参照すると参照カウンタがおかしくなる.
		// 出会いイベントがなかったらfalse
		if(drama == null) {
			// False tells the caller there is no drama to play; no state is changed in that case.
			return false;
		}

		_cardInfo = newCard;

		// The ID is zero-padded to five digits, e.g. ID 123 gives VOICE_00123_1; the load is
		// requested here, before BringPanelIn waits on isVoiceReady.
		_voiceName = string.Format("VOICE_{0:D5}_1", _cardInfo.ID);
		AssetBundleManager.Get().LoadRequest (typeof(AudioClip), "Bundle/Voice", _voiceName);

		// The EventPlayer is created once as a sibling under this panel's parent and reused by
		// later InitPanel calls.
		if(null == _eventPlayer) {
			GameObject obj = NGUITools.AddChild(transform.parent.gameObject, Resources.Load("2D/Prefab/Event/Null_Event") as GameObject);
			_eventPlayer = obj.GetComponent<EventPlayer>();
		}

		_eventPlayer.LoadDramaData(drama);
		_eventPlayer.Initialize(0);

		_eventPlayer.HideSkipButton(true);	// スキップボタンを非表示にする.
		_eventPlayer.HideSkipAllBtn(true);	// スキップallボタンを非表示にする.
		_eventPlayer.HideBackLog();			// バックログボタンを非表示にする.
		SetBG();

		// Only drama 40 marks a meet event, which lets the quest dialog show the meet-event
		// description.
		if(drama.dramaID == 40) {
			_isMeetEvent = true;
		}

		_state = SeqState.Max;

		return true;
	}

	public void BringPanelIn() {
		_charaTexName = string.Format("cha_2d_whole_{0:D5}", _cardInfo.ID);

		_state = SeqState.LoadCharaTex;
		if(_eventPlayer.IsTextureExist(_charaTexName)) {
			_setCharaTexture = true;
		} else {
			_setCharaTexture = false;
			LoadCharaTex();
		}
	}

	// 非表示にする
	public void Dismiss() {
		_charaTex.enabled = false;
		_animNewComer.gameObject.SetActive(false);
		_animMeetQuest.gameObject.SetActive(false);
	}

	public bool IsDone() {
		return _state == SeqState.Drama_Done;
	}

	public bool IsPlayingEvent() {
		return _state == SeqState.Drama_Playing;
	}

	public void HideEvent() {
		if(_eventPlayer != null) {
			_eventPlayer.HidePanels();
		}
	}

	public void OnTapScreen() {
		// Taps within the first 0.5 seconds of an effect state are ignored; later taps stop the
		// current animation, which Update then treats as finished.
		if(_counter < _effectWaitTime) {
			// 一定時間は反応しない
			return;
		}
		switch (_state) {
		case SeqState.NewComerEffect:
			_animNewComer.Stop();
			break;
		case SeqState.MeetQuestEffect:
			_animMeetQuest.Stop();
			break;
		}
	}

	//=========================================================================

	// キャラクターの画像を読みにいく
	private void LoadCharaTex() {
		AssetBundleManager manager = AssetBundleManager.Get();
		string bundle = "Bundle/Trimmed_Whole";
		// The request only starts the asset-bundle load; the coroutine polls for the finished
		// texture.
		manager.LoadRequest(typeof(Texture2D), bundle, _charaTexName);
		StartCoroutine("SetCharaTexture");
	}

	// 「ニューフェイス!」をセットする
	private void SetNewComer(Texture2D tex) {
		// Besides applying the texture, this starts the new-face animation, its sound effect and
		// the character voice.
		_charaTex.enabled = false;
		_charaTex.mainTexture = tex;
		_charaTex.enabled = true;
		_setCharaTexture = false;

		// ニューフェイス演出
		_animNewComer.gameObject.SetActive(true);
		SoundManager.GetSePlayer().PlaySE("SE_NEW_COMER");
		SoundManager.GetSePlayer().PlayVoice(_voiceName, Vector3.zero, 1.0f);
		SequenceManager.FinishTransition();	// Fadeを解除する
	}

	// 背景指定
	private void SetBG() {
		// The background is chosen only once per EventPlayer, so the repeated calls from Update
		// return here.
		if(_eventPlayer.IsBgSet()) {
			// 一回でも背景がセットされていたら設定不要
			return;
		}

		// Map gives 26 when the last quest or its reward is missing, else 16; Battle gives 25,
		// switched to 26 during the SelectRouteQuest tutorial step or when the last quest is
		// missing or is a route quest; any other sequence keeps 16.
		string seqName = SequenceManager.GetLastSequenceName();
		int bgId = 16;	// デフォルトは世界マップ
		if(seqName == "Map") {
			QuestDigest digest = DataManager.quest.lastPlayedQuest;
			if(digest == null || digest.reward == null) {
				// フリークエストクリア後
				bgId = 26;
			}
		} else if(seqName == "Battle") {

			bgId = 25;
			QuestDigest digest = DataManager.quest.lastPlayedQuest;
			if(SequenceManager.IsTutorial() &&
				TutorialManager.GetCurrentTutorialStep() == TutorialManager.TutorialStep.SelectRouteQuest) {
				bgId = 26;
			}
			if(digest == null || digest.isRouteQuest) {
				bgId = 26;
			}
			
		}
		_eventPlayer.SetBgTexture(bgId);
	}


	// キャラクターのクエスト解放をチェックする
	private CharaQuestType CheckCharaQuest() {
		// Flags and message are reset on each call, so an early None return leaves _infoMsg empty
		// and the drama ends without a dialog.
		_firstTimeMeetQuest = false;	// はじめての出会いクエスト表示
		_firstTimeCharaQuest = false;	// はじめてのキャラクエスト表示
		_infoMsg = string.Empty;
		// キャラ解放クエストをチェックする
		EpisodeInfo[] charaEpisodes = DataManager.episode.getCharaEpisode(_cardInfo.ID);

		if(charaEpisodes == null) {
			// 該当キャラのクエストがない。
			return CharaQuestType.None;
		}
		EpisodeInfo charaEpisode = charaEpisodes[0];
		if(charaEpisode == null) {
			return CharaQuestType.None;
		}
		int questId = charaEpisode.quest[0];	// ノーマルだけでいい
		QuestDigest questDigest = DataManager.quest.findDigest(questId);
		if(questDigest == null) {
			return CharaQuestType.None;
		}
		int areaId = questDigest.area_id;
		int placeId = questDigest.place_id;
		daAreaInfo areaInfo = DataManager.map.getAreaInfo(areaId);
		daPlaceInfo placeInfo = areaInfo.getPlace(placeId);

		// Area and place names are wrapped in NGUI color tags closed by [-], then substituted into
		// the <area_name> and <place_name> placeholders.
		string areaName = NGUIFontColorTag.blue + areaInfo.name + "[-]";
		string placeName = NGUIFontColorTag.red + placeInfo.name + "[-]";
		if(_cardInfo.flag == CardFlag.Encount) {
			_infoMsg = Text.Get("NewComer_Quest_Encounter");	// 出会い時は「クエスト配置」の方を後で表示する
			_infoMsg = _infoMsg.Replace("<area_name>", areaName);
			_infoMsg = _infoMsg.Replace("<place_name>", placeName);
			_firstTimeMeetQuest = !DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_MEET_QUEST);
			return CharaQuestType.Meet;
		}
		// 出会い以外は解放されているか確認
		if(DataManager.quest.isPlayable(questDigest.quest_id)) {
			// 出会い以外、かつアンロック後はメッセージをセット
			_infoMsg = Text.Get("NewComer_Quest_Unlock");
			_infoMsg = _infoMsg.Replace("<area_name>", areaName);
			_infoMsg = _infoMsg.Replace("<place_name>", placeName);
			if(!_isMeetEvent) {
				_firstTimeCharaQuest = !DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_CHARA_QUEST);
			}
		}
		return CharaQuestType.Normal;
	}

	// クエスト開放情報を表示する
	private void SetQuestInfo() {
		GameObject obj = NGUITools.AddChild (transform.parent.gameObject, Resources.Load ("2D/Prefab/Common/Panel_Common") as GameObject);
		obj.name = "Panel_Common";

		Vector3 angle = obj.transform.localPosition;
		angle.z = -5.0f;
		obj.transform.localPosition = angle;

		PanelCommonDialog dialog = obj.GetComponent<PanelCommonDialog>();
		dialog.SetCommonDialog(delegate(bool ret)
		{
			// The callback can run after this panel is destroyed; Unity's overloaded null check
			// keeps it from touching destroyed state.
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if ( this != null ) {
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			dialog.Dismiss(true);
			// At most one first-time description is shown, checked in this order; it ends the
			// panel from its close callback, and otherwise OK ends the panel directly.
			if(_firstTimeMeetQuest) {
				SetFirstTimeInfo(eFirstDescID.MEET_QUEST);
			} else if(_isMeetEvent && !DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_MEET_EVENT)) {
				SetFirstTimeInfo(eFirstDescID.MEET_EVENT);
			} else if(_firstTimeCharaQuest) {
				SetFirstTimeInfo(eFirstDescID.CHARA_QUEST);
			} else {
				// 2回目以降はSTART押して終了
				_state = SeqState.Drama_Done;
			}
			}
		}, PanelCommonDialog.TitleType.Texture, "com_gui_Caption_Quest", _infoMsg, true, false);
		dialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		dialog.EnableFadeBG(false);
	}

	// 最初の時、まだ出し非表示にしてたメッセージを表示する
	private void SetFirstTimeInfo(eFirstDescID id) {
		FirstDesc.ShowFirstDesc(delegate{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if ( this != null ) {
			_state = SeqState.Drama_Done;
			}
		}, id, transform.parent.gameObject, false);
	}

	//-----------------------------------------------------------------------------------------

	IEnumerator SetCharaTexture() {
		AssetBundleManager texManager = AssetBundleManager.Get();
		Texture2D tex = null;

		// Polls the bundle manager once per frame until the texture is available, then shows it
		// and moves straight to NewComerEffect.
		while (tex == null) {
			tex = texManager.GetObject(typeof(Texture2D), _charaTexName) as Texture2D;						
			yield return 0;
		}

		SetNewComer(tex);	// キャラクターのカードテクスチャをセットする
		_state = SeqState.NewComerEffect;
		yield return 0;
	}
}
