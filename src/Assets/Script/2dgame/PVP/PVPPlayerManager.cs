/*
 * Builds the player's PVP party. RequestAssetBundle queues load requests for every card among the
 * PVP player ids. GenerateParty, which PVPManager calls once the tips are hidden, creates a
 * CharaBehavior for each main-form card on a grid slot chosen by job, and for each sub-form card
 * either off the grid or, when no main character exists, on the grid. In Gauntlet battles hit
 * points come from DataManager.pvpInfo.pvp_heroes, so damage carries between rounds. _idx numbers
 * every character created and starts at 0, as Awake sets it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PVPPlayerManager : PlayerManager
{
    // Singleton method
    private static PVPPlayerManager _mgr = null;

    /// <summary>
    /// The first instance registers with PlayerManager.Set and resets _idx; later instances are
    /// neither stored nor registered.
    /// </summary>
    void Awake()
    {
        if (_mgr == null)
        {
            _mgr = this;
            _idx = 0;
            PlayerManager.Set(this);
        }
    }

    // Use this for initialization
    void Start()
    {
        _battleManager = BattleManager.Get();
        _interfaceManager = InterfaceManager.Get();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public static PVPPlayerManager Get()
    {
        return _mgr;
    }

    /// <summary>
    /// Collects load requests for each player id whose card lookup succeeds, skipping missing
    /// cards. It caches their full paths in _loadCacheList and passes that list to
    /// ReleaseStaticWithIgnoreList as the paths to ignore. The returned list holds the same
    /// requests.
    /// </summary>
    public override List<CharacterFactory.cLoadRequestData> RequestAssetBundle()
    {
        List<CharacterFactory.cLoadRequestData> allreq = new List<CharacterFactory.cLoadRequestData>();
        List<CharacterFactory.cLoadRequestData> party = new List<CharacterFactory.cLoadRequestData>();

        long[] playerIds = DataManager.pvpBattle.GetPlayerIds();

        for (int i = 0; i < playerIds.Length; ++i)
        {
            CardInfo card;
            card = DataManager.pvpBattle.GetPlayerInfoByIndex(playerIds[i]);
            if (card == null)
            {
                continue;
            }

            List<CharacterFactory.cLoadRequestData> req = CharacterFactory.LoadCharacter(card.ID, card.weaponid, true, eCharaType.PLAYER, false);
            allreq.AddRange(req);
            party.AddRange(req);
        }

        _loadCacheList = CharacterFactory.getFullPathList(allreq);
        AssetBundleManager.Get().ReleaseStaticWithIgnoreList(_loadCacheList);

        return party;
    }

    /// <summary>
    /// Spawns main-form cards first, then sub-form cards, and ends with PartyAbilityCheck. With
    /// isContinue, each main character adds one mana of its job element, except non-friend helpers;
    /// otherwise each ManaGet ability adds param0 mana of that element.
    /// </summary>
    public override void GenerateParty(bool isContinue)
    {
        //前衛エリア
        int[][] frontPos = new int[][] {
			new int[]{(int) GroundConsts.ePlayerLine.GUARD, 	1},
			new int[]{(int) GroundConsts.ePlayerLine.GUARD, 	2},
			new int[]{(int) GroundConsts.ePlayerLine.GUARD, 	0},
			new int[]{(int) GroundConsts.ePlayerLine.FRONT, 	1}
		};
        //後衛エリア
        int[][] backPos = new int[][] {
			new int[]{(int) GroundConsts.ePlayerLine.FRONT,		1},
			new int[]{(int) GroundConsts.ePlayerLine.FRONT,		0},
			new int[]{(int) GroundConsts.ePlayerLine.FRONT,		2},
			new int[]{(int) GroundConsts.ePlayerLine.GUARD, 	1}
		};

        // Marks taken slots: the row is the line value minus 3 and the column is the slot, so the
        // lines used must lie in 3 to 5 and the slots in 0 to 2.
        bool[][] usedPos = new bool[][] {
			new bool[]{false, false, false},
			new bool[]{false, false, false},
			new bool[]{false, false, false}
		};

        Transform parent = _battleManager.Group_Chara;
        PartyForm form = DataManager.pvpBattle.playerForm;
        long[] mainForm = form.mainForm;
        long[] subForm = form.subForm;

        _bHaveParamUpAbility = false;
		_bhaveWaveBonusAbility = false;

        PanelCharaInfo charaInfo = _interfaceManager.GetCharaInfo();
        PanelManaGage panelManaGage = _interfaceManager.GetManaGagePanel();

        int jobflag = 0;

        int alivePlayerNum = 0;

		DebugUtils.Assert(mainForm != null, "Start Party Not Assigned");
        for (int formIdx = 0; formIdx < mainForm.Length; formIdx++)
        {
            CardInfo card = null;

            bool isHelper = false;
            bool isFriend = false;
            if (formIdx == mainForm.Length)
            {
                if (DataManager.battle.selectedHelper != null)
                {
                    card = DataManager.battle.selectedHelper.card;
                    isHelper = true;
                    isFriend = DataManager.battle.selectedHelper.isFriend;
                }
            }
            else
            {
                card = DataManager.pvpBattle.GetPlayerInfoByIndex(mainForm[formIdx]);
            }

            if (card == null)
            {
                continue;
            }

            alivePlayerNum++;

            BattleParam param = new BattleParam();
            param.CreatePlayer(card, isHelper, isFriend, false);

            if (DataManager.pvpBattle.battleType == daPVPBattle.BattleType.Gauntlet)
            {
                foreach (daPVPHero hero in DataManager.pvpInfo.pvp_heroes)
                {
                    if (hero.idx == mainForm[formIdx])
                    {
                        // In Gauntlet, the stored health replaces the hp set by CreatePlayer.
                        param.hp = hero.health;
                        break;
                    }
                }
            }

            // Strikers and shields take frontPos; every other job takes backPos.
            int[][] posTable = backPos;
            switch (param.jobType)
            {
                case JOB_TYPE.STRIKER:
                case JOB_TYPE.SHIELD:
                    posTable = frontPos;
                    break;

                case JOB_TYPE.HEALER:
                    posTable = backPos;
                    break;
            }

            // Sets bit (jobType mod 32) of jobflag; for example, a job value of 2 sets bit 2,
            // which adds 4.
            jobflag |= (1 << ((int)param.jobType & 0x1f));

            // Takes the first free slot in table order: three strikers get GUARD 1, GUARD 2 and
            // GUARD 0. The last frontPos entry and the first backPos entry are the same slot, and
            // the shared usedPos keeps it from being taken twice. Each table holds four entries.
            int posIdx = 0;
            while (usedPos[posTable[posIdx][0] - 3][posTable[posIdx][1]])
            {
                posIdx++;
            }
            usedPos[posTable[posIdx][0] - 3][posTable[posIdx][1]] = true;
            int[] formPos = posTable[posIdx];

            //--------------------------------------------------------------
            //ゲーム中で使われる文字列
            //--------------------------------------------------------------
            string name = "Chara #" + _idx;
            // Parses the number back out of the name, so tmpIdx equals _idx; for _idx 3, "Chara
            // #3" gives 3.
            int tmpIdx = int.Parse(name.Substring(name.LastIndexOf('#') + 1).Trim());
            GameObject obj = CharacterFactory.CreateCharacterByParam(eCharaType.PLAYER, param, name, formPos[0], formPos[1]);
            obj.transform.parent = parent;
            CharaBehavior chr = obj.GetComponent<CharaBehavior>();
            chr._index = tmpIdx;
            param.myCharaBehavior = chr;
            _idx++;
            _battleManager.addCharaBehavior(chr);

            if (isContinue)
            {
                if (!chr._param.isHelper || chr._param.isFriend)
                {
                    panelManaGage.ProduceMana(Constants.GetJobMana(chr._param.jobType));
                }
            }
            else
            {
                List<skillParameter> skillManaGetList = chr._param.GetAbilityList(ABILITY_TYPE.ManaGet);
                skillManaGetList.ForEach(
                delegate(skillParameter skillManaGet)
                {
                    int addNum = (int)skillManaGet.param0;
                    for (int i = 0; i < addNum; i++)
                    {
                        panelManaGage.ProduceMana(Constants.GetJobMana(chr._param.jobType));
                    }
                }
                );
            }

            // The first character created is shown in the info panel.
            if (charaInfo.GetCurrentChara() == null)
            {
                charaInfo.BringPanelIn(chr);
            }

            chr.SetExBehaviorMode(eBehaviorMode.exAppearRight);
        }
		// True only while _idx is still 0, meaning this manager has created no character yet.
		bool isNoMainForms = (_idx == 0);

        if (subForm != null)
        {
            for (int i = 0; i < subForm.Length; ++i)
            {
                long itemID = subForm[i];

                // A negative id ends the sub-form list, and later entries are not read.
                if (itemID < 0)
                {
                    break;
                }
                int lv = GroundManager.groundWidth;
                int dep = 1;
                BattleParam param = new BattleParam();
                CardInfo card = DataManager.pvpBattle.GetPlayerInfoByIndex(itemID);
                if (card == null)
                {
                    continue;
                }
                param.CreatePlayer(card, false, false, false);

                if (DataManager.pvpBattle.battleType == daPVPBattle.BattleType.Gauntlet)
                {
                    foreach (daPVPHero hero in DataManager.pvpInfo.pvp_heroes)
                    {
                        if (hero.idx == itemID)
                        {
                            param.hp = hero.health;
                            break;
                        }
                    }
                }

				// With main characters present, sub-form cards are created at column groundWidth,
				// depth 1, away from the placed slots, and added with false as the second
				// argument, unlike fielded characters.
				if(!isNoMainForms)
                {

                    string name = "Chara #" + _idx;
                    int tmpIdx = int.Parse(name.Substring(name.LastIndexOf('#') + 1).Trim());

                    GameObject obj = CharacterFactory.CreateCharacterByParam(eCharaType.PLAYER, param, name, lv, dep);
                    obj.transform.parent = parent;
                    CharaBehavior chr = obj.GetComponent<CharaBehavior>();
                    chr._index = tmpIdx;
                    param.myCharaBehavior = chr;

                    jobflag |= (1 << ((int)param.jobType & 0x1f));

                    _idx++;

                    _battleManager.addCharaBehavior(chr, false);
                }
                else
				{
                    // Without main characters, sub-form cards are placed on the grid the same way
                    // as main-form ones.
                    int[][] posTable = backPos;
                    switch (param.jobType)
                    {
                        case JOB_TYPE.STRIKER:
                        case JOB_TYPE.SHIELD:
                            posTable = frontPos;
                            break;

                        case JOB_TYPE.HEALER:
                            posTable = backPos;
                            break;
                    }

                    jobflag |= (1 << ((int)param.jobType & 0x1f));

                    int posIdx = 0;
                    while (usedPos[posTable[posIdx][0] - 3][posTable[posIdx][1]])
                    {
                        posIdx++;
                    }
                    usedPos[posTable[posIdx][0] - 3][posTable[posIdx][1]] = true;
                    int[] formPos = posTable[posIdx];

                    //--------------------------------------------------------------
                    //ゲーム中で使われる文字列
                    //--------------------------------------------------------------
                    string name = "Chara #" + _idx;
                    int tmpIdx = int.Parse(name.Substring(name.LastIndexOf('#') + 1).Trim());
                    GameObject obj = CharacterFactory.CreateCharacterByParam(eCharaType.PLAYER, param, name, formPos[0], formPos[1]);
                    obj.transform.parent = parent;
                    CharaBehavior chr = obj.GetComponent<CharaBehavior>();
                    chr._index = tmpIdx;
                    param.myCharaBehavior = chr;
                    _idx++;
                    _battleManager.addCharaBehavior(chr);

                    if (charaInfo.GetCurrentChara() == null)
                    {
                        charaInfo.BringPanelIn(chr);
                    }

                    chr.SetExBehaviorMode(eBehaviorMode.exAppearRight);
                }

            }
        }

        PartyAbilityCheck();
    }
}
