/*
 * Runs the startup download of config and master data as a polled state machine, where each Update
 * call performs one step and returns the current state. Each fetch state passes
 * DataManager.accessor a callback that stores a worker thread and result in the slot matching the
 * Mode ordinal, then moves to its wait state. The wait state advances once that thread has
 * finished. Steps of +1 mean the enum order, not the switch order, fixes the sequence. CheckError
 * then inspects all fifteen slots and routes the first failure to an error window, and Done
 * finalises skill parameters and clears the force-update flag.
 */
using System.Threading;
using UnityEngine;
public class SettingFiles
{
	public int stepMax = 9;
	
	/// <summary>
	/// Progress counter, bumped in each fetch callback and once each in CheckError and
	/// CheckCharaInfo; Init resets it to 0.
	/// </summary>
	public int stepNow = 0;
	
	/// <summary>
	/// Order matters: startWaiting and finishWaiting step by +1, so each fetch state must be
	/// followed directly by its wait state and then the next fetch, and GetVariousWait must sit
	/// just before CheckError.
	/// </summary>
	public enum State
	{
		Start = 0,
		GetTutorialBundle,
		GetConfig,
		GetConfigWait,
		GetFileList,
		GetFileListWait,
		GetCharaInfo,
		GetCharaInfoWait,
		GetMotionList,
		GetMotionListWait,
		GetWeaponList,
		GetWeaponListWait,
		GetSkillList,
		GetSkillListWait,
		GetItemList,
		GetItemListWait,
		GetPlaceInfo,
		GetPlaceInfoWait,
		GetEpisodeData,
		GetEpisodeDataWait,
		GetQuestData,
		GetQuestDataWait,
		GetBookData,
		GetBookDataWait,
		GetMissionData,
		GetMissionDataWait,
		GetBattleInfo,
		GetBattleInfoWait,
		GetBossInfo,
		GetBossInfoWait,
		GetVarious,
		GetVariousWait,
		CheckError,
		CheckCharaInfo,
		WaitFileDownload,
		ShowError,
		Done,
	}
	
	/// <summary>
	/// Ordinals match the worker/result slot each fetch writes (Config 0 through Various 14); MAX
	/// equals the 15 slots Init allocates.
	/// </summary>
	private enum Mode
	{
		Config,
		FileList,
		CharaInfo,
		MotionList,
		WeaponList,
		SkillList,
		ItemList,
		PlaceInfo,
		EpisodeData,
		QuestData,
		BookData,
		MissionData,
		BattleInfo,
		BossInfo,
		Various,
		MAX
	}
	
	/// <summary>
	/// Static, so all instances and SequenceText share one sequence position, and constructing a
	/// new instance resets it for every user.
	/// </summary>
	private static SettingFiles.State _state;

	private int RetryCountMax = 3;
	private int _cntRetry = 0;

	private bool _isNewGame;

	/// <summary>
	/// One download thread per Mode slot; null means that fetch's callback has not run yet.
	/// </summary>
	private Thread[] worker;

	/// <summary>
	/// Starts at ERR_UNKNOWN, so a slot that never reported cannot read as success in CheckError.
	/// </summary>
	private DP_RESULT[] result;

	/// <summary>
	/// When true, most wait states advance without waiting for their thread; CheckError still
	/// requires every thread to have finished.
	/// </summary>
	private bool concurrentLoadingEnabled;

	public static string SequenceText
	{
		// Name of the current state, for example "GetConfigWait".
		get { return _state.ToString(); }
	}
	
	public SettingFiles(bool isNewGame)
	{
		Init(isNewGame);
	}
	
	/// <summary>
	/// Resets to the first state and clears every slot; it is also the retry callback of the error
	/// windows, so a retry restarts the whole sequence. New games start at GetTutorialBundle to
	/// queue tutorial assets first.
	/// </summary>
	private void Init(bool isNewGame)
	{
		_isNewGame = isNewGame;
		_state = (isNewGame) ? SettingFiles.State.GetTutorialBundle : SettingFiles.State.GetConfig;
		RetryCountMax = 3;
		_cntRetry = 0;
		this.stepNow = 0;
		this.worker = new Thread[15];
		this.result = new DP_RESULT[15];
		for (int i = 0; i < this.worker.Length; i++)
		{
			this.worker[i] = null;
			this.result[i] = DP_RESULT.ERR_UNKNOWN;
		}
	}
	
