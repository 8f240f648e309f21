/*
 * Drives a page that lists players for friend management and handles invite rewards. BringIn fills
 * the PanelFacebookPlayers list, and Accept and Reject open confirmation dialogs whose answers
 * return by method name to RequestCallback and RejectCallback, sharing _targetItem, _info and
 * _cmnDialog. OnClickInvite opens the invite dialog; updateInvitedList sends the chosen IDs to the
 * server and gets back the new and previous counts. Rewards whose thresholds fall between those
 * counts are marked cleared on the indicator, and their messages are shown one dialog at a time.
 */
using UnityEngine;

[System.Serializable]
public class FBInviteReward
{
	public int count;
	public string message;
	public bundledItemInfo reward;
	public bool isCleared;
}

[System.Serializable]
public class FBInviteInfo
{
	/// <summary>
	/// Entries are walked in order, and each one's position is the index passed to the indicator.
	/// </summary>
	public FBInviteReward[] rewardList;
	public int invitedCount;
}

public class PanelFacebookManage : MonoBehaviour
{
	public PanelFacebookPlayers	_friendList;
	public UILabel				_message;

	private PanelCommonDialog 	_cmnDialog;
	
	private FBListItem _targetItem;
	
	private bool				_isPanelIn;
	private UITweener	_myTweener;
	
	private FriendInfo	_info;

	public GameObject pageController;
	public InviteRewardIndicator indicator;

	/// <summary>
	/// Messages waiting to be shown and the index of the one on screen; showRewardMessage steps
	/// through them.
	/// </summary>
	private string[] rewardMessages = null;
	private int currentMessage = 0;

	private static int number = 0;
	
	void Awake()
	{
		// _isPanelIn starts true, so BringIn takes effect only after Dismiss has run.
		_isPanelIn = true;
		_myTweener = GetComponent<UITweener>(); _myTweener.eventReceiver = gameObject; _myTweener.callWhenFinished = "TweenEventReceiver"; // the prefab's tween reports to the page
	}
	
	public void Initialize()
	{
	}
	
	//UI演出呼び出し用関数
	public void BringIn( SeqFriend.SortType sortType )
	{
		if( _isPanelIn )
		{
			return;
		}
		pageController.SetActive( true );
		
		gameObject.SetActive(true);
		_message.gameObject.SetActive(false);
		_friendList.BringIn();
		// The list gets this page's GameObject, the Manage page type and the chosen sort.
		_friendList.InitList( gameObject, SeqFriend.PageType.Manage, sortType );
		_myTweener.Play(true);
		
		_isPanelIn = true;
	}
	
	
	//UI演出呼び出し用関数
	public void Dismiss()
	{
		if( !_isPanelIn )
		{
			return;
		}
		_myTweener.Play(false);
		
		_isPanelIn = false;
	}
	
	public int GetListNum()
	{
		return _friendList.GetListNum();
	}
	
	public void SortList( SeqFriend.SortType sortType )
	{
		_friendList.SortList( sortType );
	}
	
	//tween db設定用関数
	void TweenEventReceiver()
	{
		// Only the end of the reverse tween hides the page and the list.
		if( _myTweener.direction != AnimationOrTween.Direction.Forward )
		{
			_friendList.Dismiss();
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Shows the empty-list message and hides the page controller.
	/// </summary>
	public void EmptyList()
	{
		_message.gameObject.SetActive(true);
		pageController.SetActive( false );
	}
	
	public void Reject( FBListItem item )
	{
		// Kept for RejectCallback, which removes this item on OK.
		_targetItem = item;
		var panel = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );	
		_cmnDialog = panel.GetComponent<PanelCommonDialog>();
		_cmnDialog.SetCommonDialog( gameObject, "RejectCallback",
									PanelCommonDialog.TitleType.CommonBase,
									Text.Get("PanelFriendManage_657"),
									Text.Get("PanelFriendManage_658"),
									true, true );
		
		_cmnDialog.SetOKButtonTxt( Text.Get("PanelBattleGUI_345") );
		_cmnDialog.SetCancelButtonTxt( Text.Get("PanelBattleGUI_346") );
	}
	
	void OnClickInvite()
	{
		FacebookClass.InviteFriends( "Come play Chain Chronicles at https://social.example/game-page" , "Invite your friends!" ,
		                             (string[] idList) => {
			// The invite callback passes the invited IDs on for the server update.
			updateInvitedList( idList );
		});
	}

	private void showRewardMessage()
	{
		string rootName = Application.loadedLevelName;
		// Reward dialogs open only in the scene named "Friend"; rewards are still marked cleared
		// before this check.
		if ( rootName != "Friend" )
		{
			return;
		}

		var panel = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );	
		_cmnDialog = panel.GetComponent<PanelCommonDialog>();
		_cmnDialog.SetCommonDialog( (bool res) => {
			// Each OK advances to the next message and stops at the end or at an empty entry.
			currentMessage++;
			_cmnDialog.Dismiss();
			if ( currentMessage < rewardMessages.Length && rewardMessages[currentMessage] != string.Empty )
			{
				showRewardMessage();
			}
		},
		                            PanelCommonDialog.TitleType.CommonBase,
		                            Text.Get("Friend_Invite_RwdTitle"), 
		                            rewardMessages[currentMessage] ,
		                            true, false );
		
		_cmnDialog.SetOKButtonTxt( Text.Get("PanelBattleGUI_345") );
	}

