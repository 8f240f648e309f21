/*
 * Account-transfer panel that collects an ID and password, enables the start button only when both
 * are valid, and submits them through DataManager.accessor.transAccount. Initialize wires the
 * tween and input callbacks by method name and fills in any ID saved under the "TransferID" key.
 * On success a dialog's OK clears "SID", resets the tutorial prefs and reports true to the
 * sequence object; on failure an error dialog re-enables input. Cancel reports false. _isDecided
 * blocks a second cancel or submit until input is re-enabled.
 */
using System;
using UnityEngine;
using System.Text.RegularExpressions;

public class PanelTransAccount : MonoBehaviour
{
	public UITweener	_tweenPanel;
	public UIInput		_inputID;
	public UIInput		_inputPassword;
	public UIButton		_btnCancel;
	public UIButton		_btnGameStart;
	public UILabel		_labelStart;


	private GameObject		_seqObj;
	private string			_id;
	private string			_password;
	private bool			_isDecided;
	private bool			_isPlayingTween;


	/////////////////////////////////////////////
	private void Start()
	{

	}

	/////////////////////////////////////////////
	public void Initialize( GameObject seqObj )
	{
		_seqObj = seqObj;
		// The input fields deliver submitted text to SetID and SetPassword by name.
		_tweenPanel.eventReceiver = _inputID.eventReceiver = _inputPassword.eventReceiver = gameObject;	// as the prefab set them
		_tweenPanel.callWhenFinished = "TweenEventReceiver"; _inputID.functionName = "SetID"; _inputPassword.functionName = "SetPassword";
		_id = string.Empty;
		_password = string.Empty;

		if ( PlayerPrefs.HasKey("TransferID") )
		{
			_id = PlayerPrefs.GetString("TransferID");
			_inputID.text = _id;
		}

		// The button starts disabled even with a prefilled ID, because the password is empty and
		// validation runs only when a field delivers text.
		_btnGameStart.isEnabled = false;
		_labelStart.color = Color.gray;

		_isDecided = false;

		_tweenPanel.Play( true );
		_isPlayingTween = true;
	}

	/////////////////////////////////////////////
	private void Update()
	{
		if ( SequenceManager.IsAndroidBack () &&
			 SequenceManager.GetBlockFlag  () == false &&
			 _isPlayingTween == false &&
			 _btnCancel.isEnabled == true )
		{
			Cancel();
		}
	}


	/////////////////////////////////////////////
	private void EnableInputs( bool enable )
	{
		_btnCancel.isEnabled    = enable;
		_btnGameStart.isEnabled = enable;
		_inputID.enabled        = enable;
		_inputPassword.enabled  = enable;

		// Re-enabling clears _isDecided so Cancel and StartGame work again; disabling leaves it to
		// the callers, which set it themselves.
		if ( enable )
		{
			_isDecided = false;
		}
	}
	
	/////////////////////////////////////////////
	private void SetID( string input )
	{
		// Stores the ID and rechecks both fields: the button is enabled only for an ID of at least
		// 6 characters and a password of 6 to 12, both made only of ASCII letters and digits; e.g.
		// "abc123" with "pass12" enables it, while a 13-character password or one with "_"
		// disables it.
		_inputID.text = input;
		_id = input;

		//IDとパスワードをチェック
		if ( 6 <= _id.Length &&
			 6 <= _password.Length && _password.Length <= 12 )
		{
		   	Match match1 = Regex.Match( _id      , "^[a-zA-Z0-9]+$" );
			Match match2 = Regex.Match( _password, "^[a-zA-Z0-9]+$" );
			if ( match1.Success && match2.Success )
			{
				_btnGameStart.isEnabled = true;
				_labelStart.color = Color.white;
			}
			else
			{
				_btnGameStart.isEnabled = false;
				_labelStart.color = Color.gray;
			}
		}
		else
		{
			_btnGameStart.isEnabled = false;
			_labelStart.color = Color.gray;
		}
	}

	/////////////////////////////////////////////
	private void SetPassword( string input )
	{
		// Same check as SetID, so whichever field changes last decides the button state.
		_inputPassword.text = input;
		_password = input;
		
		//IDとパスワードをチェック
		if ( 6 <= _id.Length &&
			 6 <= _password.Length && _password.Length <= 12 )
		{
		   	Match match1 = Regex.Match( _id      , "^[a-zA-Z0-9]+$" );
			Match match2 = Regex.Match( _password, "^[a-zA-Z0-9]+$" );
			if ( match1.Success && match2.Success )
			{
				_btnGameStart.isEnabled = true;
				_labelStart.color = Color.white;
			}
			else
			{
				_btnGameStart.isEnabled = false;
				_labelStart.color = Color.gray;
			}
		}
		else
		{
			_btnGameStart.isEnabled = false;
			_labelStart.color = Color.gray;
		}
	}

