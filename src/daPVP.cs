/*
 * Holds the client-side state for PVP play: the gauntlet run (heroes with current health, mana,
 * opponents, treasures and a dotted progress string), the reset counter, and the two parties of
 * one PVP battle. It also declares shared enums for abilities, flags, banners and result codes,
 * and two small Unity components. daPVP is the hub. Once its arrays are assigned,
 * InitializeHeroes, InitializeCurrentOpponents and ReinitializeMana put the loaded data into a
 * usable shape. Party forms are laid out as four main slots followed by two sub slots, with -1
 * marking an empty slot. Progress is held both as the current* integers and as the finished_state
 * text, and the Finished* setters keep the two in step.
 */
using UnityEngine;
/// <summary>
/// A card that also tracks health during a run. Its constructor marks it unassigned with idx -1 and
/// zero health.
/// </summary>
public class daPVPHero : CardInfo
{
	public int curr_hp ;

	public daPVPHero()
	{
		idx = -1L ;
		health = 0 ;
	}

	/// <summary>
	/// Another name for curr_hp, so reads and writes through health and curr_hp always agree.
	/// </summary>
	public int health { get { return curr_hp ; } set { curr_hp = value ; } }

	/// <summary>
	/// Copies the stat, weapon and skill members of another card onto this one, then calls
	/// update(). idx, curr_hp and any member not listed here keep their old values, so a hero keeps
	/// its own index and health.
	/// </summary>
	public void Copy( CardInfo info )
	{
		ATK = info.ATK ;
		disp_exp = info.disp_exp ;
		drama = info.drama ;
		exp = info.exp ;
		flag = info.flag ;
		HP = info.HP ;
		ID = info.ID ;
		lv = info.lv ;
		next_exp = info.next_exp ;
		sellPrice = info.sellPrice ;
		type = info.type ;
		weaponAttack = info.weaponAttack ;
		weaponCritical = info.weaponCritical ;
		weaponGuard = info.weaponGuard ;
		weaponid = info.weaponid ;
		weaponlv = info.weaponlv ;
		skillid = info.skillid ;
		skilllv = info.skilllv ;
		update() ;
	}
}
/// <summary>
/// An opponent's card with its own health counter. daPVPOpponent keeps these in cards and rebuilds
/// its form slots from them.
/// </summary>
public class daPVPCard : CardInfo
{
	public int curr_hp ;
}
public class daPVPTreasure
{
	public int pos ;
	public int asset_type_id ;
	public int asset_id ;
	public int asset_count ;
}
/// <summary>
/// One PVP opponent. Its form arrays start empty (-1) and are filled from cards by ValidateDetails.
/// </summary>
public class daPVPOpponent
{
	public int user_id ;
	public int rank ;
	public long[] mainForm ;
	public long[] subForm ;
	public string name ;
	public daPVPCard[] cards ;
	public bool cleared ;
	public string step ;

	public daPVPOpponent()
	{
		mainForm = new long[4]{-1L,-1L,-1L,-1L };
		subForm = new long[2] { -1L, -1L };
		// The one-element array starts with a null entry. It must be replaced with real cards
		// before ValidateDetails or GetCardInfoByIndex runs, because both read every entry without
		// a null check.
		cards = new daPVPCard[1];
	}

	/// <summary>
	/// Returns six ids: slots 0-3 from mainForm and 4-5 from subForm. Array.Copy throws if either
	/// source is shorter than the length asked for.
	/// </summary>
	public long[] getPartyIds()
	{
		long[] ids = new long[6];
		System.Array.Copy(mainForm, 0, ids, 0, 4);
		System.Array.Copy(subForm, 0, ids, 4, 2);

		return ids;
	}

	/// <summary>
	/// Calls update() on each card and writes its idx into the matching form slot. Cards 0-3 fill
	/// mainForm and cards 4-5 fill subForm[0] and subForm[1]. For example, five cards set all of
	/// mainForm and subForm[0], and subForm[1] keeps its old value. More than six cards would index
	/// past subForm and throw.
	/// </summary>
	public void ValidateDetails()
	{
		for( int i=0 ; i<cards.Length ; ++i )
		{
			cards[i].update();
			if( i < 4 )
			{
				mainForm[i] = cards[i].idx;
			}
			else
			{
				subForm[i - 4] = cards[i].idx;
			}
		}
	}

	/// <summary>
	/// Builds a PartyForm holding fresh arrays with copies of the values, so changing the result
	/// does not touch this opponent's arrays.
	/// </summary>
	public PartyForm getPartyForm()
	{
		PartyForm ret;

		ret= new PartyForm();

		ret.mainForm = new long[4]{-1L,-1L,-1L,-1L };
		for( int i=0 ; i<ret.mainForm.Length ; ++i )
		{
			ret.mainForm[i] = mainForm[i];
		}

		ret.subForm = new long[2] { -1L, -1L };
		for( int i=0 ; i<ret.subForm.Length ; ++i )
		{
			ret.subForm[i] = subForm[i];
		}

		return ret;
	}

	/// <summary>
	/// Linear search over cards for the first entry whose idx equals index; returns null when none
	/// matches. The assert only flags index 0.
	/// </summary>
	public CardInfo GetCardInfoByIndex( long index )
	{
		DebugUtils.Assert( index != 0L , "Invalid CardIndex was specified:"+index);

		foreach( CardInfo info in cards )
		{
			if( info.idx == index )
			{
				return info ;
			}
		}
		return null ;
	}
}
public class daPVPMana
{
	public int id ;
	public int count ;
}
/// <summary>
/// Gauntlet reset counter state, compared against DataManager.getServerTime().
/// </summary>
public class daPVPReset
{
	public int reset_remaining_time ;
	public int reset_cnt ;
	public int reset_max ;
	public int reset_interval ;
	public int next_fulltime ;

