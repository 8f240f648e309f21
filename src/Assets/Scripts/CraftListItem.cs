/*
 * Displays one craftable weapon row: its name, type icon and fragment count against the
 * requirement, plus, while crafting, the assigned character, an animated status text and a
 * progress bar. Initialize fills the row from crafting data and picks the idle, in-progress or
 * ready-to-collect layout from info.status. SetCraftingUI and SetIdleUI switch layouts later.
 * Update swaps in icons that were still loading, advances the hour counter from server time, and
 * starts the fragment animation once enough fragments are held. Button handlers forward the weapon
 * ID, or the object name, to the root object by SendMessage.
 */
using System;
using UnityEngine;

public class CraftListItem : MonoBehaviour {

	#region UI
	[SerializeField] UILabel weaponName;
	[SerializeField] UILabel fragmentAmtTxt;
	[SerializeField] UILabel craftProgressTxt;

	[SerializeField] UITexture charaIcon;
	[SerializeField] UITexture weaponIcon;
	[SerializeField] UITexture fragmentIcon;
	[SerializeField] UITexture btnFragmentIcon;
	[SerializeField] UISprite bgFrame;
	[SerializeField] UISprite weaponTypeIcon;

	[SerializeField] UISprite backgroundSprite;
	[SerializeField] UISprite foregroundSprite;

	[SerializeField] GameObject craftingInfoGroup;
	[SerializeField] GameObject craftingBtnGroup;
	[SerializeField] GameObject collectBtnGroup;

	[SerializeField] GameObject craftingProgressGroup;
	[SerializeField] UILabel craftingText;

	[SerializeField] Collider cancelBtnCollider;
	#endregion

	MapTextureManager _mapTextureManager;
	string _iconName;
	string _charaIconName;
	GameObject _rootObject;
	/// <summary>
	/// Key into the crafting data, used by every weapon lookup in this class.
	/// </summary>
	public int weaponID;
	/// <summary>
	/// Total craft hours for the current job.
	/// </summary>
	int _craftingTime;
	CraftingStatus _status;
	/// <summary>
	/// Whole hours counted so far; the progress bar adds the seconds since _lastCheckedTime on top
	/// of this.
	/// </summary>
	int _craftedTime;
	public WeaponKind _weaponType;
	/// <summary>
	/// Server time of the last whole-hour step; Update's arithmetic treats server time as seconds.
	/// </summary>
	public int _lastCheckedTime;

	void Start () {

	}
	