	/////////////////////////////////////////////
	private void Cancel()
	{
		// Ignored once a choice is in progress, so a repeated back press can't send a second close
		// message.
		if ( _isDecided )
		{
			return;
		}

		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );

		EnableInputs( false );
		_tweenPanel.Play( false );
		_isPlayingTween = true;
		_isDecided = true;

		// false tells the sequence object that no transfer took place.
		_seqObj.SendMessage( "CloseTransAccountPanel", false );
	}


	/////////////////////////////////////////////
	private void StartGame()
	{
		if ( _isDecided )
		{
			return;
		}

		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );

		EnableInputs( false );

		// The result dialog is created beside this panel under the same parent, then moved to z =
		// -3.
		GameObject go = NGUITools.AddChild(this.gameObject.transform.parent.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		PanelCommonDialog panel = go.GetComponent<PanelCommonDialog>();
		Vector3 pos = go.transform.localPosition;
		pos.z = -3f;
		go.transform.localPosition = pos;

		_isDecided = true;
		// The progress icon stays up for the request and is hidden first in the callback, whatever
		// the result.
		SequenceManager.ShowProgressIcon( true );
		DataManager.accessor.transAccount(( res ) =>
		{
			SequenceManager.ShowProgressIcon( false );
			if ( res == DP_RESULT.SUCCESS )
			{
				panel.SetCommonDialog( (ret) =>{
					// The dialog can be answered after this panel is destroyed; Unity's overloaded
					// == makes a destroyed object compare equal to null, so the handler returns
					// early.
					DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
					if ( this == null )
					{
						return;
					}
					panel.Dismiss( true );
					panel = null;
					SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
					_tweenPanel.Play( false );
					_isPlayingTween = true;

					// The stored SID and the tutorial prefs are reset before true is reported to
					// the sequence object.
					PlayerPrefs.DeleteKey( "SID" );
					TutorialManager.InitPlayerPrefs();
					_seqObj.SendMessage( "CloseTransAccountPanel", true );
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				Text.Get("PanelTransAccount_1123"),
				true,
				false );
				panel.SetOKButtonTxt( Text.Get( "U_Panel_Common_17" ) );
			}
			else
			{
				// The default message appends the numeric result code and a closing parenthesis;
				// invalid-password and missing-account results use a different text with the same
				// suffix.
				string msg = Text.Get("PanelTransAccount_1124")+(int)res+")";		//パスワードが規約を満たしていないか、すでに引継ぎに使われているアカウントです(エラーコード(
				if ( res == DP_RESULT.ERR_USER_INVALID_PASSWORD ||
					 res == DP_RESULT.ERR_USER_NON_EXIST_ACCOUNT )
				{
					msg = Text.Get("PanelTransAccount_1125")+(int)res+")";		//IDかパスワードが間違っています(エラーコード(
				}
				else if ( res == DP_RESULT.ERR_USER_EXPIRED_PASSWORD )
				{
					// Expired-password and already-transferred results show their own text with no
					// code.
					msg = Text.Get("PanelTransAccount_1126");		//パスワードが有効期間外です
				}
				else if ( res == DP_RESULT.ERR_USER_ALREADY_TAKEOVER )
				{
					msg = Text.Get("PanelTransAccount_1127");		//すでに引継ぎに使われているアカウントです
				}

				panel.SetCommonDialog( (ret) =>{
					DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
					if ( this == null )
					{
						return;
					}
					panel.Dismiss( true );
					panel = null;
					SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
					// EnableInputs(true) turns the start button on unconditionally, so it is
					// switched off again until a field is edited and revalidated.
					EnableInputs( true );
					_btnGameStart.isEnabled = false;
					_labelStart.color = Color.gray;
				},
				PanelCommonDialog.TitleType.Texture,
				"com_gui_Caption_Caution",
				msg,
				true,
				false );
				panel.SetOKButtonTxt( Text.Get( "U_Panel_Common_17" ) );
			}
		}, _id, _password );
	}

	/////////////////////////////////////////////
	private void TweenEventReceiver()
	{
		// A forward finish only clears the flag so the back key works; a reverse finish
		// deactivates and destroys the panel.
		_isPlayingTween = false;
		if ( _tweenPanel.direction != AnimationOrTween.Direction.Forward )
		{
			_seqObj = null;
			gameObject.SetActive( false );
			Destroy( gameObject );
		}
	}
}
