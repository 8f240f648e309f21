/*
 * Shows a modal NGUI message dialog with an optional title, plain or scrolling text, or a texture
 * banner, and OK/Cancel buttons, and reports the choice either to a GameObject through SendMessage
 * or to a bool callback. A caller picks one SetCommonDialog* method, which stores the receiver and
 * hands off to a Create*Window routine. That routine uses SetTitle and GetMaxTxtWidth to size and
 * place the parts from the top down, then plays the panel tween forward. OK and Cancel report at
 * most once per opening and do not close the dialog; closing takes a Dismiss call, which plays the
 * tween backward. TweenEventReceiver runs when either tween finishes and either enables the
 * buttons or hides, resets or destroys the dialog.
 */
using UnityEngine;

public class PanelCommonDialog : MonoBehaviour
{
	public static Vector2 _defaultWindowSize = new Vector2( 700.0f, 550.0f );
	/// <summary>
	/// Upper limit on the content width in the auto-sized layouts and on a sprite title's width;
	/// the background adds 50 to it, so it is never wider than 700.
	/// </summary>
	private static float MAX_DIALOG_WIDTH	= 650.0f;

	// 子要素
	public	GameObject		_nullPanel;
	public	Transform		_transBase;
	public	Transform		_nullItems;
	public	UISprite		_fadeBG;
	public	Collider		_touchBlock;

	// ボタン
	public	Transform		_nullButtons;
	public	UIButton		_buttonOK;
	public	UIButton		_buttonCancel;
	public	UILabel			_txtButtonOK;
	public	UILabel			_txtButtonCancel;
	public	UISprite		_bgOK;
	public	UISprite		_bgCancel;


	// タイトルあり
	public	UITexture		_titleTex;
	public	UISprite		_titleSprite;
	public	UILabel			_titleLabel;
	public	UILabel			_bannerLabel;
	public	Transform		_nullTitleBase;
	/// <summary>
	/// Slot 0 is the bar that SetTitle stretches to the title width; slots 1 and 2 are the left and
	/// right ends it moves to the bar's edges.
	/// </summary>
	public	Transform[]		_titleBaseItems;

	// タイトルなし
	public	UILabel			_txtMessage;


	// スクロールボックスあり
	public	Transform		_nullScrollTxtBox;
	public	UIPanel			_scrollPanel;
	public	Transform		_txtBase;
	public	UILabel			_txtScrollMessage;
	public	Transform		_nullScrollBar;
	public	Transform		_scrollBarBase;


	/// <summary>
	/// Plays forward to open and backward to close; its finish callback is TweenEventReceiver,
	/// which completes either transition.
	/// </summary>
	private UITweener			_panelTweener;
	private GameObject			_target;		// メッセージの返答返し先
	private string				_function;		// 受け取るための関数
	/// <summary>
	/// Gets true for OK and false for Cancel; SendMessage receivers get the button text instead.
	/// </summary>
	private System.Action<bool>	_callback;
	/// <summary>
	/// Created on the first banner dialog and reused afterwards; destroyed when a dialog without a
	/// banner opens or when the dialog closes.
	/// </summary>
	private SimpleTexBanner		_texBanner;
	/// <summary>
	/// Also passed to the SendMessage receiver, which tells OK from Cancel only by comparing this
	/// text with the cancel text.
	/// </summary>
	private string				_okButtonTxt;
	private string				_cancelButtonTxt;
	private bool				_androidBackCancel; // Androidバック時、適用ボタンをCancelボタンにする設定
	private bool				_destroyOnDismiss;	// Dismiss後、メッセージウインドウを破棄するかどうか
	/// <summary>
	/// Latches the first OK or Cancel of an opening, so a repeated press or back key reports
	/// nothing more; each Create*Window clears it.
	/// </summary>
	private bool				_decided;
	/// <summary>
	/// Set whenever a tween starts and cleared when it finishes; the Android back key is ignored
	/// while it is set.
	/// </summary>
	private bool				_isPlayingTween;
	private bool				_buttonSet;
	

	/// <summary>
	/// Max has no case in SetTitle, so it shows no title part and reports zero height with a
	/// default width of 500.
	/// </summary>
	public enum TitleType {
		Texture = 0,
		CommonBase,
		TextOnly,
		SimpleTexture,
		None,
		Max
	}
	public enum TextAlignment {
		Left = 0,
		Center,
		Right,
		Max
	}
	/// <summary>
	/// Only Top and Bottom place a banner; CreateBannerMsgWindow also sets Max on its copy to skip
	/// placement when no file is given.
	/// </summary>
	public enum BannerPosition {
		Top = 0,
		Bottom,
		None,
		Max
	}
	/// <summary>
	/// Describes one banner: _path and _fileName go to SimpleTexBanner.Initialize, _size reserves
	/// layout space and _pos chooses where it goes.
	/// </summary>
	public struct BannerItem {
		public string			_path;
		public string			_fileName;
		public Vector2			_size;
		public BannerPosition	_pos;
		public string			_text;
	}


	/// <summary>
	/// Fills in any missing child objects, wires the tween callback, sets default button texts,
	/// then starts closing so the dialog begins hidden.
	/// </summary>
	void Awake()
	{
		_destroyOnDismiss = false;
		_decided = false;
		// the title bar and its two ends, as the prefab held them
		for( int i = _titleBaseItems.Length; i < 3; i++ ) {
			// Grows the array one slot at a time until it holds three, adding an empty child for
			// each new slot so the indexes 0 to 2 used by SetTitle always exist.
			System.Array.Resize( ref _titleBaseItems, i + 1 );
			_titleBaseItems[i] = NGUITools.AddChild( _nullTitleBase.gameObject ).transform;
		}
		// the buttons' backgrounds, as the prefab held them
		foreach( UIButton b in new UIButton[]{ _buttonOK, _buttonCancel } ) {
			// The sized CreateMsgWindow finds this child by name to read a button's height, so
			// each button needs one.
			if( b.transform.Find( "Background" ) == null ) {
				NGUITools.AddChild( b.gameObject ).name = "Background";
			}
		}
		_panelTweener = _nullPanel.GetComponent< UITweener >();
		_panelTweener.eventReceiver = gameObject; _panelTweener.callWhenFinished = "TweenEventReceiver";	// as the prefab set it
		_texBanner = null;
		_okButtonTxt = Text.Get( "U_Panel_Common_17" );
		// Once the closing tween reports finish, TweenEventReceiver replaces both button texts
		// with localized ones.
		_cancelButtonTxt = "CANCEL";
		_androidBackCancel = true;
		_isPlayingTween = false;
		_buttonSet = false;

		// Plays the close tween from the start; its finish callback deactivates the panel and
		// turns off the fade and touch block.
		Dismiss();
	}


