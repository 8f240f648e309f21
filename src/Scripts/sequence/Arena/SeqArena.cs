/*
 * Start copies the attack or defend team into _form, builds the party panel and a hidden card
 * list, and ends the scene transition. Picking a slot switches to the card list, state
 * CardList_Other. Picking a card writes its idx into that slot, swaps out any duplicate, refreshes
 * the select flags and returns to the party view. Save sends _form to the server and leaves for
 * the map on OK, while back leaves without saving; the Android back key follows the same state
 * rules. _state gates the slot, card, save and back handlers, so input during a save or exit is
 * ignored.
 */
using UnityEngine;

// Root of the Arena scene: edits the arena attack or defend team (daArena.partySelecttype)
// with PanelArenaPartyList and a card list, and saves it on the server.
public class SeqArena : MonoBehaviour
{
	public enum DispState
	{
		CardList_Party = 0,		// the team is shown
		CardList_Other,			// the card list is shown (choosing a card for a slot)
		Wait,					// saving or leaving
		Max,
	}

	/// <summary>
	/// Slots 0..3 map to _form.main and slots 4 and up map to _form.sub; e.g. slot 5 is sub[1].
	/// </summary>
	private static readonly int	_mainSlotNum = 4;

	public GameObject		_nullPartyList;
	public PanelCardList	_panelCardList;
	public UIButton			_btnSave;
	public UIButton			_btnBack;
	public UILabel			_txtTitle;
	public GameObject		_nullCommonDialog;

	private DispState			_state = DispState.Max;
	private PanelArenaPartyList	_panelPartyList;
	private PartyManager		_partyManager;
	private daPartyForm			_form;
	private bool				_isAttack;
	private int					_changeSlot = -1;
	private PanelCommonDialog	_commonDialog;
	private PanelDisplayProfile	_panelProfile;

	void Start()
	{
		SoundManager.GetBgmPlayer().Play( "BGM_MENU" );
		_isAttack = ( DataManager.arenaInfo.partySelecttype == daArena.PARTYSELECT.ATTACK );
		_partyManager = DataManager.arenaInfo.GetPartyManager();
		_form = _isAttack ? DataManager.arenaInfo.attack_party.Clone() : DataManager.arenaInfo.def_party.Clone();
		_txtTitle.text = _isAttack ? Text.Get( "Arena_AttackTeam" ) : Text.Get( "Arena_DefendTeam" );

		GameObject obj = NGUITools.AddChild( _nullPartyList, Resources.Load( "2D/Prefab/Arena/Panel_ArenaPartyList" ) as GameObject );
		obj.name = "Panel_ArenaPartyList";
		_panelPartyList = obj.GetComponent<PanelArenaPartyList>();
		_panelPartyList.InitPartyList( gameObject, _isAttack ? PanelArenaPartyList.PartyType.ATTACK : PanelArenaPartyList.PartyType.DEFEND );
		_panelPartyList.CreatePartyList( _form );
		_panelPartyList.BringIn();

		PartyManager.ListType listType = _isAttack ? PartyManager.ListType.Arena_Atk_Select : PartyManager.ListType.Arena_Def_Select;
		_panelCardList.InitCardList( gameObject, _partyManager, listType );
		_panelCardList.Dismiss();

		_btnSave.isEnabled = true;
		_btnBack.isEnabled = true;
		_state = DispState.CardList_Party;
		SequenceManager.FinishTransition();
	}

	void Update()
	{
		// The back key is ignored during a transition or while an object named Panel_Common
		// exists, which is the name ShowDialog gives its dialogs.
		if( SequenceManager.IsAndroidBack() && ! SequenceManager.GetBlockFlag() &&
		    SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max &&
		    GameObject.Find( "Panel_Common" ) == null ) {
			if( _state == DispState.CardList_Other ) {
				BackToParty();
			}
			else if( _state == DispState.CardList_Party ) {
				OnClickBack();
			}
		}
	}

	public DispState GetDispState()
	{
		return _state;
	}

	// from PanelArenaPartyList: slot 0..3 main, 4.. sub
	private void ChangePartyMember( int slot )
	{
		if( _state != DispState.CardList_Party ) {
			return;
		}
		_changeSlot = slot;
		PartyManager.ListType listType = _isAttack ? PartyManager.ListType.Arena_Atk_Select : PartyManager.ListType.Arena_Def_Select;
		_panelCardList.CreateCardList( listType, _partyManager.MainPartyIdx );
		_panelPartyList.Dismiss();
		_panelCardList.BringIn();
		_state = DispState.CardList_Other;
	}

