/*
 * Shows one character slot in a crafting selection list: an icon, level, time and an overlay that
 * blocks selection while the character is crafting or in a party. Either Initialize fills the
 * slot. The index-based one first calls the ID-based one, which clears the labels and marks the
 * slot NotExist, and then overrides the mode. An icon that is not loaded yet gets a placeholder,
 * and Update swaps in the real texture once the texture manager can supply it. Taps go to the root
 * object by SendMessage, or open the Lottery sequence when the slot isn't Available.
 */
using UnityEngine;

public class CraftCharaItem : MonoBehaviour {

	[SerializeField]
	UITexture _iconTexture;
	[SerializeField]
	UILabel _timeLabel;
	[SerializeField]
	UILabel _lvLabel;
	[SerializeField]
	GameObject _overlay;
	[SerializeField]
	UILabel _overlayText;
	string _iconName;
	MapTextureManager _textureManager;
	long _idx;
	DisplayMode _displayMode;

	GameObject _rootObject;

	void Start () {
		
	}
	
	void Update () {
		// _iconName stays non-null only while the texture is pending, so clearing it ends the
		// per-frame lookup.
		if( null != _iconName){
			var icon = _textureManager.GetIconTexture( _iconName );
			if( null != icon ){
				_iconTexture.mainTexture = icon;
				_iconName= null;
			}
		}
	}

	public void Initialize( long idx, int time, MapTextureManager textureManager, DisplayMode displayMode, GameObject rootObject )
	{
		CardInfo cardinfo = DataManager.user.player.GetCardInfoByIndex(idx);
		Initialize( cardinfo.ID, textureManager );
		_lvLabel.text = cardinfo.lv.ToString();
		
		_timeLabel.text = time.ToString();

		_displayMode = displayMode;
		_idx = idx;
		_rootObject = rootObject;
		// A NotExist mode passed in shows the overlay but matches no case below, so it keeps the
		// recruit text and leaves the collider enabled.
		if(_displayMode != DisplayMode.Available){
			_overlay.gameObject.SetActive(true);
			switch(_displayMode){
			case DisplayMode.Crafting:
				// Disabling the collider stops the slot from receiving taps while crafting.
				collider.enabled = false;
				daCraftingWeapon weaponInfo = DataManager.craftingInfo.GetWeaponByCraftID(idx);
				string craftHours = weaponInfo.req_fragment.getCurrentCraftTimeInHours().ToString();
				// For example, 8 craft hours with remainingTime 3 gives a second line of "5/8"
				// followed by the hours label.
				string currentProgress = "\n" + (weaponInfo.req_fragment.getCurrentCraftTimeInHours() - weaponInfo.remainingTime) + "/";
				string progressText = currentProgress +  craftHours + Text.Get("Common_Hrs");
				_overlayText.text = NGUIFontColorTag.red + Text.Get("Crafting_InProgress") + "[-]" + progressText;
				break;
			case DisplayMode.InParty:
				collider.enabled = false;
				_overlayText.text = Text.Get("PanelCardList_1002");
				break;
			}
		}else{
			_overlay.gameObject.SetActive(false);
		}
	}
	public void Initialize(int id, MapTextureManager textureManager ){
		_lvLabel.text = string.Empty;
		_timeLabel.text = string.Empty;
		_textureManager = textureManager;
		
		_iconName = textureManager.GetIconTexName(id);
		if(textureManager.IsIconTextureExists(_iconName)){
			_iconTexture.mainTexture = textureManager.GetIconTexture(_iconName);
			_iconName = null;
		}else{
			_iconTexture.mainTexture = textureManager.GetDummyIconTex();
		}
		// This overload leaves _overlay's active state as it was.
		_displayMode = DisplayMode.NotExist;
		_overlayText.text = Text.Get("Crafting_SelectSmith_Recruit");
	}

	void OnCharaSelect()
	{
		// Slots that are still tappable but not Available, such as NotExist, send the player to
		// the Lottery sequence.
		if(_displayMode == DisplayMode.Available){
			_rootObject.SendMessage("OnCharaSelect", _idx );
		}else{
			SequenceManager.ChangeSequence("Lottery");
		}
	}

	void OnButtonSelect()
	{
		_rootObject.SendMessage("OnCharaInfo", _idx);
	}

	public enum DisplayMode
	{
		Available,
		InParty,
		Crafting,
		NotExist
	}

}
