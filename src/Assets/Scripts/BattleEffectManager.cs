/*
 * Spawns and tracks battle particle effects and picks the prefab paths for bullets, magic circles
 * and bombs. SetParticleSystem loads a prefab through a reference-counted cache, instantiates it,
 * places it, and appends the instance to a normal or high-priority list. Each frame, Update drops
 * dead or inactive entries from both lists and destroys the oldest normal-priority effects while
 * the combined count is over m_EffectMax. checkEffectRef releases cached prefabs that were not
 * used since its previous call, so later requests reload them. Awake registers the static instance
 * and reads the skeleton mesh, and OnDestroy releases these.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// バトル中のエフェクトを管理
/// </summary>
public class BattleEffectManager : MonoBehaviour
{
	/// <summary>
	/// Cap on the combined size of both lists. Only normal-priority entries are destroyed to meet
	/// it. For example, with 18 live entries the surplus is 3, so the three oldest active normal
	/// effects are destroyed.
	/// </summary>
	public int m_EffectMax = 15;
	
	/// <summary>
	/// エフェクト
	/// </summary>
	private LinkedList<GameObject> m_EffectList = new LinkedList<GameObject>();
	/// <summary>
	/// Counts toward m_EffectMax, but Update only removes entries that are already gone or inactive
	/// and never destroys one to meet the cap.
	/// </summary>
	private LinkedList<GameObject> m_EffectList_HighPriority = new LinkedList<GameObject>();
	
	/// <summary>
	/// キャラの形状　ボーン対応用
	/// </summary>
	private Mesh _SkeletonMesh;
	/// <summary>
	/// Both fields are filled from the first SkinnedMeshRenderer of the skeleton model in Awake and
	/// are null again after OnDestroy.
	/// </summary>
	private Texture _SkeletonTexture;

	/*===========================================================*/


	/// <summary>
	/// キャッシュ作業用情報
	/// </summary>
	private class EffectCacheWork
	{
		/// <summary>
		/// Loaded prefab. checkEffectRef sets it to null once it goes unused, and SetParticleSystem
		/// then reloads it.
		/// </summary>
		public Object _obj;
		/// <summary>
		/// Number of SetParticleSystem hits since the last checkEffectRef, which resets it to 0.
		/// </summary>
		public int _ref;
	}

	/// <summary>
	/// key:prefabパス 値:情報
	/// </summary>
	private Dictionary<string, EffectCacheWork> _effectHashTable;

	/*===========================================================*/

	/// <summary>
	/// 弾をキャッシュ
	/// key:バレットタイプ	value:バレットプレハブ
	/// </summary>
	private Dictionary<string, GameObject> _bulletCacheDic = new Dictionary<string, GameObject>();

	/*===========================================================*/

    #region Singlton

    private static BattleEffectManager _mgr = null;

	// ボーンの形状を動的に取得
	void loadBoneModel()
	{
		// Path is relative to a Resources folder; the asset is expected to exist, since its
		// children are read right away.
		GameObject Mesh = Resources.Load("Character/Model/char_skeleton_body") as GameObject;

		// ボーン装備時に必要なのがメッシュデータのみなので、メッシュだけ参照
		SkinnedMeshRenderer[] Skins = Mesh.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		// Only the first renderer is used; if none is found, the fields keep their previous
		// values.
		if(0 < Skins.Length) {
			this._SkeletonMesh    = Skins[0].sharedMesh;
			this._SkeletonTexture = Skins[0].material.mainTexture;
		}
	}

	void unloadBoneModel()
	{
		this._SkeletonMesh    = null;
		this._SkeletonTexture = null;
	}

	/// <summary>
	/// Returns null until loadBoneModel has found a renderer, and after OnDestroy.
	/// </summary>
	internal Mesh getBoneMesh()
	{
		return this._SkeletonMesh;
	}

	internal Texture getBoneTexture()
	{
		return this._SkeletonTexture;
	}

    /// <summary>
    /// Null before the first Awake and after OnDestroy.
    /// </summary>
    public static BattleEffectManager Get()
    {
        return _mgr;
    }

    public void Awake()
    {
        // The first instance to wake becomes the singleton; a later one does not replace it but
        // still builds its own cache and reads the skeleton.
        if (_mgr == null)
        {
            _mgr = this;
        }

		// Created here rather than at declaration, so SetParticleSystem, checkEffectRef and
		// clearEffectRef need Awake to have run first.
		_effectHashTable = new Dictionary<string, BattleEffectManager.EffectCacheWork>();

		loadBoneModel();
    }

	public void OnDestroy()
	{
		// Cleared whether or not this object was the registered instance.
		_mgr = null;

		// インスタンスは作った分だけ消す必要がある				
		m_EffectList					= null;
		// With the lists nulled, no Update or SetParticleSystem call is expected after
		// destruction.
		m_EffectList_HighPriority		= null;
		
		unloadBoneModel();

		if(_bulletCacheDic != null)
		{
			_bulletCacheDic.Clear();
		}

		if(_effectHashTable != null)
		{
			_effectHashTable.Clear();
			_effectHashTable = null;
		}
	}

    #endregion

    public void Update()
    {
		// Total across both lists before pruning; when it is zero, nothing is checked.
		int len = m_EffectList.Count + m_EffectList_HighPriority.Count;
		if (len > 0)
		{
		
			// Surplus over the cap. Every removal in either list lowers it, so dead entries count
			// toward the cap before live ones are destroyed. Example: cap 15, 20 entries with 2
			// inactive high-priority ones gives 5, then 3, so the three oldest active normal
			// effects are destroyed.
			int chk_num = len - m_EffectMax;
		
			LinkedListNode<GameObject> obj_node, obj_next;

			// HighPriorityからチェック
			obj_node = m_EffectList_HighPriority.First;
			while(obj_node != null)
			{
                // Next is read before Remove, because a removed node no longer links to its
                // neighbour.
                obj_next = obj_node.Next;
				GameObject obj = obj_node.Value;
				// Unity's null comparison is also true for objects that were destroyed elsewhere.
				if (obj == null || obj.activeInHierarchy == false)
				{
					m_EffectList_HighPriority.Remove(obj_node);
					// May go below zero, which only means no active normal entry gets destroyed.
					chk_num--;
				}
		        obj_node = obj_next;
			}
			// 通常のパーティクルチェック
			obj_node = m_EffectList.First;
			while(obj_node != null)
			{
                obj_next = obj_node.Next;
				GameObject obj = obj_node.Value;
				if (obj == null || obj.activeInHierarchy == false)
				{
					// 不要になっていたら消す
					m_EffectList.Remove(obj_node);
					chk_num--;
				}
				else if(chk_num > 0)
				{
					// 最大数オーバーになっているので、古い順から削除
					GameObject.Destroy(obj);
					// Destroy takes effect at the end of the frame, so the node is removed now to
					// keep the list from holding it.
					m_EffectList.Remove(obj_node);
					chk_num--;
				}
		        obj_node = obj_next;
			}
		}
    }

	/// <summary>
	/// Call this periodically. An entry that had no hits since the previous call loses its prefab
	/// reference but stays in the dictionary, and every count restarts at 0. Example: used twice
	/// gives _ref 2, so it is kept and reset; if it is unused before the next call, it is released.
	/// </summary>
	internal void checkEffectRef()
	{
		foreach(EffectCacheWork work in _effectHashTable.Values)
		{
			// 参照が無い場合は、オブジェクト側の参照も外す
			if(work._obj != null	&&	work._ref == 0)
			{
				// 遅延消去
				work._obj = null;
			}
			// Restarts counting for the next interval, whether or not the prefab was released.
			work._ref = 0;
		}
	}

	/// <summary>
	/// Drops every cache entry, so the next request for any prefab loads it again.
	/// </summary>
	internal void clearEffectRef()
	{
		_effectHashTable.Clear();
	}

	/// <summary>
	/// 弾のプレハブを取得
	/// </summary>
	internal GameObject getBulletPrefab(BattleParam chara_param, eDamageType damageType)
	{
		// The path is chosen first by gender type (Gel, Crab, Clione), then the wizard job, then
		// gun, rifle or Metal gender, else the arrow. Inside each group the flags are tested in
		// order BLIND, SLOW, POISON, ICE, FIRE, so the first flag set wins. For example, BLIND and
		// FIRE on a gun give Gun_Dark.
		GameObject obj = null;
		
		// エフェクト状態異常フラグを参考に弾の色を変更する
		int effect_flag = chara_param.effectFlag;

		// ジェンダー別
		WeaponKind wepkind = WeaponKind.ALL;
		// An unknown weapon id leaves wepkind at ALL, which matches neither the gun nor the rifle
		// test.
		weaponParameter wep_p = DataManager.weapon.get(chara_param.weaponID);
		if (wep_p != null) {
			wepkind = wep_p.type;
		}
		string bullet_name = null;

		// 攻撃弱体特化型ジェンダー
		if(GENDER_TYPE.Gel == chara_param.genderType)
		{
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.BLIND))
			{
				bullet_name = "Prefab/BtEffect_EN_AtkPoison_a";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.SLOW))
			{
				bullet_name = "Prefab/BtEffect_EN_AtkGreen_a";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
			{
				bullet_name = "Prefab/BtEffect_EN_AtkPurple_a";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				bullet_name = "Prefab/BtEffect_NM_Magic_Ice";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
			{
				bullet_name = "Prefab/BtEffect_NM_Magic_Fire";
			}
			else
			{
				bullet_name = "Prefab/BtEffect_EN_AtkPoison_a";
			}
		}

		// 防御弱体特化型ジェンダー
		else if(GENDER_TYPE.Crab == chara_param.genderType)
		{
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.BLIND))
			{
				bullet_name = "Prefab/BtEffect_SP_Bubble1_Dark";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.SLOW))
			{
				bullet_name = "Prefab/BtEffect_SP_Bubble1_Slow";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
			{
				bullet_name = "Prefab/BtEffect_SP_Bubble1_Poison";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				bullet_name = "Prefab/BtEffect_SP_Bubble1_Ice";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
			{
				bullet_name = "Prefab/BtEffect_SP_Bubble1_Fire";
			}
			else
			{
				bullet_name = "Prefab/BtEffect_SP_Bubble1_Nml";
			}
		}
		
		// 音波ジェンダー
		else if(GENDER_TYPE.Clione == chara_param.genderType)
		{
			// 攻撃力2倍の音波
			if(eDamageType.Critical == damageType)
			{
				if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.BLIND))
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_L2_Dark";
				}
				else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.SLOW))
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_L2_Slow";
				}
				else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_L2_Poison";
				}
				else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_L2_Ice";
				}
				else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_L2_Fire";
				}
				else
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_L2";
				}
			}
			
			// 攻撃力半減の音波
			else
			{
				if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.BLIND))
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_S2_Dark";
				}
				else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.SLOW))
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_S2_Slow";
				}
				else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_S2_Poison";
				}
				else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_S2_Ice";
				}
				else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_S2_Fire";
				}
				else
				{
					bullet_name = "Prefab/BtEffect_SP_SoundWave_S2";
				}
			}
		}

		// ウィザードなら マジックボール
		else if(JOB_TYPE.WIZARD == chara_param.jobType) {
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				bullet_name = "Prefab/BtEffect_NM_Magic_Ice";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
			{
				bullet_name = "Prefab/BtEffect_NM_Magic_Fire";
			}
			else
			{
				bullet_name = "Prefab/BtEffect_NM_Magic_Nml";
			}
		}
		// 銃ならば 弾丸エフェクト
		else if (WeaponKind.GUN == wepkind || WeaponKind.RIFLE == wepkind || GENDER_TYPE.Metal == chara_param.genderType) {
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.BLIND))
			{
				bullet_name = "Prefab/BtEffect_NM_Gun_Dark";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.SLOW))
			{
				bullet_name = "Prefab/BtEffect_NM_Gun_Slow";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
			{
				bullet_name = "Prefab/BtEffect_NM_Gun_Poison";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				bullet_name = "Prefab/BtEffect_NM_Gun_Ice";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
			{
				bullet_name = "Prefab/BtEffect_NM_Gun_Fire";
			}
			else
			{
				bullet_name = "Prefab/BtEffect_NM_Gun_Nml";
			}
		} else {
			// 木棒の弾丸
			bullet_name = "Prefab/BtEffect_NM_Arrow_Nml";
		}
				
		// リソースから弾丸を読み込む
		if (bullet_name != null)
		{
			// 変更なしならキャッシュから
			if (_bulletCacheDic.ContainsKey(bullet_name))
			{
				// The cached value can be null if the asset was missing; it is returned as is and
				// not reloaded.
				obj = _bulletCacheDic[bullet_name];
			}

			// なければロード
			else
			{
				// The "Effect/" prefix is added here, so the names above stay relative to that
				// folder.
				obj = Resources.Load("Effect/" + bullet_name) as GameObject;
				_bulletCacheDic[bullet_name] = obj;	// いずれにせよキャッシュ
			}
		}
		
		return obj;
	}
	/// <summary>
	/// Returns only a path, in the same "Prefab/..." form that SetParticleSystem prefixes with
	/// "Effect/". Branch order is Kraken, then gun, rifle or Metal, then fist, then wizard, then
	/// the default. The Kraken, wizard and default branches only recolour for a few flags; for
	/// Kraken, ICE is tested before POISON.
	/// </summary>
	internal string getBulletName_ShootNormal(BattleParam chara_param)
	{
		// エフェクト状態異常フラグを参考に弾の色を変更する
		int effect_flag = chara_param.effectFlag;
		
		// ジェンダー別
		WeaponKind wepkind = WeaponKind.ALL;
		weaponParameter wep_p = DataManager.weapon.get(chara_param.weaponID);
		if (wep_p != null) {
			wepkind = wep_p.type;
		}
		
		string str_bullet = "Prefab/BtEffect_SP_ArrowHardNml_b";
		if(GENDER_TYPE.Kraken == chara_param.genderType) {
			str_bullet = "Prefab/BtEffect_SP_ikasumi";
			// 状態異常チェック
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				str_bullet	= "Prefab/BtEffect_SP_ikasumi_Ice";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
			{
				str_bullet	= "Prefab/BtEffect_SP_ikasumi_Poison";
			}
		}
		// 銃なら専用弾
		else if (WeaponKind.GUN == wepkind || WeaponKind.RIFLE == wepkind || GENDER_TYPE.Metal == chara_param.genderType) {
			// 状態異常チェック
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.BLIND))
			{
				str_bullet = "Prefab/BtEffect_SP_Gun_Dark";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.SLOW))
			{
				str_bullet = "Prefab/BtEffect_SP_Gun_Slow";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
			{
				str_bullet = "Prefab/BtEffect_SP_Gun_Poison";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				str_bullet = "Prefab/BtEffect_SP_Gun_Ice";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
			{
				str_bullet = "Prefab/BtEffect_SP_Gun_Fire";
			}
			else
			{
				str_bullet = "Prefab/BtEffect_SP_Gun_Nml";
			}
		}
		// グーなら、波動弾
		else if (WeaponKind.FIST == wepkind)
		{
			// 状態異常チェック
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.BLIND))
			{
				str_bullet = "Prefab/BtEffect_Sp_Hadou_tama_Dark";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.SLOW))
			{
				str_bullet = "Prefab/BtEffect_Sp_Hadou_tama_Slow";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
			{
				str_bullet = "Prefab/BtEffect_Sp_Hadou_tama_Poison";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				str_bullet = "Prefab/BtEffect_Sp_Hadou_tama_Ice";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
			{
				str_bullet = "Prefab/BtEffect_Sp_Hadou_tama_Fire";
			}
			else
			{
				str_bullet = "Prefab/BtEffect_Sp_Hadou_tama_Nml";
			}
			
		}
		
		// ウィザードなら ランスソード
		else if(JOB_TYPE.WIZARD == chara_param.jobType)
		{
			str_bullet = "Prefab/BtEffect_SP_MgLance_Ene_a";
			
			// 状態異常チェック
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				str_bullet	= "Prefab/BtEffect_SP_MgLance_Ice_a";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
			{
				str_bullet	= "Prefab/BtEffect_SP_MgLance_Fire_a";
			}
		}
		else
		{
			// プレイヤー、雑魚共通の射撃通常攻撃
			str_bullet = "Prefab/BtEffect_SP_ArrowHardNml_b";
			
			// 状態異常チェック
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				str_bullet	= "Prefab/BtEffect_SP_ArrowHardIce_b";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
			{
				str_bullet	= "Prefab/BtEffect_SP_ArrowHardFire_b";
			}
		}
		return str_bullet;
	}

	/// <summary>
	/// 魔導陣を取得
	/// </summary>
	internal static GameObject getBullet_MAGIC_CIRCLE(BattleParam chara_param)
	{
		// Loads on every call with no caching, and returns null if the asset is missing.
		GameObject obj = null;
		
		// Every path of the flag chain below reassigns this, so this starting value is not
		// returned.
		string name = "Prefab/BtEffect_NM_Bit_Nml";	// プレハブ格納先
		
		// エフェクト状態異常フラグを参考に弾の色違いのプレハブを取得する
		int effect_flag = chara_param.effectFlag;
		if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.BLIND))
		{
			name = "Prefab/BtEffect_NM_Magic_Cutter_Dark";
		}
		else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.SLOW))
		{
			name = "Prefab/BtEffect_NM_Magic_Cutter_Slow";
		}
		else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
		{
			name = "Prefab/BtEffect_NM_Magic_Cutter_Poison";
		}
		else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
		{
			name = "Prefab/BtEffect_NM_Magic_Cutter_Ice";
		}
		else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
		{
			name = "Prefab/BtEffect_NM_Magic_Cutter_Fire";
		}
		else
		{
			name = "Prefab/BtEffect_NM_Magic_Cutter_Nml";
		}
		
        {
		    obj = Resources.Load("Effect/" + name) as GameObject;
		}
		
		return obj;
	}

	/// <summary>
	/// 爆発エフェクトを取得
	/// </summary>
	internal static string getBombEffect_SPREAD(int bomb_type, int effect_flag)
	{
		// bomb_type 0 selects the Bomb1 set and any other value selects Bomb2; the path is
		// returned without loading.
		string name = null;	// プレハブ格納先
		if (bomb_type == 0) {
			name = "Prefab/BtEffect_SP_Bomb1_Nml";
			
			// エフェクト状態異常フラグを参考にエフェクトの色違いのプレハブを取得する
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.BLIND))
			{
				name = "Prefab/BtEffect_SP_Bomb1_Dark";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.SLOW))
			{
				name = "Prefab/BtEffect_SP_Bomb1_Slow";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
			{
				name = "Prefab/BtEffect_SP_Bomb1_Poison";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				name = "Prefab/BtEffect_SP_Bomb1_Ice";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
			{
				name = "Prefab/BtEffect_SP_Bomb1_Fire";
			}
			else
			{
				name = "Prefab/BtEffect_SP_Bomb1_Nml";
			}
		} else {
			// エフェクト状態異常フラグを参考にエフェクトの色違いのプレハブを取得する
			if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.BLIND))
			{
				name = "Prefab/BtEffect_SP_Bomb2_Dark";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.SLOW))
			{
				name = "Prefab/BtEffect_SP_Bomb2_Slow";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.POISON))
			{
				name = "Prefab/BtEffect_SP_Bomb2_Poison";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.ICE))
			{
				name = "Prefab/BtEffect_SP_Bomb2_Ice";
			}
			else if(Constants.GetEffectFlag(effect_flag, EFFECT_FLAG.FIRE))
			{
				name = "Prefab/BtEffect_SP_Bomb2_Fire";
			}
			else
			{
				name = "Prefab/BtEffect_SP_Bomb2_Nml";
			}
		}
		return name;
	}

	/// <summary>
	/// パーティクルを生成
	/// </summary>
	internal Transform SetParticleSystem(
		string prefabName, Vector3 position, Vector3 scale
	)
	{
		// Each shorter overload fills the defaults: normal priority, forward facing, no start
		// offset, and timed lifetime.
		return SetParticleSystem(false, prefabName, position, scale, true, 0.0f, true);
	}

	/// <summary>
	/// パーティクルを生成
	/// </summary>
	internal Transform SetParticleSystem(
		string prefabName, Vector3 position, Vector3 scale, bool bDirForward
	)
	{
		return SetParticleSystem(false, prefabName, position, scale, bDirForward, 0.0f, true);
	}

	/// <summary>
	/// パーティクルを生成
	/// </summary>
	internal Transform SetParticleSystem(
		bool bHighPriority, string prefabName, Vector3 position, Vector3 scale
	)
	{
		return SetParticleSystem(bHighPriority, prefabName, position, scale, true, 0.0f, true);
	}

	/// <summary>
	/// パーティクルを生成
	/// </summary>
	internal Transform SetParticleSystem(
		bool bHighPriority, string prefabName, Vector3 position, Vector3 scale, bool bDirForward
	)
	{
		return SetParticleSystem(bHighPriority, prefabName, position, scale, bDirForward, 0.0f, true);
	}


	/// <summary>
	/// パーティクルを生成
	/// </summary>
	internal Transform SetParticleSystem(
		bool bHighPriority, string prefabName, Vector3 position, Vector3 scale, float start_time
	)
	{
		return SetParticleSystem(bHighPriority, prefabName, position, scale, true, start_time, true);
	}

	/// <summary>
	/// パーティクルを生成
	/// </summary>
	internal Transform SetParticleSystem(
		bool bHighPriority, string prefabName, Vector3 position, Vector3 scale, 
		bool bDirForward, bool bSetTime
	)
	{
		return SetParticleSystem(bHighPriority, prefabName, position, scale, bDirForward, 0.0f, bSetTime);
	}

	/// <summary>
	/// パーティクルを生成
	/// </summary>
	internal Transform SetParticleSystem(
		bool bHighPriority, string prefabName, Vector3 position, Vector3 scale, float start_time,
		bool bDirForward, bool bSetTime
	)
	{
		return SetParticleSystem(bHighPriority, prefabName, position, scale, true, start_time, bSetTime);
	}


	/// <summary>
	/// パーティクルを生成
	/// </summary>
	internal Transform SetParticleSystem(
		bool bHighPriority, string prefabName, Vector3 position, Vector3 scale, 
		bool bDirForward, float start_time, bool bSetTime
	)
	{
		// 事前キャッシュからオブジェクトを取得
		Object obj = null;
		// Set on a cache miss or when checkEffectRef has released the prefab; a hit raises the
		// entry's count instead.
		bool bNeedLoad = false;
		if (_effectHashTable.ContainsKey(prefabName) == true)
		{
			EffectCacheWork work = _effectHashTable[prefabName];
			
			// 参照が外れていたらロードしなおし
			if(work._obj == null)
			{
				bNeedLoad = true;
			}
			else
			{
				obj = work._obj;
				work._ref ++;
			}
		}
		else
		{
			bNeedLoad = true;
		}
		
		// 遅延削除対応で参照が外れていた場合も、ロードを行う
		if(bNeedLoad == true)
		{
			// オブジェクトがなければロードする
			obj = Resources.Load("Effect/" + prefabName);
			EffectCacheWork work = new EffectCacheWork();
			work._obj = obj;
			work._ref = 1;
			// Replaces any released entry, so a reload starts its count at 1, covering this
			// request.
			_effectHashTable[prefabName] = work;
		}

		DebugUtils.Assert(
			 obj != null
			 , "Effect Data not found : Effect/" + prefabName);
		
		// オブジェクトを生成
		GameObject generated_obj
			= Object.Instantiate(obj) as GameObject;
		
		// コンポーネントを取得
		ParticleSystem[] gen_effects
			= generated_obj.GetComponentsInChildren<ParticleSystem>();
	
		// エフェクトの位置を設定
		Transform trans_obj = generated_obj.transform;
		// The position is set before reparenting, and assigning parent keeps the world position,
		// so the effect stays where it was placed.
		trans_obj.position = position;

		// サイズを設定
		trans_obj.localScale = scale;
		
		// エフェクトが右向きになっていれば、左向きに変更する
		// さらにテキスチャの向きも変更する
		if(bDirForward == false)
		{
			// Turns the effect 180 degrees around Y. The loop below negates each system's vertical
			// texture scale.
			trans_obj.Rotate(new Vector3(0.0f,180.0f,0.0f));
			
			if(gen_effects != null)
			{
				foreach(ParticleSystem eff in gen_effects)
				{
					// 左右反転
					eff.renderer.material.SetTextureScale("_MainTex", new Vector2(1, -1));
				}
			}
		}

		// エフェクトがタイマー設定モードならセットする
		if (bSetTime
		    		 && (gen_effects != null)
		    		 && (gen_effects.Length > 0))
		{
			// The lifetime is the longest child duration plus one second, never below 1. For
			// example, durations 0.5 and 2.0 give 3.0 seconds.
			float max_time = 1;	// 1秒程度猶予をもたせておく
			BattleEffectParticleLifeCtrl ctrl
				= generated_obj.AddComponent<BattleEffectParticleLifeCtrl>();
			foreach(ParticleSystem eff in gen_effects)
			{
				float temp = eff.duration + 1.0f;
				if(temp > max_time){ max_time = temp; }
			}
			ctrl._LifeTime = max_time;
			// Only the first system's pause state gates the countdown of the whole object.
			ctrl._particle = gen_effects[0];
		}
	
		// エフェクトが遅れて発動する場合は、その分時間をシミュレートする
		if (gen_effects != null && start_time > 0)
		{
			foreach(ParticleSystem eff in gen_effects)
			{
				// Advances each system by start_time seconds, then resumes playback with children,
				// so a delayed effect appears already in progress.
				eff.Simulate(start_time);
				eff.Play(true);
			}
		}
		
		// エフェクトをバトルマネージャーの配下に登録
		BattleManager battle_mgr = BattleManager.Get();
		if(battle_mgr != null)
		{
			// Without a BattleManager, the effect stays at the scene root.
			trans_obj.parent = battle_mgr.Group_Effect;
		}
		
		// エフェクトのオブジェクトインスタンスを登録
		if(bHighPriority){
			// Registered so that Update can prune it. As high priority, it is never destroyed to
			// meet the cap.
			m_EffectList_HighPriority.AddLast(generated_obj);
		}
		else{
			m_EffectList.AddLast(generated_obj);
		}
		// The caller gets the transform to adjust it further; the GameObject stays owned by the
		// list and the lifetime controller.
		return trans_obj;
	}
	
}

/// <summary>
/// パーティクルの寿命管理
/// </summary>
public class BattleEffectParticleLifeCtrl : MonoBehaviour
{
	/// <summary>
	/// Seconds the object may live, set by SetParticleSystem from the particle durations.
	/// </summary>
	public float _LifeTime;
	/// <summary>
	/// Time counted so far, advanced only while the particle is present and not paused.
	/// </summary>
	public float _LifeCount;
	
	public ParticleSystem _particle;
	
	private void Update()
	{
		float delta = Time.deltaTime;
		// A paused or missing particle freezes the count, so the object then lives until something
		// else destroys it.
		if(_particle != null	&&	_particle.isPaused == false)
		{
			_LifeCount += delta;
			if(_LifeCount >= _LifeTime)
			{
				// 寿命が来たらオブジェクトを破壊する
				GameObject.Destroy(this.gameObject);
			}
		}
	}
}
