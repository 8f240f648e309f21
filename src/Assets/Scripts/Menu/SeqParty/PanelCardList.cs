/*
 * Fills a scrollable grid with one CardListItem for each card that PartyManager returns for the
 * chosen list type. It then lays out the grid and sets the card textures, the card count and the
 * sort label. InitCardList must run first, because building the list reads the party manager and
 * texture manager that it sets. A tap on a card goes to OnCardTap, which changes the card's state
 * in PartyManager according to the list type and tells the sequence object by message. BringIn and
 * Dismiss tween the panel in and out and then message the receiver set by SetTweenEventReceiver;
 * the sort button opens a DrumRoll, and its choice rebuilds the list.
 */
using System.Collections.Generic;
using UnityEngine;

// Scroll list of the player's cards for party, compose, sale, gauntlet and arena screens.
// What a touch on a card does depends on the list type; the results go to the sequence object.
public class PanelCardList : MonoBehaviour
{
	public UITweener		_tweenPanel;
	public GameObject		_nullPanel;
	public UIDraggablePanel	_scrollPanel;
	public UIGrid			_listRoot;
	public UILabel			_txtCardNum;
	public UILabel			_txtCost;
	public UILabel			_txtSortType;
	public GameObject		_nullSortDrum;

	private GameObject		_seqObj;
	private PartyManager	_partyManager;
	/// <summary>
	/// Max stands for no list built yet; GetCurrentListType answers it until InitCardList or
	/// CreateCardList sets a type.
	/// </summary>
	private PartyManager.ListType	_listType = PartyManager.ListType.Max;
	private int				_partyIdx;
	private CardResourceManager	_resourceManager;
	private List<CardListItem>	_listItems = new List<CardListItem>();
	private DrumRoll		_sortDrum;
	private GameObject		_tweenTarget;
	private string			_tweenFunction;
	private bool			_isPanelIn;
	private bool			_tweenForward;

	void Awake()
	{
		if( _tweenPanel != null ) {
			// The tween reports its end by message name to TweenEventReceiver on this object.
			_tweenPanel.eventReceiver = gameObject;
			_tweenPanel.callWhenFinished = "TweenEventReceiver";
		}
	}

	public void InitCardList( GameObject seqObj, PartyManager partyManager, PartyManager.ListType type )
	{
		_seqObj = seqObj;
		_partyManager = partyManager;
		_listType = type;
		// One texture manager serves every item of the list; it is added when the object has none.
		_resourceManager = gameObject.GetComponent<CardResourceManager>();
		if( _resourceManager == null ) {
			_resourceManager = gameObject.AddComponent<CardResourceManager>();
		}
	}

	public void SetTweenEventReceiver( GameObject target, string function )
	{
		_tweenTarget = target;
		_tweenFunction = function;
	}

	public PartyManager.ListType GetCurrentListType()
	{
		return _listType;
	}

	public void CreateCardList( PartyManager.ListType type, int partyIdx )
	{
		// Set before the items are built, because IsMemberSelected reads _listType to choose which
		// selection flag applies.
		_listType = type;
		_partyIdx = partyIdx;
		ClearList();

		PartyManager.SortType sort = (PartyManager.SortType)PartyManager.getCardSortIndex( type );
		PartyManager.FilterType filter = PartyManager.getCardFilterType( type );
		List<PartyManager.MemberData> members;
		switch( type ) {
		case PartyManager.ListType.Party_Other:
			members = _partyManager.GetOtherMember( partyIdx, sort, filter );
			break;
		case PartyManager.ListType.Party_Select:
		case PartyManager.ListType.Gauntlet_Select:
		case PartyManager.ListType.Arena_Def_Select:
		case PartyManager.ListType.Arena_Atk_Select:
			members = _partyManager.GetPartySelectMember( partyIdx, sort, filter );
			break;
		case PartyManager.ListType.Compose_Base:
			members = _partyManager.GetComposeBaseList( sort, filter );
			break;
		case PartyManager.ListType.Compose_Resource:
			members = _partyManager.GetComposeCharaList( sort, filter );
			break;
		default:
			members = _partyManager.GetAllCards( sort, filter );
			break;
		}

		GameObject prefab = Resources.Load( "2D/Prefab/Party/CardListItem" ) as GameObject;
		if( members == null ) {
			members = new List<PartyManager.MemberData>();	// the managers answer null for an empty list
		}
		for( int i = 0 ; i < members.Count ; ++i ) {
			GameObject obj = NGUITools.AddChild( _listRoot.gameObject, prefab );
			obj.name = string.Format( "CardListItem_{0:D3}", i );
			CardListItem item = obj.GetComponent<CardListItem>();
			item.Initialize( _resourceManager, gameObject, members[i] );
			// The second argument is the card's main party index from the manager; the third tells
			// the item whether the shown party is the main one.
			item.SetPartyTag( members[i]._type, _partyManager.GetMainPartyIdx( partyIdx, members[i]._cardInfo.idx ), partyIdx == _partyManager.MainPartyIdx );
			item.SetLockState( true );
			// Selling lists show the choice through the sale mark and skip SetSelected; other
			// lists use SetSelected.
			item.SetItemForSale( type == PartyManager.ListType.Selling, IsMemberSelected( members[i] ) );
			if( type != PartyManager.ListType.Selling ) {
				item.SetSelected( IsMemberSelected( members[i] ) );
			}
			// Cost info is shown only while choosing a party member.
			item.SetCostInfo( type == PartyManager.ListType.Party_Select );
			item.SetNewTag( members[i]._cardInfo.is_new );
			item.EnableCollider( true );
			_listItems.Add( item );
		}
		// The grid is laid out once all items are added; textures and labels follow.
		_listRoot.Reposition();
		SetCardTex();
		SetCardNumInfo();
		UpdateSortLabel();
	}

