/*
 * Shows the player's account ID and lets them set a transfer password of 6–12 ASCII letters or
 * digits. Start fetches the account if it is not loaded, and setInfo fills in the ID and the
 * current password's expiry. The two inputs send their submit events to SetFirstPassword and
 * SetSecondPassword. The first checks format and unlocks the second field; the second compares the
 * two and sets _updateBtn. Update then enables the decide button while the two match and have a
 * valid length. Decide sends the password, and on success ShowIssueOK shows the new expiry before
 * everything is reinitialized.
 */
using UnityEngine;
using System.Text.RegularExpressions;

// 引き継ぎIDの発行画面
public class PanelIssueID : MonoBehaviour
{
	public UILabel		_txtID;					// プレイヤーID
	public UILabel		_passValidTime;			// パスワードの有効期限
	public UIInput		_firstPass;				// パスワード入力欄1
	public UIInput		_secondPass;			// パスワード入力欄2
	public UIButton		_btnDecide;				// 決定ボタン
	public UIButton		_btnCopyID;				// IDコピーボタン
	public UISlicedSprite _firstPassBG;
	public UISlicedSprite _secondPassBG;

	private string _password1			= "";
	private string _password2			= "";
	/// <summary>
	/// Runs Text.Get when the component is constructed; Initialize later replaces it with a
	/// different key.
	/// </summary>
	private string firstPassDefault 	= Text.Get("PanelIssueID_881");		// パスワード入力欄1のデフォルト値
	private bool _inProgress			= false;
	private bool _updateBtn				= false;
	private bool _onLoad				= false;

	void Start ()
	{
		_inProgress = false;
		_firstPass.eventReceiver = _secondPass.eventReceiver = gameObject; _firstPass.functionName = "SetFirstPassword"; _secondPass.functionName = "SetSecondPassword";	// as the prefab sets them

		_txtID.text = Text.Get("PanelIssueID_882");
		_btnCopyID.isEnabled = false;
		_passValidTime.text = "";

		Initialize ();

		// While the account is still loading, Update returns early, so the highlight and button
		// logic stay idle.
		_onLoad = DataManager.user.account == null;
		if (_onLoad)
		{
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.getTransAccount((DP_RESULT res)=>{
				SequenceManager.ShowProgressIcon(false);
				if (res == DP_RESULT.SUCCESS)
				{
					setInfo();
					_onLoad = false;
				}
				else
				{
					// On failure both inputs are disabled, and the error window shows the numeric
					// result code.
					_txtID.text = Text.Get("PanelIssueID_883");			// データ取得に失敗しました。
					_btnCopyID.isEnabled = false;
					_firstPass.enabled = false;
					_secondPass.enabled = false;
					SystemWindow.SetErrorWindow(
						(bool ret)=>{
						},
						Text.Get("PanelIssueID_884") + (int)res + ")",
						Text.Get("U_Panel_Common_17"),
						null
					);
				}
			});
		}
		else
		{
			setInfo();
		}
	}

	void setInfo()
	{
		_txtID.text = DataManager.user.account.account;
		_btnCopyID.isEnabled = true;
		
		// A validtime of 0 or less leaves the expiry text empty. For example, 1000 against a
		// server time of 900 shows the expiry, while 800 shows the red expired message.
		int valT = DataManager.user.account.pass_validtime;
		if (valT > 0)
		{
			int ival = valT;
			if (ival > DataManager.getServerTime())
			{
				_passValidTime.text = Text.Get("PanelIssueID_885") + DataManager.getTimeString(valT, false) + Text.Get("PanelIssueID_886");	// 現在のパスワードは[fa4c4f][-]まで有効です。
				_firstPass.label.password = false;
				_firstPass.label.text = firstPassDefault;
			}
			else
			{
				_passValidTime.text = NGUIFontColorTag.red + Text.Get("PanelIssueID_888");									// 現在のパスワードは有効期限切れです。
			}
		}
	}

