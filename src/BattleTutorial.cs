/*
 * Runs the battle tutorial by stepping a drama script and pausing it until the player or the
 * battle reaches a named goal. Start picks a script by tutorial step and language, creates the
 * dialog panel and enters the loading state. FixedUpdate and Update poll the current wait state
 * and hand control back to the dialog when its condition is met. The string handlers turn script
 * messages into a wait state, a game command or a pointer animation. The public methods let other
 * code query and release the friend-request wait, hide the panel, and receive tween callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// バトルチュートリアルクラス
/// </summary>
public class BattleTutorial : MonoBehaviour
{
	// チュートリアルシーケンス
	private enum eTutorialSeq
	{
		Loading	= 0,		// ロード中
		SeqEvent,			// 進行
		SeqWaitEnemy,		// 敵出現待ち
		SeqWaitMove,		// 移動待ち
		seqWaitDefeat,		// 敵全滅待ち
		seqWaitBattle,		// バトル開始待ち
		seqWaitEndBonus,	// ウェーブ間ボーナス終了待ち
		seqWaitSwitch,		// ソードマスター入れ替え待ち
		seqWaitReqFriend,	// 助っ人申請待ち
		seqWaitChain,		// SPレンジアタック発動待ち
		End					// 終了
	}

	// シーケンスコマンド
	private enum eSequenceCommand
	{
		Error = -1,
		PauseGame,		// 進行停止
		ResumeGame,		// 進行再開
		EnemyWait,		// 敵攻撃保留コマンド
		EnemyWait2,		// 敵攻撃保留コマンド
		EnemyMove,		// 敵移動コマンド
		HidePointer,	// ポインタ非表示
		HideMessage,	// ウィンドウ非表示
		HidePanel,		// パネル非表示
		EnableWaveBonus,	// ウェーブボーナス加算開始
		SkipWaveBonus,		// ウェーブボーナスをスキップ
		PauseWaveBonus,		// ウェーブボーナス加算一時停止
		EnableReqFriend,	// 助っ人申請許可
		EnableTouch,	// タッチ操作許可
		DisableTouch,	// タッチ操作不許可
		EnableSPButton,	// 範囲攻撃ボタン押下許可
		DisableSPButton,// 範囲攻撃ボタン押下不許可
		EnableMenu,		// メニュー許可
		DisableMenu,	// メニュー不許可
		InsertMana,		// マナ補充
	}

	// ポインタコマンド
	private enum ePointerCommand
	{
		Error = -1,
		MoveDown,		// 下に
		MoveEnd,		// 横移動
		EndLine,		// ゲーム終了合図
		ManaPool,		// マナパネル指示
		SPCost,			// SPコスト指示
		SPButton,		// スキル発動ボタン指示
		TargetCID,		// キャラ指示
		MoveForwardCID,	// キャラ指示し移動
	}

	/// <summary>
	/// Current tutorial state; the wait states are entered through HoldTutorialDrama and left by
	/// returning to SeqEvent.
	/// </summary>
	private eTutorialSeq _seq;
	/// <summary>
	/// Seconds of battle time accumulated in a wait state after its condition first holds; reset to
	/// zero by Start and HoldTutorialDrama.
	/// </summary>
	private float _counter;
	private int _cid;
	/// <summary>
	/// Remaining plays of the MoveForwardCID pointer tween; OnFinishPointer counts it down.
	/// </summary>
	private int _pointerCnt;
	/// <summary>
	/// Dialog that plays the drama; it stays null when no script was loaded, which leaves _seq at
	/// End.
	/// </summary>
	private PanelTutorialDialog _eventPlayer = null;

	/// <summary>
	/// 開始
	/// </summary>
	private void Start()
	{
		TextAsset ta = null;
		string keyId = string.Empty;

		// Two tutorial steps share each script and are told apart by keyId, "1" or "2".
		switch( TutorialManager.GetCurrentTutorialStep () ){
		case TutorialManager.TutorialStep.TutorialQuest_1:
			// Japanese and English share one file, and French uses the _FR variant; any other
			// language leaves ta null.
			if(Text.Language == Language.JAPANESE || Text.Language == Language.ENGLISH)
			{	// 일본어
				ta = Resources.Load("Data/Drama/Tutorial-Battle01") as TextAsset;
			}
			else if(Text.Language == Language.FRENCH)
			{	// 프랑스어
				ta = Resources.Load("Data/Drama/Tutorial-Battle01_FR") as TextAsset;
			}
			keyId = "1";
			break;
		case TutorialManager.TutorialStep.TutorialQuest_2:
			if(Text.Language == Language.JAPANESE || Text.Language == Language.ENGLISH)
			{	// 일본어
				ta = Resources.Load("Data/Drama/Tutorial-Battle01") as TextAsset;
			}
			else if(Text.Language == Language.FRENCH)
			{	// 프랑스어
				ta = Resources.Load("Data/Drama/Tutorial-Battle01_FR") as TextAsset;
			}
			keyId = "2";
			break;
		case TutorialManager.TutorialStep.MainQuest_2_1:
			if(Text.Language == Language.JAPANESE || Text.Language == Language.ENGLISH)
			{	// 일본어
				ta = Resources.Load("Data/Drama/Tutorial-Battle02") as TextAsset;
			}
			else if(Text.Language == Language.FRENCH)
			{	// 프랑스어
				ta = Resources.Load("Data/Drama/Tutorial-Battle02_FR") as TextAsset;
			}
			keyId = "1";
            break;
		case TutorialManager.TutorialStep.MainQuest_2_2:
			if(Text.Language == Language.JAPANESE || Text.Language == Language.ENGLISH)
			{	// 일본어
				ta = Resources.Load("Data/Drama/Tutorial-Battle02") as TextAsset;
			}
			else if(Text.Language == Language.FRENCH)
			{	// 프랑스어
				ta = Resources.Load("Data/Drama/Tutorial-Battle02_FR") as TextAsset;
			}
			keyId = "2";
			break;
		default:
			break;
		}
		// With no script, the panel is never created and _seq is End, so none of the wait cases
		// run.
		if (ta != null) {
			var checkbox = NGUITools.AddChild (InterfaceManager.Get ().GetBattleGUI ()._parentResult, 
		                                   Resources.Load ("2D/Prefab/Tutorial/Panel_Tutorial") as GameObject);
			// Sets z to -580 on the new panel under the battle result parent.
			checkbox.transform.localPosition = new Vector3 (0f, 0f, -580f);
			_eventPlayer = checkbox.GetComponent<PanelTutorialDialog> ();
			_eventPlayer._skipBtnBase.alpha = 0.72f;

			_eventPlayer.SetSequenceObject( this.gameObject );
			_eventPlayer.LoadDramaData( ta.text, keyId );
			// The drama must wait for its textures, so the event starts in FixedUpdate rather than
			// here.
			_seq = eTutorialSeq.Loading;
		} else {
			// End matches no case in either update loop, so the component stays idle.
			_seq = eTutorialSeq.End;
		}

		_counter = 0f;
	}
	
	/// <summary>
	/// チュートリアルシーケンスの進行
	/// </summary>
	private void FixedUpdate()
	{
		switch (_seq)
		{
		case eTutorialSeq.Loading:
			// Polled each physics step; once textures are ready the drama starts and the state
			// changes, so StartEvent runs once.
			if (_eventPlayer.IsTextureReady ()) {
				_seq = eTutorialSeq.SeqEvent;
				_eventPlayer.StartEvent( this.gameObject );
			}
			break;
		case eTutorialSeq.SeqWaitEnemy:
			// Each release follows the same pattern: go back to SeqEvent, turn the tutorial menu
			// button off and resume the dialog.
			if( BattleManager.Get().GetMemberCount( eCharaType.ENEMY, true, true, true, true ) > 0 ){
				_seq = eTutorialSeq.SeqEvent;
				InterfaceManager.Get().SetTutorialMenuButton(false);
				_eventPlayer.ResumeTutorialEvent();
			}
			break;
		case eTutorialSeq.SeqWaitMove:
			// The wait ends when any listed player has a pending move whose target maps to ground
			// row 0, or has picked an enemy target.
			bool moveComp = false;
			List<CharaBehavior> list = BattleManager.Get().GetMemberList (eCharaType.PLAYER, true, false, true, false);
			foreach (var chr in list) {
				if (chr._isMoveReq && GroundManager.GetGroundZ (chr._moveTarget.z) == 0) {
					moveComp = true;
				}
				if (chr._enemyTarget != null) {
					moveComp = true;
				}
			}
			if (moveComp) {
				_seq = eTutorialSeq.SeqEvent;
				InterfaceManager.Get().SetTutorialMenuButton(false);
				_eventPlayer.ResumeTutorialEvent();
			}
			break;
		case eTutorialSeq.seqWaitDefeat:		/// 敵全滅待ち
			// The 1-second delay counts only while no enemies are counted and none are being
			// generated; it is not reset if the condition lapses.
			if( BattleManager.Get().GetMemberCount( eCharaType.ENEMY, true, true, true, false ) <= 0 && !EnemyManager.Get().IsGenerate() ){
				_counter += BattleManager.GetDeltaTime();
				if( _counter > 1.0f ){
					_seq = eTutorialSeq.SeqEvent;
					InterfaceManager.Get().SetTutorialMenuButton(false);
					_eventPlayer.ResumeTutorialEvent();
				}
			}
			break;
		case eTutorialSeq.seqWaitBattle:		/// バトル開始待ち
			// Requires more than 2 seconds in the Battle sequence; for example, 0.02-second steps
			// need 101 steps before release.
			if( BattleManager.Get().GetBattleSequence() == BattleManager.eBattleSeq.Battle ){
				_counter += BattleManager.GetDeltaTime();
				if( _counter > 2.0f ){
					_seq = eTutorialSeq.SeqEvent;
					InterfaceManager.Get().SetTutorialMenuButton(false);
					_eventPlayer.ResumeTutorialEvent();
				}
			}
			break;
		case eTutorialSeq.seqWaitEndBonus:		/// ウェーブ間ボーナス終了待ち
			// Waits for the Battle sequence, the end of the wave bonus and a wave index of at
			// least 0, then adds 1.5 seconds.
			if( BattleManager.Get().GetBattleSequence() == BattleManager.eBattleSeq.Battle
			   && !EnemyManager.Get().IsWaveBonus()
			   && EnemyManager.Get().GetCurrentWave() >= 0 ){
				_counter += BattleManager.GetDeltaTime();
				if( _counter > 1.5f ){
					_seq = eTutorialSeq.SeqEvent;
					InterfaceManager.Get().SetTutorialMenuButton(false);
					_eventPlayer.ResumeTutorialEvent();
				}
			}
			break;
		case eTutorialSeq.seqWaitSwitch:		/// Swモード切替
			// Once the switch flag is set, waits 1 more second before resuming.
			if( PlayerManager.Get().GetSwitchFlag() ){
				_counter += BattleManager.GetDeltaTime();
				if( _counter > 1.0f ){
					_seq = eTutorialSeq.SeqEvent;
					InterfaceManager.Get().SetTutorialMenuButton(false);
					_eventPlayer.ResumeTutorialEvent();
				}
			}
			break;
		// Nothing is polled here; only IsWaitReqFriend leaves this state.
		case eTutorialSeq.seqWaitReqFriend:		/// 助っ人申請発動
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// ドラマ表示中の進行
	/// </summary>
	private void Update()
	{
		switch( _seq ){
		// The chain wait is checked in Update, once per rendered frame, and unlike the FixedUpdate
		// waits it does not change the menu button.
		case eTutorialSeq.seqWaitChain:			/// SP攻撃発動
			if( PlayerManager.Get().GetSkillChainNum() > 0 ){
				_seq = eTutorialSeq.SeqEvent;
				_eventPlayer.ResumeTutorialEvent();
			}
			break;
		}
	}

	/// <summary>
	/// 進行停止
	/// </summary>
	private void HoldTutorialDrama( string msg )
	{
		// Clearing the counter here gives each delayed wait a full delay, whatever the last wait
		// left behind.
		_counter = 0f;
		if( msg == "AppearEnemy" ){
			_seq = eTutorialSeq.SeqWaitEnemy;
		}else if( msg.IndexOf("MovePlayer") >= 0 ){
			_seq = eTutorialSeq.SeqWaitMove;
		}else if( msg == "DefeatEnemy" ){
			_seq = eTutorialSeq.seqWaitDefeat;
		}else if( msg == "StartBattle" ){
			_seq = eTutorialSeq.seqWaitBattle;
		}else if( msg == "EndWaveBonus" ){
			_seq = eTutorialSeq.seqWaitEndBonus;
		}else if( msg == "SwitchPlayer" ){
			_seq = eTutorialSeq.seqWaitSwitch;
		}else if( msg == "RequestFriend" ){
			_seq = eTutorialSeq.seqWaitReqFriend;
		}else if( msg == "StartChain" ){
			_seq = eTutorialSeq.seqWaitChain;
		}
		// Runs for every message, including ones that match no wait and leave _seq unchanged.
		InterfaceManager.Get().SetTutorialMenuButton(true);
	}

	/// <summary>
	/// シーケンス命令
	/// </summary>
	private void SequenceCommand( string msg )
	{
		eSequenceCommand spCmd = eSequenceCommand.Error;
		// Command names are parsed against eSequenceCommand; an unknown name throws
		// ArgumentException and becomes Error, which falls to the no-op default.
		try
		{
			spCmd = (eSequenceCommand)Enum.Parse(typeof(eSequenceCommand), msg);
		}
		catch (ArgumentException)
		{
			spCmd = eSequenceCommand.Error;
		}

        // 一部のコマンドは敵出現時にストックして実行させる
        if (EnemyManager.Get().spawnImmediately
            && (spCmd == eSequenceCommand.EnemyWait || spCmd == eSequenceCommand.EnemyWait2 || spCmd == eSequenceCommand.EnemyMove))
        {
            // While spawnImmediately is set, the three enemy commands are only stored by name on
            // EnemyManager and not run here.
            if (spCmd == eSequenceCommand.EnemyWait)
            {
                EnemyManager.Get().EnemyStoredCommand = "EnemyWait";
            }
            else if (spCmd == eSequenceCommand.EnemyWait2)
            {
                EnemyManager.Get().EnemyStoredCommand = "EnemyWait2";
            }
            else if (spCmd == eSequenceCommand.EnemyMove)
            {
                EnemyManager.Get().EnemyStoredCommand = "EnemyMove";
            }
            return;
        }


		// コマンドの処理		
		switch( spCmd ){
		// PauseGame and ResumeGame both go through the battle GUI's PauseGame flag.
		case eSequenceCommand.PauseGame:
			InterfaceManager.Get().GetBattleGUI().PauseGame(true);
			break;
		case eSequenceCommand.ResumeGame:
			InterfaceManager.Get().GetBattleGUI().PauseGame(false);
			break;
		case eSequenceCommand.EnemyWait:
			EnemyManager.Get().ExecEnemyWait( true, 0f );
			break;
		case eSequenceCommand.EnemyWait2:
			EnemyManager.Get().ExecEnemyWait( true, 2f );
			break;
		case eSequenceCommand.EnemyMove:
			EnemyManager.Get().ExecEnemyWait( false, 0f );
			break;
		case eSequenceCommand.HidePointer:
			_eventPlayer.HidePointer();
			break;
		case eSequenceCommand.HideMessage:
			_eventPlayer.HidePanel(true);
			break;
		case eSequenceCommand.HidePanel:
			_eventPlayer.HidePanel(true);
			break;
		case eSequenceCommand.EnableWaveBonus:
			EnemyManager.Get().SetSkipWaveBonus(false);
			EnemyManager.Get().SetPauseWaveBonus(false);
			break;
		case eSequenceCommand.SkipWaveBonus:
			EnemyManager.Get().SetSkipWaveBonus(true);
			break;
		case eSequenceCommand.PauseWaveBonus:
			EnemyManager.Get().SetPauseWaveBonus(true);
			break;
		case eSequenceCommand.EnableReqFriend:
			BattleManager.Get().SetStartReqFriend();
			break;
		case eSequenceCommand.EnableTouch:
			InterfaceManager.Get().SetTutorialTouch(true);
			break;
		case eSequenceCommand.DisableTouch:
			InterfaceManager.Get().SetTutorialTouch(false);
			break;
		case eSequenceCommand.EnableSPButton:
			InterfaceManager.Get().SetTutorialSPButton(true);
			break;
		case eSequenceCommand.DisableSPButton:
			InterfaceManager.Get().SetTutorialSPButton(false);
			break;
		case eSequenceCommand.EnableMenu:
			InterfaceManager.Get().SetTutorialMenuButton(true);
			break;
		case eSequenceCommand.DisableMenu:
			InterfaceManager.Get().SetTutorialMenuButton(false);
			break;
		// Turns on wave bonus skipping and immediate spawning, then adds mana for each listed
		// player.
		case eSequenceCommand.InsertMana:
			EnemyManager.Get().SetPauseWaveBonus(false);
			EnemyManager.Get().SetSkipWaveBonus(true);
			// From here on, EnemyWait, EnemyWait2 and EnemyMove are stored instead of executed,
			// because of the check above.
			EnemyManager.Get().spawnImmediately = true;
			PanelManaGage panel = InterfaceManager.Get().GetManaGagePanel();
			var playerM = BattleManager.Get().GetMemberList (eCharaType.PLAYER, true, true, true, true);
			// Adds one ProduceMana call per listed player, typed by that player's job; three
			// players give three mana.
			foreach (var chara in playerM) {
				ELEMENT_TYPE type = Constants.GetJobMana (chara._param.jobType);
				panel.ProduceMana (type);
			}

			break;
		default:	
			break;
		}
	}

	/// <summary>
	/// ポインタ命令
	/// </summary>
	private void SetPointerIcon( string msg )
	{
		ePointerCommand spCmd = ePointerCommand.Error;
		CharaBehavior targetChr = null;
		// A "CID:n" suffix names a character; for "TargetCID:12" the target is character 12 and
		// msg becomes "TargetCID".
		if( msg.IndexOf("CID:") >= 0 ){
			int cid = 0;
			// If the number fails to parse, msg keeps its suffix, Enum.Parse fails, and the
			// command becomes a no-op Error.
			if( int.TryParse( msg.Substring(msg.IndexOf(":") + 1), out cid ) == true ){
				targetChr = BattleManager.Get().FindChara( cid );
				msg = msg.Substring( 0, msg.IndexOf(":") );
			}
		}
		try
		{
			spCmd = (ePointerCommand)Enum.Parse(typeof(ePointerCommand), msg);
		}
		catch (ArgumentException)
		{
			spCmd = ePointerCommand.Error;
		}

		// コマンドの処理		
		TweenPosition tween = _eventPlayer.GetPointerParameter();
		switch( spCmd ){
		case ePointerCommand.MoveDown:
			_eventPlayer.SetPointer( new Vector2( 50f, 0f ) );
			// Loop cases repeat one sweep; PingPong cases bob by (17, -17) every 0.5 seconds.
			tween.style = UITweener.Style.Loop;
			tween.duration = 2f;
			tween.to = new Vector3( 0f, -150f, 0f );
			tween.Play(true);
			break;
		case ePointerCommand.MoveEnd:
			_eventPlayer.SetPointer( new Vector2( 350f, 120f ) );
			tween.style = UITweener.Style.Loop;
			tween.duration = 2f;
			tween.to = new Vector3( 200f, 0f, 0f );
			tween.Play(true);
			break;
		case ePointerCommand.EndLine:
			_eventPlayer.SetPointer( new Vector2( 450f, 150f ) );
			tween.style = UITweener.Style.PingPong;
			tween.duration = 0.5f;
			tween.to = new Vector3( 17f, -17f, 0f );
			tween.Play(true);
			break;
		case ePointerCommand.ManaPool:
			_eventPlayer.SetPointer( new Vector2( -120f, -150f ) );
			tween.style = UITweener.Style.PingPong;
			tween.duration = 0.5f;
			tween.to = new Vector3( 17f, -17f, 0f );
			tween.Play(true);
			break;
		case ePointerCommand.SPCost:
			_eventPlayer.SetPointer( new Vector2( 0f, -250f ) );
			tween.style = UITweener.Style.PingPong;
			tween.duration = 0.5f;
			tween.to = new Vector3( 17f, -17f, 0f );
			tween.Play(true);
			break;
		case ePointerCommand.SPButton:
			_eventPlayer.SetPointer( new Vector2( 160f, -210f ) );
			tween.style = UITweener.Style.PingPong;
			tween.duration = 0.5f;
			tween.to = new Vector3( 17f, -17f, 0f );
			tween.Play(true);
			break;
		case ePointerCommand.TargetCID:
			// When the character was not found, targetChr is null and no pointer is shown.
			if( targetChr ){
				Vector3 posW = targetChr._bodyTransform.position;
				// Aims 2 units above the body's position, then converts that world point to GUI
				// coordinates.
				posW.y += 2f;
				Vector3 posG = CameraManager.Get().GetPositionWorldToGui( posW );
				_eventPlayer.SetPointer( new Vector2( posG.x, posG.y ), false, false, true );
				tween.style = UITweener.Style.PingPong;
				tween.duration = 0.5f;
				tween.to = new Vector3( 17f, -17f, 0f );
				tween.Reset();
				tween.Play(true);
			}
			break;
		case ePointerCommand.MoveForwardCID:
			if( targetChr ){
				Vector3 posW = targetChr._bodyTransform.position;
				posW.y += 2f;
				Vector3 posG = CameraManager.Get().GetPositionWorldToGui( posW );
				_eventPlayer.SetPointer( new Vector2( posG.x, posG.y ), false, false, true );
				tween.style = UITweener.Style.Once;
				tween.duration = 2f;
				Vector3 pos = _eventPlayer.GetPointerLocalPosition();
				// The end point is taken relative to the pointer's current local position; for a
				// pointer at (100, 50) it is (-540, 150).
				tween.to = new Vector3( -440f - pos.x, 200f - pos.y, 0f );
				tween.eventReceiver = this.gameObject;
				tween.callWhenFinished = "OnFinishPointer";
				tween.Reset();
				tween.Play(true);
				// Combined with OnFinishPointer, this plays the sweep three times in all before
				// the panel hides.
				_pointerCnt = 3;
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// ロード中か？
	/// </summary>
	public bool IsLoading()
	{
		return (_seq == eTutorialSeq.Loading);
	}

	/// <summary>
	/// 助っ人申請待ちか？
	/// </summary>
	public bool IsWaitReqFriend()
	{
		// Checks the state and also releases it, so the first call that returns true resumes the
		// drama and later calls return false.
		if( _seq == eTutorialSeq.seqWaitReqFriend ){
			_seq = eTutorialSeq.SeqEvent;
			_eventPlayer.ResumeTutorialEvent();
			return true;
		}
		return false;
	}

	/// <summary>
	/// チュートリアルの表示強制非表示
	/// </summary>
	public void HideTutorial( bool flag )
	{
		// true deactivates the dialog object and false reactivates it; this needs a loaded script,
		// because _eventPlayer is null otherwise.
		_eventPlayer.gameObject.SetActive(!flag);
	}
	
	/// <summary>
	/// ポインタのアニメーション終了後の処理
	/// </summary>
	public void OnFinishPointer( UITweener tweener )
	{
		// Counting from 3: after the first play it is 2 and replays, after the second it is 1 and
		// replays, and after the third it is 0.
		_pointerCnt--;
		if( _pointerCnt > 0 ){
			tweener.Reset();
			tweener.Play(true);
		}else{
			// The callback is unhooked so the shared tween does not call back here when a later
			// pointer command plays it.
			tweener.eventReceiver = null;
			tweener.callWhenFinished = string.Empty;
			_eventPlayer.HidePanel(true);
		}
	}
}
