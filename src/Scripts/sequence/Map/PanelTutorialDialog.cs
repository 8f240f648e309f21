/*
 * Plays one keyed section of a drama script in a talk window, one spoken line at a time, and runs
 * the tutorial and sound commands placed between the lines. LoadDramaData parses the script and
 * queues the character textures, IsTextureReady reports when they have loaded, and StartEvent
 * begins at the first event. NextStep walks the event list, running commands until it reaches a
 * line, a hold, a tap wait or the end. Update then types the line out, and OnClick or
 * ResumeTutorialEvent advance _eventIdx and call NextStep again. Hold and pointer requests reach
 * the sequence object by SendMessage, so that object must be set before those commands run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Tutorial talk window: plays a drama script (EventParser text) line by line and runs its tutorial commands
// on the sequence object (SequenceCommand, HoldTutorialDrama, SetPointerIcon, DisableInputExcept).
public class PanelTutorialDialog : MonoBehaviour
{
	/// <summary>
	/// Bundle path used for every character texture request; the texture names are built from
	/// character ids, e.g. id 12 gives cha_2d_whole_00012.
	/// </summary>
	private static readonly string	_charaTexPath = "Bundle/Trimmed_Whole";
	private static readonly float	_windowTopY = 200f;
	private static readonly float	_windowBottomY = -200f;

	/// <summary>
	/// Only Text lets Update type characters, only Hold and WaitTap are accepted by
	/// ResumeTutorialEvent, and Done is what IsEnd reports.
	/// </summary>
	private enum PlayState {
		Idle,
		Text,		// a line is shown
		Hold,		// the sequence object resumes it (ResumeTutorialEvent)
		WaitTap,	// waits for a touch
		Done,
	}

	public GameObject		_nullPanel;			// talk window
	public UILabel			_txtName;
	public UILabel			_txtDialog;
	public UITexture		_texChara;
	public GameObject		_nextIcon;
	public UILabel			_txtTitle;
	public UISprite			_skipBtnBase;
	public Collider			_touchBlock;
	public UISprite			_fadeBG;
	public GameObject		_nullPointer;
	public UISprite			_sprPointer;
	public TweenPosition	_pointerTween;

	private GameObject		_seqObj;
	private EventParser		_parser;
	private EventParser.QuestData	_eventData;
	private List<string>	_charaTexNames = new List<string>();
	private PlayState		_state = PlayState.Idle;
	private int				_eventIdx;
	/// <summary>
	/// The raw line keeps the scripted &lt;player_name&gt; tag so SetPlayerName can substitute
	/// again; _curDialogTxt is the substituted text being typed out.
	/// </summary>
	private string			_rawDialogTxt = string.Empty;
	private string			_curDialogTxt = string.Empty;
	/// <summary>
	/// Number of characters of _curDialogTxt shown so far; _counter delays the next typing step and
	/// _tapCounter blocks advancing for a moment after a line appears or is completed.
	/// </summary>
	private int				_curOffset;
	private float			_counter;
	private float			_tapCounter;
	private bool			_skipText;

	void Awake()
	{
		_state = PlayState.Idle;
		_nullPanel.SetActive( false );
		_nextIcon.SetActive( false );
		_nullPointer.SetActive( false );
		_touchBlock.enabled = false;
		_fadeBG.enabled = false;
	}

	public void SetSequenceObject( GameObject seqObj )
	{
		_seqObj = seqObj;
	}

	// text: the drama script, keyId: the part of it to play
	public void LoadDramaData( string text, string keyId )
	{
		_parser = new EventParser( text );
		_eventData = _parser.GetQuestData( keyId );
		_eventIdx = 0;
		_state = PlayState.Idle;

		_charaTexNames.Clear();
		// Each distinct character id gets one load request; the Contains check stops an id that
		// appears twice from being requested twice.
		foreach( int id in _parser.GetCharaList() ) {
			string texName = string.Format( "cha_2d_whole_{0:D5}", id );
			if( ! _charaTexNames.Contains( texName ) ) {
				_charaTexNames.Add( texName );
				AssetBundleManager.Get().LoadRequest( typeof(Texture2D), _charaTexPath, texName );
			}
		}
	}

	/// <summary>
	/// True once every requested texture can be fetched, and also true when no textures were
	/// requested.
	/// </summary>
	public bool IsTextureReady()
	{
		foreach( string texName in _charaTexNames ) {
			if( AssetBundleManager.Get().GetObject( typeof(Texture2D), texName ) == null ) {
				return false;
			}
		}
		return true;
	}

	public void StartEvent( GameObject seqObj )
	{
		_seqObj = seqObj;
		gameObject.SetActive( true );
		_eventIdx = 0;
		// An unknown key leaves _eventData null, so playback ends at once and NextStep never runs
		// against null.
		if( _eventData == null ) {
			_state = PlayState.Done;
			return;
		}
		NextStep();
	}

	// goes on after a hold
	public void ResumeTutorialEvent()
	{
		// Any other state ignores the call, so a stray resume while a line is typing cannot skip
		// an event.
		if( _state != PlayState.Hold && _state != PlayState.WaitTap ) {
			return;
		}
		_eventIdx++;
		NextStep();
	}

	public bool IsEnd()
	{
		return _state == PlayState.Done;
	}

	public void EnableTouchBlock( bool enable )
	{
		_touchBlock.enabled = enable;
	}

	public void HidePanel()
	{
		HidePanel( false );
	}

	// hidePointer: the pointer goes too
	public void HidePanel( bool hidePointer )
	{
		_nullPanel.SetActive( false );
		_nextIcon.SetActive( false );
		if( hidePointer ) {
			HidePointer();
		}
	}

	public void HidePointer()
	{
		_pointerTween.enabled = false;
		_nullPointer.SetActive( false );
	}

	public void SetPointer( Vector2 pos )
	{
		SetPointer( pos, false, false, false );
	}

	// arrow: arrow instead of the hand, flip: pointing to the left, direct: pos is the target itself (no offset)
	public void SetPointer( Vector2 pos, bool arrow, bool flip, bool direct )
	{
		_nullPointer.SetActive( true );
		_nullPointer.transform.localPosition = new Vector3( pos.x, pos.y, _nullPointer.transform.localPosition.z );
		_sprPointer.spriteName = arrow ? "tutorial_arrow" : "tutorial_finger";
		Vector3 scale = _sprPointer.transform.localScale;
		scale.x = Mathf.Abs( scale.x ) * ( flip ? -1f : 1f );
		_sprPointer.transform.localScale = scale;
		_sprPointer.transform.localPosition = direct ? Vector3.zero : new Vector3( 0f, 30f, 0f );
		_pointerTween.from = _sprPointer.transform.localPosition;
		_pointerTween.enabled = true;
	}

	public TweenPosition GetPointerParameter()
	{
		return _pointerTween;
	}

	public Vector3 GetPointerLocalPosition()
	{
		return _nullPointer.transform.localPosition;
	}

	// the player's name is known now: lines show it
	public void SetPlayerName()
	{
		// A line still typing in Text only gets its new text and keeps typing from the same
		// offset; a finished or held line is redrawn in full with the name.
		if( _state == PlayState.Text || _state == PlayState.Hold ) {
			_curDialogTxt = ReplaceName( _rawDialogTxt );
			if( _curOffset >= _curDialogTxt.Length || _state == PlayState.Hold ) {
				_curOffset = _curDialogTxt.Length;
				_txtDialog.text = _curDialogTxt;
			}
		}
	}

	//------------------------------------
	void Update()
	{
		if( _state != PlayState.Text ) {
			return;
		}
		if( _tapCounter > 0f ) {
			_tapCounter -= Time.deltaTime;
		}
		if( _curOffset >= _curDialogTxt.Length ) {
			if( ! _nextIcon.activeSelf ) {
				_nextIcon.SetActive( true );
			}
			return;
		}
		if( _counter > 0f ) {
			_counter -= Time.deltaTime;
			return;
		}
		// Each step adds EventPlayer._msgAddNum characters, clamped to the line length, then waits
		// _msgWaitTimeFast; rubiTextUpdate gets the text, offset and shown string by reference and
		// may change them.
		_curOffset = Math.Min( _curOffset + EventPlayer._msgAddNum, _curDialogTxt.Length );
		string text = _curDialogTxt.Substring( 0, _curOffset );
		EventPlayer.rubiTextUpdate( ref _curDialogTxt, ref _curOffset, ref text );
		_txtDialog.text = text;
		_counter = EventPlayer._msgWaitTimeFast;
	}

	// a touch on the window
	void OnClick()
	{
		if( _state == PlayState.WaitTap ) {
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			_eventIdx++;
			NextStep();
			return;
		}
		if( _state != PlayState.Text ) {
			return;
		}
		// The first touch on a line still typing completes it and restarts the tap delay; only a
		// touch after _tapCounter runs out advances to the next event.
		if( _curOffset < _curDialogTxt.Length ) {
			_curOffset = _curDialogTxt.Length;
			string text = _curDialogTxt;
			EventPlayer.rubiTextUpdate( ref _curDialogTxt, ref _curOffset, ref text );
			_txtDialog.text = text;
			_tapCounter = EventPlayer._tapWaitTime;
			_nextIcon.SetActive( true );
			return;
		}
		if( _tapCounter > 0f ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		_eventIdx++;
		NextStep();
	}

	// skips the rest of the talk
	private void OnClickSkip()
	{
		// Before StartEvent or after the end this does nothing; otherwise it hides the window and
		// pointer and ends playback, so the remaining events, sequence messages included, never
		// run.
		if( _state == PlayState.Done || _state == PlayState.Idle ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		HidePanel( true );
		_state = PlayState.Done;
	}

	// runs commands until a line, a hold or a wait
	private void NextStep()
	{
		// Commands run back to back within one call; only a tutorial command returning true or a
		// spoken line stops the loop, and passing the last event ends playback.
		while( _eventIdx < _eventData._eventList.Count ) {
			EventParser.EventItem item = _eventData._eventList[_eventIdx];
			// Tutorial commands are checked first, then normal commands or events whose SP type is
			// Empty; anything else is shown as a spoken line.
			EventParser.Tutorial_CommandType tutorial = _parser.IsTutorialCommand( item._charaNickName );
			if( tutorial != EventParser.Tutorial_CommandType.Max ) {
				if( ExecTutorialCommand( tutorial, item._dialog ) ) {
					return;
				}
				_eventIdx++;
				continue;
			}
			if( _parser.IsSpCommand( item._charaNickName ) == EventParser.SP_CommandType.Empty ||
			    _parser.IsNormalCommand( item._charaNickName ) != EventParser.Normal_CommandType.Max ) {
				ExecNormalCommand( _parser.IsNormalCommand( item._charaNickName ), item._dialog );
				_eventIdx++;
				continue;
			}
			ShowLine( item );
			return;
		}
		_nextIcon.SetActive( false );
		_state = PlayState.Done;
	}

	// true when the talk stops there
	private bool ExecTutorialCommand( EventParser.Tutorial_CommandType type, string param )
	{
		switch( type ) {
		case EventParser.Tutorial_CommandType.SetWindowPosition:
			Vector3 pos = _nullPanel.transform.localPosition;
			pos.y = ( param == "top" || param == "Top" ) ? _windowTopY : _windowBottomY;
			_nullPanel.transform.localPosition = pos;
			break;
		case EventParser.Tutorial_CommandType.ExecSeqCommand:
			SendToSequence( "SequenceCommand", param );
			break;
		case EventParser.Tutorial_CommandType.SetTutorialTitle:
			_txtTitle.text = param;
			break;
		case EventParser.Tutorial_CommandType.SetPointer:
			SendToSequence( "SetPointerIcon", param );
			break;
		case EventParser.Tutorial_CommandType.HoldDrama:
			_nextIcon.SetActive( false );
			_state = PlayState.Hold;
			SendToSequence( "HoldTutorialDrama", param );
			return true;
		case EventParser.Tutorial_CommandType.WaitOnTap:
			_nextIcon.SetActive( true );
			_state = PlayState.WaitTap;
			return true;
		case EventParser.Tutorial_CommandType.DisableInputExcept:
			SendToSequence( "DisableInputExcept", param );
			break;
		case EventParser.Tutorial_CommandType.EnableTouchBlock:
			// IsOff maps "false", "False", "0" or "off" to off; any other parameter, an empty one
			// included, turns the block or fade on.
			EnableTouchBlock( ! IsOff( param ) );
			break;
		case EventParser.Tutorial_CommandType.EnableFadeBG:
			_fadeBG.enabled = ! IsOff( param );
			break;
		case EventParser.Tutorial_CommandType.SkipText:
			_skipText = true;
			break;
		}
		return false;
	}

	private void ExecNormalCommand( EventParser.Normal_CommandType type, string param )
	{
		switch( type ) {
		case EventParser.Normal_CommandType.BGM:
		case EventParser.Normal_CommandType.Music:
			SoundManager.GetBgmPlayer().Play( param );
			break;
		case EventParser.Normal_CommandType.SE:
			SoundManager.GetSePlayer().PlaySE( param );
			break;
		case EventParser.Normal_CommandType.MulCharaOut:
			_texChara.enabled = false;
			break;
		}
	}

	private void ShowLine( EventParser.EventItem item )
	{
		EventParser.SP_CommandType sp = _parser.IsSpCommand( item._charaNickName );
		// A Null or Auto SP type, or a character id of 0 or below, makes the line narration: no
		// name, and the character picture is left as it was.
		bool narration = ( sp == EventParser.SP_CommandType.Null || sp == EventParser.SP_CommandType.Auto || item._charaID <= 0 );
		_txtName.text = narration ? string.Empty : ReplaceName( item._charaNickName );
		if( ! narration ) {
			_texChara.mainTexture = AssetBundleManager.Get().GetObject( typeof(Texture2D), string.Format( "cha_2d_whole_{0:D5}", item._charaID ) ) as Texture2D;
			_texChara.enabled = _texChara.mainTexture != null;
		}

		_rawDialogTxt = item._dialog;
		_curDialogTxt = ReplaceName( _rawDialogTxt );
		_nullPanel.SetActive( true );
		_nextIcon.SetActive( false );
		_txtDialog.text = string.Empty;
		_curOffset = 0;
		_counter = 0f;
		// The tap delay starts as the line appears, so a line shown in full at once by SkipText
		// cannot be passed by an immediate touch.
		_tapCounter = EventPlayer._tapWaitTime;
		if( _skipText ) {
			_skipText = false;
			_curOffset = _curDialogTxt.Length;
			string text = _curDialogTxt;
			EventPlayer.rubiTextUpdate( ref _curDialogTxt, ref _curOffset, ref text );
			_txtDialog.text = text;
		}
		_state = PlayState.Text;
	}

	private void SendToSequence( string function, string param )
	{
		// Without a sequence object the message is dropped; DontRequireReceiver avoids an error
		// when no method on the object takes it.
		if( _seqObj != null ) {
			_seqObj.SendMessage( function, param, SendMessageOptions.DontRequireReceiver );
		}
	}

	private static bool IsOff( string param )
	{
		return param == "false" || param == "False" || param == "0" || param == "off";
	}

	private static string ReplaceName( string text )
	{
		// With no user or player loaded, the tag is replaced by an empty string.
		string name = ( DataManager.user != null && DataManager.user.player != null ) ? DataManager.user.player.heroName : string.Empty;
		return text.Replace( "<player_name>", name );
	}
}