	/// <summary>
	/// remaining is next_fulltime minus the server time, in whatever unit getServerTime uses. At or
	/// past that moment the count is refilled to reset_max. For example, next_fulltime 1000 and
	/// server time 1200 give -200: reset_cnt becomes reset_max and reset_remaining_time is stored
	/// as -200, not clamped to 0.
	/// </summary>
	public void refreshPVPReset()
	{
		int remaining = next_fulltime - DataManager.getServerTime() ;
		if( remaining <= 0 )
		{
			reset_cnt = reset_max ;
		}
		reset_remaining_time = remaining ;
	}
}
/// <summary>
/// Both parties of one PVP battle. All fields stay unset until Initialize is called, so the lookup
/// and id methods must not run before it.
/// </summary>
public class daPVPBattle
{
	public enum BattleType
	{
		Gauntlet,		// ガントレット
		Arena,			// アリーナ
	} ;

	private PartyForm _playerForm ;
	private PartyForm _enemyForm ;

	private CardInfo[] _playerInfoList ;
	private CardInfo[] _enemyInfoList ;

	private BattleType _battleType = BattleType.Gauntlet ;

	// 仇討ちまで何戦目か?
	//  範囲は 0以上 2以下
	//  0         ... 1戦目
	//  1         ... 2戦目
	//  2以上     ... 3戦目(= 仇討ち)
	//  -1(未使用)... 仇討ち無し（ワンウェイアリーナ)
	private int _revenge = 0 ;
	
	//Accessor
	public BattleType battleType { get { return _battleType ; } set { _battleType = value ; } }	// バトルタイプ
	/// <summary>
	/// Both form getters return DeepCopy() of the stored form, not the stored form itself.
	/// </summary>
	public PartyForm playerForm { get { return _playerForm.DeepCopy() ; } }						// プレイヤーのパーティフォーム
	public PartyForm enemyForm { get { return _enemyForm.DeepCopy() ; } }						// 敵のパーティフォーム

	// 仇討ちまで何戦目か?
	//  範囲は 0以上 2以下
	//  0         ... 1戦目
	//  1         ... 2戦目
	//  2以上     ... 3戦目(= 仇討ち)
	public int Revenge { get { return _revenge ; } }	

	//Public methods
	public void Initialize( PartyForm playerForm, PartyForm enemyForm, CardInfo[] playerInfo, CardInfo[] enemyInfo, BattleType battleType, int revenge = 0 )
	{
		_playerForm = playerForm ;
		_enemyForm = enemyForm ;
		_playerInfoList = playerInfo ;
		_enemyInfoList = enemyInfo ;
		_battleType = battleType ;
		_revenge = revenge ;
	}

	/// <summary>
	/// Reads the stored player form directly, not a copy: slots 0-3 from mainForm and 4-5 from
	/// subForm.
	/// </summary>
	public long[] GetPlayerIds()
	{
		long[] ids = new long[6];
		System.Array.Copy(_playerForm.mainForm, 0, ids, 0, 4);
		System.Array.Copy(_playerForm.subForm, 0, ids, 4, 2);

		return ids;
	}

	/// <summary>
	/// Returns the first non-null player card whose idx equals index, or null. Null entries in the
	/// list are skipped, not treated as errors.
	/// </summary>
	public CardInfo GetPlayerInfoByIndex( long index )
	{
		foreach( CardInfo info in _playerInfoList )
		{
			if( info != null && info.idx == index )
			{
				return info ;
			}
		}

		return null ;
	}

	public long[] GetEnemyIds()
	{
		long[] ids = new long[6];
		System.Array.Copy(_enemyForm.mainForm, 0, ids, 0, 4);
		System.Array.Copy(_enemyForm.subForm, 0, ids, 4, 2);

		return ids;
	}

	/// <summary>
	/// Same search as GetPlayerInfoByIndex, over the enemy list.
	/// </summary>
	public CardInfo GetEnemyInfoByIndex( long index )
	{
		foreach( CardInfo info in _enemyInfoList )
		{
			if( info != null && info.idx == index )
			{
				return info ;
			}
		}

		return null ;
	}

}
/// <summary>
/// Gauntlet and PVP state for the player. Several members are exposed under two names, a field and
/// a property over the same storage.
/// </summary>
public class daPVP
{
	private int selectedGauntletPath = 0;

	/// <summary>
	/// One-based choice of gauntlet path. Any stored value of 0 or below reads back as 1, so the
	/// default 0 reads 1. GetSelectedOpponent subtracts 1 to get an array index: path 3 selects
	/// opponents[2].
	/// </summary>
	public int SelectedGauntletPath
	{
		get
		{
			return (selectedGauntletPath <= 0) ? 1 : selectedGauntletPath ;
		}
		set
		{
			selectedGauntletPath = value;
		}
	}
	public int heal_cost ;
	public int heal_rate ;
	public daPVPReset pvp_reset ;
	
	public daPVPMana[] pvp_heros_mana ;
	
	/// <summary>
	/// storedMana, pvp_heroes, finished_treasures and opponents each read and write the same array
	/// as the field beside them.
	/// </summary>
	public daPVPMana[] storedMana 
	{
		get{ return pvp_heros_mana ; }
		set{ pvp_heros_mana = value ; }
	}

	public daPVPHero[] pvp_heros ;

	public daPVPHero[] pvp_heroes
	{
		get{ return pvp_heros ; }
		set{ pvp_heros = value ; }
	}

	public daPVPOpponent[] finished_opponents ;

	public daPVPTreasure[] reward ;