	void Start()
	{
	}


	// Update is called once per frame
	void Update()
	{
		// Acts only while the panel is open, no tween is playing and the block flag is clear.
		if( SequenceManager.IsAndroidBack() && ! SequenceManager.GetBlockFlag() && _nullPanel.activeSelf && ! _isPlayingTween ) {
			// A visible Cancel takes the back key unless SetCancelButtonTxt turned that off; if
			// Cancel is visible but disabled, nothing happens and OK is not tried.
			if( _buttonCancel.gameObject.activeSelf && _androidBackCancel ) {
				if( _buttonCancel.isEnabled ) {
					SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
					Cancel();
				}
			}
			else if( _buttonOK.gameObject.activeSelf && _buttonOK.isEnabled ) {
				SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
				OK();
			}
		}
	}


	/// <summary>
	/// Set the flag for fade background.
	/// </summary>
	public void EnableFadeBG( bool enable )
	{
		_fadeBG.enabled = enable;
	}


	/// <summary>
	/// Set the flag for tween panel.
	/// </summary>
	public void EnableTweener( bool flag )
	{
		// True resets the tween to its start; false leaves the panel at full scale with the tween
		// turned off.
		if( flag ) {
			_panelTweener.Reset();
		}
		else {
			Vector3 scale = _nullPanel.transform.localScale;
			scale = Vector3.one;
			_nullPanel.transform.localScale = scale;
		}
		_panelTweener.enabled = flag;
	}


	//------------------------------------
	// 外部からの設定
	//------------------------------------
	// タイトルなし
	public void SetCommonDialog( GameObject targetObj, string function, TitleType titleType, string title, string message, bool okButton, bool cancelButton )
	{
		TextAlignment alignment = TextAlignment.Center;

		// Each overload sets either the SendMessage receiver or the callback and clears the other,
		// so one opening reports through one route.
		_target = targetObj;
		_function = function;
		_callback = null;

		CreateMsgWindow( titleType, title, message, okButton, cancelButton, alignment );
	}

	public void SetCommonDialog( GameObject targetObj, string function, TitleType titleType, string title, string message, bool okButton, bool cancelButton, Vector2 size, Vector2 fontsize)
	{
		TextAlignment alignment = TextAlignment.Center;

		_target = targetObj;
		_function = function;
		_callback = null;

		// Here Size.y is the whole window height and Size.x the text line width, and fontsize
		// becomes the message label's scale.
		CreateMsgWindow( titleType, title, message, okButton, cancelButton, alignment, size, fontsize);
	}

	public void SetCommonDialog( System.Action<bool> callback, TitleType titleType, string title, string message, bool okButton, bool cancelButton = false )
	{
		TextAlignment alignment = TextAlignment.Center;

		_target = null;
		_function = string.Empty;
		// A null callback leaves the dialog with no reporting route at all.
		_callback = callback;

		CreateMsgWindow( titleType, title, message, okButton, cancelButton, alignment );
	}

	// スクロールテキストボックスあり
	public void SetCommonDialogWithScrollText( GameObject targetObj, string function, TitleType titleType, string title, string message, Vector2 windowSize, bool okButton, bool cancelButton )
	{
		TextAlignment alignment = TextAlignment.Center;

		_target = targetObj;
		_function = function;
		_callback = null;

		// windowSize sets the background size directly; the message scrolls inside it instead of
		// growing the window.
		CreateScrolledMsgWindow( titleType, title, message, windowSize, okButton, cancelButton, alignment );
	}

	public void SetCommonDialogWithScrollText( System.Action<bool> callback, TitleType titleType, string title, string message, Vector2 windowSize, bool okButton, bool cancelButton )
	{
		TextAlignment alignment = TextAlignment.Center;

		_target = null;
		_function = string.Empty;
		_callback = callback;

		CreateScrolledMsgWindow( titleType, title, message, windowSize, okButton, cancelButton, alignment );
	}

	// バナーあり
	public void SetCommonDialogWithBanner( GameObject targetObj, string function, TitleType titleType, string title, string message, BannerItem bannerItem, bool okButton, bool cancelButton )
	{
		_target = targetObj;
		_function = function;
		_callback = null;

		// An empty banner path or file name gives a dialog without a banner.
		CreateBannerMsgWindow( titleType, title, message, bannerItem, okButton, cancelButton );
	}

	public void SetCommonDialogWithBanner( System.Action<bool> callback, TitleType titleType, string title, string message, BannerItem bannerItem, bool okButton, bool cancelButton )
	{
		_target = null;
		_function = string.Empty;
		_callback = callback;

		CreateBannerMsgWindow( titleType, title, message, bannerItem, okButton, cancelButton );
	}


	//------------------------------------
	public void SetOKButtonTxt( string txt )
	{
		// Writes the label at once and may widen both button backgrounds; a Create*Window with an
		// OK button shows the stored text again.
		_okButtonTxt = txt;
		_txtButtonOK.text = _okButtonTxt;
		SetButtonWidth();
	}

