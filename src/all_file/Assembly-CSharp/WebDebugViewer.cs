/*
 * A test screen for web views. Start fills the two input fields with default page addresses.
 * OnClickLot toggles an embedded view placed between two marker transforms, and OnClickFull opens
 * the Panel_Web prefab as a dialog. OnClickReload reloads the embedded view and OnClickBack leaves
 * the screen. Both open paths call DestroyWebView first, so the screen holds at most one web view
 * at a time.
 */
using UnityEngine;
using System;

public class WebDebugViewer : MonoBehaviour
{
	public Camera _uiCamera;
	
	public Transform _nullWebTopLeft;
	public Transform _nullWebBottomRight;

	public UIInput _inputLotWeb;
	public UIInput _inputFullWeb;

	private GameObject _webViewObject = null;
	private PanelWebDialog _webDialog = null;

	// Use this for initialization

	void Awake()
	{
	}
	void Start()
	{
		_inputLotWeb.text = "http://192.168.0.1/web_test/test/gacha.html";
		_inputFullWeb.text = "http://192.168.0.1/web_test/test/full.html";
	}
	
	// Update is called once per frame
	void Update()
	{
	
	}

	/// <summary>
	/// Buttonアクション(OnClick)
	/// </summary>
	private void OnClickBack()
	{
		SequenceManager.ChangeSequence( "TitleTop" );
	}
	private void OnClickReload()
	{
		if ( _webViewObject != null )
		{
			_webViewObject.SendMessage( "Reload", SendMessageOptions.DontRequireReceiver );
		}
	}
	private void OnClickLot()
	{
		if ( _webViewObject != null )
		{
			DestroyWebView();
		}
		else
		{
			// Called here as well so that any open dialog is dismissed before the embedded view is
			// made.
			DestroyWebView();

			Vector3 pos = _uiCamera.WorldToScreenPoint( _nullWebTopLeft.position );
			Vector3 bottom = _uiCamera.WorldToScreenPoint( _nullWebBottomRight.position );
			// Screen points count y from the bottom, while the Rect counts from the top. With
			// Screen.height 960, a top-left marker at y 800 and a bottom-right marker at y 200
			// give a Rect top of 160 and a height of 600.
			Rect rect = new Rect( pos.x, Screen.height - pos.y, bottom.x - pos.x, pos.y - bottom.y );
			
			_webViewObject = WebViewer.CreateWebViewInstance( rect, _inputLotWeb.text, gameObject );
		}
	}

	private void OnClickFull()
	{
		DestroyWebView();

		GameObject go = Instantiate( Resources.Load( "2D/Prefab/Common/Panel_Web" ) ) as GameObject;
		_webDialog = go.GetComponent<PanelWebDialog>();
		_webDialog.SetWebViewDialog( (bool sel) =>
		                            {
			DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
			// Unity's == reports a destroyed component as null, which is what both the assert and
			// this check test.
			if ( this == null )
			{
				return;
			}

			_webDialog.Dismiss( true );
			// Cleared so that a later DestroyWebView does not dismiss the same dialog again.
			_webDialog = null;
		}, _inputFullWeb.text, _inputFullWeb.text );
		_webDialog._reloadButton.gameObject.SetActive( true );
	}

	private void DestroyWebView()
	{
		if ( _webViewObject != null )
		{
			Destroy( _webViewObject );
			_webViewObject = null;
		}

		if ( _webDialog != null )
		{
			_webDialog.Dismiss( true );
			_webDialog = null;
		}
	}
}