	public daPVPTreasure[] finished_treasures
	{
		get{ return reward ; }
		set{ reward = value ; }
	}

	public string finished_state ;

	/// <summary>
	/// Cached parts of finished_state. The Finished* setters fall back on these when finished_state
	/// is null or not three dot-separated parts.
	/// </summary>
	private int finishedStep = 0 ;
	private int finishedSubStep  = 0 ;
	private GauntletStepType finishedSubSubStep  = GauntletStepType.NONE ;

	public int currentStep ;
	public int currentSubStep ;
	public GauntletStepType currentSubSubStep  = GauntletStepType.NONE ;
	
	/// <summary>
	/// Text form "step.sub.subsub", with the enum written as its number. Step 3, sub 2,
	/// GAUNTLET_TREASURE gives "3.2.2". The setter changes the fields only when the text has
	/// exactly three parts and leaves them as they were otherwise. Non-numeric parts throw from
	/// Convert.ToInt32, and a null value throws at Split.
	/// </summary>
	public string current_state
	{
		get
		{
			return currentStep.ToString() + '.' + currentSubStep.ToString() + '.' + ((int)currentSubSubStep).ToString() ;
		}
		set
		{
			string[] splitStr = value.Split('.') ;
			if( splitStr.Length == 3 )
			{
				currentStep  = System.Convert.ToInt32(splitStr[0]) ;
				currentSubStep  = System.Convert.ToInt32(splitStr[1]) ;
				currentSubSubStep  = (GauntletStepType)System.Convert.ToInt32(splitStr[2]) ;
			}
		}
	}
	
	/// <summary>
	/// The getter parses finished_state on each read, returns -1 when it is not three parts, and
	/// throws if finished_state is null.
	/// </summary>
	public int FinishedStep
	{
		get
		{
			string[] splitStr = finished_state.Split('.') ;
			if( splitStr.Length == 3 )
				return System.Convert.ToInt32(splitStr[0]) ;
			else
				return -1 ;
		}
		// Before writing, the other two cached parts are refreshed from a valid finished_state so
		// they are kept. The rebuilt string is then assigned to current_state as well, whose
		// setter copies all three parts into current*. Example: finished_state "2.1.1" and
		// FinishedStep = 3 give finished_state "3.1.1", currentSubStep 1 and currentSubSubStep
		// GAUNTLET_OPPONENT. With a null finished_state, the cached 0 and NONE give "3.0.0".
		set
		{
			if( finished_state != null && finished_state.Split('.').Length == 3 ) { finishedSubStep = FinishedSubStep ; finishedSubSubStep = FinishedSubSubStep ; }
			currentStep = finishedStep = value ;
			current_state = finished_state = finishedStep.ToString() + '.' + finishedSubStep.ToString() + '.' + ((int)finishedSubSubStep).ToString() ;
		}
	}
	
	public int FinishedSubStep
	{
		get
		{
			string[] splitStr = finished_state.Split('.') ;
			if( splitStr.Length == 3 )
				return System.Convert.ToInt32(splitStr[1]) ;
			else
				return -1 ;
		}
		// Same pattern as FinishedStep: keeps the step and sub-sub-step, replaces the sub-step,
		// and mirrors the whole triple into current*.
		set
		{
			if( finished_state != null && finished_state.Split('.').Length == 3 ) { finishedStep = FinishedStep ; finishedSubSubStep = FinishedSubSubStep ; }
			currentSubStep = finishedSubStep = value ;
			current_state = finished_state = finishedStep.ToString() + '.' + finishedSubStep.ToString() + '.' + ((int)finishedSubSubStep).ToString() ;
		}
	}

	public GauntletStepType FinishedSubSubStep
	{
		get
		{
			string[] splitStr = finished_state.Split('.') ;
			if( splitStr.Length == 3 )
				return(GauntletStepType)System.Convert.ToInt32(splitStr[2]) ;
			else
				return GauntletStepType.NONE;
		}
		// Same pattern again, for the third part. The enum value is stored as its integer.
		set
		{
			if( finished_state != null && finished_state.Split('.').Length == 3 ) { finishedStep = FinishedStep ; finishedSubStep = FinishedSubStep ; }
			currentSubSubStep = finishedSubSubStep = value ;
			current_state = finished_state = finishedStep.ToString() + '.' + finishedSubStep.ToString() + '.' + ((int)finishedSubSubStep).ToString() ;
		}
	}
	
	/// <summary>
	/// Third part of the progress string: NONE 0, GAUNTLET_OPPONENT 1, GAUNTLET_TREASURE 2.
	/// </summary>
	public enum GauntletStepType
	{
		NONE,
		GAUNTLET_OPPONENT,
		GAUNTLET_TREASURE,
	} ;
	public daPVPOpponent[] opponents  { get{ return curr_opponents ; } set{ curr_opponents = value ; } }
	public daPVPOpponent[] curr_opponents ;
	public daPVPTreasure[] curr_treasures ;

	public long[] mainForm ;
	public long[] subForm ;

	/// <summary>
	/// Unlike getParty, a null form array is tolerated here and leaves its slots at -1. A non-null
	/// array shorter than four or two slots still throws.
	/// </summary>
	public PartyForm getPartyForm()
	{
		PartyForm ret;

		ret= new PartyForm();

		ret.mainForm = new long[4]{-1L,-1L,-1L,-1L };

		if(mainForm != null)
		{
			for( int i=0 ; i<ret.mainForm.Length ; ++i )
			{
				ret.mainForm[i] = mainForm[i];
			}
		}

		ret.subForm = new long[2] { -1L, -1L };
		if(subForm != null)
		{
			for( int i=0 ; i<ret.subForm.Length ; ++i )
			{
				ret.subForm[i] = subForm[i];
			}
		}

		return ret;
	}

