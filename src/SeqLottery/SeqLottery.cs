/*
 * Runs the lottery scene: a bar is chosen, its talk plays, then normal and premium draw buttons
 * appear, and a successful draw moves on to the Reward scene. Mode and target bar are static and
 * set by another scene through the Set...Mode methods before this one loads; Global shows the bar
 * picker, the other modes go straight to the talk for the stored area and place. Update moves from
 * Talk to Select when the talk ends, and the _state checks in every handler keep input out of the
 * wrong phase, above all while a draw request is pending.
 */
using UnityEngine;

// Root of the Lottery scene: the taverns (bars) of each world, the fortune teller's talk and the draw.
// The drawn cards are shown by the Reward scene.
public class SeqLottery : MonoBehaviour
{
	private enum LotteryMode {
		Global,		// every bar, chosen on the world tabs
		AreaPlace,	// the bar of one town
		Gauntlet,	// the gauntlet's bar
	}

	private enum SeqState {
		SelectBar,
		Talk,
		Select,
		Draw,
		Exit,
	}

	/// <summary>
	/// Static so values set before the scene loads are still there in Start; -1 means no bar
	/// chosen.
	/// </summary>
	private static LotteryMode	_mode = LotteryMode.Global;
	private static int			_areaID = -1;
	private static int			_placeID = -1;

	public GameObject	_nullSelectBar;
	public GameObject	_nullEvent;
	public GameObject	_nullButtons;
	public UIButton		_btnDraw;
	public UIButton		_btnDrawPremium;
	public UIButton		_btnExit;
	public UILabel		_txtStone;
	public UILabel		_txtPremiumPrice;
	public GameObject	_nullCommonDialog;

	private SeqState			_state;
	private PanelSelectBar		_panelSelectBar;
	private PanelLotteryEvent	_panelEvent;
	private PanelCommonDialog	_commonDialog;
	private PanelDisplayProfile	_panelProfile;
	private int					_selAreaID = -1;
	private int					_selPlaceID = -1;

	public static void SetGlobalMode()
	{
		_mode = LotteryMode.Global;
		_areaID = -1;
		_placeID = -1;
	}

	public static void SetAreaPlaceMode( int areaID, int placeID )
	{
		_mode = LotteryMode.AreaPlace;
		_areaID = areaID;
		_placeID = placeID;
	}

	public static void SetGauntletMode()
	{
		_mode = LotteryMode.Gauntlet;
		_areaID = -1;
		_placeID = -1;
	}

	void Start()
	{
		SoundManager.GetBgmPlayer().Play( "BGM_MENU" );
		SequenceManager.FinishTransition();
		_nullButtons.SetActive( false );
		UpdateStone();

		// back from the tutorial draw: the tutorial goes on (the Party guidance on the map)
		if( SequenceManager.IsTutorial() && SequenceManager.GetLastSequenceName() == "Reward" ) {
			// Exit makes OnClickExit, OnClickBar and Draw ignore input while the tutorial manager
			// moves on.
			_state = SeqState.Exit;
			TutorialManager.NextTutorialSequence( true );
			return;
		}

		if( _mode == LotteryMode.Global ) {
			GameObject obj = NGUITools.AddChild( _nullSelectBar, Resources.Load( "2D/Prefab/Lottery/Panel_SelectBar" ) as GameObject );
			obj.name = "Panel_SelectBar";
			_panelSelectBar = obj.GetComponent<PanelSelectBar>();
			// A world id of 0 or below falls back to world 1 for the picker.
			int worldID = ( SeqMap._currentWorldID > 0 ) ? SeqMap._currentWorldID : 1;
			_panelSelectBar.Init( gameObject, worldID, _areaID, _placeID );
			_state = SeqState.SelectBar;
		}
		else {
			SelectBar( _areaID, _placeID );
		}
	}

	void Update()
	{
		switch( _state ) {
		case SeqState.Talk:
			if( _panelEvent.IsEventEnd() ) {
				_nullButtons.SetActive( true );
				_btnDraw.isEnabled = true;
				_btnDrawPremium.isEnabled = true;
				_state = SeqState.Select;
			}
			break;
		case SeqState.SelectBar:
		case SeqState.Select:
			// Android back acts as Exit only with no block flag, no transition and no Panel_Common
			// dialog open, so it cannot close the scene under an error dialog.
			if( SequenceManager.IsAndroidBack() && ! SequenceManager.GetBlockFlag() &&
			    SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max &&
			    GameObject.Find( "Panel_Common" ) == null ) {
				OnClickExit();
			}
			break;
		}
	}

	private void UpdateStone()
	{
		_txtStone.text = DataManager.user.player.soulStone.ToString();
		_txtPremiumPrice.text = DataManager.gp_gachaone.ToString();
	}

