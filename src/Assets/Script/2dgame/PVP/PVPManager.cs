/*
 * Runs a Gauntlet or Arena PVP battle by overriding BattleManager's sequence steps, each of which
 * moves _battleSeq on. UpdateInit requests character, texture and ground assets and sets a
 * 3-second counter, UpdateBattleReady ends the loading screen, and UpdateBattleWait spawns both
 * parties once the tips are hidden and runs a 4-second start countdown. UpdateBattle checks each
 * frame for a wiped-out side. Results go to the server through OnGauntletWin/Lose or
 * OnArenaWin/Lose, and their callbacks move the sequence on. Gauntlet battles also write surviving
 * hit points, team slots and up to five mana back into DataManager.pvpInfo, so the next round
 * resumes from them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class PVPManager : BattleManager
{
    private PVPEnemyManager _pvpEnemyManager;
    private PVPPlayerManager _pvpPlayerManager;
    private PVPGroundManager _pvpGroundManager;

    /// <summary>
    /// _startCountdown makes the party spawn in UpdateBattleWait happen once; _startTime holds the
    /// seconds left before the battle starts.
    /// </summary>
    private bool _startCountdown = false;
    private float _startTime;

    /// <summary>
    /// The first PVPManager to wake keeps itself here and registers with BattleManager.Set; later
    /// instances still set up their own fields but are not registered.
    /// </summary>
    private static PVPManager _instance = null;

    protected override void Awake()
    {
        // the scene's groups and managers (the scene held them)
        foreach (string g in new string[] { "Group_Chara", "Group_Enemy", "Group_Bullet", "Group_Other", "Group_Effect" }) { if (null == GameObject.Find(g)) { new GameObject(g); } }
        // Each group is created just above if it is missing, so these Find calls do not return
        // null.
        _Group_Chara = GameObject.Find("Group_Chara").transform;
        _Group_Enemy = GameObject.Find("Group_Enemy").transform;
        _Group_Bullet = GameObject.Find("Group_Bullet").transform;
        _Group_Other = GameObject.Find("Group_Other").transform;
        _Group_Effect = GameObject.Find("Group_Effect").transform;

        // Seeds Unity's random generator from the system tick count, so each battle gets a
        // different sequence.
        UnityEngine.Random.seed = Environment.TickCount;

        if (_instance == null)
        {
            _instance = this;
            BattleManager.Set(this);
        }
        _battleSeq = eBattleSeq.Init;
        _aChara = new List<CharaBehavior>(20);
        _aChara_Player = new List<CharaBehavior>(7);
        _aChara_Enemy = new List<CharaBehavior>(20);
        _isGamePaused = false;
		_isAutoPlayOn = false;
        _gameSpeed = 1.0f;

        _bBGMLoad = false;
        CheckBackground();
        // When no PVPEnemyManager is registered yet, the component lookups below are made and
        // their results discarded, and the wave-bonus object of this GameObject's PVPEnemyManager
        // is destroyed at once.
        if (null == PVPEnemyManager.Get())
        {
            GetComponent<CameraManager>();
            GetComponent<BattleEffectManager>();
            GetComponent<PVPGroundManager>();
            GetComponent<PVPPlayerManager>();
            DestroyImmediate(GetComponent<PVPEnemyManager>()._waveBonus.gameObject);
            GetComponent<InterfaceManager>();
        }

    }

    protected override void Start()
    {
        //Initialize
        SequenceManager.FinishTransition();
        _pvpEnemyManager = PVPEnemyManager.Get();
        _pvpPlayerManager = PVPPlayerManager.Get();
        // Pointing the inherited _playerManager at the PVP player manager makes calls through it,
        // such as ExecResult in the win callbacks, reach the PVP version.
        _playerManager = _pvpPlayerManager;
        _interfaceManager = InterfaceManager.Get();
        _pvpGroundManager = PVPGroundManager.Get();
        _startCountdown = false;
    }


    void Update()
    {
    }

	/// <summary>
	/// Starts asset loading for both parties, the PVP character textures and the ground, shows the
	/// progress icon and tips with input locked except for the last flag, sets the opponent name
	/// and picks the BGM table, then moves to Loading with _counter at 3 seconds for
	/// UpdateBattleReady.
	/// </summary>
	protected override void UpdateInit()
    {
        // キャラクターの素材ロード要求
		List<CharacterFactory.cLoadRequestData> pvpPlayerData = _pvpPlayerManager.RequestAssetBundle();
        _pvpEnemyManager.RequestAssetBundle();

		// 各エフェクトの素材ロード要求
		_interfaceManager.GetCharaTexManager().LoadPVPCharaTexture();

        _pvpGroundManager.RequestAssetBundle();

        SequenceManager.ShowProgressIcon(true);
        _interfaceManager.ShowTips();
        _interfaceManager.EnableInput(false, false, false, true);

        _counter = 3.0f;
        _battleSeq = eBattleSeq.Loading;

		if(DataManager.pvpBattle.battleType == daPVPBattle.BattleType.Gauntlet)
		{
        	// SelectedGauntletPath is 1-based, so path 1 reads opponents[0].
        	_interfaceManager.SetOpponentName(DataManager.pvpInfo.opponents[DataManager.pvpInfo.SelectedGauntletPath - 1].name);
		}
		else
		{
			_interfaceManager.SetOpponentName(DataManager.arenaInfo.Current_Opponent.name);
		}

        int bgmID = -1;
        // The default table stays unless an entry in _battleBGMList carries the matching _bgmID;
        // if several match, the last one wins.
        _bgmTable = Constants._battleBGMDefault;
        foreach (var item in Constants._battleBGMList)
        {
            if (item._bgmID == bgmID)
            {
                _bgmTable = item;
            }
        }

		DataManager.battle.selectedHelper = null;
        
		_bBGMLoad = false;
        float userBGMVol = SoundManager.GetBgmPlayer().GetUserBGMVolume();
        // Setting _bBGMLoad lets UpdateBGM and the result handlers play or fade music; until then
        // they skip every BGM call.
        _bBGMLoad = true;
    }

    protected override void CheckBackground()
    {
    }
	/// <summary>
	/// Adds each frame's delta to _battleTime; UpdateBattle calls it only while the battle runs.
	/// </summary>
	protected override void UpdateTime()
	{
		float dt = GetDeltaTime();

		_battleTime += dt;
	}

    /// <summary>
    /// Runs until the battle starts: once the tips are hidden it spawns both parties a single time,
    /// then counts _startTime down and switches to Battle when it drops below zero.
    /// </summary>
    protected override void UpdateBattleWait()
    {
        if (!_startCountdown && _interfaceManager.IsHideTips())
        {
            _startCountdown = true;
            DataManager.battle.condition = null;
            _pvpPlayerManager.GenerateParty(false);
            _pvpEnemyManager.GenerateParty(false);
            // Four seconds for the round-start panel; with 60 frames per second and unscaled
            // deltas that is about 240 frames.
            _startTime = 4.0f;

            _interfaceManager.EnableInput(true, true, true, true);

            GameObject roundObj = NGUITools.AddChild(_interfaceManager._panelBattleGUI._parentResult, Resources.Load("2D/Prefab/PVP/Panel_RoundStart") as GameObject);
			if(roundObj!=null)
			{
				PanelRoundStart _panelRoundStart = roundObj.GetComponent<PanelRoundStart>();
				if(_panelRoundStart)
				{
					_panelRoundStart.Initialize();
				}
			}
			if(DataManager.pvpBattle.battleType == daPVPBattle.BattleType.Gauntlet)// Only Gauntlet will continue from where they left off before
			{
				// Each stored element entry produces count mana in the gauge and is then zeroed,
				// so the same mana is not restored twice; for example {id 2, count 3} makes three
				// ProduceMana calls for element 2.
				PanelManaGage manaGag = _interfaceManager.GetManaGagePanel();
				if(DataManager.pvpInfo.storedMana != null)
				{
					foreach(daPVPMana element in DataManager.pvpInfo.storedMana)
					{
						for(int i=0;i<element.count;i++)
						{
							manaGag.ProduceMana((ELEMENT_TYPE)element.id);
						}
						element.count = 0;
					}
				}
			}
        }

        if (_startCountdown)
        {
            _startTime -= GetDeltaTime();

            if (_startTime < 0)
            {
                _battleSeq = eBattleSeq.Battle;
            }
        }
    }

    /// <summary>
    /// Counts down the 3 seconds set in UpdateInit; at zero it hides the loading UI, initialises
    /// the ground, starts the BGM, frees memory and moves to BattleWait.
    /// </summary>
    protected override void UpdateBattleReady()
    {
        _counter -= GetDeltaTime();

        if (_counter <= 0)
        {
            _battleSeq = eBattleSeq.BattleWait;

            SequenceManager.ShowProgressIcon(false);
            _interfaceManager.HideTips();

            _pvpGroundManager.Initialize();
            UpdateBGM();

            AppInit.CleanupMemory();
        }
    }

    /// <summary>
    /// Each frame checks the outcome: the player loses when GetMemberCount reports no members, and
    /// wins when no character in _aChara_Enemy is alive, which also holds when that list is empty.
    /// </summary>
    protected override void UpdateBattle()
    {
        UpdateTime();

        bool isWin = false;

        //バトル終了判定
        bool isLoseMyParty = false;
        if (GetMemberCount(eCharaType.PLAYER, true, false, false) <= 0)
        {
            isLoseMyParty = true;
        }

        int live_enemy_num = 0;
        _aChara_Enemy.ForEach(
            delegate(CharaBehavior chr)
            {
                if (chr.IsAlive())
                {
                    live_enemy_num++;
                }
            }
            );

        isWin = live_enemy_num == 0;

        // Loss is tested first, so if both sides are wiped out in the same frame the result is a
        // loss.
        if (isLoseMyParty)
        {
            BattleEffectManager.Get().clearEffectRef();

            _interfaceManager.EnableInput(false, false, false, true);
            _battleSeq = eBattleSeq.ResultLose;

            AppInit.CleanupMemory();

			if(DataManager.pvpBattle.battleType == daPVPBattle.BattleType.Gauntlet)
			{
            	UpdatePVPHealth(false);
			}

			_resultLose = _interfaceManager.GetBattleGUI().SetPanelResultPVPLose();
		}
		else if (isWin)
		{
			BattleEffectManager.Get().clearEffectRef();

			_interfaceManager.EnableInput(false, false, false, true);
			// A win goes to WinWait, where UpdateWinWait reports it; a loss goes to ResultLose
			// with its panel set above.
			_battleSeq = eBattleSeq.WinWait;

			if(DataManager.pvpBattle.battleType == daPVPBattle.BattleType.Gauntlet)
			{
            	UpdatePVPHealth(true);
			}

			AppInit.CleanupMemory();
		}

        if (_battleSeq != eBattleSeq.Battle)
        {
            //バトルが終わったらキャラとかのメモリを一旦解放する。
            AppInit.CleanupMemory();
        }
    }

    /// <summary>
    /// Copies battle state back into DataManager.pvpInfo for the next Gauntlet round. Each player
    /// character's hp, or 0 if it is dead, goes to the pvp_heroes entry with the same card index,
    /// and dead heroes are cleared to -1 in the four main and two sub form slots. On a loss the
    /// selected opponent's cards get the same treatment. The stored mana is then rebuilt from the
    /// gauge.
    /// </summary>
    private void UpdatePVPHealth( bool isWin )
    {
    	_aChara_Player.ForEach(
			delegate(CharaBehavior chr)
			{
				foreach(daPVPHero hero in DataManager.pvpInfo.pvp_heroes)
				{
					if(hero.idx == chr._param.cardIndex)
					{
						if(chr.IsAlive())
							hero.health = chr._param.hp;
						else
							hero.health = 0;
					}
				}
				// if Hero dies, clear him off your team
				if(!chr.IsAlive())
				{
					for(int i=0; i<4; i++)
					{
						if(DataManager.pvpInfo.mainForm[i] == chr._param.cardIndex)
							DataManager.pvpInfo.mainForm[i] = -1;
					}
					for(int j=0; j<2; j++)
					{
						if(DataManager.pvpInfo.subForm[j] == chr._param.cardIndex)
							DataManager.pvpInfo.subForm[j] = -1;
					}
				}
			}
		);
		// If VICTORY, don't update health for Enemy(since really it won't matter at all!)
		if(!isWin)
		{
			daPVPOpponent op = DataManager.pvpInfo.GetSelectedOpponent();
		
    		_aChara_Enemy.ForEach(
				delegate(CharaBehavior chr)
				{
					foreach(daPVPCard card in op.cards)
					{
						if(card.idx == chr._param.cardIndex)
						{
							if(chr.IsAlive())
								card.curr_hp = chr._param.hp;
							else
								card.curr_hp = 0;
						}
					}
					// if Card dies, clear him off the opponent's team
					if(!chr.IsAlive())
					{
						for(int i=0; i<4; i++)
						{
							if(op.mainForm[i] == chr._param.cardIndex)
								op.mainForm[i] = -1;
						}
						for(int j=0; j<2; j++)
						{
							if(op.subForm[j] == chr._param.cardIndex)
								op.subForm[j] = -1;
						}
					}
				}
			);
		}
		// Update stored Mana
		DataManager.pvpInfo.ReinitializeMana();

		// Update current amounts of your Mana amounts
		PanelManaGage manaGag = InterfaceManager.Get().GetManaGagePanel();
		int current = manaGag.GetCurrentManaNum();
		// At most five gauge mana are kept; with seven in the gauge, only those read by
		// GetManaType(0) to GetManaType(4) are added to storedMana by element id.
		current = (current > 5)? 5 : current;
		for(int i=0; i<current; i++)
		{
			int manaId = (int)manaGag.GetManaType(i);
			DataManager.pvpInfo.storedMana[manaId].count++;
		}
    }

    /// <summary>
    /// Plays the table's loop, preceded by its intro if one is set, only when BGM is loaded, a loop
    /// exists and it is not already playing, so repeated calls do not restart it.
    /// </summary>
    protected override void UpdateBGM()
    {
        if (!_bBGMLoad)
        {
            return;
        }

        BgmPlayer bgmPly;
        bgmPly = SoundManager.GetBgmPlayer();

        string introBGM = _bgmTable._mainIntro;
        string loopBGM = _bgmTable._mainLoop;

        if (loopBGM != null)
        {
            if (bgmPly.GetPlayName() != loopBGM)
            {
                if (introBGM == null)
                {
                    bgmPly.Play(loopBGM);
                }
                else
                {
                    bgmPly.PlayIntroLoop(introBGM, loopBGM);
                }
            }
        }
    }

    /// <summary>
    /// Moves to ReportWait before sending the result; only the server callbacks move it on to
    /// ResultWin or into the give-up flow.
    /// </summary>
    protected override void UpdateWinWait()
    {
        _battleSeq = eBattleSeq.ReportWait;

        SeqReward.ClearNewCardList();

		if(DataManager.pvpBattle.battleType == daPVPBattle.BattleType.Gauntlet)
		{
			// Send off data to server
	        OnGauntletWin();
		}
		else if(DataManager.pvpBattle.battleType == daPVPBattle.BattleType.Arena)
		{
			OnArenaWin();
		}
    }

	/// <summary>
	/// Reports a Gauntlet win through reportPVPBattle; the callback gets the result code in
	/// result[0] and a data dictionary in result[1]. Success logs analytics, plays the win BGM and
	/// shows the win panel. Maintenance shows a dialog that returns to the area map. Any other code
	/// leaves the sequence in ReportWait.
	/// </summary>
	private void OnGauntletWin()
	{
		DataManager.accessor.reportPVPBattle((object[] result) =>
		{
			DP_RESULT res = (DP_RESULT)(int)result[0];
			Dictionary<string, object> data = (result[1] as Dictionary<string, object>);
			if(res == DP_RESULT.SUCCESS)
			{
				// Implement Gauntlet Victory
				EventTracker.TrackEvent("Gauntlet", "Win", DataManager.pvpInfo.finished_state, "1", 1);
                EventTracker.TrackEventMetaps("Gauntlet Step " + DataManager.pvpInfo.currentStep, "Win", 1);
                GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder()
                                                                .SetEventCategory("Gauntlet")
                                                                .SetEventAction("Completed Gauntlet")
                                                                .SetEventLabel("Player level #" + DataManager.user.player.lv.ToString())
                                                                .SetEventValue(1));

				// Check if BGM is Loaded
				if (_bBGMLoad)
				{
					// Plays Win BGM
					SoundManager.GetBgmPlayer().PlayIntroLoop("BGM_WIN_INTRO", "BGM_WIN_LOOP");
				}

				// Gauntlet wins pass a new, unfilled daBattleEarning, while Arena shows the
				// earning sent by the server.
				daBattleEarning earning = new daBattleEarning();
            
	        	_resultWin = _interfaceManager.GetBattleGUI().SetPanelResultWin(earning, false, false);
	        	_battleSeq = eBattleSeq.ResultWin;
        
	        	_playerManager.ExecResult();
	        	_interfaceManager.GetBattleGUI().SetHide();
				_pvpGroundManager.DispGridLine(false);
			}
			// If in Maintenance Mode
			else if(res == DP_RESULT.ERR_CODE_GAUNTLET_MAINT)
			{
				// maintenance mode
				string title = string.Empty;
				string message = string.Empty;
				// The dialog title comes from "msg" and its body from "text"; a missing key leaves
				// that part empty.
				if(data.ContainsKey("msg")) title = (string)data["msg"];
				if(data.ContainsKey("text")) message = (string)data["text"];
				
				GameObject dlg = NGUITools.AddChild(_interfaceManager._panelBattleGUI._parentResult,
                                                            Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
                PanelCommonDialog _cmnDialog = dlg.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog((bool callbackResult) =>
				{
					if (callbackResult)
					{
						_cmnDialog.Dismiss(true);
						SeqMap._currentMapType = SeqMap.MapType.Area;
						SequenceManager.ChangeSequence("Map");
					}
				}, PanelCommonDialog.TitleType.CommonBase, title, message, true);
			}
		}, true);
	}
	
	/// <summary>
	/// Sends the Arena result with the Revenge flag, 1 for a win and the current opponent id.
	/// Success shows the server's earning on the win panel, and ERR_CODE_ARENA_EXCEPTION shows an
	/// error window that returns to the area map.
	/// </summary>
	private void OnArenaWin()
	{
		DataManager.accessor.ArenaChallengeResult((DP_RESULT res, daBattleEarning earning) =>
		{
	        if(res == DP_RESULT.SUCCESS)
	        {
				// Check if BGM is Loaded
				if (_bBGMLoad)
				{
					// Plays Win BGM
					SoundManager.GetBgmPlayer().PlayIntroLoop("BGM_WIN_INTRO", "BGM_WIN_LOOP");
				}
	        	_resultWin = _interfaceManager.GetBattleGUI().SetPanelResultWin(earning, false, true);
	        	_battleSeq = eBattleSeq.ResultWin;
        
	        	_playerManager.ExecResult();
	        	_interfaceManager.GetBattleGUI().SetHide();
				_pvpGroundManager.DispGridLine(false);
			}
			else if(res == DP_RESULT.ERR_CODE_ARENA_EXCEPTION)
			{
				SequenceManager.SetErrorWindow((bool res1) =>
				{
            		// The lambda may run after this component is destroyed; Unity's overloaded ==
            		// makes this null check catch that case.
            		DebugUtils.Assert (this != null, "Lambda execution , Object is NULL");
            		if (this == null)
            		{
                		return;
					}
					SeqMap._currentMapType = SeqMap.MapType.Area;
					SequenceManager.ChangeSequence("Map");
				}, Text.Get("Arena_Error_8"), "OK", null);
			}
		}, DataManager.pvpBattle.Revenge, 1/*WIN*/, DataManager.arenaInfo.Current_Opponent.id);
	}

    protected override void UpdateResultLose()
    {
        _battleSeq = eBattleSeq.ReportWait;

        SeqReward.ClearNewCardList();

		if(DataManager.pvpBattle.battleType == daPVPBattle.BattleType.Gauntlet)
		{
			OnGauntletLose();
		}
		else if (DataManager.pvpBattle.battleType == daPVPBattle.BattleType.Arena)
		{
			OnArenaLose();
		}
    }
	
	/// <summary>
	/// Reports a Gauntlet loss with false as the second argument. On success it logs analytics and
	/// leaves through RequestGiveUp; on maintenance it shows the same return-to-map dialog as the
	/// win path.
	/// </summary>
	private void OnGauntletLose()
	{
		DataManager.accessor.reportPVPBattle((object[] result) =>
		{
			DP_RESULT res = (DP_RESULT)(int)result[0];
			Dictionary<string, object> data = (result[1] as Dictionary<string, object>);
			if(res == DP_RESULT.SUCCESS)
			{
				// Implement Gauntlet Loss
                EventTracker.TrackEvent("Gauntlet", "Lose", DataManager.pvpInfo.finished_state, "1", 1);
                EventTracker.TrackEventMetaps("Gauntlet Step " + DataManager.pvpInfo.currentStep, "Lose", 1);
                GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder()
                                                                .SetEventCategory("Gauntlet")
                                                                .SetEventAction("Failed Gauntlet")
                                                                .SetEventLabel("Player level #" + DataManager.user.player.lv.ToString())
                                                                .SetEventValue(1));

				// Exits Battle
				RequestGiveUp();
			}
			// If in Maintenance Mode
			else if(res == DP_RESULT.ERR_CODE_GAUNTLET_MAINT)
			{
				// maintenance mode
				string title = string.Empty;
				string message = string.Empty;
				if(data.ContainsKey("msg")) title = (string)data["msg"];
				if(data.ContainsKey("text")) message = (string)data["text"];
				
				GameObject dlg = NGUITools.AddChild(_interfaceManager._panelBattleGUI._parentResult,
                                                            Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
                PanelCommonDialog _cmnDialog = dlg.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog((bool callbackResult) =>
				{
					if (callbackResult)
					{
						_cmnDialog.Dismiss(true);
						SeqMap._currentMapType = SeqMap.MapType.Area;
						SequenceManager.ChangeSequence("Map");
					}
				}, PanelCommonDialog.TitleType.CommonBase, title, message, true);
			}
		}, false);
	}
	
	/// <summary>
	/// Sends 0 for a loss; only a successful reply leads to RequestGiveUp, so other codes leave the
	/// sequence in ReportWait.
	/// </summary>
	private void OnArenaLose()
	{
		DataManager.accessor.ArenaChallengeResult((DP_RESULT res, daBattleEarning earning) =>
		{
	        if(res == DP_RESULT.SUCCESS)
	        {
	        	RequestGiveUp();
			}
		}, DataManager.pvpBattle.Revenge, 0/*LOSE*/, DataManager.arenaInfo.Current_Opponent.id);
	}

    /// <summary>
    /// Waits for the win panel to finish, then fades the BGM over 0.3 seconds and changes to the
    /// Map sequence; setting NextScene keeps this from running again.
    /// </summary>
    protected override void UpdateResultWin()
    {
        if (_resultWin.IsDone())
        {
            _battleSeq = eBattleSeq.NextScene;

            //bgmフェードアウト

            if (_bBGMLoad)
            {
                SoundManager.GetBgmPlayer().FadeOut(0.3f);
            }

            SequenceManager.ChangeSequence("Map");

        }
    }

    /// <summary>
    /// Stops both screen recorders, sets ReportWait, fades the music and shows the defeat dialog.
    /// </summary>
    public override void RequestGiveUp()
    {
        //StopRecording() each time to avoid the failure by connectivity breakage or other causes
        KamcordManager.mgr.StopRecording();
        ReplayKit.rkMgr.StopRecording();

        _battleSeq = eBattleSeq.ReportWait;

        if (_bBGMLoad)
        {
            SoundManager.GetBgmPlayer().FadeOut(0.3f);
        }

        ShowBattleCancelDialog();
    }

    /// <summary>
    /// Shows the defeat dialog at z -600, in front of the result panel. Confirming it opens a
    /// second dialog offering the replay when this is not the tutorial, the device supports
    /// recording and the player's option flag is on; otherwise it goes straight to
    /// NextScene(false). Either answer in the replay dialog also ends in NextScene(false).
    /// </summary>
    protected override void ShowBattleCancelDialog()
    {
        //ダイアログ
        GameObject dialogObj = NGUITools.AddChild(_interfaceManager._panelBattleGUI._parentResult,
                                            Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
        dialogObj.transform.localPosition = new Vector3(0, 0, -600);
        _cmnDialog = dialogObj.GetComponent<PanelCommonDialog>();
        // Create NGUI Dialog
        _cmnDialog.SetCommonDialog((bool resultTmp) =>
        {
            DebugUtils.Assert (this != null, "Lambda execution , Object is NULL");
            if (this == null)
            {
                return;
            }
            // Check if enabled for replay
            if (!TutorialManager.IsTutorial() &&
                KamcordManager.mgr.IsDeviceSupported &&
                DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_KAMCORD))
            {
                _battleSeq = eBattleSeq.KamcordPrompt;

                GameObject prompt_dialogObj = NGUITools.AddChild(_interfaceManager._panelBattleGUI._parentResult, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
                prompt_dialogObj.transform.localPosition = new Vector3(0, 0, -600);
                // _cmnDialog is replaced by the replay prompt, so it no longer refers to the
                // defeat dialog.
                _cmnDialog = prompt_dialogObj.GetComponent<PanelCommonDialog>();

                // Create Replay NGUI Dialog
                _cmnDialog.SetCommonDialog((bool result) =>
                {
                    if (result)
                    {
                        KamcordManager.mgr.ShowView();
                        NextScene(false);
                    } else
                    {
                        NextScene(false);
                    }
                }, PanelCommonDialog.TitleType.CommonBase, Text.Get("View_Replay_Title"), Text.Get("View_Replay_Body"), true, true);
            } else
            {
                NextScene(false);
            }
            // The touch sound plays in both branches, after the prompt is created or after
            // NextScene.
            SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        }, PanelCommonDialog.TitleType.TextOnly, Text.Get("PanelResultLose_349"), NGUIFontColorTag.red + Text.Get("BattleManager_33"), true);
    }


    /// <summary>
    /// Builds the distinct set of mana elements the enemy side can generate. It skips null, dead
    /// and non-friend helper characters, and inactive ones unless containSub is true, then adds
    /// each job's element once. Two characters whose jobs map to the same element add a single
    /// entry.
    /// </summary>
    public List<ELEMENT_TYPE> GetAIManaList(bool containSub = false)
    {
        List<ELEMENT_TYPE> hitlist = new List<ELEMENT_TYPE>(10);

        List<CharaBehavior> chara = GetAllCharaList(eCharaType.ENEMY);
        chara.ForEach(
            delegate(CharaBehavior chr)
            {
                if (chr == null)
                {
                    return;
                }
                if (!chr._isActive && !containSub)
                {
                    return;
                }
                if (!chr.IsAlive())
                {
                    return;
                }

                //ヘルパーだったらカウントしない（４属性を発生させなくするため）
                if (chr._param.isHelper && !chr._param.isFriend)
                {
                    return;
                }

                ELEMENT_TYPE elem = Constants.GetJobMana(chr._param.jobType);
                if (!hitlist.Contains(elem))
                {
                    hitlist.Add(elem);
                }
            }
        );

        return hitlist;
    }





    /// <summary>
    /// Deactivates the removed character, then activates the first inactive member of the same side
    /// from GetMemberList, puts it on the start line, sends it walking to slot 1 of the target line
    /// and reruns that side's party ability check. Any type other than PLAYER is handled as the
    /// enemy side.
    /// </summary>
    public override void deleteCharaBehavior(CharaBehavior chr, bool forceDelete)
    {
        chr.OnDelete();

    	chr.SetActive(false);
        if (chr._type == eCharaType.PLAYER)
        {
            
            List<CharaBehavior> members = GetMemberList(eCharaType.PLAYER, false, false, true, false);
            
            foreach (CharaBehavior player in members)
            {
                if (!player._isActive)
                {
                    player.SetActive(true);
                    player.SetState(eCharaState.Walk);
                    player._transform.position = GroundManager.GetPos((int) GroundConsts.eLineID.FRIEND_START_TARGET_LINE, 0);
                    player._isMoveReq = true;
                    player._moveTarget = GroundManager.GetPos((int) GroundConsts.eLineID.FRIEND_TARGET_LINE, 1);
                    // Only one replacement is brought in for each removal.
                    break;
                }
            }

            _playerManager.PartyAbilityCheck();

        }
        else
        {
            List<CharaBehavior> members = GetMemberList(eCharaType.ENEMY, false, false, true, false);

            foreach (CharaBehavior enemy in members)
            {
                if (!enemy._isActive)
                {
                    enemy.SetActive(true);
                    enemy.SetState(eCharaState.Walk);
                    enemy._transform.position = GroundManager.GetPos((int) GroundConsts.eLineID.ENEMY_START_TARGET_LINE, 0);
                    enemy._isMoveReq = true;
                    enemy._moveTarget = GroundManager.GetPos((int) GroundConsts.eLineID.ENEMY_TARGET_LINE, 1);
                    break;
                }
            }

            _pvpEnemyManager.PartyAbilityCheck();

        }

    }
    
    /// <summary>
    /// PVP battles never end on time through this check.
    /// </summary>
    public override bool IsTimeUp()
    {
    	return false;
    }
}
