/*
 * Displays one card in a list and forwards its touches to the owning object. Initialize stores the
 * texture source and the parent, then SetCardInfo fills the labels from the member's CardInfo, or
 * blanks them when there is none. The icon is set only by SetCardTex, which shows a dummy icon and
 * lets Update poll the resource manager until the real texture is available. Tag and sale setters
 * toggle overlays afterwards, and OnClick sends OnCardTap only while the item lies within its
 * scroll border.
 */
using UnityEngine;

// One card of a card list (party, compose, sale, present box): icon, level, tags.
// A touch sends OnCardTap(this) to the parent, the info button OnButtonSelect(this).
public class CardListItem : MonoBehaviour
{
	public UITexture	_texCard;
	public UILabel		_txtName;
	public UILabel		_txtLv;
	public UILabel		_txtCost;
	public UILabel		_txtPrice;
	public GameObject	_newTag;
	public GameObject	_partyTag;
	public UILabel		_txtPartyTag;
	public GameObject	_lockIcon;
	public GameObject	_saleTag;
	public GameObject	_selectFrame;
	public GameObject	_presentTag;
	public BoxCollider	_collider;

	private CardResourceManager		_resourceManager;
	private GameObject				_parentObj;
	private PartyManager.MemberData	_memberData;
	/// <summary>
	/// Stays -1 until SetPartyTag gives it an index.
	/// </summary>
	private int			_partyIdx = -1;
	private bool		_isForSale;
	private bool		_isSelected;
	private float		_scrollBorderLeft;
	private float		_scrollBorderRight;
	/// <summary>
	/// Empty when there is no card, which SetCardTex treats as no icon.
	/// </summary>
	private string		_texName = string.Empty;
	private bool		_waitTex;

	public void Initialize( CardResourceManager resourceManager, GameObject parent, PartyManager.MemberData data )
	{
		_resourceManager = resourceManager;
		_parentObj = parent;
		SetCardInfo( data );
	}

	public void SetCardInfo( PartyManager.MemberData data )
	{
		_memberData = data;
		_isSelected = false;
		_selectFrame.SetActive( false );
		// SetCardInfo never clears the party, sale or present tags, so a reused item keeps them
		// until their setters run again.
		CardInfo card = GetCardInfo();
		if( card == null ) {
			_txtName.text = string.Empty;
			_txtLv.text = string.Empty;
			_txtCost.text = string.Empty;
			_txtPrice.text = string.Empty;
			_texCard.mainTexture = null;
			_texCard.enabled = false;
			_newTag.SetActive( false );
			_lockIcon.SetActive( false );
			_texName = string.Empty;
			return;
		}
		_txtName.text = ( data._cardName != null ) ? data._cardName : string.Empty;
		_txtLv.text = "Lv" + card.lv;
		// The "#,0" format groups thousands, so a price of 12500 shows as 12,500G, using the
		// current culture's separator.
		_txtPrice.text = card.sellPrice.ToString( "#,0" ) + "G";
		charaParameter param = DataManager.chara.get( card.ID );
		_txtCost.text = ( param != null ) ? param.cost.ToString() : string.Empty;
		_newTag.SetActive( card.is_new );
		// D5 pads the ID to five digits, so card 42 gives cha_2d_icon_00042.
		_texName = string.Format( "cha_2d_icon_{0:D5}", card.ID );
	}

	public CardInfo GetCardInfo()
	{
		return ( _memberData != null ) ? _memberData._cardInfo : null;
	}

	public PartyManager.MemberData GetMemberData()
	{
		return _memberData;
	}

	public PartyManager.CharacterType GetCharaType()
	{
		return ( _memberData != null ) ? _memberData._type : PartyManager.CharacterType.None;
	}

	// position in the party (main or sub), -1 when not in a party
	public int GetPartyIdx()
	{
		return _partyIdx;
	}

	public int GetSellPrice()
	{
		CardInfo card = GetCardInfo();
		return ( card != null ) ? card.sellPrice : 0;
	}

	// rings gained by selling the card
	public int GetRingEquivarence()
	{
		CardInfo card = GetCardInfo();
		if( card == null ) {
			return 0;
		}
		charaParameter param = DataManager.chara.get( card.ID );
		return ( param != null && param.ring > 0 ) ? param.ring : 0;
	}

