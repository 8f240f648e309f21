/*
 * Fills one friend-list row for a manage, notice or search page, with name, rank, last play time,
 * job, status and action buttons. AP friends get two more buttons, which send and receive AP
 * through the server. Initialize requests the character icon, and Update polls until it arrives.
 * Accept and Reject go to the owner by SendMessage. AP results update the buttons and the cached
 * friend, then call InitializeButtons on the owner. The icon opens a character info panel that the
 * Android back key or OnClickExit closes.
 */
using UnityEngine;
using System.Linq;

public class FriendListItem : MonoBehaviour {

	public UITexture _charaIcon;
	public UILabel _friendName;
	public UILabel _friendRank;
	public UILabel _lastPlayTime;
	public UILabel _statusLabel;
	public UILabel _statusValue;
	public UISprite _jobPanel;
	public UISprite _jobIcon;
	public GameObject[] _buttons;
	public UILabel[] _buttonLabel;
	public UIButton[] _APButtons;		// APあげるボタン  //

	private string[] _jobPanelTable = {
		"main_gui_HelperJobPlate_Red",
		"main_gui_HelperJobPlate_Yellow",
		"main_gui_HelperJobPlate_Purple",
		"main_gui_HelperJobPlate_Green",
		"main_gui_HelperJobPlate_Blue",
		null,
	};

	private string[] _jobIconTable = {
		"main_gui_JobIcon00",
		"main_gui_JobIcon01",
		"main_gui_JobIcon02",
		"main_gui_JobIcon03",
		"main_gui_JobIcon04",
		null,
	};

	private FriendInfo		_myInfo;				// 自分のデータ
	private string			_iconTexName = null;	// アイコン読込テクスチャ名
	/// <summary>
	/// Set from Initialize, and it guards every _APButtons access in Initialize and UpdateTimeLeft.
	/// </summary>
	private bool			_apFriend = false;
	private GameObject		_eventReciever;			// イベントレシーバー
	private GameObject 		_charaInfoObj = null;	// キャラ情報オブジェクト
	
	readonly int _maxValTxtNum = 4;
	readonly float _defValFontSize = 34.0f;		// 両端SIZE34
	
	/// <summary>
	/// 自分のステータス取得
	/// </summary>
	public FriendInfo friendInfo {
		get { return _myInfo; }
	}

	void Awake()
	{
		_charaInfoObj = null;
	}
	
	void Update (){
		// アイコン更新
		if( _iconTexName != null )
		{
			Texture2D icon = AssetBundleManager.Get().GetObject(typeof(Texture2D), _iconTexName) as Texture2D;
			if( icon != null )
			{
				_charaIcon.enabled = false;
				_charaIcon.mainTexture = icon;
				_charaIcon.enabled = true;
				// Clearing the name ends the per-frame lookup once the bundle has returned the
				// texture.
				_iconTexName = null;
			}
		}
		//Panel_Commonがある場合終了
		if(SequenceManager.IsAndroidBack() &&
		   _charaInfoObj != null &&
		   !SequenceManager.GetBlockFlag() &&
		   GameObject.Find("Panel_Common") == null &&
		   GameObject.Find("Panel_Common(Clone)") == null)
		{
			// Back closes the character info panel only when one is open, input is not blocked and
			// no Panel_Common dialog exists under either name.
			SoundManager.GetSePlayer().PlaySE ("SE_CANCEL");
			OnClickExit();
		}
	}
	