	void Update () {

		// The weapon card icon is shared by three textures, so one pending name updates all of
		// them once it loads.
		if (_iconName != null) {
			var iconTex = _mapTextureManager.GetIconTexture (_iconName);
			if (iconTex != null) {

				fragmentIcon.enabled = false;
				fragmentIcon.mainTexture = iconTex;
				fragmentIcon.enabled = true;

				weaponIcon.enabled = false;
				weaponIcon.mainTexture = iconTex;
				weaponIcon.enabled = true;

				btnFragmentIcon.enabled = false;
				btnFragmentIcon.mainTexture = iconTex;
				btnFragmentIcon.enabled = true;

				_iconName = null;
			}
		}

		if (_charaIconName != null) {
			var iconTex = _mapTextureManager.GetIconTexture (_charaIconName);
			if (iconTex != null) {
				charaIcon.enabled = false;
				charaIcon.mainTexture = iconTex;
				charaIcon.enabled = true;
				_charaIconName = null;
			}
		}

		if (_status == CraftingStatus.InProgress) {
			string dotString = Text.Get("Crafting_InProgress");
			// Ticks are 100 ns, so dividing by a million gives tenths of a second. The extra /2
			// steps every 0.2 s, and %3 cycles through 0..2.
			long ellipsisCount = ((System.DateTime.Now.Ticks / 1000) / 1000 / 2) % 3;

			// Count 0 gives ".  " and count 2 gives "..."; the space padding keeps the text length
			// fixed.
			for (int i = 0; i < 3; i++) {
				if (i <= ellipsisCount) {
					dotString = dotString + ".";
				}
				else {
					dotString = dotString + ' ';
				}
			}
				
			craftingText.text = dotString;

			int secToHours = 60 * 60;

			int currentTime = DataManager.getServerTime ();
			int craftTimeInSec = _craftingTime * secToHours;
			// Elapsed seconds are the whole hours counted plus the seconds since the last step.
			// For example, 3 of 8 hours plus 1800 s gives (10800+1800)/28800 = 0.4375 of the
			// background width.
			int craftPassedTimeInSec = _craftedTime * secToHours;

			craftPassedTimeInSec += currentTime - _lastCheckedTime;

			float bgWidth = backgroundSprite.transform.localScale.x;
			Vector3 foregroundScale = foregroundSprite.transform.localScale;

			// A zero total leaves the bar empty instead of dividing by zero.
			if (craftTimeInSec > 0) {
				foregroundScale.x = ((float)craftPassedTimeInSec / (float)craftTimeInSec) * bgWidth;
				foregroundSprite.transform.localScale = foregroundScale;
			}
			else {
				foregroundScale.x = 0.0f;
				foregroundSprite.transform.localScale = foregroundScale;
			}



			// After at least an hour, only whole hours are added; 7300 s adds 2. _lastCheckedTime
			// then becomes the current time, so the leftover 100 s is not carried into the next
			// check.
			if (currentTime >= _lastCheckedTime + secToHours) {

				int craftedTimeIncrease = (int)((currentTime - _lastCheckedTime) / secToHours);

				_lastCheckedTime = DataManager.getServerTime ();
				_craftedTime += craftedTimeIncrease;

				// Reaching the total swaps in the collect button and disables cancel, but _status
				// stays InProgress, so this block keeps running.
				if (_craftedTime >= _craftingTime) {
					cancelBtnCollider.enabled = false;
					craftingProgressGroup.SetActive(false);
					collectBtnGroup.SetActive(true);
				}
				else {
					craftProgressTxt.text = _craftedTime + "/" + _craftingTime + " " + Text.Get("Common_Hrs");
				}
			}
		}

		// Runs every frame and only starts the animation; stopping it happens in
		// UpdateFragmentCount.
		int haveFragment = 0;
		daCraftingWeapon workingWeapon = DataManager.craftingInfo.GetWeaponByWeaponID(this.weaponID);

		if(DataManager.user.player.item.ContainsKey(workingWeapon.req_fragment.item_id)){
			haveFragment = DataManager.user.player.item[workingWeapon.req_fragment.item_id];
		}

		if (haveFragment >= workingWeapon.req_fragment.count) {
			if (!fragmentIcon.animation.isPlaying) {
				fragmentIcon.animation.Play ();
			}
		}


	}

	/// <summary>
	/// idx is a card index, used for the character icon. Crafted hours are the current craft time
	/// minus the remaining time; for example, 8 and 5 give "3/8" and a bar at 3/8 of the width.
	/// Resetting _lastCheckedTime makes Update count from now.
	/// </summary>
	public void SetCraftingUI(long idx){
		CardInfo cardinfo = DataManager.user.player.GetCardInfoByIndex( idx );

		craftingBtnGroup.SetActive (false);
		craftingProgressGroup.SetActive (true);
		craftingInfoGroup.SetActive (true);
		collectBtnGroup.SetActive (false);

		daCraftingWeapon workingWeapon = DataManager.craftingInfo.GetWeaponByWeaponID (this.weaponID);
		_craftingTime = workingWeapon.req_fragment.getCurrentCraftTimeInHours ();
		_craftedTime = _craftingTime - workingWeapon.req_fragment.getRemainingTimeInHours ();

		craftProgressTxt.text = _craftedTime + "/" + _craftingTime + " " + Text.Get("Common_Hrs");

		_status = CraftingStatus.InProgress;
		_lastCheckedTime = DataManager.getServerTime ();
		SetCharaIcon (cardinfo.ID);

		float bgWidth = backgroundSprite.transform.localScale.x;
		Vector3 foregroundScale = foregroundSprite.transform.localScale;
		foregroundScale.x = ((float)_craftedTime / (float)_craftingTime) * bgWidth;
		foregroundSprite.transform.localScale = foregroundScale;

		cancelBtnCollider.enabled = true;

	}

