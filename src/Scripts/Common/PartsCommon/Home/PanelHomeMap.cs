/*
 * Shows the map texture and area icons for one world for PanelHome. CreateMap uses a cached
 * texture at once; otherwise it asks the asset bundle manager and starts LoadMapTexture, which
 * polls until the texture arrives. _isMapReady, which PanelHome polls, becomes true only once the
 * texture is set. Taps on area icons come back through SelectArea, which reads the ID from the
 * object name and forwards it to PanelHome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelHomeMap : MonoBehaviour
{
	public PanelHome	_panelHome;
	public UITexture	_mapTex;
	public GameObject	_nullAreaIcon;


	/// <summary>
	/// Starts at -1 so that the first CreateMap call always builds.
	/// </summary>
	private int							_curWorldId;
	private List<daAreaInfo>			_curAreaList;
	private List<AreaIcon>				_areaIconList;
	/// <summary>
	/// Textures are cached by name and never removed in this class.
	/// </summary>
	private List<Texture2D>				_mapTexList;
	private string						_mapTexName;
	private GameObject					_nextIcon;
	private int							_nextMainAreaID;
	private bool						_isMapReady;
	#region MonoBehaviour Events
	void Awake()
	{
		_curWorldId			= -1;
		_curAreaList		= new List<daAreaInfo>();
		_areaIconList		= new List<AreaIcon>();
		_mapTexList			= new List<Texture2D>();
		_nextIcon			= null;
		_nextMainAreaID		= -1;
		_isMapReady			= false;
	}

	void OnDestroy()
	{
		// A string-named StopCoroutine matches the string-named StartCoroutine in CreateMap.
		StopCoroutine("LoadMapTexture");
	}
	#endregion	// MonoBehaviour

	public void CreateMap(int worldID)
	{
		// For the same world, neither the texture nor the icons are rebuilt.
		if(_curWorldId == worldID)
			return;

		_curWorldId = worldID;
		_isMapReady = false;
		
		// For example, world 3 gives HomeMAP_03.
		_mapTexName = string.Format("HomeMAP_{0:D2}", worldID);
		int texIdx = GetMapTexIdx(_mapTexName);
		if(texIdx < 0)
		{
			// 2.5 Bundle/HomeSelect からの取得に変更 de2086
			AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/HomeSelect", _mapTexName);
			StartCoroutine("LoadMapTexture");
		}
		else
		{
			_mapTex.mainTexture = _mapTexList[texIdx];
			_mapTex.enabled = true;
			_mapTex.MarkAsChangedLite();
			_isMapReady = true;
		}

		InitAreaIcons();
	}

	/// <summary>
	/// Rebuilds every icon for the current world and flags the area of the next main quest.
	/// </summary>
	public void InitAreaIcons()
	{
		_curAreaList.Clear();

		daAreaInfo[] areaList = DataManager.map.getAreas();

		if(_nextIcon != null)
		{
			_nextIcon.SetActive(false);
			NGUITools.Destroy(_nextIcon);
			_nextIcon	= null;
			_nextMainAreaID = -1;
		}

		// 指定したワールド内のエリアをリストアップ
		for(int ii = 0; ii < areaList.Length; ii++)
		{
			if(areaList[ii].worldId != _curWorldId)
				continue;

			_curAreaList.Add(areaList[ii]);
		}

		// 次のメインクエストのエリアIDを取得
		// 次のメインクエストが未クリア=未開放の場合はグローバルシーケンスでは
		// エリアIDが更新されない
		QuestDigest nextMainQuestDiget = DataManager.quest.nextMainQuest;
		if(nextMainQuestDiget != null)
		{
			_nextMainAreaID = nextMainQuestDiget.area_id;
		}

		// エリアアイコンの初期化
		for(int ii = 0; ii < _areaIconList.Count; ii++)
		{
			_areaIconList[ii].Destroy();
		}
		_areaIconList.Clear();
		GameObject newAreaIcon = null;
		AreaIcon areaIcon = null;
		for(int ii = 0; ii < _curAreaList.Count; ii++)
		{
			newAreaIcon = NGUITools.AddChild(_nullAreaIcon, Resources.Load("2D/Prefab/Map/AreaIcon") as GameObject);
			newAreaIcon.name = string.Format("AreaIcon_{0:D4}", _curAreaList[ii].areaId);
			areaIcon = newAreaIcon.GetComponent<AreaIcon>();
			areaIcon.Initialize(this.gameObject, _curAreaList[ii]);
			_areaIconList.Add(areaIcon);
			if(_curAreaList[ii].areaId == _nextMainAreaID)
			{
				areaIcon.SetNextIcon();
			}
		}
	}

	public bool	IsMapReady()
	{
		return _isMapReady;
	}

	void Update()
	{
	}

	private int GetMapTexIdx(string name)
	{
		for(int ii=0;ii<_mapTexList.Count;ii++)
		{
			if(_mapTexList[ii].name == name)
			{
				return ii;
			}
		}

		return -1;
	}

	private void SelectArea(GameObject obj)
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		string str = obj.name;
		// For example, AreaIcon_0012 gives 0012 and then 12. If parsing fails, the ID is 0.
		string idStr = str.Substring(str.LastIndexOf('_') +1);
		int areaID = 0;
		int.TryParse(idStr, out areaID);

		_panelHome.SelectArea(areaID);
	}

	#region Coroutine
	IEnumerator LoadMapTexture()
	{
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		Texture2D	tex = null;

		// Polls every frame until the bundle returns the texture.
		while(tex == null)
		{
			tex = bundleManager.GetObject(typeof(Texture2D), _mapTexName, null) as Texture2D;
			yield return null;
		}

		_mapTex.mainTexture = tex;
		_mapTex.enabled = true;
		_mapTex.MarkAsChangedLite();
		_isMapReady = true;
		yield return null;

		_mapTexList.Add(tex);
		yield return null;
	}
	#endregion	// Coroutine	
}
