/*
 * Shows one card slot. SetCardInfo fills the name, level and party tag and queues the icon load;
 * Update then polls AssetBundleManager each frame until the texture arrives and shows it.
 * DisableItem empties the slot and hides both notices; Awake calls it so the slot starts empty.
 * SetWeponUpNotice sets the notice text and may open a one-time guide, and only one guide opens at
 * a time.
 */
using UnityEngine;

// The base card of the compose screen, with the limit-break and weapon-up notices.
public class ComposeBase : MonoBehaviour
{
	public UITexture	_texCard;
	public UILabel		_txtName;
	public UILabel		_txtLv;
	public GameObject	_partyTag;
	public UILabel		_txtPartyTag;
	public GameObject	_nullEmpty;
	public GameObject	_nullLimitBreakNotice;
	public GameObject	_nullWeaponUpNotice;
	public UILabel		_txtWeaponUp;

	private CardInfo	_cardInfo;
	private string		_texName = string.Empty;
	private bool		_waitTex;
	private bool		_isShowingFirstDesc;

	void Awake()
	{
		DisableItem();
	}

	public void SetCardInfo( CardInfo card, PartyManager.CharacterType partyType, int partyIdx )
	{
		_cardInfo = card;
		_nullEmpty.SetActive( false );
		// The name stays empty when the character data has no entry for this ID.
		_txtName.text = ( DataManager.chara.get( card.ID ) != null ) ? DataManager.chara.get( card.ID ).name : string.Empty;
		_txtLv.text = "Lv" + card.lv + "/" + card.maxlv_now;

		// The tag shows only for Party or Sub with an index of zero or more, so Sub with index -1
		// hides it.
		bool inParty = ( partyType == PartyManager.CharacterType.Party || partyType == PartyManager.CharacterType.Sub ) && partyIdx >= 0;
		_partyTag.SetActive( inParty );
		if( inParty ) {
			_txtPartyTag.text = ( partyType == PartyManager.CharacterType.Party ) ? Text.Get( "Common_Party" ) : Text.Get( "Common_Sub" );
		}

		// The ID is padded to five digits, so ID 42 gives cha_2d_icon_00042.
		_texName = string.Format( "cha_2d_icon_{0:D5}", card.ID );
		AssetBundleManager.Get().LoadRequest( typeof(Texture2D), "Bundle/Card_Icon", _texName );
		_waitTex = true;
		// The old texture stays assigned, so hiding the widget keeps the previous card's icon from
		// showing until Update swaps it.
		_texCard.enabled = false;
	}

	public CardInfo GetCardInfo()
	{
		return _cardInfo;
	}

	// no base card
	public void DisableItem()
	{
		_cardInfo = null;
		// Clearing the wait stops Update from showing a texture that arrives later for the old
		// card.
		_waitTex = false;
		_texCard.mainTexture = null;
		_texCard.enabled = false;
		_txtName.text = string.Empty;
		_txtLv.text = string.Empty;
		_partyTag.SetActive( false );
		_nullEmpty.SetActive( true );
		SetLimitBreakNotice( false );
		SetWeponUpNotice( false, false, 0f );
	}

	public void SetLimitBreakNotice( bool show )
	{
		_nullLimitBreakNotice.SetActive( show );
	}

	// evolve: the weapon evolves, reinforce: it is reinforced with successRate (0..1)
	public void SetWeponUpNotice( bool evolve, bool reinforce, float successRate )
	{
		_nullWeaponUpNotice.SetActive( evolve || reinforce );
		if( evolve ) {
			_txtWeaponUp.text = Text.Get( "ComposeBase_WeaponEvolve" );
			ShowFirstDesc( eFirstDescID.WEAPON_EVOLVE, USER_FLAGS.READ_WEAPON_EVOLVE );
		}
		else if( reinforce ) {
			// A successRate of 0.834 shows as 83%.
			_txtWeaponUp.text = Text.Get( "ComposeBase_WeaponReinforce" ) + " " + Mathf.RoundToInt( successRate * 100f ) + "%";
			ShowFirstDesc( eFirstDescID.WEAPON_REINFORCE, USER_FLAGS.READ_WEAPON_REINFORCE );
		}
		else {
			_txtWeaponUp.text = string.Empty;
		}
	}

	// the first time, the rule is explained
	private void ShowFirstDesc( eFirstDescID id, USER_FLAGS flag )
	{
		if( _isShowingFirstDesc || DataManager.user.player.CheckClientFlag( flag ) ) {
			return;
		}
		_isShowingFirstDesc = true;
		FirstDesc.ShowFirstDesc( delegate() {
			// The guide may close after this component is destroyed, and Unity's null check skips
			// the write then.
			if( this != null ) {
				_isShowingFirstDesc = false;
			}
		}, id, gameObject, true );
	}

	public bool IsShowingFirstDesc()
	{
		return _isShowingFirstDesc;
	}

	void Update()
	{
		if( _waitTex ) {
			// GetObject returns null while the request is pending, so the poll repeats every
			// frame.
			Texture2D tex = AssetBundleManager.Get().GetObject( typeof(Texture2D), _texName ) as Texture2D;
			if( tex != null ) {
				_texCard.mainTexture = tex;
				_texCard.enabled = true;
				_waitTex = false;
			}
		}
	}
}
