/*
 * Plays one part of a parsed drama. LoadDramaData builds the parser, Initialize chooses the part
 * and requests character and background textures, and the caller waits on the ready checks before
 * StartEvent runs NextStep. NextStep executes commands in order until it reaches a line, which
 * Update reveals a few letters at a time, or a wait, which Update counts down. A touch completes
 * the line or moves past it. The end of the list or a skip sets Done, which the caller reads with
 * IsDone before calling UnloadResources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Plays a drama (daDrama, parsed by EventParser) step by step: character lines letter by letter,
// character in/out, background, BGM/SE, waits. A touch completes a line or goes to the next one.
public class EventPlayer : MonoBehaviour
{
	/// <summary>
	/// With the defaults, a 10-letter line appears in 5 steps of 2 letters, waiting 0.03 seconds
	/// before each step after the first, and taking at most one step per frame.
	/// </summary>
	public static int		_msgAddNum = 2;				// letters added per step
	public static float		_msgWaitTimeFast = 0.03f;	// seconds between steps
	public static float		_tapWaitTime = 0.3f;		// a touch this soon after a full line is ignored

	private static readonly string	_charaTexPath = "Bundle/Trimmed_Whole";
	private static readonly string	_bgTexPath = "Bundle/Town";
	/// <summary>
	/// How long a fully shown Auto line stays before the next step.
	/// </summary>
	private static readonly float	_autoWaitTime = 1.5f;

	private enum PlayState {
		Idle,
		Text,		// a line is shown
		Wait,		// a wait command
		Done,
	}

	public GameObject	_nullPanels;			// message window
	public UILabel		_txtName;
	public UILabel		_txtDialog;
	public GameObject	_nextIcon;
	public UITexture	_texBG;
	public UITexture	_texCharaL;
	public UITexture	_texCharaC;
	public UITexture	_texCharaR;
	public GameObject	_btnSkip;
	public GameObject	_btnSkipAll;
	public GameObject	_btnBackLog;
	public UILabel		_txtClear;

	public string		dramaName = string.Empty;
	public bool			isSkipped = false;

	private EventParser	_parser;
	private EventParser.QuestData	_eventData;
	private List<string>	_charaTexNames = new List<string>();
	private string		_bgTexName = string.Empty;
	private bool		_bgSet;
	private PlayState	_state = PlayState.Idle;
	private int			_eventIdx;
	/// <summary>
	/// The full text of the current line with its ruby markup; _curOffset counts how many of its
	/// characters are shown.
	/// </summary>
	private string		_curDialogTxt = string.Empty;
	private int			_curOffset;
	private float		_counter;
	private float		_tapCounter;
	private bool		_autoNext;
	private List<string>	_backLog = new List<string>();
	/// <summary>
	/// Time.time of the last accepted touch; it starts at -1 so the first touch is never dropped.
	/// </summary>
	private float		_lastTapTime = -1f;

	void Awake()
	{
		_state = PlayState.Idle;
		_nextIcon.SetActive( false );
		_txtClear.gameObject.SetActive( false );
	}

	//------------------------------------
	// ruby (reading) markup in angle brackets is never cut and not drawn
	public static void rubiTextUpdate( ref string curDialogTxt, ref int curOffset, ref string text )
	{
		if( curDialogTxt == null || text == null ) {
			return;
		}
		// Only the last '<' matters: if the cut has no '>' after it, the cut fell inside markup.
		int open = text.LastIndexOf( '<' );
		if( open >= 0 && text.IndexOf( '>', open ) < 0 ) {
			// The closing '>' is searched in the full text from the same position, and the offset
			// moves past it. For "ab<c>d" cut after 3 letters ("ab<"), the offset becomes 5 and
			// the text "ab<c>".
			int close = curDialogTxt.IndexOf( '>', Math.Min( open, curDialogTxt.Length ) );
			if( close >= 0 ) {
				curOffset = Math.Min( close + 1, curDialogTxt.Length );
				text = curDialogTxt.Substring( 0, curOffset );
			}
		}
		// Stripping then removes the markup, so that example shows "ab".
		text = StripRubi( text );
	}

	private static string StripRubi( string text )
	{
		int open = text.IndexOf( '<' );
		while( open >= 0 ) {
			int close = text.IndexOf( '>', open );
			if( close < 0 ) {
				break;
			}
			// Each complete pair is removed with its content, while an unclosed '<' and everything
			// after it stay. For example, "x<yz>w" becomes "xw".
			text = text.Remove( open, close - open + 1 );
			open = text.IndexOf( '<', open );
		}
		return text;
	}

	//------------------------------------
	public void LoadDramaData( daDrama drama )
	{
		_parser = new EventParser( drama );
		_eventData = null;
		_state = PlayState.Idle;
	}

	public bool Initialize( int chapter )
	{
		return Initialize( chapter.ToString() );
	}

	// chooses the part of the drama (chapter, "nE" for an ending) and loads its textures; false when it has no lines
	public bool Initialize( string chapName )
	{
		isSkipped = false;
		dramaName = chapName;
		_state = PlayState.Idle;
		if( _parser == null || ! _parser.IsQuestExist( chapName ) ) {
			_eventData = null;
			return false;
		}
		_eventData = _parser.GetQuestData( chapName );
		// A part that exists but has no items also counts as nothing to play.
		if( _eventData._eventList.Count == 0 ) {
			return false;
		}

		// textures of the characters that appear
		_charaTexNames.Clear();
		// Every character id the parser lists is requested, with one load per distinct texture
		// name.
		foreach( int id in _parser.GetCharaList() ) {
			string texName = GetCharaTexName( id );
			if( ! _charaTexNames.Contains( texName ) ) {
				_charaTexNames.Add( texName );
				AssetBundleManager.Get().LoadRequest( typeof(Texture2D), _charaTexPath, texName );
			}
		}
		// the first background of the part
		foreach( EventParser.EventItem item in _eventData._eventList ) {
			// Only the first BG command is preloaded here; later ones load when ExecCommand
			// reaches them.
			if( _parser.IsNormalCommand( item._charaNickName ) == EventParser.Normal_CommandType.BG ) {
				int bgId;
				if( int.TryParse( item._dialog, out bgId ) ) {
					SetBgTexture( bgId );
				}
				break;
			}
		}
		return true;
	}

	public bool IsCharaTexReady()
	{
		foreach( string texName in _charaTexNames ) {
			if( AssetBundleManager.Get().GetObject( typeof(Texture2D), texName ) == null ) {
				return false;
			}
		}
		return true;
	}

	public bool IsBgTexReady()
	{
		if( string.IsNullOrEmpty( _bgTexName ) ) {
			return true;
		}
		Texture2D tex = AssetBundleManager.Get().GetObject( typeof(Texture2D), _bgTexName ) as Texture2D;
		if( tex == null ) {
			return false;
		}
		// Assigned once the bundle has the texture; later calls find it already set.
		if( _texBG.mainTexture != tex ) {
			_texBG.mainTexture = tex;
			_texBG.enabled = true;
		}
		return true;
	}

	public bool IsResourceReady()
	{
		// True when the bundle manager reports no pending load requests.
		return AssetBundleManager.Get().GetLoadRequestNum() <= 0;
	}

	public bool IsTextureExist( string texName )
	{
		return AssetBundleManager.Get().GetObject( typeof(Texture2D), texName ) != null;
	}

	public Texture2D GetCharaTexture( string texName )
	{
		return AssetBundleManager.Get().GetObject( typeof(Texture2D), texName ) as Texture2D;
	}

	public bool IsBgSet()
	{
		return _bgSet;
	}

	public void SetBgTexture( int bgId )
	{
		_bgSet = true;
		_bgTexName = "TownBG_" + bgId;
		AssetBundleManager.Get().LoadRequest( typeof(Texture2D), _bgTexPath, _bgTexName );
		// Called at once so a texture already loaded appears now; otherwise it is assigned on a
		// later IsBgTexReady call.
		IsBgTexReady();
	}

	public void SetClearLabel( bool isClear )
	{
		_txtClear.text = Text.Get( "EventPlayer_Clear" );
		_txtClear.gameObject.SetActive( isClear );
	}

	public void HideSkipButton( bool hide )
	{
		_btnSkip.SetActive( ! hide );
	}

	public void HideSkipAllBtn( bool hide )
	{
		_btnSkipAll.SetActive( ! hide );
	}

	public void HideBackLog()
	{
		_btnBackLog.SetActive( false );
	}

	public void HidePanels()
	{
		_nullPanels.SetActive( false );
		_texCharaL.enabled = false;
		_texCharaC.enabled = false;
		_texCharaR.enabled = false;
	}

	public void StartEvent()
	{
		gameObject.SetActive( true );
		_nullPanels.SetActive( true );
		_backLog.Clear();
		_eventIdx = 0;
		// Without data from Initialize, the event ends at once and the caller sees IsDone.
		if( _eventData == null ) {
			_state = PlayState.Done;
			return;
		}
		NextStep();
	}

	public bool IsDone()
	{
		return _state == PlayState.Done;
	}

	public void UnloadResources()
	{
		// Releases each texture requested by Initialize and SetBgTexture. After this, Initialize
		// must run again before another StartEvent plays anything.
		foreach( string texName in _charaTexNames ) {
			AssetBundleManager.Get().ReleaseObject( _charaTexPath, texName, false );
		}
		_charaTexNames.Clear();
		if( ! string.IsNullOrEmpty( _bgTexName ) ) {
			AssetBundleManager.Get().ReleaseObject( _bgTexPath, _bgTexName, false );
		}
		_texBG.mainTexture = null;
		_texCharaL.mainTexture = null;
		_texCharaC.mainTexture = null;
		_texCharaR.mainTexture = null;
		_bgTexName = string.Empty;
		_bgSet = false;
		_eventData = null;
		_state = PlayState.Idle;
	}

	//------------------------------------
	void Update()
	{
		switch( _state ) {
		case PlayState.Text:
			// Counts down the guard set by ShowLine or by a touch that completed the line.
			if( _tapCounter > 0f ) {
				_tapCounter -= Time.deltaTime;
			}
			if( _curOffset >= _curDialogTxt.Length ) {
				if( ! _nextIcon.activeSelf ) {
					_nextIcon.SetActive( true );
				}
				// An Auto line moves on by itself 1.5 seconds after it is fully shown; other lines
				// wait for a touch.
				if( _autoNext ) {
					_counter += Time.deltaTime;
					if( _counter >= _autoWaitTime ) {
						_eventIdx++;
						NextStep();
					}
				}
				break;
			}
			// Here _counter is the wait between steps. The same field becomes the auto-advance
			// timer once the line is full, and the remaining time in Wait.
			if( _counter > 0f ) {
				_counter -= Time.deltaTime;
				break;
			}
			_curOffset = Math.Min( _curOffset + _msgAddNum, _curDialogTxt.Length );
			string text = _curDialogTxt.Substring( 0, _curOffset );
			// The offset can jump forward here, so the next step continues after a ruby block.
			rubiTextUpdate( ref _curDialogTxt, ref _curOffset, ref text );
			_txtDialog.text = text;
			// Zero once the line is complete, so the auto-advance timer starts from zero.
			_counter = ( _curOffset >= _curDialogTxt.Length ) ? 0f : _msgWaitTimeFast;
			break;

		case PlayState.Wait:
			// The event index stays on the wait command until its time runs out, and only then
			// moves on.
			_counter -= Time.deltaTime;
			if( _counter <= 0f ) {
				_eventIdx++;
				NextStep();
			}
			break;
		}
	}

	// a touch on the drama
	void OnClick()
	{
		Tap();
	}

	void OnEnable()
	{
		// Subscribed only while enabled and removed in OnDisable, so a disabled or destroyed
		// player no longer receives taps.
		FingerGestures.OnFingerTap += EventPlayer_OnFingerTap;
	}

	void OnDisable()
	{
		FingerGestures.OnFingerTap -= EventPlayer_OnFingerTap;
	}

	private void EventPlayer_OnFingerTap( int fingerIndex, Vector2 fingerPos )
	{
		Tap();
	}

	// a touch on the screen (one per frame)
	private void Tap()
	{
		// OnClick and the finger tap event can both report the same touch; comparing Time.time
		// drops the second report in the same frame.
		if( _lastTapTime == Time.time ) {
			return;
		}
		_lastTapTime = Time.time;
		if( _state != PlayState.Text ) {
			return;
		}
		// A touch while the line is still appearing shows it all at once and does not advance.
		if( _curOffset < _curDialogTxt.Length ) {
			_curOffset = _curDialogTxt.Length;
			_txtDialog.text = StripRubi( _curDialogTxt );
			_tapCounter = _tapWaitTime;
			_nextIcon.SetActive( true );
			return;
		}
		// A touch within 0.3 seconds of the line being shown or completed is ignored, so a quick
		// double touch completes a line without also passing it.
		if( _tapCounter > 0f ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		_eventIdx++;
		NextStep();
	}

	private void OnClickSkip()
	{
		// Skip does nothing before StartEvent or after the end; otherwise it ends the part and
		// records isSkipped for the caller.
		if( _state == PlayState.Done || _state == PlayState.Idle ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		isSkipped = true;
		_nextIcon.SetActive( false );
		_state = PlayState.Done;
	}

	private void OnClickSkipAll()
	{
		OnClickSkip();
	}

	// runs commands until a line or a wait
	private void NextStep()
	{
		while( _eventIdx < _eventData._eventList.Count ) {
			EventParser.EventItem item = _eventData._eventList[_eventIdx];
			if( ExecCommand( item ) ) {
				// A wait leaves the index on its own item; Update advances it when the time runs
				// out.
				if( _state == PlayState.Wait ) {
					return;
				}
				_eventIdx++;
				continue;
			}
			// A line keeps the index on its item; Tap or the auto timer advances it.
			ShowLine( item );
			return;
		}
		_nextIcon.SetActive( false );
		_state = PlayState.Done;
	}

	// true when the item is a command (not a line)
	private bool ExecCommand( EventParser.EventItem item )
	{
		string cmd = item._charaNickName;
		string param = item._dialog;

		EventParser.SP_CommandType sp = _parser.IsSpCommand( cmd );
		if( sp == EventParser.SP_CommandType.Empty ) {
			return true;
		}

		switch( _parser.IsNormalCommand( cmd ) ) {
		case EventParser.Normal_CommandType.BGM:
		case EventParser.Normal_CommandType.Music:
			SoundManager.GetBgmPlayer().Play( param );
			return true;
		case EventParser.Normal_CommandType.SE:
			SoundManager.GetSePlayer().PlaySE( param );
			return true;
		case EventParser.Normal_CommandType.BG:
			int bgId;
			if( int.TryParse( param, out bgId ) ) {
				SetBgTexture( bgId );
			}
			return true;
		case EventParser.Normal_CommandType.MulCharaOut:
			_texCharaL.enabled = false;
			_texCharaC.enabled = false;
			_texCharaR.enabled = false;
			return true;
		case EventParser.Normal_CommandType.Wait:
			float wait;
			// Parsed with the invariant culture so "0.5" means half a second on any device;
			// unreadable values wait 1 second.
			if( ! float.TryParse( param, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out wait ) ) {
				wait = 1f;
			}
			_counter = wait;
			_state = PlayState.Wait;
			return true;
		// Max means the name is not a normal command, so the item is checked as a character
		// command and is otherwise shown as a line.
		case EventParser.Normal_CommandType.Max:
			break;
		default:
			// screen effects: nothing to draw here
			return true;
		}

		// Character commands need a character id above zero and a command name in the dialog
		// field.
		if( item._charaID > 0 && _parser.IsCharaCommand( param ) != EventParser.Chara_CommandType.Max ) {
			ExecCharaCommand( item, _parser.IsCharaCommand( param ) );
			return true;
		}
		return false;
	}

	private void ExecCharaCommand( EventParser.EventItem item, EventParser.Chara_CommandType type )
	{
		// Null for positions other than left, centre or right; leaving commands then change
		// nothing, and ShowChara returns.
		UITexture tex = GetCharaTex( item._charaPosType );
		switch( type ) {
		case EventParser.Chara_CommandType.Out:
		case EventParser.Chara_CommandType.Hide:
		case EventParser.Chara_CommandType.OutTo_L:
		case EventParser.Chara_CommandType.OutTo_R:
		case EventParser.Chara_CommandType.DeadEnemy:
		case EventParser.Chara_CommandType.DeadZako:
		case EventParser.Chara_CommandType.DeadFriend:
			if( tex != null ) {
				tex.enabled = false;
			}
			break;
		default:
			ShowChara( item );
			break;
		}
	}

	private void ShowLine( EventParser.EventItem item )
	{
		EventParser.SP_CommandType sp = _parser.IsSpCommand( item._charaNickName );
		string name = item._charaNickName;
		// Null and Auto lines, and items with a negative id, show no name; id 0 keeps the name
		// without drawing a character.
		if( sp == EventParser.SP_CommandType.Null || sp == EventParser.SP_CommandType.Auto || item._charaID < 0 ) {
			name = string.Empty;
		}
		else if( item._charaID > 0 ) {
			ShowChara( item );
		}
		_autoNext = ( sp == EventParser.SP_CommandType.Auto );

		string playerName = DataManager.user.player.heroName;
		// "<player_name>" is replaced before any ruby stripping, since StripRubi would otherwise
		// remove it as markup.
		_txtName.text = name.Replace( "<player_name>", playerName );
		_curDialogTxt = item._dialog.Replace( "<player_name>", playerName );
		_backLog.Add( _txtName.text + ": " + StripRubi( _curDialogTxt ) );

		_nullPanels.SetActive( true );
		_txtDialog.text = string.Empty;
		_curOffset = 0;
		_counter = 0f;
		// Starting the guard here means a short line that finishes at once still ignores touches
		// for 0.3 seconds.
		_tapCounter = _tapWaitTime;
		_nextIcon.SetActive( false );
		_state = PlayState.Text;
	}

	private void ShowChara( EventParser.EventItem item )
	{
		UITexture tex = GetCharaTex( item._charaPosType );
		if( tex == null ) {
			return;
		}
		tex.mainTexture = GetCharaTexture( GetCharaTexName( item._charaID ) );
		tex.enabled = true;
	}

	private UITexture GetCharaTex( EventParser.CharaPosType pos )
	{
		switch( pos ) {
		case EventParser.CharaPosType.Left:		return _texCharaL;
		case EventParser.CharaPosType.Center:	return _texCharaC;
		case EventParser.CharaPosType.Right:	return _texCharaR;
		}
		return null;
	}

	private static string GetCharaTexName( int charaId )
	{
		// Ids are zero-padded to five digits: id 12 gives "cha_2d_whole_00012".
		return string.Format( "cha_2d_whole_{0:D5}", charaId );
	}
}
