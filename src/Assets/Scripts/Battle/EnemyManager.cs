/*
 * Runs the enemy waves of a battle as a singleton MonoBehaviour. StartGenerate resets per-enemy
 * data and enters Battle mode; Update then moves to the next wave once no enemies remain, waits
 * for pending asset loads, shows the wave bonus and wave info panels, and switches to Generate. In
 * Generate mode FixedUpdate calls GenerateEnemy every step, which spawns the wave's enemies one at
 * a time on their wait timers and raises lane warning icons ahead of them. When a wave has fully
 * emitted, the mode returns to Battle, or to Empty after the last wave, and a 30-second berserk
 * countdown starts. For battles of 20 or more waves, RequestAssetBundle builds load and release
 * lists per block of ten waves, which waveLoadRelease applies as waves advance and
 * releaseAssetBundle undoes at the end.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// 敵管理
/// </summary>
public class EnemyManager : MonoBehaviour
{
	#region behavior
	static private readonly string _defaultEnemyTbl = "Assets/Resources/Data/EnemyTableDefault.json";

	//-------------------------------
	[Serializable]
	public class sWarningWork
	{
		/// <summary>
		/// Battle time at which this warning expires; Update only acts on values above zero and
		/// sets it to -1 once handled.
		/// </summary>
		public float _time;				// 表示する時間
		/// <summary>
		/// Chooses how Update ends the warning: when set, the "enemy_sign" animation is frozen at
		/// 0.5 seconds; when clear, the object is deactivated.
		/// </summary>
		public bool _flag;				// 初回か否か？
		public GameObject _obj;
	};

	public GameObject[] _warningObj;						// 警告表示オブジェクト
	/// <summary>
	/// Ground lanes use the first groundDepth slots, indexed by pz; sky (parachute) cells follow,
	/// indexed by groundDepth + px + pz * groundWidth. With a depth of 3 and a width of 5 the array
	/// has 18 slots, and px 2, pz 1 maps to slot 10.
	/// </summary>
	public sWarningWork[] _warningWork = new sWarningWork[GroundManager.groundDepth + GroundManager.groundDepth * GroundManager.groundWidth];


	/// <summary>
	/// Holds the raid HP recorded by StartGenerate; SetRaidHp measures damage against it.
	/// </summary>
	MemShuffle.ParamS_int _raidHP = new MemShuffle.ParamS_int(0);

	/// <summary>
	/// When set, the WaveBonus step ends at once, and FixedUpdate applies _enemyStoredCommand when
	/// the wave finishes emitting and then clears this flag.
	/// </summary>
	public bool spawnImmediately {
		get { return _spawnImmediately; }
		set { _spawnImmediately = value; }
	}
	public string EnemyStoredCommand {
		get { return _enemyStoredCommand; }
		set { _enemyStoredCommand = value; }
	}

	/// <summary>
	/// 現在のwave数を返す
	/// </summary>
	/// <returns></returns>
	public int GetCurrentWave() {
		// Zero-based wave index; it is -1 until the first wave starts, because Update increments
		// it before each wave.
		return _nNowWave;
	}

	public int GetMaxWave() {
		EnesetList[] enemyList = BattleDataManager.GetEnemyList();

		// A missing enemy list counts as zero waves.
		return ((enemyList != null) ? enemyList.Length : 0);
	}



	static private EnemyManager _mgr = null;

	/// <summary>
	/// Returns the instance registered in Awake, or null after OnDestroy.
	/// </summary>
	public static EnemyManager Get() {
		return _mgr;
	}

	//--------------------------
	/// <summary>
	/// 動作モード
	/// </summary>
	enum eMode {
		Standby = 0,	// 待機

		// 戦闘モード
		Generate,		// 発生中
		Battle,			// 戦闘中
		WaitLoad,		// ロード待ち
		InitSlot,		// スロット初期化
		WaveBonus,		// ウェーブボーナスの表示

		// 終了
		Empty,			// 誰もいない
	};

	/// <summary>
	/// Generate hands over to Battle or Empty from FixedUpdate; Battle, WaitLoad, InitSlot and
	/// WaveBonus advance in Update; Standby is set by ExecEnemyWait and stops both spawning and
	/// wave advance.
	/// </summary>
	private eMode _mode;			// 動作モード
	/// <summary>
	/// Battle time of the last spawn, also reset when a wave starts; each enemy's wait is measured
	/// from this value, so waits are relative to the previous enemy.
	/// </summary>
	private float _lastEmitTime;      // 最後に敵が出現した時間
	/// <summary>
	/// Counts down in Update while unpaused; on reaching zero every listed enemy turns berserk.
	/// Zero means the countdown is off.
	/// </summary>
	private float _berserkTime;		// 狂戦士モードタイマー

	private int _idxEnemy;			// 敵の通し番号
	private int _nNowWave;			// 今のwave
	/// <summary>
	/// Index within the current wave of the next enemy to emit; GenerateEnemy emits at most one per
	/// call.
	/// </summary>
	private int _nNowEnemy;			// 現在のEnemy
	private bool _onBossMode;		// ボスモード
	/// <summary>
	/// Accumulated only in Empty mode while unpaused and enemies remain.
	/// </summary>
	private float _lossTime;		// 経過時間

	bool _skipWaveBonus;			// ウェーブボーナスをスキップするか？
	bool _pauseWaveBonus;           // ウェーブボーナスを停止する
	/// <summary>
	/// Set by ContinueEnemy so the next GenerateEnemy call re-shows hidden enemies that do not
	/// belong to the wave set.
	/// </summary>
	bool _bContinueGenerate;		// コンティニュー後の状態の生成

	public PanelWaveBonus _waveBonus;	// WaveBonusのパネル
	private PanelWaveInfo _waveInfo;	// WaveInfoのパネル

	/// <summary>
	/// Highest wave whose load and release lists have been applied; -1 before RequestAssetBundle,
	/// and set to the array length once everything is released so a second release does nothing.
	/// </summary>
	private int _nLastLoadWave = -1;

	/// <summary>
	/// Indexed by wave; with 20 or more waves only the multiples of 10 hold entries and the other
	/// lists stay empty. Both arrays stay null for shorter battles.
	/// </summary>
	List<CharacterFactory.cLoadRequestData>[] _listLoadAsset;
	List<CharacterFactory.cLoadRequestData>[] _listReleaseAsset;

	private GameObject _objPanelWaveBonusPrefab;
	private GameObject _objPanelWaveInfoPrefab;
	private GameObject _objPanelWaveBonusEffectPrefab;

	private Transform _enemy_group;			// すべてのEnemyを束ねるグループ
	BattleManager _battleManager;			// バトルマネージャ

	bool _spawnImmediately;
	string _enemyStoredCommand;

	public int GetEnemyIndex() {
		// Returns the current index and then advances it, so each caller gets a distinct value.
		return _idxEnemy++;
	}

	public float LastEmitTime {
		get { return _lastEmitTime; }
	}

	/// <summary>
	/// Builds an enemy from a character ID outside the wave data, parents it to the enemy group and
	/// registers it with the battle manager. It returns null for an ID of zero or below, or one
	/// without character data, and takes the next enemy index.
	/// </summary>
	public CharaBehavior GenerateSummonEnemy( int cid ) {

		if( cid <= 0 )
		{
			// 有効ではないIDの場合は何もしない
			return(null);
		}
		charaParameter param = DataManager.chara.get( cid );
		if( param == null )
		{
			return(null);
		}

		// 敵を作る
		BattleParam bparam = new BattleParam();

		bparam.CreateByID( cid, true );
		bparam.PostCharaCreate();

		GameObject clone = CharacterFactory.CreateCharacterByParam( eCharaType.ENEMY, bparam, "Summon", -1, 1 );

		clone.transform.parent = _enemy_group;

		CharaBehavior charaBehavior = clone.GetComponent<CharaBehavior>();

		// ビヘイビアを作る
		charaBehavior._index = _idxEnemy;
		// Summoned enemies walk to grid cell (0, 1) rather than to a position from the wave data.
		charaBehavior.RequestMoveTarget( GroundManager.GetPos( 0, 1 ) );

		bparam.myCharaBehavior = charaBehavior;

		_idxEnemy++;

		_battleManager.addCharaBehavior( charaBehavior );

		return(charaBehavior);
	}

	/// <summary>
	/// Makes every enemy in the member list visible, hides its status gauge, clears its status and
	/// switches it to the run-away behavior.
	/// </summary>
	public void ExecRunAway() {
		List<CharaBehavior> list = _battleManager.GetMemberList( eCharaType.ENEMY, true, false, true, false );
		list.ForEach( delegate ( CharaBehavior chr ) {
			chr.SetVisible( true );
			chr._statusGage.SetActive( false );		// ステータスゲージを表示非表示
			chr._charaStatus.ResetStatus();
			chr.SetExBehaviorMode( eBehaviorMode.exRunAway );
		} );
	}

	/// <summary>
	/// Sets the wait request and x limit on each listed enemy; enabling also puts the manager in
	/// Standby so no further enemies spawn until it is called with false, which resumes Generate.
	/// </summary>
	public void ExecEnemyWait( bool enable, float xLimit ) {
		List<CharaBehavior> list = _battleManager.GetMemberList( eCharaType.ENEMY, true, false, true, false );
		list.ForEach( delegate ( CharaBehavior chr ) {
			chr._isWaitReq = enable;
			chr._waitXLimit = xLimit;
		} );

		_mode = enable ? eMode.Standby : eMode.Generate;
	}
	//--------------------

	/// <summary>
	/// 数値を最大HPからいくつ減らしているかを設定する
	/// </summary>
	/// <param name="hp"></param>
	public void SetRaidHp( int hp ) {
		// Example: a recorded raid HP of 5000 and an hp of 3200 give a raid damage of 1800.
		DataManager.battle.raidDamage = _raidHP.Value - hp;
	}

	public float GetLossTimeAverage() {
		if( _nNowWave > 0 ) {
			// Divides by the zero-based wave index, so 12 seconds at _nNowWave 3 averages to 4;
			// with no waves started the raw total is returned.
			return _lossTime / _nNowWave;
		}

		return _lossTime;
	}

	/// <summary>
	/// ウェーブボーナスをスキップするかのフラグを設定する
	/// </summary>
	/// <param name="flag"></param>
	public void SetSkipWaveBonus( bool flag ) {
		_skipWaveBonus = flag;
	}

	public void SetPauseWaveBonus( bool flag ) {
		_pauseWaveBonus = flag;
	}

	public void Awake() {
		// Only the first instance registers itself; OnDestroy clears the registration.
		if( _mgr == null ) {
			_mgr = this;
		}
		_mode = eMode.Standby;

		_idxEnemy = 0;
		_nNowWave = -1;
		_nNowEnemy = 0;
		_onBossMode = false;
		_raidHP.Value = 0;
		_lossTime = 0.0f;
		_skipWaveBonus = false;
		_pauseWaveBonus = false;
		_bContinueGenerate = false;

		_objPanelWaveBonusPrefab = null;
		_objPanelWaveInfoPrefab = null;
		_objPanelWaveBonusEffectPrefab = null;

		_spawnImmediately = false;
		_enemyStoredCommand = null;
	}

	public void Start() {
		// Reset again here as well as in Awake.
		_nNowWave = -1;

		// 戦闘マネージャ
		_battleManager = BattleManager.Get();

		// 敵のグループを用意
		_enemy_group = _battleManager.Group_Enemy;	// すべてのオブジェクトをまとめるGroupObject

		// Prefabs cached for InitSlot, which instantiates the wave bonus, its slot effect and the
		// wave info panel every wave.
		_objPanelWaveBonusPrefab = Resources.Load( "2D/Prefab/Battle/Panel_WaveBonus" ) as GameObject;
		_objPanelWaveInfoPrefab = Resources.Load( "2D/Prefab/Battle/Panel_WaveInfo" ) as GameObject;
		_objPanelWaveBonusEffectPrefab = Resources.Load( "2D/Prefab/Battle/GUI_Effect_02_slot" ) as GameObject;
	}

	public void OnDestroy() {
		_mgr = null;

		_objPanelWaveBonusPrefab = null;
		_objPanelWaveInfoPrefab = null;
		_objPanelWaveBonusEffectPrefab = null;

		_battleManager = null;

		_enemy_group = null;

		_listLoadAsset = null;
		_listReleaseAsset = null;
	}

	/// <summary>
	/// Prepares enemy assets for the battle. Under 20 waves, every enemy character is loaded at
	/// once. Otherwise enemies are grouped into blocks of ten waves, and each block gets a load
	/// list of assets new to it and a release list of assets from the previous block it no longer
	/// uses; assets the player characters already load are left out. Only block 0 is requested
	/// here, and later blocks are applied by waveLoadRelease.
	/// </summary>
	public void RequestAssetBundle( List<CharacterFactory.cLoadRequestData> listPlayerCharaAsset )
	{
		daCharacter _dataChara = DataManager.chara;
		daSkill _dataSkill = DataManager.skill;

		EnesetList[] enemyList = BattleDataManager.GetEnemyList();
		int ene_len = enemyList.Length;

		// まずはボスの有無を確認して、ボスなら先に呼び出すようにする。
		// これはデータが大雑把な書き方しかできないので、そこらへんのケアはこっちでやっておく。
		if( ene_len > 0 && enemyList[0].boss ) {
			_onBossMode = true;
		}

		_listLoadAsset = null;
		_listReleaseAsset = null;
		_nLastLoadWave = -1;

		// ウェーブ数が多くなって来ると処理がかなり多くなってしまうので
		// そういう場合は、ウェーブ単位でセットを制限するようにする。
		// ロード制限ありにすると、直接でてくる分しかロードしない。

		if( ene_len < 20 ) {
			// Short battles pass false for the load limit and keep no per-wave lists, so
			// waveLoadRelease and releaseAssetBundle have nothing to do.
			List<int> skill_request = new List<int>();
			foreach( EnesetList eneset in enemyList )
			{
				foreach( EnemyInfo enInfo in eneset.enemy ) {
					charaParameter enparam = _dataChara.get( enInfo.eneid );
					CharacterFactory.LoadCharacter( enparam, -1, false, eCharaType.ENEMY, false, ref skill_request );
				}
			}
			return;
		}

		// The player list must be sorted by full path, because findFromList searches it by binary
		// search.
		listPlayerCharaAsset.Sort( delegate ( CharacterFactory.cLoadRequestData x, CharacterFactory.cLoadRequestData y ) {
			return x._fullPath.CompareTo( y._fullPath );
		} );

		// Iterates backwards so RemoveAt does not shift entries still to be visited.
		for( int i = listPlayerCharaAsset.Count - 1; i >= 0; --i )
		{
			// NULL情報や不要な情報は消す
			CharacterFactory.cLoadRequestData data = listPlayerCharaAsset[i];
			if( data == null || data._fullPath.Length <= 0 ) {
				listPlayerCharaAsset.RemoveAt( i );
				continue;
			}
		}

		// After sorting, duplicates sit next to each other, so comparing each entry with its
		// predecessor removes all repeats.
		for( int j = listPlayerCharaAsset.Count - 1; j > 0; --j ) {
			CharacterFactory.cLoadRequestData dataA = listPlayerCharaAsset[j];
			CharacterFactory.cLoadRequestData dataB = listPlayerCharaAsset[j - 1];

			if( dataA._fullPath.CompareTo( dataB._fullPath ) == 0 ) {
				listPlayerCharaAsset.RemoveAt( j );
			}
		}

		bool limit_type = true;			// 限定のキャラロードオンオフ
		const int wave_max = 10;		// 1区分の最大Wave数
		int wave_cnt = 0;			// ウェーブ計数
		// Only indices that are multiples of wave_max receive entries; the other lists stay null.
		List<CharacterFactory.cLoadRequestData>[] dataRequest = new List<CharacterFactory.cLoadRequestData>[ene_len];

		// ●●指定wave毎のデータ取得

		int slot_per_wave = 0;
		int hit_wave = -1;
		_listLoadAsset = new List<CharacterFactory.cLoadRequestData>[ene_len];
		_listReleaseAsset = new List<CharacterFactory.cLoadRequestData>[ene_len];

		int eneset_count = 0;
		List<int> skill_request2 = new List<int>();
		foreach( EnesetList eneset in enemyList ) {
			dataRequest[eneset_count] = new List<CharacterFactory.cLoadRequestData>();
			_listLoadAsset[eneset_count] = new List<CharacterFactory.cLoadRequestData>();
			_listReleaseAsset[eneset_count] = new List<CharacterFactory.cLoadRequestData>();

			foreach( EnemyInfo enInfo in eneset.enemy ) {
				charaParameter enparam = _dataChara.get( enInfo.eneid );
				List<CharacterFactory.cLoadRequestData> getData = CharacterFactory.LoadCharacter( enparam, -1, false, eCharaType.ENEMY, limit_type, ref skill_request2 );

				// All waves in a block add to the block's first index: with 25 waves, waves 0–9 go
				// to index 0, 10–19 to 10, and 20–24 to 20.
				dataRequest[slot_per_wave * wave_max].AddRange( getData );
			}
			++eneset_count;

			++wave_cnt;

			// ウェーブ数増やす
			if( wave_cnt >= wave_max ) {
				// A new block starts every ten waves, and the shared skill request list is cleared
				// so the next block's loads start from an empty list.
				wave_cnt = 0;

				hit_wave = slot_per_wave;
				++slot_per_wave;

				skill_request2.Clear();
			}
		}

		// ●●重複削除

		int rest_slot = ene_len / wave_max;
		int _notNullSlot;
		if( (ene_len % wave_max) != 0 ) {
			_notNullSlot = 1;
		} else {
			_notNullSlot = 0;
		}
		// Number of blocks, rounded up: 25 waves give 2 full blocks plus 1 partial, so 3.
		int _all_slot = rest_slot + _notNullSlot;
		for( int i = 0; i < _all_slot; ++i ) {
			// Each block list is sorted, stripped of null or empty paths and de-duplicated, and
			// then drops anything the player list already holds.
			List<CharacterFactory.cLoadRequestData> _slot_data = dataRequest[i * wave_max];
			_slot_data.Sort( delegate ( CharacterFactory.cLoadRequestData x, CharacterFactory.cLoadRequestData y ) {
				return x._fullPath.CompareTo( y._fullPath );
			} );

			// NULL情報の削除
			for( int j = _slot_data.Count - 1; j >= 0; --j ) {
				// NULL情報や不要な情報は消す
				if( _slot_data[j] == null || _slot_data[j]._fullPath.Length <= 0 ) {
					_slot_data.RemoveAt( j );
					continue;
				}
			}

			// 重複情報の削除
			for( int j = _slot_data.Count - 1; j > 0; --j ) {
				CharacterFactory.cLoadRequestData dataA = _slot_data[j];
				CharacterFactory.cLoadRequestData dataB = _slot_data[j - 1];

				if( dataA._fullPath.CompareTo( dataB._fullPath ) == 0 ) {
					_slot_data.RemoveAt( j );
				}
			}

			// 自キャラのロードがすでにあれば消すようにする
			for( int j = _slot_data.Count - 1; j >= 0; --j ) {
				// Valid because the player list was sorted and de-duplicated above.
				bool _exists_mine = findFromList( listPlayerCharaAsset, _slot_data[j] );

				if( _exists_mine ) {
					_slot_data.RemoveAt( j );
				}
			}
		}

		//判定
		for( int i = 0; i < _all_slot; ++i ) {
			// Each block is compared with the block before it, and both are sorted, so the load
			// and release lists built from them are also in path order for later binary searches.
			List<CharacterFactory.cLoadRequestData> _slot_data_now = dataRequest[i * wave_max];
			int prese_slot = i - 1;

			if( _slot_data_now.Count > 0 ) {
				// ０以下
				if( prese_slot < 0 ) {
					// The first block has nothing before it, so all of its assets are loaded.
					_listLoadAsset[i * wave_max].AddRange( _slot_data_now );
				} else {
					//１以上
					List<CharacterFactory.cLoadRequestData> _slot_data_pre = dataRequest[prese_slot * wave_max];
					for( int j = 0; j < _slot_data_now.Count; ++j ) {
						bool exists_pre = findFromList( _slot_data_pre, _slot_data_now[j] );

						// 有効になっていなかったら追加
						if( !exists_pre ) {
							_listLoadAsset[i * wave_max].Add( _slot_data_now[j] );
						}
					}
				}

				// ０以下
				if( prese_slot < 0 ) {
					continue;		// 次へ
				} else {
					List<CharacterFactory.cLoadRequestData> _slot_data_pre = dataRequest[prese_slot * wave_max];
					for( int j = 0; j < _slot_data_pre.Count; ++j ) {
						bool exists_next = findFromList( _slot_data_now, _slot_data_pre[j] );

						// 現在のスロットに無いなら
						if( !exists_next ) {
							// Release lists are only filled when the current block has assets; a
							// block that ends up empty releases nothing from the previous one.
							_listReleaseAsset[i * wave_max].Add( _slot_data_pre[j] );
						}
					}
				}
			}
		}

		// 初回限定ロード
		{
			// Block 0 is requested now; waveLoadRelease starts from wave 1.
			_nLastLoadWave = 0;
			AssetBundleManager manager = AssetBundleManager.Get();
			_listLoadAsset[0].ForEach( delegate ( CharacterFactory.cLoadRequestData data ) {
				manager.LoadRequest( data._type, data._path, data._name );
			} );
		}
	}

	/// <summary>
	/// Applies, in wave order, the release and load lists of every wave after the last one applied
	/// up to now_wave, so skipped waves are not missed. Called from Update right after the wave
	/// index advances.
	/// </summary>
	private void waveLoadRelease( int now_wave ) {

		if( _nLastLoadWave < now_wave ) {
			for( int i = _nLastLoadWave + 1; i <= now_wave; ++i ) {
				AssetBundleManager manager = AssetBundleManager.Get();
				if( _listReleaseAsset != null && _listReleaseAsset[i] != null ) {
					_listReleaseAsset[i].ForEach( delegate ( CharacterFactory.cLoadRequestData data ) {
						manager.ReleaseObject( data._path, data._name, false );
					} );
					// Unloads unused resources and collects twice around the finalizer wait, so
					// objects freed by finalizers are also reclaimed before new loads start.
					Resources.UnloadUnusedAssets();
					System.GC.Collect();
					System.GC.WaitForPendingFinalizers();       // ファイナライズ完了待ち
					System.GC.Collect();
				}
				if( _listLoadAsset != null && _listLoadAsset[i] != null ) {
					_listLoadAsset[i].ForEach( delegate ( CharacterFactory.cLoadRequestData data ) {
						manager.LoadRequest( data._type, data._path, data._name );
					} );
				}
			}
			_nLastLoadWave = now_wave;
		}
	}

	// 破棄要求
	public void releaseAssetBundle() {

		// Releases everything loaded up to the last applied wave, then marks all waves as applied
		// so repeated calls do nothing.
		if( _listLoadAsset != null && _nLastLoadWave < _listLoadAsset.Length ) {
			int _last_slot = Math.Min( _nLastLoadWave, _listLoadAsset.Length - 1 );
			_nLastLoadWave = _listLoadAsset.Length;
			AssetBundleManager manager = AssetBundleManager.Get();
			for( int i = 0; i <= _last_slot; ++i ) {
				if( _listLoadAsset[i] == null ) {
					continue;
				}
				foreach( CharacterFactory.cLoadRequestData data in _listLoadAsset[i] ) {
					// 以降のウェーブで既に破棄済みなら対象外
					bool _released = false;
					// An asset already in the release list of a later applied wave was freed by
					// waveLoadRelease, so it is not released a second time.
					for( int j = i + 1; j <= _last_slot && !_released; ++j ) {
						_released = _listReleaseAsset[j] != null && findFromList( _listReleaseAsset[j], data );
					}
					if( !_released ) {
						manager.ReleaseObject( data._path, data._name, false );
					}
				}
			}
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();       // ファイナライズ完了待ち
			System.GC.Collect();
		}
	}

	/// <summary>
	/// Binary search by full path over a list sorted in that order. Here min is the upper bound and
	/// max the lower bound. The loop narrows the range until it is empty, and the final check tests
	/// the lower bound, which always stays within the list.
	/// </summary>
	static bool findFromList( List<CharacterFactory.cLoadRequestData> list, CharacterFactory.cLoadRequestData search ) {
		if( list.Count <= 0 ) {
			return false;
		}

		// Example: searching "e" in [a, c, e] checks mid 1, finds "c" smaller, moves the lower
		// bound to 2, leaves the loop and matches list[2].
		int min = list.Count - 1;
		int max = 0;

		while( min > max ) {
			int mid = ( min + max ) / 2;
			int ret = list[mid]._fullPath.CompareTo( search._fullPath );

			if( ret == 0 ) {
				return true;
			} else if( ret > 0 ) {
				min = mid - 1;
			} else if( ret < 0 ) {
				max = mid + 1;
			}
		}

		if( list[max]._fullPath.CompareTo( search._fullPath ) == 0 ) {
			return true;
		}

		return false;
	}


	/// <summary>
	/// Spawning runs on the fixed step. The mode only changes once GenerateEnemy reports that every
	/// enemy of the wave has emitted.
	/// </summary>
	public void FixedUpdate() {
		if( _mode == eMode.Generate && GenerateEnemy() ) {
			// Commands queued while spawning immediately run once the wave has fully emitted; any
			// other value is dropped along with the flag.
			if( spawnImmediately && _enemyStoredCommand != string.Empty ) {
				 if (_enemyStoredCommand == "EnemyWait") {
					ExecEnemyWait( true, 0.0f );
				} else if (_enemyStoredCommand == "EnemyWait2") {
					ExecEnemyWait( true, 2.0f );
				} else if( _enemyStoredCommand == "EnemyMove" ) {
					ExecEnemyWait( false, 0.0f );
				}
				spawnImmediately = false;
			}

			// More waves remain, so Battle waits for this wave to be cleared; after the last wave
			// the manager goes to Empty.
			if( _nNowWave < BattleDataManager.GetEnemyList().Length - 1 ) {
				_mode = eMode.Battle;
			} else {
				_mode = eMode.Empty;
			}

			// 本来の狂戦士までのタイムに変更する
			_berserkTime = 30.0f;
		}
	}

	/// <summary>
	/// Advances the wave state machine, then, while unpaused, runs the berserk countdown and
	/// expires lane warnings.
	/// </summary>
	public void Update() {
		float dt = Time.deltaTime;

		switch( _mode ) {
		case eMode.Battle:
			// The wave ends only when unpaused, no enemies are counted and the wave bonus is not
			// held.
			if( !_battleManager.IsPause() && _battleManager.GetMemberCount( eCharaType.ENEMY, false, false, false, false ) <= 0 && !_pauseWaveBonus ) {
				// 次のWaveに移る
				_nNowWave++;

				_battleManager.deleteAllWaveDeadEnemy();
				_battleManager.deleteAllWaveDeadPlayer();
				BattleEffectManager.Get().checkEffectRef();

				// 事前ロードを行う
				waveLoadRelease( _nNowWave );

				// When assets for the new wave are still loading, input is blocked and the game
				// paused until WaitLoad sees the queue empty.
				if( AssetBundleManager.Get().GetLoadRequestNum() <= 0 ) {
					_mode = eMode.InitSlot;
				} else {
					InterfaceManager.Get().EnableInput( false, false, false, true );	// ウェーブボーナスの間は入力をできなくする
					_battleManager.PauseGame( true );						// ロード中はポーズにする
					_mode = eMode.WaitLoad;
				}
			}
			break;
		case eMode.WaitLoad:
			if( AssetBundleManager.Get().GetLoadRequestNum() <= 0 ) {
				_battleManager.PauseGame( false );
				_mode = eMode.InitSlot;
			}
			break;
		case eMode.InitSlot:
			// ウェーブボーナス生成へ移動
			{
				// This block runs for one frame; it sets up the wave's panels and moves straight
				// to WaveBonus.
				_mode = eMode.WaveBonus;
				_nNowEnemy = 0;

				// いらないデータを捨てる
				Resources.UnloadUnusedAssets();

				EnesetList[] enemyList = BattleDataManager.GetEnemyList();

				InterfaceManager infIns = InterfaceManager.Get();
				PanelBattleGUI panelBattle = infIns.GetBattleGUI();

				if( enemyList[_nNowWave].boss ) {
					_onBossMode = true;
					panelBattle.SetBossWarning();
					panelBattle.SetPilicaHelp( true );
				} else {
					_onBossMode = false;
				}

				// ウェーブ終了時間を取っておく
				_lastEmitTime = _battleManager.GetBattleTime();

				// Displayed wave numbers are one-based.
				panelBattle.SetWaveNum( _nNowWave + 1, enemyList.Length );

				// 入力禁止
				infIns.EnableInput( false, true, false, true ); // ウェーブボーナスの間だけ長押し禁止

				// BG色の変更
				GroundManager.Get().SetColorMode( GroundManager.eBgColorMode.Normal, new Color( 0.3f, 0.3f, 0.3f, 1.0f ), new Color( 0.4f, 0.4f, 0.4f, 1.0f ) );

				// ウェーブの種類を表示する
				if( !_skipWaveBonus ) {
					GameObject rootObject = panelBattle._parentResult;
					GameObject waveBonusObject = NGUITools.AddChild( rootObject, _objPanelWaveBonusPrefab );
					_waveBonus = waveBonusObject.GetComponent<PanelWaveBonus>();

					_waveBonus.InitializeDrum( _objPanelWaveBonusEffectPrefab );

					// マナのスピードレートを取る
					float slotRate = PlayerManager.Get().getManaSlotSpeedRate();

					_waveBonus.setManaSpeedRate( slotRate );
				}

				GameObject waveInfoObject = NGUITools.AddChild( panelBattle._parentResult, _objPanelWaveInfoPrefab );
				waveInfoObject.transform.localPosition = new Vector3( 0.0f, 200.0f, 0.0f );			// Yの位置はたまたま
				_waveInfo = waveInfoObject.GetComponent<PanelWaveInfo>();

				_waveInfo.Initialize( _nNowWave + 1, enemyList.Length ); 

			}
			break;
		case eMode.WaveBonus:
			// The bonus ends two seconds after InitSlot when skipped, when the drum finishes
			// otherwise, or at once when spawning immediately; the first two wait for the game to
			// be unpaused.
			if( (!_battleManager.IsPause() && _skipWaveBonus && _battleManager.GetBattleTime() > _lastEmitTime + 2.0f) ||
				(!_battleManager.IsPause() &&!_skipWaveBonus &&  _waveBonus.IsFinish()) ||
				spawnImmediately ) {
				if( _waveBonus != null ) {
					_waveBonus.GenerateBonus();
					UnityEngine.Object.Destroy( _waveBonus.gameObject );
					_waveBonus = null;
				}

				if( _waveInfo != null ) {
					_waveInfo.Dismiss();
					_waveInfo = null;
				}

				InterfaceManager.Get().EnableInput( true, true, true, true );

				GroundManager.Get().ResetBGColor();

				// いらないデータを捨てる
				Resources.UnloadUnusedAssets();

				PlayerManager.Get().ExecWaveBuffs();
				// Wave buffs run every wave, but the bonus is skipped for the first wave.
				if( _nNowWave > 0 ) {		// wave のはじめではボーナス効果は無い
					PlayerManager.Get().ExecWaveBonus();
				}
				// Restarts the emit timer, so the first enemy's wait counts from the end of the
				// bonus.
				_lastEmitTime = _battleManager.GetBattleTime();
				_mode = eMode.Generate;

				_berserkTime = 0.0f;            	// バーサークタイムの定義はここ
			}
			break;
		case eMode.Empty:
			// Time keeps adding up only while enemies remain after the last wave has emitted.
			if( !_battleManager.IsPause() && _battleManager.GetMemberCount( eCharaType.ENEMY, true, false, true, false ) > 0 ) {
				//全滅以前に残っているエネミーがいるなら時間を足す
				_lossTime += dt;
			}
			break;
		default:
			break;
		}

		// The berserk countdown and warning expiry both stop while the game is paused.
		if( _battleManager.IsPause() ) {
			return;
		}

		//	Berserktimeが特定まで回ったら狂戦士モードにする
		if( _berserkTime > 0.0f ) {
			// Example: after 30 seconds of unpaused play past a wave's final spawn, every listed
			// enemy turns berserk.
			_berserkTime -= dt;
			if( _berserkTime <= 0.0f ) {
				List<CharaBehavior> enemyList = _battleManager.GetMemberList( eCharaType.ENEMY, true, false, true, false );
				enemyList.ForEach( delegate ( CharaBehavior enemy ) {
					enemy.SetBerserk( true );
				} );
				_berserkTime = 0.0f;
			}
		}

		// 警告表示チェック
		for( int i = 0; i < _warningWork.Length; i++ ) {
			sWarningWork w = _warningWork[i];
			if( w._time > 0.0f ) {
				// A warning expires once the battle time reaches its stored end time.
				if( w._time <= _battleManager.GetBattleTime() ) {
					// 消失時間に達したので消す
					if( w._flag ) {

						// アニメーションの描画を終了する
						Animation anim = w._obj.animation;
						// Sampling at 0.5 seconds and stopping leaves the icon on that frame
						// instead of hiding it.
						anim["enemy_sign"].time = 0.50f;
						anim.Sample();
						anim.Stop();

					} else {
						w._obj.SetActive( false );
					}
					w._time = -1.0f;
				}
			}
		}
	}

	/// <summary>
	/// Builds an enemy from wave data, registers it and writes its index back to the info, so a
	/// later continue can find this same instance again.
	/// </summary>
	public CharaBehavior AddEnemy( EnemyInfo info ) {
		BattleParam bparam = new BattleParam();
		bparam.CreateEnemy( info );

		//生成
		GameObject clone = CharacterFactory.CreateCharacterByParam( eCharaType.ENEMY, bparam, "Enemy #" + _idxEnemy, -1, info.pz );

		clone.transform.parent = _enemy_group;

		// ビヘイビアを取得
		CharaBehavior charaBehavior = clone.GetComponent<CharaBehavior>();

		charaBehavior._index = _idxEnemy;
		charaBehavior._enemyInfo = info;

		bparam.myCharaBehavior = charaBehavior;

		_battleManager.addCharaBehavior( charaBehavior );

		info.generateIdx = _idxEnemy;

		_idxEnemy++;
		return charaBehavior;
	}
		
	/// <summary>
	/// 敵を生成する
	/// </summary>
	/// true : 終了
	private bool GenerateEnemy() {
		// Called each fixed step in Generate mode. It refreshes warnings for every remaining enemy
		// of the wave and emits at most the next one once its wait has passed. It returns true
		// only on a call made after the last enemy has emitted, so a full wave needs at least one
		// extra call.
		bool flag = false;

		EnesetList[] enemyList = BattleDataManager.GetEnemyList();

		EnesetList eneset = enemyList[_nNowWave];
		
		int eneNum = eneset.enemy.Length;
		// After a continue, enemies outside the wave set that were hidden are shown again at the
		// lane start and sent back to their stored position.
		if( _bContinueGenerate ) {
			//コンティニュー寺の行動
			_bContinueGenerate = false;
			List<CharaBehavior> enemyList2 = _battleManager.GetAllCharaList( eCharaType.ENEMY );
			enemyList2.ForEach( delegate ( CharaBehavior enemy ) {
				// nullじゃなく
				if( enemy == null ) {
					return;
				}

				// outじゃなく
				if( enemy._bNotEneset == false) {
					return;
				}

				// 非表示なら
				if( enemy._isActive == false ) {
					enemy.SetActive( true );
					Vector3 stPos = GroundManager.GetPos( -1, enemy._enemyInfo.pz );
					enemy._transform.position = stPos;
					enemy.RequestMoveTarget( GroundManager.GetPos( enemy._enemyInfo.px, enemy._enemyInfo.pz ), false, true );	//コンティニュー用に登録敵情報から位置を定義する
					enemy.SetBerserk( false );
				}
			} );
		}

		// 出現終了している敵がいれば終了
		if( _nNowEnemy >= eneNum ) {
			// Every enemy of this wave has emitted.
			flag = true;
		} else {
			float waitTime = 0.0f;
			float battleTime = _battleManager.GetBattleTime();

			// 今の時刻とその後の時刻をあらかじめ比較しておき、前倒しをおこなう
			// そのために、時間を次をチェックしておいて、指定時間になったら出現させる。
			for( int i = _nNowEnemy; i < eneNum; i++ ) {
				// Waits add up across the remaining enemies, with negative waits counted as zero,
				// so each enemy's warning is timed against its expected spawn.
				EnemyInfo enInfo = eneset.enemy[i];

				// 今までの時間
				waitTime += Mathf.Max( enInfo.wait, 0 );

				// 警告の表示
				if( enInfo.warningInfo == false ) {
					// Enemies not yet generated, or generated and still present, get a warning;
					// one whose instance is gone is only marked.
					if( enInfo.generateIdx < 0 || _battleManager.FindEnemy( enInfo.generateIdx ) != null ) {
						sWarningWork w = null;
						int advent = enInfo.advent;
						float dispTime = 2.0f;

						// 各エリアに応じた警告アイコンを取得する
						if( advent == 0 )	// 地上に押し出される通常MOB
						{
							// Ground enemies share one warning per lane, while parachute enemies
							// use the per-cell sky slots and show for 1 second instead of 2.
							w = _warningWork[enInfo.pz];
						} else if( advent == 1 )   //パラシュートMOB
						{
							int ddepth = GroundManager.groundDepth;
							int dwidth = GroundManager.groundWidth;
							w = _warningWork[ddepth + enInfo.px + enInfo.pz * dwidth];			// 空対応(表示数大杉ｗ)
							dispTime = 1.0f;
						} else	// 地上に押し出される通常MOB
						{
							w = _warningWork[enInfo.pz];
						}

						// 予告アイテムを所定位置に生成
						if( battleTime > _lastEmitTime + waitTime - 2.0f )
						{
							// Example: with the last emit at 10 seconds and waits of 3 and 4, the
							// second enemy's warning appears once battle time passes 15 and
							// expires at 19 for a ground lane.
							w._obj.SetActive( true );		//セットアクティブ
							w._obj.animation.Play();		//アニメーションをかける
							w._time = _lastEmitTime + waitTime + dispTime;
							w._flag = false;
							enInfo.warningInfo = true;		//消えたことをアイテムに教える
						} else if( advent == 0 )	// 地上に押し出される通常MOB
						{
							// A later ground enemy still pending in the same lane makes the
							// current warning freeze its animation at expiry instead of
							// disappearing.
							w._flag = true;				//エネミー消したくないなら
						} else if( advent == 1 )	//パラシュートMOB
						{
							w._flag = false;				//上記説明と同じ
						} else		// それ以外
						{
							w._flag = false;
						}
					} else {
						//インスタンス参照が行方不明の時　警告フラグだけ付けて強制終了
						enInfo.warningInfo = true;
					}
				}
			}

			// Unlike the warnings, the spawn check uses the raw wait, measured from the previous
			// emit.
			EnemyInfo curEnInfo = eneset.enemy[_nNowEnemy];

			// 出現してから規定秒数経っているならリストから出す
			if( _battleManager.GetBattleTime() > _lastEmitTime + curEnInfo.wait ) {
				CharaBehavior charaBehavior = null;

				// An enemy that already has an instance, as after a continue, is reactivated
				// rather than created; if that instance is gone, the emit time is left alone but
				// the enemy still counts as emitted.
				if( curEnInfo.generateIdx >= 0 ) {
					charaBehavior = _battleManager.FindEnemy( curEnInfo.generateIdx );
					if( charaBehavior != null ) {
						charaBehavior.SetActive( true );
						_lastEmitTime = _battleManager.GetBattleTime();
					}
				} else {
					charaBehavior = AddEnemy( curEnInfo );
					_lastEmitTime = _battleManager.GetBattleTime();
				}

				int advent = curEnInfo.advent;

				if( charaBehavior != null ) {
					// 一つの状態がずっと続くのを制限するためのフィルタ
					charaBehavior._bOnceEndJump = false;

					if( advent == 0 )	// 地上に押し出される通常MOB
					{
						//行き先の登録
						Vector3 stPos = GroundManager.GetPos( -1, curEnInfo.pz );
						// Ground enemies start one column before the grid in their lane and walk
						// to their target cell.
						charaBehavior._parachuteType = false;
						charaBehavior._transform.position = stPos;
						charaBehavior.RequestMoveTarget( GroundManager.GetPos( curEnInfo.px, curEnInfo.pz ) );
						charaBehavior.SetBerserk( false );          //	MOB化された狂戦士モードをもとに戻す
					} else if( advent == 1 )	//パラシュートMOB
					{
						//行き先の登録
						Vector3 stPos = GroundManager.GetPos( curEnInfo.px, curEnInfo.pz );
						// Parachute enemies are placed at their target cell and start with a jump.
						charaBehavior._parachuteType = true;
						charaBehavior._transform.position = stPos;
						charaBehavior.setJump( 0.5f, 5.0f, ref stPos, 0.25f );
						charaBehavior.SetActionTime( 0.4f );
					} else //デフォルトは地出し型
					{
						//行き先の登録
						Vector3 stPos = GroundManager.GetPos( -1, curEnInfo.pz );
						charaBehavior._parachuteType = false;
						charaBehavior._transform.position = stPos;
						charaBehavior.RequestMoveTarget( GroundManager.GetPos( curEnInfo.px, curEnInfo.pz ) );
						charaBehavior.SetBerserk( false );          //	MOB化された狂戦士モードをもとに戻す
					}
				}
				// The index advances only after the enemy's wait has passed.
				_nNowEnemy++;
			}
		}

		return flag;				// インベーダーの出現終了フラグが入る予定
	}
	
	/// <summary>
	/// True only in a boss wave whose enemies have all emitted and whose member list holds no boss.
	/// </summary>
	internal bool isBossWave_BossDead() {
		bool _isDead = false;
		
		EnesetList[] enemyList = BattleDataManager.GetEnemyList();

		EnesetList eneset = enemyList[_nNowWave];
		
		if ( eneset.boss ) {
			int eneNum = eneset.enemy.Length;
			// 出現終了している敵がいれば終了
			if( _nNowEnemy >= eneNum ) {
				_isDead = true;
				List<CharaBehavior> enemyList2 = _battleManager.GetMemberList( eCharaType.ENEMY, true, false, true, false );
				foreach ( CharaBehavior enemy in enemyList2 ) {
					// nullじゃなく
					if( enemy == null ) {
						continue;
					}
	
					if (enemy.isBoss) {
						_isDead = false;
						break;
					}
				}
			}
		}
		
		return _isDead;
		
	}

	/// <summary>
	/// Starts the first wave through Battle mode, clears each enemy's instance index and warning
	/// state, and records the raid HP from any enemy with a maximum HP set, the last such enemy in
	/// the data winning.
	/// </summary>
	public void StartGenerate() {
		_mode = eMode.Battle;
		_nNowWave = -1;				// Generate直前に +1 されるので0からスタートさせるために-1する
		
		EnesetList[] enemyList = BattleDataManager.GetEnemyList();
		
		foreach( EnesetList eneset in enemyList )
		{
			foreach( EnemyInfo enInfo in eneset.enemy ) {
				enInfo.generateIdx = -1;
				enInfo.warningInfo = false;
				if (enInfo.hpMax > 0) {
					_raidHP.Value = enInfo.hpCrnt;
					DataManager.battle.raidDamage = 0;
				}
				if (enInfo.wait < 0){
					DebugUtils.LogError("Eneset Error!! enesetID:" + DataManager.battle.id + "wait:" + enInfo.wait);
				}
			}
		}
	}

	/// <summary>
	/// Ends generation and clears every lane warning.
	/// </summary>
	public void EndGenerate() {
		_mode = eMode.Empty;

		EnemyWarningDelete();
	}

	/// <summary>
	/// Hides every warning object and resets every expiry time.
	/// </summary>
	public void EnemyWarningDelete() {
		int workCount = _warningWork.Length;
		for( int i = 0; i < workCount; i++ ) {
			sWarningWork w = _warningWork[i];
			w._obj.SetActive( false );
			w._time = -1.0f;
		}
	}

	/// <summary>
	/// Resets the listed enemies to hidden at their lane start with cleared status and behaviors,
	/// then replays the current wave in Generate mode from its first enemy. GenerateEnemy
	/// reactivates existing instances through their stored index instead of creating new ones.
	/// </summary>
	public void ContinueEnemy() {
		List<CharaBehavior> enemyList = _battleManager.GetMemberList( eCharaType.ENEMY, false, false, true, false );
		enemyList.ForEach( delegate ( CharaBehavior cb ) {
			cb.mutateReturnOrginal();
			cb._transform.position = GroundManager.GetPos( -1, cb._enemyInfo.pz );
			cb.SetActive( false );          // まずは非表示
			cb._charaStatus.ResetStatus();
			cb._behaviorArray.ForEach( delegate ( baseBehavior bh ) {       // コンティニューリセット
				bh.continueReset();
			} );
		} );
		_nNowEnemy = 0;
		_mode = eMode.Generate;
		_lastEmitTime = _battleManager.GetBattleTime();

		{
			//コンティニュー時、警告表示フラグ初期化
			EnesetList[] eneset = BattleDataManager.GetEnemyList();

			foreach( EnesetList es in eneset )
			{
				foreach( EnemyInfo inf in es.enemy ){
					inf.warningInfo = false;
				}
			}
		}
		if( IsBossMode() ) {
			InterfaceManager.Get().GetBattleGUI().SetPilicaHelp( false );
		}
		// Handled on the next GenerateEnemy call.
		_bContinueGenerate = true;
	}

	public bool IsEnemyEmpty() {
		return _mode == eMode.Empty;
	}

	public bool IsBossMode() {
		return _onBossMode;
	}

	public bool IsWaveBonus() {
		// True throughout the transition between waves, including asset loading and slot setup.
		return _mode == eMode.WaveBonus || _mode == eMode.WaitLoad || _mode == eMode.InitSlot;
	}

	public bool IsGenerate() {
		return _mode == eMode.Generate;
	}

	public bool IsAppearBoss() {
		EnesetList[] enemyList = BattleDataManager.GetEnemyList();
		
		foreach( EnesetList eneset in enemyList ) {
			if (eneset.boss) {
				return true;
			}
		}
		
		return false;
	}

	#endregion
}
