/*
 * Builds and controls the lottery world selector: one PanelLotteryWorld child per world from the
 * map data, each holding a tab and bar icons that report clicks back here. Init opens the bar,
 * builds the panels once, then selects the current world's panel and moves the cursor to the
 * current place. Bar clicks move the cursor and are forwarded to the lottery sequence object
 * passed to Init.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelSelectBar : MonoBehaviour
{
	private PanelLotteryWorld[] _panelLotteryWorldArr;

	private GameObject _goSeqLottery;

	private Transform _transform;

	private bool _bInitEnd;

	private int _activePanelIdx = -1;

	public bool _IsInitEnd
	{
		get
		{
			return _bInitEnd;
		}
	}

	public void Awake()
	{
		_transform = base.transform;
	}

	public void Init(GameObject goSeqLottery, int worldID, int curAreaID, int curPlaceID)
	{
		Open();
		// Panels are built once; if the world data is null, _bInitEnd stays false, Refresh is
		// skipped and a later Init retries.
		if (!_bInitEnd)
		{
			InitImpl(goSeqLottery, worldID, curAreaID, curPlaceID);
		}
		if (_bInitEnd)
		{
			Refresh(worldID, curAreaID, curPlaceID);
		}
	}

	private void InitImpl(GameObject goSeqLottery, int worldID, int curAreaID, int curPlaceID)
	{
		_goSeqLottery = goSeqLottery;
		daWorldInfo[] worlds = DataManager.map.getWorlds();
		if (worlds == null)
		{
			DebugUtils.LogError("daWorldInfo array is null");
		}
		else
		{
			Object original = Resources.Load("2D/Prefab/Lottery/Panel_LotteryWorld");
			List<PanelLotteryWorld> panelList = new List<PanelLotteryWorld>();
			for (int i = 0; i < worlds.Length; i++)
			{
				daWorldInfo worldInfo = worlds[i];
				// Worlds with areaId 100 get no panel.
				if (worldInfo.areaId == 100)
				{
					continue;
				}
				string name = "Panel_LotteryWorld" + i;
				bool found = false;
				// An existing child with the same name is reused instead of instantiating another
				// panel.
				Transform child = _transform.FindChild(name);
				GameObject goPanel = null;
				if (child != null)
				{
					goPanel = child.gameObject;
					found = true;
				}
				if (!found)
				{
					goPanel = (GameObject)Object.Instantiate(original);
					goPanel.name = name;
					Transform panelTransform = goPanel.transform;
					panelTransform.parent = _transform;
					panelTransform.localPosition = Vector3.zero;
					panelTransform.localScale = Vector3.one;
				}
				PanelLotteryWorld panel = goPanel.GetComponent<PanelLotteryWorld>();
				panel.Init(i, worldInfo, this);
				panelList.Add(panel);
			}
			_panelLotteryWorldArr = panelList.ToArray();
			_bInitEnd = true;
		}
	}

	private void Refresh(int worldID, int curAreaID, int curPlaceID)
	{
		ActivateBarCursor(curAreaID, curPlaceID);
		// World IDs are one-based here: worldID 1 selects the panel at index 0.
		ActivatePanel(worldID - 1);
	}

	public void Open()
	{
		base.gameObject.SetActive(value: true);
	}

	public void Close()
	{
		base.gameObject.SetActive(value: false);
	}

	public void DisableBarCursor()
	{
		if (_bInitEnd)
		{
			// Passing -1 for both IDs hides each world's cursor unless an icon carries those IDs.
			ActivateBarCursor(-1, -1);
		}
	}

	private void ActivateBarCursor(int areaid, int placeid)
	{
		PanelLotteryWorld[] panelLotteryWorldArr = _panelLotteryWorldArr;
		foreach (PanelLotteryWorld panelLotteryWorld in panelLotteryWorldArr)
		{
			panelLotteryWorld.ActivateBarCursor(areaid, placeid);
		}
	}

	private void ActivatePanel(int idx)
	{
		// _activePanelIdx starts at -1, so the first call always applies.
		if (idx == _activePanelIdx)
		{
			return;
		}
		_activePanelIdx = idx;
		_panelLotteryWorldArr[idx].ActivatePanel(b: true);
		for (int i = 0; i < _panelLotteryWorldArr.Length; i++)
		{
			if (i != idx)
			{
				_panelLotteryWorldArr[i].ActivatePanel(b: false);
			}
		}
	}

	private void OnClickBar(GameObject sender)
	{
		BarIconInfo component = sender.GetComponent<BarIconInfo>();
		ActivateBarCursor(component._areaID, component._placeID);
		// The cursor moves on every world panel before the click is forwarded.
		_goSeqLottery.SendMessage("OnClickBar", sender);
	}

	private void OnClickTab(GameObject sender)
	{
		WorldTabInfo component = sender.GetComponent<WorldTabInfo>();
		ActivatePanel(component._Index);
	}
}
