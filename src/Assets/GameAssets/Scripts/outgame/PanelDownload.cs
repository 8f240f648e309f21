/*
 * Compares the local files with the list the server says should exist, then downloads the missing
 * asset bundles and shows progress. The work is a state machine in Update. A button press runs
 * Download(), which moves Begin to Check. Update then moves through checkFile, BeginCheck and
 * Checking, and the getMasterFileList callback runs updateState. updateState either finishes or
 * queues the missing files and moves to Download. Update watches the bundle manager's request
 * count, rechecks in DownloadDone and retries or shows an error. The idle timer is blocked from
 * checkFile onward and released on completion, error, Stop, disable and destroy.
 */
using UnityEngine;
using System.Collections.Generic;

// ファイルのダウンロード画面
public class PanelDownload : MonoBehaviour
{
	public UILabel	labelProgress;			// ダウンロードバーのパーセント
	public UILabel	labelButton;			// ボタンの文字
	public UISlider	slider;					// ダウンロードバー

	public GameObject button;		        // CSV・マスターデータ・アセットバンドルのDLボタン
	public GameObject _btnDebugChara;       // キャラ画像のデバッグDLボタン
	public GameObject _btnDebugWeapon;      // 武器画像のデバタブDLボタン
	public GameObject _btnDebugMotion;      // モーションリソースデバックDLボタン

	public enum OperationMode
	{	
		Begin = 0,
		Check,
		BeginCheck,
		Checking,
		Download,
		DownloadDone,
		Stop,
		Done,
	}
	List<string>	_excludePath;			// ダウンロードしないバンドルリソースファイルのパス
	int				_nRetryCount = 0;		// リトライの回数
	/// <summary>
	/// Despite the comment, this is a server-time threshold, not a duration: DownloadDone retries
	/// only once getServerTime() is greater than it.
	/// </summary>
	int				_waitTime;				// リトライ時にダウンロードが終わらない時間の経過
	OperationMode	_opMode = OperationMode.Begin;

	/// <summary>
	/// Number of files queued in the current batch; Update uses it to turn the bundle manager's
	/// pending count into overall progress.
	/// </summary>
	int _toDown = 0;

	// ローカル管理ファイルとサーバから取得した在るべき姿のファイルを比較して、ローカルにないファイルをダウンロードする機能


	void Start()
	{
		_excludePath = new List<string>();
		// バナー画像はDLさせない
		_excludePath.Add("Banner");
		_excludePath.Add("RaidBanner");

		_btnDebugChara.SetActive(false);
		_btnDebugWeapon.SetActive(false);
		_btnDebugMotion.SetActive(false);

		InitDownload();
	}

	public bool onDownload
	{
		// True only while a check or batch is in flight; DownloadDone and Stop count as not
		// downloading.
		get { return _opMode == OperationMode.Download || _opMode == OperationMode.BeginCheck || _opMode == OperationMode.Checking; }
	}
	
	void OnDisable ()
	{
		// Runs only while the player is running. It cancels the queue, restores QueryRetry error
		// handling and resets to Begin, so re-enabling the panel starts again from the button.
		if (Application.isPlaying)
		{
			// アプリケーションの一時停止の時に終了させている
			AssetBundleManager.Get().CancelRequestAll();
			NativePlugin.AvoidIdleTimer(false);
			AssetBundleManager.Get().SetDownloadErrorHandle(AssetBundleManager.ErrorHandleMode.QueryRetry);
			InitDownload();
		}
	}

	void OnDestroy()
	{
		// 画面がデストラクトされる定期的にスリープモードをOK状態にしておく
		NativePlugin.AvoidIdleTimer(false);
	}

	void InitDownload()
	{
		// ボタンのサイズ調整
		float fBtnsacle = button.transform.localScale.x;
		// Widens the button for the label's length against a five-character baseline: a
		// relativeSize.x of 10 gives 1.1 × 2 = 2.2, and this factor times the button's x scale
		// multiplies the Background's current x scale.
		float fLabelsacle = 1.1f * (labelButton.relativeSize.x / 5f); // 初期5文字に対する値
		Transform[] tranList = button.GetComponentsInChildren<Transform>();

		foreach(Transform tran in tranList )
		{
			if (tran.gameObject.name == "Background")
			{
				tran.localScale = new Vector2(fBtnsacle * fLabelsacle * tran.localScale.x, tran.localScale.y);
				Debug.Log("button scaled");
			}
		}

		labelProgress.text = Text.Get("PanelDownload_867");
		_opMode = OperationMode.Begin;
		labelButton.text = Text.Get("PanelDownload_868");
		slider.sliderValue = 0f;
	}

