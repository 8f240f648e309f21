/*
 * Runs the options screen: a left menu whose buttons map to OptionType values, one child panel
 * slot per value in _nullPanels, and frame sprites in _menuFrame that mark the selected entry.
 * SelectMenu turns a button name into an OptionType and asks for confirmation while a download or
 * an ID issue is in progress. It then hands off to ChangeMenu, which hides the previous panel
 * through RemovePrevPanel, builds the sub-panel on first use and records _curType. _curType is the
 * shared state behind panel visibility, frame highlighting and the in-progress checks. Name
 * changes are checked locally, sent to the server and written to DataManager only on success.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;

public class PanelOption : MonoBehaviour {
	/// <summary>
	/// Values double as indices into _nullPanels and _menuFrame and as the numeric suffix of menu
	/// button names, so reordering them changes which panel and button match; Max is the "no page"
	/// sentinel for _initialPage.
	/// </summary>
	public enum OptionType{ Events, NameChange, SoundSetting, Scenario, CharaList, ItemList, WebLink, OfficialWeb, Leaderboard, IssueID, Download, Top, Max };
	[SerializeField]
	public GameObject[] _nullPanels;
	public UISprite[] _menuFrame;
	public UIInput _inputUserName;
	public UIInput _inputHeroName;
	public UIButton _btnChangeName;
	public UIGrid _menuListGrid;
	public GameObject[] _objMenus;
	public GameObject _topTxt;
	public GameObject _nullLeftPages;
	public GameObject _nullCommonDialog;

	/// <summary>
	/// Static, so it can be set before this panel opens; Initialize consumes it once and resets it
	/// to Max.
	/// </summary>
	public static OptionType _initialPage = OptionType.Max;
	
	private GameObject _parentObj;
	private OptionType _curType;
	private readonly string _selFrame = "main_gui_window_21a";
	private readonly string _normalFrame = "main_gui_window_21";
	private PanelWebDialog _webDialog;
	private PanelItemList _panelItemList;
	private PanelSoundSetting _panelSoundSetting;
	private PanelDownload _panelDownload;
	private PanelIssueID _panelIssueID;
	private PanelScenarioTop _panelScenarioMenu;
	private PanelWebLinks _panelWebLink;
	private PanelWebLinks _panelEventLink;
	/// <summary>
	/// Last accepted non-empty input for each name field, restored when the player submits an empty
	/// field.
	/// </summary>
	private string _tmpUserName;
	private string _tmpHeroName;
	/// <summary>
	/// Set once the played-progress request completes or SetScenarioReady is called; after that,
	/// Scenario and CharaList skip the request.
	/// </summary>
	private bool _isScenarioReady;
	
	void Awake () {
		_parentObj = null;
		_panelItemList = null;
		_panelSoundSetting = null;
		_panelDownload = null;
		_panelIssueID = null;
		_panelScenarioMenu = null;
		_panelWebLink = null;
		_panelEventLink = null;
		_isScenarioReady = false;

		_curType = OptionType.Top;
		_menuListGrid.Reposition();
	}
	
	void Start () {
		// Fields start from the saved names, which also seed the fallback values used by
		// OnSubmitUser and OnSubmitHero.
		_inputHeroName.text = DataManager.user.player.heroName;
		_inputUserName.text = DataManager.user.player.name;
		_tmpUserName = _inputUserName.text;
		_tmpHeroName = _inputHeroName.text;
	}
	
	void Update () {
	}
	
	/// <summary>
	/// Always opens on the Top page first, then either jumps to a pending _initialPage or, if the
	/// panel was last left on Scenario, reopens the scenario menu.
	/// </summary>
	public void Initialize ( GameObject parentObj ) {
		_parentObj = parentObj;
		gameObject.SetActive(true);
		
		// Captured before the reset so that returning to this screen can restore the scenario
		// view.
		OptionType orgType = _curType;
		_curType = OptionType.Top;
		// Only the Top slot (index 11) is shown and every other slot is hidden, so _nullPanels
		// needs at least 12 entries.
		for(int i=0; i<_nullPanels.Length; i++){
			if( i == (int)_curType ){
				_nullPanels[i].SetActive(true);
				_topTxt.SetActive(true);
			}else{
				_nullPanels[i].SetActive(false);
			}
		}

		if(_initialPage != OptionType.Max ){

			ChangeMenu(_initialPage);
			_initialPage = OptionType.Max;
		
		}else if( orgType == OptionType.Scenario ){
			
			_topTxt.SetActive(false);
			SetScenarioMenu();
			// ChangeMenu isn't used on this path, so _curType is set by hand to keep the Scenario
			// frame highlighted by SetSelectBase.
			_curType = OptionType.Scenario;
			
		}
		
		SetSelectBase();
	}
	
	public void HideLeftPages( bool hide )
	{
		_nullLeftPages.SetActive(!hide);
	}
	
	public void SetScenarioReady (){
		_isScenarioReady = true;
	}
	
	public bool IsScenarioReady (){
		return _isScenarioReady;
	}
	
	/// <summary>
	/// Highlights the frame whose index equals _curType and resets the rest; MakePixelPerfect
	/// resizes each frame to its new sprite.
	/// </summary>
	void SetSelectBase () {
		for(int i=0; i<_menuFrame.Length; i++){
			if( i == (int)_curType ){
				_menuFrame[i].spriteName = _selFrame;
			}else{
				_menuFrame[i].spriteName = _normalFrame;
			}
			_menuFrame[i].MakePixelPerfect();
		}
	}

	/// <summary>
	/// Blank means empty after removing ASCII and full-width spaces, so "   " fails.
	/// </summary>
	bool isValidName ( string name )
	{
		string	work;

		work = name.Replace( " ", string.Empty );
		work = work.Replace( "　", string.Empty );

		if ( work.Length <= 0 ) return false;
		// The length limit counts the raw text, spaces included: "ab c" strips to "abc", which
		// passes, and has length 4, so it is valid, while any 7-character name fails.
		if ( name.Length > 6 ) return false;

		return true;
	}
	
	public void ReqNameChange() {
		//入力値を変更
		_inputUserName.text = _inputUserName.text.ToZenkaku();
		_inputHeroName.text = _inputHeroName.text.ToZenkaku();
		
		//セーブデータと同じなら移動しない
		if( DataManager.user.player.heroName == _inputHeroName.text && DataManager.user.player.name == _inputUserName.text ){
			// Unchanged names return before the sound plays and before the button is disabled, so
			// the button stays usable.
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		//二重送信を防ぐ
		_btnChangeName.isEnabled = false;
		
		//不正な値ならエラー発生
		if ( !isValidName(_inputHeroName.text) || !isValidName(_inputUserName.text) ) {
			// The button stays disabled until the error dialog's close callback re-enables it.
			SetNameErrorDialog( true );
			return;
		}

		// プログレス表示
		SequenceManager.ShowProgressIcon( true );

		// リクエスト送信
		DataManager.accessor.playerRename( 
			(DP_RESULT result) => {
				// Unity's overloaded == reports a destroyed component as null, so the callback
				// stops if the panel was destroyed while the request was in flight.
				DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
				if ( this == null ) return;

				// プログレス非表示
				SequenceManager.ShowProgressIcon( false );

				if ( result == DP_RESULT.SUCCESS ) {

					// リクエスト後データを書き換え 
					DataManager.user.player.name = _inputUserName.text;
					DataManager.user.player.heroName = _inputHeroName.text;

					//完了ポップアップ
					string msg = Text.Get("PanelOption_939") + _inputUserName.text + Text.Get("PanelOption_940");
					msg += Text.Get("PanelOption_941")+ _inputHeroName.text + Text.Get("PanelOption_942");
					SetCommonDialog( msg );
					_btnChangeName.isEnabled = true;
				} else {
					// On failure both fields are restored from save data; the button is re-enabled
					// only when the error dialog closes.
					_inputUserName.text = DataManager.user.player.name;
					_inputHeroName.text = DataManager.user.player.heroName;

					// Only ERR_USER_INVALID_NAME selects the invalid-name message; any other error
					// gets the generic one.
					SetNameErrorDialog( result == DP_RESULT.ERR_USER_INVALID_NAME );
				}
			},
			_inputUserName.text,
			_inputHeroName.text
		);
	}
	
	/// <summary>
	/// Builds the scenario top prefab under the Scenario slot on first use and fetches the player's
	/// progress first if it isn't loaded; either way the slot is shown and the panel is initialized
	/// with _parentObj.
	/// </summary>
	void SetScenarioMenu () {
		
		if( _panelScenarioMenu == null ){
		
			GameObject item = NGUITools.AddChild(_nullPanels[(int)OptionType.Scenario], Resources.Load("2D/Prefab/Scenario/PanelScenarioTop") as GameObject);
			_panelScenarioMenu = item.GetComponent<PanelScenarioTop>();
			
		}

		if( !_isScenarioReady ){
			
			SequenceManager.ShowProgressIcon(true);
			
			// 自キャラのプレイ進行状況
			DataManager.accessor.getUserPlayedProgress(
				(DP_RESULT res) => {
					
					// The progress icon is hidden before the null check, so it doesn't stay up if
					// this panel was destroyed.
					SequenceManager.ShowProgressIcon(false);
					DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
					if ( this == null ) return;
					
					_isScenarioReady = true;
					
					_nullPanels[(int)OptionType.Scenario].SetActive(true);
					_panelScenarioMenu.Initialize( _parentObj, _isScenarioReady );
				}
			);
			
		}else{
			
			_nullPanels[(int)OptionType.Scenario].SetActive(true);
			_panelScenarioMenu.Initialize( _parentObj, _isScenarioReady );
		}
	}
	
	/// <summary>
	/// Shows no panel of its own: once progress is loaded, it asks the parent object to open the
	/// character scenario through SendMessage.
	/// </summary>
	void SetCharaMenu () {
		
		if( !_isScenarioReady ){
			
			SequenceManager.ShowProgressIcon(true);
			
			// 自キャラのプレイ進行状況
			DataManager.accessor.getUserPlayedProgress(
				(DP_RESULT res) => {
					
					SequenceManager.ShowProgressIcon(false);
					DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
					if ( this == null ) return;
					
					_isScenarioReady = true;
					
					_parentObj.SendMessage("SelectScenario", PanelScenario.ScenarioType.Character);
				}
			);
			
		}else{
			
			_parentObj.SendMessage("SelectScenario", PanelScenario.ScenarioType.Character);
		}
	}
	
	/// <summary>
	/// Each Set* method below activates its slot and instantiates the prefab as a child of that
	/// slot only on first use, caching the component so later visits reuse the same instance.
	/// </summary>
	void SetItemList () {
		
		_nullPanels[(int)OptionType.ItemList].SetActive(true);
		
		if( _panelItemList == null ){
		
			GameObject item = NGUITools.AddChild(_nullPanels[(int)OptionType.ItemList], Resources.Load("2D/Prefab/Option/Panel_ItemList") as GameObject);
			_panelItemList = item.GetComponent<PanelItemList>();
		}
		
		_panelItemList.InitItemList();
	}
	
	void SetSoundSetting () {

		_nullPanels[(int)OptionType.SoundSetting].SetActive(true);
		_curType = OptionType.SoundSetting;
		
		if( _panelSoundSetting == null ){
		
			GameObject item = NGUITools.AddChild(_nullPanels[(int)OptionType.SoundSetting], Resources.Load("2D/Prefab/Option/PanelSoundSetting") as GameObject);
			_panelSoundSetting = item.GetComponent<PanelSoundSetting>();
		}
	}
	
	void SetWebLinkList () {
		
		_nullPanels[(int)OptionType.WebLink].SetActive(true);
		_curType = OptionType.WebLink;
		
		if( _panelWebLink == null ){
		
			GameObject item = NGUITools.AddChild(_nullPanels[(int)OptionType.WebLink], Resources.Load("2D/Prefab/Option/Panel_HelpList") as GameObject);
			_panelWebLink = item.GetComponent<PanelWebLinks>();
		}

		_panelWebLink.Initialize();
	}
	
	void SetEventList () {
		
		_nullPanels[(int)OptionType.Events].SetActive(true);
		_curType = OptionType.Events;
		
		if( _panelEventLink == null ){
		
			GameObject item = NGUITools.AddChild(_nullPanels[(int)OptionType.Events], Resources.Load("2D/Prefab/Option/Panel_EventPage") as GameObject);
			_panelEventLink = item.GetComponent<PanelWebLinks>();

		}
		
		_panelEventLink.Initialize();
	}
	
	
	void SetDownload () {
		_nullPanels[(int)OptionType.Download].SetActive(true);

		if( _panelDownload == null ){
		
			GameObject item = NGUITools.AddChild(_nullPanels[(int)OptionType.Download], Resources.Load("2D/Prefab/Option/PanelDownload") as GameObject);
			_panelDownload = item.GetComponent<PanelDownload>();
		}

		// The first-time explanation shows only until the client flag is set; its callback does
		// nothing beyond the null check.
		if( !DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_DATA_DOWNLOAD) ){
			FirstDesc.ShowFirstDesc( () => {
				DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
				if ( this == null ) return;
			}, eFirstDescID.DATA_DOWNLOAD, _nullCommonDialog, false );
		}
	}

	
	void SetIssueID () {
		_nullPanels[(int)OptionType.IssueID].SetActive(true);

		if( _panelIssueID == null ){
		
			GameObject item = NGUITools.AddChild(_nullPanels[(int)OptionType.IssueID], Resources.Load("2D/Prefab/Option/PanelIssueID") as GameObject);
			_panelIssueID = item.GetComponent<PanelIssueID>();
		}
		_panelIssueID.Initialize();
	}

	/// <summary>
	/// Must run before ChangeMenu updates _curType, because it reads _curType to know which slot is
	/// being left.
	/// </summary>
	void RemovePrevPanel ( OptionType type ){
		
		if( _curType == OptionType.Top ){
			// Panel-type menus replace the Top panel entirely; Scenario, CharaList, OfficialWeb
			// and Leaderboard keep it visible but hide its title text.
			if( type == OptionType.ItemList || type == OptionType.SoundSetting || 
				type == OptionType.NameChange || type == OptionType.IssueID ||
				type == OptionType.Download	  || type == OptionType.WebLink || type == OptionType.Events)
			{
				_nullPanels[(int)OptionType.Top].SetActive(false);
			}else{
				_topTxt.SetActive(false);
			}
			
		}else{
			
			// Leaving any other menu hides its slot, then Top is hidden or shown again by the same
			// split of menu types.
			_nullPanels[(int)_curType].SetActive(false);
			
			if( type == OptionType.ItemList || type == OptionType.SoundSetting || 
				type == OptionType.NameChange || type == OptionType.IssueID ||
				type == OptionType.Download	  || type == OptionType.WebLink || type == OptionType.Events)
			{
				_nullPanels[(int)OptionType.Top].SetActive(false);
			}else{
				_nullPanels[(int)OptionType.Top].SetActive(true);
				_topTxt.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Short-circuiting keeps _panelDownload from being read unless Download is current, which
	/// happens only after SetDownload has created it.
	/// </summary>
	public bool IsOnDownload () {
		return _curType == OptionType.Download &&
				_panelDownload.onDownload;
	}
	
	public bool IsSettingPassword () {
		return _curType == OptionType.IssueID &&
				_panelIssueID.IsInProgress();
	}
	
	/// <summary>
	/// Polls once per frame until no asset bundle load requests remain, then reports false so the
	/// caller goes on to switch menus.
	/// </summary>
	IEnumerator WaitFrame( System.Action<bool> callback ){
		
		while( AssetBundleManager.Get().GetLoadRequestNum() > 0 ){
			yield return new WaitForEndOfFrame();
		}
		
		callback(false);
	}
		
	/// <summary>
	/// Asks before leaving the download page; the answer passed to callback decides whether
	/// SelectMenu switches.
	/// </summary>
	public void CheckDownloadCancel ( System.Action<bool> callback ) {
		
		GameObject commonObj = NGUITools.AddChild(_nullCommonDialog , Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			commonObj.name = "Panel_Common";
			PanelCommonDialog panel = commonObj.GetComponent<PanelCommonDialog>();
		
		string msg = Text.Get("PanelOption_943");
		msg += Text.Get("PanelOption_944");
		panel.SetCommonDialog( (bool res) => {
			DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
			if ( this == null ) return;

			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss(true);
			panel = null;
			
			// true is passed straight back and the caller stays on Download; false calls
			// Download() on the panel, waits for pending asset bundle loads to drain, then reports
			// false.
			if( res ){
				callback(true);
			}else{
				_panelDownload.Download();
				
				StartCoroutine( WaitFrame(callback) );
			}
		}, PanelCommonDialog.TitleType.None, string.Empty , msg , true, true);
		
		panel.SetOKButtonTxt( Text.Get("PanelOption_945") );
		panel.SetCancelButtonTxt( Text.Get("PanelDownload_873"));
	}
		
	/// <summary>
	/// Polarity is the reverse of CheckDownloadCancel: true cancels the issue and lets the caller
	/// switch, while false keeps the ID page.
	/// </summary>
	public void CheckIssueIDCancel ( System.Action<bool> callback ) {
		
		GameObject commonObj = NGUITools.AddChild(_nullCommonDialog , Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			commonObj.name = "Panel_Common";
			PanelCommonDialog panel = commonObj.GetComponent<PanelCommonDialog>();
		
		string msg = Text.Get("PanelOption_946");
		msg += Text.Get("SeqCompose_635");
		panel.SetCommonDialog( (bool res) => {
			DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
			if ( this == null ) return;

			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss(true);
			panel = null;
			
			if( res ){
				_panelIssueID.CancelIssue();
			}
			
			callback(res);
		}, PanelCommonDialog.TitleType.None, string.Empty , msg , true, true);
		
		panel.SetOKButtonTxt( Text.Get( "PanelBattleGUI_345" ) );
		panel.SetCancelButtonTxt( Text.Get( "PanelBattleGUI_346" ) );
	}
	
	public void SelectMenu ( GameObject obj ){
		//メニューボタン名取得
		string findName = obj.name;
		// The text after the last '_' is the menu index, e.g. "Btn_Menu_5" gives "5", which is
		// ItemList.
		string findResult = findName.Substring (findName.LastIndexOf ('_') + 1);
		
		//差し替え先の画面種類取得
		int keyNum = 0;
		// A name without '_' uses the whole name, and a suffix that isn't a number leaves keyNum
		// at 0, which is Events.
		int.TryParse(findResult, out keyNum);
		OptionType type = (OptionType)keyNum;
		
		//同じボタンなら取り替えない
		if( _curType == type ){
			return;
		}
		
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		if( IsOnDownload() ){
			//ダウンロード中はDLキャンセルの確認
			CheckDownloadCancel( (ret) => {
				DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
				if ( this == null ) return;

				if( !ret  )	ChangeMenu( type );
			});
		}else if( IsSettingPassword() ){
			//パスワード発行中は発行キャンセルの確認
			CheckIssueIDCancel( (ret) => {
				DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
				if ( this == null ) return;

				
				if( ret ) ChangeMenu( type );
			});
		}else{
			ChangeMenu(type);
		}
	}
	
	/// <summary>
	/// Hides the old panel, fills the new one, then records it as current and refreshes the frame
	/// highlight.
	/// </summary>
	void ChangeMenu ( OptionType nextMenu ){
		
		RemovePrevPanel( nextMenu );
		
		//中身を入れ替え
		switch(nextMenu){
			case OptionType.Scenario:
				SetScenarioMenu();
				break;
			case OptionType.CharaList:
				SetCharaMenu();
				break;
			case OptionType.ItemList:
				SetItemList();
				break;
			case OptionType.SoundSetting:
				SetSoundSetting();
				break;
			case OptionType.NameChange:
				_nullPanels[(int)nextMenu].SetActive(true);
				break;
			case OptionType.WebLink: // ヘルプ機能
				SetWebLinkList();
				break;
			case OptionType.Events:
				SetEventList();
				break;
			case OptionType.OfficialWeb:
				// Opens an external page and returns the view to Top, which is why _curType isn't
				// overwritten below for OfficialWeb.
				Application.OpenURL("http://test.example.com/members/");
				_topTxt.SetActive(true);
				_curType = OptionType.Top;
				break;
			case OptionType.IssueID:
				SetIssueID();
				break;
			case OptionType.Download:
				SetDownload();
				break;
			case OptionType.Leaderboard:
				// Leaderboard fills no slot, yet _curType still becomes Leaderboard, so leaving it
				// later hides that slot index.
				GameCenterManager.Instance.ShowLeaderboardUI();
				break;
		}
		
		if(nextMenu != OptionType.OfficialWeb) _curType = nextMenu;
		
		SetSelectBase();
	}
	
	/// <summary>
	/// Shows either the invalid-name message or a generic failure message; closing the dialog
	/// reverts bad input and re-enables the change button.
	/// </summary>
	void SetNameErrorDialog( bool isInvalidName ) {
		GameObject commonObj = NGUITools.AddChild(_nullCommonDialog , Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			commonObj.name = "Panel_Common";
			PanelCommonDialog panel = commonObj.GetComponent<PanelCommonDialog>();
		
			string msg;
			if ( isInvalidName ) {
				msg = Text.Get("PanelOption_947") + Text.Get("PanelOption_948") + Text.Get("PanelOption_949");
			} else {
				msg = Text.Get("PanelOption_950") + Text.Get("PanelOption_951");
			}

			panel.SetCommonDialog( (bool ret) => {
				DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
				if ( this == null ) return;

				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				panel.Dismiss(true);
				panel = null;
				
				//元に戻す
				if ( !isValidName(_inputHeroName.text) ) _inputHeroName.text = DataManager.user.player.heroName;
				if ( !isValidName(_inputUserName.text) ) _inputUserName.text = DataManager.user.player.name;
				_btnChangeName.isEnabled = true;
			}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false);
			
			panel.SetOKButtonTxt( Text.Get("U_Panel_Common_17") );
	}
	
	/// <summary>
	/// One-button message dialog that closes itself when tapped, with nothing else done on close.
	/// </summary>
	void SetCommonDialog( string msg ) {
		GameObject commonObj = NGUITools.AddChild(_nullCommonDialog , Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			commonObj.name = "Panel_Common";
			PanelCommonDialog panel = commonObj.GetComponent<PanelCommonDialog>();
		
			panel.SetCommonDialog( (bool ret) => {
				DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
				if ( this == null ) return;

				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				panel.Dismiss(true);
				panel = null;
			}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false);
			
			panel.SetOKButtonTxt( Text.Get("U_Panel_Common_17") );
	}
	
	/// <summary>
	/// An empty submit restores the last accepted name; a non-empty one is converted with ToZenkaku
	/// and becomes the new fallback.
	/// </summary>
	void OnSubmitUser (string inputTxt) {
		if( string.IsNullOrEmpty(inputTxt) ){
			_inputUserName.text = _tmpUserName;
		}else{
			inputTxt = inputTxt.ToZenkaku();
			_inputUserName.text = inputTxt;
			_tmpUserName = inputTxt;
		}
	}
	void OnSubmitHero (string inputTxt) {
		if( string.IsNullOrEmpty(inputTxt) ){
			_inputHeroName.text = _tmpHeroName;
		}else{
			inputTxt = inputTxt.ToZenkaku();
			_inputHeroName.text = inputTxt;
			_tmpHeroName = inputTxt;
		}
	}
}
