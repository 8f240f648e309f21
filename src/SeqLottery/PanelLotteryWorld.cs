/*
 * Sets up one world page of the lottery selector under PanelSelectBar: a banner, a side tab and a
 * grid of bar icons, one per gacha place in that world. Init finds named children, wires the tab
 * and icons to send OnClickTab and OnClickBar to the owning PanelSelectBar, and requests the
 * banner texture, which Update polls for until it loads. MakeIcons decides whether the world is
 * enabled, so Init calls it before setting the name labels and tab colours that depend on that
 * flag. PanelSelectBar drives ActivatePanel and ActivateBarCursor to bring this page forward and
 * place its cursor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelLotteryWorld : MonoBehaviour
{
	private UITexture _bannerTex;

	private bool _bInitDone;

	private bool _bBannerDone;

	private bool _bEnableWorld;

	private string _bannerTexName;

	private PanelSelectBar _panelSelectBar;

	private UISprite _spriteCursor;

	private GameObject _goTab;

	private GameObject[] _iconBarArr;

	/// <summary>
	/// Readable only inside this class; Init sets it and it fixes the tab's vertical position.
	/// </summary>
	public int _Index { private get; set; }

	public void ActivatePanel(bool b)
	{
		// The active page moves to z -1 and its tab to z -2, in front of inactive pages at 0; the
		// active tab also shifts from x -200 to -230.
		GameObject goPanel = FindGameObjectInChildren("Null_Panel");
		Transform panelTransform = goPanel.transform;
		Vector3 localPosition = panelTransform.localPosition;
		localPosition.z = ((!b) ? 0f : (-1f));
		panelTransform.localPosition = localPosition;
		Transform tabTransform = _goTab.transform;
		localPosition = tabTransform.localPosition;
		localPosition.x = ((!b) ? (-200) : (-230));
		localPosition.z = ((!b) ? 0f : (-2f));
		tabTransform.localPosition = localPosition;
	}

	public void ActivateBarCursor(int areaid, int placeid)
	{
		// The cursor stays hidden unless an icon matches both IDs, then moves to the first match.
		_spriteCursor.enabled = false;
		GameObject[] iconBarArr = _iconBarArr;
		foreach (GameObject goIcon in iconBarArr)
		{
			BarIconInfo barIconInfo = goIcon.GetComponent<BarIconInfo>();
			if (barIconInfo._areaID == areaid && barIconInfo._placeID == placeid)
			{
				_spriteCursor.enabled = true;
				_spriteCursor.cachedTransform.localPosition = goIcon.transform.localPosition;
				break;
			}
		}
	}

	public void Init(int idx, daWorldInfo worldInfo, PanelSelectBar panelSelectBar)
	{
		_Index = idx;
		// Set before MakeIcons, which aims the icons' button messages at this bar.
		_panelSelectBar = panelSelectBar;
		// World 3 gives "Home_BannerPic_03".
		_bannerTexName = string.Format("Home_BannerPic_{0:D2}", worldInfo.id);
		_bannerTex = FindGameObjectInChildren("Banner").GetComponent<UITexture>();
		Texture2D mainTexture = Resources.Load("2D/Texture/Common/banner_Blank") as Texture2D;
		_bannerTex.mainTexture = mainTexture;
		// The blank banner shows until Update finds the bundle texture.
		_bannerTex.MarkAsChangedLite();
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/HomeSelect", _bannerTexName);
		_spriteCursor = FindGameObjectInChildren("Cursor").GetComponent<UISprite>();
		GameObject goTab = FindGameObjectInChildren("Tab");
		_goTab = goTab;
		WorldTabInfo worldTabInfo = goTab.GetComponent<WorldTabInfo>();
		worldTabInfo._Index = idx;
		UIButtonMessage buttonMessage = goTab.GetComponent<UIButtonMessage>();
		buttonMessage.target = panelSelectBar.gameObject;
		buttonMessage.functionName = "OnClickTab";
		UISprite sprite = FindGameObjectInChildren("Plate").GetComponent<UISprite>();
		// Index 0 gives "01", used for both the plate and the tab sprite names.
		string tabNo = (idx + 1).ToString("d2");
		sprite.spriteName = "main_gui_Box_" + tabNo;
		sprite = FindGameObjectInChildren("Background", goTab).GetComponent<UISprite>();
		sprite.spriteName = "main_gui_tag_" + tabNo;
		MakeIcons(worldInfo.id);
		UILabel nameLabel = FindGameObjectInChildren("Label").GetComponent<UILabel>();
		// Worlds with no enabled place show "???" as their name.
		nameLabel.text = ((!_bEnableWorld) ? "???" : worldInfo.name);
		nameLabel = FindGameObjectInChildren("Label_shadow").GetComponent<UILabel>();
		nameLabel.text = ((!_bEnableWorld) ? "???" : worldInfo.name);
		GameObject goTabButton = FindGameObjectInChildren("Tab", base.gameObject);
		Vector3 localPosition = goTabButton.transform.localPosition;
		// Tabs stack downward 80 apart: index 0 sits at y 140, index 2 at y -20.
		localPosition.y = 140 - _Index * 80;
		goTabButton.transform.localPosition = localPosition;
		UIButton tabButton = goTabButton.GetComponent<UIButton>();
		tabButton.isEnabled = _bEnableWorld;
		UILabel tabLabel = FindGameObjectInChildren("Label", goTabButton).GetComponent<UILabel>();
		UISprite sprite01 = FindGameObjectInChildren("01", goTabButton).GetComponent<UISprite>();
		UISprite sprite02 = FindGameObjectInChildren("02", goTabButton).GetComponent<UISprite>();
		// A disabled world draws its tab label and sprites in the button's disabled colour.
		Color color = ((!_bEnableWorld) ? tabButton.disabledColor : tabButton.defaultColor);
		tabLabel.color = color;
		sprite01.color = color;
		sprite02.color = color;
		_bInitDone = true;
	}

	private void MakeIcons(int worldID)
	{
		UnityEngine.Object original = Resources.Load("2D/Prefab/Lottery/btnBarIcon");
		int colNum = 4;
		int intervalX = 120;
		int intervalY = 128;
		float startX = 0f;
		float startY = 0f;
		daAreaInfo[] areas = DataManager.map.getAreas();
		// Only places in this world with gacha above 0 get an icon, sorted by ascending gacha
		// value.
		List<daPlaceInfo> gachaPlaces = new List<daPlaceInfo>();
		foreach (daAreaInfo areaInfo in areas)
		{
			if (areaInfo.worldId != worldID)
			{
				continue;
			}
			foreach (daPlaceInfo place in areaInfo.places)
			{
				if (place.gacha > 0)
				{
					gachaPlaces.Add(place);
				}
			}
		}
		gachaPlaces.Sort((daPlaceInfo p0, daPlaceInfo p1) => (p0.gacha > p1.gacha) ? 1 : ((p0.gacha < p1.gacha) ? (-1) : 0));
		bool anyEnabled = false;
		Transform iconRoot = FindGameObjectInChildren("Null_Icons").transform;
		List<GameObject> iconList = new List<GameObject>();
		for (int j = 0; j < gachaPlaces.Count; j++)
		{
			daPlaceInfo placeInfo = gachaPlaces[j];
			GameObject goIcon = (GameObject)UnityEngine.Object.Instantiate(original);
			goIcon.name = "btnBarIcon_" + j;
			iconList.Add(goIcon);
			Transform iconTransform = goIcon.transform;
			iconTransform.parent = iconRoot;
			iconTransform.localScale = Vector3.one;
			// Four columns 120 apart and rows 128 down: icon 5 sits at (120, -128).
			iconTransform.localPosition = new Vector3(startX + (float)(j % colNum * intervalX), startY - (float)(j / colNum * intervalY), 0f);
			UIButtonMessage buttonMessage = goIcon.GetComponent<UIButtonMessage>();
			buttonMessage.target = _panelSelectBar.gameObject;
			buttonMessage.functionName = "OnClickBar";
			UISprite bgSprite = FindGameObjectInChildren("Background", goIcon).GetComponent<UISprite>();
			string spriteName = "GachaTown_" + placeInfo.areaId.ToString("d2") + "_" + placeInfo.placeId.ToString("d2");
			// Falls back to "GachaTown_00_00" when the atlas is missing or lacks the place's
			// sprite.
			if (bgSprite.atlas == null || bgSprite.atlas.GetSprite(spriteName) == null)
			{
				spriteName = "GachaTown_00_00";
			}
			bgSprite.spriteName = spriteName;
			bgSprite.MakePixelPerfect();
			UIButton button = goIcon.GetComponent<UIButton>();
			button.isEnabled = placeInfo.enable;
			if (placeInfo.enable)
			{
				anyEnabled = true;
			}
			BarIconInfo barIconInfo = goIcon.AddComponent<BarIconInfo>();
			barIconInfo._areaID = placeInfo.areaId;
			barIconInfo._placeID = placeInfo.placeId;
		}
		// The world counts as enabled if at least one place is; with no gacha places it stays
		// disabled.
		_bEnableWorld = anyEnabled;
		_iconBarArr = iconList.ToArray();
	}

	private GameObject FindGameObjectInChildren(string szName, GameObject goBase = null)
	{
		if ((UnityEngine.Object)goBase == (UnityEngine.Object)null)
		{
			goBase = base.gameObject;
		}
		// Includes inactive objects and goBase itself, and returns the first name match.
		Transform[] componentsInChildren = goBase.GetComponentsInChildren<Transform>(includeInactive: true);
		foreach (Transform transform in componentsInChildren)
		{
			if (transform.name == szName)
			{
				return transform.gameObject;
			}
		}
		GameObject child = NGUITools.AddChild(goBase, Resources.Load(szName) as GameObject);	// the prefab's child of that name
		child.name = szName;
		return child;
	}

	private void Update()
	{
		// Polls the bundle each frame after Init until the banner texture is available.
		if (_bInitDone && !_bBannerDone)
		{
			AssetBundleManager assetBundleManager = AssetBundleManager.Get();
			Texture2D texture2D = assetBundleManager.GetObject(typeof(Texture2D), _bannerTexName, null) as Texture2D;
			if ((UnityEngine.Object)texture2D != (UnityEngine.Object)null)
			{
				_bannerTex.mainTexture = texture2D;
				_bannerTex.MarkAsChangedLite();
				_bBannerDone = true;
			}
		}
	}
}
