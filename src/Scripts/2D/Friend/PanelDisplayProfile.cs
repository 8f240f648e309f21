/*
 * Drives a panel for finding another player by ID and sending them a friend offer. BringIn shows
 * the player's own ID, fills the input and plays the tween forward, and the search button sends
 * the typed text to searchFriend. A successful search stores the FriendInfo and shows it in one
 * DisplayProfileItem under the friend list. Accept opens a confirmation whose answer arrives in
 * RequestCallback, which sends the offer for the stored uid. Dismiss plays the tween back, and
 * TweenEventReceiver then hides the panel, or destroys it when Initialize was called first.
 */
using UnityEngine;

public class PanelDisplayProfile : MonoBehaviour
{
	public PanelFriendList 	_friendList;
	public UILabel			_myIDText;
	public UIInput			_inputID;
	public UIButton			_searchButton;
	public GameObject		_reviewButton;

	
	/// <summary>
	/// Guards Dismiss so the reverse tween plays only once after each BringIn.
	/// </summary>
	private bool				_isPanelIn = false;
	private PanelCommonDialog 	_cmnDialog;
	
	private DisplayProfileItem _targetItem;

	[SerializeField] private UITweener		_myTweener;

	/// <summary>
	/// Set only by Initialize; when true, the end of the reverse tween destroys the panel instead
	/// of just hiding it.
	/// </summary>
	private bool	_isGenerated = false;
	private string	_idToSearch;
	/// <summary>
	/// Placeholder text of the input; OnSubmit treats input equal to it like empty input.
	/// </summary>
	private readonly string	_initialText =  Text.Get("PanelFriendSearch_665");
	private GameObject		_charaInfoObj = null;
	
	/// <summary>
	/// Written by each successful search; Accept and RequestCallback read its name and uid, so they
	/// depend on a search having succeeded first.
	/// </summary>
	private FriendInfo _foundFriendInfo = null;
	
	void Awake()
	{
		_isGenerated = false;
		_myTweener.eventReceiver = gameObject; _myTweener.callWhenFinished = "TweenEventReceiver"; _inputID.eventReceiver = gameObject; // the prefab's tween and input report to the panel
	}
	
	//UI演出呼び出し用関数
	public void BringIn()
	{
		gameObject.SetActive(true);
		
		_friendList.BringIn();
		_friendList.ClearList();
		
		_myTweener.Play(true);
		
		_isPanelIn = true;
		
		int id = 0;
		
		// A numeric open_id is shown with group separators, e.g. "1234567" becomes "1,234,567";
		// text that is not numeric or overflows int is shown as it is.
		if( int.TryParse( DataManager.user.player.open_id, out id ) == true )
		{
			_myIDText.text = id.ToString( "#,0" );
		}
		else
		{
			_myIDText.text = DataManager.user.player.open_id;
		}
		// Prefills the search box with the ID given to Initialize; without Initialize it is null.
		_inputID.text= _idToSearch;
		_searchButton.isEnabled = true;
	}
	
	
	//UI演出呼び出し用関数
	public void Dismiss()
	{
		if( !_isPanelIn )
		{
			return;
		}
		
		// Removes the shown result; Unity then compares the destroyed item equal to null, so the
		// next search builds a new one.
		if( _targetItem != null )
		{
			Destroy( _targetItem.gameObject );
		}
		
		_myTweener.Play(false);
		
		_isPanelIn = false;
	}
	
	//tween db設定用関数
	void TweenEventReceiver()
	{
		// Only the end of the reverse tween matters; a finished forward tween leaves the panel
		// shown.
		if( _myTweener.direction != AnimationOrTween.Direction.Forward )
		{
			_friendList.Dismiss();
			gameObject.SetActive(false);
			
			if( _isGenerated )
			{
				Destroy( gameObject );
			}
		}
	}

	//キーボードからの入力時実行コールバック関数
	private void OnSubmit( string input )
	{
		// The button stays enabled only when the text is neither empty nor the placeholder.
		_searchButton.isEnabled = _inputID.text != _initialText && _inputID.text.Length > 0;

	}