	private void ClearList()
	{
		foreach( CardListItem item in _listItems ) {
			if( item != null ) {
				// Destroy takes effect at the end of the frame, so the item is detached first;
				// otherwise the Reposition that CreateCardList runs in the same frame would still
				// place the old items.
				item.transform.parent = null;
				Destroy( item.gameObject );
			}
		}
		_listItems.Clear();
	}

	private bool IsMemberSelected( PartyManager.MemberData data )
	{
		switch( _listType ) {
		case PartyManager.ListType.Compose_Resource:
			// Each list type reads a different flag of the member; the types not listed never
			// start with a card selected.
			return data._composeType == PartyManager.ComposeType.Resource;
		case PartyManager.ListType.Selling:
			return data._composeType == PartyManager.ComposeType.Sell;
		case PartyManager.ListType.Gauntlet_Select:
			return data._pvpType == PartyManager.PVPType.Selected;
		case PartyManager.ListType.Arena_Atk_Select:
			return data._atkSelected;
		case PartyManager.ListType.Arena_Def_Select:
			return data._defSelected;
		}
		return false;
	}

	public void SetCardTex()
	{
		foreach( CardListItem item in _listItems ) {
			item.SetCardTex( true );
		}
	}

	public void SetCardNumInfo()
	{
		// Counts every card the player owns, not only the shown ones, against the card limit.
		_txtCardNum.text = DataManager.user.player.card.Length + "/" + DataManager.user.player.cardMax;
	}

	public void SetConstInfo( int cost, int maxCost )
	{
		_txtCost.text = cost + "/" + maxCost;
		// Red marks a cost over the limit: 52/50 is red, 50/50 stays white.
		_txtCost.color = ( cost > maxCost ) ? Color.red : Color.white;
	}

	public int GetSelectedCardNum()
	{
		int num = 0;
		foreach( CardListItem item in _listItems ) {
			if( item.IsSelected() ) {
				++num;
			}
		}
		return num;
	}

	public GameObject GetCardItem( int index )
	{
		if( index < 0 || index >= _listItems.Count ) {
			return null;
		}
		return _listItems[index].gameObject;
	}

	// scrolls the list so that the card at index is at the top
	public void SetFocus( int index )
	{
		if( index < 0 || index >= _listItems.Count ) {
			return;
		}
		Vector3 pos = _listRoot.transform.localPosition;
		// Moving the root by the negative of the item's y brings that item to the root's origin:
		// an item at y -300 moves the root to y 300.
		pos.y = -_listItems[index].transform.localPosition.y;
		_listRoot.transform.localPosition = pos;
	}

	public void DisableScrollList( bool disable )
	{
		_scrollPanel.enabled = ! disable;
	}

	//------------------------------------
	public void BringIn()
	{
		gameObject.SetActive( true );
		// The panel is made visible before the tween starts; it is hidden again only when a
		// backward tween ends.
		_nullPanel.SetActive( true );
		_isPanelIn = true;
		PlayTween( true );
	}

	public void Dismiss()
	{
		// An open sort drum is closed together with the list.
		DismissSortPanel();
		_isPanelIn = false;
		PlayTween( false );
	}

	public bool IsPanelIn()
	{
		return _isPanelIn;
	}

	// hide: hides the list at once, false shows it again
	public void Hide( bool hide )
	{
		// A dismissed list stays hidden even when hide is false.
		_nullPanel.SetActive( ! hide && _isPanelIn );
	}

	private void PlayTween( bool forward )
	{
		_tweenForward = forward;
		if( _tweenPanel != null ) {
			_tweenPanel.Play( forward );
		}
		else {
			// Without a tween the finish handler runs at once, so the receiver is messaged in both
			// cases.
			TweenEventReceiver();
		}
	}

	private void TweenEventReceiver()
	{
		if( ! _tweenForward ) {
			_nullPanel.SetActive( false );
		}
		if( _tweenTarget != null && ! string.IsNullOrEmpty( _tweenFunction ) ) {
			_tweenTarget.SendMessage( _tweenFunction, SendMessageOptions.DontRequireReceiver );
		}
	}

	//------------------------------------
	// sort
	public bool IsSortListIn()
	{
		// The drum is hidden with SetActive(false) rather than destroyed, so its active flag tells
		// whether it is open.
		return _sortDrum != null && _sortDrum.gameObject.activeSelf;
	}