	public void SetCancelButtonTxt( string txt )
	{
		// The Create*Window layouts that show a Cancel button call this one-argument form, which
		// turns back-key cancelling on again, so the two-argument form only holds if called after
		// the SetCommonDialog* call.
		SetCancelButtonTxt( txt, true );
	}

	public void SetCancelButtonTxt( string txt, bool androidBack )
	{
		_cancelButtonTxt = txt;
		_txtButtonCancel.text = _cancelButtonTxt;
		_androidBackCancel = androidBack;
		SetButtonWidth();
	}

	public void SetButtonWidth()
	{
		// The label with more characters is measured; a tie picks Cancel.
		string longerTxt = _txtButtonOK.text.Length > _txtButtonCancel.text.Length ? _txtButtonOK.text : _txtButtonCancel.text;
		UILabel longerLabel = _txtButtonOK.text.Length > _txtButtonCancel.text.Length ? _txtButtonOK : _txtButtonCancel;
		// Example: a measured width of 320 gives 240, which passes the 200 test and becomes both
		// backgrounds' x scale.
		float txtWidth = GetMaxTxtWidth( longerLabel, longerTxt ) * 0.75f;

		// At 200 or less the backgrounds keep their current width, so they never shrink back after
		// a long text.
		if( txtWidth > 200.0f ) {
			Vector3 scale = _bgOK.transform.localScale;
			scale.x = txtWidth;
			_bgOK.transform.localScale = scale;
			_bgCancel.transform.localScale = scale;
		}
	}


	//------------------------------------
	public void Dismiss()
	{
		Dismiss( false );
	}

	public void Dismiss( bool destroy )
	{
		// Disables the buttons at once so no choice can be made while closing; the touch block
		// stays on until the tween finishes.
		_buttonOK.isEnabled = false;
		_buttonCancel.isEnabled = false;
		_fadeBG.enabled = false;
		_panelTweener.Play( false );
		// Read only when the close tween finishes, so the last Dismiss call before then decides
		// whether the object is destroyed.
		_destroyOnDismiss = destroy;
		_isPlayingTween = true;
	}

	public bool IsDialogClosed()
	{
		// True before the first opening and after a close tween has finished; Create*Window makes
		// it false at once.
		return ! _nullPanel.activeSelf;
	}


	//------------------------------------
	private void OK()
	{
		// Reports the choice but does not close; the receiver or callback is expected to call
		// Dismiss.
		if( _decided ) {
			return;
		}
		_decided = true;

		if( _target != null && _function.Length > 0 ) {
			// The argument is the OK text, by default the string from
			// Text.Get("U_Panel_Common_17").
			_target.SendMessage( _function, (object)_okButtonTxt );
		}

		if( _callback != null ) {
			_callback( true );
		}

		// Buttons stay disabled until the next opening's tween finishes or the Create*Window call
		// re-enables them.
		_buttonOK.isEnabled = false;
		_buttonCancel.isEnabled = false;

		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
	}

	private void Cancel()
	{
		if( _decided ) {
			return;
		}
		_decided = true;

		if( _target != null && _function.Length > 0 ) {
			// Same route as OK but with the cancel text, so a receiver compares the argument with
			// that text.
			_target.SendMessage( _function, (object)_cancelButtonTxt );
		}

		if( _callback != null ) {
			_callback( false );
		}

		_buttonOK.isEnabled = false;
		_buttonCancel.isEnabled = false;

		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
	}


	//------------------------------------
	// NGUI-Tweener SampleCallback
	private void TweenEventReceiver()
	{
		// Called by the tweener for both directions; direction tells an opening from a closing.
		_isPlayingTween = false;
		if( _panelTweener.direction == AnimationOrTween.Direction.Forward ) {
			// Turning the scroll panel off and on runs its enable step again now that the panel
			// has reached full scale.
			if( _scrollPanel.enabled ) {
				_scrollPanel.enabled = false;
				_scrollPanel.enabled = true;
			}

			// Only buttons that the layout made visible are re-enabled.
			if( _buttonOK.gameObject.activeSelf ) {
				_buttonOK.isEnabled = true;
			}
			if( _buttonCancel.gameObject.activeSelf ) {
				_buttonCancel.isEnabled = true;
			}
		}
		else {
			// Full teardown after closing: hide the panel, release the banner and title texture.
			_nullPanel.SetActive( false );
			_fadeBG.enabled = false;
			_touchBlock.enabled = false;
			if( _texBanner != null ) {
				_texBanner.gameObject.SetActive( false );
				Destroy( _texBanner.gameObject );
				_texBanner = null;
			}
			_titleTex.mainTexture = null;
			// Destroying also drops the receiver reference before removing the object.
			if( _destroyOnDismiss ) {
				_target = null;
				gameObject.SetActive( false );
				NGUITools.Destroy( gameObject );
			}
			else {
				// A reused dialog starts each opening with the localized texts and back-key
				// cancelling on, whatever the previous caller set.
				_okButtonTxt = Text.Get( "U_Panel_Common_17" );
				_cancelButtonTxt = Text.Get( "U_Panel_Common_19" );
				_androidBackCancel = true;
			}
		}
	}


