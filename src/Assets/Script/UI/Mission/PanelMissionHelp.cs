/*
 * A help bubble driven by two tweens. One tween moves a character in and out, and the other scales
 * a dialog that shows either an info button or the help text. Content changes never happen in
 * place: the code sets a pending _infoState, plays the dialog tween in reverse, and EndTweenDialog
 * applies the new content after the reverse finishes, then plays the tween forward. Dismiss
 * reverses both tweens, and EndTweenPilica hides everything once the reverse ends. _isPanelIn
 * tracks whether the bubble is out.
 */
using UnityEngine;

public class PanelMissionHelp : MonoBehaviour {

	public TweenPosition	_tweenPilica;		// ひし形トゥイーン.
	public TweenScale		_tweenDialog;		// ヘルプボタンと説明文の切り替えトゥイーン.

	public GameObject		_btnInfo;			// ボタン.
	public Transform		_dialogBase;		// キャラ台詞箱ベース.
	public UILabel			_txtDialog;			// キャラ台詞箱内のテキスト.

	private string			_helpTxt;			// ヘルプ画面で表示するテキスト.

	private bool			_isPanelIn;			// パネルのステート.

	private readonly Vector3 _smallDialogSize = new Vector3( 140.0f, 103.0f, 1.0f );
	private readonly float	 _bigDialogX      = 410.0f;

	private InfoState		_infoState;

	//--------------------
	//
	// --- 以下、MonoBehaviour ---
	//
	//--------------------
	void Awake()
	{
		_isPanelIn = false;
		
		// Max stands for no content chosen yet.
		_infoState = InfoState.Max;
		
		// tweenの初期化.
		_tweenPilica.ResetForward();
		_tweenPilica.enabled = false;
		_tweenDialog.ResetForward();
		_tweenDialog.enabled = false;
		
		_tweenPilica.gameObject.SetActive( false );
	}
	
	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// ヘルプボタン出現.
	/// </summary>
	public void BringIn( string txt )
	{
		BringIn( txt, false );
	}
	
	/// <summary>
	/// ヘルプボタン出現.
	/// </summary>
	public void BringIn( string txt, bool showTxt )
	{
		_helpTxt = txt;
		
		// When already out, the entry animation is not restarted. The content switch is queued and
		// the dialog shrinks first.
		if( _isPanelIn )
		{
			// 文言の切り替え.
			if( showTxt )
			{
				_infoState = InfoState.SwitchToText;
			}
			else
			{
				_infoState = InfoState.SwitchToButton;
			}
			
			_tweenDialog.delay = 0.0f;
			_tweenDialog.Play( false );
		}
		else
		{
			//表示切替.
			if( showTxt )
			{
				SetHelpText();
			}
			else
			{
				SetInfoButton();
			}
			
			_tweenPilica.gameObject.SetActive( true );
			
			_tweenPilica.enabled = true;
			_tweenPilica.Play( true );
			
			_tweenDialog.enabled = true;
			// The dialog starts 0.1 seconds after the character tween.
			_tweenDialog.delay = 0.1f;
			_tweenDialog.Play( true );
			_isPanelIn = true;
		}
	}
	
	/// <summary>
	/// ヘルプボタン引っ込める.
	/// </summary>
	public void Dismiss()
	{
		if( !_isPanelIn )
		{
			return ;
		}
		
		_isPanelIn = false;
		
		_tweenPilica.Play( false );
	
		_tweenDialog.delay = 0.0f;
		_tweenDialog.Play( false );
	}
	
	/// <summary>
	/// 出現状態か.
	/// </summary>
	public bool IsHelpIn()
	{
		return _isPanelIn;
	}
	
	/// <summary>
	/// テキスト本文の設定.
	/// </summary>
	private void SetHelpText()
	{
		_btnInfo.SetActive( false );
		_txtDialog.gameObject.SetActive( true );

		// 改行.
		string str = _helpTxt.Replace( "\\n", "\n" );
		_txtDialog.text = str;
		
		// バックグラウンド修正.
		char[] target = { '\r' , '\n'};
		string[] array = _txtDialog.processedText.Split( target, System.StringSplitOptions.None );

		Transform trans = _txtDialog.transform;

		Vector3 bgScale = _dialogBase.localScale;
		Vector3 txtPos = trans.localPosition;
		// The bubble height follows the wrapped line count. Example: 4 lines with a text scale y
		// of 24 give 24 * 2 + 75 = 123, with the text placed at 113.
		if( array.Length < 2 )
		{
			bgScale.y = 70.0f;
			txtPos.y = 50.0f;
		}
		else
		{
			bgScale.y = trans.localScale.y * ( array.Length - 2 ) + 75.0f;
			txtPos.y = bgScale.y - 10.0f;
		}

		bgScale.x = _bigDialogX; 

		_dialogBase.localScale = bgScale;
		trans.localPosition = txtPos;

		_infoState = InfoState.InfoTxt;
	}
	
	/// <summary>
	/// ボタンの表示.
	/// </summary>
	private void SetInfoButton()
	{
		_txtDialog.gameObject.SetActive( false );
		_btnInfo.SetActive( true );
		
		_dialogBase.localScale = _smallDialogSize;
		
		_infoState = InfoState.InfoButton;
	}

	/// <summary>
	/// ピリカ - トゥイーン修了コールバック.
	/// </summary>
	void EndTweenPilica()
	{
		// Runs only after a reverse play: it disables both tweens and hides the bubble.
		if( _tweenPilica.direction != AnimationOrTween.Direction.Forward )
		{
			_tweenPilica.enabled = false;
			_tweenDialog.enabled = false;
			
			_tweenPilica.gameObject.SetActive( false );
		}
	}
	
	/// <summary>
	/// 吹き出し - トゥイーン修了コールバック.
	/// </summary>
	void EndTweenDialog()
	{
		if( _tweenDialog.direction != AnimationOrTween.Direction.Forward )
		{
			// The pending content is applied while the dialog is shrunk, then the dialog grows
			// back.
			if( _infoState == InfoState.SwitchToText )
			{
				SetHelpText();
			}
			else if( _infoState == InfoState.SwitchToButton )
			{
				SetInfoButton();
			}
			
			_tweenDialog.Play( true );
		}
	}
	
	/// <summary>
	/// ヘルプ出現ボタン押下イベント.
	/// </summary>
	void OnTapHelp()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		_infoState = InfoState.SwitchToText;
		_tweenDialog.delay = 0.0f;
		_tweenDialog.Play( false );
	}
	
	void OnTapPilica()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		// Tapping the character returns to the button only while text is shown.
		if( _infoState == InfoState.InfoTxt )
		{
			_infoState = InfoState.SwitchToButton;
			_tweenDialog.delay = 0.0f;
			_tweenDialog.Play( false );
		}
	}

	//ヘルプの状態
	private enum InfoState
	{
		InfoButton = 0,
		SwitchToText,
		InfoTxt,
		SwitchToButton,
		Max,
	}
}