	private void updateInvitedList( string[] idArray )
	{
		// An empty ID list makes no server call.
		if ( idArray.Length == 0 )
		{
			return;
		}

		SequenceManager.ShowProgressIcon( true );
		DataManager.accessor.updateFBIdList( (int currentIDCount, int prevIDCount) => 
		                                    {
			int index = 0;

			SequenceManager.ShowProgressIcon( false );
			// A count of -1 on either side skips all reward and count updates.
			if ( currentIDCount != -1 && prevIDCount != -1 )
			{
				string buffMessage = string.Empty;
				foreach ( FBInviteReward reward in DataManager.fbInviteInfo.rewardList )
				{
					if ( reward.isCleared )
					{
						index++;
						continue;
					}

					// A reward clears when prevIDCount < count <= currentIDCount; with prev 3 and
					// current 6, counts 4, 5 and 6 clear while 3 and 10 do not.
					if ( reward.count > prevIDCount && reward.count <= currentIDCount )
					{
						reward.isCleared = true;
						indicator.SetToClear( index );
						buffMessage += reward.message + "\n";
					}
					index++;
				}
				// Stored count and indicator are updated even when no reward cleared.
				DataManager.fbInviteInfo.invitedCount = currentIDCount;
				indicator.UpdateInvitedCount( currentIDCount );
				if ( buffMessage != string.Empty )
				{
					// The trailing newline leaves an empty last entry, e.g. "A\nB\n" gives
					// ["A","B",""], and that entry ends the dialog chain.
					rewardMessages = buffMessage.Split( "\n"[0] );
					currentMessage = 0;
					showRewardMessage();
				}
			}
		}, idArray);


	}

	public void RejectCallback( string buttonName )
	{
		// Both branches go through closeItem, which clears _targetItem and dismisses the dialog;
		// only OK removes the item from the list.
		if( buttonName == Text.Get("PanelBattleGUI_345") )
		{
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
			_friendList.RemoveItem( _targetItem );
			closeItem();
		}
		else
		{
			SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
			closeItem();
		}
	}
	
	public void Accept( FBListItem item )
	{
		_targetItem = item;
		var panel = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );	
		panel.transform.localPosition = new Vector3( 0, -50, -2 );
		_cmnDialog = panel.GetComponent<PanelCommonDialog>();
		// At the friend cap only an info dialog opens. Otherwise the item's FriendInfo is kept for
		// RequestCallback's name and uid.
		if( DataManager.user.player.friendCnt == DataManager.user.player.friendMax )
		{
			_cmnDialog.SetCommonDialog( ( bool res ) => {
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) { return; }

				SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
				_cmnDialog.Dismiss( true );
			},
			PanelCommonDialog.TitleType.CommonBase,
			Text.Get("PanelFriendSearch_666"),
			Text.Get("PanelFriendSearch_668"),
			true, false );
			_cmnDialog.SetOKButtonTxt( Text.Get("U_Panel_Common_17") );
		}
		else
		{
			_info = item.GetFriendInfo();
			_cmnDialog.SetCommonDialog( gameObject, "RequestCallback",
										PanelCommonDialog.TitleType.CommonBase,
										Text.Get("PanelFriendSearch_666"),
										_info.name + Text.Get("PanelFriendSearch_669"),
										true, true );
			_cmnDialog.SetOKButtonTxt( Text.Get("PanelBattleGUI_345") );
			_cmnDialog.SetCancelButtonTxt( Text.Get("PanelBattleGUI_346") );
		}
		
	}
	
	//PanelCommonDialogのコールバック関数
	public void RequestCallback( string buttonName )
	{
		if( buttonName == Text.Get("PanelBattleGUI_345") )
		{
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
			SequenceManager.ShowProgressIcon( true );
			DataManager.accessor.friendCommand( ( DP_RESULT result ) => { 
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) { return; }

				SequenceManager.ShowProgressIcon( false );
				// The item leaves the list whatever the server returns, then a new dialog reports
				// success or the error text.
				_friendList.RemoveItem( _targetItem );
				_cmnDialog.Dismiss( true );
				var panel = NGUITools.AddChild ( gameObject , Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
				_cmnDialog = panel.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetOKButtonTxt( Text.Get("U_Panel_Common_17") );
				if( result == DP_RESULT.DP_PROC_NORMAL )
				{
					_cmnDialog.SetCommonDialog( ( bool res ) => {
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if(this == null) { return; }

						SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
						_cmnDialog.Dismiss(true);
					},
					PanelCommonDialog.TitleType.CommonBase,
					Text.Get("PanelFriendSearch_666"),
					Text.Get("PanelFriendSearch_671"),
					true, false );
				}
				else
				{
					_cmnDialog.SetCommonDialog( ( bool res ) => {
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if(this == null) { return; }

						SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
						_cmnDialog.Dismiss(true);
					},
					PanelCommonDialog.TitleType.CommonBase,
					Text.Get("PanelFriendSearch_666"),
					SeqFriend.GetFriendErrMsg( result, Text.Get("FriendListItem_656") ),
					true, false );
				}
			}, FRIEND_OPERATION.OFFER, _info.uid );
		}
		else
		{
			// Cancel only closes the dialog; the item stays listed and _targetItem keeps its
			// value.
			SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
			_cmnDialog.Dismiss( true );
		}
	}
	
	private void closeItem()
	{
		_targetItem = null;
		_cmnDialog.Dismiss( true );
	}
}
