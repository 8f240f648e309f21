/*
 * Runs the computer-controlled side of a PVP battle: it spawns the enemy party from the PVP battle
 * data, keeps the opponent's mana pool, and queues and fires its special skills. Start must run
 * before GenerateParty, because it creates the lists that GenerateParty's mana gains write to.
 * GenerateParty also puts Update's state machine into Battle. Once MANA_ROLL_DURATION seconds of
 * battle time have passed since the last roll, Update waits for pending asset-bundle loads, shows
 * a slot panel, adds random mana and runs both sides' wave buffs, then returns to Battle.
 * RegisterSkill orders skill requests by effectiveness, and ExecSkill spends mana from the shared
 * pool and plays the cut-in, camera and ground effects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PVPEnemyManager : PlayerManager
{
    /// <summary>
    /// Minimum time between skill firings in ExecSkill. It is also the length of the camera zoom
    /// and ground dimming, and the wait in WaveBonus when the slot panel is skipped.
    /// </summary>
    const float SKILL_DURATION = 2.0f;
    /// <summary>
    /// Seconds of battle time after _lastEmitTime before the next mana slot roll starts.
    /// </summary>
    const float MANA_ROLL_DURATION = 10.0f;
    /// <summary>
    /// Cap on _manaPool entries; AddMana silently drops anything beyond it.
    /// </summary>
    const int MAX_MANA_COUNT = 10;
    /// <summary>
    /// Starting value for _nNowWave; wave bonuses run while it is positive.
    /// </summary>
    const int PVP_WAVE_COUNT = 1;

    GameObject _objPanelWaveBonusPrefab = null;       //ウエポン加算パネル
    GameObject _objPanelWaveInfoPrefab = null;      //パーティー情報パネル
    GameObject _objPanelWaveBonusEffectPrefab = null;      //ウエポン当たりエフェクトアセット

    /// <summary>
    /// Defaults to Standby (value 0), which Update does not handle, so nothing happens until
    /// GenerateParty sets Battle.
    /// </summary>
    eMode _mode;
    int _nNowWave;
    float _lastEmitTime;
    /// <summary>
    /// When true, no slot panel is created and WaveBonus ends after SKILL_DURATION instead of
    /// waiting for the panel to finish.
    /// </summary>
    bool _skipWaveBonus;

    /// <summary>
    /// Decreases only while ExecSkill is being called, so waiting time outside those calls does not
    /// count.
    /// </summary>
    float _skillCountdown;

    /// <summary>
    /// Set only between InitSlot and the end of WaveBonus; null otherwise.
    /// </summary>
    public PanelWaveBonus _waveBonus;
    PanelWaveInfo _waveInfo;

    /// <summary>
    /// One entry per unit of mana, so amounts are counted by how many times an element appears;
    /// never more than MAX_MANA_COUNT.
    /// </summary>
    public List<ELEMENT_TYPE> _manaPool;

    [SerializeField]
    PanelSpSkillCutIn _panelSpSkillCutIn;

    /// <summary>
    /// Pending skill requests, highest effectiveness first; the head is what IsSkillTopPriority
    /// checks.
    /// </summary>
    List<SkillPriority> _listQueue;

    public float _defaultManaSpinRate;

    class SkillPriority
    {
        public int effectiveness; 
        public CharaBehavior cb;
    }

    enum eMode : int
    {
        Standby,
        Generate,
        Battle,
        WaitLoad,
        InitSlot,
        WaveBonus,
        Empty,
    }

    private static PVPEnemyManager _mgr = null;
    /// <summary>
    /// The first instance becomes the singleton returned by Get; later instances do not replace it.
    /// _idx restarts so character names begin at "Chara #0".
    /// </summary>
    void Awake()
    {
        if(_mgr == null){
            _mgr = this;
        }
        _idx = 0;
    }

    void Start()
    {
        _battleManager = BattleManager.Get();

        // Load Wave Bonus Battle Image
        _objPanelWaveBonusPrefab = Resources.Load( "2D/Prefab/Battle/Panel_WaveBonusPVP" ) as GameObject;
        _objPanelWaveInfoPrefab = Resources.Load( "2D/Prefab/Battle/Panel_WaveInfo" ) as GameObject;
        _objPanelWaveBonusEffectPrefab = Resources.Load( "2D/Prefab/Battle/GUI_Effect_02_slot" ) as GameObject;

        _defaultManaSpinRate = 1.0f;
        _skillCountdown = SKILL_DURATION;
        _listQueue = new List<SkillPriority>();
        _manaPool = new List<ELEMENT_TYPE>();
    }

    void Update()
    {

        switch(_mode)
        {
        case eMode.Battle:
            // Example: with _lastEmitTime at 20 s, the roll starts on the first unpaused frame
            // after 30 s of battle time.
            if (!_battleManager.IsPause()
                && _battleManager.GetBattleTime() > _lastEmitTime + MANA_ROLL_DURATION)
            {
                BattleEffectManager mEffectMng = BattleEffectManager.Get();
                mEffectMng.checkEffectRef();
                // The slot starts only when no asset-bundle load is pending; otherwise input and
                // the game stay frozen in WaitLoad until the loads drain.
                if(AssetBundleManager.Get().GetLoadRequestNum() <= 0)
                {
                    _mode = eMode.InitSlot;
                }
                else
                {
                    InterfaceManager.Get().EnableInput(false,false,false,true);
                    _battleManager.PauseGame(true);
                    _mode = eMode.WaitLoad;
                }
            }
            break;

        case eMode.WaitLoad:
            if(AssetBundleManager.Get().GetLoadRequestNum() <= 0){
                InterfaceManager.Get().EnableInput(true,true,true,true);
                _battleManager.PauseGame(false);
                _mode = eMode.InitSlot;
            }
            break;

        case eMode.InitSlot:
            // The mode is switched first, so this setup runs for a single frame.
            _mode = eMode.WaveBonus;
            Resources.UnloadUnusedAssets();
            InterfaceManager im = InterfaceManager.Get();
            PanelBattleGUI battleGUI = im.GetBattleGUI();
            // Restarts the clock that the skipped-panel path in WaveBonus measures SKILL_DURATION
            // against.
            _lastEmitTime = _battleManager.GetBattleTime();
            GroundManager.Get().SetColorMode(GroundManager.eBgColorMode.Normal,
                                             new Color(0.3f, 0.3f, 0.3f, 1.0f),
                                             new Color(0.4f, 0.4f, 0.4f, 1.0f),
                                             0.0f, null);

            if (!_skipWaveBonus)
            {
                GameObject objWaveBonus = NGUITools.AddChild(battleGUI._parentResult, _objPanelWaveBonusPrefab);
                _waveBonus = objWaveBonus.GetComponent<PanelWaveBonus>();
                _waveBonus.InitializeDrum(_objPanelWaveBonusEffectPrefab);

                // Example: a default rate of 1.0 with a player slot speed rate of 1.5 spins the
                // drum at 1.5.
                float speed = _defaultManaSpinRate * PlayerManager.Get().getManaSlotSpeedRate();
                _waveBonus.setManaSpeedRate(speed);

            }
            break;

        case eMode.WaveBonus:
            if (!_battleManager.IsPause())
            {
                bool end = false;
                if (_skipWaveBonus)
                    end = (_battleManager.GetBattleTime() > _lastEmitTime + SKILL_DURATION);
                else
                    end = (_waveBonus.IsFinish());

                if (end) 
                {
                    // When the panel was skipped, _waveBonus is null, so that roll adds no mana.
                    if (_waveBonus != null)
                    {
                        _waveBonus.GenerateBonus();

                        //Update enemy mana
                        AddManaToPool();

                        UnityEngine.Object.Destroy(_waveBonus.gameObject);
                        _waveBonus = null;
                    }

                    //後追いロードでポーズを解除する為移動
                    InterfaceManager.Get().EnableInput(true,true,true,true);
                    //色戻す
                    GroundManager.Get().ResetBGColor();
                    // Wave buffs then run for both sides on every roll: PlayerManager.Get() is the
                    // base class accessor, while Get() returns this class's singleton.
                    Resources.UnloadUnusedAssets();

                    //プレイヤー側ウェーブバフ実行
                    PlayerManager.Get().ExecWaveBuffs();

                    //PVP敵側ウェーブバフ
                    Get().ExecWaveBuffs();

                    // GenerateParty sets _nNowWave to PVP_WAVE_COUNT, and it becomes -1 here, so
                    // wave bonuses run only on the first roll after the party is generated.
                    if (_nNowWave > 0)
                    {
                        PlayerManager.Get().ExecWaveBonus();
                        //PVP敵側ウェーブボーナス実行
                        Get().ExecWaveBonus();
                        _nNowWave = -1;

                    }

                    // The interval restarts when the bonus ends, not when the roll began, so the
                    // next roll comes MANA_ROLL_DURATION seconds after this point.
                    _lastEmitTime = _battleManager.GetBattleTime();
                    _mode = eMode.Battle;
                }
            }
            break;
        }
    }


    public float LastEmitTime 
    {
        get{ return _lastEmitTime; }
    }

    public static PVPEnemyManager Get()
    {
        return _mgr;
    }

    /// <summary>
    /// Each enemy id that has card info contributes its character and weapon load requests; ids
    /// without info are skipped. Both lists get the same entries. One is turned into full paths for
    /// _loadCacheList, and the other is returned.
    /// </summary>
    public override List<CharacterFactory.cLoadRequestData> RequestAssetBundle()
    {
        List<CharacterFactory.cLoadRequestData> dataListLoadInfoList = new List<CharacterFactory.cLoadRequestData>();
        List<CharacterFactory.cLoadRequestData> dataList = new List<CharacterFactory.cLoadRequestData>();
        long[] formArray = DataManager.pvpBattle.GetEnemyIds();

        for (int i = 0; i < formArray.Length; i++)
        {
            CardInfo cardInfo = DataManager.pvpBattle.GetEnemyInfoByIndex(formArray[i]);

            if (cardInfo != null)
            {
                List<CharacterFactory.cLoadRequestData> _data = CharacterFactory.LoadCharacter(cardInfo.ID, cardInfo.weaponid, true, eCharaType.ENEMY);

                dataListLoadInfoList.AddRange(_data);
                dataList.AddRange(_data);
            }
        }


        _loadCacheList = CharacterFactory.getFullPathList(dataListLoadInfoList);

        return dataList;

    }


    protected override List<CharaBehavior> GetCharaList(bool onlyActive, bool onlyVisible, bool onlyAlive, bool onlyInGround)
    {
        return _battleManager.GetMemberList(eCharaType.ENEMY, onlyActive, onlyVisible, onlyAlive, onlyInGround);
    }

    public override void GenerateParty(bool isContinue)
    {

        // Candidate [x, y] grid cells, tried in order. x is 3 to 5, which maps to row x - 3 of
        // positionMap, and the character is spawned at x - 4.
        int[][] mainPlayerFormation = new int[][]{
            new int[]{ 5, 1 }, new int[]{ 5, 2 }, new int[]{ 5, 0 }, new int[]{ 4, 1 },
        };

        int[][] healerFormation = new int[][]{
            new int[]{ 4, 1 }, new int[]{ 4, 0 }, new int[]{ 4, 2 }, new int[]{ 5, 1 },
        };

        // 3 × 3 occupancy grid indexed [x - 3][y], shared by main and sub placement so no two
        // characters take the same cell.
        bool[][] positionMap = new bool[][]{
            new bool[3],new bool[3],new bool[3]
        };


        Transform groupTrans = _battleManager.Group_Chara;
        PartyForm partyForm = DataManager.pvpBattle.enemyForm;

        long[] mainForm = partyForm.mainForm;
        long[] subForm = partyForm.subForm;

        int partyBit = 0;

        int mainCharaCount = 0;

        DebugUtils.Assert(mainForm != null, "Start Party Not Assigned");

        for (int i = 0; i < mainForm.Length; i++)
        {

            CardInfo cardInfo = null;
            bool isGuide = false;
            bool isMainQuest = false;
            bool isEventParty = false;

            // In 3VS3 the data comes from the selected opponent, and members with no HP left are
            // skipped. Casting a null cardInfo yields null, and the || stops before curr_hp is
            // read.
            if (DataManager.pvpBattle.battleType == PVP_BATTLE_TYPE._3VS3)
            {
                cardInfo = DataManager.pvpInfo.GetSelectedOpponent().GetCardInfoByIndex(mainForm[i]);
                daPVPCard tmpData = (daPVPCard)cardInfo;

                // Obtain party data
                if (cardInfo == null
                    || tmpData.curr_hp <= 0)
                    continue;
            }
            else
            {
                cardInfo = DataManager.pvpBattle.GetEnemyInfoByIndex(mainForm[i]);
                if (cardInfo == null)
                    continue;
            }


            mainCharaCount++;
            BattleParam param = new BattleParam();
            param.CreatePlayer(cardInfo,isGuide,isMainQuest,isEventParty);

            param.isPVPUnit = true;

            if (DataManager.pvpBattle.battleType == PVP_BATTLE_TYPE._3VS3)
            {
                daPVPCard tmpData = (daPVPCard)cardInfo;
                // The HP left from earlier matches replaces the card's full HP.
                param.hp = tmpData.curr_hp;
            }

            
            if (param.jobType == JOB_TYPE.SHIELD)
            {
                param.moveType = MOVE_TYPE.GUARD;
            }

            // Assault and shield jobs use the front formation; every other job keeps the healer
            // list.
            int[][] foramtion = healerFormation;
            if (param.jobType == JOB_TYPE.ASSAULT || param.jobType == JOB_TYPE.SHIELD)
            {
                foramtion = mainPlayerFormation;
            }
            else if (param.jobType == JOB_TYPE.HEALER)
            {
                foramtion = healerFormation;
            }
            
            partyBit |= (1 << (int)param.jobType);
            int j = 0;
            int posX = foramtion[j][0] - 3;
            int posY = foramtion[j][1];
            // Example: the first assault takes (5,1) and marks [2][1]. A second assault finds that
            // cell taken and moves to (5,2). A healer then tries (4,1) and marks [1][1].
            while (positionMap[posX][posY])
            {
                j++;
                posX = foramtion[j][0] - 3;
                posY = foramtion[j][1];
            }
            positionMap[posX][posY] = true;
            int[] pos = foramtion[j];

            // Example: cell (5,1) spawns at grid x 1, y 1.
            GameObject obj = CharacterFactory.CreateCharacterByParam(eCharaType.ENEMY,param,"Chara #" + _idx,pos[0] - 4,pos[1]);

            obj.transform.parent = groupTrans;
            CharaBehavior cb = obj.GetComponent<CharaBehavior>();
            cb._index = _idx;
            param.myCharaBehavior = cb;
            _idx++;

            // Main members are added with true, while reserve subs are added with false and skip
            // the entrance animation.
            _battleManager.addCharaBehavior(cb, true);

            cb.SetExBehaviorMode(eBehaviorMode.exAppearRight);


            // Each ManaGet ability grants param0 units of the job's element at spawn. For example,
            // param0 2 adds two units, still limited by MAX_MANA_COUNT.
            List<skillParameter> skillManaGetList = cb._param.GetAbilityList(ABILITY_TYPE.ManaGet);
            skillManaGetList.ForEach((skillParameter skillManaGet) =>
            {
                int loop = (int)skillManaGet.param0;
                for (int l = 0; l < loop; ++l)
                {
                    AddMana(Constants.GetJobMana(cb._param.jobType));
                }

            });
        }

        // True only when no character has been created yet; then sub members take formation cells
        // instead of waiting in reserve.
        bool begin = (_idx == 0);
        // Create subForm

        if (subForm != null)
        {
            for (int i = 0; i < subForm.Length; i++)
            {
                // A negative id ends the sub list; anything after it is ignored.
                if (subForm[i] < 0)
                {
                    break;
                }

                // Reserve position, used only when main members already exist.
                int posX = GroundManager.groundWidth - 5;
                int posY = 1;
                // Load existing

                BattleParam param = new BattleParam();
                CardInfo cardInfo = null;
                
                if (DataManager.pvpBattle.battleType == PVP_BATTLE_TYPE._3VS3)
                {
                    cardInfo = DataManager.pvpInfo.GetSelectedOpponent().GetCardInfoByIndex(subForm[i]);
                    daPVPCard tmpData = (daPVPCard)cardInfo;

                    // Obtain party data
                    if (cardInfo == null || tmpData.curr_hp <= 0)
                        continue;
                }
                else
                {
                    cardInfo = DataManager.pvpBattle.GetEnemyInfoByIndex(subForm[i]);
                    if (cardInfo == null)
                        continue;
                }


                param.CreatePlayer(cardInfo, false, false, false);
                param.isPVPUnit = true;

                if (DataManager.pvpBattle.battleType == PVP_BATTLE_TYPE._3VS3)
                {
                    daPVPCard tmpData = (daPVPCard)cardInfo;
                    param.hp = tmpData.curr_hp;
                }


                if (begin == false)
                {
                    GameObject obj = CharacterFactory.CreateCharacterByParam(eCharaType.ENEMY, param, "Chara #" + _idx,
                                                                             posX, posY);
                    
                    obj.transform.parent = groupTrans;
                    CharaBehavior cb = obj.GetComponent<CharaBehavior>();
                    cb._index = _idx;
                    param.myCharaBehavior = cb;
                    
                    partyBit |= (1 << (int)param.jobType);

                    _idx++;
                    
                    _battleManager.addCharaBehavior(cb, false);
                }
                else
                {
                    int[][] foramtion = healerFormation;
                    if (param.jobType == JOB_TYPE.ASSAULT || param.jobType == JOB_TYPE.SHIELD)
                    {
                        foramtion = mainPlayerFormation;
                    }
                    else if (param.jobType == JOB_TYPE.HEALER)
                    {
                        foramtion = healerFormation;
                    }

                    partyBit |= (1 << (int)param.jobType);
                    int j = 0;
                    int posX2 = foramtion[j][0] - 3;
                    int posY2 = foramtion[j][1];
                    while (positionMap[posX2][posY2])
                    {
                        j++;
                        posX2 = foramtion[j][0] - 3;
                        posY2 = foramtion[j][1];
                    }
                    positionMap[posX2][posY2] = true;
                    int[] pos = foramtion[j];

                    GameObject obj = CharacterFactory.CreateCharacterByParam(eCharaType.ENEMY, param, "Chara #" + _idx, pos[0] - 4,
                                                                             pos[1]);
                    obj.transform.parent = groupTrans;
                    CharaBehavior cb = obj.GetComponent<CharaBehavior>();
                    cb._index = _idx;
                    param.myCharaBehavior = cb;
                    _idx++;

                    _battleManager.addCharaBehavior(cb, true);

                    cb.SetExBehaviorMode(eBehaviorMode.exAppearRight);
                }

            }
        }


        PartyAbilityCheck();

        _mode = eMode.Battle;

        _nNowWave = PVP_WAVE_COUNT;

        // Backdated by 15 s so the first roll starts on the next unpaused Update. Example: at 3 s,
        // _lastEmitTime is -12, and 3 > -12 + 10.
        _lastEmitTime = BattleManager.Get().GetBattleTime() - 15.0f;

        _skipWaveBonus = false;
    }

    /// <summary>
    /// Counts matching entries in the pool; a manaNum of 0 or less is always sufficient.
    /// </summary>
    public bool IsManaSufficient(ELEMENT_TYPE manaType, int manaNum)
    {
        int count = 0;
        foreach (ELEMENT_TYPE current in _manaPool)
        {
            if (current != manaType)
            {
                continue;
            }

            count++;
        }

        return (count >= manaNum);
    }

    public bool IsSkillTopPriority(CharaBehavior chara)
    {
        if (_listQueue == null
            || _listQueue.Count == 0)
        {
            return false;
        }

        return (_listQueue[0].cb == chara);
    }

    /// <summary>
    /// A character already queued is ignored and keeps its first effectiveness. The descending sort
    /// is not stable, so ties may reorder.
    /// </summary>
    public void RegisterSkill(CharaBehavior chara, int effectiveness)
    {
        foreach (SkillPriority pri in _listQueue)
        {
            if(pri.cb == chara)
            {
                return;
            }
        }

        SkillPriority data = new SkillPriority();
        data.cb = chara;
        data.effectiveness = effectiveness;

        _listQueue.Add(data);
        _listQueue.Sort((left, right) => { return (right.effectiveness.CompareTo(left.effectiveness)); });
    }

    /// <summary>
    /// Default chances for 1, 2 or 3 mana, which GetAbilityManaLotRate may change through the ref
    /// arguments.
    /// </summary>
    private void AddManaToPool()
    {
        float mana1Rate = 0.55f;        //55%
        float mana2Rate = 0.4f;        //40%
        float mana3Rate = 0.05f;        //5%

        PVPEnemyManager aiMana = PVPEnemyManager.Get();
        aiMana.GetAbilityManaLotRate(ref mana1Rate, ref mana2Rate, ref mana3Rate);

        // Random the amount of enemy mana
        int amountToAdd = 0;
        float randomPer = UnityEngine.Random.Range(0.0f, 1.0f);

        // Example with the defaults: a draw of 0.7 is above 0.55 but within 0.95, giving 2. Any
        // draw above the summed rates gives 3.
        if (randomPer <= mana1Rate)
        {
            amountToAdd = 1;
        }
        else if (randomPer <= mana1Rate + mana2Rate)
        {
            amountToAdd = 2;
        }
        else
        {
            amountToAdd = 3;
        }

        // Distribute enemy mana based on available enemy
        AddManaToEnemy(amountToAdd);
    }

    void AddMana(ELEMENT_TYPE element)
    {
        if (_manaPool.Count < MAX_MANA_COUNT)
        {
            _manaPool.Add(element);
        }
    }
    /// <summary>
    /// Each unit picks a random element from the AI mana list, so elements can repeat. An empty
    /// list adds nothing, and every unit is still subject to the pool cap.
    /// </summary>
    public void AddManaToEnemy(int amountToAdd)
    {
        // Add mana based on enemy on field
        List<ELEMENT_TYPE> aiManaList = ((PVPManager)_battleManager).GetAIManaList(false);
        if(aiManaList.Count > 0)
        {
            for(int i = 0; i < amountToAdd; ++i)
            {
                int chosenIndex = UnityEngine.Random.Range(0,aiManaList.Count);
                AddMana(aiManaList[chosenIndex]); 
            }
        }
    }

    /// <summary>
    /// Drops pool entries whose element is no longer in the AI mana list. An empty list leaves the
    /// pool untouched.
    /// </summary>
    public void RefreshMana()
    {
        List<ELEMENT_TYPE> elist = ((PVPManager)_battleManager).GetAIManaList(false);
        if(elist.Count > 0)
        {
            _manaPool.RemoveAll(obj =>
                                {
                                    foreach(ELEMENT_TYPE element in elist)
                                    {
                                        if(obj == element)
                                        {
                                            return false;
                                        }
                                    }
                                    return true;
                                });
        }
    }

    /// <summary>
    /// Returns early until SKILL_DURATION of calls has accumulated, which limits how often skills
    /// fire.
    /// </summary>
    public override void ExecSkill(CharaBehavior chara)
    {
        _skillCountdown -= Time.deltaTime;
        if (_skillCountdown > 0.0f)
        {
            return;
        }

        // The queue head is removed whatever character is passed in.
        if (_listQueue.Count > 0)
            _listQueue.RemoveAt(0);

        ELEMENT_TYPE manaType = Constants.GetJobMana(chara._param.jobType);
        int manaCount = chara._param.skillCost;
        _skillTimer = 15.0f;
        //skill chain check
        if ( _skillChain.Contains(chara._index) )
        {
            // A member that is already in the chain restarts it, so the chain counts distinct
            // members in a row.
            _skillChain.Clear();
        }

        _skillChain.Add(chara._index);

        if (IsManaSufficient(manaType, manaCount))
        {
            // Chain position picks the table entry. Example: the third distinct member uses index
            // 2, and the sixth is capped at index 4.
            chara.RequestSkill(Constants.SKILLCHAIN_TABLE[Mathf.Min(this._skillChain.Count - 1, 4)]);

            // Removes one matching entry per unit of skill cost.
            while (manaCount-- > 0)
            {
                _manaPool.Remove(manaType);
            }
        }

        //チェック実行
        CheckTriggerSkillAbility(chara);

        _skillCountdown = SKILL_DURATION;

        //カットイン画像の再生
        _panelSpSkillCutIn.SetCutIn(chara._param, GetSkillChainNum());
        CameraManager.Get().SetZoom(chara._transform.position + new Vector3(-1.5f, 0.0f, 0.7f), SKILL_DURATION);

		SePlayer sePlayer = SoundManager.GetSePlayer();
        sePlayer.PlaySE("SE_HISSATSU");
        // Example: cid 42 gives "VOICE_00042_2".
        string name = string.Format("VOICE_{0:D5}_2", chara._param.cid);
        sePlayer.PlayVoice(name, Vector3.zero, 1.0f);

        // Ground changes
        Color bgColorTarget = new Color(0.1f, 0.1f, 0.1f, 1.0f);
        Color charaColorTarget = new Color(0.4f, 0.4f, 0.4f, 1.0f);

        // Dims the background and characters for SKILL_DURATION around the acting character.
        GroundManager.Get().SetColorMode(GroundManager.eBgColorMode.SkillExec,
                                         bgColorTarget, charaColorTarget, SKILL_DURATION, chara);
    }
}