	//------------------------------------
	// タイトル設定
	private float SetTitle( TitleType titleType, string title, out float titleWidth )
	{
		// Shows only the title part for titleType and returns the vertical space it takes from the
		// top; titleWidth reports the width it needs.
		titleWidth = 500.0f;
		switch( titleType ) {
		case TitleType.Texture:
			_titleSprite.gameObject.SetActive( true );
			_nullTitleBase.gameObject.SetActive( false );
			_titleLabel.gameObject.SetActive( false );
			_titleTex.gameObject.SetActive( false );
			_bannerLabel.gameObject.SetActive( false );
			_titleSprite.spriteName = title;
			// The sprite's scale then equals its pixel size, which gives the width and height used
			// below.
			_titleSprite.MakePixelPerfect();
			Vector3 pos;
			Vector3 scale = _titleSprite.transform.localScale;
			titleWidth = scale.x;
			// Example: a 720-wide sprite reports 650; a 60-high one returns 20 + 60 + 10 = 90.
			if( titleWidth > MAX_DIALOG_WIDTH ) {
				titleWidth = MAX_DIALOG_WIDTH;
			}
			pos = _titleSprite.transform.localPosition;
			pos.y = -20.0f;
			_titleSprite.transform.localPosition = pos;

			return ( 20.0f + scale.y + 10.0f );
		case TitleType.CommonBase:
			_titleSprite.gameObject.SetActive( false );
			_nullTitleBase.gameObject.SetActive( true );
			_titleLabel.gameObject.SetActive( false );
			_titleTex.gameObject.SetActive( false );
			_bannerLabel.gameObject.SetActive( true );
			float longerTxtWidth = GetMaxTxtWidth( _titleLabel, title );

			// Example: text 180 wide plus 60 gives 240, over the 200 minimum, so the bar is 240,
			// its ends sit at -120 and 120, and titleWidth is 260.
			longerTxtWidth += 60.0f;
			_bannerLabel.text = title;
			_bannerLabel.lineWidth = (int)longerTxtWidth;
			float barWidth = 200.0f;
			if( longerTxtWidth > barWidth ) {
				barWidth = longerTxtWidth;
			}
			scale = _titleBaseItems[0].localScale;
			scale.x = barWidth;
			_titleBaseItems[0].localScale = scale;
			pos = _titleBaseItems[1].localPosition;
			pos.x = -barWidth / 2.0f;
			_titleBaseItems[1].localPosition = pos;
			pos = _titleBaseItems[2].localPosition;
			pos.x = barWidth / 2.0f;
			_titleBaseItems[2].localPosition = pos;

			titleWidth = barWidth + 20.0f;
			pos = _nullTitleBase.transform.localPosition;
			pos.y = -20.0f;
			_nullTitleBase.transform.localPosition = pos;
			// scale was read from the bar, so the height comes from the bar's y scale.
			return ( 20.0f + scale.y + 10.0f );
		case TitleType.TextOnly:
			_titleSprite.gameObject.SetActive( false );
			_nullTitleBase.gameObject.SetActive( false );
			_titleLabel.gameObject.SetActive( true );
			_titleTex.gameObject.SetActive( false );
			_bannerLabel.gameObject.SetActive( false );
			// The label's width is set before processedText is read so the line breaks match the
			// new width.
			float titleTxtWidth = GetMaxTxtWidth( _titleLabel, title );
			titleTxtWidth += 20.0f;
			titleWidth = titleTxtWidth;
			_titleLabel.text = title;
			_titleLabel.lineWidth = (int)titleTxtWidth;
			pos = _titleLabel.transform.localPosition;
			pos.y = -27.0f;
			_titleLabel.transform.localPosition = pos;
			float totalHeight = 30.0f;
			// Example: two wrapped lines at a label y scale of 28 give 30 + 56 = 86.
			string[] txtSplit = _titleLabel.processedText.Split( new char[]{ '\n' } );
			totalHeight += _titleLabel.transform.localScale.y * txtSplit.Length;
			return totalHeight;
		case TitleType.SimpleTexture:
			_titleSprite.gameObject.SetActive( false );
			_nullTitleBase.gameObject.SetActive( false );
			_titleLabel.gameObject.SetActive( false );
			_titleTex.gameObject.SetActive( true );
			_bannerLabel.gameObject.SetActive( false );
			// title is a Resources path here, and the texture's pixel size becomes the widget's
			// scale.
			Texture2D texture = Resources.Load( title ) as Texture2D;
			_titleTex.mainTexture = texture;
			scale = _titleTex.transform.localScale;
			scale.x = texture.width;
			scale.y = texture.height;
			_titleTex.transform.localScale = scale;
			titleWidth = scale.x;
			pos = _titleTex.transform.localPosition;
			pos.y = -30.0f;
			_titleTex.transform.localPosition = pos;
			return ( 30.0f + scale.y + 10.0f );
		case TitleType.None:
			_titleSprite.gameObject.SetActive( false );
			_nullTitleBase.gameObject.SetActive( false );
			_titleLabel.gameObject.SetActive( false );
			_titleTex.gameObject.SetActive( false );
			_bannerLabel.gameObject.SetActive( false );
			// No title still reserves 30 at the top but asks for no width.
			titleWidth = 0.0f;
			return 30.0f;
		}
		// Reached only for Max.
		return 0.0f;
	}