	/// <summary>
	/// No null guard here: Array.Copy throws if mainForm or subForm is null.
	/// </summary>
	public long[] getParty()
	{
		long[] ids = new long[6];
		System.Array.Copy(mainForm, 0, ids, 0, 4);
		System.Array.Copy(subForm, 0, ids, 4, 2);

		return ids;
	}

	/// <summary>
	/// Searches the heroes, not the opponents, for the first idx match. Entries are read without a
	/// null check, so pvp_heroes must be assigned and hold no nulls.
	/// </summary>
	public CardInfo GetCardInfoByIndex( long index )
	{
		DebugUtils.Assert( index != 0L , "Invalid CardIndex was specified:"+index);

		foreach( CardInfo info in pvp_heroes )
		{
			if( info.idx == index )
			{
				return info ;
			}
		}
		return null ;
	}
	
	public void ParsePVPInfo ()
	{
	}
	public void ParsePVPBattleEntry ()
	{
	}

	/// <summary>
	/// Builds ten heroes from the player's current party. Non-empty ids from mainForm, then
	/// subForm, are packed into the front in order. For example, main {10,-1,12,13} and sub {-1,20}
	/// give heroes 0-3 with idx 10, 12, 13 and 20, and heroes 4-9 stay at -1 with 0 health.
	/// </summary>
	public void SetSampleRegister()
	{
		pvp_heroes = new daPVPHero[10]; 
		for(int i=0; i<10; ++i)
		{
			pvp_heroes[i] = new daPVPHero();
		}

		int dataIdx = 0;
		foreach( long idx in DataManager.user.player.mainForm )
		{
			if(idx == -1 )
			{
				continue;
			}

			pvp_heroes[dataIdx].idx = idx;
			// Each hero starts at the HP of the player's card with the same index. A lookup that
			// returns null would throw here, so every non -1 id must exist in the player's cards.
			pvp_heroes[dataIdx].health = DataManager.user.player.GetCardInfoByIndex(idx).HP;
			dataIdx++;
		}
		foreach( long idx in DataManager.user.player.subForm )
		{
			if(idx == -1 )
			{
				continue;
			}

			pvp_heroes[dataIdx].idx = idx;
			pvp_heroes[dataIdx].health = DataManager.user.player.GetCardInfoByIndex(idx).HP;
			dataIdx++;
		}

		// Assigns the player's arrays themselves, so later edits to either side are seen by both.
		mainForm = DataManager.user.player.mainForm;
		subForm = DataManager.user.player.subForm;
	}

	/// <summary>
	/// Calls update() on every hero. pvp_heros must be assigned and hold no null entries.
	/// </summary>
	public void InitializeHeroes()
	{
		foreach (daPVPHero hero in pvp_heros)
		{
			hero.update ();
		}
	}

	/// <summary>
	/// id is a zero-based array index here, unlike the one-based SelectedGauntletPath.
	/// </summary>
	public long[] GetPVPOpponentPartyId(int id)
	{
		DebugUtils.Assert(id >= 0 && id < opponents.Length, "Invalid opponent selected");
		return opponents [id].getPartyIds ();
	}

	public PartyForm GetPVPOpponentPartyForm(int id)
	{
		DebugUtils.Assert(id >= 0 && id < opponents.Length, "Invalid opponent selected");
		return opponents [id].getPartyForm ();
	}

	public daPVPOpponent GetSelectedOpponent()
	{
		return opponents [SelectedGauntletPath - 1];
	}

	/// <summary>
	/// Rebuilds each current opponent's form slots from its cards through ValidateDetails.
	/// </summary>
	public void InitializeCurrentOpponents()
	{
		foreach( daPVPOpponent opp in opponents )
		{
			opp.ValidateDetails ();
		}
	}

	public void InitializeFinishedOpponents()
	{
		foreach( daPVPOpponent opp in finished_opponents )
		{
			opp.ValidateDetails();
		}
	}

	/// <summary>
	/// Rebuilds the mana list only when it is missing or not exactly five entries, giving ids 0-4
	/// with count 0. A list of the right length is kept as is, counts included. Five equals
	/// ELEMENT_TYPE.MAX.
	/// </summary>
	public void ReinitializeMana()
	{
		int TYPE_NUM = 5;
		if( storedMana == null || storedMana.Length != TYPE_NUM)
		{
			pvp_heros_mana = new daPVPMana[TYPE_NUM];
			for( int i=0; i<TYPE_NUM; ++i )
			{
				
				pvp_heros_mana[i] = new daPVPMana();
				pvp_heros_mana[i].id = i;
				pvp_heros_mana[i].count = 0;
			}
		}
	}