	/// <summary>
	/// 初期化　Ｆｒｉｅｎｄデータで初期化するよ
	/// </summary>
	/// <param name="info">Info.</param>
	/// <param name="owner">Owner.</param>
	public void Initialize( FriendInfo info, GameObject owner, SeqFriend.PageType type, bool apfriend=false )
	{
		_myInfo = info;
		_eventReciever = owner;
		_apFriend = apfriend;
		if (_buttons.Length == 0) { // the prefab's buttons: 0 remove/accept, 1 reject; the AP prefab adds 2 send AP, 3 get AP
			// AP rows get four buttons and three labels, and other rows get two of each.
			_buttons = new GameObject[apfriend ? 4 : 2]; _buttonLabel = new UILabel[apfriend ? 3 : 2];
			for (int i = 0; i < _buttons.Length; i++) { _buttons[i] = NGUITools.AddChild(gameObject); _buttons[i].name = "_buttons" + i; }
			// In the AP layout, labels skip button 1: label 0 goes on button 0, label 1 on button
			// 2 and label 2 on button 3.
			for (int i = 0; i < _buttonLabel.Length; i++) _buttonLabel[i] = NGUITools.AddChild<UILabel>(_buttons[apfriend && i > 0 ? i + 1 : i]);
			// The buttons at 2 and 3 become _APButtons[0] (send) and [1] (get), the indices every
			// AP method uses.
			if (apfriend) _APButtons = new UIButton[] { _buttons[2].AddComponent<UIButton>(), _buttons[3].AddComponent<UIButton>() };
		}
		if(_apFriend){
			// Both AP buttons are enabled first, so the receive flag and UpdateTimeLeft below
			// decide what ends up disabled.
			_APButtons[0].isEnabled = true;
			_APButtons[1].isEnabled = true;
		}

		{
			// The ID is zero-padded, so 42 gives cha_2d_icon_00042, and the blank icon shows until
			// Update finds this texture.
			_iconTexName = string.Format ("cha_2d_icon_{0:D5}", info.card.ID);
			AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", _iconTexName);
			_charaIcon.mainTexture = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
		}
		
		_friendName.text = info.name;
		_friendRank.text = info.lv.ToString();
		
		_lastPlayTime.text = DataManager.getDiffTime (info.lasttime, false);
		
		// Only the search page sets the status here; other pages keep their status labels until
		// SetParamStatus is called.
		if (type == SeqFriend.PageType.Search) {
			SetParamStatus (SeqFriend.SortType.Level);
		}

		// ジョブ表記
		charaParameter param = DataManager.chara.get (info.card.ID);
		_jobPanel.spriteName = Constants.JOB_PLATE_TABLE[param.jobtype];
		_jobIcon.spriteName = Constants.JOB_ICON_TABLE[param.jobtype];
		
		switch (type) {
			case SeqFriend.PageType.Manage:
				// Manage page with AP: remove, send and get are shown, reject is hidden, and
				// labels 1 and 2 get their texts.
				if(_apFriend){
					_buttons[1].SetActive(false);
					_buttons[2].SetActive(true);
					_buttons[3].SetActive(true);
					_buttons[0].SetActive(true);
					_buttonLabel[1].text = Text.Get ("FriendListItem_05");	
					_buttonLabel[2].text = Text.Get ("FriendListItem_06");
				}else{
					_buttons[0].SetActive(true);
					_buttons[1].SetActive(false);
					_buttonLabel[0].text = Text.Get ("FriendListItem_652");
				}
				break;
			case SeqFriend.PageType.Notice:
				_buttons[1].SetActive(true);
				_buttons[0].SetActive(true);
				if(_apFriend){
					_buttons[2].SetActive(false);
					_buttons[3].SetActive(false);
					_buttonLabel[0].text = Text.Get ("FriendListItem_654");
				}else{
					_buttonLabel[0].text = Text.Get ("FriendListItem_653");
					_buttonLabel[1].text = Text.Get ("FriendListItem_654");
				}
				break;
			case SeqFriend.PageType.Search:
				_buttons[1].SetActive(true);
				_buttons[0].SetActive(true);
				_buttonLabel[0].text = Text.Get ("FriendListItem_655");
				_buttonLabel[1].text = Text.Get ("FriendListItem_656");
				// ドラッグ無効
				UIDragPanelContents[] contents = GetComponentsInChildren<UIDragPanelContents>();
				foreach( UIDragPanelContents content in contents )
				{
					content.enabled = false;
				}
				break;
		}
		
		// APやり取りボタン無効制御
		if(_apFriend){
			// The receive button is usable only when able_receive_ap is exactly 1, and DisableGet
			// sets it to 0 after a receive.
			_APButtons[1].isEnabled = (info.able_receive_ap == 1)?true:false;
		}

		// Runs last, so a pending send cooldown overrides the enabled send button and changes
		// label 1.
		UpdateTimeLeft();
	}
	