	/// <summary>
	/// Refreshes the count after the inventory changes. It is shown in red and stops the animation
	/// when the player is short.
	/// </summary>
	public void UpdateFragmentCount(){
		daCraftingWeapon workingWeapon = DataManager.craftingInfo.GetWeaponByWeaponID(this.weaponID);
		int haveFragment = 0;

		if(DataManager.user.player.item.ContainsKey(workingWeapon.req_fragment.item_id)){
			haveFragment = DataManager.user.player.item[workingWeapon.req_fragment.item_id];
		}

		if (haveFragment < workingWeapon.req_fragment.count) {
			fragmentAmtTxt.text = NGUIFontColorTag.red + haveFragment + "[-]" + "/" + (workingWeapon.req_fragment.count);
			fragmentIcon.animation.Stop ();
		} else {
			fragmentAmtTxt.text = haveFragment + "/" + (workingWeapon.req_fragment.count);
			fragmentIcon.animation.Play ();
		}
	}

	/// <summary>
	/// Switches only the button and info groups and leaves _status unchanged.
	/// </summary>
	public void SetIdleUI(){
		craftingBtnGroup.SetActive (true);
		craftingInfoGroup.SetActive (false);

		int haveFragment = 0;
		daCraftingWeapon workingWeapon = DataManager.craftingInfo.GetWeaponByWeaponID(this.weaponID);

		if(DataManager.user.player.item.ContainsKey(workingWeapon.req_fragment.item_id)){
			haveFragment = DataManager.user.player.item[workingWeapon.req_fragment.item_id];
		}

		if (haveFragment < workingWeapon.req_fragment.count) {
			fragmentAmtTxt.text = NGUIFontColorTag.red + haveFragment + "[-]" + "/" + (workingWeapon.req_fragment.count);
		} else {
			fragmentAmtTxt.text = haveFragment + "/" + (workingWeapon.req_fragment.count);
			fragmentIcon.animation.Play ();
		}
	}

	/// <summary>
	/// The root object receives the weapon ID; UnSelect restores only the frame sprite and sends
	/// nothing.
	/// </summary>
	public void Select(){
		_rootObject.SendMessage("SetWeaponInfo",weaponID);
		bgFrame.spriteName = "main_gui_QuestPanel_02";
	}

	public void UnSelect(){
		bgFrame.spriteName = "main_gui_QuestPanel_01";
	}
	