	/// <summary>
	/// Reads DataManager.pvpInfo, not this instance; the local opponents hides the property of the
	/// same name. An opponent matches when the first two parts of its step equal those of stepNo,
	/// and the third part is ignored, so "4.2.1" finds an opponent at "4.2.2". The first match
	/// wins. The default "" splits into one part and returns null.
	/// </summary>
	public daPVPOpponent SearchForOpponent(bool currentOpponent, string stepNo = "")
	{
		daPVPOpponent[] opponents = null;

		if (currentOpponent) {
			opponents = DataManager.pvpInfo.opponents;
		} else {
			opponents = DataManager.pvpInfo.finished_opponents;
		}

		if (opponents == null) 
		{
			return null;
		}

		string[] splitStr = stepNo.Split ('.');

		int stepNoStep, stepNoSubStep;
		if (splitStr.Length == 3) 
		{
			stepNoStep = System.Convert.ToInt32 (splitStr [0]);
			stepNoSubStep = System.Convert.ToInt32 (splitStr [1]);
		} else
		{
			return null;
		}

		foreach (daPVPOpponent opp in opponents) {
			// Every opponent's step must be non-null or Split throws. Steps without three parts
			// are skipped.
			splitStr = opp.step.Split ('.');
			if (splitStr.Length == 3) {
				int oppStep = System.Convert.ToInt32 (splitStr [0]);
				int oppSubStep = System.Convert.ToInt32 (splitStr [1]);

				if( stepNoStep == oppStep && stepNoSubStep == oppSubStep)
				{
					return opp;
				}
			}
		}

		return null;
	}
	/// <summary>
	/// True when no hero has curr_hp above 0, including when the list is empty.
	/// </summary>
	public bool isWipe()
	{
		foreach( daPVPHero hero in pvp_heros )
		{
			if( hero.curr_hp > 0 )
				return false;
		}
		return true;
	}
	public bool IsGauntletFinished()
	{
		// An exact, case-sensitive text match, so "08.1.2" or "8.1.2 " do not count. Its parts
		// read as step 8, sub 1, GAUNTLET_TREASURE.
		return string.Equals( finished_state, "8.1.2" );
	}
}

public struct DramaInfo
{
	public bool isTutorial;            // チュートリアル ドラマかどうか
	public int questID;                // 遷移元クエストID。
	public int chapter;                // 遷移元チャプター
	public bool isBattleAfter;         // 戦闘後ドラマかどうか
	public string nextSequence;        // 遷移後シーケンス名
	public daDrama dramaData;
}
public enum ABILITY_TYPE
{
	NONE = 0,
	LowHP,         // 味方が不味になった時の自分の攻撃力ＵＰ
	FullHP,        // 味方が減っていない時の自分の攻撃力ＵＰ
	BossBattle,    // ボスバトルで攻撃力ＵＰ
	WaveUp,        // ウェーブ数でのATK-UP
	TargetCID,     // 対象の convert_id に?け?力ＵＰ（例:ラストバトル発動用）
	TargetCategory,// 対象の category に?け?力ＵＰ（決戦用）
	TargetStage,   // 対象の準備でステータスＵＰ（キングストーンクエスト専用）
	Always,        // 常に自分の攻撃力ＵＰ
	Bullet,//9
	CriticalFlag,//10
	ExtraFlag,//11
	ExtraGuard,//12
	Fire,//13
	Ice,//14
	Resist,//15
	WaveHeal,//16
	Heal,//17
	Backup,//18
	StrengthHealer,//19
	StrengthJob,//20
	StealHP,//21
	KillUp,//22
	Counter,//23
	Revenge,//24
	HighGuard,//25
	ManaGet,             // 26
	ManaLot,             // 27
	ManaHunter,          // 28
	ExtraChainRate,      // 29
	WaveHealAll,         // 30
	WaveHealOne,         // 31
	FlagKiller,          // 32
	HighCritical,        // 33
	FlagUp,              // 34
	PartyUp,             // 35
	HighHP,              // 36
	InFighter,           // 37
	ArtsFlag,            // 38
	LowStatus,           // 39
	LowPush,             // 40
	ResistWeakRate,      // 41
	Invisible,           // 42
	TargetEneset,        // 43
	TargetRaidID,        // 44
	ArtsHealFlag,        // 45
	Concentration,       //46
	UnionJob,            //47
	ReflectionBullet,    //48
	Division,            //49
	Mutate,              //50
	CriticalRate,        //51
	FastAttack,          //52
	SpCostdown,          //53
	SuperArmor,          //54
	BugManaAttack,       //55
	Position,            //56
	HitNormal,           //57
	Guts,                //58
	HitNormalPlus,       //59
	DeadPlus,            //60
	Shortcut,            //61
	ManaAttack,          //62
	ElementResistance,   //63
	WaveJobSingleBuff,   //64
	WaveJobBuffStackable,//65
	/// <summary>
	/// The explicit 67 leaves 66 without a member, and the following members count on from 67.
	/// </summary>
	AllyJobBuffSelf = 67,//67
	GroupAttackBuff,     //68
	AllyBehindSelfBuff,  //69
	AllySkillBuff,       //70
	SkillMax,            //71:所持スキルの内最も高いスキルの発動率があがる
	/// <summary>
	/// Gold restarts numbering at 100, so Treasure is 101 through EventPointUp at 104.
	/// </summary>
	Gold = 100,
	Treasure,
	Experience,
	WalkPoint,
	EventPointUp,                 // イベント限定ガチャの場合のみ、イベントポイントを加算する確率をアップ
}

public enum ACTION_FLAG
{
	HITSTOP,
	DEFPHYSICS,
	DEFMAGIC,
	KNOCKBACK,
	WARRIOR,
	MULTIHITGURD,
	MAX,
}

public enum ATTACK_FLAG
{
	MULTIHIT,
	FIRE,
	ICE,
	PARALYSIS,
	DOWN,
	FREEZE,
	POISON,
	SLOW,
	INVISIBLE,
	MOTION, //モーション
	ISMAGIC,
	BONE,
	BLIND,
	SILENT,
	CURSE,
	CRACKUP,
	CANCEL,
	GUARD_BREAK,
	MINIMUM,
	MAXIMUM,
	SHOT_THROUGH,
	SHIELD_BREAK,
	ISBULLET,
	IGNOREWALL,
	ISPOISON,
	ISAIRSTRIKE,
	ISREFLECTION_BULLET,
	ISCRACKUP,	
	ISMAGICCIRCLE,
}

public enum BATTLE_TYPE	//攻撃モーションの種類。battleActionControllerの「TYPE」に入る数字。
{
	NONE,
	SHORT_ATTACK,
	LONG_ATTACK,
	HEAL,
	EXPLOSION,
	MUTATE,
	MANA_BREAK,
	MAX,
}

