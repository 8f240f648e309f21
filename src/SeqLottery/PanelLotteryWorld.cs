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

	public int _Index { private get; set; }

	public void ActivatePanel(bool b)
	{
		GameObject gameObject = FindGameObjectInChildren("Null_Panel");
		Transform transform = gameObject.transform;
		Vector3 localPosition = transform.localPosition;
		localPosition.z = ((!b) ? 0f : (-1f));
		transform.localPosition = localPosition;
		Transform transform2 = _goTab.transform;
		localPosition = transform2.localPosition;
		localPosition.x = ((!b) ? (-200) : (-230));
		localPosition.z = ((!b) ? 0f : (-2f));
		transform2.localPosition = localPosition;
	}

	public void ActivateBarCursor(int areaid, int placeid)
	{
		_spriteCursor.enabled = false;
		GameObject[] iconBarArr = _iconBarArr;
		foreach (GameObject gameObject in iconBarArr)
		{
			BarIconInfo component = gameObject.GetComponent<BarIconInfo>();
			if (component._areaID == areaid && component._placeID == placeid)
			{
				_spriteCursor.enabled = true;
				_spriteCursor.cachedTransform.localPosition = gameObject.transform.localPosition;
				break;
			}
		}
	}

	public void Init(int idx, daWorldInfo worldInfo, PanelSelectBar panelSelectBar)
	{
		_Index = idx;
		_panelSelectBar = panelSelectBar;
		_bannerTexName = string.Format("Home_BannerPic_{0:D2}", worldInfo.id);
		_bannerTex = FindGameObjectInChildren("Banner").GetComponent<UITexture>();
		Texture2D mainTexture = Resources.Load("2D/Texture/Common/banner_Blank") as Texture2D;
		_bannerTex.mainTexture = mainTexture;
		_bannerTex.MarkAsChangedLite();
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/HomeSelect", _bannerTexName);
		_spriteCursor = FindGameObjectInChildren("Cursor").GetComponent<UISprite>();
		GameObject gameObject = FindGameObjectInChildren("Tab");
		_goTab = gameObject;
		WorldTabInfo component = gameObject.GetComponent<WorldTabInfo>();
		component._Index = idx;
		UIButtonMessage component2 = gameObject.GetComponent<UIButtonMessage>();
		component2.target = panelSelectBar.gameObject;
		component2.functionName = "OnClickTab";
		UISprite component3 = FindGameObjectInChildren("Plate").GetComponent<UISprite>();
		string text = (idx + 1).ToString("d2");
		component3.spriteName = "main_gui_Box_" + text;
		component3 = FindGameObjectInChildren("Background", gameObject).GetComponent<UISprite>();
		component3.spriteName = "main_gui_tag_" + text;
		MakeIcons(worldInfo.id);
		UILabel component4 = FindGameObjectInChildren("Label").GetComponent<UILabel>();
		component4.text = ((!_bEnableWorld) ? "???" : worldInfo.name);
		component4 = FindGameObjectInChildren("Label_shadow").GetComponent<UILabel>();
		component4.text = ((!_bEnableWorld) ? "???" : worldInfo.name);
		GameObject gameObject2 = FindGameObjectInChildren("Tab", base.gameObject);
		Vector3 localPosition = gameObject2.transform.localPosition;
		localPosition.y = 140 - _Index * 80;
		gameObject2.transform.localPosition = localPosition;
		UIButton component5 = gameObject2.GetComponent<UIButton>();
		component5.isEnabled = _bEnableWorld;
		UILabel component6 = FindGameObjectInChildren("Label", gameObject2).GetComponent<UILabel>();
		UISprite component7 = FindGameObjectInChildren("01", gameObject2).GetComponent<UISprite>();
		UISprite component8 = FindGameObjectInChildren("02", gameObject2).GetComponent<UISprite>();
		Color color = ((!_bEnableWorld) ? component5.disabledColor : component5.defaultColor);
		component6.color = color;
		component7.color = color;
		component8.color = color;
		_bInitDone = true;
	}

	private void MakeIcons(int worldID)
	{
		UnityEngine.Object original = Resources.Load("2D/Prefab/Lottery/btnBarIcon");
		int num = 4;
		int num2 = 120;
		int num3 = 128;
		float num4 = 0f;
		float num5 = 0f;
		daAreaInfo[] areas = DataManager.map.getAreas();
		List<daPlaceInfo> list = new List<daPlaceInfo>();
		daAreaInfo[] array = areas;
		foreach (daAreaInfo daAreaInfo in array)
		{
			if (daAreaInfo.worldId != worldID)
			{
				continue;
			}
			foreach (daPlaceInfo place in daAreaInfo.places)
			{
				if (place.gacha > 0)
				{
					list.Add(place);
				}
			}
		}
		list.Sort((daPlaceInfo p0, daPlaceInfo p1) => (p0.gacha > p1.gacha) ? 1 : ((p0.gacha < p1.gacha) ? (-1) : 0));
		bool flag = false;
		Transform transform = FindGameObjectInChildren("Null_Icons").transform;
		List<GameObject> list2 = new List<GameObject>();
		for (int j = 0; j < list.Count; j++)
		{
			daPlaceInfo daPlaceInfo = list[j];
			GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(original);
			gameObject.name = "btnBarIcon_" + j;
			list2.Add(gameObject);
			Transform transform2 = gameObject.transform;
			transform2.parent = transform;
			transform2.localScale = Vector3.one;
			transform2.localPosition = new Vector3(num4 + (float)(j % num * num2), num5 - (float)(j / num * num3), 0f);
			UIButtonMessage component = gameObject.GetComponent<UIButtonMessage>();
			component.target = _panelSelectBar.gameObject;
			component.functionName = "OnClickBar";
			UISprite component2 = FindGameObjectInChildren("Background", gameObject).GetComponent<UISprite>();
			string text = "GachaTown_" + daPlaceInfo.areaId.ToString("d2") + "_" + daPlaceInfo.placeId.ToString("d2");
			if (component2.atlas == null || component2.atlas.GetSprite(text) == null)
			{
				text = "GachaTown_00_00";
			}
			component2.spriteName = text;
			component2.MakePixelPerfect();
			UIButton component3 = gameObject.GetComponent<UIButton>();
			component3.isEnabled = daPlaceInfo.enable;
			if (daPlaceInfo.enable)
			{
				flag = true;
			}
			BarIconInfo barIconInfo = gameObject.AddComponent<BarIconInfo>();
			barIconInfo._areaID = daPlaceInfo.areaId;
			barIconInfo._placeID = daPlaceInfo.placeId;
		}
		_bEnableWorld = flag;
		_iconBarArr = list2.ToArray();
	}

	private GameObject FindGameObjectInChildren(string szName, GameObject goBase = null)
	{
		if ((UnityEngine.Object)goBase == (UnityEngine.Object)null)
		{
			goBase = base.gameObject;
		}
		Transform[] componentsInChildren = goBase.GetComponentsInChildren<Transform>(includeInactive: true);
		Transform[] array = componentsInChildren;
		foreach (Transform transform in array)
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
