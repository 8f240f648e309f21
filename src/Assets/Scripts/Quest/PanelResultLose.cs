/*
 * Drives the defeat screen after a battle. SetResult stores the result and starts a coroutine that
 * shows the lose plate, then after 2 s the continue panel with the first dialog.
 * InitContinueSelect chooses a tutorial dialog, a give-up only dialog or, after an optional
 * limited deal check, the continue offer paid with revival items or stones. Button callbacks named
 * by string (ContinueGame, QuitGame, CoinShop) step through quit confirmation, stone shop offer
 * and the server continue request. Outer code polls IsGiveUp and IsContinue, which turn true only
 * in the two end states. Two dialogs are made on first use and reused: _commonDialog for the
 * continue choice, _checkDialog for confirmations.
 */
using UnityEngine;
using System;
using System.Collections;
public class PanelResultLose : MonoBehaviour {
	public GameObject  _nullLosePlate;
	public GameObject  _nullContinuePanel;

	private enum ContinueState
	{
		None,
		WaitForDeal,
		SelectContinue,
		ConfirmQuit,
		SelectShop,
		BattleGiveUp,
		BattleContinue,
		Max,
	}
	
	/// <summary>
	/// Max until the first dialog is shown; BattleGiveUp and BattleContinue are the end states
	/// polled from outside.
	/// </summary>
	private ContinueState _state;	// リクエストのステータス
	private PanelCommonDialog _commonDialog;
	private PanelCommonDialog _checkDialog;
	private PanelCoinShop     _panelCoinShop;
	private PanelOneTimeDeal  _panelOneTimeDeal;

	/// <summary>
	/// When false, the dialog offers only a give-up button.
	/// </summary>
	private bool  _bCanContinue = true;
	private bool _overLine;
	private int  _numStone;
	private int  _numRevival;
	private ITEMUSE_TYPE _continueMode;

	private bool _bRaidBoss;
	private float _fAddRaidBossTime;


	// 初期化
	void Awake() {
		_nullLosePlate.SetActive(false);
		_nullContinuePanel.SetActive(false);
		_numStone = 0;
		_numRevival = 0;
		_continueMode = ITEMUSE_TYPE.USE_STONE;
		_state = ContinueState.Max;	// いずれでもない
		_commonDialog = null;
		_checkDialog = null;
		_bRaidBoss = false;
		_fAddRaidBossTime = 0f;
		_bCanContinue = true;	
	}

	// クエスト情報つくる
	public void SetResult( bool overLine, int numRevival, int numStone, bool bRaidBoss, float addTime, bool bCanContinue ){
		_bCanContinue = bCanContinue;
		// The coroutine runs up to its first wait right away, but reads the fields set below only
		// after 2 s, so starting it first still sees them.
		StartCoroutine( AnimatePanel() );
		_overLine = overLine;
		_numRevival = numRevival;
		_numStone = numStone;
		_bRaidBoss = bRaidBoss;
		_fAddRaidBossTime = addTime;
	}

	// PVP用クエスト情報つくる
	public void SetPVPResult(){
		_nullLosePlate.SetActive(true);
	}