	public void UpdateTimeLeft() {
		// APを送って24時間たっていない場合は残り時間を表示する

		if (_myInfo.send_ap_remaining_time > 0) {

			// The remaining time is divided by 60 twice and rounded up, so 3700 gives 2 ("2hrs")
			// and 3600 gives 1 ("1hr").
			int h = Mathf.CeilToInt(_myInfo.send_ap_remaining_time/60.0f/60.0f);

			if(h>1)
			{
				_buttonLabel[1].text = h.ToString() + "hrs";
			}else{
				_buttonLabel[1].text = h.ToString() + "hr";
			}
			// ボタンを無効化する
			if(_apFriend){
				_APButtons[0].isEnabled = false;
			}
		}
	}

	/// <summary>
	/// ステータス変更
	/// </summary>
	/// <param name="type">Type.</param>
	public void SetParamStatus( SeqFriend.SortType type )
	{
		switch (type) {
		case SeqFriend.SortType.Hp:
			_statusLabel.text = Text.Get ("Common_HP");
			_statusValue.text = (_myInfo.card.HP ).ToString ();
			break;
		case SeqFriend.SortType.Attack:
			_statusLabel.text = Text.Get ("Common_ATK");
			// For example, ATK 500 with weaponAttack 3 shows 800.
			int atk = _myInfo.card.ATK + (_myInfo.card.weaponAttack * 100);
			_statusValue.text = atk.ToString();
			break;
		default:
			_statusLabel.text = Text.Get ("Common_Lvl");
			_statusValue.text = _myInfo.card.lv.ToString ();
			break;
		}

		// 複数行表示の場合はステータス内容部のフォントの大きさを可変させる (34 を上限とする)
		Vector3 statusScale = _statusValue.transform.localScale;
		
		if (_statusValue.text.Length > _maxValTxtNum) {
			// Six characters give 34 * 4 / 6 ≈ 22.7, and four or fewer keep 34. Only x changes.
			statusScale.x = _defValFontSize * _maxValTxtNum / _statusValue.text.Length;
		} else {
			statusScale.x = _defValFontSize;
		}
		_statusValue.transform.localScale = statusScale;
	}
	
	/// <summary>
	/// 承認ボタン押下
	/// </summary>
	void OnClickAccept()
	{
		// The owner receives this row as the argument, so it can read friendInfo from it.
		SoundManager.GetSePlayer().PlaySE ("SE_TOUCH");
		
		// アイテムに対する操作
		_eventReciever.SendMessage("Accept", this);
	}
	
	/// <summary>
	/// 拒否ボタン押下
	/// </summary>
	void OnClickReject()
	{
		SoundManager.GetSePlayer().PlaySE ("SE_TOUCH");
		
		// アイテムに対する操作
		_eventReciever.SendMessage("Reject", this);
	}
	
	/// <summary>
	/// アイコンクリック(3Dモデル見大仕様変更対応)
	/// </summary>
	void OnClickIcon()
	{	
		SoundManager.GetSePlayer().PlaySE ("SE_TOUCH");
		
		var cameraObj = GameObject.Find("Camera").GetComponent<Camera>();
		// The panel is parented to the owner at z -30, and CharaInfo gets this row's object to
		// show the friend's card.
		_charaInfoObj = NGUITools.AddChild(_eventReciever, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject);
		_charaInfoObj.transform.localPosition = new Vector3(0.0f, 0.0f, -30.0f);
		if( Utility.CheckForIPAD() )
		{
			// UI_Root の拡大に合わせて調整
			_charaInfoObj.transform.localScale = new Vector3(1.12f, 1.12f, 1.12f);
		}
		
		_charaInfoObj.name = "UI_Root_CharaInfo";
		
		CharaInfo  info = _charaInfoObj.GetComponentInChildren<CharaInfo>();
		info.Initialize(cameraObj, this.gameObject, CharaInfo.SideMenuType.Helper);
		info.Show(_myInfo.card);
	}
	