	// 外部から初期化（ID開示などがあった場合の初期化用）
	public void Initialize ()
	{
		// the inputs' labels, as the prefab held them
		if (_firstPass.label == null)
		{
			// Labels are created only when the inputs have none, so repeated calls reuse the same
			// labels.
			_firstPass.label = NGUITools.AddChild(_firstPass.gameObject).AddComponent<UILabel>();
			_secondPass.label = NGUITools.AddChild(_secondPass.gameObject).AddComponent<UILabel>();
		}
		_firstPass.label.password = false;
		firstPassDefault = Text.Get("PanelIssueID_887");
		_firstPass.label.text = firstPassDefault;
		_firstPass.enabled = true;

		_secondPass.label.password = false;
		_secondPass.label.text = "";
		// The second field starts disabled and dimmed; only a valid first entry unlocks it.
		_secondPass.enabled = false;

		_btnDecide.isEnabled = false;
		_password1 = "";
		_password2 = "";

		_firstPassBG.color = new Color(1f,1f,1f,1f);
		_secondPassBG.color = new Color(0.5f,0.5f,0.5f,0.5f);

		_updateBtn = false;
	}

	public bool IsInProgress()
	{
		return _inProgress;
	}

	public void CancelIssue()
	{
		_inProgress = false;
	}

	void Update()
	{
		if (_onLoad)
			return;
		
		// The first field is checked last, so it wins the highlight if both report selected.
		if (_secondPass.selected)
		{
			_firstPassBG.color = new Color(0.5f,0.5f,0.5f,0.5f);
			_secondPassBG.color = new Color(1f,1f,1f,1f);
		}

		if (_firstPass.selected)
		{
			_firstPassBG.color = new Color(1f,1f,1f,1f);
			_secondPassBG.color = new Color(0.5f,0.5f,0.5f,0.5f);
		}

		// Until SetSecondPassword has seen a match, the button keeps whatever state it was last
		// given.
		if (_updateBtn == false)
			return;
		// 再度不正入力不正入力を受け付けないように２つが合致したときのみOK
		if (_password1.Length >= 6 && _password1.Length <= 12 && _password1 == _password2)
		{
			// 決定ボタンをONにする
			_btnDecide.isEnabled = true;
		}
		else
		{
			_btnDecide.isEnabled = false;
		}
	}

	void SetFirstPassword()
	{
		_inProgress = true;
		_password1 = _firstPass.text;
		// Allows ASCII letters and digits only: "abc12" fails on length, and "abcdef!" fails the
		// pattern.
		Match match = Regex.Match(_password1, @"^[a-zA-Z0-9]+$");
		if (match.Success && _password1.Length >= 6 && _password1.Length <= 12)
		{
			_firstPassBG.color = new Color(0.5f,0.5f,0.5f,0.5f);
			_secondPassBG.color = new Color(1f,1f,1f,1f);
			_secondPass.enabled = true;
			// The "enter again" hint appears only when the second entry differs, so re-entering
			// the same password keeps the second field's text.
			if (_password1 != _password2)
			{
				_secondPass.label.password = false;
				_secondPass.label.text = Text.Get("PanelIssueID_889");		// ここにもう一度入力
			}
		}
		else
		{
			_secondPass.enabled	= false;
			_btnDecide.isEnabled = false;
			_updateBtn = false;
			SetCommonDialog("", Text.Get("PanelIssueID_890") + NGUIFontColorTag.red + Text.Get("PanelIssueID_891"));	// ６文字以上、１２文字以内の半角英数字で入力して下さい。
		}
	}

	void SetSecondPassword()
	{
		// Any entry marks the issue as in progress; it is cleared only by ShowIssueOK or
		// CancelIssue.
		_inProgress = true;
		// OKボタン状態の切り替えの実装
		_password2 = _secondPass.text;
		if (_password2 != _password1)
		{
			SetCommonDialog("", Text.Get("PanelIssueID_892"));				// パスワードの入力が異なっています。
			_updateBtn = false;
		}
		else
		{
			//２つが会って来たことでBGの表現の切り替え
			_firstPassBG.color = new Color(1f,1f,1f,1f);
			_secondPassBG.color = new Color(1f,1f,1f,1f);
			_updateBtn = true;
		}
	}