	private void OnClickSearchButton()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		// Searching for one's own ID shows a message dialog and makes no server call.
		if( _inputID.text == DataManager.user.player.open_id )
		{
			var panel = NGUITools.AddChild( _myTweener.gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
			_cmnDialog = panel.GetComponent<PanelCommonDialog>();	
			_cmnDialog.SetCommonDialog( (bool result) => {
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) { return; }

				SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
				_cmnDialog.Dismiss(true);
			},
			PanelCommonDialog.TitleType.CommonBase,
			Text.Get("PanelFriendSearch_666"),
			Text.Get("PanelFriendSearch_667"),
			true, false );
			
			_cmnDialog.SetOKButtonTxt( "OK" );			
			return;
		}
		SequenceManager.ShowProgressIcon( true );
		DataManager.accessor.searchFriend( (DP_RESULT res, FriendInfo info) => {
			// The progress icon is hidden before the destroyed check so it never stays up. Unity's
			// == reports a destroyed panel as null, and the callback then stops before touching
			// its fields.
			SequenceManager.ShowProgressIcon( false );
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) { return; }

			if( res == DP_RESULT.DP_PROC_NORMAL )
			{
				DebugUtils.Assert( info != null, "Friend Info is Abnormal" );
				_foundFriendInfo = info;
				
				// A single item is reused across searches; later results overwrite it through
				// Initialize.
				if( _targetItem == null )
				{
					GameObject itemObj = NGUITools.AddChild( _friendList.gameObject , Resources.Load( "2D/Prefab/Friend/DisplayProfileItem" ) as GameObject );
					itemObj.transform.localPosition = new Vector3( 0, 164, 0 );
					_targetItem = itemObj.GetComponent< DisplayProfileItem >();
				}
				
				_targetItem.Initialize( info, gameObject, SeqFriend.PageType.Search );
			}
			else
			{
				var panel = NGUITools.AddChild( _myTweener.gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
				_cmnDialog = panel.GetComponent<PanelCommonDialog>();	
				_cmnDialog.SetCommonDialog( (bool result) => {
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null) { return; }

					SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
					_cmnDialog.Dismiss(true);
				},
				PanelCommonDialog.TitleType.CommonBase,
				Text.Get("PanelFriendSearch_666"),
				SeqFriend.GetFriendErrMsg( res, Text.Get("FriendListItem_656") ),
				true, false );
				_cmnDialog.SetOKButtonTxt( "OK" );
			}
		}, _inputID.text );
	}
	
	//フレンド申請に対してのオファー
	public void Accept( DisplayProfileItem item )
	{
		var panel = NGUITools.AddChild( _myTweener.gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		panel.transform.localPosition = new Vector3( 0, -50, -2 );
		_cmnDialog = panel.GetComponent<PanelCommonDialog>();
		
		// At the friend cap only an info dialog opens. Otherwise the dialog reports the pressed
		// button's label to RequestCallback on this object by method name.
		if( DataManager.user.player.friendCnt == DataManager.user.player.friendMax )
		{
			_cmnDialog.SetCommonDialog( (bool res) => {
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) { return; }

				SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
				_cmnDialog.Dismiss( true );
			},
			PanelCommonDialog.TitleType.CommonBase,
			Text.Get("PanelFriendSearch_666"),
			Text.Get("PanelFriendSearch_668"),
			true, false );
			_cmnDialog.SetOKButtonTxt( "OK" );
		}
		else
		{
			_cmnDialog.SetCommonDialog( gameObject, "RequestCallback",
										PanelCommonDialog.TitleType.CommonBase,
										Text.Get("PanelFriendSearch_666"),
										_foundFriendInfo.name + Text.Get("PanelFriendSearch_669"),
										true, true );
			_cmnDialog.SetOKButtonTxt( Text.Get("PanelBattleGUI_345") );
			_cmnDialog.SetCancelButtonTxt( Text.Get("PanelBattleGUI_346") );
		}
		
	}
	
	//フレンド申請に対して断る
	public void Reject( DisplayProfileItem item )
	{
		if( _targetItem != null )
		{
			Destroy( _targetItem.gameObject );
		}
	}
	
	public void ShowInfo( DisplayProfileItem item )
	{
		// The character view is built inside the fade callback, after FinishTransition, and is
		// placed in front at z -30.
		SequenceManager.StartTransition(TransitionType.Fade, () => {
			SequenceManager.FinishTransition();
			Camera CamCameraComponent = GameObject.Find("Camera").GetComponent<Camera>();
			_charaInfoObj = NGUITools.AddChild( _myTweener.gameObject, Resources.Load( "2D/Prefab/Party/UI_Root_CharaInfo" ) as GameObject );
			_charaInfoObj.transform.localPosition = new Vector3( 0, 0, -30 );
			_charaInfoObj.name = "UI_Root_CharaInfo";
			CharaInfo charaInfo = _charaInfoObj.GetComponentInChildren<CharaInfo>();
			charaInfo.Initialize(CamCameraComponent, gameObject, CharaInfo.SideMenuType.Helper);
			charaInfo.Show(item.friendInfo.card);
		});

	}
		
	//PanelCommonDialogのコールバック関数
	public void RequestCallback( string buttonName )
	{
		// The branch is chosen by comparing the label to the OK text set in Accept; any other
		// label is handled as cancel.
		if( buttonName == Text.Get("PanelBattleGUI_345") )
		{
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
			SequenceManager.ShowProgressIcon( true );
			DataManager.accessor.friendCommand( ( DP_RESULT result ) => { 
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) { return; }

				SequenceManager.ShowProgressIcon( false );
				// Whatever the result, the shown item and the confirmation are removed, then a new
				// dialog reports success or the error text from GetFriendErrMsg.
				Destroy( _targetItem.gameObject );
				_cmnDialog.Dismiss( true );
				var panel = NGUITools.AddChild ( _myTweener.gameObject , Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
				_cmnDialog = panel.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetOKButtonTxt( "OK" );
				if( result == DP_RESULT.DP_PROC_NORMAL )
				{
					_cmnDialog.SetCommonDialog( (bool res) => {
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
					_cmnDialog.SetCommonDialog( (bool res) => {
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
			}, FRIEND_OPERATION.OFFER, _foundFriendInfo.uid );
		}
		else
		{
			SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
			Destroy( _targetItem.gameObject );
			_cmnDialog.Dismiss( true );
		}
	}
	
	/// <summary>
	/// Call before BringIn to prefill the search box and have the panel destroy itself after
	/// dismissal.
	/// </summary>
	public void Initialize( string id )
	{
		_idToSearch = id;
		_isGenerated = true;
	}
	void OnClickExit()
	{
		// Closes a character view opened by ShowInfo and clears the reference so a later ShowInfo
		// can build a new one.
		if( _charaInfoObj != null )
		{
			if( SequenceManager.IsFinishTransition( TransitionType.Fade ) )
			{
				SequenceManager.FinishTransition();
			}
			
			_charaInfoObj.SetActive(false);
			Destroy(_charaInfoObj);
			_charaInfoObj = null;
		}
	}
	
	/// <summary>
	/// Exit requests go through Dismiss, so they are ignored while the panel is already out.
	/// </summary>
	void OnExit()
	{
		Dismiss();
	}
}