	public void DismissSortPanel()
	{
		if( _sortDrum != null ) {
			_sortDrum.Dismiss( false );
		}
	}

	private void OnClickSort()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		List<string> texts = new List<string>( PartyManager.sortTypeTxt );
		int sortIdx = PartyManager.getCardSortIndex( _listType );
		// The drum is built from the prefab on the first tap and later shown again at the current
		// sort index; its decided item comes back to OnSelectSort by message.
		if( _sortDrum == null ) {
			GameObject obj = NGUITools.AddChild( _nullSortDrum, Resources.Load( "2D/Prefab/Common/Panel_DrumRoll" ) as GameObject );
			obj.name = "Panel_DrumRoll";
			_sortDrum = obj.GetComponent<DrumRoll>();
			_sortDrum.Initialize( texts, sortIdx, gameObject, "OnSelectSort" );
		}
		else {
			_sortDrum.BringIn( sortIdx );
		}
	}

	private void OnSelectSort( DrumRollItem selectedItem )
	{
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		PartyManager.setCardSortIndex( _listType, selectedItem.GetIndex() );
		DismissSortPanel();
		// The list is rebuilt with the new sort for the same list type and party.
		CreateCardList( _listType, _partyIdx );
	}

	private void UpdateSortLabel()
	{
		string[] texts = PartyManager.sortTypeTxt;
		int sortIdx = PartyManager.getCardSortIndex( _listType );
		// An index outside the text table shows an empty label.
		_txtSortType.text = ( sortIdx >= 0 && sortIdx < texts.Length ) ? texts[sortIdx] : string.Empty;
	}

	//------------------------------------
	// from CardListItem
	private void OnCardTap( CardListItem item )
	{
		CardInfo card = item.GetCardInfo();
		// Taps are ignored while the panel is not in, which includes the time its out tween plays.
		if( card == null || ! _isPanelIn ) {
			return;
		}
		switch( _listType ) {
		case PartyManager.ListType.Party_Select:
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
			// The party changes only when the manager has a change target; Switch is sent in
			// either case.
			if( _partyManager.GetChangeTarget() != null ) {
				_partyManager.ChangeTypeParty( _partyIdx, item );
			}
			_seqObj.SendMessage( "Switch", SendMessageOptions.DontRequireReceiver );
			break;
		case PartyManager.ListType.Compose_Base:
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
			_partyManager.ChangeTypeCompose( card, PartyManager.ComposeType.Base );
			_seqObj.SendMessage( "SetBaseCharacter", card, SendMessageOptions.DontRequireReceiver );
			break;
		case PartyManager.ListType.Compose_Resource:
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			// The selection is toggled first, so the manager and the message both follow the new
			// state: a selected card becomes Resource and sends SelectResourceCard, and a cleared
			// card becomes None and sends RemoveResourceCard.
			item.SetSelected( ! item.IsSelected() );
			_partyManager.ChangeTypeCompose( card, item.IsSelected() ? PartyManager.ComposeType.Resource : PartyManager.ComposeType.None );
			if( item.IsSelected() ) {
				_seqObj.SendMessage( "SelectResourceCard", card.idx, SendMessageOptions.DontRequireReceiver );
			}
			else {
				_seqObj.SendMessage( "RemoveResourceCard", card.idx, SendMessageOptions.DontRequireReceiver );
			}
			break;
		case PartyManager.ListType.Selling:
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			// The new sale state is the opposite of the item's current selection, and the sequence
			// receives the item itself rather than the card index.
			bool sell = ! item.IsSelected();
			item.SetItemForSale( true, sell );
			_partyManager.ChangeTypeCompose( card, sell ? PartyManager.ComposeType.Sell : PartyManager.ComposeType.None );
			_seqObj.SendMessage( sell ? "SelectSellingCard" : "DeSelectSellingCard", item, SendMessageOptions.DontRequireReceiver );
			break;
		case PartyManager.ListType.Gauntlet_Select:
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			item.SetSelected( ! item.IsSelected() );
			// Gauntlet choices are only recorded in the manager; no message goes to the sequence.
			_partyManager.ChangeTypePvp( card, item.IsSelected() ? PartyManager.PVPType.Selected : PartyManager.PVPType.None );
			break;
		case PartyManager.ListType.Arena_Atk_Select:
		case PartyManager.ListType.Arena_Def_Select:
			// the arena scene puts the card into the team
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
			_seqObj.SendMessage( "SelectCard", card, SendMessageOptions.DontRequireReceiver );
			break;
		default:
			// The remaining list types only show the card's details.
			OnButtonSelect( item );
			break;
		}
	}

	private void OnButtonSelect( CardListItem item )
	{
		CardInfo card = item.GetCardInfo();
		// The same guard as in OnCardTap applies, so details never open for an item without a card
		// or while the panel is not in.
		if( card == null || ! _isPanelIn ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		_seqObj.SendMessage( "ShowCardInfo", card, SendMessageOptions.DontRequireReceiver );
	}
}