	void Decide()
	{
		// Reads both fields directly instead of the cached values, so an edit made after submit is
		// still compared.
		_password1 = _firstPass.text;
		_password2 = _secondPass.text;
		if (_password2 != _password1)
		{
			SetCommonDialog("", Text.Get("PanelIssueID_892"));		// パスワードの入力が異なっています。
																	// 再度パスワードの入力欄を空欄にして、２つの入力が同じになるまで決定ボタンをタッチしないので
			Initialize();
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		_firstPass.enabled = false;
		_secondPass.enabled = false;
		_btnDecide.isEnabled = false;	// 作業中は決定ボタンを押せない
		_updateBtn = false;

		SequenceManager.ShowProgressIcon(true);
		// サーバにパスワード情報を送って、結果次第で確認画面を出す
		DataManager.accessor.setTransPassword (
			(DP_RESULT res) =>
			{
				SequenceManager.ShowProgressIcon(false);
				// 念のための防殻
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if (this == null)
				{
					return;
				}
				
				if (res == DP_RESULT.SUCCESS)
				{
					ShowIssueOK(); // ＯＫ画面
				}
				else
				{
					// 再度入力可能な状態にしておく
					SetCommonDialog("", Text.Get("PanelIssueID_893"));	// サーバーとの通信に失敗しました。
					Initialize();
				}
			},
			_password1
		);
	}

	void CopyID ()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// The clipboard gets a localized prefix followed by the account ID.
		NativePlugin.SetClipBoard(Text.Get("PanelIssueID_894") + DataManager.user.account.account);
	}

	void ShowIssueOK()
	{
		_inProgress = false;	// ここで作業構想終了
		// The expiry is wrapped in an NGUI color tag and closed with [-].
		string timeStr = "[000000]" + DataManager.getTimeString(DataManager.user.account.pass_validtime, false) + "[-]";
		string msg = 
			Text.Get("PanelIssueID_895") +
			Text.Get("PanelIssueID_896") +
			Text.Get("PanelIssueID_897") +
			Text.Get("PanelIssueID_898") +
			Text.Get("PanelIssueID_899") + NGUIFontColorTag.red + Text.Get("PanelIssueID_900") + " " + timeStr + Text.Get("PanelIssueID_901") +
			Text.Get("PanelIssueID_902");
		
		// パネルオブジェクトを生成して初期化する
		GameObject common = NGUITools.AddChild(this.gameObject.transform.parent.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		common.name = "Panel_Common";
		PanelCommonDialog panel		= common.GetComponent<PanelCommonDialog>();
		Vector3 pos = common.transform.localPosition;
		pos.z = -5f;
		common.transform.localPosition = pos;
		
		panel.SetCommonDialog((bool ret) => {
			// 念のための防殻
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if (this == null)
			{
				return;
			}
			
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			
			panel.Dismiss(true);
			panel = null;
			// After the dialog, the form is reset and setInfo shows the new expiry; the first
			// input is then enabled again.
			Initialize ();
			setInfo ();
			_firstPass.enabled = true;
			return;
		},
		PanelCommonDialog.TitleType.Texture, "com_gui_Caption_Caution", msg, true, false);
		panel.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
	}

	void SetCommonDialog(string title, string msg)
	{
		// パネルオブジェクトを生成して初期化する
		GameObject common = NGUITools.AddChild(this.gameObject.transform.parent.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		common.name = "Panel_Common";
		PanelCommonDialog panel		= common.GetComponent<PanelCommonDialog>();
		Vector3 pos = common.transform.localPosition;
		pos.z = -5f;
		common.transform.localPosition = pos;

		panel.SetCommonDialog((bool ret) => {
			// 念のための防殻
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if (this == null)
			{
				return;
			}

			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			
			panel.Dismiss(true);
			panel = null;
			return;
		},
		(PanelCommonDialog.TitleType) ((title == string.Empty)?4:2), title, msg, true, false);
		panel.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
	}

}
