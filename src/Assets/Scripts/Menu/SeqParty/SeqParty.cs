/*
 * Runs the party-editing screen as a state machine over DispState. The party list and the list of
 * other cards slide in and out, while the character info view, drama player, profile panel and
 * party drum are created from prefabs on first use. _lastState records which list to restore after
 * the info view closes, and _tmpState holds the state while an exit waits on an error window or a
 * save. Leaving goes through ExitSeqParty, which refuses a party holding only sub members. It
 * saves formation and lock changes to the server when there are any, and changes sequence after
 * that.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SeqParty
	: MonoBehaviour
{
	// 現在の状態.
	enum DispState
	{
		CardList_Party = 0,		//!< カードリスト.
		CardList_Other,			//!< カードリスト.
		CharaInfo,				//!< キャラクター情報.
		PlayingEvent,			//!< ドラマ再生中.
		/// <summary>
		/// Wait marks an exit in progress. Max is set once the sequence change has been issued.
		/// </summary>
		Wait,					//!< 移行のための待機.
		Max,
	};

	//! カメラ.
	public Camera _camera = null;
	//! パーティ一覧パネル.
	public PanelPartyList _panelPartyList = null;
	//! カード一覧パネル.
	public PanelCardList _panelCardList = null;

	//! チュートリアル管理クラス.
	public SeqPartyTutorial _partyTutorial = null;

	//! キャラクター情報表示ノード.
	public GameObject _nullCharaInfo = null;
	//! ドラマ再生先.
	public GameObject _nullEventPlayer = null;

	//! ボタン :一覧切り替え.
	public UIButton _btnSwitch = null;
	//! テキスト:一覧切り替え.
	public UISprite _txtSwitch = null;

	//! ボタン :マップ移動.
	public UIButton _btnMap = null;

	//! サイドのカバー.
	public GameObject[] _sideCover = null;

	//! パーティシリンダー選択表示ノード.
	public GameObject _nullPartySelDrum = null;

	//! 背景フェード.
	public GameObject _fadeBG = null;
	
	//! パーティ選択ボタン.
	public UIButton _btnSelectParty = null;
	//! 現在選択しているパーティ.
	public UILabel[] _curPartyType = null;

	PartyManager _partyManager = null;
	CharaInfo _charaInfo = null;
	PanelDrama _dramaPanel = null;

	DispState _state = DispState.CardList_Party;
	/// <summary>
	/// _lastState is the list view OnClickExit restores. _tmpState keeps _state while ExitSeqParty
	/// waits.
	/// </summary>
	DispState _lastState = DispState.CardList_Party;
	DispState _tmpState;

	//! カードリスト作成確認用.
	bool _isCardListInitialized = false;

	//! パーティコストの上限.
	int _maxPartyCost = 0;

	//! パーティ選択シリンダー.
	DrumRoll _partySelectRoll = null;
	/// <summary>
	/// _curPartyIdx is the party being edited. _curOtherPartyIdx is the party the card list was
	/// last built for, and a mismatch forces a rebuild.
	/// </summary>
	int _curPartyIdx = 0;
	int _curOtherPartyIdx = 0;

	PanelDisplayProfile _panelProfile = null;

	//! 切り替えボタンラベル：Other用.
	readonly string _labelOther = "main_gui_icon_logo_18";
	//! 切り替えボタンラベル：戻る用.
	readonly string _labelBack = "main_gui_icon_logo_13";

	
	void Awake()
	{
		_charaInfo = null;
		_dramaPanel = null;
		_partySelectRoll = null;
	}


	// Use this for initialization
	void Start ()
	{
		SoundManager.GetBgmPlayer().Play( "BGM_MENU" );

		_partyManager = new PartyManager();
		_curPartyIdx = _partyManager.MainPartyIdx;
		// The main party starts as the edited party. _isCardListInitialized stays false, so the
		// first switch still builds the card list.
		_curOtherPartyIdx = _curPartyIdx;


		// リストの初期化.
		_panelPartyList.InitPartyList( gameObject, _partyManager );
		_panelPartyList.CreatePartyList( _curPartyIdx );
		

		// The card list is bound here, but its contents are built on first use in SwitchList or
		// ChangePartyMember.
		_panelCardList.InitCardList( gameObject, _partyManager, PartyManager.ListType.Party_Other );
		_isCardListInitialized = false;


		// パネルの移動.
		_panelPartyList.BringIn();
		_panelCardList.Dismiss();


		// 設定の初期化.
		_maxPartyCost = DataManager.user.player.costMax;
		// SetPartyCostInfo reads _maxPartyCost, so it must be set first.
		SetPartyCostInfo();

		_panelCardList.SetCardNumInfo();

		// 状態の初期化.
		_txtSwitch.spriteName = _labelOther;
		_txtSwitch.transform.localScale = new Vector3(67, 25);
		
		
		_state = DispState.CardList_Party;
		_lastState = _state;

		// チュートリアル.
		if( SequenceManager.IsTutorial() == true )
		{
			// チュートリアル開始.
			_partyTutorial.StartTutorial();

			// The tutorial locks list switching, map exit and party selection. SwitchList
			// re-enables party select only outside the tutorial.
			_btnSwitch.isEnabled = false;
			_btnSwitch.UpdateColor(false, true);
			_btnMap.isEnabled = false;
			_btnMap.UpdateColor(false, true);

			_btnSelectParty.isEnabled = false;
		}

		// パーティ選択部分.
		// the scene's two labels
		if( _curPartyType.Length == 0 )
		{
			// Without assigned labels, two are created under the select button so both indices
			// below exist. Both always show the same text: the party word, a line break and the
			// party's number string.
			_curPartyType = new UILabel[] {
				NGUITools.AddChild<UILabel>( _btnSelectParty.gameObject ),
				NGUITools.AddChild<UILabel>( _btnSelectParty.gameObject )
			};
		}
		_curPartyType[0].text = Text.Get( "Common_Party" ) + "\n" + PartyManager._noStr[_curPartyIdx];
		_curPartyType[1].text = Text.Get( "Common_Party" ) + "\n" + PartyManager._noStr[_curPartyIdx];
		
		SetSideCover( true );
	}


	void Update()
	{
		// While a drama plays, completion is polled. _state becomes CharaInfo immediately so this
		// branch fires once, and the fade callback tears down the drama and shows the info view
		// again.
		if( _state == DispState.PlayingEvent )
		{
			if( _dramaPanel != null && _dramaPanel.IsDramaDone() )
			{
				_state = DispState.CharaInfo;

				SequenceManager.StartTransition( TransitionType.Fade,
					delegate()
					{
						SoundManager.GetBgmPlayer().Play( "BGM_MENU" );

						_dramaPanel.ExitEvent();
						_dramaPanel.gameObject.SetActive( false );

						SetSideCover( true );

						_charaInfo.Hide( false );
					}
				);
			}
		}
		// Android専用.
		else if( SequenceManager.IsAndroidBack() == true
			&& SequenceManager.GetBlockFlag() == false
			&& SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max )
		{
			// ソートパネルの表示.
			if( _panelCardList.IsSortListIn() == true )
			{
				// The Android back key unwinds one layer per press: sort panel first, then the
				// party drum (open while its collider is enabled), then exit to the map only if
				// the map button is enabled.
				_panelCardList.DismissSortPanel();
			}
			// パーティ選択.
			else if( _nullPartySelDrum.collider.enabled == true )
			{
				DismissPartySelDrum();
			}
			else if( _btnMap.isEnabled == true )
			{
				SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
				ExitSeqParty( "Map" );
			}
		}
	}

	void OnDestroy()
	{
		if( _charaInfo != null )
		{
			_charaInfo.Destroy();
			_charaInfo = null;
		}

		// Releases assets no longer referenced and forces a collection after the info view is
		// destroyed.
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}


	public void ShowCardInfo( CardInfo card )
	{
		if( _charaInfo == null )
		{
			// The info view is reused if a child named UI_Root_CharaInfo exists, otherwise it is
			// instantiated. Without a CharaInfo component, the method returns without showing
			// anything.
			Transform infoNode = _nullCharaInfo.transform.FindChild("UI_Root_CharaInfo");
			GameObject tmp = null;

			if( infoNode == null )
			{
				tmp = NGUITools.AddChild( _nullCharaInfo, Resources.Load( "2D/Prefab/Party/UI_Root_CharaInfo" ) as GameObject );
				tmp.name = "UI_Root_CharaInfo";
			}
			else
			{
				tmp = infoNode.gameObject;
			}

			CharaInfo[] info_arr = tmp.GetComponentsInChildren<CharaInfo>(true);
			if( info_arr != null && info_arr.Length > 0 )
			{
				_charaInfo = info_arr[0];
				_charaInfo.Initialize( _camera, gameObject, CharaInfo.SideMenuType.Party );
			}
			else
			{
				return;
			}
		}

		// カード表示中に情報表示.
		if( _state == DispState.CardList_Party )
		{
			// リストを隠す.
			_panelPartyList.Hide( true );

			// The drum is closed and its collider disabled, so neither drum input nor the Android
			// back handler acts behind the info view.
			if( _partySelectRoll != null )
				DismissPartySelDrum();

			_nullPartySelDrum.collider.enabled = false;
		}
		else if( _state == DispState.CardList_Other )
		{
			// リストを隠す.
			_panelCardList.Hide( true );
		}

		// 情報を表示.
		_charaInfo.Show( card );

		// ボタン系を隠す.
		_btnSwitch.gameObject.SetActive( false );

		// The current list is remembered so OnClickExit can restore it.
		_lastState = _state;
		_state = DispState.CharaInfo;
	}


	/*! @brief パーティ所属メンバーの変更.
	 */
	public void ChangePartyMember()
	{
		// 他パーティに変更がない場合、リストを再構築しない.
		bool isChanged = _partyManager.IsOtherMemberChanged();

		// Rebuild only on first use, a membership change in other parties, a different party than
		// the last build, or another list type currently shown. E.g. editing party 1 after
		// building for party 0 forces a rebuild.
		if( _isCardListInitialized == false
			|| isChanged == true
			|| _curPartyIdx != _curOtherPartyIdx
			|| _panelCardList.GetCurrentListType() != PartyManager.ListType.Party_Select )
		{
			_panelCardList.CreateCardList( PartyManager.ListType.Party_Select, _curPartyIdx );

			_curOtherPartyIdx = _curPartyIdx;

			_isCardListInitialized = true;

			// Clearing the flag after rebuilding keeps the next check from rebuilding again.
			_partyManager.ClearChangedFlgOther();
		}


		// リストの表示切り替え.
		_panelPartyList.Dismiss();
		_panelCardList.BringIn();


		// パーティ選択.
		if( _partySelectRoll != null )
			DismissPartySelDrum();

		_nullPartySelDrum.collider.enabled = false;
		// Party selection is locked while the card list is shown. Returning through SwitchList
		// re-enables it outside the tutorial.
		_btnSelectParty.isEnabled = false;

		// 他遷移前の位置に戻る用に保存.
		_lastState = _state;
		_state = DispState.CardList_Other;
		


		// チュートリアル処理.
		if( SequenceManager.IsTutorial() == true )
		{
			_partyTutorial.OnTapGUI();
		}


		// ボタンのテキストの変更.
		_txtSwitch.spriteName = _labelBack;
		_txtSwitch.transform.localScale = new Vector3(100, 25);
	}

	void SetPartyCostInfo()
	{
		int partyCost = _partyManager.GetTotalPartyCost( _curPartyIdx );
		_panelCardList.SetConstInfo( partyCost, _maxPartyCost );
	}

	void Switch()
	{
		SwitchList( true );
	}

	/*! @brief リストの切り替え.
	 */
	void SwitchList( bool playSE )
	{
		// 変更ターゲットの削除.
		_partyManager.SetChangeTarget( null );

		// 現在の状態からリストを移す.
		if( _state == DispState.CardList_Party )
		{
			if( playSE == true )
			{
				SoundManager.GetSePlayer().PlaySE ("SE_TOUCH");
			}

			// 他パーティに変更がない場合、リストを再構築しない.
			bool isChanged = _partyManager.IsOtherMemberChanged();
			// Same rebuild rule as ChangePartyMember, but for the Party_Other list type.
			if( _isCardListInitialized == false
				|| isChanged == true
				|| _curPartyIdx != _curOtherPartyIdx
				|| _panelCardList.GetCurrentListType() != PartyManager.ListType.Party_Other )
			{
				_panelCardList.CreateCardList( PartyManager.ListType.Party_Other, _curPartyIdx );

				_curOtherPartyIdx = _curPartyIdx;

				_isCardListInitialized = true;

				_partyManager.ClearChangedFlgOther();
			}

			// リストの切り替え.
			_panelPartyList.Dismiss();
			_panelCardList.BringIn();


			// パーティ選択.
			if( _partySelectRoll != null )
				DismissPartySelDrum();

			_nullPartySelDrum.collider.enabled = false;
			_btnSelectParty.isEnabled = false;


			// 状態の変更.
			_lastState = _state;
			_state = DispState.CardList_Other;


			// ボタンのテキストの変更.
			_txtSwitch.spriteName = _labelBack;
			_txtSwitch.transform.localScale = new Vector3(100, 25);
		}
		else if( _state == DispState.CardList_Other )
		{
			if( playSE == true )
			{
				SoundManager.GetSePlayer().PlaySE ("SE_CANCEL");
			}

			// 他パーティから戻ってくると、メンバー編成を変更する可能性があるので更新.
			if( _partyManager.IsPartyMemberChanged() == true )
			{
				// The party list is rebuilt only if members changed while the other list was
				// shown. The cost info is refreshed either way.
				_panelPartyList.CreatePartyList( _curPartyIdx );

				_partyManager.ClearChangedFlgParty();
			}

			SetPartyCostInfo();

			// 前の画面に戻る.
			_panelCardList.Dismiss();
			_panelPartyList.BringIn();
			_lastState = _state;
			_state = DispState.CardList_Party;



			// チュートリアル処理.
			if( SequenceManager.IsTutorial() == true )
			{
				_partyTutorial.OnTapGUI();
			}
			else
			{
				// 操作の戻しを行う.
				_btnSelectParty.isEnabled = true;
			}

			// ボタンのテキストの変更.
			_txtSwitch.spriteName = _labelOther;
			_txtSwitch.transform.localScale = new Vector3(67, 25);
		}
	}

	void SetSideCover( bool set )
	{
		for( int i=0; i<_sideCover.Length; ++i )
			_sideCover[i].SetActive( set );
	}

	void OnClickExit()
	{
		// Works only from CharaInfo. It restores the remembered list and swaps the states, leaving
		// _lastState as CharaInfo.
		if( _state != DispState.CharaInfo )
			return;

		// 表示リストを戻して、ボタン系を出す.
		if( _lastState == DispState.CardList_Party )
			_panelPartyList.Hide( false );
		else if( _lastState == DispState.CardList_Other )
			_panelCardList.Hide( false );

		_btnSwitch.gameObject.SetActive( true );

		_state = _lastState;
		_lastState = DispState.CharaInfo;
	}

	void OnClickMap()
	{
		// The confirm sound is skipped while the info view is open.
		if( _state != DispState.CharaInfo )
			SoundManager.GetSePlayer().PlaySE ("SE_FIX");

		ExitSeqParty( "Map" );
	}

	void OnClickCompose()
	{
		if( _state != DispState.CharaInfo )
			SoundManager.GetSePlayer().PlaySE ("SE_FIX");

		ExitSeqParty( "Compose" );
	}

	void OnClickGo()
	{
		ExitSeqParty( "Map" );
	}


	void PlayNewComerDrama( int questID )
	{
		PlayDrama( questID, true );
	}

	void PlayQuestDrama( int questID )
	{
		PlayDrama( questID, false );
	}

	void PlayDrama( int questID, bool isNewComer )
	{
		// The BGM fades out. Inside the transition, the info view hides and the drama panel is
		// created once and reused. Setting PlayingEvent starts Update's completion polling.
		SoundManager.GetBgmPlayer().FadeOut( 0.3f );

		SequenceManager.StartTransition( TransitionType.FadeWait,
			delegate()
			{
				_charaInfo.Hide( true );
				SetSideCover( false );

				// イベントパネルを生成.
				if( _dramaPanel == null )
				{
					GameObject panel = NGUITools.AddChild( _nullEventPlayer,
						Resources.Load( "2D/Prefab/Scenario/PanelDramaViewer" ) as GameObject );

					_dramaPanel = panel.GetComponent<PanelDrama>();
					_dramaPanel.gameObject.SetActive( false );
				}

				_dramaPanel.PlayQuestDrama( questID, isNewComer );

				_state = DispState.PlayingEvent;
			}
		);
	}


	/*! @brief パーティセレクトの表示.
	 *  Arguments:
	 *		none
	 *  Returns:
	 *		none
	 */
	void BringPartySelDrum()
	{
		// ボタンが有効でない場合は早期リターン.
		if( _btnSelectParty.isEnabled == false )
			return;

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// The main party's entry is wrapped in a red color tag. The drum is built once with one
		// entry per party slot, and later calls rewrite only the texts, so a changed main party is
		// re-marked.
		int mainIdx = _partyManager.MainPartyIdx;
		// ドラムロールが無ければ作成.
		if( _partySelectRoll == null )
		{
			GameObject dObj = NGUITools.AddChild( _nullPartySelDrum,
				Resources.Load( "2D/Prefab/Common/Panel_DrumRoll" ) as GameObject );
			dObj.name = "Panel_DrumRoll";
			dObj.collider.enabled = false;


			_partySelectRoll = dObj.GetComponent<DrumRoll>();

			List<string> textList = new List<string>( PartyManager._maxPartySetNum );

			string text = string.Empty;
			for( int cnt=0; cnt<PartyManager._maxPartySetNum; ++cnt )
			{
				if( cnt == mainIdx )
					text = NGUIFontColorTag.red + Text.Get( "Common_Party" ) + PartyManager._noStr[cnt] + "[-]";
				else
					text = Text.Get( "Common_Party" ) + PartyManager._noStr[cnt];

				textList.Add( text );
			}

			// Passing this object and "SelectParty" names the handler for a choice, which lands in
			// SelectParty below.
			_partySelectRoll.Initialize( textList, _curPartyIdx, gameObject, "SelectParty" );
		}
		// すでに作成してある場合はテキストだけ更新.
		else
		{
			string text = string.Empty;
			for( int cnt=0; cnt<PartyManager._maxPartySetNum; ++cnt )
			{
				if( cnt == mainIdx )
					text = NGUIFontColorTag.red + Text.Get( "Common_Party" ) + PartyManager._noStr[cnt] + "[-]";
				else
					text = Text.Get( "Common_Party" ) + PartyManager._noStr[cnt];

				_partySelectRoll.SetItemText( cnt, text );
			}
		}

		// パーティセレクトを表示.
		_partySelectRoll.BringIn( _curPartyIdx );

		_fadeBG.SetActive( true );
		// Update and ShowCardInfo treat an enabled collider as the drum being open.
		_nullPartySelDrum.collider.enabled = true;
	}

	void SelectParty( DrumRollItem selectedItem )
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		int idx = selectedItem.GetIndex();
		// Picking the current party again just closes the drum.
		if( idx == _curPartyIdx )
		{
			DismissPartySelDrum();
			return;
		}

		// サブパーティ有り、且つメインパーティ無しの場合、サブ有りオンリーで締める.
		if( _partyManager.GetSubMemberNum( _curPartyIdx ) > 0
			&& _partyManager.GetPartyMemberNum( _curPartyIdx ) == 0 )
		{
			// A current party with sub members but no main members may not be switched away from.
			// An error window is shown and the choice is dropped.
			SequenceManager.SetErrorWindow(
				delegate( bool ret )
				{
					DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				
					// windowからの復帰でクラッシュする箇所にガード.
					if( this == null )
						return;

					return;
				},
				Text.Get( "SeqParty_1046" ),
				Text.Get( "U_Panel_Common_17" ),
				null
			);

			DismissPartySelDrum();
			return;
		}

		_curPartyIdx = idx;

		// 文字の変更.
		_curPartyType[0].text = Text.Get( "Common_Party" ) + "\n" + PartyManager._noStr[_curPartyIdx];
		_curPartyType[1].text = Text.Get( "Common_Party" ) + "\n" + PartyManager._noStr[_curPartyIdx];

		// パーティセレクトを隠す.
		DismissPartySelDrum();

		// リストを作り直し.
		_panelPartyList.CreatePartyList( _curPartyIdx );
		// The flag is cleared because the list was just rebuilt from the new party.
		_partyManager.ClearChangedFlgParty();

		SetPartyCostInfo();

		// メインのタグチェック.
		_panelPartyList.SetMainPartyTagState();
	}

	/*! @brief パーティセレクトの非表示.
	 */
	void DismissPartySelDrum()
	{
		if( _partySelectRoll != null )
			_partySelectRoll.Dismiss( false );
		
		_fadeBG.SetActive( false );
		_nullPartySelDrum.collider.enabled = false;
	}


	/*! @brief パーティセレクトの決定.
	 */
	void ExitSeqParty( string nextSeqName )
	{
		// 一時保存.
		_tmpState = _state;
		// 初期化.
		_state = DispState.Wait;

		// サブのみないか評価.
		if( _partyManager.GetSubMemberNum( _curPartyIdx ) > 0
			&& _partyManager.GetPartyMemberNum( _curPartyIdx ) == 0 )
		{
			// The same sub-only rule blocks leaving. Closing the error window restores _tmpState
			// and, for CharaInfo, resets the info view's static data.
			SequenceManager.SetErrorWindow(
				delegate( bool ret )
				{
					DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				
					// windowからの復帰でクラッシュする箇所にガード.
					if( this == null )
						return;

					// ステートの復帰.
					_state = _tmpState;
				
					// チュートリアルだと処理を飛ばしているので個別で反映.
					if( _state == DispState.CharaInfo && _charaInfo != null )
						_charaInfo.ResetStaticData();

					return;
				},
				Text.Get( "SeqParty_1046" ),
				Text.Get( "U_Panel_Common_17" ),
				null
			);

			return;
		}

		
		// With neither a formation nor a lock change, nothing is saved and the sequence changes
		// immediately.
		bool isFormChanged = _partyManager.IsFormationChanged();
		bool isLockChanged = _partyManager.IsLockMemberChanged();
		// パーティとロックの変更があるか.
		if( isFormChanged == false && isLockChanged == false )
		{
			// 次へ.
			SequenceManager.ChangeSequence( nextSeqName );

			// ステートを変える前に抜けとく.
			_state = DispState.Max;
			return;
		}


		// スリープ防止を呼ぶ.
		SequenceManager.ShowProgressIcon( true );


		// 戦闘で使うパーティ番号の保存.
		PlayerPrefs.SetInt( "BattlePartyIdx", _partyManager.MainPartyIdx );


		// データを保存してセーブまで行う.
		int partyIdx = _partyManager.MainPartyIdx;
		// Sends the main party index with the form, locked and unlocked sets. The callback may run
		// after this object is destroyed; a destroyed UnityEngine.Object compares equal to null,
		// which the guard catches.
		DataManager.accessor.setParties(
			delegate( DP_RESULT res )
			{
				// スリープ防止の解除.
				SequenceManager.ShowProgressIcon( false );
				
				DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				
				// windowからの復帰でクラッシュする箇所にガード.
				if( this == null )
					return;

				// On success, local player data is updated for partyIdx, which was captured before
				// the call, and then the sequence changes.
				if( res == DP_RESULT.SUCCESS )
				{
					// 保存成功.
					DataManager.user.player.UpdatePartyInfo(
						_partyManager.GetMainMemberArray( partyIdx ),
						_partyManager.GetSubMemberArray( partyIdx ) );

					// 決定したのでステートを初期化.
					_state = DispState.Max;
					SequenceManager.ChangeSequence( nextSeqName );
				}
				else
				{
					// ここまで来る前に引っかかると思うが念のため.
					if( SequenceManager.IsTutorial() == true )
						throw new Exception( "ReturnToTitle" );

					// Failures show a text with the numeric result code appended, while a
					// missing-card result gets its own three-part message. Closing restores
					// _tmpState as above.
					string stateStr = Text.Get( "SeqParty_1047" ) + (int)res + ")";
					if( res == DP_RESULT.ERR_CARD_NOT_HAVE_CARDS )
					{
						stateStr = Text.Get( "SeqParty_1048" )
							+ Text.Get( "SeqParty_1049" )
							+ Text.Get( "SeqParty_1050" );
					}

					SequenceManager.SetErrorWindow(
						delegate( bool r )
						{
							DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				
							// window以降でクラッシュする箇所にガード.
							if( this == null )
								return;

							// ステートの復帰.
							_state = _tmpState;

							// チュートリアルだと処理を飛ばしているので個別で反映.
							if( _state == DispState.CharaInfo && _charaInfo != null )
								_charaInfo.ResetStaticData();
						},
						stateStr,
						Text.Get( "U_Panel_Common_17" ),
						null
					);
				}
			},
			_partyManager.MainPartyIdx,
			_partyManager.setForm,
			_partyManager.setLocked,
			_partyManager.setUnlocked );
	}

	/*! @brief コンポーズシーケンスに移行
	 */
	void GoToCompose()
	{
		// Changes sequence directly, without the sub-only check or the save done in ExitSeqParty.
		if( _state != DispState.CharaInfo )
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );

		SequenceManager.ChangeSequence( "Compose" );
	}

	/*! @brief ユーザープロフィールの表示.
	 *  Arguments:
	 *		id .. ユーザーのプレイヤーID.
	 *  Note:
	 *		友達一覧から参照.
	 */
	void DisplayUserProfile( string id )
	{
		// The profile panel is created once under the info node and reused for later ids.
		if( _panelProfile == null )
		{
			GameObject pObj = NGUITools.AddChild( _nullCharaInfo,
				Resources.Load( "2D/Prefab/Friend/Panel_DisplayProfile" ) as GameObject );
			
			_panelProfile = pObj.GetComponent<PanelDisplayProfile>();
		}


		_panelProfile.Initialize( id );
		_panelProfile.BringIn();
	}
}
