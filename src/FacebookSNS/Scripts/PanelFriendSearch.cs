/*
 * Runs the friend-search page. It shows the player's own ID, searches another ID through
 * DataManager.accessor.searchFriend, shows the hit as a FriendListItem over the friend list, and
 * on Accept sends a friend offer after a confirm dialog. BringIn and Dismiss play the attached
 * tweener forward or back, and TweenEventReceiver hides the list and the page once the backward
 * play ends. _targetItem and _foundFriendInfo carry the latest search result from the search
 * callback to Accept and RequestCallback. Every notice is a Panel_Common dialog added as a child,
 * and _cmnDialog holds the most recent one.
 */
using UnityEngine;

public class PanelFriendSearch : MonoBehaviour
{
	public PanelFriendList _friendList;
	public UILabel _myIDText;
	public UIInput _inputID;
	public UIButton _searchButton;
	public GameObject _reviewButton;
		
	private bool _isPanelIn = false;
	private PanelCommonDialog _cmnDialog;
	private FriendListItem _targetItem = null;
	private UITweener _myTweener = null;
	/// <summary>
	/// This is read once per instance at field initialization, and OnSubmit compares the input
	/// against it.
	/// </summary>
	readonly private string _initialText = Text.Get("PanelFriendSearch_665");
	FriendInfo _foundFriendInfo = null;
	
	void Awake () {
		// Because Awake marks the panel as in, BringIn does nothing until Dismiss has run once.
		_isPanelIn = true;
		// the prefab's tween and input report to the page
		_myTweener = GetComponent<UITweener>();
		_myTweener.eventReceiver = gameObject;
		_myTweener.callWhenFinished = "TweenEventReceiver";
		_inputID.eventReceiver = gameObject;
		bool useSearchID = DataManager.gameinfo.settings.review;
	}
	
	public void BringIn ()
	{
		if (_isPanelIn) {
			return;
		}
		gameObject.SetActive(true);
		_friendList.BringIn();
		_friendList.ClearList();
		_myTweener.Play(true);
		_isPanelIn = true;
		
		//自分のFriendIDを表示
		int playerID = 0;
		// open_id may not be numeric. A parsed value is shown with group separators, so 123456789
		// becomes 123,456,789 under a comma-grouping culture; otherwise the raw string is shown.
		bool ret = int.TryParse (DataManager.user.player.open_id, out playerID);
		if (ret)
		{
			_myIDText.text = playerID.ToString ("#,0");
		}
		else
		{
			_myIDText.text = DataManager.user.player.open_id;
		}
		
		// The button stays off until OnSubmit sees usable text.
		_searchButton.isEnabled = false;
	}
	
	public void Dismiss ()
	{
		if (_isPanelIn == false) {
			return;
		}
		if (_targetItem != null) {
			// Once Destroy takes effect, Unity's overloaded == makes _targetItem compare equal to
			// null, so the next successful search builds a fresh item.
			Destroy(_targetItem.gameObject);
		}
		_myTweener.Play(false);
		_isPanelIn = false;
	}
	
	
	void TweenEventReceiver ()
	{
		// Only a finished backward play, started by Dismiss, tears the page down; the forward
		// finish after BringIn does nothing.
		if (_myTweener.direction != AnimationOrTween.Direction.Forward) {
			_friendList.Dismiss();
			gameObject.SetActive(false);
		}		
	}
	
	void OnSubmit ( string input )
	{
		// The button is on only for non-empty text that differs from _initialText. An empty field,
		// or one still holding the initial text, keeps it off.
		_searchButton.isEnabled = (_inputID.text != _initialText && _inputID.text.Length > 0);
	}
	
	void OnClickSearchButton ()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		// 入力されたIDが自分自身ならエラー
		{
			// This is an exact string match against the raw open_id, not against the grouped text
			// shown in _myIDText.
			if(_inputID.text == DataManager.user.player.open_id) 
			{								
				GameObject panelObj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
				_cmnDialog = panelObj.GetComponent<PanelCommonDialog>();
				
				_cmnDialog.SetCommonDialog( delegate(bool result) {
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if (this == null) { return; }
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_cmnDialog.Dismiss (true);
				}, PanelCommonDialog.TitleType.CommonBase
					, Text.Get("PanelFriendSearch_666")
					, Text.Get("PanelFriendSearch_667")
					, true, false );
				_cmnDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
				// Returning here keeps any search request from going out for the player's own ID.
				return;
			}
		}
		