	public void checkFile()
	{
		labelProgress.text = Text.Get("PanelDownload_869");
		labelButton.text = Text.Get("PanelDownload_870");
		_opMode = OperationMode.BeginCheck;

		NativePlugin.AvoidIdleTimer(true);	// 画面を一定時間タッチしないとスリープモードに入るのを防ぐ
		_nRetryCount = 0;
	}

	void DownloadRequest(List<string> files)
	{
		foreach(string file in files)
		{
			// Splits "Dir/name.ext" into path "Dir" and the file name without its extension, so
			// "Chara/ch001.unity3d" gives "Chara" and "ch001".
			int slashLastpos = file.LastIndexOf('/');
			int periodLastPos = file.LastIndexOf('.');
			string path = file.Substring(0, slashLastpos);
			string fileName = file.Substring(slashLastpos + 1, periodLastPos - (slashLastpos + 1));
			// The match is on the whole directory: "Banner/a.png" is skipped, but a file whose
			// directory is "Banner/sub" is not.
			if (_excludePath.Contains(path))
				continue;
			
			// Queued at high priority under a "Bundle/" prefix, with the asset type looked up from
			// the directory.
			AssetBundleManager.Get().DownloadRequest(daFile.getTypeByPath(path), "Bundle/" + path,fileName,AssetBundleManager.ePriority.High,false );
		}
	}

	void updateState(DP_RESULT res)
	{
		// 念のための防殻
		DebugUtils.Assert(this != null, "Sequence has changed");
		if (this == null)
		{
			return;
		}

		// NOT_MODIFIED is handled like SUCCESS, because the missing-file scan only needs the local
		// list to be current.
		if (res == DP_RESULT.SUCCESS || res == DP_RESULT.ERR_API_NOT_MODIFIED)
		{
			List<string> nonExist = DataManager.file.getNonExistFileList(null, null, _excludePath, true);

			if (nonExist.Count == 0)
			{
				_opMode = OperationMode.Done;
				labelButton.text = Text.Get("PanelDownload_871");
				labelProgress.text = "100%";
				slider.sliderValue = 1f;
				SetCommonDialog(Text.Get("PanelDownload_872"));
				return;
			}

			// The manager's error handling is switched to ForceIgnore for the batch. Files that
			// still fail are found by the DownloadDone recheck, and OnDisable sets QueryRetry
			// back.
			AssetBundleManager.Get().SetDownloadErrorHandle(AssetBundleManager.ErrorHandleMode.ForceIgnore);
			// Batch
			DownloadRequest(nonExist);
			// Recorded after queueing so the progress math in Update's Download case works against
			// this batch's size.
			_toDown = (int)nonExist.Count;
			_opMode		= OperationMode.Download;
			labelButton.text = Text.Get("PanelDownload_873");
		}
		else
		{
				ShowErrorWindow(Text.Get("PanelDownload_874"));		
		}
	}

	void ShowErrorWindow(string ErrorMsg)
	{
		SequenceManager.SetErrorWindow(
			(bool dialog) => {
				// 念のための防殻
				DebugUtils.Assert(this != null, "Sequence has changed");
				if (this == null)
				{
					return;
				}
				
				InitDownload();
				// リトライならもう一度
				if (dialog)
					_opMode = OperationMode.BeginCheck;
			},
			ErrorMsg + Text.Get("PanelDownload_875"),
			Text.Get("PanelHelperSelect_711"),
			Text.Get("PanelDownload_876")
		);

		// Leaves the active states at once, so Update does nothing while the dialog is open. The
		// dialog's callback decides whether to start checking again.
		_opMode = OperationMode.Begin;
	}

	void SetCommonDialog(string msg)
	{
		// パネルオブジェクトを生成して初期化する
		GameObject _objCommon = NGUITools.AddChild(this.transform.parent.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		_objCommon.name = "Panel_Common";
		Vector3 pos = _objCommon.transform.localPosition;
		pos.z = -5f;
		_objCommon.transform.localPosition = pos;

		PanelCommonDialog  panel = _objCommon.GetComponent<PanelCommonDialog>();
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
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false);
		panel.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
	}