	/// <summary>
	/// Shows an error window and parks the state at ShowError, where Update does nothing until a
	/// window callback acts. The invalid-version and maintenance server errors get their own
	/// messages; any other code, server error or not, gets the generic message with retry.
	/// </summary>
	private void retryCheckCallBack(DP_RESULT res)
	{
		if (WebClient.isServerError(res))
		{
			if( res == DP_RESULT.ERR_API_INVALID_VERSION)
			{
				// Version mismatch: the callback opens an external link and does not call Init, so
				// the sequence stays in ShowError.
				SequenceManager.SetErrorWindow(delegate(bool r) {
					Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.app");
				}, AppInit.serverErrorMsg, string.Empty + Text.Get("SettingFiles_1315"));
				
				_state = SettingFiles.State.ShowError;
				return;
			}
			else if (res == DP_RESULT.ERR_API_MAINTENANCE)
			{
				// Maintenance: the callback restarts the sequence through Init.
				SequenceManager.SetErrorWindow(delegate(bool r) {
					Init(_isNewGame);
				}, AppInit.serverErrorMsg, Text.Get("PanelHelperSelect_711"));
			
				_state = SettingFiles.State.ShowError;
				return;
			}
		}
		
		SequenceManager.SetErrorWindow(delegate(bool r) {
			Init(_isNewGame);
		}, Text.Get("SettingFiles_1316"), Text.Get("PanelHelperSelect_711"));

		_state = SettingFiles.State.ShowError;
	}
	
	/// <summary>
	/// Moves a fetch state to its wait state, e.g. GetConfig (2) to GetConfigWait (3).
	/// </summary>
	private void startWaiting()
	{
		_state = _state + 1;
	}
	
	/// <summary>
	/// Moves a wait state to the next fetch state, e.g. GetConfigWait (3) to GetFileList (4).
	/// </summary>
	private void finishWaiting()
	{
		_state = _state + 1;
	}