		SequenceManager.ShowProgressIcon(true);

		DataManager.accessor.searchFriend( delegate(DP_RESULT res, FriendInfo info) {
			// The icon is hidden before the destroyed-object check, so it goes away even if the
			// page no longer exists.
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			// Unity's this == null is true for a destroyed component, so a late response changes
			// nothing.
			if (this == null) { return; }
			
			if (res == DP_RESULT.NO_ERROR) {
				DebugUtils.Assert(info != null, "Friend Info is Abnormal");
				
				// Info設定済みのPrefabを生成してオブジェクトに登録
				_foundFriendInfo = info;
				// One item is reused across searches; only its contents are replaced by
				// Initialize.
				if (_targetItem == null) {
					GameObject itemObj = NGUITools.AddChild( _friendList.gameObject, Resources.Load("2D/Prefab/Friend/FriendlListItem") as GameObject );
					// The item sits at y 147 in the friend list's local space.
					itemObj.transform.localPosition = new Vector3(0,147,0.0f);
					
					_targetItem = itemObj.GetComponent<FriendListItem>();
				}

				// Accept and Reject take the item as an argument, but they act on _targetItem and
				// _foundFriendInfo.
				_targetItem.Initialize(info, gameObject, SeqFriend.PageType.Search, false);
			}
			else {
				GameObject panelObj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
				_cmnDialog = panelObj.GetComponent<PanelCommonDialog>();
				
				_cmnDialog.SetCommonDialog( delegate(bool result) {
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if (this == null) { return; }
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_cmnDialog.Dismiss (true);
				}, PanelCommonDialog.TitleType.CommonBase
					, Text.Get("PanelFriendSearch_666")
					, SeqFriend.GetFriendErrMsg(res, Text.Get("FriendListItem_656"))
					, true, false );
				_cmnDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
			}
			
			return;
		}, _inputID.text);		
		
	}

	/// <summary>
	/// Handles results the same way as OnClickSearchButton, but for an ID passed in by code. There
	/// is no own-ID check, and the input field is set to friendID when the response arrives.
	/// </summary>
	public void SearchFelloplayFriend (string friendID)
	{
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.searchFriend( delegate(DP_RESULT res, FriendInfo info) {
			_inputID.text = friendID;
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if (this == null) { return; }
			
			if (res == DP_RESULT.NO_ERROR) {
				DebugUtils.Assert(info != null, "Friend Info is Abnormal");
				
				// Info設定済みのPrefabを生成してオブジェクトに登録
				_foundFriendInfo = info;
				if (_targetItem == null) {
					GameObject itemObj = NGUITools.AddChild( _friendList.gameObject, Resources.Load("2D/Prefab/Friend/FriendlListItem") as GameObject );
					itemObj.transform.localPosition = new Vector3(0,147,0.0f);
					
					_targetItem = itemObj.GetComponent<FriendListItem>();
				}
				
				_targetItem.Initialize(info, gameObject, SeqFriend.PageType.Search, false);
			}
			else {
				GameObject panelObj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
				_cmnDialog = panelObj.GetComponent<PanelCommonDialog>();
				
				_cmnDialog.SetCommonDialog( delegate(bool result) {
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if (this == null) { return; }
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_cmnDialog.Dismiss (true);
				}, PanelCommonDialog.TitleType.CommonBase
					, Text.Get("PanelFriendSearch_666")
					, SeqFriend.GetFriendErrMsg(res, Text.Get("FriendListItem_656"))
					, true, false );
				_cmnDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
			}
			
			return;
		}, friendID);		
	}
	
	public void Accept ( FriendListItem item )
	{
		GameObject panelObj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		panelObj.transform.localPosition = new Vector3(0, -50, -2.0f);
		_cmnDialog = panelObj.GetComponent<PanelCommonDialog>();
		
		// The full-list notice appears only when friendCnt equals friendMax, for example 50 of 50;
		// any other count shows the offer confirmation.
		if (DataManager.user.player.friendCnt == DataManager.user.player.friendMax) {
			_cmnDialog.SetCommonDialog( delegate(bool res) {
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if (this == null) { return; }
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_cmnDialog.Dismiss (true);
			}, PanelCommonDialog.TitleType.CommonBase
				, Text.Get("PanelFriendSearch_666")
				, Text.Get("PanelFriendSearch_668")
				, true, false );
			_cmnDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));

		}
		else {
			// This dialog reports by method name to RequestCallback, passing the pressed button's
			// label.
			_cmnDialog.SetCommonDialog( this.gameObject, "RequestCallback", PanelCommonDialog.TitleType.CommonBase
				,Text.Get("PanelFriendSearch_666")
				, _foundFriendInfo.name + Text.Get("PanelFriendSearch_669")
			    , true, true );
			_cmnDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
			_cmnDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
		}
	}
	
	public void Reject ( FriendListItem item )
	{
		// Reject removes only the shown result; no request is sent.
		if (_targetItem != null) {
			Destroy(_targetItem.gameObject);
		}
	}
	
	void OnClickReviewButton()
	{
		//受け取っていない場合は、送付をリクエスト
		if (!DataManager.user.player.CheckClientFlag(USER_FLAGS.GET_REVIEW_PRESENT)) {
			SequenceManager.ShowProgressIconNonBlock(true);
			DataManager.accessor.getIncentive(delegate(DP_RESULT res) {
				SequenceManager.ShowProgressIconNonBlock(false);
				//レスポンス成功したら、フラグを立てる
				if (res == DP_RESULT.NO_ERROR) {
					DataManager.accessor.updateUserFlag(delegate(DP_RESULT r){ }, USER_FLAGS.GET_REVIEW_PRESENT);
				}
			}, "review");
		}
		
		// The store page opens straight away, without waiting for the reward response.
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.friendapp");
	}
	
	void OnClickCopyID()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		NativePlugin.SetClipBoard("Friend ID:" + DataManager.user.player.open_id);
	}

	public void RequestCallback ( string buttonName )
	{		
		// OK is told apart from cancel by comparing the label with the localized text set as the
		// OK label in Accept.
		if ( buttonName == Text.Get("PanelBattleGUI_345") )
		{
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			SequenceManager.ShowProgressIcon(true);
			// Sends an OFFER for the uid of the last found friend.
			DataManager.accessor.friendCommand( delegate(DP_RESULT result) {
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if (this == null) { return; }
				// The result item and the confirm dialog close before the outcome dialog replaces
				// the latter in _cmnDialog.
				Destroy(_targetItem.gameObject);
				_cmnDialog.Dismiss(true);
				
				GameObject panelObj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
				_cmnDialog = panelObj.GetComponent<PanelCommonDialog>();
				// The OK label is set before the content, on the fresh dialog.
				_cmnDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
				
				if (result == DP_RESULT.NO_ERROR) {
					
					_cmnDialog.SetCommonDialog( delegate(bool res) {
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if (this == null) { return; }
						SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
						_cmnDialog.Dismiss (true);
					}, PanelCommonDialog.TitleType.CommonBase
						, Text.Get("PanelFriendSearch_666")
						, Text.Get("PanelFriendSearch_671")
						, true, false );
				}
				else {
					
					_cmnDialog.SetCommonDialog( delegate(bool res) {
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if (this == null) { return; }
						SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
						_cmnDialog.Dismiss (true);
					}, PanelCommonDialog.TitleType.CommonBase
						, Text.Get("PanelFriendSearch_666")
						, SeqFriend.GetFriendErrMsg(result, Text.Get("FriendListItem_656"))
						, true, false );
				}
				
			}, FRIEND_OPERATION.OFFER, _foundFriendInfo.uid);
		}
		else {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");

			// Cancelling also removes the result item, so offering again needs a new search.
			Destroy(_targetItem.gameObject);
			_cmnDialog.Dismiss (true);
		}
	}
}