	void Update()
	{
		switch(_opMode)
		{
		case OperationMode.Check:
			checkFile();
			break;

		case OperationMode.BeginCheck:
			// Switching to Checking before the request means the list is fetched only once per
			// press, even though the callback may arrive frames later.
			_opMode = OperationMode.Checking;
			// ここから先は、全ファイルの取得とローカルファイルの探索を行うのでProgressを出すタイプではない
			if (NativePlugin.IsConnectNetwork() == false)
			{
				// ダウンロードエラーの確認ウインドウを出す
				ShowErrorWindow(Text.Get("PanelDownload_874"));
			}
			else
			{	
				// マスター系のダウンロード
				DataManager.accessor.getMasterFileList( (DP_RESULT res) => {
					updateState(res);
				}, ErrorRetry.Normal);
			}
			break;

		case OperationMode.Download:
			// An empty queue means the batch has ended, whether each file succeeded or not;
			// DownloadDone rechecks the disk to tell which.
			if (AssetBundleManager.Get().GetLoadRequestNum() == 0)
			{
				_opMode = OperationMode.DownloadDone;
				// The +1 means a retry waits until server time reaches at least two units past
				// now.
				_waitTime = DataManager.getServerTime() + 1;
			}
			else 
			{
				// Files already present count as done. With 200 server files, 50 queued and 20
				// pending: 150 + 30 = 180, so 0.9 and "90" are shown. Clamping keeps the slider in
				// 0..1 if the counts disagree.
				int pall = DataManager.file.serverBundleFiles;
				int his = pall - _toDown;
				int prog = his + (_toDown - AssetBundleManager.Get().GetLoadRequestNum());
				float progProgress = (float)prog / (float)pall;
				if (progProgress < 0f)
					progProgress = 0f;
				if (progProgress > 1.0f)
					progProgress = 1.0f;
				labelProgress.text = ((int)(progProgress * 100)) + Text.Get("PanelDownload_877");
				slider.sliderValue = progProgress;

				if(NativePlugin.IsConnectNetwork() == false)
				{
					// A lost connection ends the batch early; _waitTime is set to now without +1,
					// so the retry check comes sooner.
					AssetBundleManager.Get().CancelRequestAll();
					_opMode = OperationMode.DownloadDone;
					_waitTime = DataManager.getServerTime();
				}
			}
			break;

		case OperationMode.DownloadDone:
			List<string> nonExist = DataManager.file.getNonExistFileList(null, null, _excludePath, true);
			if (nonExist.Count == 0)
			{
				_opMode = OperationMode.Done;
				labelButton.text = Text.Get("PanelDownload_871");
				labelProgress.text = "100%";
				slider.sliderValue = 1f;
				SetCommonDialog(Text.Get("PanelDownload_878"));
				NativePlugin.AvoidIdleTimer(false);	// スリープモードに戻す判定
			}
			else
			{
				/// ダウンロード回数確認と時間判定
				if (DataManager.getServerTime() > _waitTime)	// リトライの猶予を判定
				{
					// checkFile resets the counter to 0, so the pre-increment allows re-requests
					// at counts 1 to 4. The fifth failed pass, or no network, shows the error
					// window.
					if ((++_nRetryCount < 5) && NativePlugin.IsConnectNetwork())
					{
						DownloadRequest(nonExist);
						_toDown = (int)nonExist.Count;
						_opMode = OperationMode.Download;
					}
					else
					{
						foreach(string file in nonExist)
						{
							DebugUtils.Log(string.Format("ファイル:{0} リトライエラー", file));
						}
						ShowErrorWindow(Text.Get("PanelDownload_879"));	
						NativePlugin.AvoidIdleTimer(false); // 通常タッチ状態状態になる為スリープになれるようにスリープモードをOK状態にしておく
					}
				}
			}
			break;

		case OperationMode.Stop:
			NativePlugin.AvoidIdleTimer(false);
			// Stop waits until cancellation has emptied the queue before resetting the UI to
			// Begin.
			if (AssetBundleManager.Get().GetLoadRequestNum() == 0)
			{
				InitDownload();
			}
			break;
		}
	}

	public void Download()
	{
		switch(_opMode)
		{
		// Only flags Check; the work starts on the next Update.
		case OperationMode.Begin:
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			_opMode = OperationMode.Check;
			break;

		// Pressing the button during a download cancels it. The sound tells whether anything was
		// still pending.
		case OperationMode.Download:
			if (AssetBundleManager.Get().GetLoadRequestNum() == 0)
			{
				SoundManager.GetSePlayer().PlaySE("SE_CANNOT_TOUCH");
			}
			else
			{
				SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			}

			AssetBundleManager.Get().CancelRequestAll();

			labelButton.text = Text.Get("PanelDownload_880");
			_opMode = OperationMode.Stop;
			break;

		default:
			break;
		}
	}
}
