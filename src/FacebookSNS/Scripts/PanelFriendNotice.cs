/*
 * Shows pending friend offers in a sliding panel and lets the player accept or reject them one at
 * a time or all at once. BringIn activates the panel, fills the shared friend list in Notice mode
 * and plays the tween forward; Dismiss plays it in reverse, and the tween's finish callback hides
 * the list and the panel. Each action opens a common dialog as a child, and the pressed button's
 * label routes to a callback that sends a server request and, on success, updates both the
 * on-screen list and the user's stored offer list. A private state value tracks whether the page
 * is idle, showing a dialog or waiting for the server, and closeItem tears down the dialog and
 * target after the outcomes.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelFriendNotice : MonoBehaviour
{
	public PanelFriendList _friendList;
	public UILabel _message;
	public UIButton		_btnRejectAll;
	public UIButton		_btnAcceptAll;
	
	/// <summary>
	/// Set by BringIn and cleared by Dismiss, so a repeated call of either does nothing.
	/// </summary>
	private bool _isPanelIn = false;
	/// <summary>
	/// The dialog currently shown; closeItem dismisses it and clears this, so every path that
	/// reaches closeItem relies on it being set.
	/// </summary>
	private PanelCommonDialog _cmnDialog = null;
	/// <summary>
	/// The offer that a pending single accept or reject acts on, stored because the dialog callback
	/// receives only a button name.
	/// </summary>
	private FriendListItem _targetItem = null;
	private UITweener _myTweener = null;
	/// <summary>
	/// Max means the panel is out; Dismiss proceeds only from Update, so it is ignored while a
	/// dialog or request is open.
	/// </summary>
	private SeqState _state = SeqState.Max;
	/// <summary>
	/// Set to the number of offers sent by RejectAllCallback and decremented when its response
	/// arrives.
	/// </summary>
	private int _clearOfferNum = 0;
	private bool _adjustBtnFlg = false;
	private float _adjustLen = 0;
	
	void Awake () {
		_isPanelIn = false;
		
		_myTweener = GetComponent<UITweener>(); _myTweener.eventReceiver = gameObject; _myTweener.callWhenFinished = "TweenEventReceiver"; // the prefab's tween reports to the page
		// Both bulk buttons start disabled until InitializeButtons finds entries in the list.
		_btnAcceptAll.isEnabled = false;
		_btnRejectAll.isEnabled = false;
		_adjustBtnFlg = false;
		_adjustLen = 0;
		_state = SeqState.Max;
	}
	
	void Update ()
	{
		if( _adjustBtnFlg ) {
			// Moves one grid height per 0.2 seconds, clamped to what remains; a 100 px grid at 60
			// fps gives about 8.3 px per frame, so 100 px takes 0.2 s.
			float step = Mathf.Min(Time.deltaTime*_friendList.GetGridHeight()/0.2f, _adjustLen);
			_adjustLen -= step;
			if (_adjustLen <= 0) {
				_adjustBtnFlg = false;
			}
		}
	}
	
	public void BringIn ( SeqFriend.SortType sortType )
	{
		if (_isPanelIn) {
			return;
		}
		gameObject.SetActive(true);
		// The empty-list message stays hidden until EmptyList shows it.
		_message.gameObject.SetActive( false );
		_friendList.BringIn();
		_friendList.InitList( this.gameObject, SeqFriend.PageType.Notice, sortType, true );
		_myTweener.Play(true);
		_btnRejectAll.gameObject.SetActive(true);
		_btnAcceptAll.gameObject.SetActive( true );
		_isPanelIn = true;
		_state = SeqState.Update;
	}
	
	/// <summary>
	/// Called after each server response, so the bulk buttons follow the list's new size.
	/// </summary>
	void InitializeButtons ()
	{
		if ( _friendList.GetListNum() > 0 ) {
			_btnAcceptAll.isEnabled = true;
			_btnRejectAll.isEnabled = true;
		}
		else {
			_btnAcceptAll.isEnabled = false;
			_btnRejectAll.isEnabled = false;
		}
	}
	
	public void Dismiss ()
	{
		if (_isPanelIn == false || _state != SeqState.Update) {
			return;
		}
		_btnRejectAll.gameObject.SetActive(false);
		_btnAcceptAll.gameObject.SetActive( false );
		// Reverse play finishes in TweenEventReceiver, which hides the list and deactivates the
		// panel.
		_myTweener.Play(false);
		_isPanelIn = false;
		_state = SeqState.Max;
	}
	
	public int GetListNum ()
	{
		return (
			_friendList.GetListNum()
		);
	}
	
	public void SortList ( SeqFriend.SortType sortType )
	{
		_friendList.SortList( sortType );
	}
	
	void TweenEventReceiver ()
	{
		// A finished forward play (bring-in) leaves the panel up; only the reverse play from
		// Dismiss tears it down.
		if (_myTweener.direction != AnimationOrTween.Direction.Forward) {
			_friendList.Dismiss();
			gameObject.SetActive(false);
		}		
	}
	
	/// <summary>
	/// Shows the message and disables the bulk buttons but leaves list data alone; callers clear
	/// the list and stored offers first.
	/// </summary>
	public void EmptyList ()
	{
		_message.gameObject.SetActive( true );
		
		_btnAcceptAll.isEnabled = false;
		_btnRejectAll.isEnabled = false;
		
	}
	
	public void Accept ( FriendListItem item )
	{
		_state = SeqState.ShowDialog;

		// The dialog prefab is added under this panel so it shows above the list.
		GameObject panelObj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		_cmnDialog = panelObj.GetComponent<PanelCommonDialog>();

		// With the friend list full, only an OK dialog is shown and no request is sent; its
		// delegate just closes the dialog.
		if (DataManager.user.player.friendCnt == DataManager.user.player.friendMax) {
			_cmnDialog.SetCommonDialog( delegate(bool res) {
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if (this == null) { return; }
				closeItem();
				_state = SeqState.Update;
			}, PanelCommonDialog.TitleType.CommonBase
				, Text.Get("PanelFriendNotice_659")
				, Text.Get("PanelFriendNotice_660")
				, true, false );
			_cmnDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
			
			return;
		}
		
		// The target is stored only on the path that can reach AcceptCallback.
		_targetItem = item;
		// The dialog calls AcceptCallback by name on this object, passing the pressed button's
		// label.
		_cmnDialog.SetCommonDialog( this.gameObject, "AcceptCallback", PanelCommonDialog.TitleType.CommonBase
			, Text.Get("PanelFriendNotice_659")
			, Text.Get("PanelFriendNotice_661")
		    , true, true );
		_cmnDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
		_cmnDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
		
	}
	
	void OnClickAcceptAll ()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		GameObject panelObj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		_cmnDialog = panelObj.GetComponent<PanelCommonDialog>();
		
		if (DataManager.user.player.friendCnt == DataManager.user.player.friendMax) {
			_cmnDialog.SetCommonDialog( delegate(bool res) {
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if (this == null) { return; }
				closeItem();
				_state = SeqState.Update;
			}, PanelCommonDialog.TitleType.CommonBase
				, Text.Get("PanelFriendNotice_659")
				, Text.Get("PanelFriendNotice_660")
				, true, false );
			_cmnDialog.SetOKButtonTxt("OK");
			
			return;
		}
		
		_cmnDialog.SetCommonDialog( this.gameObject, "AcceptAllCallback", PanelCommonDialog.TitleType.CommonBase
			, Text.Get("PanelFriendNotice_659")
			, Text.Get("FriendListItem_02")
		    , true, true );
		_cmnDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
		_cmnDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
	}
	
	void AcceptAllCallback ( string buttonName )
	{	
		// The label is compared with the same localized text given to SetOKButtonTxt; any other
		// label takes the cancel path.
		if ( buttonName == Text.Get("PanelBattleGUI_345") )
		{
			_state = SeqState.Connecting;
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.friendAcceptAll( delegate(DP_RESULT res)
			{
				SequenceManager.ShowProgressIcon(false);
				if (res == DP_RESULT.NO_ERROR) {
					// Success clears the on-screen list and the stored offers together so both
					// stay in agreement.
					_friendList.ClearList();
					DataManager.user.ClearOfferedList();

					EmptyList ();
					closeItem();
					_state = SeqState.Update;
				}
				else {
					_state = SeqState.ShowDialog;
					// The still-open dialog is reused to show the error; its OK closes it.
					_cmnDialog.SetCommonDialog( delegate(bool res2) {
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if (this == null) { return; }
						closeItem();
						_state = SeqState.Update;
					}, PanelCommonDialog.TitleType.CommonBase
						, Text.Get("PanelFriendNotice_659")
						, SeqFriend.GetFriendErrMsg(res, Text.Get("FriendListItem_654"))
						, true, false );
					_cmnDialog.SetOKButtonTxt("OK");
				}
				// Runs after both outcomes so the buttons match the list.
				InitializeButtons ();
			});
		}
		else {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			_state = SeqState.Update;
			// Cancel re-enables only the accept-all button.
			_btnAcceptAll.isEnabled = true;
			closeItem ();
		}
		
	}
	
	public void Reject ( FriendListItem item )
	{
		_targetItem = item;
		_state = SeqState.ShowDialog;
		
		GameObject panelObj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		_cmnDialog = panelObj.GetComponent<PanelCommonDialog>();
		
		_cmnDialog.SetCommonDialog( this.gameObject, "RejectCallback", PanelCommonDialog.TitleType.CommonBase
			, Text.Get("PanelFriendNotice_659")
			, Text.Get("PanelFriendNotice_662")
		    , true, true );
		_cmnDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
		_cmnDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
		
	}
	
	public void AcceptCallback ( string buttonName )
	{		
		if ( buttonName == Text.Get("PanelBattleGUI_345") )
		{
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			_state = SeqState.Connecting;
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.friendCommand( delegate(DP_RESULT res)
			{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if (this == null) { return; }
				if (res == DP_RESULT.NO_ERROR) {
					// Removal uses _targetItem, so it must come before closeItem, which sets it to
					// null.
					_friendList.RemoveItem( _targetItem );
					DataManager.user.RemoveOfferedList( _targetItem.friendInfo.uid );
					closeItem();
					_state = SeqState.Update;
				}
				else {
					_state = SeqState.ShowDialog;
					_cmnDialog.SetCommonDialog( delegate(bool res2) {
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if (this == null) { return; }
						closeItem();
						_state = SeqState.Update;
					}, PanelCommonDialog.TitleType.CommonBase
						, Text.Get("PanelFriendNotice_659")
						, SeqFriend.GetFriendErrMsg(res, Text.Get("FriendListItem_654"))
						, true, false );
					// The same still-open dialog is refilled with the error text and a single OK
					// button.
					_cmnDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
				}
				InitializeButtons ();
			}, FRIEND_OPERATION.ACCEPT, _targetItem.friendInfo.uid);
			
		}
		else {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			closeItem();
			_state = SeqState.Update;
		}
		
	}
	
	public void RejectCallback ( string buttonName )
	{		
		if ( buttonName == Text.Get("PanelBattleGUI_345") )
		{
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			_state = SeqState.Connecting;
			// friendRemoveOffer takes an array, so a single reject sends a one-element array, the
			// same call used by reject-all.
			int[] list = { _targetItem.friendInfo.uid };
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.friendRemoveOffer( delegate(DP_RESULT res)
			{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if (this == null) { return; }
				if (res == DP_RESULT.NO_ERROR) {
					_friendList.RemoveItem( _targetItem );
					DataManager.user.RemoveOfferedList( _targetItem.friendInfo.uid );
					closeItem();
					_state = SeqState.Update;
				}
				else {
					_state = SeqState.ShowDialog;
					// The error uses the separate error window; its OK closes the confirmation
					// dialog.
					SequenceManager.SetErrorWindow( 
						delegate( bool ok ) { 
							DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
							if (this == null) { return; }
							closeItem();
							_state = SeqState.Update;
						}, 
						SeqFriend.GetFriendErrMsg(res, Text.Get("PanelFriendNotice_663")), 
						Text.Get("U_Panel_Common_17") );
					
				}
				InitializeButtons ();
			}, list );
		}
		else {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			closeItem();
			_state = SeqState.Update;
		}
		
	}
	
	/// <summary>
	/// Ends a dialog round: drops the target, dismisses the dialog and clears the reference.
	/// </summary>
	private void closeItem ()
	{
		_targetItem = null;
		_cmnDialog.Dismiss( true );
		_cmnDialog = null;
	}
	
	void OnClickRejectAll ()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_state = SeqState.ShowDialog;
		
		GameObject panelObj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		_cmnDialog = panelObj.GetComponent<PanelCommonDialog>();
		
		_cmnDialog.SetCommonDialog( this.gameObject, "RejectAllCallback", PanelCommonDialog.TitleType.CommonBase
			, Text.Get("PanelFriendNotice_659")
			, Text.Get("PanelFriendNotice_664")
		    , true, true );
		_cmnDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
		_cmnDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
		
	}
	
	void RejectAllCallback( string buttonName)
	{
		if ( buttonName == Text.Get("PanelBattleGUI_345") )
		{
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			_state = SeqState.Connecting;
			SequenceManager.ShowProgressIcon(true);
			
			// Collects every listed offer's uid into one request; three listed offers send three
			// uids.
			List<FriendListItem> fList = _friendList.GetFriendList();
			_clearOfferNum = fList.Count;
			List<int> offerUidList = new List<int>();
			for (int i = 0; i < fList.Count; i++) {
				offerUidList.Add(fList[i].friendInfo.uid);
			}
			// On success the whole list and stored offers are cleared and the empty message shown.
			DataManager.accessor.friendRemoveOffer( delegate(DP_RESULT res)
			{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if (this == null) { return; }
				_clearOfferNum--;
				if (res == DP_RESULT.NO_ERROR) {
					_friendList.ClearList();
					DataManager.user.ClearOfferedList();
					EmptyList ();
					_state = SeqState.Update;
				}
				else {
					_state = SeqState.ShowDialog;
					// The error window's delegate only checks this; the dialog is closed right
					// after by closeItem below, whichever the result.
					SequenceManager.SetErrorWindow( 
						delegate( bool ok ) { 
							DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
							if (this == null) { return; }
						}, 
						SeqFriend.GetFriendErrMsg(res, Text.Get("PanelFriendNotice_663")), 
						Text.Get("U_Panel_Common_17") );
				}
				closeItem();
				InitializeButtons ();
			}, offerUidList.ToArray());
		}
		else {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			// Cancel returns to Update without touching the list.
			_state = SeqState.Update;
			closeItem();
		}
	}
	
	/// <summary>
	/// Update is idle and lets Dismiss run, Connecting waits on the server, ShowDialog has a dialog
	/// open, and Max marks the panel as out.
	/// </summary>
	enum SeqState {
		Update,
		Connecting,
		ShowDialog,
		
		Max
	}
}
