/*
 * Builds and runs the player side of a battle: it asks for character asset bundles for the party
 * and helper, spawns the party onto grid squares by job, and then gives the battle code party-wide
 * ability multipliers, wave-start buffs and heals, skill-chain tracking, front/back swaps and the
 * result-screen layout. One instance is shared through a static reference that Awake sets and
 * OnDestroy clears. Start caches the BattleManager and InterfaceManager, which GenerateParty and
 * most queries then use. PartyAbilityCheck sets two flags that let the attack, walk-speed and
 * defence rate methods and ExecWaveBonus return early when no member has a relevant ability.
 * FixedUpdate counts down the swap timer and the skill-chain timer with BattleManager's delta
 * time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Ionic.Zip;

/// <summary>
/// Subclasses can override RequestAssetBundle, GetCharaList, GenerateParty and ExecSkill, and can
/// replace the shared instance through Set.
/// </summary>
public class PlayerManager : MonoBehaviour{
    private int _numLeft;
    /// <summary>
    /// Running counter given to each spawned character as its _index and as the suffix of its
    /// object name. Awake and ContinueParty reset it to 0. The skill chain stores these indices, so
    /// each living character needs a distinct value.
    /// </summary>
    protected int _idx;
	/// <summary>
	/// Seconds left before a requested front/back swap takes effect. RequestSwitch sets it to 1.0
	/// and FixedUpdate counts it down.
	/// </summary>
	private float _switchTimer = 0;
	private bool _switchFlag = false;
	/// <summary>
	/// The pair captured by RequestSwitch. Both are set back to null when the timer expires, so
	/// IsSwitch can match them only during the countdown.
	/// </summary>
	private CharaBehavior _charaFront = null;
	private CharaBehavior _charaBack = null;
	/// <summary>
	/// Seconds left in the current skill chain. ExecSkill sets it to 15 and FixedUpdate empties the
	/// chain when it reaches zero.
	/// </summary>
	protected float _skillTimer = 0;
	private bool _skillFinish = false;
    /// <summary>
    /// Full asset paths of the main party's characters. They are passed as the ignore list when
    /// static bundles are released, so these bundles stay loaded.
    /// </summary>
    protected List<string> _loadCacheList;
    protected BattleManager _battleManager;
    protected InterfaceManager _interfaceManager;
	/// <summary>
	/// Set by PartyAbilityCheck. While false, GetAbilityAttack, GetAbilityWalkSpeed and
	/// GetAbilityDefence return 1 at once without scanning the party.
	/// </summary>
	protected bool _bHaveParamUpAbility = false;
    /// <summary>
    /// Set by PartyAbilityCheck. While false, ExecWaveBonus returns at once.
    /// </summary>
    protected bool _bhaveWaveBonusAbility = false;
    #region Singleton

    /// <summary>
    /// The shared instance returned by Get. It is null before the first Awake and after any
    /// instance is destroyed.
    /// </summary>
    private static PlayerManager _mgr = null;

    public void Awake()
    {
        // Only the first instance to wake becomes the shared one. A later instance leaves the
        // reference alone but still resets its own counter.
        if (_mgr == null)
        {
            _mgr = this;
        }

        this._idx = 0;
    }

    /// <summary>
    /// Indices of the characters that used a skill inside the current chain window, in the order
    /// they used it.
    /// </summary>
    protected List<int> _skillChain = new List<int>();

    /// <summary>
    /// Returns null when no instance has woken yet or after OnDestroy has run.
    /// </summary>
    public static PlayerManager Get()
    {
        return _mgr;
    }

    /// <summary>
    /// Replaces the shared reference without the null check that Awake uses.
    /// </summary>
    protected static void Set(PlayerManager _playerMgr)
    {
        _mgr = _playerMgr;
    }

    #endregion

    //初期化処理
    public void Start()
    {
        // Unity runs these in Start, after Awake has run on every object loaded with the scene.
        // GenerateParty, GetCharaList and the mana methods use these cached references.
        this._battleManager = BattleManager.Get();
        this._interfaceManager = InterfaceManager.Get();
    }

    public void OnDestroy()
    {
        // Clears the shared reference no matter which instance is being destroyed, so Get returns
        // null afterwards.
        _mgr = null;
        this._battleManager = null;
        this._interfaceManager = null;
    }

    public void FixedUpdate()
    {
		// The swap is resolved only on the tick where the timer crosses zero. Later ticks skip
		// this block because the timer is no longer positive.
		if (this._switchTimer > 0) {
			this._switchTimer -= BattleManager.GetDeltaTime();
			if (this._switchTimer <= 0) 
			{
				if (this._charaFront != null) {
					// The blink that RequestSwitch started on the front character is stopped even
					// when the swap itself does not happen.
					this._charaFront._charaMat.SetBlink2(false);
				}
				
				// The swap happens only when the front character is alive and on the field and the
				// back character is alive and off it. Otherwise the request simply lapses.
				if (this._charaFront != null && this._charaFront.IsAlive() && this._charaFront._isActive
					&& this._charaBack != null && this._charaBack.IsAlive() && !this._charaBack._isActive
					)
				{
					this._charaFront.SetActive(false);
					this._charaBack.SetActive(true);

                    // The incoming character starts at column groundWidth, row 1, and then walks
                    // to the square the outgoing character would return to.
                    this._charaBack.transform.position = GroundManager.GetPos(GroundManager.groundWidth, 1);
					this._charaBack._returnTarget = this._charaFront._returnTarget;

					this._charaBack.RequestMoveTarget(this._charaFront._returnTarget);
					// No code in this class sets this flag back to false. GetSwitchFlag reports
					// it.
					this._switchFlag = true;
				}
				// Clearing both references ends the window in which IsSwitch can match them.
				this._charaFront = null;
				this._charaBack = null;
			}
		}

		// When a chain runs for 15 seconds without a new skill, it is dropped. GetSkillChainNum
		// and GetSkillChainTime then report an empty chain.
		if (this._skillTimer > 0) {
			this._skillTimer -= BattleManager.GetDeltaTime();
			if (this._skillTimer <= 0) {
				this._skillChain.Clear();
			}
		}
    }

    /// <summary>
    /// Returns load requests for every card in the current party plus one helper. Only the party's
    /// own requests (ret1) feed the cache list. The returned list (ret2) also holds the helper's
    /// requests.
    /// </summary>
    public virtual List<CharacterFactory.cLoadRequestData> RequestAssetBundle()
    {
        List<CharacterFactory.cLoadRequestData> ret1 = new List<CharacterFactory.cLoadRequestData>();
        List<CharacterFactory.cLoadRequestData> ret2 = new List<CharacterFactory.cLoadRequestData>();

        // Card indices of the party selected for this battle.
        long[] party = DataManager.user.player.GetParty(DataManager.battle.partyIdx);

        for (int i = 0; i < party.Length; i++)
        {
            CardInfo card = DataManager.user.player.GetCardInfoByIndex(party[i]);
            // A slot with no card gives null here and adds no requests.
            if (card != null)
            {
                // Party members pass true as the third argument. Both helper branches below pass
                // false.
                List<CharacterFactory.cLoadRequestData> tmp =
                    CharacterFactory.LoadCharacter(
                        card.ID,
                        card.weaponid,
                        true,
                        eCharaType.PLAYER
                        );
                ret1.AddRange(tmp);
                ret2.AddRange(tmp);
            }
        }

        // The release runs before any helper requests are added, so the helper's paths are not in
        // the ignore list.
        this._loadCacheList = CharacterFactory.getFullPathList( ret1 );
        AssetBundleManager.Get().ReleaseStaticWithIgnoreList( this._loadCacheList );

		// A fixed helper defined for the last played quest takes precedence over the helper the
		// player selected.
		FixedHelperData fixedData = null;
		if (DataManager.quest.lastPlayedQuest != null) {
			fixedData = DataManager.quest.GetFixedHelperData(DataManager.quest.lastPlayedQuest.quest_id);
		}

		if (fixedData != null) {

			// A fixed helper is loaded by character id alone, with -1 as the weapon id.
			List<CharacterFactory.cLoadRequestData> tmp =
				CharacterFactory.LoadCharacter(
				fixedData.cid,
					-1,
					false,
					eCharaType.PLAYER
					);
			ret2.AddRange(tmp);
		} else if (DataManager.battle.selectedHelper != null) {
			CardInfo card = DataManager.battle.selectedHelper.card;
			List<CharacterFactory.cLoadRequestData> tmp =
				CharacterFactory.LoadCharacter(
					card.ID,
					card.weaponid,
					false,
					eCharaType.PLAYER
				);
			ret2.AddRange(tmp);
		}

        return  ret2;
    }

	/// <summary>
	/// Forwards the filters to BattleManager for player characters only. onlyAlive defaults to
	/// true, so callers that pass just two arguments skip dead members.
	/// </summary>
	protected virtual List<CharaBehavior> GetCharaList(
		bool onlyActive
		,bool onlyVisible
		,bool onlyAlive = true
		,bool onlyInGround = false
		)
	{
		return _battleManager.GetMemberList(
				eCharaType.PLAYER
				,onlyActive
				,onlyVisible
				,onlyAlive
				,onlyInGround
		);
	}

	//パーティにパラメータ系のアビリティを持つキャラがいるか調べる
	public void PartyAbilityCheck() {
		// Both flags are reset and then rebuilt from every living player character, whether on the
		// field or not, and whether visible or not.
		_bHaveParamUpAbility = false;
        _bhaveWaveBonusAbility = false;
		List<CharaBehavior> allChara = GetCharaList(false, false );

		allChara.ForEach( delegate(CharaBehavior cb) {
			// Once a flag is true, the && short-circuits, so no further haveAbility calls are made
			// for that flag.
			if (!_bHaveParamUpAbility 
                && (cb._param.haveAbility(ABILITY_TYPE.PartyUp)
				|| cb._param.haveAbility(ABILITY_TYPE.StrengthJob) 
				|| cb._param.haveAbility(ABILITY_TYPE.Backup) 
				|| cb._param.haveAbility(ABILITY_TYPE.UnionJob)
				|| cb._param.haveAbility(ABILITY_TYPE.WaveJobSingleBuff)
				|| cb._param.haveAbility(ABILITY_TYPE.WaveJobBuffStackable )
				|| cb._param.haveAbility(ABILITY_TYPE.AllyJobBuffSelf)
				|| cb._param.haveAbility(ABILITY_TYPE.AllyBehindSelfBuff)
				)
				) {
				_bHaveParamUpAbility = true;
			}

            // WaveJobSingleBuff and WaveJobBuffStackable appear in both lists, so a member with
            // either one sets both flags.
            if ( !_bhaveWaveBonusAbility 
                && (
                cb._param.haveAbility(ABILITY_TYPE.WaveHealAll ) 
                || cb._param.haveAbility(ABILITY_TYPE.WaveUp )
                || cb._param.haveAbility(ABILITY_TYPE.WaveHeal )
                || cb._param.haveAbility(ABILITY_TYPE.WaveHealOne )
                || cb._param.haveAbility(ABILITY_TYPE.WaveJobSingleBuff)
                || cb._param.haveAbility(ABILITY_TYPE.WaveJobBuffStackable )
                )
                )
            {
                _bhaveWaveBonusAbility = true;
            }

		});
	}

    /// <summary>
    /// Spawns the main party, one helper slot and then the reserves. Each character gets a grid
    /// square from one of three position tables chosen by its job. The method then produces
    /// starting mana, recomputes the ability flags and updates job-mix achievements. isContinue
    /// switches the mana rules between a fresh start and a continue.
    /// </summary>
    public virtual void GenerateParty(bool isContinue )
    {
		// A SMALL field gives 5 entries per table; any other field type gives 7.
		BattleManager.eBattleFieldType battlefieldType = _battleManager._kBattleFieldType;

		//味方布陣
		int numParty = (battlefieldType == BattleManager.eBattleFieldType.SMALL) ? 5 : 7;

		//本来武闘家の配置は（フロント２、ヒーラ１）なのだが、
		//タイプBのハーフバトルでは武闘家配置はナシという懐かしの初代方針が出てしまっているので、
		//（フロント１、ヒーラ２）の仮配置となる。
		//paramはXvalue,Zvalue
		int[][] partyPosA = new int[numParty][];
		// Each entry is {x, z}. Table A is used for LEADER and SHIELD, table C for HEALER, and
		// table B for every other job. Entries are tried in order until a free square is found.
		int[][] partyPosB = new int[numParty][];
		int[][] partyPosC = new int[numParty][];

		// Cached locally because the tables and the occupancy grid below are all derived from
		// these values.
		int groundWidth = GroundManager.groundWidth;
		int groundDepth = GroundManager.groundDepth;
		int playerAreaWidth = GroundManager.playerAreaWidth;
		int frontLine = GroundManager.frontLine;

		//TYPE_A
		if (numParty == 7)
		{
			//フロント３＋フロント前１、ヒーラー３
			partyPosA[0] = new int[]{frontLine,	1			};
			// Table A starts at frontLine. With frontLine 3, the first two entries are (3,1) and
			// then (3,2).
			partyPosA[1] = new int[]{frontLine, 2			};
			partyPosA[2] = new int[]{frontLine, 0			};
			partyPosA[3] = new int[]{frontLine, 3			};
			partyPosA[4] = new int[]{frontLine + 1, 1		};
			partyPosA[5] = new int[]{frontLine + 1, 2		};
			partyPosA[6] = new int[]{frontLine + 1, 0		};
		}
		else
		{
			//フロント３、ヒーラー２
			partyPosA[0] = new int[]{frontLine,		1		};
			partyPosA[1] = new int[]{frontLine,		2		};
			partyPosA[2] = new int[]{frontLine,		0		};
			partyPosA[3] = new int[]{frontLine + 1, 1		};
			partyPosA[4] = new int[]{frontLine + 1, 2		};
		}

		//TYPE_B
		if (numParty == 7)
		{
			//フロント３＋後１、武闘家２
			partyPosB[0] = new int[]{groundWidth - 1, 1	};
			partyPosB[1] = new int[]{groundWidth - 1, 0	};
			partyPosB[2] = new int[]{groundWidth - 1, 2	};
			partyPosB[3] = new int[]{groundWidth - 1, 3	};
			partyPosB[4] = new int[]{groundWidth - 2, 1	};
			partyPosB[5] = new int[]{groundWidth - 2, 0	};
			partyPosB[6] = new int[]{groundWidth - 2, 2	};
		}
		else
		{
			//フロント３、武闘家２
			partyPosB[0] = new int[]{groundWidth - 1, 1	};
			partyPosB[1] = new int[]{groundWidth - 1, 0	};
			partyPosB[2] = new int[]{groundWidth - 1, 2	};
			partyPosB[3] = new int[]{groundWidth - 2, 1	};
			partyPosB[4] = new int[]{groundWidth - 2, 0	};
		}

		//TYPE_C
		if (numParty == 7)
		{
			//後２＋後ろ１、ヒーラ３
			partyPosC[0] = new int[]{groundWidth - 2, 1	};
			partyPosC[1] = new int[]{groundWidth - 2, 0	};
			partyPosC[2] = new int[]{groundWidth - 2, 2	};
			partyPosC[3] = new int[]{groundWidth - 2, 3	};
			partyPosC[4] = new int[]{groundWidth - 3, 0	};
			partyPosC[5] = new int[]{groundWidth - 3, 2	};
			partyPosC[6] = new int[]{groundWidth - 3, 1	};
		}
		else
		{
			//後２、ヒーラ２
			partyPosC[0] = new int[]{groundWidth - 2, 1	};
			partyPosC[1] = new int[]{groundWidth - 2, 0	};
			partyPosC[2] = new int[]{groundWidth - 2, 2	};
			partyPosC[3] = new int[]{groundWidth - 3, 0	};
			partyPosC[4] = new int[]{groundWidth - 3, 2	};
		}

		//布陣用の閉鎖空間チェック
		bool[][] flagZoneCheck = new bool[playerAreaWidth][];
		for( int i = 0; i < playerAreaWidth; i++ ){
			flagZoneCheck[i] = new bool[groundDepth];
		}

		//味方初期配置
		Transform parentTfCharaGroup = _battleManager.Group_Chara;
		// mainForm lists the card indices placed first. subForm lists the reserves.
		PartyForm partyForm = DataManager.user.player.GetPartyForm(DataManager.battle.partyIdx);
		long[] mainIDs = partyForm.mainForm;
		long[] subIDs = partyForm.subForm;

		//キャラ生成
		_bHaveParamUpAbility = false;
        _bhaveWaveBonusAbility = false;

        PanelCharaInfo charaInfo = this._interfaceManager.GetCharaInfo();
        PanelManaGage panelManaGage = this._interfaceManager.GetManaGagePanel();
        // Bit set of the jobs in the main party and helper. Reserves are not added to it.
        int jobFlag = 0;
		// Counts the main-party and helper characters actually spawned. Empty slots are not
		// counted.
		int partyCount = 0;

		DebugUtils.Assert(mainIDs != null, "Start Party Not Assigned");

		// Looked up the same way as in RequestAssetBundle, so the spawned helper matches the
		// bundles that were requested.
		FixedHelperData fixedData = null;
		charaParameter charaPara = null;

		if (DataManager.quest.lastPlayedQuest != null) {
			fixedData = DataManager.quest.GetFixedHelperData(DataManager.quest.lastPlayedQuest.quest_id);

		}

		if (fixedData != null) {
			charaPara = DataManager.chara.get(fixedData.cid);	
		}

		// One extra pass runs with loop == mainIDs.Length to handle the helper slot.
		for (int loop = 0; loop < mainIDs.Length+1; loop++) {
			CardInfo cardInfo = null;
			bool isSupport = false;
			bool isFriend = false;
			bool powerFlag = false;

			if( loop == mainIDs.Length  ){
				// A fixed helper is used only when both its quest data and its character
				// parameters exist. It is marked as support and as a friend, and gets the power
				// flag.
				if (fixedData != null && charaPara != null ) {
					isSupport = true;
					isFriend = true;
					powerFlag = true;
					cardInfo = fixedData.makeCardInfo();

					if (fixedData.skillflag != null) {
						// The array length matches skillflag. Flag index si (from 1) enables the
						// character's skill at index si, stored one slot lower. Example: flags [-,
						// true, false] with skill ids [a, b, c] gives [b, 0, 0].
						cardInfo.skillid = new int[fixedData.skillflag.Length];
						for( int si =1; si < fixedData.skillflag.Length;si++){
							int skillid = 0;
							if( charaPara.skillid.Length > si ){
								skillid = charaPara.skillid[si];
							}
							if( fixedData.skillflag[si] ){
								cardInfo.skillid[si-1] = skillid;	
							}
						}
					}
				}
				else if (DataManager.battle.selectedHelper != null) {
					// A selected helper takes its friend status from the selection and keeps
					// powerFlag false.
					cardInfo = DataManager.battle.selectedHelper.card;
					isSupport = true;
					isFriend = DataManager.battle.selectedHelper.isFriend;
				}
			}
			else {
				cardInfo = DataManager.user.player.GetCardInfoByIndex(mainIDs[loop]);
			}

			// Empty main slots, and a helper slot with no helper, are skipped without taking a
			// square.
			if (cardInfo == null) {
				continue;
			}
			partyCount++;

			//パラメータの生成
			BattleParam param = new BattleParam();

			param.CreatePlayer(cardInfo, isSupport, isFriend,powerFlag );
			int[] squarePos;

			//配置テーブルを指す
			int[][] partyPos = partyPosB;
			int visitIndex = 0;

			//TYPE
			if( param.jobType == JOB_TYPE.LEADER  || param.jobType == JOB_TYPE.SHIELD ){
				partyPos = partyPosA;
			}else if( param.jobType == JOB_TYPE.HEALER){
				partyPos = partyPosC;
			}
			// The job number is masked before shifting, which keeps the bit inside the range
			// Constants.JOB_TYPE_MASK allows.
			jobFlag |= (1 << ((int)param.jobType & Constants.JOB_TYPE_MASK));

			//空いているところを探す
			int modifiedPosX = partyPos[visitIndex][0] - frontLine;
			int modifiedPosZ = partyPos[visitIndex][1];

			// Each table has numParty entries, so this finds a square as long as no more than that
			// many characters from the same table have been placed.
			while (flagZoneCheck[modifiedPosX][modifiedPosZ])
			{
				visitIndex++;
				modifiedPosX = partyPos[visitIndex][0] - frontLine;
				modifiedPosZ = partyPos[visitIndex][1];
			}

			flagZoneCheck[partyPos[visitIndex][0] - frontLine][partyPos[visitIndex][1]] = true;
			
			squarePos = partyPos[visitIndex];

			//オブジェクトの作成
			GameObject chara = CharacterFactory.CreateCharacterByParam (eCharaType.PLAYER, param, "Chara #" + this._idx, squarePos[0], squarePos[1]);
			chara.transform.parent = parentTfCharaGroup;
			CharaBehavior charaBehavior = chara.GetComponent<CharaBehavior> ();
			charaBehavior._index = this._idx;
			param.myCharaBehavior = charaBehavior;
			this._idx++;

			//オブジェクトのBattleManagerへの追加
			//追加処理だとソートが行われないので、ソート処理を追加
			_battleManager.addCharaBehavior( charaBehavior , true );

			// The first character spawned while the info panel shows no one is brought into that
			// panel.
			if (charaInfo.GetCurrentChara() == null)
			{
				charaInfo.BringPanelIn(charaBehavior);
			}

            charaBehavior.SetExBehaviorMode( eBehaviorMode.exAppearRight );

		}

        // On a continue, the mana list is refreshed before the new mana below is produced.
        if (isContinue)
        {
            panelManaGage.RefreshManaList();
        }
        List<CharaBehavior> charalist =
            this._battleManager.GetAllCharaList( eCharaType.PLAYER );
        foreach( CharaBehavior cb in charalist )
        {
            if ( isContinue )
            {
                // On a continue, each non-helper and each friend helper produces one mana of its
                // job's element. A non-friend helper produces none.
                if (!cb._param.isHelper || cb._param.isFriend)
                {
                    panelManaGage.ProduceMana(Constants.GetJobMana(cb._param.jobType));
                }
            }
            else
            {
                // On a fresh start, only ManaGet abilities produce mana. Each one produces param0
                // mana, truncated to an int, so a param0 of 2.0 gives two.
                List<skillParameter> manaskills = cb._param.GetAbilityList(
                    ABILITY_TYPE.ManaGet);
                manaskills.ForEach((skillParameter skillManaGet) =>
                {
                    for (int i = (int)skillManaGet.param0; i > 0; i--)
                    {
                        panelManaGage.ProduceMana(Constants.GetJobMana(cb._param.jobType));
                    }
                });
            }
        }

		//控え生成
		int squarePosition;
		if (subIDs != null)
		{
            // On a non-SMALL field, reserves take squares from the tables and go onto the field.
            // On a SMALL field they are created at column groundWidth, row 1, and registered with
            // false.
            bool isUseA = (battlefieldType == BattleManager.eBattleFieldType.SMALL) ? false : true;
			for (int loop = 0; loop < subIDs.Length; loop++) {		
				//これ以上いない場合は中断
				if( subIDs[loop] < 0 ){
					break;
				}

				squarePosition = GroundManager.groundWidth;
				int squareZ = 1;

				BattleParam param = new BattleParam ();
				CardInfo cardInfo = DataManager.user.player.GetCardInfoByIndex( subIDs[loop] );
				if (cardInfo == null ){
					continue;
				}

                // Reserves are created as neither support nor friend.
                param.CreatePlayer(cardInfo, false, false);

				//Aフィールドでの配置
				if (isUseA)
				{
					//配置テーブルを指す
					int[][] partyPos = partyPosB;
					int visitIndex = 0;

					if( param.jobType == JOB_TYPE.LEADER  || param.jobType == JOB_TYPE.SHIELD ){
						partyPos = partyPosA;
					}else if( param.jobType == JOB_TYPE.HEALER){
						partyPos = partyPosC;
					}

					//座標計算
					//空いているところを探す
					int modifiedPosX = partyPos[visitIndex][0] - frontLine;
					int modifiedPosZ = partyPos[visitIndex][1];

					while (flagZoneCheck[modifiedPosX][modifiedPosZ])
					{
						visitIndex++;
						modifiedPosX = partyPos[visitIndex][0] - frontLine;
						modifiedPosZ = partyPos[visitIndex][1];
					}

					flagZoneCheck[partyPos[visitIndex][0] - frontLine][partyPos[visitIndex][1]] = true;
					squarePosition = partyPos[visitIndex][0];
					squareZ = partyPos[visitIndex][1];
				}

				GameObject chara = CharacterFactory.CreateCharacterByParam (eCharaType.PLAYER, param, "Chara #" + this._idx, squarePosition,squareZ);
				chara.transform.parent = parentTfCharaGroup;
				CharaBehavior charaBehavior = chara.GetComponent<CharaBehavior>();
				charaBehavior._index = this._idx;
				param.myCharaBehavior = charaBehavior;
				this._idx++;
				
				//インスペクタに追加
				this._battleManager.addCharaBehavior(charaBehavior,isUseA);

				//戦場に出撃なら
				if (isUseA)
				{
                    // Starting mana follows the same rules as for the main party, but only for
                    // reserves placed on the field.
                    if ( isContinue )
                    {
                        if (!charaBehavior._param.isHelper || charaBehavior._param.isFriend)
                        {
                            panelManaGage.ProduceMana(Constants.GetJobMana(charaBehavior._param.jobType));
                        }
                    }
                    else
                    {
                        List<skillParameter> manaskills = charaBehavior._param.GetAbilityList(
                            ABILITY_TYPE.ManaGet);
                        manaskills.ForEach((skillParameter skillManaGet) =>
                        {
                            for (int i = (int)skillManaGet.param0; i > 0; i--)
                            {
                                panelManaGage.ProduceMana(Constants.GetJobMana(charaBehavior._param.jobType));
                            }
                        });
                    }
					charaBehavior.SetExBehaviorMode( eBehaviorMode.exAppearRight );
				}
			}
		}

		// Runs after every character has been registered, so the flags reflect the main party, the
		// helper and the reserves.
		PartyAbilityCheck();

        if( !TutorialManager.IsTutorial() )
		{
			// Counts how many of the five listed jobs appear in jobFlag, from 0 to 5.
			int bFlag = 
					  (Convert.ToInt32((jobFlag & ( 1 << (int)Constants.JOB_TYPE_SWORD )) > 0) ) 
					+ (Convert.ToInt32((jobFlag & ( 1 << (int)Constants.JOB_TYPE_SHIELD )) > 0) ) 
					+ (Convert.ToInt32((jobFlag & ( 1 << (int)Constants.JOB_TYPE_HEALER )) > 0) ) 
					+ (Convert.ToInt32((jobFlag & ( 1 << (int)Constants.JOB_TYPE_GUN )) > 0) ) 
					+ (Convert.ToInt32((jobFlag & ( 1 << (int)Constants.JOB_TYPE_TECHNIC )) > 0) ) 
					;
			
			// A party of more than one character that shares a single job updates achievement_11.
			// A party with all five jobs updates achievement_10.
			if( partyCount > 1 && bFlag == 1 )
			{
				AchievementManager.UpdateAchievementProgress(AchievementManager.AchievementTag.achievement_11, 100f);
			}else if( bFlag == 5 ){
				AchievementManager.UpdateAchievementProgress(AchievementManager.AchievementTag.achievement_10, 100f);
			}



		}

		// Reset at the start of each generated party, including after a continue.
		AchievementManager.DmgTaken = false;
    }

    //control mana over loading
    public void GenerateManaBonus(Vector3 pos)
    {
        // One active element is chosen uniformly at random, because Random.Range with int
        // arguments excludes the upper bound. Nothing is produced when the list is empty.
        List<ELEMENT_TYPE> activemanalist = 
            this._battleManager.GetActiveManaList(false);
        if (activemanalist.Count > 0)
        {
            int rnd = UnityEngine.Random.Range(0, activemanalist.Count);
            this._interfaceManager.GetManaGagePanel().ProduceManaFromField(
                activemanalist[rnd]
                , pos
                );
        }

    }

    public float getManaSlotSpeedRate()
    {
        // Starts at 1 and is lowered to the smallest Concentration param0 among living player
        // characters. Values above 1 never raise it. Example: 0.8 and 0.9 give 0.8; a single 1.2
        // leaves 1.
        float rate = 1f;

       
        List<CharaBehavior> _allCharaList = this._battleManager.GetAllCharaList( eCharaType.PLAYER );
        _allCharaList.ForEach((CharaBehavior chr) =>
        {
            if ( chr != null && chr.IsAlive())
            {
                // The third argument false is passed as the inline comment marks.
                skillParameter sp = chr._param.GetAbility_Param0(
                    ABILITY_TYPE.Concentration
                    ,null
                    ,false // mana rate, no calc
                    );

                if (sp != null && rate > sp.param0)
                    rate = sp.param0;
            }
        });

        return rate;
    }


    /// <summary>
    /// Runs the wave-start party buffs. Each active character's record of who buffed it is reset
    /// first. Then each WaveJobSingleBuff ability buffs one matching ally, and stackable buffs
    /// refresh their status icons. GetAbilityAttack and GetAbilityDefence read the recorded ids to
    /// grant the single-target bonus.
    /// </summary>
    public void ExecWaveBuffs()
    {
        List<CharaBehavior> plist = this.GetCharaList(true, false);

        
        plist.ForEach((CharaBehavior chr) =>
            {
                // A null field fails the is test, so a new list is created instead of clearing
                // one.
                if ( chr._allyBuffingIds is List<long>)
                {
                    chr._allyBuffingIds.Clear();
                }
                else
                {
                    chr._allyBuffingIds = new List<long>();
                }
            });


        plist.ForEach( (CharaBehavior chr)=>{
            List<skillParameter> abilitylist = chr._param.GetAbilityList(ABILITY_TYPE.WaveJobSingleBuff);

            abilitylist.ForEach( (skillParameter skillparam)=>{
                CharaBehavior tgtOne = null;
                plist.ForEach((CharaBehavior tgt) =>
                {
                    // Only active allies whose job bit is in iParam0 are candidates. The caster
                    // can be one of them.
                    if (((1 << (int)tgt._param.jobType) & skillparam.iParam0) != 0)
                    {

                        if (skillparam.param5 == 1)
                        {
                            // hp * inv_hpMax is the hp fraction. For param5 1 and 2 alike, the
                            // candidate with the higher fraction replaces the current pick. For
                            // any other param5, no target is picked.
                            if ( tgtOne == null || ( tgtOne._param.hp * tgtOne._param.inv_hpMax ) <  (tgt._param.hp * tgt._param.inv_hpMax  )  )
                            {
                                tgtOne = tgt;
                            }
                        }
                        else if (skillparam.param5 == 2)
                        {
                            if ( tgtOne == null || ( tgtOne._param.hp * tgtOne._param.inv_hpMax ) <  (tgt._param.hp * tgt._param.inv_hpMax  )  )
                            {
                                tgtOne = tgt;
                            }
                        }
                    }});

                if (tgtOne != null)
                {
                    tgtOne._charaStatus.SetSupport(chr,
                        skillparam.param1,skillparam.param3,skillparam.flag,0,
                        skillparam.param2,0,0,0,skillparam.param0);
                    tgtOne._isTargetBuffedForWave = true;

                    // Records the caster's card index on the target. The rate methods then grant
                    // this buff's bonus only to the character it was aimed at.
                    tgtOne._allyBuffingIds.Add(chr._param.cardIndex);

                    // The icon is chosen from the sign of param1 (attack up) and of param3 (guard
                    // up).
                    if (skillparam.param1 > 0)
                        tgtOne._statusGage.SetResultStatus(StatusMessage.eStatusType.AttackUp);
                    if (skillparam.param3 < 0)
                        tgtOne._statusGage.SetResultStatus(StatusMessage.eStatusType.GuardUp);

                }
            });

            // Stackable buffs are summed across all entries only to decide which icons to show on
            // every active ally. The rate methods apply the same entries as multipliers.
            if(chr._param.abilityStackableBuffList.Count > 0)
            {
                // 呼ぶたびに更新するのでAbilityManager.Updateは不要
                chr._param.UpdateStackableBuff();

                // 重複時は加算．．．
                float combinedAttack = 0f;
                float combinedGuard = 0f;

                foreach (BattleParam._cAbilityStackablePartyBuff buff in chr._param.abilityStackableBuffList)
                {
                    combinedAttack += buff._attack;
                    combinedGuard += buff._guard;
                }

                plist.ForEach((CharaBehavior chara) =>
                {
                    if (combinedAttack > 0)
                        chara._statusGage.SetResultStatus(StatusMessage.eStatusType.AttackUp);

                    if (combinedGuard > 1)
                        chara._statusGage.SetResultStatus(StatusMessage.eStatusType.GuardUp);
                });
            }
        });
    }

    /// <summary>
    /// Runs each active character's own wave bonus, then its wave heals. WaveHealAll heals every
    /// active ally by hpMax * param0. With hpMax 1200 and param0 0.25, each ally gets 300.
    /// WaveHealOne heals only the ally with the lowest hp fraction; on a tie the earlier one in the
    /// list keeps the heal.
    /// </summary>
    public void ExecWaveBonus() {
        //パーティにアビリティ持ち者が居ないなら、何もしない
        if (!this._bhaveWaveBonusAbility)
        {
            return;
        }

        // Only active characters, alive by default, take part as casters and as targets.
        List<CharaBehavior> plist = this.GetCharaList(true, false);

        plist.ForEach((CharaBehavior chr) =>
        {
            chr.ExecWaveBonus();// ウェーブ毎マナ生成

            List<skillParameter> abilitylist = chr._param.GetAbilityList(ABILITY_TYPE.WaveHealAll);

            abilitylist.ForEach((skillParameter skillparam) =>
            {
                plist.ForEach((CharaBehavior tgt) =>
                {
                    // The heal amount is truncated toward zero by the int cast.
                    int healtotal = (int)(tgt._param.hpMax * skillparam.param0);
                    //回復
                    tgt.Heal(healtotal, 0, false , chr);
                });
            });


            abilitylist = chr._param.GetAbilityList(ABILITY_TYPE.WaveHealOne);
            abilitylist.ForEach((skillParameter skillparam) =>
            {
                CharaBehavior tgtOne = null;
                plist.ForEach((CharaBehavior tgt) =>
                {
                    if (tgtOne == null || ( tgtOne._param.hp * tgtOne._param.inv_hpMax ) > (tgt._param.hp * tgt._param.inv_hpMax  )  )
                    {
                        tgtOne = tgt;
                    }
                });
                if (tgtOne != null)
                {
                    int healtotal = (int)(tgtOne._param.hpMax * skillparam.param0);
                    //回復
                    tgtOne.Heal(healtotal, 0, false , chr);
                }
            });
        });
    }

	/// <summary>
	/// Returns a multiplier for param's attack built from every party ability that applies. Each
	/// matching source multiplies into the rate, so they stack. Example: one ally's StrengthJob
	/// with param1 1.2 and one reserve's Backup with param1 1.1 give 1.32. When no member has a
	/// parameter ability, the rate is 1.
	/// </summary>
	public float GetAbilityAttack(BattleParam param,CharaBehavior target, bool notCalc)
	{
		float rate = 1.0f;

		if (!_bHaveParamUpAbility) {
			return rate;
		}

		List<CharaBehavior> allChara = GetCharaList(false, false );
		// PartyUp counts only if this character has it and another active member has a PartyUp
		// with the same skill id. The multiplier is applied once, however many allies match.
		skillParameter abilityPartyUp = param.GetAbility_Param1( ABILITY_TYPE.PartyUp,null, true);
		bool isUpPartyUp = false;

		List<CharaBehavior>         _unionJobChar = new List<CharaBehavior>( allChara.Count );
		// Bit set of the jobs of active members, used by the UnionJob check below.
		int job_type_flag=0;    //アクティブなジョブタイプをビット化
		int job_type_param_flag=0;

        skillParameter abilityAllyJobUp = param.GetAbility_Param1(ABILITY_TYPE.AllyJobBuffSelf, null, true);
        int reqAllyCount = 0;

        skillParameter abilityAllyBehindUp = param.GetAbility_Param1(ABILITY_TYPE.AllyBehindSelfBuff, null, true);
        int allyBehind = 0;

        allChara.ForEach( delegate(CharaBehavior chr) {
			// An active member can contribute every bonus except Backup. An inactive member
			// contributes only Backup.
			if (chr._isActive)
			{
                job_type_flag |= ( 1 << ((int)chr._param.jobType & Constants.JOB_TYPE_MASK));
              
                bool union_f = chr._param.haveAbility(ABILITY_TYPE.UnionJob);
                if( union_f ){
					_unionJobChar.Add( chr );
				}

				// StrengthJob, PartyUp pairing and the ally-behind count all use other members
				// only, never this character itself.
				if( param != chr._param ){
					skillParameter abilityStrengthJob = chr._param.GetAbility_Param1(ABILITY_TYPE.StrengthJob,
					                                                                 null,true);
					// Applies when this character's job bit is in the ally's StrengthJob mask.
					if( abilityStrengthJob != null  && ((1 << ((int)param.jobType & Constants.JOB_TYPE_MASK)) & abilityStrengthJob.iParam0) != 0 ){
						rate *= abilityStrengthJob.param1;
					}

					if( abilityPartyUp != null){
						skillParameter abilityPartyUp2 = chr._param.GetAbility_Param1(ABILITY_TYPE.PartyUp
						                                                            ,null
						                                                            ,true);
						if( abilityPartyUp2 != null ){
							if( abilityPartyUp.skillid == abilityPartyUp2.skillid ){
								isUpPartyUp = true;
							}
						}
					}

                    //abilityAllyBehindUp条件:前後位置が(自分と同値and自分がPC(エネミー))or(自分と異値andPC(エネミー))のとき加算
                    bool selfIsPC = (param.myCharaBehavior._type == eCharaType.PLAYER) ? true : false;//自分はプレイヤーかどうか
                    if (abilityAllyBehindUp != null)
                    {
                        // For a player-side character, an ally counts when its x is greater. For
                        // any other side, an ally counts when its x is not greater.
                        if ((chr.transform.position.x > param.myCharaBehavior.transform.position.x) == selfIsPC)
                        {
                            allyBehind++;
                        }
                    }
                }

                // Unlike the checks above, this count also includes this character when its job is
                // in the mask.
                if (abilityAllyJobUp != null && ((1 << ((int)chr._param.jobType & Constants.JOB_TYPE_MASK)) & abilityAllyJobUp.iParam0) != 0)
                {
                    reqAllyCount++;
                }

                //find wave job single buff.
                skillParameter abilityWaveBuff = chr._param.GetAbility(
                    ABILITY_TYPE.WaveJobSingleBuff, target);
                // Uses the PvP enemy manager's last emit time when that manager exists, and the
                // normal enemy manager's otherwise.
                float lastemittime = PVPEnemyManager.Get()==null?
                    EnemyManager.Get().LastEmitTime: PVPEnemyManager.Get().LastEmitTime;
                 // The single buff lasts param0 seconds after the last enemy emission, and only
                 // when ExecWaveBuffs recorded this ally as buffing this character. Example:
                 // emission at 30 and param0 10 give a bonus of 1 + param1 until battle time 40.
                 if (abilityWaveBuff != null
                    && (lastemittime + abilityWaveBuff.param0
                        > BattleManager.Get().GetBattleTime()
                            && param.myCharaBehavior._allyBuffingIds.Contains(chr._param.cardIndex))
                 )
                {
                     rate *= 1.0f + abilityWaveBuff.param1;
                }

                abilityWaveBuff = chr._param.GetAbility_Param1(
                     ABILITY_TYPE.WaveJobBuffStackable, null, true);
                // Only stacks from the same skill id count. Each stack multiplies by 1 + _attack,
                // so two stacks of 0.1 give 1.21.
                if (abilityWaveBuff != null && chr._param.abilityStackableBuffList.Count > 0)
                {
                    foreach (BattleParam._cAbilityStackablePartyBuff stackable in chr._param.abilityStackableBuffList)
                    {
                        if (stackable._abilityBase.skillid != abilityWaveBuff.skillid)
                            continue;
                        float combinedRate = 1f + stackable._attack;
                        rate *= combinedRate;
                    }
                }



			}else{ // not active
				// Each Backup ability of an inactive member multiplies the rate.
				List<skillParameter> abilityBackup =
					chr._param.GetAbilityList( ABILITY_TYPE.Backup);
				abilityBackup.ForEach( delegate( skillParameter skillBackup) {
					rate *= skillBackup.param1;
				});
			}
		});

		if( isUpPartyUp ){
			rate *= abilityPartyUp.param1;
		}

		// Each UnionJob holder applies separately. It needs this character's job in its mask,
		// every job in the mask present among active members, and at least param0 active members
		// with a job in the mask. Example: a mask of two jobs with param0 3 and active members 2 +
		// 1 of those jobs meets the requirement.
		if( _unionJobChar.Count > 0 ){
			_unionJobChar.ForEach( delegate(CharaBehavior chr ) {

				skillParameter abilityUnionJob = chr._param.GetAbility_Param1(ABILITY_TYPE.UnionJob,
				                                                              null,true);
				if( abilityUnionJob != null ){
					job_type_param_flag=abilityUnionJob.iParam0;

					if((job_type_param_flag & (1<<((int)param.jobType & Constants.JOB_TYPE_MASK))) != 0 ){
						if( (job_type_param_flag & job_type_flag) == job_type_param_flag ){
							int num_require = (int)abilityUnionJob.param0;
							int num_count = 0;

							allChara.ForEach( delegate(CharaBehavior chr0 ) {
								if (chr0._isActive){
									if(((1 << ((int)chr0._param.jobType & Constants.JOB_TYPE_MASK)) & job_type_param_flag) != 0 )
									{
										num_count++;
									}
								}
							});
							if( num_count >= num_require ){
								rate *= abilityUnionJob.param1;
							}
						}
					}
				}
			});
		}

        // reqAllyCount must reach param0. For example, param0 2 needs two active members, possibly
        // including this one, whose jobs are in the mask.
        if (abilityAllyJobUp != null && reqAllyCount >= abilityAllyJobUp.param0)
        {
            rate *= abilityAllyJobUp.param1;
        }

        //味方後布陣上昇
        if (abilityAllyBehindUp != null)
        {
            skillParameter add = null;
            // Out of this character's AllyBehindSelfBuff entries, the one with the highest
            // threshold param0 not above the count is used. With thresholds 1 and 3 and a count of
            // 2, the threshold-1 entry applies.
            foreach(skillParameter allybehind in param.GetAbilityList(ABILITY_TYPE.AllyBehindSelfBuff))
            {
                if (allyBehind < allybehind.param0)
                    continue;
                if (add == null || allybehind.param0 > add.param0)
                {
                    add = allybehind;
                }
            }
            if (add != null)
            {
                rate *= add.param1;
            }
        }


		return rate;
	}

	/// <summary>
	/// Same structure as GetAbilityAttack, but with Param2 lookups and param2 values. It has no
	/// wave single-target or ally-position terms. Stackable buffs multiply by _move directly rather
	/// than by 1 plus a value.
	/// </summary>
	public float GetAbilityWalkSpeed(BattleParam param)
	{
		float rate = 1.0f;

		//アビリティを持っている人がいないなら
		if (!_bHaveParamUpAbility) {
			return rate;
		}

		// Reserves are included so that their Backup abilities count.
		List<CharaBehavior> allChara = GetCharaList(false, false );
		skillParameter abilityPartyUp = param.GetAbility_Param2( ABILITY_TYPE.PartyUp,null,true );
		bool isUpPartyUp = false;
		List<CharaBehavior>			_unionJobChar = new List<CharaBehavior>( allChara.Count );
		int job_type_flag=0;    //アクティブなジョブタイプをビット化
		int job_type_param_flag=0;

        skillParameter abilityAllyJobUp = param.GetAbility_Param2(ABILITY_TYPE.AllyJobBuffSelf, null, true);
        int reqAllyCount = 0;

		allChara.ForEach( delegate(CharaBehavior chr) {
			if (chr._isActive)
			{
				job_type_flag |= ( 1 << ((int)chr._param.jobType & Constants.JOB_TYPE_MASK));
				
				bool union_f = chr._param.haveAbility( ABILITY_TYPE.UnionJob );
				if( union_f ){
					_unionJobChar.Add( chr );
				}

				if( param != chr._param ){
					skillParameter abilityStrengthJob = chr._param.GetAbility_Param2(ABILITY_TYPE.StrengthJob,
					                                                                 null,true);
					if( abilityStrengthJob != null  && ((1 << ((int)param.jobType & Constants.JOB_TYPE_MASK) )&  abilityStrengthJob.iParam0) != 0 ) {
						rate *= abilityStrengthJob.param2;
					}

					if( abilityPartyUp != null){
						skillParameter abilityPartyUp2 = chr._param.GetAbility_Param2(ABILITY_TYPE.PartyUp,null,true);
						if( abilityPartyUp2 != null ){
							if( abilityPartyUp.skillid == abilityPartyUp2.skillid ){
								isUpPartyUp = true;
							}
						}
					}
				}

                //歩行速度上昇
                skillParameter abilityMoveWave = chr._param.GetAbility_Param2(ABILITY_TYPE.WaveJobBuffStackable, null, true);
                // Each stack from the same skill id multiplies the rate by its _move.
                if (abilityMoveWave != null && chr._param.abilityStackableBuffList.Count > 0)
                {
                    foreach (BattleParam._cAbilityStackablePartyBuff stackable in chr._param.abilityStackableBuffList)
                    {
                        if (stackable._abilityBase.skillid != abilityMoveWave.skillid)
                            continue;
                        rate *= stackable._move;
                    }
                }

                // As for attack, this count includes this character when its job matches the mask.
                if (abilityAllyJobUp != null && ((1 << ((int)chr._param.jobType & Constants.JOB_TYPE_MASK)) & abilityAllyJobUp.iParam0) != 0)
                {
                    reqAllyCount++;
                }


			}else{ // not active
				
				List<skillParameter> abilityBackup =
					chr._param.GetAbilityList( ABILITY_TYPE.Backup);
				abilityBackup.ForEach( delegate( skillParameter skillBackup) {
					rate *= skillBackup.param2;
				});
			}
		});
		
		if( isUpPartyUp ){
			rate *= abilityPartyUp.param2;
		}

		if( _unionJobChar.Count > 0 ){
			_unionJobChar.ForEach( delegate(CharaBehavior chr ) {
				
				skillParameter abilityUnionJob = chr._param.GetAbility_Param2(ABILITY_TYPE.UnionJob,
				                                                              null,true);
				if( abilityUnionJob != null ){
					job_type_param_flag=abilityUnionJob.iParam0;
					
					if((job_type_param_flag & (1<<((int)param.jobType & Constants.JOB_TYPE_MASK))) != 0 ){
						if( (job_type_param_flag & job_type_flag) == job_type_param_flag ){
							int num_require = (int)abilityUnionJob.param0;
							int num_count = 0;
							
							allChara.ForEach( delegate(CharaBehavior chr0 ) {
								if (chr0._isActive){
									if(((1 << ((int)chr0._param.jobType & Constants.JOB_TYPE_MASK)) & job_type_param_flag) != 0 )
									{
										num_count++;
									}
								}
							});
							if( num_count >= num_require ){
								rate *= abilityUnionJob.param2;
							}
						}
					}
				}
			});
		}

        if (abilityAllyJobUp != null && reqAllyCount >= abilityAllyJobUp.param0)
        {
            rate *= abilityAllyJobUp.param2;
        }



		return rate;
	}
	/// <summary>
	/// Same structure as GetAbilityAttack, but with Param3 lookups and param3 values. The wave
	/// single buff multiplies by 1 + param3. Stackable buffs multiply by _guard directly.
	/// </summary>
	public float GetAbilityDefence(BattleParam param,CharaBehavior target, bool notCalc)
	{
		float rate = 1.0f;
		if (!_bHaveParamUpAbility) {
			return rate;
		}

		List<CharaBehavior> allChara = GetCharaList(false, false );

		skillParameter abilityPartyUp = param.GetAbility_Param3( ABILITY_TYPE.PartyUp,null,false);
		bool isUpPartyUp = false;
		List<CharaBehavior>			_unionJobChar = new List<CharaBehavior>( allChara.Count );
		int job_type_flag=0;    //アクティブなジョブタイプをビット化
		int job_type_param_flag=0;

        // The ally-position count is gathered as for attack, and the chosen entry's param3 is
        // applied at the end.
        skillParameter abilityAllyBehindUp = param.GetAbility_Param1(ABILITY_TYPE.AllyBehindSelfBuff, null, true);
        int allyBehind = 0;

        skillParameter abilityAllyJobUp = param.GetAbility_Param3(ABILITY_TYPE.AllyJobBuffSelf, null, true);
        int reqAllyCount = 0;

		allChara.ForEach( delegate(CharaBehavior chr) {
			if (chr._isActive)
			{
				job_type_flag |= ( 1 << ((int)chr._param.jobType & Constants.JOB_TYPE_MASK));
                
				bool union_f = chr._param.haveAbility(ABILITY_TYPE.UnionJob);
				if( union_f ){
					_unionJobChar.Add( chr );
				}

				if( param != chr._param ){
					skillParameter abilityStrengthJob = chr._param.GetAbility_Param3(ABILITY_TYPE.StrengthJob,
					                                                                 null,false);
					if( abilityStrengthJob != null  && ((1 << ((int)param.jobType & Constants.JOB_TYPE_MASK)) & abilityStrengthJob.iParam0) != 0  )
                    {
						rate *= abilityStrengthJob.param3;
					}

                    if( abilityPartyUp != null)
                    {
						skillParameter abilityPartyUp2 = chr._param.GetAbility_Param3( ABILITY_TYPE.PartyUp,null,false);
						if( abilityPartyUp2 != null ){
							if( abilityPartyUp.skillid == abilityPartyUp2.skillid ){
								isUpPartyUp = true;
							}
						}
					}

                    //abilityAllyBehindUp条件:前後位置が(自分と同値and自分がPC(エネミー))or(自分と異値andPC(エネミー))のとき加算
                    bool selfIsPC = (param.myCharaBehavior._type == eCharaType.PLAYER) ? true : false;//自分はプレイヤーかどうか
                    if ( abilityAllyBehindUp != null)
                    {
                        if ( (chr.transform.position.x > param.myCharaBehavior.transform.position.x) == selfIsPC )
                        {
                            allyBehind++;
                        }
                    }
                }

                //find wave job single buff.
                skillParameter abilityWaveBuff = chr._param.GetAbility_Param3(
                    ABILITY_TYPE.WaveJobSingleBuff, null, false);
                // Same emission-window and recorded-buffer test as in GetAbilityAttack.
                float lastemittime = PVPEnemyManager.Get() == null?
                    EnemyManager.Get().LastEmitTime: PVPEnemyManager.Get().LastEmitTime;
                if (abilityWaveBuff != null
                   && (lastemittime + abilityWaveBuff.param0
                       > BattleManager.Get().GetBattleTime()
                            && param.myCharaBehavior._allyBuffingIds.Contains(chr._param.cardIndex))
                   )
                {
                    rate *= 1.0f + abilityWaveBuff.param3;
                }

                if (abilityAllyJobUp != null && ((1 << ((int)chr._param.jobType & Constants.JOB_TYPE_MASK)) & abilityAllyJobUp.iParam0) != 0)
                {
                    reqAllyCount++;
                }

                abilityWaveBuff = chr._param.GetAbility_Param3(
                    ABILITY_TYPE.WaveJobBuffStackable, null, true);
                if (abilityWaveBuff != null && chr._param.abilityStackableBuffList.Count > 0)
                {
                    foreach (BattleParam._cAbilityStackablePartyBuff stackable in chr._param.abilityStackableBuffList)
                    {
                        if (stackable._abilityBase.skillid != abilityWaveBuff.skillid)
                            continue;
                        // _guard is used as the factor itself, so a stack of 1.1 multiplies the
                        // rate by 1.1.
                        float combinedRate = stackable._guard;
                        rate *= combinedRate;
                    }
                }


			}else{ // not active
				List<skillParameter> abilityBackup =
					chr._param.GetAbilityList( ABILITY_TYPE.Backup);
				abilityBackup.ForEach( delegate( skillParameter skillBackup) {
					rate *= skillBackup.param3;
				});
			}
		});
		
		if( isUpPartyUp ){
			rate *= abilityPartyUp.param3;
		}

		if( _unionJobChar.Count > 0 ){
			_unionJobChar.ForEach( delegate(CharaBehavior chr ) {
				
				skillParameter abilityUnionJob = chr._param.GetAbility_Param3(ABILITY_TYPE.UnionJob,
				                                                              null,false);
				if( abilityUnionJob != null ){
					job_type_param_flag=abilityUnionJob.iParam0;
					
					if((job_type_param_flag & (1<<((int)param.jobType & Constants.JOB_TYPE_MASK))) != 0 ){
						if( (job_type_param_flag & job_type_flag) == job_type_param_flag ){
							int num_require = (int)abilityUnionJob.param0;
							int num_count = 0;
							
							allChara.ForEach( delegate(CharaBehavior chr0 ) {
								if (chr0._isActive){
									if(((1 << ((int)chr0._param.jobType & Constants.JOB_TYPE_MASK)) & job_type_param_flag) != 0 )
									{
										num_count++;
									}
								}
							});
							if( num_count >= num_require ){
								rate *= abilityUnionJob.param3;
							}
						}
					}
				}
			});
		}
		
		// reqAllyCount includes this character when its job matches the mask.
		if (abilityAllyJobUp != null && reqAllyCount >= abilityAllyJobUp.param0)
		{
            rate *= abilityAllyJobUp.param3;
		}

        //味方前布陣上昇
        if (abilityAllyBehindUp != null)
        {
            // Picks the entry with the highest threshold the count reaches, as for attack, but
            // applies its param3.
            skillParameter add = null;
            foreach (skillParameter allybehind in param.GetAbilityList(ABILITY_TYPE.AllyBehindSelfBuff))
            {
                if (allyBehind < allybehind.param0)
                    continue;
                if (add == null || allybehind.param0 > add.param0)
                {
                    add = allybehind;
                }
            }
            if ( add != null)
            {
                rate *= add.param3;
            }

        }


		return rate;
	}

	//manalot系はswitchbyをcreateで分ければ重複回数が変わるだけだからハズせる。

    public void GetAbilityManaLotRate(ref float prize1, ref float prize2, ref float prize3)
    {
        // For each active character with ManaLot, weight moves from prize1 to prize2 (param0) and
        // prize3 (param1), so the total stays the same. Example: 0.8/0.15/0.05 with additions 0.05
        // and 0.02 become 0.73/0.2/0.07. Locals are used because C# does not allow ref parameters
        // inside a lambda.
        List<CharaBehavior> plist = this.GetCharaList(true, false);

        float workprize1 = prize1;
        float workprize2 = prize2;
        float workprize3 = prize3;
        plist.ForEach((CharaBehavior chr) =>
        {
            skillParameter skill0 = chr._param.GetAbility_Param0(ABILITY_TYPE.ManaLot, null, true);
            skillParameter skill1 = chr._param.GetAbility_Param1(ABILITY_TYPE.ManaLot, null, true);

            float add2 = 0;
            float add3 = 0;
            if (skill0 != null)
            {
                add2 = skill0.param0;
            }
            if (skill1 != null)
            {
                add3 = skill1.param1;
            }

            if ( skill0 != null || skill1 != null )
            {
                workprize2 += add2;
                workprize3 += add3;
                workprize1 -= add2 + add3;
            }

        });

        prize1 = workprize1;
        prize2 = workprize2;
        prize3 = workprize3;
    }

	public void ContinueParty()
	{
		// Every player character is removed, dead ones included, before the party is rebuilt.
		List<CharaBehavior> allChara = GetCharaList(false, false, false, false );
		//インスペクタから登録削除 いちいち現在稼働中の味方を殺していく仕様。CharaObjが削除されるだけ。
		allChara.ForEach( delegate(CharaBehavior cb ) {
			_battleManager.deleteCharaBehavior( cb ,true );
		});

		// The counter restarts, so the rebuilt party reuses indices from 0.
		this._idx=0;
		// Regenerated in continue mode, which changes how starting mana is produced.
		this.GenerateParty( true );
		
	}

	public void RequestSwitch(CharaBehavior front, CharaBehavior back)
	{
		// A new request replaces any pending one, and its one-second countdown starts over.
		this._switchTimer = 1.0f;
		this._charaFront = front;
		this._charaBack = back;
		this._charaFront._charaMat.SetBlink2(true);
	}

	public bool IsEnableSwitch() {
		// Returns false unconditionally.
		return false;
	}

	public bool IsSwitch(CharaBehavior chr) {
		// True only for the two characters of a pending swap, between RequestSwitch and the timer
		// running out.
		return (chr == _charaFront) || (chr == _charaBack);
	}

	public virtual void ExecSkill(CharaBehavior chara ) {

		// Only player characters start or extend a chain. Any other type does nothing here.
		if (chara._type == eCharaType.PLAYER) {
			this._skillTimer = 15.0f;
			// A character already in the chain restarts it, so it becomes the first member of a
			// new chain.
			if (this._skillChain.Contains (chara._index)) {
				this._skillChain.Clear ();
			}
			this._skillChain.Add (chara._index);
			// The table index is the chain position minus one, capped at 4. The third distinct
			// user gives index 2, and a repeat user gives index 0.
			int num = Mathf.Min (this._skillChain.Count - 1, 4);
			float priority = Constants.SKILLCHAIN_TABLE[num];
			BattleManager.Get().Mission_countChain(num);
			chara.RequestSkill (priority);
			BattleManager.Get().Mission_execSkill(chara);
			// パッシブスキルチェック
			CheckTriggerSkillAbility(chara);
		}
	}

	/// <summary>
	/// Fires the AllySkillBuff passives of every other active character when a skill is used. A
	/// buff matches when its iParam0 is 0 (any job) or includes the user's job bit. A match buffs
	/// the passive's owner, not the skill user, and heals it when param5 is positive.
	/// </summary>
	protected void CheckTriggerSkillAbility(CharaBehavior skillUser )
	{
		//パッシブアビリティ(AllySkillBuff)検索
		List<CharaBehavior> allChara = GetCharaList(true, false );
		
		foreach( CharaBehavior chr in allChara ){
			if( skillUser == chr ){
				continue;
			}
			if( chr._param.allySkillBuffList.Count <= 0 ){
				continue;
			}

			chr._param.allySkillBuffList.ForEach( delegate( BattleParam.cAbilityJobBuffWork buff ) {
				if( buff._ability.iParam0 == 0 
					|| ( ((1 << ((int)skillUser._param.jobType & Constants.JOB_TYPE_MASK)) & buff._ability.iParam0 ) != 0 ))
				{
					// The owner buffs itself with param1 and flag, with param6 as the last
					// argument. Its wait time is set to param6.
					chr._charaStatus.SetSupport( chr
					                            ,buff._ability.param1
					                            ,0
					                            ,buff._ability.flag
					                            ,0 
					                            ,0
					                            ,0
					                            ,0
					                            ,0
					                            ,buff._ability.param6
					                            );
					buff._waitTime=buff._ability.param6;
	
					if( buff._ability.param5 > 0 )
					{
						// Heals param5 of the owner's max hp, truncated. param5 0.1 with hpMax
						// 2000 heals 200.
						int healtotal = (int) ( buff._ability.param5 * chr._param.hpMax);
						
						chr.Heal(healtotal, 0, false , chr);
					}
                }
			});
		}
	}

	public int GetSkillChainNum() {
		// Capped at 5, even though the chain list itself can grow longer.
		return Mathf.Min(_skillChain.Count,5);
	}

	public float GetSkillChainTime( CharaBehavior chara ) {
		float chainTime = 0;
		// Gives the remaining chain time only to a character that could still extend a running
		// chain. It returns 0 when no chain is running or the character is already in it.
		if( _skillChain.Count > 0 && !_skillChain.Contains( chara._index ))
		{
			chainTime = _skillTimer;
		}
		return chainTime;
	}

	public bool isSkillChained(CharaBehavior chara) {
		bool f = false;
		if ( _skillChain.Contains (chara._index) ) {
			f = true;
		}
		return f;
	}

	public int GetDeadNum()
	{
		int num = 0;
		// Counts dead members because onlyAlive is false here.
		List<CharaBehavior> allChara = GetCharaList(false, false, false, false );
		allChara.ForEach( delegate(CharaBehavior chr) {
			if( ! chr.IsAlive())
			    num++;
		});
		return num;
	}

	/// <summary>
	/// Holds a value that other code sets and reads. No code in this class changes it.
	/// </summary>
	public bool skillFinish {
		get {
			return this._skillFinish;
		}
		set {
			this._skillFinish = value;
		}
	}

	public bool GetSwitchFlag() {
		return this._switchFlag;
	}

	/// <summary>
	/// Moves every player character, dead or inactive included, into the result presentation. It
	/// resets their status and hides the battle UI, then assigns each a target position.
	/// Non-helpers line up in two rows in the order they are listed. The helper keeps the default
	/// spot.
	/// </summary>
	public void ExecResult()
	{
        int posIndex = 0;

		List<CharaBehavior> allChara = GetCharaList(false,false,false,false );
		allChara.ForEach( delegate(CharaBehavior chr) {
			// Characters that were off the field are first placed at square (6, 1) so they appear
			// from a known position.
			if (!chr._isActive) chr._transform.position = GroundManager.GetPos(6,1);
			chr.SetActive(true);
			chr.SetVisible(true);

			chr._marker.SetVisible(false);

			chr._charaStatus.ResetStatus();

			Transform tfScope = chr._transform.FindChild("Scope");
			if (tfScope != null) tfScope.gameObject.SetActive(false);
			
			chr._statusGage.SetActive(false);

			// The cast expects SetExBehaviorMode to return the exResult behaviour for this mode.
			exResult exBehavior = (exResult)chr.SetExBehaviorMode(eBehaviorMode.exResult);
			Vector3 targetPos = new Vector3(6.9f,10.0f, -7.5f);

			if( !chr._param.isHelper ){

                // The first three non-helpers go at x 2.1, 3.7 and 5.3 in the back row. From the
                // fourth on they go at x 2.9, 4.5 and so on in the lower, nearer row.
                if (posIndex < 3)
                    targetPos = new Vector3(2.1f + 1.6f * posIndex, 10.0f,-7.5f);
                else
                    targetPos = new Vector3(2.9f + 1.6f * (posIndex-3), 8.9f, -5.8f);

                posIndex++;
			}
			exBehavior.SetTargetPosition(targetPos);
		});
	}
	//control experience gain
	public void SetExperience(daBattleEarning earning)
	{
		// Nothing is shown when there is no earning or no per-character result.
		if (earning == null || earning.chara == null)
			return;
		List<CharaBehavior> allChara = GetCharaList(false, false, false, false );
		CharaTexManager charaTexMgr = _interfaceManager.GetCharaTexManager();
		PlayerInfo player_info = DataManager.user.player;

			foreach (CharaResultInfo info in earning.chara) {
				allChara.ForEach( delegate( CharaBehavior cb ) {
					// Each result entry is matched to a character by card index. Helpers never
					// show experience.
					if (cb._param.cardIndex == info.cardIdx ) {
						if( !cb._param.isHelper )
						{

							// The gauge appears only when experience was actually earned.
							if(earning.chara_exp > 0){

								cb._statusGage.SetActive(true);

								string msg =  "EXP+" + earning.chara_exp.ToString();
								if (player_info.onStatueAffect && player_info.exp_up.rate > 1.0F) {
									// With an active exp-up rate above 1, the text shows the rate
									// with one decimal, so 1.5 gives "EXP[ff8000]x1.5[-]".
									msg = "EXP[ff8000]x" + string.Format("{0:f1}[-]", player_info.exp_up.rate);
								}
								// Level plus expRate gives a single fractional value, so level 10
								// at 0.4 becomes 10.4. isMaxEnd is true when that value did not
								// change and the character is at its max level.
								bool isMaxEnd = ((info.prev.lv +info.prev.expRate == info.now.lv +info.now.expRate ) 
								                 && info.now.maxlv == info.now.lv );
								cb._statusGage.SetExperience( info.prev.lv+info.prev.expRate, info.now.lv+info.now.expRate , msg ,isMaxEnd);
								// Stores the character's body texture on the result entry so later
								// result display code can use it.
								info.charaTex = charaTexMgr.GetBodyTexture (cb._param.cid);
							}
						}
					}
				});
			}

	}



}
