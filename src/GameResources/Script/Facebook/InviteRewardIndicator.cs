/*
 * On start, builds one reward entry per reward in the cached Facebook invite info, adding each
 * under the grid, and then shows the invited-friend count. SetToClear later marks an entry as
 * cleared by its position among the entries that were kept.
 */
using UnityEngine;
using System.Collections.Generic;

public class InviteRewardIndicator : MonoBehaviour {
	public UIGrid grid;
	public UILabel label;

	private FriendInviteItem[] rewardList;
	public InviteRewardIndicator()
	{
	}

	// Use this for initialization
	void Start () {
		Init();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Init() {
		List<FriendInviteItem> items = new List<FriendInviteItem>();

		// With no invite info or no reward list, rewardList stays null, so SetToClear does
		// nothing.
		if (DataManager.fbInviteInfo==null || DataManager.fbInviteInfo.rewardList==null) {
			return ;
		}

		foreach (FBInviteReward reward in DataManager.fbInviteInfo.rewardList) {
			var item = NGUITools.AddChild (grid.gameObject, Resources.Load("2D/Prefab/Friend/InviteRewardItem") as GameObject);
			if (item != null) {
				var render = item.GetComponent<FriendInviteItem>();
				if (render != null) {
					render.Init(reward);
					// Only instances that carry a FriendInviteItem are kept, so indices line up
					// with rewards only when every instance has one.
					items.Add (render);
				}
			}
		}
		grid.Reposition();
		rewardList = items.ToArray();

		UpdateInvitedCount(DataManager.fbInviteInfo.invitedCount);
	}

	public void UpdateInvitedCount(int count) {
		if (label != null && count >= 0) {
			label.text = count.ToString();
		}
	}

	public void SetToClear(int index) {
		if (rewardList == null || index < 0 || index >= rewardList.Length) {
			return ;
		}
		rewardList[index].Show(true);
	}
}