	//------------------------------------
	// メッセージウインドウ作成
	/// クライアントエリアのサイズ指定
	private void CreateMsgWindow( TitleType titleType, string title, string message, bool okButton, bool cancelButton, TextAlignment alignment,  Vector2 Size,  Vector2 fontSize	)
	{
		// Fixed-size layout: unlike the other overload, height and text width come from Size
		// instead of from the content.
		_nullPanel.SetActive( true );
		_decided = false;

		float windowHeight = Size.y;
		float titleHeight = 0.0f;
		float maxWidth = Size.x;
		Vector3 pos;
		float titleWidth = 0.0f;

		titleHeight += SetTitle( titleType, title, out titleWidth );

		_nullScrollTxtBox.gameObject.SetActive( false );
		_nullScrollBar.gameObject.SetActive( false );

		// Turns a literal backslash-n in the message into a real line break before display.
		message = message.Replace( "\\n", "\n" );

		_txtMessage.transform.localScale = new Vector3(fontSize.x, fontSize.y, 1);
		_txtMessage.text = message;
		if(message.Length > 0) {
			_txtMessage.enabled = true;
			pos = _txtMessage.transform.localPosition;
			_txtMessage.transform.localPosition = pos;
			float longerTxtWidth = 0.0f;

			// マルチバイトでないものがあっても、Trimで消されるため、見た目の長い分を取る
			longerTxtWidth = GetMaxTxtWidth( _txtMessage, message );

			// The line width is Size.x, so the measured width above plays no part in this layout.
			_txtMessage.lineWidth = (int)maxWidth;
			string[] splitTxt = _txtMessage.processedText.Split( new char[]{ '\n' } );

			if( alignment == TextAlignment.Left ) {
				_txtMessage.pivot = UIWidget.Pivot.TopLeft;
				pos.x = -( _txtMessage.lineWidth / 2.0f );
			}
			else if( alignment == TextAlignment.Right ) {
				_txtMessage.pivot = UIWidget.Pivot.TopRight;
				pos.x = ( _txtMessage.lineWidth / 2.0f );
			}
			else {
				_txtMessage.pivot = UIWidget.Pivot.Top;
				pos.x = 0.0f;
			}
		}

		if( okButton ) {
			_buttonOK.gameObject.SetActive( true );
			_buttonOK.isEnabled = true;
			SetOKButtonTxt( _okButtonTxt );
		}
		else {
			_buttonOK.gameObject.SetActive( false );
		}

		if( cancelButton ) {
			_buttonCancel.gameObject.SetActive( true );
			_buttonCancel.isEnabled = true;
			SetCancelButtonTxt( _cancelButtonTxt );
		}
		else {
			_buttonCancel.gameObject.SetActive( false );
		}

		if( okButton || cancelButton ) {

			float sizey = 0.0f;
			if (okButton)
			{
				// Reads the height from the Background child that Awake guarantees.
				sizey=(_buttonOK.transform.Find("Background")).transform.localScale.y;
			}else
			{
				if (cancelButton)
				{ 
					sizey=(_buttonCancel.transform.Find("Background")).transform.localScale.y;
				}
			}

			//ボタン位置
			pos = _nullButtons.localPosition;
			// Example: Size.y 400 with a 60-high background puts the button row at -340.
			pos.y = -windowHeight + sizey;
			_nullButtons.localPosition = pos;

			float buttonDeltaX = 0.0f;
			float cancelDeltaX = 0.0f;
			// With both buttons, OK goes 150 to the right and Cancel 150 to the left; a single
			// button is centered.
			if( okButton && cancelButton ) {
				float buttonXDistance = 150.0f;
				buttonDeltaX = buttonXDistance;
				cancelDeltaX = -buttonXDistance;
			}

			if( okButton ) {
				pos = _buttonOK.transform.localPosition;
				pos.x = buttonDeltaX;
				_buttonOK.transform.localPosition = pos;
			}
			if( cancelButton ) {
				pos = _buttonCancel.transform.localPosition;
				pos.x = cancelDeltaX;
				_buttonCancel.transform.localPosition = pos;

			}
		}

		Vector3 scale = _transBase.localScale;
		// The background is 50 wider than the text area to leave a margin.
		scale.x = maxWidth + 50.0f;
		scale.y = Size.y;
		_transBase.localScale = scale;

		pos = _nullItems.localPosition;
		// Children are placed at negative y from the top edge, so lifting their parent by half the
		// height centers the stack vertically.
		pos.y = scale.y / 2.0f;
		_nullItems.localPosition = pos;

		_fadeBG.enabled = true;
		_touchBlock.enabled = true;
		_nullPanel.SetActive( true );
		// Buttons were enabled above, but the back key waits for the tween to finish.
		_panelTweener.Play( true );
		_destroyOnDismiss = false;
		_isPlayingTween = true;
	}

