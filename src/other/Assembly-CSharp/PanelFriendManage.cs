/*
 * Hosts the friend-management page: it drives a PanelFriendList, shows the player's stamina, and
 * offers send-all and receive-all AP buttons plus a confirmation dialog for removing a friend.
 * BringIn and Dismiss play the panel's tween forward or back, and TweenEventReceiver deactivates
 * everything once the reverse play ends. PanelFriendList calls back into this object by
 * SendMessage to InitializeButtons and EmptyList. Server calls go through DataManager.accessor,
 * with the progress icon shown until each callback.
 */
using UnityEngine;

public class PanelFriendManage : MonoBehaviour
{
	public PanelFriendList _friendList;

	public UILabel _message;

	public GameObject _apWindow;

	public UILabel _apLabel;

	public UIButton _apSendAll;

	public UIButton _apGetAll;

	private PanelCommonDialog _cmnDialog;

	private FriendListItem _targetItem;

	private bool _isPanelIn;

	private UITweener _myTweener;

	private void Awake()
	{
		// The panel starts as "in", so BringIn does nothing until Dismiss has run once. The AP
		// buttons stay disabled until InitializeButtons enables them.
		_isPanelIn = true;
		_myTweener = GetComponent<UITweener>(); _myTweener.eventReceiver = gameObject; _myTweener.callWhenFinished = "TweenEventReceiver"; // the prefab's tween reports to the page
		_apSendAll.isEnabled = false;
		_apGetAll.isEnabled = false;
	}

	private void Start()
	{
	}

	private void Update()
	{
		// Refreshed every frame, for example as "35/60".
		int staminaNow = DataManager.user.player.staminaNow;
		int staminaMax = DataManager.user.player.staminaMax;
		_apLabel.text = staminaNow + "/" + staminaMax;
	}

	/// <summary>
	/// Reached by SendMessage from PanelFriendList once the data arrives. With an empty list, both
	/// buttons keep their current state.
	/// </summary>
	private void InitializeButtons()
	{
		if (_friendList.GetFriendList().Count > 0)
		{
			_apSendAll.isEnabled = _friendList.isAbleToSendAP();
			_apGetAll.isEnabled = _friendList.isAbleToReceiveAP();
		}
	}

	public void Initialize()
	{
	}

	public void BringIn(SeqFriend.SortType sortType)
	{
		if (!_isPanelIn)
		{
			base.gameObject.SetActive(value: true);
			_message.gameObject.SetActive(value: false);
			_friendList.BringIn();
			// AP features are on only when apBuddy exists with status above 0. This flag picks the
			// list's row style and shows or hides both AP buttons.
			bool flag = DataManager.gameinfo.apBuddy != null && DataManager.gameinfo.apBuddy.status > 0;
			_friendList.InitList(base.gameObject, SeqFriend.PageType.Manage, sortType, flag);
			_apSendAll.gameObject.SetActive(flag);
			_apGetAll.gameObject.SetActive(flag);
			_myTweener.Play(forward: true);
			_isPanelIn = true;
			_apWindow.SetActive(value: true);
		}
	}

	public void Dismiss()
	{
		if (_isPanelIn)
		{
			_myTweener.Play(forward: false);
			_isPanelIn = false;
			_apWindow.SetActive(value: false);
			_apSendAll.gameObject.SetActive(value: false);
			_apGetAll.gameObject.SetActive(value: false);
		}
	}

	public int GetListNum()
	{
		return _friendList.GetListNum();
	}

	public void SortList(SeqFriend.SortType sortType)
	{
		_friendList.SortList(sortType);
	}

	private void TweenEventReceiver()
	{
		// Only the end of the reverse play, started by Dismiss, hides the list and this panel; the
		// end of the forward play does nothing.
		if (_myTweener.direction != AnimationOrTween.Direction.Forward)
		{
			_friendList.Dismiss();
			base.gameObject.SetActive(value: false);
		}
	}

	public void EmptyList()
	{
		_message.gameObject.SetActive(value: true);
		_apSendAll.isEnabled = false;
		_apGetAll.isEnabled = false;
	}

	public void Reject(FriendListItem item)
	{
		_targetItem = item;
		// The dialog reports the pressed button by calling RejectCallback on this object with the
		// button's caption.
		GameObject gameObject = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		_cmnDialog = gameObject.GetComponent<PanelCommonDialog>();
		_cmnDialog.SetCommonDialog(base.gameObject, "RejectCallback", PanelCommonDialog.TitleType.CommonBase, Text.Get("PanelFriendManage_657"), Text.Get("PanelFriendManage_658"), true, true);
		_cmnDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
		_cmnDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
	}