	// from PanelCardList: the card for the chosen slot
	private void SelectCard( CardInfo card )
	{
		if( _state != DispState.CardList_Other || _changeSlot < 0 ) {
			return;
		}
		long idx = card.idx;
		// prev is read first because the loop below hands it to any other slot that holds the
		// chosen card; e.g. choosing card 7 from slot 5 for slot 1, which holds card 3, leaves
		// slot 1 = 7 and slot 5 = 3.
		long prev = GetSlot( _changeSlot );
		// a card already in the team changes places
		for( int i = 0 ; i < _form.main.Length + _form.sub.Length ; ++i ) {
			if( i != _changeSlot && GetSlot( i ) == idx ) {
				SetSlot( i, prev );
			}
		}
		SetSlot( _changeSlot, idx );
		// Flags are recomputed over all the player's cards after the swap, so each card's in-team
		// mark matches _form.
		UpdateSelectFlags();
		BackToParty();
	}

	private long GetSlot( int slot )
	{
		return ( slot < _mainSlotNum ) ? _form.main[slot] : _form.sub[slot - _mainSlotNum];
	}

	private void SetSlot( int slot, long idx )
	{
		if( slot < _mainSlotNum ) {
			_form.main[slot] = idx;
		}
		else {
			_form.sub[slot - _mainSlotNum] = idx;
		}
	}

	private void UpdateSelectFlags()
	{
		PartyManager.ArenaType type = _isAttack ? PartyManager.ArenaType.AtkSelect : PartyManager.ArenaType.DefSelect;
		foreach( CardInfo card in DataManager.user.player.card ) {
			bool inTeam = false;
			for( int i = 0 ; i < _form.main.Length + _form.sub.Length ; ++i ) {
				if( GetSlot( i ) == card.idx ) {
					inTeam = true;
					break;
				}
			}
			_partyManager.ChangeArenaTypeSelectFlag( card, type, inTeam );
		}
	}

	private void BackToParty()
	{
		_changeSlot = -1;
		_partyManager.SetChangeTarget( null );
		_panelCardList.Dismiss();
		_panelPartyList.CreatePartyList( _form );
		_panelPartyList.BringIn();
		_state = DispState.CardList_Party;
	}

	private void ShowCardInfo( CardInfo card )
	{
		// A missing chara entry leaves the name empty; the message also shows level, HP and ATK.
		charaParameter param = DataManager.chara.get( card.ID );
		string msg = ( ( param != null ) ? param.name : string.Empty ) + "\nLv " + card.lv + "  HP " + card.HP + "  ATK " + card.ATK;
		ShowDialog( msg, null );
	}

	private void OnClickSave()
	{
		if( _state != DispState.CardList_Party ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		// Wait blocks the slot, save and back handlers and the back key until the server answers.
		_state = DispState.Wait;
		_btnSave.isEnabled = false;
		_btnBack.isEnabled = false;

		// The progress icon is hidden even if the scene is gone; this == null is Unity's test for
		// a destroyed component.
		System.Action<DP_RESULT> callback = (DP_RESULT result) => {
			SequenceManager.ShowProgressIcon( false );
			if( this == null ) {
				return;
			}
			if( result == DP_RESULT.OK ) {
				ExitSeqArena();
			}
			else {
				// On failure the int value of the result is appended, e.g. " (3)". Closing the
				// dialog re-enables the buttons and returns to CardList_Party, so the player can
				// retry.
				ShowDialog( Text.Get( "Arena_Error_9" ) + " (" + (int)result + ")", () => {
					_btnSave.isEnabled = true;
					_btnBack.isEnabled = true;
					_state = DispState.CardList_Party;
				} );
			}
		};
		SequenceManager.ShowProgressIcon( true );
		if( _isAttack ) {
			DataManager.accessor.ArenaSetAtkParty( callback, _form );
		}
		else {
			DataManager.accessor.ArenaSetDefParty( callback, _form );
		}
	}

	private void OnClickBack()
	{
		// In the card list, back returns to the team view instead of leaving the scene.
		if( _state == DispState.CardList_Other ) {
			SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
			BackToParty();
			return;
		}
		if( _state != DispState.CardList_Party ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		ExitSeqArena();
	}

	// back to the arena lobby on the map
	private void ExitSeqArena()
	{
		// Wait is set before the sequence changes, so no further input is handled on the way out.
		_state = DispState.Wait;
		SequenceManager.ChangeSequence( "Map" );
	}

	private void ShowDialog( string msg, System.Action onClose )
	{
		GameObject obj = NGUITools.AddChild( _nullCommonDialog, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		obj.name = "Panel_Common";
		_commonDialog = obj.GetComponent<PanelCommonDialog>();
		// The dialog's selection value is ignored; any close dismisses it and then runs onClose.
		_commonDialog.SetCommonDialog( (bool sel) => {
			if( this == null ) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			_commonDialog.Dismiss( true );
			_commonDialog = null;
			if( onClose != null ) {
				onClose();
			}
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false );
	}

	private void DisplayUserProfile( string id )
	{
		// The profile panel is created on first use and reused afterwards.
		if( _panelProfile == null ) {
			GameObject obj = NGUITools.AddChild( _nullCommonDialog, Resources.Load( "2D/Prefab/Friend/Panel_DisplayProfile" ) as GameObject );
			_panelProfile = obj.GetComponent<PanelDisplayProfile>();
		}
		_panelProfile.Initialize( id );
		_panelProfile.BringIn();
	}
}