public enum BOOK_TYPE
{
	MAIN,		//メイン
	CHAIN,		//チェイン
	COVER,		//カバー
	EVENT,		//イベント
	COLLABO,	//コラボ
	FREE,		//付録
}

public enum BOSS_ATK_TYPE
{
	/// <summary>
	/// Starting at -1 puts wing_attack01 at 0, so Max equals the number of attack kinds, 6.
	/// </summary>
	Normal = -1,
	wing_attack01,
	tail_attack01, // tail_attack
	breath_attack_depth01, // frontal
	breath_attack_width01, // cakewalk
	howling01,     // howling
	earthquake_attack01, // earthquake
	
	// list terminator marker
	Max,
};

public enum BannerTarget
{
	iOS = 1,
	Android = 2,
	Both = 3,
}

/// <summary>
/// Several names share a value: Gacha and PremiumGacha are 1, Information and InfoApp are 6, and
/// NONE and None equal Unknown. Max follows Mission and is 13.
/// </summary>
public enum BannerType
{
	Unknown = 0,
	Gacha = 1,
	PremiumGacha = 1,
	CompMapEvent = 2,
	RaidBoss = 3,
	SpecialQuest = 4,
	ChainQuest = 5,
	Information = 6,
	InfoApp = 6,
	InfoExt = 7,
	Shop = 8,
	Compose = 9,
	Present = 10,
	SideStory = 11,
	Mission = 12,
	
	Max,
	NONE = Unknown,
	None = Unknown,
};

public enum BattleMode
{
	Quest = 0,		//クエストバトル
	RaidBoss,		//レイドバトル
}

public enum BattleResult
{
	LOSE,
	WIN,
	TIMEUP,
}

public enum CardFlag
{
	Normal = 0,	//普通
	Encount,	//期数
}

public enum CardType
{
	Chara = 0,
	WeaponEvolve,		//向武器进化
	WeaponReinforce,	//武器强化
	CharaReinforce,		//角色强化
	CharaLimitBreak,	//レアリティ限界突破型
	/// <summary>
	/// Aliases for the members above; each shares the value of its target.
	/// </summary>
	CHARA = Chara, Character = Chara, Unit = Chara, CHARA_RF = CharaReinforce, WEAPON_RF = WeaponReinforce, WEAPON_EV = WeaponEvolve,
}

/// <summary>
/// Not ordered by value. Negative codes, positive codes and several aliases of OK = 0 are mixed, so
/// switch on the named members rather than on ranges.
/// </summary>
public enum DP_RESULT
{
	OK = 0,
	ERR_UNKNOWN = -1,
	ERR_NOT_FOUND = -2,
	ERR_TIMEOUT = -3,
	ERR_ARG_MISMATCH = -4,
	ERR_DATA_MISMATCH = -5,
	ERR_RESULT_MISSING = -6,
	ERR_INVALID_RESPONSE = -7,
	ERR_STORAGE_SHORTAGE = -8,
	ERR_WRONG_FILEHASH = -9,
	ERR_NETWORK_OFFLINE = -10,

	FATAL_MSG_BASE = -90,
	FATAL_ERROR_BASE = -100,

	FATAL_USER_NON_EXIST_USERDATA = -101,
	FATAL_USER_NON_EXIST_INCENTIVE = -102,

	FATAL_GACHA_LOT_FAILED = -201,
	FATAL_INVALID_LIST_MAP = -202,
	FATAL_INVALID_CARD_ARRAY = -203,
	FATAL_INVALID_TYPE = -204,
	FATAL_INVALID_GACHA_ID = -205,

	FATAL_CARD_NOT_EXIST_MST_DATA = -301,
	FATAL_CARD_INVALID_MST_DATA = -302,
	FATAL_CARD_FAILED_ADD_EXP = -303,
	FATAL_CARD_ADD_EMPTY_CARD = -304,
	FATAL_CARD_NOT_EXIST_SELL_RING_CNT = -305,
	FATAL_CARD_UNDEFINED_TYPE = -306,

	FATAL_BATTLE_NON_EXIST_BATTLE = -401,
	FATAL_BATTLE_ETC = -499,

	FATAL_QUEST_INVALID_MST_DATA = -501,

	FATAL_MONGO_NON_EXIST_COLLECTION = -601,

	FATAL_MEMCACHE_TIMEOUT = -701,
	FATAL_MEMCACHE_ERROR = -702,

	FATAL_ENEMY_NON_EXIST_ID = -801,

	FATAL_ITEM_NON_EXIST_ID = -901,

	FATAL_WEAPON_NON_EXIST_ID = -1001,

	FATAL_WEAPON_EVOLVE_NON_EXIST_ID = -1101,
	FATAL_WEAPON_EVOLVE_ADD_EMPTY_CARD = -1102,

	FATAL_WEAPON_REINFORCE_NON_EXIST_ID = -1201,
	FATAL_WEAPON_REINFORCE_ADD_EMPTY_CARD = -1202,

	FATAL_CHARACTER_REINFORCE_NON_EXIST_ID = -1301,
	FATAL_CHARACTER_REINFORCE_ADD_EMPTY_CARD = -1302,

	FATAL_SHOP_NON_EXIST_ID = -1401,

	FATAL_COVER_NON_EXIST_ID = -1501,

	FATAL_RAID_NON_EXIST_ID = -1601,

	FATAL_EPISODE_NON_EXIST_TYPE = -1701,
	FATAL_EPISODE_NON_EXIST_ID = -1702,

	FATAL_PLACE_NON_EXIST_AREA = -1801,
	FATAL_PLACE_NON_EXIST_PLACE = -1802,

