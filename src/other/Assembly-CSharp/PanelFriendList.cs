/*
 * Builds the game friend list, or on the Notice page the list of pending friend offers, as sorted
 * FriendListItem rows under _listGrid. InitList clears the grid and requests data through
 * DataManager.accessor. Its callback passes the downloaded array to CreateList, which creates,
 * stores and sorts the rows. Results reach the owner through SendMessage with EmptyList,
 * InitializeButtons and SetRejectAllButton. The kept array also answers whether any friend can
 * send or receive AP, and RemoveItem with Update slides the remaining rows up after a deletion.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelFriendList : MonoBehaviour
{
	public NGUIGridClipping _listGrid;

	private GameObject _ownerObject;

	private List<FriendListItem> _listItems = new List<FriendListItem>();

	private bool _adjustListFlag;

	private float _adjustLen;

	private int _adjustIdx;

	private bool _APFriend;

	/// <summary>
	/// The array most recently passed to CreateList; it is null until then.
	/// </summary>
	private FriendInfo[] _friendlistData;

	/// <summary>
	/// Uses the same ranking as the Facebook panel: jobtype 0 first, then 4, 1, 2 and 3.
	/// </summary>
	private static readonly int[] _jobSort = new int[5] { 0, 2, 3, 4, 1 };

	private void Awake()
	{
		_adjustListFlag = false;
	}

	private void Update()
	{
		if (_adjustListFlag)
		{
			// Moves one cellHeight every 0.2 seconds. With the AP cell height of 188 and a 0.02 s
			// frame, each step is 18.8, so the gap closes in 10 frames.
			float adjustStep = Mathf.Min(Time.deltaTime * _listGrid.cellHeight / 0.2f, _adjustLen);
			_adjustLen -= adjustStep;
			for (int i = _listItems.Count, j = _adjustIdx; j < i; j++)
			{
				Vector3 localPosition = _listItems[j].transform.localPosition;
				localPosition.y += adjustStep;
				_listItems[j].transform.localPosition = localPosition;
			}
			if (_adjustLen <= 0f)
			{
				_adjustListFlag = false;
			}
		}
	}

	public void InitList(GameObject owner, SeqFriend.PageType type, SeqFriend.SortType sortType, bool APFriend = false)
	{
		_ownerObject = owner;
		_APFriend = APFriend;
		ClearList();
		// The cell height is set before any row exists, so the layout and the removal slide match
		// the chosen prefab.
		_listGrid.cellHeight = ((!APFriend) ? 134 : 188);
		SequenceManager.ShowProgressIcon(show: true);
		// The Notice page needs two requests in sequence: the friend list first, then the offers,
		// which are built from DataManager.user.offeredList.
		if (type == SeqFriend.PageType.Notice)
		{
			DataManager.accessor.getFriendList(delegate(DP_RESULT res)
			{
				SequenceManager.ShowProgressIcon(show: false);
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				// A destroyed panel compares equal to null in Unity, so a callback that arrives
				// after it is gone returns before touching any fields.
				if (this == null)
				{
					return;
				}
				if (res == DP_RESULT.SUCCESS || res == DP_RESULT.ERR_API_NOT_MODIFIED)
				{
					SequenceManager.ShowProgressIcon(show: true);
					DataManager.accessor.getFriendOfferedList(delegate(DP_RESULT res2)
					{
						SequenceManager.ShowProgressIcon(show: false);
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if (!(this == null))
						{
							if (res2 == DP_RESULT.SUCCESS || res2 == DP_RESULT.ERR_API_NOT_MODIFIED)
							{
								CreateList(type, sortType, DataManager.user.offeredList);
							}
							// The offer count and InitializeButtons are updated even when the
							// offers request failed.
							DataManager.user.offereds = DataManager.user.offeredList.Length;
							_ownerObject.SendMessage("InitializeButtons");
						}
					});
				}
				else
				{
					// On failure the empty grid is still laid out and the owner shows its empty
					// state.
					_listGrid.Initialize(reposition: true);
					_ownerObject.SendMessage("EmptyList");
				}
			});
		}
		else
		{
			DataManager.accessor.getFriendList(delegate(DP_RESULT res)
			{
				SequenceManager.ShowProgressIcon(show: false);
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if (!(this == null))
				{
					if (res == DP_RESULT.SUCCESS || res == DP_RESULT.ERR_API_NOT_MODIFIED)
					{
						CreateList(type, sortType, DataManager.user.friendList);
						_ownerObject.SendMessage("InitializeButtons");
					}
					else
					{
						_listGrid.Initialize(reposition: true);
						_ownerObject.SendMessage("EmptyList");
					}
				}
			});
		}
	}

	/// <summary>
	/// Does not clear old rows, because InitList clears them first. An empty array leads straight
	/// to EmptyList.
	/// </summary>
	public void CreateList(SeqFriend.PageType type, SeqFriend.SortType sortType, FriendInfo[] list)
	{
		for (int i = 0; i < list.Length; i++)
		{
			GameObject itemObj = null;
			itemObj = ((!_APFriend) ? NGUITools.AddChild(_listGrid.gameObject, Resources.Load("2D/Prefab/Friend/FriendlListItem") as GameObject) : NGUITools.AddChild(_listGrid.gameObject, Resources.Load("2D/Prefab/Friend/FriendlListItem_FTab") as GameObject));
			FriendListItem listItem = itemObj.GetComponent<FriendListItem>();
			_listItems.Add(listItem);
			listItem.Initialize(list[i], _ownerObject, type, _APFriend);
		}
		_friendlistData = list;
		SortList(sortType);
		if (_listItems.Count <= 0)
		{
			_ownerObject.SendMessage("EmptyList");
		}
		else if (type == SeqFriend.PageType.Notice)
		{
			_ownerObject.SendMessage("SetRejectAllButton", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// There is no null check here: item's gameObject is destroyed unconditionally. Rows after it
	/// slide up one cellHeight; removing the last row starts no slide.
	/// </summary>
	public void RemoveItem(FriendListItem item)
	{
		if (_adjustListFlag)
		{
			_listGrid.Initialize(false);
		}
		int removedIdx = _listItems.IndexOf(item);
		_listItems.Remove(item);
		UnityEngine.Object.DestroyImmediate(item.gameObject);
		_listGrid.Initialize(false);
		if (removedIdx < _listItems.Count)
		{
			_adjustListFlag = true;
			_adjustLen = _listGrid.cellHeight;
			_adjustIdx = removedIdx;
		}
		if (_listItems.Count <= 0)
		{
			_ownerObject.SendMessage("EmptyList");
		}
	}

	public void ClearList()
	{
		foreach (FriendListItem listItem in _listItems)
		{
			if (listItem != null)
			{
				UnityEngine.Object.DestroyImmediate(listItem.gameObject);
			}
		}
		_listItems.Clear();
		_listGrid.Reset();
	}

	public void BringIn()
	{
		base.gameObject.SetActive(value: true);
	}

	public void Dismiss()
	{
		base.gameObject.SetActive(value: false);
	}

	public List<FriendListItem> GetFriendList()
	{
		return _listItems;
	}

	public int GetListNum()
	{
		return _listItems.Count;
	}

	/// <summary>
	/// Returns true as soon as one friend's send_ap_remaining_time is 0. An empty array gives
	/// false, and a call before CreateList throws because _friendlistData is still null.
	/// </summary>
	public bool isAbleToSendAP()
	{
		FriendInfo[] friendlistData = _friendlistData;
		foreach (FriendInfo friendInfo in friendlistData)
		{
			if (friendInfo.send_ap_remaining_time == 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true when any friend has able_receive_ap equal to 1.
	/// </summary>
	public bool isAbleToReceiveAP()
	{
		FriendInfo[] friendlistData = _friendlistData;
		foreach (FriendInfo friendInfo in friendlistData)
		{
			if (friendInfo.able_receive_ap == 1)
			{
				return true;
			}
		}
		return false;
	}

	public void UpdateAllTimer()
	{
		foreach (FriendListItem listItem in _listItems)
		{
			listItem.UpdateTimeLeft();
		}
	}

	public void SetAllSendBtns(bool value)
	{
		foreach (FriendListItem listItem in _listItems)
		{
			listItem.SetSendBtnActive(value);
		}
	}

	public void SetAllReceiveBtns(bool value)
	{
		foreach (FriendListItem listItem in _listItems)
		{
			listItem.SetReceiveBtnActive(value);
		}
	}

	public float GetGridHeight()
	{
		return _listGrid.cellHeight;
	}

	/// <summary>
	/// Each row is renamed by its sorted position (the first becomes FriendListItem_000) and
	/// switched to show the chosen field before the grid is re-laid out.
	/// </summary>
	public void SortList(SeqFriend.SortType sortType)
	{
		switch (sortType)
		{
		case SeqFriend.SortType.Rank:
			_listItems.Sort(CompareRank);
			break;
		case SeqFriend.SortType.Username:
			_listItems.Sort(CompareUserName);
			break;
		case SeqFriend.SortType.Time:
			_listItems.Sort(CompareLoginTime);
			break;
		case SeqFriend.SortType.Level:
			_listItems.Sort(CompareLv);
			break;
		case SeqFriend.SortType.Job:
			_listItems.Sort(CompareJob);
			break;
		case SeqFriend.SortType.Hp:
			_listItems.Sort(CompareHP);
			break;
		case SeqFriend.SortType.Attack:
			_listItems.Sort(CompareAtk);
			break;
		}
		for (int i = 0; i < _listItems.Count; i++)
		{
			_listItems[i].gameObject.name = $"FriendListItem_{i:D3}";
			_listItems[i].SetParamStatus(sortType);
		}
		if (_listGrid != null)
		{
			_listGrid.Initialize(reposition: true);
		}
	}

	private static int CompareUserName(FriendListItem a, FriendListItem b)
	{
		FriendInfo infoA = a.friendInfo;
		FriendInfo infoB = b.friendInfo;
		return string.Compare(infoA.name, infoB.name);
	}

	/// <summary>
	/// Sorts descending by friendInfo.lv, while CompareLv uses the card's lv instead.
	/// </summary>
	private static int CompareRank(FriendListItem a, FriendListItem b)
	{
		FriendInfo infoA = a.friendInfo;
		FriendInfo infoB = b.friendInfo;
		return -1 * (infoA.lv - infoB.lv);
	}

	/// <summary>
	/// A larger lasttime sorts first. Every comparer except name and rank falls back to this on
	/// ties.
	/// </summary>
	private static int CompareLoginTime(FriendListItem a, FriendListItem b)
	{
		FriendInfo infoA = a.friendInfo;
		FriendInfo infoB = b.friendInfo;
		return -1 * (infoA.lasttime - infoB.lasttime);
	}

	private static int CompareLv(FriendListItem a, FriendListItem b)
	{
		CardInfo cardA = a.friendInfo.card;
		CardInfo cardB = b.friendInfo.card;
		if (cardA.lv == cardB.lv)
		{
			return CompareLoginTime(a, b);
		}
		return -1 * (cardA.lv - cardB.lv);
	}

	/// <summary>
	/// Looks up each card in DataManager.chara and orders by _jobSort, with login time breaking
	/// ties.
	/// </summary>
	private static int CompareJob(FriendListItem a, FriendListItem b)
	{
		charaParameter charaA = DataManager.chara.get(a.friendInfo.card.ID);
		charaParameter charaB = DataManager.chara.get(b.friendInfo.card.ID);
		if (charaA.jobtype == charaB.jobtype)
		{
			return CompareLoginTime(a, b);
		}
		return _jobSort[charaA.jobtype] - _jobSort[charaB.jobtype];
	}

	private static int CompareHP(FriendListItem a, FriendListItem b)
	{
		CardInfo cardA = a.friendInfo.card;
		CardInfo cardB = b.friendInfo.card;
		if (cardA.HP == cardB.HP)
		{
			return CompareLoginTime(a, b);
		}
		return -1 * (cardA.HP - cardB.HP);
	}

	private static int CompareAtk(FriendListItem a, FriendListItem b)
	{
		CardInfo cardA = a.friendInfo.card;
		CardInfo cardB = b.friendInfo.card;
		// ATK 120 with weaponAttack 1 scores 220, which ranks above ATK 210 with weaponAttack 0.
		int atkA = cardA.ATK + cardA.weaponAttack * 100;
		int atkB = cardB.ATK + cardB.weaponAttack * 100;
		if (atkA == atkB)
		{
			return CompareLoginTime(a, b);
		}
		return -1 * (atkA - atkB);
	}
}