	/// <summary>
	/// Call once per frame; the returned value is the state after this step.
	/// </summary>
	public SettingFiles.State Update()
	{
		switch (_state)
		{
		case SettingFiles.State.GetTutorialBundle:
			// Only queued here; WaitFileDownload later blocks until the bundle queue drains.
			AssetBundleManager.Get().DownloadRequest(typeof(Texture2D), "Bundle/Trimmed_Whole", "cha_2d_whole_80006", AssetBundleManager.ePriority.Normal, false);
			AssetBundleManager.Get().DownloadRequest(typeof(Texture2D), "Bundle/Trimmed_Whole", "cha_2d_whole_07015", AssetBundleManager.ePriority.Normal, false);
			AssetBundleManager.Get().DownloadRequest(typeof(AudioClip), "Bundle/BGM", "BGM_PROLOGUE", AssetBundleManager.ePriority.Normal, false);
			_state = SettingFiles.State.GetConfig;
			break;
		case SettingFiles.State.GetConfig:
			// Until this callback runs, worker[0] stays null, so GetConfigWait keeps polling.
			DataManager.accessor.getConstConfig(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[0] = res;
				this.worker[0] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetConfigWait:
			// Needs a stored thread that has finished, unless concurrentLoadingEnabled lets the
			// sequence run ahead.
			if ((this.worker[0] != null && !this.worker[0].IsAlive) || this.concurrentLoadingEnabled)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetCharaInfo:
			DataManager.accessor.getMasterCharaInfo(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[2] = res;
				this.worker[2] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetCharaInfoWait:
			if ((this.worker[2] != null && !this.worker[2].IsAlive) || this.concurrentLoadingEnabled)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetFileList:
			DataManager.accessor.getMasterFileList2(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[1] = res;
				this.worker[1] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetFileListWait:
			if ((this.worker[1] != null && !this.worker[1].IsAlive) || this.concurrentLoadingEnabled)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetMotionList:
			DataManager.accessor.getMasterMotionList(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[3] = res;
				this.worker[3] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetMotionListWait:
			// The motion, mission, battle, boss and various waits ignore concurrentLoadingEnabled
			// and always wait for their thread.
			if (this.worker[3] != null && !this.worker[3].IsAlive)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetWeaponList:
			DataManager.accessor.getMasterWeaponList(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[4] = res;
				this.worker[4] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetWeaponListWait:
			if ((this.worker[4] != null && !this.worker[4].IsAlive) || this.concurrentLoadingEnabled)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetSkillList:
			DataManager.accessor.getMasterSkillList(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[5] = res;
				this.worker[5] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetSkillListWait:
			if ((this.worker[5] != null && !this.worker[5].IsAlive) || this.concurrentLoadingEnabled)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetItemList:
			DataManager.accessor.getMasterItemList(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[6] = res;
				this.worker[6] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetItemListWait:
			if ((this.worker[6] != null && !this.worker[6].IsAlive) || this.concurrentLoadingEnabled)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetPlaceInfo:
			DataManager.accessor.getMasterPlaceInfo(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[7] = res;
				this.worker[7] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetPlaceInfoWait:
			if ((this.worker[7] != null && !this.worker[7].IsAlive) || this.concurrentLoadingEnabled)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetEpisodeData:
			DataManager.accessor.getMasterEpisodeData(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[8] = res;
				this.worker[8] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetEpisodeDataWait:
			if ((this.worker[8] != null && !this.worker[8].IsAlive) || this.concurrentLoadingEnabled)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetQuestData:
			// Quest data starts only after the character info (slot 2) and episode data (slot 8)
			// threads finish, even if their waits were skipped; otherwise the state stays put and
			// is checked again on the next call.
			if (this.worker[2] == null || this.worker[2].IsAlive)
			{
				break;
			}
			if (this.worker[8] == null || this.worker[8].IsAlive)
			{
				break;
			}
			DataManager.accessor.getMasterQuestData(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[9] = res;
				this.worker[9] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetQuestDataWait:
			if ((this.worker[9] != null && !this.worker[9].IsAlive) || this.concurrentLoadingEnabled)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetBookData:
			// Each later fetch likewise starts only once the previous fetch's thread has finished.
			if (this.worker[9] == null || this.worker[9].IsAlive)
			{
				break;
			}
			DataManager.accessor.getMasterBookData(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[10] = res;
				this.worker[10] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetBookDataWait:
			if ((this.worker[10] != null && !this.worker[10].IsAlive) || this.concurrentLoadingEnabled)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetMissionData:
			if (this.worker[10] == null || this.worker[10].IsAlive)
			{
				break;
			}
			DataManager.accessor.getMasterMissionData(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[11] = res;
				this.worker[11] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetMissionDataWait:
			if (this.worker[11] != null && !this.worker[11].IsAlive)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetBattleInfo:
			if (this.worker[11] == null || this.worker[11].IsAlive)
			{
				break;
			}
			DataManager.accessor.getMasterBattleInfo(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[12] = res;
				this.worker[12] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetBattleInfoWait:
			if (this.worker[12] != null && !this.worker[12].IsAlive)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetBossInfo:
			if (this.worker[12] == null || this.worker[12].IsAlive)
			{
				break;
			}
			DataManager.accessor.getMasterBossInfo(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[13] = res;
				this.worker[13] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetBossInfoWait:
			if (this.worker[13] != null && !this.worker[13].IsAlive)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.GetVarious:
			if (this.worker[13] == null || this.worker[13].IsAlive)
			{
				break;
			}
			DataManager.accessor.getMasterVarious(delegate(DP_RESULT res, Thread wk)
			{
				this.stepNow++;
				this.result[14] = res;
				this.worker[14] = wk;
			});
			this.startWaiting();
			break;
		case SettingFiles.State.GetVariousWait:
			if (this.worker[14] != null && !this.worker[14].IsAlive)
			{
				this.finishWaiting();
			}
			break;
		case SettingFiles.State.CheckError:
			// Stays in CheckError while any slot has no thread yet or its thread is still alive;
			// the first non-success result, in slot order, raises the error window.
			for (int i = 0; i < this.worker.Length; i++)
			{
				if (this.worker[i] == null)
				{
					return _state;
				}
				if (this.worker[i].IsAlive)
				{
					return _state;
				}
				if (this.result[i] != DP_RESULT.SUCCESS)
				{
					retryCheckCallBack(result[i]);
					return _state;
				}
			}
			this.stepNow++;
			_state = SettingFiles.State.CheckCharaInfo;
			break;
		case SettingFiles.State.CheckCharaInfo:
			this.stepNow++;
			// Validates every loaded character entry before the sequence finishes.
			foreach (charaParameter current in DataManager.chara.charainfo)
			{
				current.validate();
			}
			// Only new games wait for the tutorial downloads queued at the start.
			_state = ((_isNewGame) ? SettingFiles.State.WaitFileDownload : SettingFiles.State.Done);
			break;
		case SettingFiles.State.WaitFileDownload:
			// Zero pending requests in AssetBundleManager ends the sequence.
			if (AssetBundleManager.Get().GetLoadRequestNum() == 0)
			{
				_state = SettingFiles.State.Done;
			}
			break;
		default:
			break;
		}
		// Runs on every call that returns Done, so further polling repeats the skill
		// initialisation and the PlayerPrefs write.
		if (_state == SettingFiles.State.Done)
		{
			if (DataManager.skill != null)
			{
				DataManager.skill.initSkillParameter();
			}
			ServerProvider.forceUpdate = false;
			PlayerPrefs.SetInt("forceupdate", 0);
		}
		return _state;
	}
}