	/// <summary>
	/// 閉じるボタンクリック
	/// </summary>
	void OnClickExit()
	{
		if(_charaInfoObj != null) {
			DestroyObject( _charaInfoObj );
			_charaInfoObj = null;
		}
	}
	
	void DisableGet() {
		// Single throws unless exactly one cached friend has this uid.
		FriendInfo friend = DataManager.user.friendList.Single (s => s.uid == this._myInfo.uid);
		friend.able_receive_ap = 0;
	}
	
	#region APのやりとり
	void OnClickSend() {	// APを送る		
		// The progress icon stays up until the server callback runs, and the callback hides it on
		// both outcomes.
		SequenceManager.ShowProgressIcon (true);
				
		DataManager.accessor.friendSendAP((DP_RESULT res) => {
			SequenceManager.ShowProgressIcon (false);
			if (res == DP_RESULT.OK) {
				
				// Panel_Commonをロード
				GameObject commonDialog = NGUITools.AddChild(_eventReciever, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				// The confirmation dialog is parented to the owner at z -600, and its OK callback
				// only dismisses it.
				commonDialog.transform.localPosition = new Vector3(0.0f, 0.0f, -600.0f);
				PanelCommonDialog _cmnDialog = commonDialog.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog(delegate(bool result) {
					// ok
					_cmnDialog.Dismiss(true);
				}, PanelCommonDialog.TitleType.CommonBase, Text.Get ("FriendListItem_09"), Text.Get ("FriendListItem_10"), true, false);
				// 時間表示
				UpdateTimeLeft();
				if(_APButtons.Length>0){
					_APButtons[0].isEnabled = false;
				}
				// After a send, the row disables its own send button before the owner refreshes
				// its buttons.
				_eventReciever.SendMessage("InitializeButtons");
				
			}else {
				SequenceManager.SetErrorWindow((bool res1) => {
					// The callback can run after this row is destroyed, and Unity's overloaded ==
					// makes a destroyed component compare equal to null.
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null){ return ;}
				}, Text.Get ("FriendList_Error_01"), "OK", null);
			}			
		}, _myInfo.uid);		
	}
	
	void OnClickGet() {	// APを貰う
		SequenceManager.ShowProgressIcon (true);
		
		// On success, the receive button is disabled, the cached friend is marked as unable to
		// receive and the owner refreshes; on failure, only an error window appears.
		DataManager.accessor.friendReceiveAP((DP_RESULT res, daTransferAP daAP)=> {
			SequenceManager.ShowProgressIcon (false);
			if (res == DP_RESULT.OK) {
				// Panel_Commonをロード
				GameObject commonDialog = NGUITools.AddChild(_eventReciever, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				commonDialog.transform.localPosition = new Vector3(0.0f, 0.0f, -600.0f);
				PanelCommonDialog _cmnDialog = commonDialog.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog(delegate(bool result) {
					// ok
					_cmnDialog.Dismiss(true);
				}, PanelCommonDialog.TitleType.CommonBase, Text.Get ("FriendListItem_09"), Text.Get ("FriendListItem_11"), true, false);
				if(_APButtons.Length > 0){
					_APButtons[1].isEnabled = false;
				}
				DisableGet();
				_eventReciever.SendMessage("InitializeButtons");
			}else {
				SequenceManager.SetErrorWindow((bool res1) => {
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null){ return ;}
				}, Text.Get ("FriendList_Error_01"), "OK", null);
			}
		}, _myInfo.uid);
	}
	
	
	// SendAPに変更（送る
	public void SetSendBtnActive(bool value) {
		// Does nothing when _APButtons is empty.
		if(_APButtons.Length>0){
			_APButtons[0].isEnabled = value;
		}
	}
	
	// ReceiveAPに変更(もらう
	public void SetReceiveBtnActive(bool value) {
		if(_APButtons.Length>0){
			_APButtons[1].isEnabled = value;
		}
	}
	#endregion	
}