	// ■Dialog関係
	// 続行確認
	private void  ContinueGame( string buttnName ){

		// Buttons are told apart by comparing their label with localized texts: the single button
		// when continuing is barred gives up, the continue label outside the tutorial requests a
		// continue, the tutorial button continues without a request, and anything else opens the
		// quit confirmation.
		if( !_bCanContinue && buttnName == Text.Get( "U_Panel_Common_17" ) )
		{
			_commonDialog.Dismiss();
			_state = ContinueState.BattleGiveUp;
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		}
		else if( buttnName == Text.Get( "PanelResultLose_347" ) && !SequenceManager.IsTutorial())
		{
			// 続行OKだったら、ストーンが足りるかどうか
			if(_continueMode == ITEMUSE_TYPE.USE_STONE && _numStone < DataManager.gp_battlecontinue){
				// Paying with stones while holding fewer than the continue price leads to the shop
				// offer instead of a request.
				_commonDialog.Dismiss();
				InitShopSelect();
			} else {
				// 続けるのでコンテニュー数
				int qid = -1; int bid = -1;
				// Only one id is filled, the quest for normal battles and the boss for raids; the
				// other stays -1.
				if( !_bRaidBoss && DataManager.quest != null && DataManager.quest.lastPlayedQuest != null)
				{
					qid = DataManager.quest.lastPlayedQuest.quest_id;
				}
				if( _bRaidBoss && DataManager.raid != null)
				{
					bid = DataManager.raid.execCurrent.boss_id;
				}
				SequenceManager.ShowProgressIcon(true);
				DataManager.accessor.battleContinue( result => {
					DebugUtils.Assert( this!=null, "Lambda execution , Object is NULL");
					// Guards against the panel having been destroyed while the request was
					// pending.
					if( this == null ){return;}
					
					_commonDialog.Dismiss();
					switch( result ){
						case DP_RESULT.OK:
						EventTracker.TrackEvent( "Total", "Gem Purchases", "Battle Retry", null, 0L);
						EventTracker.TrackEvent( "Purchase", "Battle Retry", 1);
						GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder()
							.SetEventCategory("Purchases")
							.SetEventAction("Gem Purchases")
							.SetEventLabel("Purchased for Battle Retries")
							.SetEventValue(1));
						GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder()
							.SetEventCategory("Purchases")
							.SetEventAction("Gem Purchases")
							.SetEventLabel("Player level #" + DataManager.user.player.lv)
							.SetEventValue(1));
							if( _bRaidBoss ) {
								EventTracker.TrackEvent( "Quest", "Raid Entry", bid.ToString(), null, 0L);
								EventTracker.TrackEventMetaps( "Quest: " + bid.ToString(), "Raid Retry", 1L);
								GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder()
									.SetEventCategory("Purchases")
									.SetEventAction("Battle Retries")
									.SetEventLabel("Raid ID #" + bid)
									.SetEventValue(1));
							} else {
								QuestDigest digest = DataManager.quest.findDigest( qid );
								EventTracker.TrackEvent( "Quest", "Quest Retry", digest.type.ToString(), qid.ToString(), 1L );
								EventTracker.TrackEventMetaps( "Quest: " + qid.ToString(), "Quest Retry", 1L);
								GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder()
									.SetEventCategory("Purchases")
									.SetEventAction("Battle Retries")
									.SetEventLabel("Quest ID #" + qid)
									.SetEventValue(1));
							}
							_state = ContinueState.BattleContinue;
							break;
						// These errors send the player to the shop offer instead of giving up.
						case DP_RESULT.ERR_ITEM_LACK:
						case DP_RESULT.ERR_STONE_NOT_ENOUGH:
						case DP_RESULT.ERR_PURCHASE_LACK:
							// ここにくるのは購入中/回復でユーザの状態が変わっている場合
							InitShopSelect();
							break;

						default :
							_commonDialog.Dismiss();
							_state = ContinueState.BattleGiveUp;
							break;
					}
					// The progress icon is hidden after every result.
					SequenceManager.ShowProgressIcon(false);
				}, qid, bid, _continueMode );
			}
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		
		} 
		else if ( buttnName == Text.Get( "U_Panel_Common_17" ) && SequenceManager.IsTutorial() )
		{
			_commonDialog.Dismiss();
			_state = ContinueState.BattleContinue;
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		}
		else
		{
			_commonDialog.Dismiss();
			InitQuitConfirm();
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		}
	}

	// あきらめる確認
	private void  QuitGame( string buttnName ){
		// Cancelling the quit goes back to the continue choice, which repeats the limited deal
		// check.
		if( buttnName == Text.Get( "PanelBattleGUI_345" ) ){
			_checkDialog.Dismiss();
			_state = ContinueState.BattleGiveUp;
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		} else {
			_checkDialog.Dismiss();
			InitContinueSelect();	// もう一度最初から
			SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		}
	}

	// ■ストーン購入
	private void  OnCoinShopClose( ){
		// The stone count is reread from player data after shopping, then the continue choice is
		// rebuilt with it.
		_numStone = DataManager.user.player.soulStone;
		InitContinueSelect();
	}
	private void  CoinShop( string buttnName ){
		if( buttnName == Text.Get( "PanelBattleGUI_345" ) ){
			// ストーンショップの表示
			_checkDialog.Dismiss();
			if( _panelCoinShop == null ){
				GameObject coinShopObj = NGUITools.AddChild( _nullContinuePanel , Resources.Load( "2D/Prefab/Shop/Null_CoinShop" ) as GameObject);
				_panelCoinShop = coinShopObj.GetComponent<PanelCoinShop>();
			}
			// The shop reports its closing by calling OnCoinShopClose on this object by name.
			_panelCoinShop.setCloseCallback( gameObject , "OnCoinShopClose" );
			_panelCoinShop.BringIn();
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

		} else {
			_checkDialog.Dismiss();
			InitContinueSelect();	// もう一度最初から
			SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		}

	}

	// あきらめて終了
	public bool IsGiveUp(){
		return (_state == ContinueState.BattleGiveUp);
	}

	// 続行
	public bool IsContinue(){
		return (_state == ContinueState.BattleContinue);
	}

	// 敗北→選択の表示（諦める/残機による続行）
	private void  InitContinueSelect( ){
		if( _commonDialog == null ){
			GameObject dialogObj = NGUITools.AddChild( _nullContinuePanel , Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
			_commonDialog = dialogObj.GetComponent<PanelCommonDialog>();
		}


		// タイトル
		string titleTxt = (_overLine)
			? Text.Get( "PanelResultLose_348" )
			: Text.Get( "PanelResultLose_349" );
		
		string message = "";
		// In the tutorial a single button is offered, and ContinueGame turns it into a continue.
		if( SequenceManager.IsTutorial() ){
			_commonDialog.SetCommonDialog( gameObject , "ContinueGame" , PanelCommonDialog.TitleType.TextOnly , titleTxt, Text.Get( "PanelResultLose_350" ),true , false);
			_commonDialog.SetOKButtonTxt( Text.Get( "U_Panel_Common_17" ) );
			_state = ContinueState.SelectContinue;
		}
		else if(! _bCanContinue )
		{
			message = NGUIFontColorTag.red + Text.Get("PanelResultLose_v2_418");
			_commonDialog.SetCommonDialog( gameObject , "ContinueGame" , PanelCommonDialog.TitleType.TextOnly , titleTxt, message, true, false);
			_commonDialog.SetOKButtonTxt( Text.Get( "U_Panel_Common_17" ) );
			_state = ContinueState.SelectContinue;
		}
		else
		{
			// 限定ディールの発動をチェック
			int dealIndex = 2;
			LimitedDealCondition cond = DataManager.limitedDealConditions[ dealIndex ];
			if( cond.IsActive() ){
				// 発動してたらアクセス
				DataManager.accessor.checkLimitedDeal( ( shopStoneInfo packageInfo, bool isDiscount,string image ) => {
					// Fail or No Deal
					if( packageInfo != null ){
						// OnePack 購入画面
						if( _panelOneTimeDeal == null ){
							GameObject panel = Resources.Load( "2D/Prefab/Map/Panel_OneTimeDeal" ) as GameObject;
							GameObject obj = NGUITools.AddChild( _nullContinuePanel , panel );
							_panelOneTimeDeal = obj.GetComponent<PanelOneTimeDeal>();
						}
						_panelOneTimeDeal.InitDeal( packageInfo, isDiscount, image );
						_panelOneTimeDeal.BringIn();
						_panelOneTimeDeal._owner = gameObject;
					}
					else
					{
						ShowContinueSelect();
					}
				}, DataManager.limitedDealConditions[ dealIndex ].key );
				// WaitForDeal is set right after the request is issued, while the deal answer is
				// pending.
				_state = ContinueState.WaitForDeal;
			}
			else
			{
				ShowContinueSelect();
			}
		}
	}

	private	void GoToNextNotification(){
		ShowContinueSelect();
	}

	private void ShowContinueSelect () {
		if( _commonDialog == null ){
			GameObject dialogObj = NGUITools.AddChild( _nullContinuePanel , Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
			_commonDialog = dialogObj.GetComponent<PanelCommonDialog>();
		}
		// タイトル
		string titleTxt = (_overLine)
			? Text.Get( "PanelResultLose_348" )
				: Text.Get( "PanelResultLose_349" );
		
		string message = "";
		// Revival items are offered whenever any remain, otherwise stones; the chosen mode is what
		// ContinueGame checks and sends.
		if( _numRevival > 0 ){
			// 残機で続行(ヒールファングあれば)
			message = NGUIFontColorTag.green + Text.Get( "PanelResultLose_351" ) + AddContinueBonus() + Text.Get( "PanelResultLose_352" ) + _numRevival + Text.Get( "PanelResultLose_353" );
			_continueMode = ITEMUSE_TYPE.USE_ITEM;
		} else {
			// ソウルストーンで続行
			message = NGUIFontColorTag.green + Text.Get( "PanelResultLose_354" ) + AddContinueBonus() + Text.Get( "PanelResultLose_352" ) + _numStone + Text.Get( "PanelResultLose_353" );
			// The placeholder in the stone text is filled with the continue price.
			message = message.Replace( "{gp_battlecontinue}" , DataManager.gp_battlecontinue.ToString() );
			_continueMode = ITEMUSE_TYPE.USE_STONE;
		}

		_commonDialog.SetCommonDialog( gameObject , "ContinueGame" , PanelCommonDialog.TitleType.TextOnly , titleTxt, message, true, true);
		_commonDialog.SetOKButtonTxt( Text.Get( "PanelResultLose_347" ) );
		_commonDialog.SetCancelButtonTxt( Text.Get( "PanelBattleGUI_340" ) );
		_state = ContinueState.SelectContinue;
	}
	private string AddContinueBonus(){
		string retStr = Text.Get("PanelResultLose_355") + NGUIFontColorTag.red + Text.Get("PanelResultLose_356");
		// For a raid with added time, the extra line is formatted with that time as its first
		// argument.
		if( _bRaidBoss && _fAddRaidBossTime > 0)
		{
			retStr += string.Format(Text.Get("PanelResultLose_357") + NGUIFontColorTag.red + Text.Get("PanelResultLose_358") , _fAddRaidBossTime );
		}
		return retStr;
	}
		
	// 敗北→ギブアップ確認
	private void  InitQuitConfirm( ){
		if( _checkDialog == null ){
			GameObject dialogObj = NGUITools.AddChild( _nullContinuePanel , Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
			_checkDialog = dialogObj.GetComponent<PanelCommonDialog>();
		}
		string titleTxt = Text.Get( "PanelBattleGUI_341" );
		string message = Text.Get( "PanelBattleGUI_342" ) + Text.Get( "PanelBattleGUI_343" ) + Text.Get( "PanelBattleGUI_344" );
		_checkDialog.SetCommonDialog( gameObject , "QuitGame" , PanelCommonDialog.TitleType.TextOnly , titleTxt, message, true, true);
		_checkDialog.SetOKButtonTxt( Text.Get( "PanelBattleGUI_345" ) );
		_checkDialog.SetCancelButtonTxt( Text.Get( "PanelBattleGUI_346" ) );
		_state = ContinueState.ConfirmQuit;
	}

	// 敗北　ストーンショップ確認
	private void  InitShopSelect( ){
		if( _checkDialog == null ){
			GameObject dialogObj = NGUITools.AddChild( _nullContinuePanel , Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
			_checkDialog = dialogObj.GetComponent<PanelCommonDialog>();
		}
		string titleTxt = Text.Get( "PanelResultLose_359" );

		// With purchases enabled the player is offered the stone shop; otherwise a one-button
		// dialog gives up when closed.
		if( DataManager.gameinfo.settings.purchase )
		{
			string message = Text.Get( "PanelResultLose_360" );
			_checkDialog.SetCommonDialog( gameObject , "CoinShop" , PanelCommonDialog.TitleType.TextOnly , titleTxt, message, true, true);
			_checkDialog.SetOKButtonTxt( Text.Get( "PanelBattleGUI_345" ) );
			_checkDialog.SetCancelButtonTxt( Text.Get( "PanelBattleGUI_346" ) );
			_state = ContinueState.SelectShop;
		}
		else
		{
			string message = Text.Get("PanelResultLose_361");

			_checkDialog.SetOKButtonTxt( Text.Get( "U_Panel_Common_17" ) );
			_checkDialog.SetCommonDialog(
				( bool res ) => {
					DebugUtils.Assert( this!=null, "Lambda execution , Object is NULL");
					if( this == null ){return;}
					_checkDialog.Dismiss();
					_state = ContinueState.BattleGiveUp;
				} , PanelCommonDialog.TitleType.TextOnly , titleTxt, message, true, false );
		}
	}

	

	// 一連の次の行動をするまえにパネルを揃える
	private	IEnumerator AnimatePanel(){
		_nullLosePlate.SetActive(true);
		// Two seconds of the lose plate alone before the continue dialog appears.
		yield return new WaitForSeconds(2);

		_nullContinuePanel.SetActive(true);
		InitContinueSelect();
			
		yield return null;
	}
}