	private void CreateMsgWindow( TitleType titleType, string title, string message, bool okButton, bool cancelButton, TextAlignment alignment )
	{
		// Auto-sized layout: width starts at 550, grows to the title and text widths, and is
		// capped at MAX_DIALOG_WIDTH.
		_nullPanel.SetActive( true );
		_decided = false;

		float windowHeight = 0.0f;
		float maxWidth = 550.0f;
		Vector3 pos;
		float titleWidth = 0.0f;

		windowHeight += SetTitle( titleType, title, out titleWidth );
		if( titleWidth > maxWidth ) {
			maxWidth = titleWidth;
		}
		if( maxWidth > MAX_DIALOG_WIDTH ) {
			maxWidth = MAX_DIALOG_WIDTH;
		}

		// Gap between title and message.
		windowHeight += 15.0f;

		_nullScrollTxtBox.gameObject.SetActive( false );
		_nullScrollBar.gameObject.SetActive( false );

		message = message.Replace( "\\n", "\n" );
		_txtMessage.text = message;
		if(message.Length > 0) {
			_txtMessage.enabled = true;
			pos = _txtMessage.transform.localPosition;
			pos.y = -windowHeight;
			_txtMessage.transform.localPosition = pos;

			{
				float txtHeight = 24.0f * 2.0f; // for 2 lines
				float longerTxtWidth = 0.0f;

				// マルチバイトでないものがあっても、Trimで消されるため、見た目の長い分を取る
				longerTxtWidth = GetMaxTxtWidth( _txtMessage, message );

				// 70 is padding added to the measured text width before it is compared with the
				// current width.
				longerTxtWidth += 70.0f;
				if( longerTxtWidth > maxWidth ) {
					maxWidth = longerTxtWidth;
				}
				if( maxWidth > MAX_DIALOG_WIDTH ) {
					maxWidth = MAX_DIALOG_WIDTH;
				}

				// Long lines wrap at the capped width, so the line count below includes wrapped
				// lines.
				_txtMessage.lineWidth = (int)maxWidth;
				string[] splitTxt = _txtMessage.processedText.Split( new char[]{ '\n' } );
				// Example: 3 lines at a y scale of 24 add 72.
				txtHeight = _txtMessage.transform.localScale.y * splitTxt.Length;

				windowHeight += txtHeight;
				windowHeight += 15.0f;

				if( alignment == TextAlignment.Left ) {
					_txtMessage.pivot = UIWidget.Pivot.TopLeft;
					pos.x = -( _txtMessage.lineWidth / 2.0f );
				}
				else if( alignment == TextAlignment.Right ) {
					_txtMessage.pivot = UIWidget.Pivot.TopRight;
					pos.x = ( _txtMessage.lineWidth / 2.0f );
				}
				else {
					_txtMessage.pivot = UIWidget.Pivot.Top;
					pos.x = 0.0f;
				}
			}
		}

		// Fixed bottom gap, added even without buttons.
		windowHeight += 40.0f;

		if( okButton ) {
			_buttonOK.gameObject.SetActive( true );
			_buttonOK.isEnabled = true;
			SetOKButtonTxt( _okButtonTxt );
		}
		else {
			_buttonOK.gameObject.SetActive( false );
		}
		if( cancelButton ) {
			_buttonCancel.gameObject.SetActive( true );
			_buttonCancel.isEnabled = true;
			SetCancelButtonTxt( _cancelButtonTxt );
		}
		else {
			_buttonCancel.gameObject.SetActive( false );
		}
		if( okButton || cancelButton ) {
			//ボタン位置
			pos = _nullButtons.localPosition;
			pos.y = -windowHeight;
			_nullButtons.localPosition = pos;
			// Example: no title (30) +15, two 24-high lines (48) +15, +40 puts the buttons at
			// -148; with a 60-high OK button the window ends 148 + 70 + 10 + 30 = 258 tall.
			windowHeight += _buttonOK.transform.localScale.y + 10.0f;
			windowHeight += 10.0f;

			float buttonDeltaX = 0.0f;
			float cancelDeltaX = 0.0f;
			if( okButton && cancelButton ) {
				float buttonXDistance = 150.0f;
				buttonDeltaX = buttonXDistance;
				cancelDeltaX = -buttonXDistance;
			}

			if( okButton ) {
				pos = _buttonOK.transform.localPosition;
				pos.x = buttonDeltaX;
				_buttonOK.transform.localPosition = pos;
			}
			if( cancelButton ) {
				pos = _buttonCancel.transform.localPosition;
				pos.x = cancelDeltaX;
				_buttonCancel.transform.localPosition = pos;
			}
			windowHeight += 30.0f;
		}

		Vector3 scale = _transBase.localScale;
		scale.x = maxWidth + 50.0f;
		// Unlike the sized overload, the height is the total collected above.
		scale.y = windowHeight;
		_transBase.localScale = scale;

		pos = _nullItems.localPosition;
		pos.y = scale.y / 2.0f;
		_nullItems.localPosition = pos;

		_fadeBG.enabled = true;
		_touchBlock.enabled = true;
		_nullPanel.SetActive( true );
		_panelTweener.Play( true );
		_destroyOnDismiss = false;
		_isPlayingTween = true;
	}

	private void CreateScrolledMsgWindow( TitleType titleType, string title, string message, Vector2 windowSize, bool okButton, bool cancelButton, TextAlignment alignment )
	{
		// Scrolling layout: the background is exactly windowSize and the text box fills the space
		// left after title and buttons.
		_nullPanel.SetActive( true );
		_decided = false;

		// No 50 margin is added here; windowSize.x is the full background width.
		Vector3 scale = _transBase.localScale;
		scale.x = windowSize.x;
		scale.y = windowSize.y;
		_transBase.localScale = scale;

		float windowHeight = 0.0f;
		Vector3 pos;
		float titleWidth = 0.0f;

		windowHeight += SetTitle( titleType, title, out titleWidth );

		windowHeight += 15.0f;

		_nullScrollTxtBox.gameObject.SetActive( true );
		_nullScrollBar.gameObject.SetActive( true );

		// Example: a 550-high window with a 45-high title leaves 505, minus 70 for buttons and 30
		// more, for a 405-high text box.
		float messageHeight = windowSize.y - windowHeight;
		if( okButton || cancelButton ) {
			messageHeight -= 70.0f;
		}
		else {
			messageHeight -= 20.0f;
		}
		messageHeight -= 30.0f;

		pos = _nullScrollTxtBox.localPosition;
		pos.y = -windowHeight;
		_nullScrollTxtBox.localPosition = pos;

		scale = _txtBase.localScale;
		// The text box is 50 narrower than the window; the scrollbar sits 15 inside its right
		// edge.
		scale.x = windowSize.x - 50.0f;
		scale.y = messageHeight;
		_txtBase.localScale = scale;

		pos = _nullScrollBar.localPosition;
		pos.x = scale.x / 2.0f - 15.0f;
		_nullScrollBar.localPosition = pos;

		scale = _scrollBarBase.localScale;
		// The scrollbar track is 30 shorter than the box.
		scale.y = messageHeight - 30.0f;
		_scrollBarBase.localScale = scale;

		// Clips to the box, centered half its height below the top and inset 20 on each axis, so
		// text outside the box is hidden.
		Vector4 clipRange = _scrollPanel.clipRange;
		clipRange.x = 0.0f;
		clipRange.y = -_txtBase.localScale.y / 2.0f;
		clipRange.z = _txtBase.localScale.x - 20.0f;
		clipRange.w = _txtBase.localScale.y - 20.0f;
		_scrollPanel.clipRange = clipRange;

		// Hides the plain message label so only the scrolling one shows.
		_txtMessage.enabled = false;

		// Wraps 50 inside the box width.
		_txtScrollMessage.lineWidth = (int)_txtBase.localScale.x - 50;
		pos = _txtScrollMessage.transform.localPosition;
		if( message.Length > 0 ) {
			_txtScrollMessage.enabled = true;
			_txtScrollMessage.text = message;
			// Gives the label a collider matching its size so it can receive touch input.
			NGUITools.AddWidgetCollider( _txtScrollMessage.gameObject );
		}

		if( alignment == TextAlignment.Left ) {
			_txtScrollMessage.pivot = UIWidget.Pivot.TopLeft;
			pos.x = -( _txtScrollMessage.lineWidth / 2.0f );
		}
		else if( alignment == TextAlignment.Right ) {
			_txtScrollMessage.pivot = UIWidget.Pivot.TopRight;
			pos.x = ( _txtScrollMessage.lineWidth / 2.0f );
		}
		else {
			_txtScrollMessage.pivot = UIWidget.Pivot.Top;
			pos.x = 0.0f;
		}
		_txtScrollMessage.transform.localPosition = pos;

		// Height used only to place the button row below the box.
		windowHeight += ( _txtBase.localScale.y + 30.0f );

		if( okButton ) {
			_buttonOK.gameObject.SetActive( true );
			_buttonOK.isEnabled = true;
			SetOKButtonTxt( _okButtonTxt );
		}
		else {
			_buttonOK.gameObject.SetActive( false );
		}

		if( cancelButton ) {
			_buttonCancel.gameObject.SetActive( true );
			_buttonCancel.isEnabled = true;
			SetCancelButtonTxt( _cancelButtonTxt );
		}
		else {
			_buttonCancel.gameObject.SetActive( false );
		}
		
		if( okButton || cancelButton ) {
			windowHeight += 20.0f;

			pos = _nullButtons.localPosition;
			pos.y = -windowHeight;
			_nullButtons.localPosition = pos;

			float buttonDeltaX = 0.0f;
			float cancelDeltaX = 0.0f;

			if( okButton && cancelButton ) {
				// Buttons here are 120 from center, closer than the 150 of the plain layouts.
				float buttonXDistance = 120.0f;
				buttonDeltaX = buttonXDistance;
				cancelDeltaX = -buttonXDistance;
			}

			if( okButton ) {
				pos = _buttonOK.transform.localPosition;
				pos.x = buttonDeltaX;
				_buttonOK.transform.localPosition = pos;
			}
			
			if( cancelButton ) {
				pos = _buttonCancel.transform.localPosition;
				pos.x = cancelDeltaX;
				_buttonCancel.transform.localPosition = pos;
			}

			windowHeight += 50.0f;
		}

		pos = _nullItems.localPosition;
		// Uses the fixed window height, not the running total, to center the content.
		pos.y = windowSize.y / 2.0f;
		_nullItems.localPosition = pos;

		_fadeBG.enabled = true;
		_touchBlock.enabled = true;
		_nullPanel.SetActive( true );
		_panelTweener.Play( true );
		_destroyOnDismiss = false;
		_isPlayingTween = true;
	}

