/*
 * Drives a tabbed main menu. Left-hand buttons whose names end in a MenuType number call
 * SelectMenu, which may first ask whether to leave a running download or ID entry; ChangeMenu then
 * hides the previous page through RemovePrevPanel and fills the new one. Each page lives in a
 * container in _nullPanels indexed by MenuType, and most pages load their content prefab from
 * Resources on the first visit and reuse it after that. The options page opens sub-pages in
 * _optionPanels indexed by OptionType, and OnBackButton steps back out of them. Initialize must
 * run before the menu is used, because several pages send messages to the parent object it stores.
 * A name-change form checks names against a length limit and a word list loaded in Start, then
 * sends the rename through DataManager.accessor.
 */
using UnityEngine;
using System.Collections;

public class PanelMenu : MonoBehaviour {

	/// <summary>
	/// The values double as indices. Each member below Top indexes both _nullPanels and _menuFrame,
	/// Top's page is the last entry of _nullPanels, and Max is the array length and also the "no
	/// page" marker.
	/// </summary>
	public enum MenuType{
		Events,
		OptionsList,
		HelpList,
		Story,
		Arcana,
		ItemList,
		WebList,
		Leaderboard,
		Update,
		Top,
		Max
	};
	/// <summary>
	/// A one-shot request read by Initialize: when it is anything but Max, that page opens and the
	/// value is reset to Max.
	/// </summary>
	public static MenuType		_initialPage = MenuType.Max;
	
	public GameObject[]			_nullPanels;
	public GameObject[] 		_optionPanels;

	public UISprite[]			_menuFrame;
	public UIInput				_inputUserName;
	public UIInput				_inputHeroName;

	public UIButton				_btnChangeName;

	public UIGrid				_menuListGrid;

	public GameObject[] 		_objMenus;
	
	public GameObject			_topTxt;
	public GameObject			_nullLeftPages;
	public GameObject			_nullCommonDialog;

	public UILabel				_socialLabel;

	/// <summary>
	/// The page currently shown; Top means the start page with no tab selected.
	/// </summary>
	private PanelMenu.MenuType	_curType;
	/// <summary>
	/// Which option sub-page is open; it only matters while _curType is OptionsList.
	/// </summary>
	private PanelMenu.OptionType	_curOptionType;
	private GameObject			_parentObj;

	private PanelOptionList		_panelOptionlist;
	private PanelWebDialog		_webDialog;
	private PanelItemList		_panelItemList;
	private PanelSettings		_panelSetting;
	private PanelDownload		_panelDownload;
	private PanelIssueID		_panelIssueID;
	private PanelScenarioTop	_panelScenarioMenu;
	private PanelLanguageSetting _panelLanguageSetting;
	private PanelSocialList		_panelSocial;
	
	private PanelWebLinks		_panelHelpList;
	private PanelWebLinks		_panelEventLink;
	private PanelWebLinks		_panelWebList;
		
	/// <summary>
	/// The last non-empty text submitted in each name field, restored when a field is submitted
	/// empty.
	/// </summary>
	private string				_tmpUserName;
	private string				_tmpHeroName;

	private readonly string		_selFrame = "main_gui_window_21a";
	private readonly string		_normalFrame = "main_gui_window_21";

	/// <summary>
	/// Lines of the word list, compared case-insensitively as substrings of a name.
	/// </summary>
	private string[]			_bannedText;

	/// <summary>
	/// Set once the played-progress request has completed, so Story and Arcana fetch it only once
	/// per instance.
	/// </summary>
	private bool				_isScenarioReady;

	private enum NameCheckResult{
		OK,
		LengthErr,
		BannedErr,
		ConnectErr,
	}
	private enum OptionType{
		ChangeName,
		Settings,
		IssueID,
		Language,
	}
	
