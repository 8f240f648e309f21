/*
 * Runs a town crafting panel. Initialize loads the place background and weapon list for an area
 * and town. BringIn and Dismiss play the panel's in and out animations, and Update advances a
 * small state machine that waits for those animations and for the craft effect. The list is
 * rebuilt from DataManager.craftingInfo.weapons whenever the weapon-type filter changes, and
 * choosing a weapon fills the name, three stat gauges, ability button and craft-button state.
 * Handlers reached by name from child objects that are given this GameObject start, cancel,
 * collect or finish crafts through DataManager.accessor, and refresh matching list items when the
 * response arrives; the background texture loads asynchronously, with _isLoadingBG and _bringInBG
 * letting BringIn defer the background tween until it is ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelCrafting : MonoBehaviour
{
	/// <summary>
	/// Panel phases read by Update; Max is set during setup in Initialize and again by DestroyItems
	/// after teardown.
	/// </summary>
	public enum CraftingState
	{
		Init = 0,
		PlayingEffects,
		CheckCraftInfo,
		Update,
		PlayingCraftAnimation,
		Max
	}

	/// <summary>
	/// Filter choices; every value after All equals a weapon type plus one, so weaponParameter.type
	/// 0 matches Blade, and each value is also the index of its label in _filterLabels and in the
	/// drum roll.
	/// </summary>
	public enum CraftingSort
	{
		All = 0,
		Blade,
		Club,
		Spear,
		Bow,
		Magic,
		Holy
	}



	[SerializeField]
	private UITexture		_bgTex;
	[SerializeField]
	private UILabel			_placeName;
	[SerializeField]
	private GameObject		_placeNameBase;
	[SerializeField]
	private NGUIGridClipping _craftListRoot;
	[SerializeField]
	private UITweener		_bgTweener;

	[SerializeField]
	private WeaponInfo		_weaponInfo;
	[SerializeField]
	private UIButton		_craftingButton;

	[SerializeField]
	private UILabel			_weaponName;
	/// <summary>
	/// Each gauge array has three transforms: index 0 is the max bar, 1 the up bar and 2 the
	/// current bar, as SetAtk, SetCritical and SetGuard use them.
	/// </summary>
	[SerializeField]
	private Transform[]		_gageAtk;
	[SerializeField]
	private Transform[]		_gageCritical;
	[SerializeField]
	private Transform[]		_gageGuard;
	/// <summary>
	/// Indexes 0, 1 and 2 hold the attack, critical and guard values.
	/// </summary>
	[SerializeField]
	private UILabel[]		_gageVal			= null;	//! ステータス数値テキスト.
	[SerializeField]
	private GameObject		_nullNoAbility;
	[SerializeField]
	private GameObject		_btnAbility;
	[SerializeField]
	private UILabel			_ablitiyName;

	[SerializeField]
	private GameObject		_drumObject;
	[SerializeField]
	private GameObject		_fadeObject;
	[SerializeField]
	private UILabel			_filterBtnLabel;

	[SerializeField]
	private CharaInfoSub	_subWindow;
	/// <summary>
	/// Polled every frame by Update.
	/// </summary>
	private CraftingState	_state;

	private List<CraftListItem>	_craftItems;
	private DrumRoll		_weaponFilter;

	/// <summary>
	/// Clip Update polls while in PlayingEffects; the out clip's name makes Update tear the panel
	/// down and destroy it once playback ends.
	/// </summary>
	private string			_curAnimName;

	private MapTextureManager	_mapTexManager;
	/// <summary>
	/// True from RequestBGLoad until SetBGTexture receives the loaded texture.
	/// </summary>
	private bool			_isLoadingBG;
	/// <summary>
	/// Set by BringIn when the background tween must wait; SetBGTexture plays the tween and clears
	/// it, and Dismiss clears it so a late load does not bring the background in.
	/// </summary>
	private bool			_bringInBG;
	private int				_areaID;
	private int				_townID;
	private int				_bgID;

	private CraftListItem	_selectedCraft;
	private GameObject		_nullCommonDialog;
	private PanelCommonDialog _commonDialog;
	private PanelBlacksmithSelect _blacksmithSelect;
	private PanelCraftingDialog _craftingDialog;
	private ItemTreasureBox	_treasureBox;
	private daCraftingWeapon _selectedWeapon;
	private CraftingSort	_selectedSort;
	/// <summary>
	/// Seven labels: index 0 for All, then one per weapon type, in CraftingSort order.
	/// </summary>
	private string[]		_filterLabels;

	public ItemDetail		_craftedWeaponDetail;

	private PanelCraftingEffect _craftingEffect;

	private float gagesize  = 12.0f;

	/// <summary>
	/// Horizontal scale per stat point: 13 on iPad, 12 otherwise, so an attack max of 5 gives a bar
	/// x scale of 60 on other devices.
	/// </summary>
	public float _gageSize
	{
		get{
			if(Utility.CheckForIPAD())
				gagesize  = 13.0f;
			else
				gagesize  = 12.0f;
			return gagesize;
		}
	}

	#region MonoBehaviour functions
	/// <summary>
	/// Finds the dialog parent node by name; the child dialogs and the craft effect are all added
	/// under it.
	/// </summary>
	void Start()
	{
		if(_nullCommonDialog == null)
		{
			_nullCommonDialog = GameObject.Find("Null_CommonDialog");
			if(_nullCommonDialog == null) _nullCommonDialog = GameObject.Find("_nullCommonDialog");	// the map scene's dialog node, as the scene stand-in names it
		}
	}

	void Update()
	{
		// The Android back key closes the filter drum only while it is visible.
		if(SequenceManager.IsAndroidBack() && _weaponFilter != null && _weaponFilter.gameObject.activeSelf)
		{
			DismissDrumSelect();
		}

		// The in and out clips share this state; only the out clip leads to destruction, and any
		// other clip hands control back to Update.
		if(_state == CraftingState.PlayingEffects)
		{
			if(_curAnimName == "Craft_Panel_Out_00")
			{
				if(!this.gameObject.animation.IsPlaying(_curAnimName))
				{
					DestroyItems();
					_curAnimName = string.Empty;
					Destroy(this.gameObject);
				}
			}
			else
			{
				if(!this.gameObject.animation.IsPlaying(_curAnimName))
				{
					_state = CraftingState.Update;
				}
			}
		}
		else if(_state == CraftingState.PlayingCraftAnimation)
		{
			// Once the craft effect finishes, it is destroyed and a success dialog is shown;
			// closing that dialog returns the panel to Update.
			if(_craftingEffect != null && _craftingEffect.IsEffectDone())
			{
				Destroy(_craftingEffect.gameObject);
				CreateCommonDialog();
				_commonDialog.SetCommonDialog((res) => {
					{
						_commonDialog.Dismiss(true);
						_state = CraftingState.Update;
					}
				}, PanelCommonDialog.TitleType.None, string.Empty, Text.Get("Crafting_Weapon_Succeeded"), true, false);
			}
		}
	}
	#endregion

	/// <summary>
	/// Hides the fade cover together with the filter drum.
	/// </summary>
	private void DismissDrumSelect()
	{
		_fadeObject.SetActive(false);
		_weaponFilter.Dismiss(false);
	}

	#region Public functions
	public CraftingState GetCurrentState()
	{
		return _state;
	}

	/// <summary>
	/// Must run before BringIn; it needs a GameObject named MapTextureManager in the scene and at
	/// least one entry in DataManager.craftingInfo.weapons.
	/// </summary>
	public void Initialize(int areaID, int townID)
	{
		// the prefab's three gauges (max, up, current) and values
		if(_gageVal.Length == 0)
		{
			// When no value labels are serialized, three child objects are created per gauge, plus
			// three labels, so indexes 0 to 2 exist for the Set methods.
			_gageAtk = System.Array.ConvertAll(new int[3], i => NGUITools.AddChild(gameObject).transform);
			_gageCritical = System.Array.ConvertAll(new int[3], i => NGUITools.AddChild(gameObject).transform);
			_gageGuard = System.Array.ConvertAll(new int[3], i => NGUITools.AddChild(gameObject).transform);
			_gageVal = System.Array.ConvertAll(new int[3], i => NGUITools.AddChild<UILabel>(gameObject));
		}
		if(_mapTexManager == null)
		{
			GameObject managerObj = GameObject.Find("MapTextureManager");
			_mapTexManager = managerObj.GetComponent<MapTextureManager>();
		}
		if(!this.gameObject.activeSelf)
		{
			this.gameObject.SetActive(true);
		}

		// Samples the first frame of the in clip so the panel rests in its starting pose, with the
		// background hidden until BringIn.
		this.gameObject.animation.Stop();
		AnimationClip clip = this.gameObject.animation.GetClip("Craft_Panel_In_00");
		this.gameObject.SampleAnimation(clip, 0.0f);
		_bgTweener.gameObject.SetActive(false);

		// Max covers the setup steps below; the state becomes Update before the list is built.
		_state = CraftingState.Max;

		_selectedSort = CraftingSort.All;

		daPlaceInfo place = null;
		_areaID = areaID;
		_townID = townID;
		{
			var areaInfo = DataManager.map.getAreaInfo(areaID);
			place = areaInfo.getPlace(townID);
			_bgID = place.bg;
		}
		RequestBGLoad();
		_placeName.text = place.name;

		_state = CraftingState.Update;

		CreateCraftList();
		// With the All filter just set, list row 0 and weapons[0] are the same weapon, so the info
		// pane matches the row that CreateCraftList selected.
		SetWeaponInfo(DataManager.craftingInfo.weapons[0].weapon_id);

		// Builds the All label followed by six labels from consecutive keys starting at
		// CharaInfo_963, one per weapon type.
		List<string> filterLabels = new List<string>(6) { Text.Get("PanelCharacter_1081") };
		for(int i = 0; i < 6; i++)
		{
			filterLabels.Add(Text.Get("CharaInfo_" + (963 + i)));
		}
		_filterLabels = filterLabels.ToArray();
		_filterBtnLabel.text = filterLabels[0];
	}

	/// <summary>
	/// With animate false the clip is sampled at its end, so Update finds it not playing and
	/// returns to Update on the next frame.
	/// </summary>
	public void BringIn(bool animate)
	{
		this.gameObject.SetActive(true);

		_curAnimName = "Craft_Panel_In_00";

		if(animate)
		{
			this.gameObject.animation.Play(_curAnimName);
		}
		else
		{
			this.gameObject.animation.Stop();
			AnimationClip clip = this.gameObject.animation.GetClip(_curAnimName);
			this.gameObject.SampleAnimation(clip, clip.length);
		}

		// The background tween is rewound and either played now or, while the texture is still
		// loading, left to SetBGTexture through _bringInBG.
		_bgTweener.Reset();

		if(_isLoadingBG)
		{
			// wait until BG image loading
			_bgTweener.gameObject.SetActive(false);
			_bringInBG = true;
		}
		else
		{
			// bring in BG
			_bgTweener.gameObject.SetActive(true);
			_bgTweener.Play(true);
			_bringInBG = false;
		}

		_state = CraftingState.PlayingEffects;
	}

	/// <summary>
	/// With animate true, Update performs the teardown and destroys the GameObject when the out
	/// clip ends; with animate false, DestroyItems only deactivates the panel and leaves it in
	/// place for reuse.
	/// </summary>
	public void Dismiss(bool animate)
	{
		_bringInBG = false;
		if(animate)
		{
			_curAnimName = "Craft_Panel_Out_00";
			this.gameObject.animation.Play(_curAnimName);
			_state = CraftingState.PlayingEffects;
		}
		else
		{
			DestroyItems();
			_curAnimName = string.Empty;
		}
	}
	#endregion

	#region Private functions
	/// <summary>
	/// Background id 50 is used when the place has no bg info, so bg id 7 loads TownBG_7. If that
	/// texture is already assigned it is re-enabled without a new load.
	/// </summary>
	private void RequestBGLoad()
	{
		var bglInfo = DataManager.map.getBgInfo(_bgID);
		int backgroundID = (bglInfo == null) ? 50 : bglInfo.id;
		string texName = "TownBG_" + backgroundID;
		if(_bgTex.mainTexture != null && _bgTex.mainTexture.name == texName)
		{
			_bgTex.enabled = true;
			_isLoadingBG = false;
			return;
		}

		_bgTex.enabled = false;
		_bgTex.mainTexture = null;
		_mapTexManager.LoadTownBGTex(texName);
		_isLoadingBG = true;
		// Started by name so that StopCoroutine("LoadBGTexture") in DestroyItems can stop it.
		StartCoroutine("LoadBGTexture");
	}

	/// <summary>
	/// Hides or shows the place-name label and its base together.
	/// </summary>
	public void HidePlaceName(bool hide)
	{
		_placeNameBase.SetActive(!hide);
		_placeName.gameObject.SetActive(!hide);
	}

	/// <summary>
	/// Destroys and rebuilds every row for the current _selectedSort, collects the card ids they
	/// show, and then asks the texture manager to build their icons.
	/// </summary>
	private void CreateCraftList()
	{
		List<int> cardIDs = new List<int>();

		if(_craftItems == null)
		{
			_craftItems = new List<CraftListItem>();
		}
		else
		{
			foreach(CraftListItem item in _craftItems)
			{
				// DestroyImmediate removes old rows at once, because Destroy would leave them in
				// the hierarchy until frame end while the grid is reset and refilled.
				DestroyImmediate(item.gameObject);
			}
			_craftItems.Clear();
			_craftListRoot.Reset();
		}

		int itemCount = 0;
		foreach(daCraftingWeapon weapon in DataManager.craftingInfo.weapons)
		{
			if(_selectedSort != CraftingSort.All)
			{
				weaponParameter param = DataManager.weapon.get(weapon.weapon_id);
				// Weapons with no parameter entry are left out whenever a specific type is
				// selected.
				if(param == null || (CraftingSort)(param.type + 1) != _selectedSort)
				{
					continue;
				}
			}
			GameObject go = NGUITools.AddChild(_craftListRoot.gameObject, Resources.Load("2D/Prefab/Crafting/CraftListItem") as GameObject);
			// The names carry two-digit indexes that follow _craftItems order (the fourth row
			// added is CraftListItem_03), and OnCraftClick turns the name's trailing digits back
			// into a _craftItems index.
			go.name = string.Format("CraftListItem_{0:D2}", itemCount++);
			CraftListItem listItem = go.GetComponent<CraftListItem>();
			listItem.Initialize(weapon, _mapTexManager, this.gameObject);
			_craftItems.Add(listItem);

			// Icons are needed for the weapon card, for the fragment card when its id is nonzero,
			// and for each required card; repeated ids are passed along unchanged.
			cardIDs.Add(weapon.weapon_card_id);

			if(weapon.req_fragment.card_id != 0)
			{
				cardIDs.Add(weapon.req_fragment.card_id);
			}

			foreach(int cardID in weapon.req_card_list)
			{
				cardIDs.Add(cardID);
			}
		}

		_mapTexManager.CreateIconTextures(cardIDs, null);
		_craftListRoot.Initialize(true);
		if(_craftItems.Count > 0)
		{
			_craftItems[0].Select();
		}
	}

	/// <summary>
	/// Shows the weapon's max stats with the current bars at zero and updates the ability button.
	/// It unselects the other visible rows and enables crafting only when the player owns enough of
	/// the required fragment item.
	/// </summary>
	private void SetWeaponInfo(int weaponID)
	{
		weaponParameter weaponParam = DataManager.weapon.get(weaponID);
		if(weaponParam == null) return;

		_weaponName.text = weaponParam.name;
		SetAtk(weaponParam.attackMax, 0);
		SetCritical(weaponParam.criticalMax, 0);
		SetGuard(weaponParam.guardMax, 0);

		int skillID = weaponParam.skill;
		skillParameter param = DataManager.skill.get(skillID);
		// An ability is shown only for a positive skill id whose entry exists, is not of the
		// PLAYER type, and has a name that is not empty once literal \n sequences are removed.
		if(skillID > 0 && param != null && param.ability != skillParameter.AbilityType.PLAYER)
		{
			string spEffect = param.name.Replace("\\n", string.Empty);
			if(spEffect.Length == 0)
			{
				_btnAbility.SetActive(false);
				_nullNoAbility.SetActive(true);
			}
			else
			{
				SetSpEffect(spEffect);
				// The button is renamed with a four-digit skill id, so skill 12 gives
				// 3_Ability_0012_T.
				_btnAbility.gameObject.name = string.Format("3_Ability_{0:D4}_T", skillID);
				_subWindow.InitAbilityDetail(param, null, true);
			}
		}
		else
		{
			_btnAbility.SetActive(false);
			_nullNoAbility.SetActive(true);
		}

		foreach(CraftListItem item in _craftItems)
		{
			if(item.gameObject.activeSelf && item.weaponID != weaponID)
				item.SendMessage("UnSelect");
		}

		_selectedWeapon = DataManager.craftingInfo.GetWeaponByWeaponID(weaponID);
		int itemAmount = 0;
		// A missing item key counts as zero owned; for example, owning 3 when 5 are required
		// disables the button.
		if(DataManager.user.player.item.ContainsKey(_selectedWeapon.req_fragment.item_id))
		{
			itemAmount = DataManager.user.player.item[_selectedWeapon.req_fragment.item_id];
		}
		_craftingButton.isEnabled = (itemAmount < _selectedWeapon.req_fragment.count) ? false : true;

		if(_subWindow.IsWindowOpen()) _subWindow.Toggle();
	}

	/// <summary>
	/// Stops the background load, destroys the rows, clears the texture and selection, deactivates
	/// the panel and marks the state Max.
	/// </summary>
	private void DestroyItems()
	{
		StopCoroutine("LoadBGTexture");

		foreach(CraftListItem item in _craftItems)
		{
			Destroy(item.gameObject);
		}
		_craftItems.Clear();

		if(_bgTex != null)
		{
			_bgTex.mainTexture = null;
		}

		_areaID = -1;
		_townID = -1;
		_selectedCraft = null;

		this.gameObject.SetActive(false);
		_state = CraftingState.Max;
	}

	/// <summary>
	/// Polls the texture manager once per frame until it returns a texture, then applies it.
	/// </summary>
	private IEnumerator LoadBGTexture()
	{
		Texture2D tex = null;
		while(tex == null)
		{
			tex = _mapTexManager.GetTownBGTex();
			yield return null;
		}
		SetBGTexture(tex);
		yield return null;
	}

	/// <summary>
	/// Applies the texture with the per-background scale and offset from the bg info when it
	/// exists, and then plays any background tween that BringIn deferred.
	/// </summary>
	private void SetBGTexture(Texture2D tex)
	{
		_bgTex.mainTexture = tex;
		_bgTex.color = Color.white;
		_bgTex.enabled = true;

		daPlaceBGInfo data = DataManager.map.getBgInfo(_bgID);
		if(data != null)
		{
			_bgTex.transform.localScale = new Vector3(data.x, data.y, 1.0f);
			Vector3 pos = _bgTex.transform.localPosition;
			pos.x = data.ofs_x;
			pos.y = data.ofs_y;
			_bgTex.transform.localPosition = pos;
		}

		_isLoadingBG = false;
		if(_bringInBG)
		{
			_bgTweener.gameObject.SetActive(true);
			_bgTweener.Play(true);
			_bringInBG = false;
		}
	}

	/// <summary>
	/// Overwrites the global crafting info with two identical weapon entries.
	/// </summary>
	private void SetDummyData()
	{
		DataManager.craftingInfo = new daCraftingInfo();
		daCraftingWeapon[] weapons = new daCraftingWeapon[2];
		{
			for(int i = 0; i < 2; i++)
			{
				weapons[i] = new daCraftingWeapon();
				weapons[i].req_fragment = new daCraftingInfoReq();
				weapons[i].req_fragment.status = 0;
				weapons[i].req_fragment.item_id = 96034;		// カード「進化の謎」
				weapons[i].req_fragment.remaining_time = 0;
				weapons[i].req_card_list = new int[] { 40 };	// 進化の謎
				weapons[i].weapon_id = 101;						// スラッシュダガー（武器パラメータ）
			}
		}
		DataManager.craftingInfo.weapons = weapons;
	}

	/// <summary>
	/// The max bar spans gageSize times valMax (valMax 8 gives 96 on non-iPad devices), the up bar
	/// is collapsed to zero scale, and the current bar spans gageSize times curVal.
	/// </summary>
	private void SetAtk(int valMax, int curVal)
	{
		var s = _gageAtk[0].localScale;
		s.x = _gageSize * valMax;
		_gageAtk[0].localScale = s;

		_gageAtk[1].localScale = Vector3.zero;

		s = _gageAtk[2].localScale;
		s.x = _gageSize * curVal;
		_gageAtk[2].localScale = s;

		_gageVal[0].text = valMax.ToString();
	}

	/// <summary>
	/// Same layout as SetAtk, for the critical gauge and value label 1.
	/// </summary>
	private void SetCritical(int valMax, int curVal)
	{
		var s = _gageCritical[0].localScale;
		s.x = _gageSize * valMax;
		_gageCritical[0].localScale = s;

		_gageCritical[1].localScale = Vector3.zero;

		s = _gageCritical[2].localScale;
		s.x = _gageSize * curVal;
		_gageCritical[2].localScale = s;

		_gageVal[1].text = valMax.ToString();
	}

	/// <summary>
	/// Same layout as SetAtk, for the guard gauge and value label 2.
	/// </summary>
	private void SetGuard(int valMax, int curVal)
	{
		var s = _gageGuard[0].localScale;
		s.x = _gageSize * valMax;
		_gageGuard[0].localScale = s;

		_gageGuard[1].localScale = Vector3.zero;

		s = _gageGuard[2].localScale;
		s.x = _gageSize * curVal;
		_gageGuard[2].localScale = s;

		_gageVal[2].text = valMax.ToString();
	}

	/// <summary>
	/// Shows the ability button in place of the no-ability node and sets the label's x scale.
	/// </summary>
	private void SetSpEffect(string name)
	{
		_btnAbility.SetActive(true);
		_nullNoAbility.SetActive(false);

		_ablitiyName.text = name;
		var s = _ablitiyName.transform.localScale;
		if(name.Length > 9)
		{
			s.x = 25.0f;
		}
		else
		{
			s.x = 25.0f;
		}
		_ablitiyName.transform.localScale = s;
	}

	/// <summary>
	/// Creates the shared common dialog under the dialog parent node when none exists.
	/// </summary>
	private void CreateCommonDialog()
	{
		DebugUtils.Assert(_commonDialog == null, "CommonDialog is already showing");
		
		if(_nullCommonDialog == null)
		{
			_nullCommonDialog = GameObject.Find("Null_CommonDialog");
		}
		if(_commonDialog == null)
		{
			GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			_commonDialog = obj.GetComponent<PanelCommonDialog>();
		}
	}
	#endregion

	#region Callback functions
	/// <summary>
	/// Reads the list index from the digits after the last underscore of the object name; int.Parse
	/// throws if that suffix is not numeric. The blacksmith-select window is created only while
	/// _blacksmithSelect is null.
	/// </summary>
	private void OnCraftClick(string objectName)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		int pos = objectName.LastIndexOf('_');
		string index = objectName.Substring(pos + 1);
		int listIndex = int.Parse(index);
		int weaponID = _craftItems[listIndex].weaponID;

		//選択したキャラクターを元に制作を開始.

		if(_blacksmithSelect == null)
		{
			GameObject parentWindow = NGUITools.AddChild(_nullCommonDialog.gameObject, Resources.Load("2D/Prefab/Crafting/Panel_BlacksmithSelect") as GameObject);
			parentWindow.transform.localPosition = new Vector3(0, 0, -15);
			if (parentWindow != null) 
			{
				_blacksmithSelect = parentWindow.GetComponent<PanelBlacksmithSelect>();
				_blacksmithSelect.Initialize(_mapTexManager, weaponID, this.gameObject);
				_blacksmithSelect.BringIn();
				if(_subWindow.IsWindowOpen()) _subWindow.Toggle();
			}
		}
	}

	/// <summary>
	/// Opens the crafting dialog in cancel mode with both counts at zero. On confirm, it asks the
	/// server to cancel the fragment craft and, when the response arrives, returns the matching
	/// rows to their idle look.
	/// </summary>
	private void OnCraftCancel(int weaponID)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		if(_craftingDialog == null)
		{
			GameObject parentWindow = NGUITools.AddChild(_nullCommonDialog.gameObject, Resources.Load("2D/Prefab/Crafting/Panel_CraftDialog") as GameObject);
			parentWindow.transform.localPosition = new Vector3(0, 0, -15);
			_craftingDialog = parentWindow.GetComponent<PanelCraftingDialog>();
		}
		if (_subWindow.IsWindowOpen()) _subWindow.Toggle();
		_craftingDialog.Initialize(weaponID, 0, 0, _mapTexManager, false,
		                           (result) => {
			int requiredItem = DataManager.craftingInfo.GetWeaponByWeaponID(weaponID).req_fragment.item_id;
			if(result)
			{
				SequenceManager.ShowProgressIcon(true);
				DataManager.accessor.CancelShardCraft(new System.Action<DP_RESULT>((res) => {
					foreach(CraftListItem item in _craftItems)
					{
						if(item.weaponID == weaponID)
						{
							item.SetIdleUI();
						}
					}
					SequenceManager.ShowProgressIcon(false);
				}), requiredItem);
			}
		});
	}

	/// <summary>
	/// Sends the collect request for the weapon's fragment item and resets the matching rows to
	/// idle when the response arrives.
	/// </summary>
	private void OnCollectItem(int weaponID)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		int requiredItem = DataManager.craftingInfo.GetWeaponByWeaponID(weaponID).req_fragment.item_id;
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.CollectCraftedShard(new System.Action<DP_RESULT>((result) => {
			foreach(CraftListItem item in _craftItems)
			{
				if(item.weaponID == weaponID)
				{
					item.SetIdleUI();
				}
			}
			SequenceManager.ShowProgressIcon(false);
		}), requiredItem);
	}

	/// <summary>
	/// idx is the chosen character; the weapon comes from the blacksmith-select window, so that
	/// window must already exist. Matching rows show the crafting state for that character.
	/// </summary>
	private void OnCharaSelect(long idx)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		int weaponID = _blacksmithSelect._assignedWeapon;
		int requiredItem = DataManager.craftingInfo.GetWeaponByWeaponID(weaponID).req_fragment.item_id;
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.StartCraftShard(new System.Action<DP_RESULT>((result) => {
			foreach(CraftListItem item in _craftItems)
			{
				if(item.weaponID == weaponID)
				{
					item.SetCraftingUI(idx);
				}
			}
			SequenceManager.ShowProgressIcon(false);
		}), idx, requiredItem);
	}

	/// <summary>
	/// Opens the crafting dialog in finish mode with the owned and required fragment counts. On
	/// confirm, it crafts the weapon, refreshes the rows and the craft button, and spawns the card
	/// effect, and PlayingCraftAnimation makes Update show the success dialog when that effect
	/// ends.
	/// </summary>
	private void OnCraftWeapon()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		if(_craftingDialog == null)
		{
			GameObject parentWindow = NGUITools.AddChild(_nullCommonDialog.gameObject, Resources.Load("2D/Prefab/Crafting/Panel_CraftDialog") as GameObject);
			parentWindow.transform.localPosition = new Vector3(0, 0, -15);
			_craftingDialog = parentWindow.GetComponent<PanelCraftingDialog>();
		}
		if(_subWindow.IsWindowOpen()) _subWindow.Toggle();

		_craftingDialog.Initialize(_selectedWeapon.weapon_id, DataManager.user.player.item[_selectedWeapon.req_fragment.item_id],
									_selectedWeapon.req_fragment.count, _mapTexManager, true, (result) => {
										if(result)
										{
											SequenceManager.ShowProgressIcon(true);
											DataManager.accessor.CraftWeapon(new System.Action<DP_RESULT>((res) => {
												foreach(CraftListItem item in _craftItems)
												{
													if(item.weaponID == _selectedWeapon.weapon_id)
													{
														item.UpdateFragmentCount();
													}
													_craftingButton.isEnabled = DataManager.user.player.item[_selectedWeapon.req_fragment.item_id] >= _selectedWeapon.req_fragment.count;
												}

												if(_craftingEffect == null)
												{
													GameObject effObj = NGUITools.AddChild(_nullCommonDialog.gameObject, Resources.Load("2D/Prefab/Crafting/Panel_CardCraft") as GameObject);
													effObj.transform.localPosition = new Vector3(0, 0, -15);
													_craftingEffect = effObj.GetComponent<PanelCraftingEffect>();
												}
												_craftingEffect.Initialize(_selectedWeapon.weapon_card_id, _mapTexManager);
												_state = CraftingState.PlayingCraftAnimation;

												SequenceManager.ShowProgressIcon(false);
											}), _selectedWeapon.weapon_id);
										}
									});
	}

	/// <summary>
	/// Opens a web view of the craft page; the null check in the callback relies on Unity's ==
	/// reporting a destroyed panel as null.
	/// </summary>
	private void OnCraftInfo()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		//WebViewでクラフトページを表示.
		GameObject webObj = Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web")) as GameObject;
		webObj.name = "Panel_Web";
		if(_subWindow.IsWindowOpen()) _subWindow.Toggle();

		PanelWebDialog webDialog = webObj.GetComponent<PanelWebDialog>();
		webDialog.SetWebViewDialog((sel) => {
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null)
			{
				return;
			}

			webDialog.Dismiss(true);
		}, Text.Get(string.Empty), DataManager.accessor.getWebURL("web/craft"));
	}

	/// <summary>
	/// Activates rows whose weapon type plus one equals _display, where 0 shows every row, and then
	/// re-lays out the grid.
	/// </summary>
	private void FilterDisplay(int _display)
	{
		foreach (CraftListItem item in _craftItems)
		{
			if (_display == 0 || _display == ((int)item._weaponType + 1))
				item.gameObject.SetActive(true);
			else
				item.gameObject.SetActive(false);
		}
		_craftListRoot.Initialize(true);
	}

	/// <summary>
	/// The drum index maps straight to CraftingSort, and the list is rebuilt only when the choice
	/// changes.
	/// </summary>
	private void OnFilter(DrumRollItem selectedItem)
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		CraftingSort display = (CraftingSort)selectedItem.GetIndex();
		_weaponFilter.Dismiss(false);
		if(display != _selectedSort)
		{
			_selectedSort = (CraftingSort)display;
			CreateCraftList();
		}
		_fadeObject.SetActive(false);
		_filterBtnLabel.text = _filterLabels[(int)_selectedSort];
	}

	/// <summary>
	/// Copies the filter labels and wraps the current choice in a red NGUI color tag, closed by
	/// [-]. The drum is created on first use and has its texts rewritten on later opens, so the
	/// highlight follows the selection.
	/// </summary>
	private void OnSort()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		List<string> drumItems = new List<string>();
		drumItems.AddRange(_filterLabels);

		for(int i = 0; i < drumItems.Count; i++)
		{
			if(i == (int)_selectedSort)
			{
				string label = drumItems[i];
				drumItems[i] = NGUIFontColorTag.red + label + "[-]";
			}
		}

		if(_subWindow.IsWindowOpen()) _subWindow.Toggle();
		if(_weaponFilter == null)
		{
			GameObject drum = NGUITools.AddChild(_drumObject, Resources.Load("2D/Prefab/Common/Panel_DrumRoll") as GameObject);
			_weaponFilter = drum.GetComponent<DrumRoll>();
			_weaponFilter.Initialize(drumItems, 0, this.gameObject, "OnFilter");
		}
		else
		{
			for(int i = 0; i < drumItems.Count; i++)
			{
				_weaponFilter.SetItemText(i, drumItems[i]);
			}
		}
		_fadeObject.SetActive(true);
		_weaponFilter.BringIn();
	}

	/// <summary>
	/// Opens or closes the ability detail window.
	/// </summary>
	private void OnSkillSelect()
	{
		_subWindow.Toggle();
	}
	#endregion
}