	private void CreateBannerMsgWindow( TitleType titleType, string title, string message, BannerItem bannerItem, bool okButton, bool cancelButton )
	{
		Vector3 bannerPosition = Vector3.zero;
		// A missing file sets _pos to Max on this local copy, so neither banner placement below
		// runs and any old banner is removed.
		if( bannerItem._path.Length == 0 || bannerItem._fileName.Length == 0 ) {
			bannerItem._pos = BannerPosition.Max;
			if( _texBanner != null ) {
				_texBanner.gameObject.SetActive( false );
				Destroy( _texBanner.gameObject );
				_texBanner = null;
			}
		}
		else {
			if( _texBanner == null ) {
				// Loaded from a prefab under the content parent, so it moves with the rest of the
				// layout.
				GameObject bannerObj = NGUITools.AddChild( _nullItems.gameObject, Resources.Load( "2D/Prefab/Common/SimpleTexBanner" ) as GameObject );
				_texBanner = bannerObj.GetComponent< SimpleTexBanner >();
			}
			_texBanner.Initialize( bannerItem._path, bannerItem._fileName, bannerItem._text );
			// Keeps the banner's own x; only y is set below.
			bannerPosition = _texBanner.transform.localPosition;
		}

		_nullPanel.SetActive( true );
		_decided = false;

		float windowHeight = 0.0f;
		float maxWidth = 550.0f;
		Vector3 pos;
		float titleWidth = 0.0f;

		windowHeight += SetTitle( titleType, title, out titleWidth );
		if( titleWidth > maxWidth ) {
			maxWidth = titleWidth;
		}
		if( maxWidth > MAX_DIALOG_WIDTH ) {
			maxWidth = MAX_DIALOG_WIDTH;
		}

		windowHeight += 15.0f;

		// A top banner sits under the title and pushes the message down by its height plus 15.
		if( bannerItem._pos == BannerPosition.Top ) {
			bannerPosition.y = -windowHeight;
			windowHeight += bannerItem._size.y + 15.0f;
		}

		_nullScrollTxtBox.gameObject.SetActive( false );
		_nullScrollBar.gameObject.SetActive( false );

		message = message.Replace( "\\n", "\n" );
		_txtMessage.text = message;
		if(message.Length > 0) {
			_txtMessage.enabled = true;
			pos = _txtMessage.transform.localPosition;
			pos.y = -windowHeight;
			_txtMessage.transform.localPosition = pos;

			{
				float txtHeight = 24.0f * 2.0f; // for 2 lines
				float longerTxtWidth = 0.0f;
				_txtMessage.pivot = UIWidget.Pivot.Top;
				pos.x = 0.0f;
				// マルチバイトでないものがあっても、Trimで消されるため、見た目の長い分を取る
				longerTxtWidth = GetMaxTxtWidth( _txtMessage, message );

				longerTxtWidth += 70.0f;
				// Unlike the other auto layout, widths of 650 or more are ignored rather than
				// capped: a 700-wide message (770 with padding) leaves maxWidth at 550.
				if( longerTxtWidth > maxWidth && longerTxtWidth < MAX_DIALOG_WIDTH ) {
					maxWidth = longerTxtWidth;
				}

				_txtMessage.lineWidth = (int)maxWidth;
				string[] splitTxt = _txtMessage.processedText.Split( new char[]{ '\n' } );
				txtHeight = _txtMessage.transform.localScale.y * splitTxt.Length;

				windowHeight += txtHeight;
				windowHeight += 15.0f;
			}
		}

		if( bannerItem._pos == BannerPosition.Bottom ) {
			// A bottom banner sits 5 below the message and adds its height plus 30.
			bannerPosition.y = -( windowHeight + 5.0f );
			windowHeight += bannerItem._size.y + 30.0f;
		}

		if( _texBanner != null ) {
			_texBanner.transform.localPosition = bannerPosition;

			// The banner widens the window only by the same rule: wider than the current width and
			// under 650.
			if( bannerItem._size.x > maxWidth && bannerItem._size.x < MAX_DIALOG_WIDTH ) {
				maxWidth = bannerItem._size.x;
			}
		}
		windowHeight += 30.0f;

		if( okButton ) {
			_buttonOK.gameObject.SetActive( true );
			_buttonOK.isEnabled = true;
			// Texts are written directly, so button backgrounds keep the width SetButtonWidth last
			// gave them and back-key cancelling keeps its current setting.
			_txtButtonOK.text = _okButtonTxt;
		}
		else {
			_buttonOK.gameObject.SetActive( false );
		}

		if( cancelButton ) {
			_buttonCancel.gameObject.SetActive( true );
			_buttonCancel.isEnabled = true;
			_txtButtonCancel.text = _cancelButtonTxt;
		}
		else {
			_buttonCancel.gameObject.SetActive( false );
		}

		if( okButton || cancelButton ) {
			//ボタン位置
			pos = _nullButtons.localPosition;
			pos.y = -windowHeight;
			_nullButtons.localPosition = pos;
			windowHeight += _buttonOK.transform.localScale.y + 10.0f;
			windowHeight += 10.0f;

			float buttonDeltaX = 0.0f;
			float cancelDeltaX = 0.0f;
			if( okButton && cancelButton ) {
				float buttonXDistance = 120.0f;
				buttonDeltaX = buttonXDistance;
				cancelDeltaX = -buttonXDistance;
			}

			if( okButton ) {
				pos = _buttonOK.transform.localPosition;
				pos.x = buttonDeltaX;
				_buttonOK.transform.localPosition = pos;
			}
			if( cancelButton ) {
				pos = _buttonCancel.transform.localPosition;
				pos.x = cancelDeltaX;
				_buttonCancel.transform.localPosition = pos;

			}
			windowHeight += 30.0f;
		}

		Vector3 scale = _transBase.localScale;
		scale.x = maxWidth + 50.0f;
		scale.y = windowHeight;
		_transBase.localScale = scale;

		pos = _nullItems.localPosition;
		pos.y = scale.y / 2.0f;
		_nullItems.localPosition = pos;

		_fadeBG.enabled = true;
		_touchBlock.enabled = true;
		_nullPanel.SetActive( true );
		_panelTweener.Play( true );
		_destroyOnDismiss = false;
		_isPlayingTween = true;
	}


