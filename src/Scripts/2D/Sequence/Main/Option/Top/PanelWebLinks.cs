/*
 * Builds and handles the option menu's list of web links and its redemption code button. Awake
 * fills an empty menu with one button per page type, named with the type's index, plus a
 * redemption button. OnSelectMenu reads the index back from the clicked button's name, and
 * SelectWebPage then either opens an in-game web dialog with a title and URL or sends the device
 * browser to an external page. The web dialog and the redemption panel are created on first use
 * and held in fields.
 */
using System;
using UnityEngine;

public class PanelWebLinks : MonoBehaviour {

	// Webページ種類
	private enum WebPageType {
		Information,
		Help,
		Inquiry,
		Credit,
		Agreement,
		license,
		ContactUs,
		Event,
		OfficialPage,
		FacebookPage,
		Forum,
		Max
	}

	public UIDraggablePanel _panelMenu;
	private PanelWebDialog _webDialog;
	private PanelRedemption _redemptionDialog;

	void Awake()
	{
		_webDialog = null;
		if( _panelMenu.transform.childCount == 0 ) {	// the prefab's page buttons "<page>_<n>" and its redemption button
			// E.g. Help gets "Help_1" and Forum gets "Forum_10"; each button calls OnSelectMenu on
			// this object.
			for( int i = 0; i < (int)WebPageType.Max; i++ ) {
				UIButtonMessage msg = NGUITools.AddChild( _panelMenu.gameObject ).AddComponent<UIButtonMessage>();
				msg.name = (WebPageType)i + "_" + i;
				msg.target = gameObject;
				msg.functionName = "OnSelectMenu";
			}
			UIButtonMessage redeem = NGUITools.AddChild( _panelMenu.gameObject ).AddComponent<UIButtonMessage>();
			redeem.name = "Redemption";
			redeem.target = gameObject;
			redeem.functionName = "OnSelectRedemption";
		}
	}

	public void Initialize()
	{
		// Stops any scroll spring and puts the list back at its start.
		_panelMenu.DisableSpring();
		_panelMenu.ResetPosition();
	}

	// 各情報用Webページ
	// 指定した種類のWebページ情報を開く
	private void SelectWebPage(WebPageType type)
	{
		// The dialog is created on the first selection and cleared in the close callback below, so
		// a selection made after a close gets a new one.
		if( _webDialog == null ) {
			GameObject obj = Instantiate( Resources.Load("2D/Prefab/Common/Panel_Web") ) as GameObject;
			obj.name = "Panel_Web";
			_webDialog = obj.GetComponent<PanelWebDialog>();
		}

		string title = Text.Get("SeqMapNotify_780");			// お知らせ
		string url = string.Format("");

		switch( type )
		{
			// お知らせページ
			case WebPageType.Information: {
				title = Text.Get("SeqMapNotify_780");			// お知らせ
				url = DataManager.accessor.getWebURL( "web/info" );
			} break;

			// ヘルプページ
			case WebPageType.Help: {
				title = Text.Get("PanelWebLinks_952");			// ヘルプ
				url = DataManager.accessor.getWebURL( "web/help" );
			} break;

			// FAQページ
			case WebPageType.Inquiry: {
				title = Text.Get("PanelWebLinks_957");			// FAQ
				url = DataManager.accessor.getWebURL( "web/support/faq" );
			} break;

			// 利用規約ページ
			case WebPageType.Agreement: {
				title = Text.Get("PanelWebLinks_954");			// 利用規約
				url = DataManager.accessor.getWebURL( "web/support/article" );
			} break;

			// クレジットページ
			case WebPageType.Credit: {
				title = Text.Get("PanelWebLinks_955");			// クレジット
				url = DataManager.accessor.getWebURL( "web/support/credit" );
			} break;

			// ライセンスページ
			case WebPageType.license: {
				title = Text.Get("PanelWebLinks_956");			// ライセンス
				url = DataManager.accessor.getWebURL( "web/support/license" );
			} break;

			// お問い合わせページ
			case WebPageType.ContactUs: {
				title = Text.Get("PanelWebLinks_953");			// お問い合わせ
				// The player's open_id is appended as a query parameter.
				url = "http://203.0.113.10/zendesk/index.php?game=cc&player_id=" + DataManager.user.player.open_id;
			} break;

			// イベントページ
			case WebPageType.Event: {
				// Shares the title and page of Information.
				title = Text.Get("SeqMapNotify_780");			// お知らせ
				url = DataManager.accessor.getWebURL( "web/info" );
			} break;

			// チェンクロ公式
			case WebPageType.OfficialPage:
			{
				// External pages open in the system browser and return, skipping the web dialog.
				Application.OpenURL("http://official.example");
			}
			return;

			// Facebook
			case WebPageType.FacebookPage:
			{
				Application.OpenURL("https://www.facebook.com/OfficialGamePage");
			}
			return;

			// 公式 Forum
			case WebPageType.Forum:
			{
			}
			// Forum returns without opening anything.
			return;
		}

		_webDialog.SetWebViewDialog( delegate( bool sel ) {
			// Unity's == reports a destroyed object as null, so the close callback stops if this
			// panel was destroyed while the dialog was open.
			DebugUtils.Assert( this != null , "Lambda execution , Object is NULL");
			if( this == null ) { return; }
			_webDialog.Dismiss(true);
			// Clearing the field makes the next selection instantiate a fresh dialog.
			_webDialog = null;
		} , title, url );
	}

	private void OnSelectMenu(GameObject obj)
	{
		string name = obj.name;
		string num = name.Substring(name.LastIndexOf('_') + 1);
		int no = 0;
		// If the suffix is not a number, no stays 0 and Information opens; "Help_1" gives 1, which
		// is Help.
		int.TryParse(num, out no);
		WebPageType type = (WebPageType)no;
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		SelectWebPage(type);
	}

	//-------------------------------------------------------------------------------------
	// Redemption Code 申請ボタン押下時
	private void OnSelectRedemption()
	{
		// The panel is created only once, then just brought in again on later presses.
		if (_redemptionDialog == null) {
			GameObject obj = NGUITools.AddChild(transform.parent.gameObject,
			                                    Resources.Load("2D/Prefab/Option/Panel_Redemption") as GameObject);
			_redemptionDialog = obj.GetComponent<PanelRedemption>();
			obj.transform.localPosition = new Vector3(0f,0f,-5f);
		}
		_redemptionDialog.BringIn();
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
	}
}