	void Awake(){
		_parentObj = null;
		if( _nullPanels.Length == 0 ){	// the prefab's pages (one per MenuType), option pages, and menu buttons "<type>_<n>" with their frames
			// The sizes follow the enums: Max containers (one extra for the Top page), one option
			// page per OptionType, and one button per tab before Top.
			_nullPanels = new GameObject[(int)MenuType.Max]; _optionPanels = new GameObject[4]; _menuFrame = new UISprite[(int)MenuType.Top];
			for(int i=0;i<_nullPanels.Length;i++){ _nullPanels[i] = NGUITools.AddChild(gameObject); _nullPanels[i].name = "_nullPanel" + (MenuType)i; }
			for(int i=0;i<_optionPanels.Length;i++){ _optionPanels[i] = NGUITools.AddChild(gameObject); _optionPanels[i].name = "_optionPanel" + (OptionType)i; }
			_inputUserName.eventReceiver = _inputHeroName.eventReceiver = gameObject; _inputUserName.functionName = "OnSubmitUser"; _inputHeroName.functionName = "OnSubmitHero";
			for(int i=0;i<_menuFrame.Length;i++){
				GameObject btn = NGUITools.AddChild(_menuListGrid.gameObject);
				// SelectMenu parses the trailing number back into a MenuType, e.g. "Story_3"
				// selects index 3.
				btn.name = (MenuType)i + "_" + i;
				_menuFrame[i] = btn.AddComponent<UISprite>();
				UIButtonMessage msg = btn.AddComponent<UIButtonMessage>();
				msg.target = gameObject;
				msg.functionName = "SelectMenu";
			}
		}

		// The cached panel components are cleared so these pages create their prefab on the first
		// visit.
		_panelItemList = null;
		_panelSetting = null;
		_panelDownload = null;
		_panelIssueID = null;
		_panelScenarioMenu = null;
		_panelHelpList = null;
		_panelEventLink = null;
		_panelLanguageSetting = null;
		
		_isScenarioReady = false;

		// Starting on Top means the first Initialize shows the start page.
		_curType = MenuType.Top;
		_menuListGrid.Reposition();
	}
	// Use this for initialization
	void Start () {
		_inputHeroName.text = DataManager.user.player.heroName;
		_inputUserName.text = DataManager.user.player.name;

		_tmpUserName = _inputUserName.text;
		_tmpHeroName = _inputHeroName.text;

		// Each line of this text resource becomes one banned entry.
		TextAsset asset = ( TextAsset)Resources.Load( "CC_Black_Listed_Words" );
		_bannedText = asset.text.Split('\n');		
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void Initialize(GameObject parentObj){
		_parentObj = parentObj;

		// main menu display
		gameObject.SetActive( true );

		// The previous page is kept so that coming back from the Story page can reopen it below.
		MenuType store = _curType;
		_curType = MenuType.Top;

		// リセット
		int min = (int)_curType;
		// Only the Top container (index 9) stays active; every tab page is hidden.
		for(int i=0; i<_nullPanels.Length;i++){
			if( i == min ){
				_nullPanels[i].SetActive(true);
				_topTxt.SetActive(true);
			}else{
				_nullPanels[i].SetActive(false);
			}
		}

		// 状態に合わせてボタンの画像変更
		int num = _menuFrame.Length;
		for(int i=0;i<num;i++){
			// Restores the unselected icons, named from the one-based index: index 0 gives
			// "menu_icon_01".
			_menuFrame[i].spriteName = "menu_icon_0"+(i+1);
		}

		foreach(var item in _optionPanels){
			item.SetActive(false);
		}
		
		// A pending _initialPage takes priority over the Story restore, and it is cleared so later
		// Initialize calls open Top.
		if( _initialPage != MenuType.Max ){
			ChangeMenu( _initialPage );
			_initialPage = MenuType.Max;
		}
		else if( store == MenuType.Story ){ // ストーリーメニュー状態から切り替わったときはストーリーメニュー表示
			_topTxt.SetActive(false);

			SetScenarioMenu();
			_curType = MenuType.Story;
		}

		// GooglePlayの場合はGPGのボタンになるよ
		_socialLabel.text = Text.Get("GooglePlay_Button_Title");
		
	}
	
	public void HideLeftPages( bool hide ){
		_nullLeftPages.SetActive( !hide );
	}

	public void SetScenarioReady(){
		_isScenarioReady = true;
	}
	public bool IsScenarioReady(){
		return _isScenarioReady;
	}

	/// <summary>
	/// Highlights the frame of the current tab. When _curType is Top, no index matches, because
	/// _menuFrame has one entry fewer than the page list, so every frame is drawn normal.
	/// </summary>
	private void SetSelectBase(){
		int cnt = _menuFrame.Length;
		for(int i=0;i<cnt;i++){
			if( i == (int)_curType ){
				_menuFrame[i].spriteName = _selFrame;
				_menuFrame[i].MakePixelPerfect();
			}
			else{
				_menuFrame[i].spriteName = _normalFrame;
				_menuFrame[i].MakePixelPerfect();
			}

		}
	}

	// 名前の長さチェック＆BANリストチェック
	private NameCheckResult isValidName( string name ){
		// Spaces do not count toward the length, so "Ab Cd" is measured as "AbCd", length 4.
		string buf = name.Replace(" ","");	//半角スペース消去
		buf = buf.Replace("　","");			//全角スペース消去
		// length
		if( buf.Length < 0 || 6 < buf.Length ){
			// Reached for any name longer than six characters after stripping, e.g. "abcdefg"; an
			// empty name passes this check.
			return NameCheckResult.LengthErr;
		}

		// banned
		buf = buf.ToLower();
		int num = _bannedText.Length;
		for(int i=0;i<num;i++){
			// Entries that are a single space are skipped; any other entry found anywhere in the
			// lowered name rejects it.
			if( buf.Contains( _bannedText[i].ToLower() ) && _bannedText[i] != " "){
				return NameCheckResult.BannedErr;
			}
		}
		
		return NameCheckResult.OK;
	}
	/// <summary>
	/// Nothing happens while both fields still match the stored names.
	/// </summary>
	public void ReqNameChange(){
		if(
			(DataManager.user.player.heroName == _inputHeroName.text) &&
			(DataManager.user.player.name == _inputUserName.text) ){
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		// The button stays disabled until a dialog callback or the rename result re-enables it,
		// which blocks repeated submits.
		_btnChangeName.isEnabled = false;
		NameCheckResult heroRes = isValidName( _inputHeroName.text );
		NameCheckResult userRes = isValidName( _inputUserName.text );
		// The hero name is reported first; when both names fail, only its error is shown.
		if( heroRes != NameCheckResult.OK || userRes != NameCheckResult.OK ){
			if( heroRes != NameCheckResult.OK ){
				SetNameErrorDialog( heroRes );
				return;
			}else{
				SetNameErrorDialog( userRes );
				return;
			}
		}
		SequenceManager.ShowProgressIcon(true);

		// The stored names change only on an OK result. The callback first checks, through Unity's
		// overloaded null comparison, whether this component has been destroyed.
		DataManager.accessor.playerRename((result) => {
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
			if( this == null ){
				return;
			}
			if(result == DP_RESULT.OK)
			{
				DataManager.user.player.name = _inputUserName.text;
				DataManager.user.player.heroName = _inputHeroName.text;
				string msg = Text.Get("PanelOption_939") + _inputUserName.text + ".\n";
				msg += Text.Get("PanelOption_941") + _inputHeroName.text + ".";
				SetCommonDialog( msg );
				_btnChangeName.isEnabled = true;
			}else{
// エラー側でなげちゃうけどここでリセットしとくフェイルセーフ
_inputUserName.text = DataManager.user.player.name;
_inputHeroName.text = DataManager.user.player.heroName;
// The fields are already reverted to the stored names. The invalid-name branch re-checks those
// names and falls back to the generic message if they pass; its dialog re-enables the button when
// closed. Other failures only re-enable the button, with no dialog.
if( result == DP_RESULT.ERR_USER_INVALID_NAME ){
	// 使えない文字含んでた
	heroRes = isValidName( _inputHeroName.text );
	userRes = isValidName( _inputUserName.text );
	if( heroRes != NameCheckResult.OK ){
		SetNameErrorDialog( heroRes );
	}else if( userRes != NameCheckResult.OK ){
		SetNameErrorDialog( userRes );
	}else{
		heroRes = NameCheckResult.ConnectErr;
		SetNameErrorDialog( heroRes );
	}
}else{
	// 通信エラーとか
	_btnChangeName.isEnabled = true;
}
			}
		}, _inputUserName.text, _inputHeroName.text);
	}
	
	/// <summary>
	/// The Story page puts the PanelScenarioTop prefab under _nullPanels[3] once. The page is shown
	/// only after played progress is available, and that progress is fetched here on first use.
	/// </summary>
	private void SetScenarioMenu(){
		_curType = MenuType.Story;

		// 生成済みの場合は生成処理飛ばす
		if(_panelScenarioMenu == null)
		{
			GameObject newObj = NGUITools.AddChild(_nullPanels[3], Resources.Load( "2D/Prefab/Scenario/PanelScenarioTop" ) as GameObject);//exported sourceObject
			_panelScenarioMenu = newObj.GetComponent< PanelScenarioTop >();
		}

		// シナリオロード済みかどうか
		if( !_isScenarioReady ){
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.getUserPlayedProgress( (res) =>{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				if( this == null ){
					return;
				}
				_isScenarioReady = true;
				
				_nullPanels[3].SetActive(true);
				_panelScenarioMenu.Initialize( _parentObj, _isScenarioReady );
			});
		}
		else{
			_nullPanels[3].SetActive(true);
			_panelScenarioMenu.Initialize( _parentObj, _isScenarioReady );
		}
	}

	/// <summary>
	/// Arcana has no page of its own. Once progress is loaded, it asks the parent through
	/// SendMessage to open the character scenario.
	/// </summary>
	private void SetCharaMenu(){
		_curType = MenuType.Arcana;

		// シナリオロード済みかどうか
		if( !_isScenarioReady ){
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.getUserPlayedProgress( (res) =>{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				if( this == null ){
					return;
				}
				_isScenarioReady = true;

				_parentObj.SendMessage( "SelectScenario", PanelScenario.ScenarioType.Character );
			});
		}
		else{
			_parentObj.SendMessage( "SelectScenario", PanelScenario.ScenarioType.Character );
		}
	}
	
	private void SetItemList(){
		_curType = MenuType.ItemList;
		_nullPanels[5].SetActive(true);

		// Same lazy pattern as the other pages: the prefab is created on the first visit, and the
		// panel is re-initialized on every visit.
		if( _panelItemList == null ){
			GameObject newObj = NGUITools.AddChild(_nullPanels[5], Resources.Load( "2D/Prefab/Option/Panel_ItemList" ) as GameObject);//exported sourceObject
			_panelItemList = newObj.GetComponent< PanelItemList >();
		}
		_panelItemList.InitItemList();
	}
	
	private void SetOptionList(){
		
		_nullPanels[1].SetActive(true);
		_curType = MenuType.OptionsList;
		
		if( _panelOptionlist == null ){
			GameObject newObj = NGUITools.AddChild(_nullPanels[1], Resources.Load( "2D/Prefab/Option/Panel_OptionList" ) as GameObject);//exported sourceObject
			_panelOptionlist = newObj.GetComponent< PanelOptionList >();
		}
		_panelOptionlist.Initialize( gameObject );
	}
	
	private void SetWebList(){
		_nullPanels[6].SetActive(true);
		_curType = MenuType.WebList;
		
		if( _panelWebList == null ){
			GameObject newObj = NGUITools.AddChild(_nullPanels[6], Resources.Load( "2D/Prefab/Option/Panel_OfficialWeb" ) as GameObject);//exported sourceObject
			_panelWebList = newObj.GetComponent< PanelWebLinks >();
		}
		_panelWebList.Initialize();
	}

	/// <summary>
	/// This method does not set _curType; ChangeMenu sets Leaderboard before calling it.
	/// </summary>
	private void SetSocialList(){
		_nullPanels[7].SetActive(true);

		if( _panelSocial == null ){
			GameObject newObj = NGUITools.AddChild(_nullPanels[7], Resources.Load( "2D/Prefab/Option/Panel_SocialList" ) as GameObject);//exported sourceObject
			_panelSocial = newObj.GetComponent< PanelSocialList >();
		}
		_panelSocial.Initialize( gameObject );
	}
		
	private void SetHelpList(){
		_nullPanels[2].SetActive(true);
		_curType = MenuType.HelpList;
		
		if( _panelHelpList == null ){
			GameObject newObj = NGUITools.AddChild(_nullPanels[2], Resources.Load( "2D/Prefab/Option/Panel_HelpList" ) as GameObject);//exported sourceObject
			_panelHelpList = newObj.GetComponent< PanelWebLinks >();
		}
		_panelHelpList.Initialize();
	}
	
	private void SetEventList(){
		_nullPanels[0].SetActive(true);
		_curType = MenuType.Events;
		
		if( _panelEventLink == null ){
			GameObject newObj = NGUITools.AddChild(_nullPanels[0], Resources.Load( "2D/Prefab/Option/Panel_EventPage" ) as GameObject);//exported sourceObject
			_panelEventLink = newObj.GetComponent< PanelWebLinks >();
		}
		_panelEventLink.Initialize();
	}
	
	/// <summary>
	/// The download panel is created here but not initialized. While the user flag is unset, an
	/// introductory description is shown in the dialog layer.
	/// </summary>
	private void SetDownload(){
		_curType = MenuType.Update;

		_nullPanels[8].SetActive(true);
		
		if( _panelDownload == null ){
			GameObject newObj = NGUITools.AddChild(_nullPanels[8], Resources.Load( "2D/Prefab/Option/PanelDownload" ) as GameObject);//exported sourceObject
			_panelDownload = newObj.GetComponent< PanelDownload >();
		}
		if (!DataManager.user.player.CheckClientFlag( USER_FLAGS.READ_DATA_DOWNLOAD ))
		{
			FirstDesc.ShowFirstDesc(() => {
				DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				if( this == null ){
					return;
				}
				return;
			}, eFirstDescID.DATA_DOWNLOAD, _nullCommonDialog, false);	
		}
	}
	
	/// <summary>
	/// Option sub-pages swap the options list for their own container and ask the parent to show
	/// and enable its back button.
	/// </summary>
	private void SetChangeName(){
		_parentObj.SendMessage("HideBackButton", false );
		_parentObj.SendMessage("EnableBackButton", true );
		_curOptionType = OptionType.ChangeName;
		_nullPanels[1].SetActive(false);
		_optionPanels[0].SetActive(true);
	}
	private void SetSoundSetting(){
		_parentObj.SendMessage("HideBackButton", false );
		_parentObj.SendMessage("EnableBackButton", true );
		_nullPanels[1].SetActive(false);
		_optionPanels[1].SetActive(true);

		_curType = MenuType.OptionsList;
		_curOptionType = OptionType.Settings;

		if( _panelSetting == null ){
			// The container index comes from OptionType, so Settings uses _optionPanels[1].
			GameObject newObj = NGUITools.AddChild(_optionPanels[(int)_curOptionType], Resources.Load( "2D/Prefab/Option/Panel_Setting" ) as GameObject);//exported sourceObject
			_panelSetting = newObj.GetComponent< PanelSettings >();
			_panelSetting._rootObject = this.gameObject;		// load完了の通知を受けて更新
		}
	}

	/// <summary>
	/// Language is entered from the Settings sub-page and replaces it, rather than replacing the
	/// options list.
	/// </summary>
	private void SetLanguageSetting(){
		_optionPanels[1].SetActive(false);
		_optionPanels[3].SetActive(true);

		_curType = MenuType.OptionsList;
		_curOptionType = OptionType.Language;

		if( _panelLanguageSetting == null ){
			GameObject newObj = NGUITools.AddChild(_optionPanels[(int)_curOptionType], Resources.Load( "2D/Prefab/Option/Panel_LanguageSetting" ) as GameObject);//exported sourceObject
			_panelLanguageSetting = newObj.GetComponent< PanelLanguageSetting >();
		}
	}

	/// <summary>
	/// Steps one level back inside the options page: from Language to Settings, and from any other
	/// sub-page to the list. On other pages this method does nothing.
	/// </summary>
	public void OnBackButton(){
		if( _curType == MenuType.OptionsList ){
			if( _curOptionType != OptionType.Language ){
				_optionPanels[(int)_curOptionType].SetActive(false);
				_nullPanels[1].SetActive(true);
			}
			else{
				_parentObj.SendMessage("HideBackButton", false );
				_parentObj.SendMessage("EnableBackButton", true );
				_optionPanels[3].SetActive(false);
				_optionPanels[1].SetActive(true);

				_curOptionType = OptionType.Settings;
			}
		}
		
	}
	
	private void SetIssueID(){
		_parentObj.SendMessage("HideBackButton", false );
		_parentObj.SendMessage("EnableBackButton", true );
		_nullPanels[1].SetActive(false);
		_optionPanels[2].SetActive(true);
		_curOptionType = OptionType.IssueID;

		if( _panelIssueID == null ){
			GameObject newObj = NGUITools.AddChild(_optionPanels[(int)_curOptionType], Resources.Load( "2D/Prefab/Option/PanelIssueID" ) as GameObject);//exported sourceObject
			_panelIssueID = newObj.GetComponent< PanelIssueID >();
		}
		_panelIssueID.Initialize();
	}
	
	/// <summary>
	/// Hides the current page before type is shown. Leaving Top hides its container, except toward
	/// Story or Arcana, which keep it and hide only its text. Leaving any other tab restores its
	/// icon, closes option sub-pages and the back button, and hides its container; Story or Arcana
	/// then re-show the Top container without its text.
	/// </summary>
	private void RemovePrevPanel( MenuType type ){
		if( _curType == MenuType.Top ){
			if( type == MenuType.Story || type == MenuType.Arcana ){
				_topTxt.SetActive(false);
			}
			else{
				_nullPanels[9].SetActive(false);
			}
		}
		else{
			int num = (int)_curType;
			_menuFrame[num].spriteName = "menu_icon_0"+(num+1);

			if( _curType == MenuType.OptionsList ){
				foreach(var item in _optionPanels){
					item.SetActive(false);
				}
				_parentObj.SendMessage("HideBackButton", true );
			}
			_nullPanels[(int)_curType].SetActive(false);

			if( type == MenuType.Story || type == MenuType.Arcana ){
				_nullPanels[9].SetActive(true);
				_topTxt.SetActive(false);
			}
			else{
				_nullPanels[9].SetActive(false);
			}
		}

		// Marks the new tab's button; Top has no button.
		if( type != MenuType.Top ){
			int num = (int)type;
			_menuFrame[num].spriteName = "menu_icon_selected_0"+(num+1);
		}
	}

	// ダウンロード中
	public bool IsOnDownload(){
		// _panelDownload exists whenever _curType is Update, since SetDownload creates it straight
		// away.
		return ( _curType == MenuType.Update && _panelDownload.onDownload );
	}

	// issueID入力中
	public bool IsSettingPassword(){
		// True while the ID entry reports it is in progress and the options page is current, even
		// if a different sub-page is open.
		return ( _curType == MenuType.OptionsList && _panelIssueID != null && _panelIssueID.IsInProgress() );
	}

	/// <summary>
	/// Checks once per frame until the asset bundle manager has no pending loads, then calls back
	/// with false, which SelectMenu treats as permission to switch tabs.
	/// </summary>
	private IEnumerator WaitFrame( System.Action<bool> callback ){
		while(AssetBundleManager.Get().GetLoadRequestNum() > 0)
		{
			yield return new WaitForEndOfFrame();
		}
		callback( false );
	}
	
	/// <summary>
	/// Asks before leaving a running download. The OK answer passes true, and SelectMenu stays on
	/// the page. The other answer calls Download on the panel, waits for the loads to finish, then
	/// passes false so the tab change goes ahead.
	/// </summary>
	public void CheckDownloadCancel( System.Action<bool> callback ){
		GameObject newObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject);//exported sourceObject
		newObj.name = "Panel_Common";
		PanelCommonDialog panel =  newObj.GetComponent< PanelCommonDialog >();
		
		string msg = Text.Get("PanelOption_943");
		msg += Text.Get("PanelOption_944");

		panel.SetCommonDialog( (res) =>{
			DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
			if( this == null ){
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss( true );
			panel = null;
			if( res ){
				callback( true );
			}
			else{	// ダウンロードがえらばれた
				_panelDownload.Download();
				StartCoroutine(WaitFrame(callback));
			}
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, true );
		panel.SetOKButtonTxt( Text.Get("PanelOption_945") );		// キャンセルする
		panel.SetCancelButtonTxt( Text.Get("PanelDownload_873") );	// ダウんロードを続ける
	}

	/// <summary>
	/// Asks before leaving an unfinished ID entry. Yes cancels the issue and passes true, which
	/// lets SelectMenu switch; no passes false.
	/// </summary>
	public void CheckIssueIDCancel( System.Action<bool> callback ){
		GameObject newObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject);//exported sourceObject
		newObj.name = "Panel_Common";
		PanelCommonDialog panel =  newObj.GetComponent< PanelCommonDialog >();
		
		string msg = Text.Get("PanelOption_946");
		msg += Text.Get("SeqCompose_635");

		panel.SetCommonDialog( (res) =>{
			DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
			if( this == null ){
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss( true );
			panel = null;
			if( res ){
				_panelIssueID.CancelIssue();
			}
			callback( res );
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, true );
		panel.SetOKButtonTxt( Text.Get("PanelBattleGUI_345") );	// はい
		panel.SetCancelButtonTxt( Text.Get("PanelBattleGUI_346") );		// いいえ
	}

	// left menu button clicked
	public void SelectMenu(GameObject obj){
		
		// current by text
		string name = obj.name;
		// Takes the number after the last underscore in the button name; if parsing fails, typeNum
		// stays 0 and Events is chosen.
		string typeStr = name.Substring( name.LastIndexOf('_') + 1 );
		int typeNum = 0;
		int.TryParse( typeStr, out typeNum );
		MenuType type = (MenuType)typeNum;
		// Selecting the tab that is already open does nothing.
		if( _curType == type ){
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// タブ移動
		if( IsOnDownload() ){
			CheckDownloadCancel( (ret) =>{
				DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				if( this == null ){
					return;
				}
				if(!ret){
					ChangeMenu( type );
				}
			});
		}else if( IsSettingPassword() ){
			CheckIssueIDCancel( (ret) =>{
				DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				if( this == null ){
					return;
				}
				if(ret){
					ChangeMenu( type );
				}
			});
		}else{
			ChangeMenu( type );
		}
	}

	private void ChangeMenu( MenuType nextMenu ){
				
		// The previous page must be hidden while _curType still names it, before the Set methods
		// overwrite _curType.
		RemovePrevPanel( nextMenu );
		int num = (int)nextMenu;
		_menuFrame[num].spriteName = "menu_icon_selected_0"+(num+1);
		
		switch( nextMenu ){
		case MenuType.Events:
			SetEventList();
			break;
		case MenuType.OptionsList:
			SetOptionList();
			break;
		case MenuType.HelpList:
			SetHelpList();
			break;
		case MenuType.Story:
			SetScenarioMenu();
			break;
		case MenuType.Arcana:
			SetCharaMenu();
			break;
		case MenuType.ItemList:
			SetItemList();
			break;
		case MenuType.WebList:
			SetWebList();
			break;
		case MenuType.Leaderboard:
			// アプリ未認証の可能性はあるのであらかじめきっちり認証しにいく
			_curType = MenuType.Leaderboard;
			// _curType was set to Leaderboard before this check so that the asynchronous result
			// below can tell whether the user is still on this tab.
			if( GameCenterManager.Instance.IsUserAuthenticated() )
			{
				SetSocialList();
			}
			else
			{
				GameCenterManager.Instance.AuthenticateUser( (success)=>
                {
					// 認証で問題があったのでとりあえず認証してないことにしてメッセージ出しとく
					if( !success )
					{
						GameObject newObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject);//exported sourceObject
						newObj.name = "Panel_Common";
						PanelCommonDialog panel =  newObj.GetComponent< PanelCommonDialog >();
						
						string msg = string.Empty;
						msg = Text.Get("GooglePlay_Error_Popup");
						
						panel.SetCommonDialog( (res) =>{
							DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
							if( this == null ){
								return;
							}
							SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
							panel.Dismiss( true );
						}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false );
					}
					// ランキング画面じゃなかった場合はスルー
					else if( _curType == MenuType.Leaderboard )
					{
						SetSocialList();
					}
                } );
			}
			break;
		case MenuType.Update:
			SetDownload();
			break;
		}

	}

	/// <summary>
	/// LengthErr and BannedErr get their own messages; ConnectErr or any other value gets the
	/// generic message. Closing the dialog resets only the fields whose current text still fails
	/// validation, then re-enables the change button.
	/// </summary>
	private void SetNameErrorDialog( NameCheckResult isInvalidName ){
		GameObject newObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject);//exported sourceObject
		newObj.name = "Panel_Common";
		PanelCommonDialog panel =  newObj.GetComponent< PanelCommonDialog >();
		
		string msg;
		if( isInvalidName == NameCheckResult.LengthErr ){
			msg = Text.Get("Error_Invalid_Name");
		}else if( isInvalidName == NameCheckResult.BannedErr ){
			msg = Text.Get("Error_Invalid_Name_NG");
		}else{
			msg = Text.Get("PanelOption_950") + Text.Get("PanelOption_951");
		}
		
		panel.SetCommonDialog( (ret) =>{
			DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
			if( this == null ){
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss( true );
			panel = null;

			NameCheckResult res = isValidName( _inputHeroName.text );
			if( res != NameCheckResult.OK ){
				_inputHeroName.text = DataManager.user.player.heroName;
			}
			res = isValidName( _inputUserName.text );
			if( res != NameCheckResult.OK ){
				_inputUserName.text = DataManager.user.player.name;
			}
			_btnChangeName.isEnabled = true;
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false );
		panel.SetOKButtonTxt( Text.Get("U_Panel_Common_17") );
	}
	
	/// <summary>
	/// A plain message dialog with one OK button that only closes itself.
	/// </summary>
	private void SetCommonDialog( string msg ){
		GameObject newObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject);//exported sourceObject
		newObj.name = "Panel_Common";
		PanelCommonDialog panel =  newObj.GetComponent< PanelCommonDialog >();
		
		panel.SetCommonDialog( (ret) =>{
			DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
			if( this == null ){
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss( true );
			panel = null;
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false );
		panel.SetOKButtonTxt( Text.Get("U_Panel_Common_17") );
	}

	/// <summary>
	/// Awake registers this as the user field's submit handler when it builds the layout. An empty
	/// submission restores the last accepted text instead of clearing the name.
	/// </summary>
	private void OnSubmitUser(string inputTxt){
		if( string.IsNullOrEmpty( inputTxt ) ){
			_inputUserName.text = _tmpUserName;
		}else{
			_inputUserName.text = inputTxt;
			_tmpUserName = inputTxt;
		}
	}

	/// <summary>
	/// The hero field follows the same rule, using its own saved text.
	/// </summary>
	private void OnSubmitHero(string inputTxt){
		if( string.IsNullOrEmpty( inputTxt ) ){
			_inputHeroName.text = _tmpHeroName;
		}else{
			_inputHeroName.text = inputTxt;
			_tmpHeroName = inputTxt;
		}
	}
}