	// 文字の最大横幅を返す
	public static float GetMaxTxtWidth( string txt, float fontSize )
	{
		// Estimates the widest line without a label: each character counts 0.7 of fontSize, text
		// inside [ ] groups is skipped, and the result is never below fontSize. Splits on CR, LF
		// and a literal backslash-n, dropping empty pieces, so empty text returns fontSize.
		string[] changeLines = new string[]{ "\r", "\n", "\\n" };
		string[] txtSplit = txt.Split( changeLines, System.StringSplitOptions.RemoveEmptyEntries );
		string target = string.Empty;
		int count = 0;
		float longerTxtWidth = 0.0f;
		float minWidth = fontSize;
		float singleWidth = fontSize * 0.7f;

		for( int i = 0; i < txtSplit.Length; i++ ) {
			count = 0;
			target = txtSplit[ i ];
			// Example with fontSize 20: "[ff0000]Hi[-] there" counts 0, then 2, then 6 for "
			// there", so 8 characters give 0.7 * 20 * 8 = 112.
			while( target.Contains( "[" ) ) {
				int close = target.IndexOf( ']', target.IndexOf( '[' ) );
				// An unclosed "[" stops the stripping and the rest of the line is counted in full.
				if( close < 0 ) {
					break;
				}
				count += target.IndexOf( '[' );
				target = target.Substring( ( close + 1 ) );
			}
			count += target.Length;
			// Width of this line only; minWidth keeps the largest.
			longerTxtWidth = singleWidth * count;
			if( longerTxtWidth > minWidth ) {
				minWidth = longerTxtWidth;
			}
		}
		return minWidth;
	}


	// UILabelの最大横幅を返す
	public static float GetMaxTxtWidth( UILabel label, string txt )
	{
		float longerTxtWidth = 0.0f;
		// The label's x scale multiplies the font's printed size to give the on-screen width.
		float bgScaleX = label.transform.localScale.x;

		string[] changeLines = new string[]{ "\r", "\n", "\\n" };
		string[] txtSplit = txt.Split( changeLines, System.StringSplitOptions.RemoveEmptyEntries );
		string target = string.Empty;
		Vector2 printedSize;
		float maxWidth = 0.0f;

		for( int i = 0; i < txtSplit.Length; i++ ) {
			// Only six-digit hex color tags and "[-]" are removed before measuring; other
			// bracketed text is measured as shown.
			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex( "(\\[[0-9a-fA-F]{6}\\])|(\\[-\\])" );
			target = r.Replace( txtSplit[ i ], string.Empty );
			printedSize = label.font.CalculatePrintedSize( target, true, UIFont.SymbolStyle.None );
			// Example: a printed width of 10.5 at a label x scale of 24 gives 252. Empty text
			// returns 0.
			longerTxtWidth = bgScaleX * printedSize.x;
			if( longerTxtWidth > maxWidth ) {
				maxWidth = longerTxtWidth;
			}
		}
		return maxWidth;
	}
}
