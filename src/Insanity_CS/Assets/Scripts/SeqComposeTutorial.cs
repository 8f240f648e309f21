/*
 * Runs a scripted tutorial on the compose screen. StartTutorial creates a dialog panel, loads
 * drama text for the current tutorial chapter and sets WaitLoad, and Update then advances a state
 * machine. In chapter 9 the state machine walks through the compose steps; in any other chapter it
 * goes straight to the result comments. HoldTutorialDrama pauses the dialog under a named hold
 * command, and Update or OnTapGUI clears that hold once its condition is met, then resumes the
 * dialog. DisableInputExcept moves one collider's center to z -20 and saves its old depth, which
 * OnTapGUI writes back.
 */
using UnityEngine;
using System;

/// <summary>
/// チュートリアル：合成演出（工事現場）
/// </summary>
public class SeqComposeTutorial : MonoBehaviour
{
	/// <summary>
	/// 演出用コマンド
	/// </summary>
	private enum TutorialCommand
	{
		/// <summary>
		/// Fallback when Enum.Parse rejects the command string; no switch case matches it, so the
		/// command does nothing.
		/// </summary>
		Error = -1,			//エラー
		HidePanel,			//ダイアログを閉じる
		ShowResourceCard,	//副カードリスト表示

		Max					//コマンド数
	};

	/// <summary>
	/// ポインタ用コマンド
	/// </summary>
	private enum PointCommand
	{
		/// <summary>
		/// Fallback for unknown keywords: the pointer stays at (0,0) with no arrow and no collider
		/// is made active.
		/// </summary>
		Error = -1,				//エラー
		BaseFrame,				//主カード枠
		ResourceFrame,			//副カード枠
		BaseCard,				//主カード一覧
		ResourceCard,			//副カード一覧
		DecideResourceBtn,		//副カード設定ボタン
		ExecButton,				//実行ボタン

		Max						//コマンド数
	}

	/// <summary>
	/// チュートリアル：合成シーケンス状態
	/// </summary>
	public enum TutorialSeqState
	{
		/// <summary>
		/// Update compares states by their order and ignores DramaEnd and everything after it, so
		/// this order must be kept.
		/// </summary>
		WaitLoad = 0,			//ロード待ち
		Tutorial_Compose,		//合成：合成ボタン[Normal]
		Tutorial_CardSelect,	//合成：カードリスト[Post]
		ExecCompose,			//合成した事後のチュートリアル [Normal]
		ResultComment,			//リザルトコメント[Normal]
		DramaEnd,				//演出終了
		None,					//状態なし
		Max						//状態数
	}

	public PanelCardList _panelCardList;		//カードリスト
	public BoxCollider _colliderBaseFrame;		//主カード枠
	public BoxCollider _colliderResFrame;		//副カード枠
	public BoxCollider _colliderDecideResBtn;	//副カード設定ボタン
	public BoxCollider _colliderExecBtn;		//実行ボタン
	
	private PanelTutorialDialog _panelTutorial;	//会話パネル
	
	/// <summary>
	/// Set by HoldTutorialDrama; together with _holdCommand it decides which condition in Update or
	/// OnTapGUI resumes the dialog.
	/// </summary>
	private bool _isHolding;					//イベント中断の必要性
	private string _holdCommand;				//中断する必要性があるコマンドID名
	private BoxCollider _activeCollider;		//タップを押下可としたいコライダー
	/// <summary>
	/// Z of the active collider's center before DisableInputExcept moved it to -20; OnTapGUI writes
	/// it back.
	/// </summary>
	private float _colliderDepth;				//押下可コライダー奥行きを変更したので一時記憶用

	private TutorialSeqState _state;	//状態
	/// <summary>
	/// The compose and card-select states run twice: the first pass ends with this flag set, and
	/// the second pass leads to ExecCompose.
	/// </summary>
	private bool _isBaseDecided;		//主カード確定したか

	#region MonoBehaviour
	/// <summary>
	/// 初期化
	/// </summary>
	private void Awake()
	{
		_panelTutorial = null;
		_isHolding = false;
		_holdCommand = string.Empty;
		_activeCollider = null;
		_colliderDepth = 0f;
		// None keeps Update idle until StartTutorial sets WaitLoad, so _panelTutorial exists
		// whenever Update does any work.
		_state = TutorialSeqState.None;
		_isBaseDecided = false;
	}