	public void RejectCallback(string buttonName)
	{
		// The button is recognised by comparing its caption with the same OK text set in Reject.
		if (buttonName == Text.Get("PanelBattleGUI_345"))
		{
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			SequenceManager.ShowProgressIcon(show: true);
			DataManager.accessor.friendCommand(delegate(DP_RESULT res)
			{
				SequenceManager.ShowProgressIcon(show: false);
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if (!(this == null))
				{
					if (res == DP_RESULT.SUCCESS)
					{
						// _targetItem is read when the reply arrives, and closeItem must run after
						// it because it clears the field. The uid passed below is read when the
						// request is sent.
						_friendList.RemoveItem(_targetItem);
						closeItem();
					}
					else
					{
						// On failure the same dialog is reused to show the error, and its OK
						// button closes it.
						_cmnDialog.SetCommonDialog(delegate
						{
							DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
							if (!(this == null))
							{
								closeItem();
							}
						}, PanelCommonDialog.TitleType.CommonBase, Text.Get("PanelFriendManage_657"), SeqFriend.GetFriendErrMsg(res, Text.Get("FriendListItem_652")), true, false);
						_cmnDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
					}
				}
			}, FRIEND_OPERATION.RELEASE, _targetItem.friendInfo.uid);
		}
		else
		{
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			closeItem();
		}
	}

	private void closeItem()
	{
		_targetItem = null;
		_cmnDialog.Dismiss(true);
	}

	private void SendAll()
	{
		SequenceManager.ShowProgressIcon(show: true);
		DataManager.accessor.friendSendAllAP(delegate(DP_RESULT res, daTransferAP[] friendarray)
		{
			SequenceManager.ShowProgressIcon(show: false);
			if (res == DP_RESULT.SUCCESS)
			{
				GameObject gameObject = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				gameObject.transform.localPosition = new Vector3(0f, 0f, -600f);
				// This local dialog shadows the field, so its OK button closes only this result
				// dialog and leaves _cmnDialog untouched.
				PanelCommonDialog _cmnDialog = gameObject.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog(delegate
				{
					_cmnDialog.Dismiss(true);
				}, PanelCommonDialog.TitleType.CommonBase, Text.Get("FriendListItem_09"), Text.Get("FriendListItem_13"), true, false);
				// Copies each returned sent_time onto the matching friend by uid, then refreshes
				// the row timers and disables every send button and Send All.
				for (int i = 0; i < DataManager.user.friendList.Length; i++)
				{
					for (int j = 0; j < friendarray.Length; j++)
					{
						if (DataManager.user.friendList[i].uid == friendarray[j].friend_id)
						{
							DataManager.user.friendList[i].send_ap_remaining_time = friendarray[j].sent_time;
						}
					}
				}
				_friendList.UpdateAllTimer();
				_friendList.SetAllSendBtns(value: false);
				_apSendAll.isEnabled = false;
			}
			else
			{
				DebugUtils.LogError("Send all failed" + res);
			}
		});
	}

	private void GetAll()
	{
		SequenceManager.ShowProgressIcon(show: true);
		DataManager.accessor.friendReceiveAllAP(delegate(DP_RESULT res, daTransferAP[] friendarray)
		{
			SequenceManager.ShowProgressIcon(show: false);
			if (res == DP_RESULT.SUCCESS)
			{
				GameObject gameObject = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				gameObject.transform.localPosition = new Vector3(0f, 0f, -600f);
				PanelCommonDialog _cmnDialog = gameObject.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog(delegate
				{
					_cmnDialog.Dismiss(true);
				}, PanelCommonDialog.TitleType.CommonBase, Text.Get("FriendListItem_09"), Text.Get("FriendListItem_12"), true, false);
				for (int i = 0; i < DataManager.user.friendList.Length; i++)
				{
					for (int j = 0; j < friendarray.Length; j++)
					{
						if (DataManager.user.friendList[i].uid == friendarray[j].friend_id)
						{
							// A friend whose gift was received (received 1) gets able_receive_ap
							// 0, so isAbleToReceiveAP no longer counts them. Any other value sets
							// it to 1.
							DataManager.user.friendList[i].able_receive_ap = ((friendarray[j].received != 1) ? 1 : 0);
						}
					}
				}
				_friendList.SetAllReceiveBtns(value: false);
				_apGetAll.isEnabled = false;
			}
			else
			{
				// Failure is only logged; the buttons keep their state.
				DebugUtils.LogError("Send all failed" + res);
			}
		});
	}
}