	// from PanelSelectBar
	private void OnClickBar( GameObject sender )
	{
		// A bar may be chosen again from the picker or while the draw buttons are shown, but not
		// during the talk or a draw.
		if( _state != SeqState.SelectBar && _state != SeqState.Select ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		BarIconInfo info = sender.GetComponent<BarIconInfo>();
		SelectBar( info._areaID, info._placeID );
	}

	// the fortune teller of the bar talks, then the draw buttons
	private void SelectBar( int areaID, int placeID )
	{
		_selAreaID = areaID;
		_selPlaceID = placeID;
		if( _panelEvent == null ) {
			GameObject obj = NGUITools.AddChild( _nullEvent, Resources.Load( "2D/Prefab/Lottery/Panel_LotteryEvent" ) as GameObject );
			obj.name = "Panel_LotteryEvent";
			_panelEvent = obj.GetComponent<PanelLotteryEvent>();
		}
		_nullButtons.SetActive( false );
		_panelEvent.StartEvent( placeID );
		_state = SeqState.Talk;
	}

	private void OnClickDraw()
	{
		Draw( 0 );
	}

	private void OnClickDrawPremium()
	{
		Draw( 1 );
	}

	// type: 0 normal (gold), 1 premium (stones)
	private void Draw( int type )
	{
		if( _state != SeqState.Select ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_state = SeqState.Draw;
		_btnDraw.isEnabled = false;
		_btnDrawPremium.isEnabled = false;
		// State is already Draw and the buttons disabled, so a premium draw short of stones goes
		// through the error dialog, which restores Select; e.g. 3 stones against a price of 5
		// shows NotEnoughStone without a server call.
		if( type == 1 && DataManager.user.player.soulStone < DataManager.gp_gachaone ) {
			ShowDrawError( DP_RESULT.ERR_STONE_NOT_ENOUGH );
			return;
		}

		string param;
		// The tutorial draw sends only its flag; otherwise type, area and place are sent, e.g.
		// t=1&aid=-1&pid=-1&gauntlet=1 in Gauntlet mode, where both ids stay -1.
		if( SequenceManager.IsTutorial() ) {
			param = "tutorial=1";
		}
		else {
			param = string.Format( "t={0}&aid={1}&pid={2}", type, _selAreaID, _selPlaceID );
			if( _mode == LotteryMode.Gauntlet ) {
				param += "&gauntlet=1";
			}
		}

		SequenceManager.ShowProgressIcon( true );
		DataManager.accessor.execGacha( (DP_RESULT result) => {
			SequenceManager.ShowProgressIcon( false );
			// The scene may be destroyed while the request runs; Unity's null comparison then
			// stops the callback from touching it.
			if( this == null ) {
				return;
			}
			// An OK result that produced no cards is still shown as an error.
			if( result == DP_RESULT.OK && SeqReward.GetCardListNum() > 0 ) {
				SeqReward._isLottery = true;
				_state = SeqState.Exit;
				SequenceManager.ChangeSequence( "Reward" );
			}
			else {
				ShowDrawError( result );
			}
		}, param, "gacha" );
	}

	private void ShowDrawError( DP_RESULT result )
	{
		GameObject obj = NGUITools.AddChild( _nullCommonDialog, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		obj.name = "Panel_Common";
		_commonDialog = obj.GetComponent<PanelCommonDialog>();
		_commonDialog.SetCommonDialog( (bool sel) => {
			if( this == null ) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
			_commonDialog.Dismiss( true );
			_commonDialog = null;
			UpdateStone();
			_btnDraw.isEnabled = true;
			_btnDrawPremium.isEnabled = true;
			_state = SeqState.Select;
		}, PanelCommonDialog.TitleType.None, string.Empty, ( result == DP_RESULT.ERR_STONE_NOT_ENOUGH ) ? Text.Get( "SeqLottery_NotEnoughStone" ) :
			Text.Get( "SeqLottery_DrawError" ) + " (" + (int)result + ")", true, false );
	}

	private void OnClickExit()
	{
		if( _state == SeqState.Draw || _state == SeqState.Exit ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		_state = SeqState.Exit;
		string lastSeq = SequenceManager.GetLastSequenceName();
		// Returns to the previous scene, but no name, Reward or Lottery falls back to Map so
		// leaving does not go back into the results or this scene.
		if( string.IsNullOrEmpty( lastSeq ) || lastSeq == "Reward" || lastSeq == "Lottery" ) {
			lastSeq = "Map";
		}
		SequenceManager.ChangeSequence( lastSeq );
	}

	private void DisplayUserProfile( string id )
	{
		if( _panelProfile == null ) {
			GameObject obj = NGUITools.AddChild( _nullCommonDialog, Resources.Load( "2D/Prefab/Friend/Panel_DisplayProfile" ) as GameObject );
			_panelProfile = obj.GetComponent<PanelDisplayProfile>();
		}
		_panelProfile.Initialize( id );
		_panelProfile.BringIn();
	}
}
