/*
 * Holds the data for one battle and its result: drop items, enemy waves, per-card and player level
 * results, rewards, the saved pre-battle stat condition and the battle rule. daBattle ties these
 * together. It loads and saves a cooldown table of helper uids as a gzip-compressed JSON file, and
 * updateHelperList uses that table to choose up to 15 friends and 5 other players as helpers. It
 * also tracks the battle mode, raid damage and background for the current battle. start should run
 * when a battle begins, since it resets raidDamage and creates treasureOwnerIndex.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using MiniJSON;
using Ionic.Zlib;

// ドロップ品
public class ItemDetail
{
	public TreasureType		treasure;		//!< 宝箱の種類
	public TreasureKind		type;			//!< 図鑑の種類
	public int				id;				//!< 図鑑のナンバー
	public int				val;			//!< 所持数
	public bool				isClosed;
	public int				fever;			//!< フィーバー最中(ニコ動特攻用)

	/// <summary>
	/// True for five kinds: character, chara_rf, weapon_rf, weapon_ev and chara_lb; every other
	/// kind, item included, is not a card.
	/// </summary>
	public bool isCardType { get { if( type == TreasureKind.character || type == TreasureKind.chara_rf || type == TreasureKind.weapon_rf || type == TreasureKind.weapon_ev || type == TreasureKind.chara_lb ) { return true; } return false; } }
	/// <summary>
	/// Only item entries with id 900000 or above count; the same id under another kind is not a
	/// fragment.
	/// </summary>
	public bool isFragment { get { if( type == TreasureKind.item && id >= 900000 ) { return true; } return false; } }
}

// 敵の情報
public class EnemyInfo
{
	public int				eneid;			//!< 敵のID
	public int				wait;			//!< 出現ディレイ(フレーム)
	public int				px;				//!< X座標
	public int				pz;				//!< Z座標
	public int				advent;			//!< 出現法
	public int				hp;
	public int				attack;
	public int				hpCrnt;
	public int				hpMax;
	public int				enemyIdx;
	public TreasureType		treasure;
	public int[]			mana;
	public int				generateIdx;
	public bool				warningInfo;	// WarningInfoの登録が成功しているときはtrue
};

// 敵の出現パターン
public class EnesetList
{
	public int			seq;				//!< ウェーブの順番
	public bool			boss;				//!< ボス戦
	public EnemyInfo[]	enemy;				//!< 出現パターン
}

// キャラのレベルアップリザルト情報
public class CharaLvInfo
{
	public int	lv;
	public int	maxlv;
	public int	atk;
	public int	hp;
	public float expRate;
	public int weaponid;
	public int weaponlv;

	public int attackOpt;
	public int criticalOpt;
	public int guardOpt;
}

// キャラリザルト情報
public class CharaResultInfo
{
	public CharaLvInfo	prev;
	public CharaLvInfo	now;
	public int		expToNext;
	public int		successMode;
	public UnityEngine.Texture	charaTex;
	public int		charaID;
	public long		cardIdx;
	public QuestDigest		newOpenedQuest;

	/// <summary>
	/// Fills prev and now from two snapshots of the same card; cardNow must not be null, while a
	/// null cardPrev makes prev a copy of now with an empty exp bar.
	/// </summary>
	public void Create( CardInfo cardPrev, CardInfo cardNow )
	{
		charaID = cardNow.ID;
		cardIdx = cardNow.idx;
		newOpenedQuest = null;

		// 「作る前」
		prev = new CharaLvInfo();
		if ( cardPrev == null ) { // 前のカード情報がないのでコストオーバーで作成したと判断する
			prev.lv = cardNow.lv;		// 「作る後」と同じ
			prev.maxlv = cardNow.maxlv_now;
			prev.atk = cardNow.ATK;
			prev.hp = cardNow.HP;
			prev.weaponid = cardNow.weaponid;
			prev.weaponlv = cardNow.weaponlv;

			prev.attackOpt = cardNow.weaponAttack;
			prev.criticalOpt = cardNow.weaponCritical;
			prev.guardOpt = cardNow.weaponGuard;

			prev.expRate = 0.0f;
		} else {
			prev.lv = cardPrev.lv;	// Lv
			prev.maxlv = cardPrev.maxlv_now;
			prev.atk = cardPrev.ATK;	// ATK
			prev.hp = cardPrev.HP;		// HP
			prev.weaponid = cardPrev.weaponid;
			prev.weaponlv = cardPrev.weaponlv;

			prev.attackOpt = cardPrev.weaponAttack;
			prev.criticalOpt = cardPrev.weaponCritical;
			prev.guardOpt = cardPrev.weaponGuard;

			// Share of the exp bar filled, clamped to 1 and forced to 0 when next_exp is 0 so
			// nothing divides by zero; for example disp_exp 30 and next_exp 120 give 0.25.
			prev.expRate = cardPrev.next_exp == 0 ? 0.0f : (float)cardPrev.disp_exp / cardPrev.next_exp;
			if ( prev.expRate > 1.0f ) prev.expRate = 1.0f;
		}

		// 「作った後」
		now = new CharaLvInfo();
		now.lv = cardNow.lv;		// Lv
		now.maxlv = cardNow.maxlv_now;
		now.atk = cardNow.ATK;		// ATK
		now.hp = cardNow.HP;		// HP
		now.weaponid = cardNow.weaponid;
		now.weaponlv = cardNow.weaponlv;

		now.attackOpt = cardNow.weaponAttack;
		now.criticalOpt = cardNow.weaponCritical;
		now.guardOpt = cardNow.weaponGuard;

		now.expRate = cardNow.next_exp == 0 ? 0.0f : (float)cardNow.disp_exp / cardNow.next_exp;
		if ( now.expRate > 1.0f ) now.expRate = 1.0f;

		// Uses exp rather than disp_exp, so it can differ from what expRate shows; it is not
		// clamped and is negative whenever exp exceeds next_exp.
		expToNext = cardNow.next_exp - cardNow.exp;	// 最大レベルまでの所要経験値
	}
}

// プレイヤーリザルト
public class PlayerResultInfo
{
	public int exp;			// 取得経験値の値
	public int lv;			// レベルアップ後レベル
	public int money;		// 現在所持金
}

//戦場ボーナス
public class BattleResultBonus
{
	public bool t; //!< 刻にボーナス
	public bool d; //!< 曲にボーナス
	public bool s; //!< 器にボーナス
}

//獲得報酬類
public class daBattleEarning
{
	public int exp;						//!< 獲得経験値
	public int chara_exp;				//!< カード移動が発生した場合に渡す経験値
	public int gold;					//!< 獲得ゴールド
	public int bonus_gold;				//!< 戦場ボーナス由来のゴールド数
	public BattleResultBonus bonus;		//!< 戦場ボーナス
	public int prevLv;					//!< バトル前のプレイヤーレベル
	public int nowLv;					//!< バトル後のプレイヤーレベル
	public float prevExpRate;			//!< バトル前のプレイヤー経験値で、次のレベルまで
	public float nowExpRate;			//!< バトル後のプレイヤー経験値で次のレベルまで
	public int expToNext;				//!< プレイヤー最大レベルまでの所要経験値
	public int prevMoney;				//!< バトル前に所持していたゴールド
	public int nowMoney;				//!< 現在することしているゴールド
	public int prevPts;					//!< バトル前に所持していたポイント(未使用)
	public int nowPts;					//!< 現在所持しているポイント(未使用)
	public int prevCost;				//!< バトル前に所持していたコスト
	public int nowCost;					//!< 現在所持しているコスト
	public int prevFriendMax;			//!< バトル前の所持可能フレンド最大数
	public int nowFriendMax;			//!< 現在所持可能な最大フレンド数
	public int prevStamina;				//!< バトル前のスタミナ
	public int nowStamina;				//!< 現在のスタミナ
	public int recoverAP;				//!< リカバーしたAP

	//!< バトルで使用したカードの内、経験値が渡されているもの
	public CharaResultInfo[]	chara;

	//!< 敵を倒して得た品ぞろえ
	public ItemDetail[]			treasure;

	//!< カードを獲得した場合に登録されるカード
	public CardInfo[]			card;
}

//バトル前の状態を保存しておく為のクラス
public class daBattleCondition
{
	/// <summary>
	/// Party card indexes, each wrapped, which daBattleCondition_.ToObject clears and refills.
	/// Among the defaults below, attack and drop start at 0 and the other multipliers at 1.
	/// </summary>
	public List<MemShuffle.ParamS_long> idx = new List<MemShuffle.ParamS_long>(0);

	MemShuffle.ParamS_float _attack = new MemShuffle.ParamS_float(0f);
	public float attack
	{
		get { return _attack.Value; }
		set { _attack.Value = value; }
	}

	MemShuffle.ParamS_float _defphysics = new MemShuffle.ParamS_float(1f);
	public float defphysics
	{
		get { return _defphysics.Value; }
		set { _defphysics.Value = value; }
	}

	MemShuffle.ParamS_float _defmagic = new MemShuffle.ParamS_float(1f);
	public float defmagic
	{
		get { return _defmagic.Value; }
		set { _defmagic.Value = value; }
	}

	MemShuffle.ParamS_float _critical = new MemShuffle.ParamS_float(1f);
	public float critical
	{
		get { return _critical.Value; }
		set { _critical.Value = value; }
	}

	MemShuffle.ParamS_float _movspeed = new MemShuffle.ParamS_float(1f);
	public float movspeed
	{
		get { return _movspeed.Value; }
		set { _movspeed.Value = value; }
	}

	MemShuffle.ParamS_float _drop = new MemShuffle.ParamS_float(0f);
	public float drop
	{
		get { return _drop.Value; }
		set { _drop.Value = value; }
	}

	MemShuffle.ParamS_float _hp = new MemShuffle.ParamS_float(1f);
	public float hp
	{
		get { return _hp.Value; }
		set { _hp.Value = value; }
	}
}
public class daBattleCondition_
{
	public long[] idx;		// 現在編成Index
	public float attack;
	public float defphysics;
	public float defmagic;
	public float critical;
	public float movspeed;
	public float drop;
	public float hp;

	/// <summary>
	/// Copies the plain fields into obj, replacing obj.idx entirely rather than merging; idx must
	/// be non-null here, because foreach over a null array throws NullReferenceException.
	/// </summary>
	public void ToObject( daBattleCondition obj )
	{
		obj.idx.Clear();
		foreach( long temp in idx ) {
			MemShuffle.ParamS_long parameter = new MemShuffle.ParamS_long();
			parameter.Value = temp;
			obj.idx.Add( parameter );
		}
		obj.attack = attack;
		obj.defphysics = defphysics;
		obj.defmagic = defmagic;
		obj.critical = critical;
		obj.movspeed = movspeed;
		obj.drop = drop;
		obj.hp = hp;
	}
}

//バトルルール
public class daBattleRule {
	public int timelimit;
	public float atk_up;
	public float strength;
	public bool p_help;
}

// バトル管理クラス
public class daBattle
{
	/// <summary>
	/// Kept in a MemShuffle.ParamS_int and read and written only through raidDamage; start resets
	/// it to 0.
	/// </summary>
	MemShuffle.ParamS_int _raidDamage = new MemShuffle.ParamS_int( 0 );							// バトル後送信するダメージ数

	public int stamina;												// 現在のスタミナ
	public int id;													// バトルID *
	public int bg;
	public int bgm;
	public daDrama drama;											//!< バトル中に再生されるドラマ
	public EnesetList[] eneset;
	public FriendInfo[] helperMaster;
	public FriendInfo[] helper;
	public FriendInfo selectedHelper;
	public int helperValidTime;										//!< フレンドの助っ人が有効になる数（秒）
	public daBattleEarning earning;									//!< バトル終了報酬
	public daBattleRule rule;
	public int partyIdx;											//!< 使用する編成index
	public int tryCount;
	public int waveMax;												//<! 最大wave数
	public daBattleCondition condition;								//!< バトルコンディション

	/// <summary>
	/// Caps used by updateHelperList: at most 15 friends and 5 non-friends end up in helper.
	/// </summary>
	int		FriendUseMax = 15;
	int		OtherUseMax = 5;
	private BattleMode				lastMode;

	// 敵が所持していたアイテム名
	public List<int>				treasureOwnerIndex;

	/// <summary>
	/// Read only by setBackgroundByDramaBG, which scans column 0 for a match and copies column 1
	/// into bg.
	/// </summary>
	int[,] bgArray = new int[,]{	// [][0]は招福のバトル背景 [][1]は実際に配置されているカードの背景
		{16,9},
		{17,1},
		{18,1},
		{19,1},
		{20,6},
		{21,4},
		{22,2},
		{23,1},
		{24,12},
		{25,9},
		{26,1},
		{27,2},
		{28,2},
		{29,8},
		{30,7},
		{31,6},
		{32,5},
		{33,13},
		{35,13},
		{36,12},
		{37,4},
		{39,3}
	};

	//個人レイドに対するダメージ保持＆アクセサ
	public int raidDamage
	{
		get { return _raidDamage.Value; }
		set { _raidDamage.Value = value; }
	}

	//スーパー武具の効果があるかどうかを調べて返す
	public float raidAttackUp
	{
		// Returns rule.atk_up only when DataManager.raid.useSuperSoul is true and the current game
		// info value still equals the one stored in rule, as an exact float match; any mismatch
		// falls back to 1.0, no boost. rule must be set before this is read.
		get {

			// 何か致命的な問題でスーパー武具の使用不可が判明した場合に、その前からクエストに持って行ってた場合を防ぐため
			if ( DataManager.raid.useSuperSoul && DataManager.gameinfo.raid.atk_up == rule.atk_up )
			{
				return rule.atk_up;
			}

			return 1.0f;
		}		
	}

	/// <summary>
	/// Maps helper uid to the server time of its last use; filled by Load, updated by useHelper and
	/// pruned by updateHelperList.
	/// </summary>
	private Dictionary<int,int> _HelperUseTime = null;

	public daBattle()
	{
		Load();
	}

	/// <summary>
	/// Writes the cooldown table as gzip-compressed JSON to helper.data3 in the documents folder;
	/// any exception is only logged, so callers never see a failed save.
	/// </summary>
	public void Save()
	{
		try
		{
			string data = MiniJSON.Json.Serialize(_HelperUseTime);
			string path = FileLoader.GetDocumentsPath() + "/" + "helper.data3";

			byte[] compressdData = Ionic.Zlib.GZipStream.CompressString(data);

			NativePlugin.WriteBinary(path, compressdData);
		}
		catch(System.Exception e)
		{
			DebugUtils.LogError("daBattle.Save() Exception: " + e.ToString());
		}
	}

	/// <summary>
	/// Rebuilds _HelperUseTime from helper.data3; a missing file, unreadable bytes, failed
	/// decompression or JSON that is not an object all leave the table empty.
	/// </summary>
	private void Load()
	{
		string path = FileLoader.GetDocumentsPath() + "/" + "helper.data3";
		_HelperUseTime = new Dictionary<int, int>();

		if ( !File.Exists( path ) )
		{
			//ファイルなかったら何もしない。
			return;
		}

		byte[] bytes = NativePlugin.ReadBinary( path );
		if ( bytes == null )
		{
			//ファイルがなかったら何もしない。
			DebugUtils.LogError("daBattle.Load() file load error. " + path);
			return;
		}

		string data = null;
		try
		{
			data = Ionic.Zlib.GZipStream.UncompressString(bytes);
			if(data == null)
			{
				DebugUtils.LogError("daBattle.Load() error Ionic.Zlib.GZipStream.UncompressString(). " + path);
				return;			
			}
		}
		catch(System.Exception e)
		{
			DebugUtils.LogError("daBattle.Load()Exception: " + e.ToString());
			return;			
		}

		object deserializedData = MiniJSON.Json.Deserialize(data);
		// The saved table must be a JSON object; its keys come back as strings, so each key and
		// value is parsed to int below.
		Dictionary<string, object> dic = deserializedData as Dictionary<string, object>;
		if(deserializedData == null || dic == null)
		{
			DebugUtils.LogError("daBattle.Load() data is null. data:"+deserializedData+ "dic:" + dic);
			return;						
		}

		bool isFailed = false;
		System.Exception desializeException = null;
		foreach(var item in dic)
		{	
			if(item.Key == null || item.Value == null)
			{
				DebugUtils.LogError("daBattle.Load() value is null. item.Key:"+item.Key+ " item.Value:" + item.Value);
				isFailed = true;
				break;	
			}
			int key = 0;
			int val = 0;
			try
			{
				// The value is parsed through ToString because MiniJSON hands numbers back as long
				// or double; a stored value such as 12.5 fails here with FormatException.
				key = int.Parse(item.Key);
				val = int.Parse(item.Value.ToString());
			}
			catch(System.FormatException e)
			{
				desializeException = e;
				DebugUtils.LogError("daBattle.Load() FormatExceptionl. item.Key:"+item.Key+ " item.Value:" + item.Value.ToString());
				isFailed = true;
				break;
			}
			catch(System.OverflowException e)
			{
				desializeException = e;
				isFailed = true;
				DebugUtils.LogError("daBattle.Load() OverflowException. item.Key:"+item.Key+ " item.Value:" + item.Value.ToString());
				break;
			}
			// Add throws ArgumentException if two keys parse to the same int, such as "1" and
			// "01".
			_HelperUseTime.Add(key, val);
		}
		if(isFailed == true)
		{
			DebugUtils.LogError("daBattle.Load() load error." + path);
			if(desializeException != null)
			{
				DebugUtils.LogError("daBattle.Load() load error Exception. \"" + desializeException.ToString() + "\"");
			}
			// One bad entry discards every entry already read, so the loaded table is all or
			// nothing.
			_HelperUseTime = new Dictionary<int, int>();
		}
	}

	/// <summary>
	/// Drops the per-battle drama, helper and enemy data, then reloads the cooldown table from
	/// disk, which discards removals made by updateHelperList since the last Save.
	/// </summary>
	public void ClearProgress()
	{
		drama = null;
		helper = null;
		helperMaster = null;
		eneset = null;
		helperValidTime = 0;
		Load();
	}

	public int HelperMinimum
	{
		get { return 1; }
	}
	/// <summary>
	/// Stamps uid with the current server time, clears the cached helper array and saves at once,
	/// so the cooldown survives a restart.
	/// </summary>
	public void useHelper( int uid )
	{
		int currentTime = DataManager.getServerTime();
		if ( _HelperUseTime.ContainsKey( uid ) ) {
			_HelperUseTime[uid] = currentTime;
		} else {
			_HelperUseTime.Add( uid, currentTime );
		}
		helper = null;
		Save();
	}

	/// <summary>
	/// Builds helper from shuffled copies of the user's friends and of helperMaster, skipping
	/// anyone still in cooldown; friends are checked against config.friend_recycle and other
	/// players against config.helper_recycle. Expired cooldown entries are removed from the table
	/// as a side effect, but Save is not called here.
	/// </summary>
	public void updateHelperList()
	{
		List<FriendInfo> newHelper = new List<FriendInfo>();

		int friendCount = 0;
		int otherCount = 0;

		// まずはフレンド　シャッフル済みのリストを渡して数を制限されていない分は入れる
		FriendInfo[] shuffledFriends = ( FriendInfo[] )DataManager.user.friendList.Clone();
		new System.Random().Shuffle( shuffledFriends );

		foreach ( FriendInfo info in shuffledFriends )
		{
			DebugUtils.Assert( info.isFriend, "info.isFriend is not set" );

			if ( friendCount >= FriendUseMax )
			{
				break;
			}
			bool isInTime = false;
			bool isNeedClear = false;
			if ( _HelperUseTime.ContainsKey( info.uid ) )
			{
				isInTime = DataManager.getServerTime() - _HelperUseTime[info.uid] < DataManager.config.friend_recycle;
				// A friend whose lasttime is newer than the stored use time is taken out of
				// cooldown even if still inside friend_recycle.
				isNeedClear = ( _HelperUseTime[info.uid] < info.lasttime );
				if ( !isInTime || isNeedClear )
				{
					_HelperUseTime.Remove( info.uid );
				}
			}
			if ( friendCount < FriendUseMax )
			{
				if ( !isInTime || isNeedClear )
				{
					newHelper.Insert( friendCount, info );
					friendCount ++;
				}
			}
		}

		// 次はフレンド以外

		shuffledFriends = ( FriendInfo[] )DataManager.battle.helperMaster.Clone();
		new System.Random().Shuffle( shuffledFriends );

		// The loop runs at most twice: a first pass that honors helper_recycle and, only when that
		// pass and the friend pass found nobody, a second pass that ignores cooldown entirely.
		bool isFirstTry = true;
		do {
			foreach ( FriendInfo info in shuffledFriends )
			{
				if ( otherCount >= OtherUseMax )
				{
					break;
				}
				// Friends were handled above, and the player's own uid is never offered as a
				// helper.
				if ( DataManager.user.isFriend( info.uid ) )
				{
					continue;
				}
				if ( info.uid == DataManager.session.uid )
				{
					continue;
				}
				bool isInTime = false;
				if ( isFirstTry && _HelperUseTime.ContainsKey( info.uid ) )
				{
					isInTime = DataManager.getServerTime() - _HelperUseTime[info.uid] < DataManager.config.helper_recycle;
					if ( !isInTime )
					{
						_HelperUseTime.Remove( info.uid );
					}
				}
				if ( otherCount < OtherUseMax )
				{
					if ( !isInTime )
					{
						newHelper.Add( info );
						otherCount ++;
					}
				}
			}

			// Example: with no friends and all five candidates in cooldown the total is 0, so
			// their non-friend entries are removed and the loop repeats; if the second pass still
			// finds nobody, as with an empty helperMaster, helper ends up empty.
			if ( friendCount + otherCount == 0 )
			{
				if ( !isFirstTry )
				{
					break;
				}
				// 全員クールタイム中だった場合はフレンド以外だけ特別に全員リセットして再試行
				foreach ( FriendInfo info in shuffledFriends )
				{
					if ( _HelperUseTime.ContainsKey( info.uid ) )
					{
						if ( !DataManager.user.isFriend( info.uid ) )
						{
							_HelperUseTime.Remove( info.uid );
						}
					}
				}
			}
			isFirstTry = false;
		} while ( friendCount + otherCount == 0 );

		// おまけ　リストを整列　フレンドを上に、後は古いものから使用してもらえるように
		newHelper.Sort( delegate( FriendInfo a, FriendInfo b ) {
			if ( a.isFriend && !b.isFriend ) {
				return ( -1 );
			}
			if ( !a.isFriend && b.isFriend ) {
				return ( 1 );
			}
			return ( b.lasttime - a.lasttime );
		} );

		helper = newHelper.ToArray();

	}

	/// <summary>
	/// Returns -1 when rule is null or its timelimit is not positive.
	/// </summary>
	public int timeLimit
	{
		get { return ( rule != null && rule.timelimit > 0 ) ? rule.timelimit : -1; }
	}

	/// <summary>
	/// Call when a battle begins: records the mode read back by getBattleMode and gives the battle
	/// a fresh raidDamage and treasureOwnerIndex.
	/// </summary>
	public void start( BattleMode mode )
	{
		lastMode = mode;
		//バトルがスタートしたら0に戻しておく。
		raidDamage = 0;
		treasureOwnerIndex = new List<int>();
	}

	public BattleMode getBattleMode()
	{
		return( lastMode );
	}

	public bool hasDrama
	{
		get { return ( drama != null && drama.isExecutable() ); }
	}

	public bool hasOpeningDrama
	{
		// Both the opening and ending checks require hasDrama and a non-null charaList, so a drama
		// that is not executable has neither.
		get { return ( hasDrama && drama.charaList != null && drama.opening != null ); }
	}

	public bool hasEndingDrama
	{
		get { return ( hasDrama && drama.charaList != null && drama.ending != null ); }
	}

	/// <summary>
	/// Works only while bg is -1, so a background already set is kept. Example: bgID 20 matches a
	/// row and sets bg to 6, while an id not found in column 0 sets bg to 10.
	/// </summary>
	public void setBackgroundByDramaBG( int bgID )
	{
		if( bg != -1 ) return;

		int length = bgArray.GetLength(0);
		for( int i = 0; i < length; ++i )
		{
			if( bgID == bgArray[i,0])
			{
				bg = bgArray[i,1];
				return;
			}
		}

		bg = 10;
	}
}