	FATAL_PURCHASE_NON_EXIST_OS_TYPE = -1901,
	FATAL_PURCHASE_INVALID_ADD_VALUE = -1902,
	FATAL_PURCHASE_INVALID_USE_VALUE = -1903,
    
    FATAL_API_PROCESSING = -2001,
    FATAL_API_OLD_CNT = -2002,

    FATAL_ATOM_NON_EXIST_CHECK_FLAG = -2101,
	
	ERR_API_INVALID_SESSION = 1,
	ERR_API_WRONG_FORMAT = 2,
	ERR_API_NOT_MODIFIED = 3,
	ERR_API_MAINTENANCE = 5,
	ERR_API_INVALID_VERSION = 6,
	ERR_API_BAD_CHECKSUM = 7,
	ERR_API_NOT_USABLE = 8,
	ERR_API_INVALID_TIMESTAMP = 9,
	ERR_API_INVALID_LOGIN_TIMESTAMP = 10,

	ERR_MASTER_NEEDUPDATE = 99,

	ERR_USER_OVER_FORM_MAX = 101,
	ERR_USER_OVER_PARTY_COST = 102,
	ERR_USER_NOT_ENOUGH_STAMINA = 103,
	ERR_USER_NOT_ENOUGH_POWER = 104,
	ERR_USER_NON_EXIST = 105,
	ERR_USER_INVALID_NAME = 106,
	ERR_USER_BAN = 107,
	ERR_USER_OVER_CARD_MAX_LIMIT = 108,
	ERR_USER_FULL_STAMINA = 109,
	ERR_USER_FULL_POWER = 110,
	ERR_USER_CANNOT_REGIST_PASSWORD = 111,  // 註冊密碼失敗 (原因: 已語被消去,但取得法不明)
	ERR_USER_INVALID_PASSWORD = 112,            // 使用無効的密碼進行遊戲模式轉移
	ERR_USER_ALREADY_TAKEOVER = 113,            // 已被轉移的帳號
	ERR_USER_NON_EXIST_ACCOUNT = 114,           // 不存在的帳戶
	ERR_USER_EXPIRED_PASSWORD = 115,            // 過期的密碼

	ERR_GACHA_INVALID_TYPE = 201,
	ERR_GACHA_NOT_ENOUGH_GACHA_P = 202,
	ERR_GACHA_INVALID_GACHA_ID = 203,
	ERR_GACHA_FINISHED = 204,
	ERR_GACHA_NOT_FOUND_PLACE = 205,
	ERR_GACHA_NOT_FOUND_ENABLE_PLACE = 206,
	ERR_GACHA_RETRY = 207,

	ERR_CARD_NOT_HAVE_CARDS = 301,
	ERR_CARD_NOT_ENOUGH_GOLD = 302,
	ERR_CARD_NOT_GET_LOCK = 303,
	ERR_CARD_IN_PARTY = 304,
	ERR_CARD_DISABLE_SELL = 305,
	ERR_CARD_ASSIGN_MULTI_EVOLVE_CARD = 306,
	ERR_CARD_ASSIGN_INVALID_EVOLVE_CARD = 307,
	ERR_CARD_ASSIGN_BASE_NOT_CHARA = 308,
	ERR_CARD_ASSING_BASE_DISABLE = 309,
	ERR_CARD_ASSIGN_MATERIAL_DISABLE = 310,
	ERR_CARD_ASSIGN_INVALID_EVOL_TYPE = 311,
	ERR_CARD_ASSIGN_UNDER_RANK_LIMIT = 312,
	ERR_CARD_ASSIGN_BASE_IS_EMPTY = 313,
	ERR_CARD_ASSING_EVOL_DST_IS_SAME = 314,
	ERR_CARD_ASSIGN_LEADER_CARD = 315,
	ERR_CARD_DUPLICATE_IN_PARTY = 316,
	ERR_CARD_COST_OVER = 317,
	ERR_CARD_ASSIGN_NOT_USABLE_WEAPON_EVOL = 318,

	ERR_FRIEND_NON_EXIST_REQUEST_UID = 401,
	ERR_FRIEND_OVER_REQUEST_CNT = 402,
	ERR_FRIEND_OFFER_OWN_ID = 403,
	ERR_FRIEND_OFFER_TO_FRIEND = 404,
	ERR_FRIEND_NOT_OFFERED = 405,
	ERR_FRIEND_NOT_FOUND_OPEN_ID = 406,
	ERR_FRIEND_OTHER_OVER_REQUEST_CNT = 409,

	ERR_QUEST_NOT_ARRIVAL = 501,
	ERR_QUEST_NON_TREASURE = 502,

	ERR_RAID_NON_EXIST_BOSS_ID = 601,  // 找不到指定的Boss
	ERR_RAID_NOT_FINISH = 602,
	ERR_RAID_FINISHED = 603,
	ERR_RAID_SMASH_ZERO_DAMAGE = 604,
	ERR_RAID_INVALID_USE_VAL = 605,
	ERR_RAID_NON_EXIST_BOSS = 606,     // 不存在的Boss
	ERR_RAID_EVENT_FINISHED = 607,
	ERR_RAID_TIMEOUT = 608,            // 超時
	ERR_ITEM_EMPTY = 701,
	ERR_ITEM_CANNOT_USE = 702,
	ERR_ITEM_LACK = 703,

	ERR_PRESENT_NON_EXIST = 801,

	ERR_SHOP_OVER_LIMIT = 901,
	ERR_SHOP_NOT_SELL = 902,

	ERR_STONE_NOT_ENOUGH = 1001,
	ERR_STONE_INVALID_ADD_CNT = 1002,
	ERR_STONE_INVALID_USE_CNT = 1003,