	/// <summary>
	/// 状態更新
	/// </summary>
	private void Update()
	{
		if( (_state >= TutorialSeqState.DramaEnd) || (_state == TutorialSeqState.None) )
		{
			return;
		}

		switch( _state )
		{
		// ロード待ち
		case TutorialSeqState.WaitLoad:
			if( _panelTutorial.IsTextureReady() )
			{
				_panelTutorial.StartEvent(this.gameObject);

				//チュートリアルの章を比較して分岐する
				int chapterNo = TutorialManager.GetCurrentChapterNo();
				// Chapter 9 runs the full compose walkthrough; any other chapter shows only the
				// result comments.
				if( chapterNo == 9 )
				{
					// 合成チュートリアル
					_state = TutorialSeqState.Tutorial_Compose;
				}
				else
				{
					// 合成リザルトチュートリアル
					_state = TutorialSeqState.ResultComment;
				}
			}
			break;
		
		// チュートリアル：合成
		case TutorialSeqState.Tutorial_Compose:
			// カードリストを"開く"のをもって中断分終了
			if( _isHolding && (_holdCommand == "CardListIn") && _panelCardList.IsPanelIn() )
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				
				// The hold is cleared before the dialog resumes, so the dialog can set a new hold
				// straight away.
				_state = TutorialSeqState.Tutorial_CardSelect;
				_panelTutorial.ResumeTutorialEvent();
			}
			break;

		// チュートリアル：カード選択
		case TutorialSeqState.Tutorial_CardSelect:
			// カードリストを"閉じる"のをもって終了
			if( _isHolding && (_holdCommand == "CardListOut") && !_panelCardList.IsPanelIn() )
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				
				// First list close: the flag is false, so it becomes true and the state returns to
				// Tutorial_Compose for the resource card. Second list close: the state moves to
				// ExecCompose.
				if( _isBaseDecided )
				{
					// 入力待ち[決定するベースカード]→合成実行選択へ
					_state = TutorialSeqState.ExecCompose;
				}
				else
				{
					// 主カードを選択を終わったら次に副カードの説明へ
					_isBaseDecided = true;
					_state = TutorialSeqState.Tutorial_Compose;
				}
				_panelTutorial.ResumeTutorialEvent();
			}
			break;
			