	/// <summary>
	/// Sets up the row from server crafting data and must run before any handler, since it assigns
	/// _rootObject last.
	/// </summary>
	public void Initialize(daCraftingWeapon info, MapTextureManager mapTextureManager, GameObject rootObject ){

		weaponID = info.weapon_id;

		weaponParameter weaponParam = DataManager.weapon.get(info.weapon_id);
		if(weaponParam != null){
			weaponName.text = weaponParam.name;
		}

		_mapTextureManager = mapTextureManager;

		if(weaponParam != null){
			// The type enum is 1-based in the sprite name, so type 0 becomes "weapon_icon_2_01".
			weaponTypeIcon.spriteName = "weapon_icon_2_0" + ((int)weaponParam.type+1);
			_weaponType = weaponParam.type;
		}

		int weaponCardID = info.weapon_card_id;
		_iconName = _mapTextureManager.GetIconTexName (weaponCardID);
		_mapTextureManager = mapTextureManager;

		// When the icon isn't loaded, _iconName stays set so Update fills it in later. The
		// fallback puts the dummy texture only on weaponIcon and fragmentIcon.
		if(_mapTextureManager.IsIconTextureExists(_iconName)){
			var iconTex = _mapTextureManager.GetIconTexture (_iconName);
			weaponIcon.mainTexture = iconTex;
			fragmentIcon.mainTexture = iconTex;
			btnFragmentIcon.mainTexture = iconTex;
			_iconName = null;
		}else{
			weaponIcon.mainTexture = fragmentIcon.mainTexture = _mapTextureManager.GetDummyIconTex();
		}



		int haveFragment = 0;
		if(DataManager.user.player.item.ContainsKey(info.req_fragment.item_id)){
			haveFragment = DataManager.user.player.item[info.req_fragment.item_id];
		}


		if (haveFragment < info.req_fragment.count) {
			fragmentAmtTxt.text = NGUIFontColorTag.red + haveFragment + "[-]" + "/" + (info.req_fragment.count);
		}
		else {
			fragmentAmtTxt.text = haveFragment + "/" + info.req_fragment.count;
			fragmentIcon.animation.Play ();
		}

		// Status 1 means crafting. A remaining time above zero shows the progress bar; otherwise
		// the job is finished and the collect button appears.
		if (info.status == 1) {
			craftingInfoGroup.SetActive (true);
			craftingBtnGroup.SetActive (false);

			SetCharaIcon (info.req_fragment.card_id);
			if(info.req_fragment.remaining_time > 0) {
				cancelBtnCollider.enabled = true;

				CardInfo cardinfo = DataManager.user.player.GetCardInfoByIndex(info.req_fragment.card_idx);

				_craftingTime = info.req_fragment.getCurrentCraftTimeInHours ();
				_craftedTime = _craftingTime - info.req_fragment.getRemainingTimeInHours ();

				craftProgressTxt.text = _craftedTime + "/" + _craftingTime + " " + Text.Get("Common_Hrs");
				craftingProgressGroup.SetActive (true);
				collectBtnGroup.SetActive (false);

				float bgWidth = backgroundSprite.transform.localScale.x;
				Vector3 foregroundScale = foregroundSprite.transform.localScale;
				foregroundScale.x = ((float)_craftedTime / (float)_craftingTime) * bgWidth;
				foregroundSprite.transform.localScale = foregroundScale;

				_lastCheckedTime = DataManager.getServerTime ();

			}else{
				cancelBtnCollider.enabled = false;
				craftingProgressGroup.SetActive(false);
				collectBtnGroup.SetActive(true);
			}
		} else if (info.status == 0 || info.status == 2) {
			craftingInfoGroup.SetActive (false);
			craftingBtnGroup.SetActive (true);

		}

		// This cast relies on the order of CraftingStatus matching the server values 0, 1 and 2.
		_status = (CraftingStatus)info.status;
		_rootObject = rootObject;
	}

	/// <summary>
	/// Sets the character texture now if it is loaded, or leaves the name for Update to retry each
	/// frame.
	/// </summary>
	private void SetCharaIcon(int id){
		var iconName = _mapTextureManager.GetIconTexName(id);

		if(_mapTextureManager.IsIconTextureExists(iconName)){
			charaIcon.mainTexture = _mapTextureManager.GetIconTexture(iconName);
		}else{
			_charaIconName = iconName;
		}
	}


	void OnSelect(){
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		Select();
	}

	/// <summary>
	/// Sends this GameObject's name rather than weaponID.
	/// </summary>
	void OnCraftClick()
	{
		Select();
		_rootObject.SendMessage("OnCraftClick", name);
	}

	void OnCraftCancel()
	{
		_rootObject.SendMessage("OnCraftCancel", weaponID);
	}

	void OnCollectItem()
	{
		_rootObject.SendMessage("OnCollectItem", weaponID);
	}

	/// <summary>
	/// The order of the values matters because Initialize casts the raw status integer to this
	/// enum.
	/// </summary>
	public enum CraftingStatus
	{
		Ready,
		InProgress,
		Cancelled,
		MAX
	};
}