	ERR_COVER_NOT_OPEN = 1101,  // 封面未打開
	ERR_COVER_FINISHED = 1102,  // 已讀完封面
	ERR_COVER_NOT_CLOSE = 1103, // 沒有閉幕
	ERR_COVER_NOT_PLAY = 1104,  // 未去遊玩掩體

	ERR_TUTORIAL_INVALID_STEP = 1201,
	ERR_BATTLE_ALREADY_USED_DATA = 1301,
	ERR_BATTLE_ENTRY_FAILURE = 1302,  // 入場失敗 (已經結束了)

	ERR_PURCHASE_INVALID_STATUS_CODE = 12,
	ERR_PURCHASE_INVALID_PRODUCT = 13,
	ERR_PURCHASE_FAILED_CONNECT_TO_STORE = 1403,
	ERR_PURCHASE_LACK = 1404,
	ERR_PURCHASE_ALREADY_INSERTED = 15,
	ERR_PURCHASE_INVALID_DATA = 11,

    ERR_ATOM_USED_SERIAL = 1501,            // 已经被兑换过的序列号
    ERR_ATOM_USED_CODE = 1502,              // 已经被兑换过的评论代码
    ERR_ATOM_NON_EXIST_SERIAL = 1503,       // 无效的序列号
    ERR_ATOM_NON_EXIST_CODE = 1504,         // 无效的评论代码
    ERR_ATOM_NOT_FOUND_INVITE_USER = 1505,  // 如果未找到无效的邀请用户

	ERR_TOKEN_NOT_OPEN = 1601,
	ERR_TOKEN_INVALID_TYPE = 1602,
	ERR_TOKEN_NON_EXIST_ITEM = 1603,

	ERR_MISSION_CANT_CREATE_DATA = 1701,   // 无法创建任务
	ERR_MISSION_CANT_UPDATE_DATA = 1702,   // 无法更新任务
	ERR_MISSION_MST_NOT_EXIST = 1703,      // 不存在的任务
	ERR_MISSION_ALREADY_COMPLETED = 1704,  // 已经完成的任务
	ERR_MISSION_BATTLE_DATA_NOT_EXIST = 1705, // 没有被战斗遥控器发行
	ERR_MISSION_QUEST_DATA_NOT_EXIST = 1706,   // 没有任务数据
	ERR_MISSION_ALREADY_ENDED = 1707,      // 任务已经终止
	
	ERR_FBID_ALREADY_BINDED = 1604,

	ERR_CODE_CLAIMED = 1605,
	ERR_CODE_INVALID = 1606,
	ERR_CODE_EXPIRED = 1607,
	ERR_CODE_CLAIMED_ANOTHER = 1608,
	
	ERR_CODE_GAUNTLET_MAINT = 97908,
	ERR_CODE_GAUNTLET_RESET_INSUFF = 97910,
	
	ERR_CODE_ARENA_INVALID_RANK = 98100,
	ERR_CODE_ARENA_EXCEPTION = 98200,
	ERR_CODE_ARENA_CHALLENGE = 98400,
	/// <summary>
	/// Every name on these two lines is another name for OK, 0.
	/// </summary>
	SUCCESS = OK, NONE = OK, NO_ERROR = OK, SUCCEED = OK, SUCCEEDED = OK, RESULT_SUCCESS = OK,
	DP_RESULT_OK = OK, DP_RESULT_SUCCESS = OK, DP_RESULT_SUCCEEDED = OK, DP_PROC_NORMAL = OK,
}

public enum ELEMENT_TYPE
{	//此顺序一定！
	BLUE,
	GREEN,//风
	PURPLE,
	RED,
	YELLOW,
	MAX,
}

public enum ErrorRetry
{
	Infinite = -1,		//无限重试
	Never = 0,			//无
	Normal = 3,
	Long = 10,
}

public enum EFFECT_FLAG
{
	FIRE,//燒傷
	ICE,//結冰
	POISON,//中毒
	SLOW,//減速
	BLIND,//夜盲
}

/// <summary>
/// On devices where Utility.CheckForIPAD() is true, replaces the from/to values of two NGUI tweens
/// at start. Elsewhere the tweens keep what they already had.
/// </summary>
public class TweenAdjust : MonoBehaviour {
	public UITweener tweener;
	public UITweener tweener2;
	public Vector3 from, to;
	public Vector3 from2, to2;

	bool showing = false;
	// Use this for initialization
	void Start () {
		if (Utility.CheckForIPAD ())
		{
			AdjustPosition ();
			AdjustScale ();
		}
	}
	
	void AdjustPosition()
	{
		// tweener must really be a TweenPosition and tweener2 a TweenScale, or these casts throw
		// InvalidCastException.
		TweenPosition tempTween = (TweenPosition)tweener;
		tempTween.from = from;
		tempTween.to = to;
		// Sets this object as the receiver of the position tween's finish message and
		// "ShowBackGround" as the method name it is sent to.
		tempTween.eventReceiver = gameObject;
		tempTween.callWhenFinished = "ShowBackGround";
	}
	
	void AdjustScale()
	{
		TweenScale tempScale = (TweenScale)tweener2;
		tempScale.from = from2;
		tempScale.to = to2;
	}
}

/// <summary>
/// Holds only inspector references; no member of this class reads them.
/// </summary>
public class TestScript : MonoBehaviour {
	//テスト用のスクリプト
	//思いついた処理などを一時的に書き込んでおくスクリプトです

	public GameObject ref1;
	public GameObject ref2;
	public GameObject ref3;
	public Collider col1;
	public Rigidbody rigid;

	public Bounds bounds;
	public Quaternion quat;
}