		// リザルト解説
		case TutorialSeqState.ResultComment:
			// Setting DramaEnd stops the polling, so NextChapter and the change to the "Map"
			// sequence run only once.
			if( _panelTutorial.IsEnd() )
			{
				_state = TutorialSeqState.DramaEnd;

				TutorialManager.NextChapter();	//章を完了させて次の章に進める
				SequenceManager.ChangeSequence("Map");
			}
			break;
		}

		if( Input.GetKeyDown(KeyCode.D) )
		{
			int chapterNo = TutorialManager.GetCurrentChapterNo();
		}
	}
	#endregion

	#region Public
	/// <summary>
	/// チュートリアル演出開始
	/// </summary>
	public void StartTutorial()
	{
		_panelCardList = transform.parent.GetComponent<SeqCompose>()._panelCardList;	// the scene's hand-over
		// The panel is created once and reused if StartTutorial is called again.
		if( _panelTutorial == null )
		{
			GameObject prefabTut = Resources.Load("2D/Prefab/Tutorial/Panel_Tutorial") as GameObject;
			GameObject obj_tut = NGUITools.AddChild(this.gameObject, prefabTut);

			_panelTutorial = obj_tut.GetComponent<PanelTutorialDialog>();
		}
		
		//チュートリアルテキスト取得
		string tut_path = string.Empty;
		// Japanese and English use the same drama file; French uses its own.
		if( Text.Language == Language.JAPANESE || Text.Language == Language.ENGLISH )
		{
			tut_path = "Data/Drama/main0-Dv01";
		}
		else if( Text.Language == Language.FRENCH )
		{
			tut_path = "Data/Drama/main0-Dv01_FR";
		}

		TextAsset tut_text = Resources.Load(tut_path) as TextAsset;

		// チュートリアル開始
		int chapterNo = TutorialManager.GetCurrentChapterNo();
		// The current chapter number is passed as a string together with the whole drama text.
		_panelTutorial.LoadDramaData(tut_text.text, chapterNo.ToString());
		_panelTutorial.EnableTouchBlock(true);
		_panelCardList.DisableScrollList(true);
		_state = TutorialSeqState.WaitLoad;
	}
	#endregion

	#region PrivateMethod
	/// <summary>
	/// 命令実行
	/// </summary>
	/// <param name="param">コマンド文字列</param>
	private void SequenceCommand(object param)
	{
		// The name must match a TutorialCommand member; any other name parses to Error and is
		// ignored.
		string cmd = (string)param;
		TutorialCommand command;
		try
		{
			command = (TutorialCommand)( Enum.Parse(typeof(TutorialCommand), cmd) );
		}
		catch( System.ArgumentException ) 
		{
			command = TutorialCommand.Error;
		}
		
		switch( command )
		{
		// パネル閉じる
		case TutorialCommand.HidePanel:
			_panelTutorial.HidePanel();
			break;

		//副カードリスト表示
		case TutorialCommand.ShowResourceCard:
			// Index 4 is also the card item that DisableInputExcept uses for ResourceCard.
			_panelCardList.SetFocus(4);
			break;
		}
	}

	/// <summary>
	/// 画面押下処理
	/// </summary>
	public void OnTapGUI()
	{
		if( _panelTutorial == null ) { return; }

		// Every tap hides the dialog and restores the raised collider before any hold is checked.
		_panelTutorial.HidePanel();
		
		// _activeCollider is not cleared here, so later taps write the same saved depth again.
		if( _activeCollider != null )
		{
			Vector3 center = _activeCollider.center;
			center.z = _colliderDepth;
			_activeCollider.center = center;
		}

		if( _isHolding )
		{
			// チュートリアル[選択エリア解説]用
			if( _state == TutorialSeqState.Tutorial_CardSelect && _holdCommand == "SelectResource" )
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_panelTutorial.ResumeTutorialEvent();
			}
			// チュートリアル[決定/スキップ/キャンセル]用
			else if( _state == TutorialSeqState.ExecCompose && _holdCommand == "UserInput" )
			{
				_isHolding = false;
				_holdCommand = string.Empty;
				_panelTutorial.ResumeTutorialEvent();
				// If the drama has ended, the chapter advances here; unlike ResultComment, this
				// path does not change the sequence.
				if( _panelTutorial.IsEnd() )
				{
					_state = TutorialSeqState.DramaEnd;
					TutorialManager.NextChapter();	//章を完了させて次の章に進める
				}
			}
		}
	}

	/// <summary>
	/// ポインタの表示位置命令
	/// </summary>
	/// <param name="keyword">位置キーワード</param>
	private void SetPointerIcon(string keyword)
	{
		Vector2 pos = Vector2.zero;
		bool isArrow = false;

		PointCommand command;
		try
		{
			command = (PointCommand)( Enum.Parse(typeof(PointCommand), keyword) );
		}
		catch( System.ArgumentException ) 
		{
			command = PointCommand.Error;
		}
		
		switch( command )
		{
		// 主カード枠
		case PointCommand.BaseFrame:
			// Each case sets a fixed 2D position for SetPointer; only BaseFrame shows the arrow.
			pos.x = -380f;
			pos.y = 100f;
			isArrow = true;
			break;
			
		// 副カード枠
		case PointCommand.ResourceFrame:
			pos.x = 120f;
			pos.y = 100f;
			break;

		// 主カード一覧
		case PointCommand.BaseCard:
			pos.x = -290f;
			pos.y = 50f;
			break;

		// 副カード一覧
		case PointCommand.ResourceCard:
			pos.x = 40f;
			pos.y = 50f;
			break;

		// 副カード設定ボタン
		case PointCommand.DecideResourceBtn:
			pos.x = 380f;
			pos.y = -40f;
			break;

		// 実行ボタン
		case PointCommand.ExecButton:
			pos.x = 125f;
			pos.y = -240f;
			break;
		}

		// An unknown keyword reaches this call with pos (0,0) and isArrow false.
		_panelTutorial.SetPointer(pos, isArrow, false, false);
	}

	/// <summary>
	/// 指定位置以外のコライダーの機能を殺す
	/// </summary>
	/// <param name="keyword">位置キーワード</param>
	private void DisableInputExcept(string keyword)
	{
		PointCommand command;
		try
		{
			command = (PointCommand)( Enum.Parse(typeof(PointCommand), keyword) );
		}
		catch( System.ArgumentException ) 
		{
			command = PointCommand.Error;
		}

		// Reset first, so an unknown keyword or a missing card item leaves no collider raised and
		// OnTapGUI has nothing to restore.
		_activeCollider = null;
		_colliderDepth = 0f;
		GameObject cardParts = null;	//押下可エリアにしたいボタン
		switch( command )
		{
		// 主カード枠
		case PointCommand.BaseFrame:
			_activeCollider = _colliderBaseFrame;
			break;
		
		// 副カード枠
		case PointCommand.ResourceFrame:
			_activeCollider = _colliderResFrame;
			break;

		// 主カード一覧
		case PointCommand.BaseCard:
			// BaseCard uses card item 0 and ResourceCard uses item 4; if the item is null, no
			// collider is made active.
			cardParts = _panelCardList.GetCardItem(0);
			if( cardParts == null ) { break; }
			_activeCollider = cardParts.GetComponent<BoxCollider>();
			break;
		
		// 副カード一覧
		case PointCommand.ResourceCard:
			cardParts = _panelCardList.GetCardItem(4);
			if( cardParts == null ) { break; }
			_activeCollider = cardParts.GetComponent<BoxCollider>();
			break;

		// 副カード設定ボタン
		case PointCommand.DecideResourceBtn:
			_activeCollider = _colliderDecideResBtn;
			break;

		// 実行ボタン
		case PointCommand.ExecButton:
			_activeCollider = _colliderExecBtn;
			break;
		}

		if( _activeCollider != null )
		{
			Vector3 center = _activeCollider.center;
			// Example: a center z of 5 is saved here and moved to -20; the next OnTapGUI sets it
			// back to 5.
			_colliderDepth = center.z;
			center.z = -20f;
			_activeCollider.center = center;
		}
	}

	/// <summary>
	/// 次のコマンド実行まで中断する
	/// </summary>
	/// <param name="cmd">次のコマンド</param>
	private void HoldTutorialDrama(string cmd)
	{
		// Overwrites any earlier hold; Update and OnTapGUI check for "CardListIn", "CardListOut",
		// "SelectResource" and "UserInput".
		_isHolding = true;
		_holdCommand = cmd;
	}
	#endregion
}