	// set: shows the card icon (loads it if needed), else the blank icon
	public void SetCardTex( bool set )
	{
		// An empty _texName or a missing resource manager gives the same hidden state as set being
		// false, and cancels any pending wait.
		if( ! set || string.IsNullOrEmpty( _texName ) || _resourceManager == null ) {
			_texCard.mainTexture = null;
			_texCard.enabled = false;
			_waitTex = false;
			return;
		}
		Texture2D tex = _resourceManager.GetTexture( _texName );
		// When the texture is not loaded yet, the dummy icon stands in and _waitTex makes Update
		// retry each frame.
		_waitTex = ( tex == null );
		_texCard.mainTexture = ( tex != null ) ? tex : _resourceManager.GetDummyIconTex();
		_texCard.enabled = true;
	}

	public void SetNewTag( bool set )
	{
		_newTag.SetActive( set );
	}

	public void SetPartyTag( PartyManager.CharacterType type, int idx, bool isMainParty )
	{
		_partyIdx = idx;
		bool show = ( type == PartyManager.CharacterType.Party || type == PartyManager.CharacterType.Sub ) && GetCardInfo() != null;
		_partyTag.SetActive( show );
		_txtPartyTag.text = string.Empty;
		if( show ) {
			string tag = ( type == PartyManager.CharacterType.Party ) ? Text.Get( "Common_Party" ) : Text.Get( "Common_Sub" );
			// The main party's tag is wrapped in red color tags, while other parties show the
			// plain text.
			_txtPartyTag.text = isMainParty ? NGUIFontColorTag.red + tag + NGUIFontColorTag.close : tag;
		}
	}

	public void SetLockState( bool showLock )
	{
		CardInfo card = GetCardInfo();
		_lockIcon.SetActive( showLock && card != null && card.locked );
	}

	public void SetItemForSale( bool forSale )
	{
		SetItemForSale( forSale, false );
	}

	// forSale: the list sells cards, selected: this one is chosen
	public void SetItemForSale( bool forSale, bool selected )
	{
		_isForSale = forSale;
		// A card cannot be selected in a list that is not for sale.
		_isSelected = forSale && selected;
		_saleTag.SetActive( forSale );
		_txtPrice.gameObject.SetActive( forSale );
		_selectFrame.SetActive( _isSelected );
	}

	// cards that are not owned go to the present box
	public void SetItemForPresentBox()
	{
		_presentTag.SetActive( GetCardInfo() != null && GetCardInfo().notOwnedCard );
	}

	public void SetCostInfo( bool show )
	{
		_txtCost.gameObject.SetActive( show );
	}

	public void EnableCollider( bool enable )
	{
		_collider.enabled = enable;
	}

	// x range (local to the list) where the item takes touches
	public void SetScrollBorder( float left, float right )
	{
		_scrollBorderLeft = left;
		_scrollBorderRight = right;
	}

	public bool IsSelected()
	{
		return _isSelected;
	}

	public void SetSelected( bool selected )
	{
		_isSelected = selected;
		_selectFrame.SetActive( selected );
	}

	void Update()
	{
		if( _waitTex ) {
			Texture2D tex = _resourceManager.GetTexture( _texName );
			if( tex != null ) {
				_texCard.mainTexture = tex;
				_waitTex = false;
			}
		}
	}

	private bool IsInScrollBorder()
	{
		// Both borders at zero, their unset value, mean no limit, so any position takes touches.
		if( _scrollBorderLeft == 0f && _scrollBorderRight == 0f ) {
			return true;
		}
		float x = transform.localPosition.x;
		// Checks the item's own local x: with borders -300 and 300, an item at x = 320 ignores
		// taps.
		return x >= _scrollBorderLeft && x <= _scrollBorderRight;
	}

	// touch on the card
	void OnClick()
	{
		// Without a parent the touch is dropped. DontRequireReceiver keeps a parent with no
		// OnCardTap from raising an error.
		if( _parentObj == null || ! IsInScrollBorder() ) {
			return;
		}
		_parentObj.SendMessage( "OnCardTap", this, SendMessageOptions.DontRequireReceiver );
	}

	// info button of the card
	void OnClickInfo()
	{
		if( _parentObj == null || GetCardInfo() == null ) {
			return;
		}
		_parentObj.SendMessage( "OnButtonSelect", this, SendMessageOptions.DontRequireReceiver );
	}
}
