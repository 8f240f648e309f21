/*
 * Shows one page of Facebook friends who are not yet game friends, fetched page by page through
 * FacebookClass and DataManager.accessor. InitList and the page buttons set queryState to
 * FbListQueryWait. Update then polls FacebookClass, chains the friend-list and Facebook-list
 * requests, and hands the result to CreateList, which builds and sorts FBListItem rows under
 * _listGrid. In Done, Update fills in profile pictures and animates rows after RemoveItem; the
 * owner must accept an EmptyList message.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelFacebookPlayers : MonoBehaviour
{
	public enum QueryState
	{
		QueryWait,
		FbListQueryWait,
		FbUserDataWait,
		Done
	}

	public NGUIGridClipping _listGrid;

	private GameObject _ownerObject;

	public UIButton _showMoreButton;

	public UIButton _showPrev;

	public UILabel _pageText;

	private List<FBListItem> _listItems = new List<FBListItem>();

	/// <summary>
	/// RemoveItem sets this. While it is true, Update in Done slides the rows from _adjustIdx
	/// onward up by a total of _adjustLen.
	/// </summary>
	private bool _adjustListFlag;

	private float _adjustLen;

	private int _adjustIdx;

	private QueryState queryState;

	/// <summary>
	/// Gives each jobtype its rank in the Job sort: jobtype 0 sorts first, then 4, 1, 2 and 3. A
	/// jobtype outside 0 to 4 throws IndexOutOfRangeException.
	/// </summary>
	private static readonly int[] _jobSort = new int[5] { 0, 2, 3, 4, 1 };

	private void Awake()
	{
		_adjustListFlag = false;
	}

	private void Update()
	{
		switch (queryState)
		{
		case QueryState.QueryWait:
			break;
		case QueryState.FbListQueryWait:
			if (FacebookClass.isFriendListObtained)
			{
				// An unchanged offset or an empty query list means no new page arrived, so the
				// owner is told the list is empty and polling stops.
				if (FacebookClass.offset == FacebookClass.prevOffset || FacebookClass.queryList.Length == 0)
				{
					_ownerObject.SendMessage("EmptyList");
					queryState = QueryState.Done;
					break;
				}
				DataManager.accessor.getFriendList(delegate(DP_RESULT result)
				{
					SequenceManager.ShowProgressIcon(show: false);
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					// The this == null test is true once Unity has destroyed the panel, so a late
					// callback does nothing further.
					if (!(this == null) && (result == DP_RESULT.SUCCESS || result == DP_RESULT.ERR_API_NOT_MODIFIED))
					{
						DataManager.accessor.getFBList(delegate(DP_RESULT res, FriendInfo[] info, string[] idList)
						{
							CreateList(SeqFriend.PageType.Default, SeqFriend.SortType.Level, info, idList);
							queryState = QueryState.Done;
							_showMoreButton.isEnabled = FacebookClass.AnyMoreToShow();
							_showPrev.isEnabled = FacebookClass.AnyPrev();
							// Both values use integer division with a floor of 1. With 45 game
							// friends, 20 per query and offset 40, pageCount is 2 and pageNo is 2,
							// shown as "2/2".
							int pageCount = Mathf.Max(1, FacebookClass.gameFriendCount / FacebookClass.serverQueryCount);
							int pageNo = Mathf.Max(1, FacebookClass.offset / FacebookClass.serverQueryCount);
							_pageText.text = pageNo + "/" + pageCount;
							if (info.Length == 0)
							{
								_ownerObject.SendMessage("EmptyList");
							}
						});
						queryState = QueryState.FbUserDataWait;
					}
				});
				SequenceManager.ShowProgressIcon(show: true);
				// Set right after the request is issued, so the next frame does not start a second
				// request while this one is pending.
				queryState = QueryState.QueryWait;
			}
			break;
		case QueryState.FbUserDataWait:
			break;
		case QueryState.Done:
			if (_listItems.Count == 0)
			{
				break;
			}
			// Matches each finished profile-image download to the row with the same Facebook id.
			// Clearing the url marks the image as applied, so later frames skip it. A url whose id
			// has no row stays set and is checked again every frame.
			for (int j = 0; j < FacebookClass.GetFriendCount(); j++)
			{
				string url = FacebookClass.friendList[j].url;
				string id = FacebookClass.friendList[j].id;
				if (!(url == string.Empty) && !(!FacebookClass.friendList[j].imageRequest.isDone))
				{
					foreach (FBListItem current in _listItems)
					{
						if (!(current._fbId != id))
						{
							Texture2D profileTexture = new Texture2D(64, 64);
							FacebookClass.friendList[j].imageRequest.LoadImageIntoTexture(profileTexture);
							current._profilePicture.mainTexture = profileTexture;
							FacebookClass.friendList[j].url = string.Empty;
						}
					}
				}
			}
			if (_adjustListFlag)
			{
				// Moves one cellHeight per 0.2 seconds, capped by the distance left. With
				// cellHeight 134 and a 0.016 s frame, each step is 10.72, so the gap closes in
				// about 13 frames.
				float adjustStep = Mathf.Min(Time.deltaTime * _listGrid.cellHeight / 0.2f, _adjustLen);
				_adjustLen -= adjustStep;
				for (int k = _listItems.Count, i = _adjustIdx; i < k; i++)
				{
					Vector3 localPosition = _listItems[i].transform.localPosition;
					localPosition.y += adjustStep;
					_listItems[i].transform.localPosition = localPosition;
				}
				if (_adjustLen <= 0f)
				{
					_adjustListFlag = false;
				}
			}
			break;
		}
	}

	/// <summary>
	/// The owner is stored first because later SendMessage calls target it. The grid is then
	/// emptied and FacebookClass restarts from its first query before Update begins polling.
	/// </summary>
	public void InitList(GameObject owner, SeqFriend.PageType type, SeqFriend.SortType sortType)
	{
		_ownerObject = owner;
		ClearList();
		FacebookClass.InitialQuery();
		queryState = QueryState.FbListQueryWait;
	}

	public void CreateList(SeqFriend.PageType type, SeqFriend.SortType sortType, FriendInfo[] list, string[] idList)
	{
		string loadedLevelName = Application.loadedLevelName;
		// Builds nothing unless the loaded scene is named "Friend" and a grid is assigned.
		if (loadedLevelName != "Friend" || _listGrid == null)
		{
			return;
		}
		ClearList();
		// Skips anyone whose uid already appears in DataManager.user.friendList. idList is read at
		// the same index as list, so it needs at least list.Length entries.
		for (int i = 0; i < list.Length; i++)
		{
			bool isFriend = false;
			if (DataManager.user.friendList != null)
			{
				FriendInfo[] friendList = DataManager.user.friendList;
				foreach (FriendInfo friendInfo in friendList)
				{
					if (list[i].uid == friendInfo.uid)
					{
						isFriend = true;
					}
				}
			}
			if (!isFriend)
			{
				GameObject itemObj = NGUITools.AddChild(_listGrid.gameObject, Resources.Load("2D/Prefab/Friend/FBListItem") as GameObject);
				FBListItem listItem = itemObj.GetComponent<FBListItem>();
				listItem.Initialize(list[i], _ownerObject);
				listItem._fbId = idList[i];
				_listItems.Add(listItem);
			}
		}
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
	/// A null item is ignored. A slide already in progress is cut short by re-laying out the grid
	/// first. After the removal, the rows that followed, which now start at the old index, slide up
	/// one cellHeight. Removing the last row starts no slide.
	/// </summary>
	public void RemoveItem(FBListItem item)
	{
		if (!(item == null))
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
	}

	public void ClearList()
	{
		foreach (FBListItem listItem in _listItems)
		{
			if (listItem != null && listItem.gameObject != null)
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

	/// <summary>
	/// Both page handlers only move FacebookClass to another page and restart polling; Update
	/// rebuilds the rows when the result arrives. Next is ignored when nothing more is available.
	/// </summary>
	private void OnClickNext()
	{
		if (FacebookClass.AnyMoreToShow())
		{
			FacebookClass.QueryNext();
			queryState = QueryState.FbListQueryWait;
		}
	}

	private void OnClickPrev()
	{
		FacebookClass.QueryPrev();
		queryState = QueryState.FbListQueryWait;
	}

	public List<FBListItem> GetFriendList()
	{
		return _listItems;
	}

	public int GetListNum()
	{
		return _listItems.Count;
	}

	public float GetGridHeight()
	{
		return _listGrid.cellHeight;
	}

	/// <summary>
	/// After sorting, each row is renamed by its position (the eighth becomes FBListItem_007) and
	/// set to show the chosen field, then the grid is re-laid out. A sortType with no case keeps
	/// the current order.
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
			_listItems[i].gameObject.name = $"FBListItem_{i:D3}";
			_listItems[i].SetParamStatus(sortType);
		}
		if (_listGrid != null)
		{
			_listGrid.Initialize(reposition: true);
		}
	}

	private static int CompareUserName(FBListItem a, FBListItem b)
	{
		FriendInfo infoA = a.friendInfo;
		FriendInfo infoB = b.friendInfo;
		return string.Compare(infoA.name, infoB.name);
	}

	private static int CompareRank(FBListItem a, FBListItem b)
	{
		FriendInfo infoA = a.friendInfo;
		FriendInfo infoB = b.friendInfo;
		return -1 * (infoA.lv - infoB.lv);
	}

	/// <summary>
	/// A larger lasttime sorts first. The level, job, HP and attack comparers fall back to this on
	/// ties.
	/// </summary>
	private static int CompareLoginTime(FBListItem a, FBListItem b)
	{
		FriendInfo infoA = a.friendInfo;
		FriendInfo infoB = b.friendInfo;
		return -1 * (infoA.lasttime - infoB.lasttime);
	}

	private static int CompareLv(FBListItem a, FBListItem b)
	{
		CardInfo cardA = a.friendInfo.card;
		CardInfo cardB = b.friendInfo.card;
		if (cardA.lv == cardB.lv)
		{
			return CompareLoginTime(a, b);
		}
		return -1 * (cardA.lv - cardB.lv);
	}

	private static int CompareJob(FBListItem a, FBListItem b)
	{
		charaParameter charaA = DataManager.chara.get(a.friendInfo.card.ID);
		charaParameter charaB = DataManager.chara.get(b.friendInfo.card.ID);
		if (charaA.jobtype == charaB.jobtype)
		{
			return CompareLoginTime(a, b);
		}
		return _jobSort[charaA.jobtype] - _jobSort[charaB.jobtype];
	}

	private static int CompareHP(FBListItem a, FBListItem b)
	{
		CardInfo cardA = a.friendInfo.card;
		CardInfo cardB = b.friendInfo.card;
		if (cardA.HP == cardB.HP)
		{
			return CompareLoginTime(a, b);
		}
		return -1 * (cardA.HP - cardB.HP);
	}

	private static int CompareAtk(FBListItem a, FBListItem b)
	{
		CardInfo cardA = a.friendInfo.card;
		CardInfo cardB = b.friendInfo.card;
		// Weapon attack counts 100 times as much as ATK: ATK 50 with weaponAttack 2 scores 250 and
		// ranks above ATK 240 with weaponAttack 0.
		int atkA = cardA.ATK + cardA.weaponAttack * 100;
		int atkB = cardB.ATK + cardB.weaponAttack * 100;
		if (atkA == atkB)
		{
			return CompareLoginTime(a, b);
		}
		return -1 * (atkA - atkB);
	}
}
