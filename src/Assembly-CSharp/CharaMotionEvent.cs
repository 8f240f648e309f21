/*
 * Receives animation events for a character and answers them with particle effects, sound, camera
 * shake and zoom reset. Initialize must run first: it stores the CharaBehavior, registers this
 * component on it, and finds the weapon, sub-weapon and extra bone transforms under this object;
 * until then every handler returns early because the behavior is null. Effect handlers come in
 * families by anchor (feet, main weapon, sub weapon, extra bone, fixed field point). Each family
 * has variants that check the character's effectFlag bits before calling the base method. Every
 * base method first passes the name through ConvertSkillName, which strips an optional ":SKILL"
 * suffix and skips the effect when that skill is not the character's current one.
 */
using UnityEngine;

/// <summary>
/// キャラクターモーションイベント処理
/// </summary>
public class CharaMotionEvent : MonoBehaviour
{

	public GameObject	_objParent;		// 親ゲームオブジェクト枠

	// 設置オフセット用座標
	public string		_boneName;

	/// <summary>
	/// Stays null until Initialize runs, and every public handler checks it, so events fired before
	/// setup do nothing.
	/// </summary>
	private CharaBehavior		_myBehavior;		// 処理を手助けするためのキャラ自身の情報

	/// <summary>
	/// Found by a fixed node name during Initialize; only AttachEffectExtra parents effects to it.
	/// </summary>
	private Transform			_transformExtra;	// 第二ウェポンの配置先情報
	/// <summary>
	/// AttachEffectWeapon parents to this node; getMainWeaponTransform hands the same reference
	/// out.
	/// </summary>
	private Transform			_transformWeapon;	// ウェポンの配置先情報
	/// <summary>
	/// AttachEffectWeapon2 parents to this node; getSubWeaponTransform hands the same reference
	/// out.
	/// </summary>
	private Transform			_transformWeapon2;	// さぶウェポンの配置先情報

	/// <summary>
	/// Passed as the first argument of every SetParticleSystem call here; it can only be written
	/// from outside, through the property below.
	/// </summary>
	private bool				_bEffectHighPriority;	// エフェクト生成優先フラグ---今のところあまり意味はない。

	/// <summary>
	/// Write-only property: it has no getter, so other code can set the priority but cannot read it
	/// back.
	/// </summary>
	public bool EffectHighPriority {
		set	{	_bEffectHighPriority = value;	}
	}

	/// <summary>
	/// 武器位置情報取得
	/// </summary>
	internal Transform getMainWeaponTransform()
	{
		// Null before Initialize has run.
		return _transformWeapon;
	}
	/// <summary>
	/// サブ武器位置情報取得
	/// </summary>
	internal Transform getSubWeaponTransform()
	{
		return _transformWeapon2;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize( CharaBehavior behavior, string bone)
	{
		// Must be assigned before the node lookups below, because they read _myBehavior._type to
		// pick the weapon nodes.
		_myBehavior = behavior;
		_boneName = bone;
		// 自身を登録
		_myBehavior.charaMotionEvent = this;
		
		// 骨設置
		// ウェポンの位置取得
		_transformWeapon = CharacterFactory.getMainWeaponNode( _myBehavior._type, transform);
		// サブウェポンの位置取得
		_transformWeapon2 = CharacterFactory.getSubWeaponNode( _myBehavior._type, transform);

		// 追加の骨を意味もなく配置
		_transformExtra = CharacterFactory.getNodeFromName( "joe$", transform);
	}
	
	/// <summary>
	/// アニメーション中イベントから実行（特に効果は設定する予定はない）
	/// </summary>
	private void SetEffectAttack()
	{
		if( _myBehavior == null)
			return;

		// 設定を考慮して、効果発動
		// 親の場合
		JOB_TYPE	type = _myBehavior._param.jobType;
		switch( type)
		{
		case JOB_TYPE.WARRIOR:		// 戦士
		case JOB_TYPE.SHIELD:		// 盾役
			break;
		case JOB_TYPE.ARCHERY:		// 弓
			break;
		case JOB_TYPE.WIZARD:		// 魔法
			break;
		case JOB_TYPE.HEALER:		// 回復役
			break;
		}
	}
	/// <summary>
	/// アニメーション中イベントから実行（攻撃、防御、回復以外のスキル発動効果--呪い、目くらましなど）
	/// </summary>
	private void SetEffectSkill()
	{
		if( _myBehavior == null)
			return;

		// 設定を考慮して、効果発動
		// 親の場合
		JOB_TYPE	type = _myBehavior._param.jobType;
		switch( type)
		{
		case JOB_TYPE.WARRIOR:		// 戦士
			break;
		case JOB_TYPE.ARCHERY:		// 弓
			break;
		case JOB_TYPE.WIZARD:		// 魔法
			break;
		case JOB_TYPE.HEALER:		// 回復役
			break;
		}
	}
	/// <summary>
	/// アニメーション中イベントから実行（攻撃を受けた際のダメージ箇所エフェクト）
	/// </summary>
	private void SetEffectDamage()
	{
		if( _myBehavior == null)
			return;
	}

	/// <summary>
	/// スキル名の確認
	/// </summary>
	/// <param name="effectName">Effect name.</param>
	private bool ConvertSkillName( ref string effectName)
	{
		// IndexOf returns -1 when there is no colon and 0 for a leading colon; both keep the name
		// unchanged and allow the effect. Example: "Hit01:NAME" gives idx 5, skill "NAME", and
		// effectName becomes "Hit01".
		int idx = effectName.IndexOf( ":");
		// 無ければ抜ける
		if( idx <= 0){
			return true;
		}
		// 右の文字部分が処理しているスキルのタイプかどうかを判定
		string skill = effectName.Substring( idx + 1);
		// 左部分をエフェクト名として置き換え
		effectName = effectName.Substring( 0, idx);

		// スキルチェック
		SKILL_TYPE	skillType = SKILL_TYPE.MAX;
		// When the behavior has a skill helper, its SkillType wins; otherwise the integer
		// atvSkillID is cast straight to SKILL_TYPE, so both must share numbering. Both branches
		// overwrite the MAX start value.
		if( _myBehavior.skillUtil != null){
			skillType = _myBehavior.skillUtil.SkillType;
		} else {
			BattleParam		param = _myBehavior._param;
			skillType = (SKILL_TYPE)param.atvSkillID;
		}
		// スキルが一致した場合にエフェクト生成
		if( skillType == (SKILL_TYPE)System.Enum.Parse( typeof( SKILL_TYPE), skill)){
			return true;
		}
		return false;
	}

	/// <summary>
	/// アクション時に一緒に実行（誰に使うのこれ）
	/// </summary>
	public void ExecActionEvent()
	{
		if( _myBehavior == null)
			return;

		// Forwards the event to the behavior unchanged and adds nothing of its own.
		_myBehavior.ExecActionEvent();
	}

	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void ExecEffect( string effectName)
	{
		if( _myBehavior == null)
			return;

		// スキル一致チェック
		if( ConvertSkillName( ref effectName) == false){
			return;
		}

		// 設置位置キャラクター足下
		Vector3		vecPos = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
		Vector3		vecScale = _myBehavior._bodyTransform.localScale;

		// The fifth argument is true only when the character's direction is PLAYER. Spawned in
		// world space first, then parented below. Setting Transform.parent keeps the world
		// position, so the effect stays where it spawned and afterwards moves with the character.
		Transform t = BattleEffectManager.Get().SetParticleSystem( _bEffectHighPriority, "Prefab/" + effectName, vecPos, vecScale, _myBehavior._charaMat.GetDirection() == eCharaType.PLAYER, 0f, true);
		
		// 親に接続
		t.parent = _myBehavior._transform;
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void ExecEffectNoAttr( string effectName)
	{
		if( _myBehavior == null)
			return;

		// NoAttr variants play only when no effect flag bit is set at all. Any attribute bit, of
		// any kind, suppresses them.
		if( _myBehavior._param.effectFlag != 0)
			return;

		ExecEffect( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void ExecEffectFire( string effectName)
	{
		if( _myBehavior == null)
			return;

		// Fire variant plays only when the FIRE bit is set. The attribute checks are independent,
		// so a character with several bits set plays every matching variant the animation fires.
		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.FIRE) == false)
			return;

		ExecEffect( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void ExecEffectIce( string effectName)
	{
		if( _myBehavior == null)
			return;

		// Same gate as the Fire variant, checking the ICE bit.
		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.ICE) == false)
			return;

		ExecEffect( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void ExecEffectPoison( string effectName)
	{
		if( _myBehavior == null)
			return;

		// Same gate, checking the POISON bit.
		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.POISON) == false)
			return;

		ExecEffect( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void ExecEffectSlow( string effectName)
	{
		if( _myBehavior == null)
			return;

		// Same gate, checking the SLOW bit.
		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.SLOW) == false)
			return;

		ExecEffect( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void ExecEffectBlind( string effectName)
	{
		if( _myBehavior == null)
			return;

		// Same gate, checking the BLIND bit.
		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.BLIND) == false)
			return;

		ExecEffect( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeapon( string effectName)
	{
		if( _myBehavior == null)
			return;

		// スキル一致チェック
		if( ConvertSkillName( ref effectName) == false){
			return;
		}

		// Spawned at the origin with unit scale, and the fifth argument is always true here,
		// unlike ExecEffect. Position and rotation are overwritten once the effect is parented, so
		// the spawn values do not matter.
		Transform t = BattleEffectManager.Get().SetParticleSystem( _bEffectHighPriority, "Prefab/" + effectName, Vector3.zero, Vector3.one, true, 0f, true);

		// 親を武器に設定
		t.parent = _transformWeapon;
		// 場所を微調整
		t.localPosition = Vector3.zero;
		// 回転を微調整
		t.localRotation = Quaternion.identity;
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeaponNoAttr( string effectName)
	{
		if( _myBehavior == null)
			return;

		// Same no-attribute gate as ExecEffectNoAttr, applied to the main-weapon anchor.
		if( _myBehavior._param.effectFlag != 0)
			return;

		AttachEffectWeapon( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeaponFire( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.FIRE) == false)
			return;

		AttachEffectWeapon( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeaponIce( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.ICE) == false)
			return;

		AttachEffectWeapon( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeaponPoison( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.POISON) == false)
			return;

		AttachEffectWeapon( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeaponSlow( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.SLOW) == false)
			return;

		AttachEffectWeapon( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeaponBlind( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.BLIND) == false)
			return;

		AttachEffectWeapon( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeapon2( string effectName)
	{
		if( _myBehavior == null)
			return;

		// スキル一致チェック
		if( ConvertSkillName( ref effectName) == false){
			return;
		}

		// Same steps as AttachEffectWeapon, but the anchor is the sub-weapon node.
		Transform t = BattleEffectManager.Get().SetParticleSystem( _bEffectHighPriority, "Prefab/" + effectName, Vector3.zero, Vector3.one, true, 0f, true);
		// 親を武器に設定
		t.parent = _transformWeapon2;
		// 場所を微調整
		t.localPosition = Vector3.zero;
		// 回転を微調整
		t.localRotation = Quaternion.identity;
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeapon2NoAttr( string effectName)
	{
		if( _myBehavior == null)
			return;

		// Same no-attribute gate, applied to the sub-weapon anchor.
		if( _myBehavior._param.effectFlag != 0)
			return;

		AttachEffectWeapon2( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeapon2Fire( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.FIRE) == false)
			return;

		AttachEffectWeapon2( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeapon2Ice( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.ICE) == false)
			return;

		AttachEffectWeapon2( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeapon2Poison( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.POISON) == false)
			return;

		AttachEffectWeapon2( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeapon2Slow( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.SLOW) == false)
			return;

		AttachEffectWeapon2( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectWeapon2Blind( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.BLIND) == false)
			return;

		AttachEffectWeapon2( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectExtra( string effectName)
	{
		if( _myBehavior == null)
			return;

		// スキル一致チェック
		if( ConvertSkillName( ref effectName) == false){
			return;
		}

		// Spawned at the origin with unit scale, then moved onto the extra bone.
		Transform t = BattleEffectManager.Get().SetParticleSystem( _bEffectHighPriority, "Prefab/" + effectName, Vector3.zero, Vector3.one, true, 0f, true);
		// 回転情報記録
		Quaternion	rot = t.localRotation;
		// 親を追加の骨に設定
		t.parent = _transformExtra;
		// 場所を微調整
		t.localPosition = Vector3.zero;
		// 回転を微調整
		t.localRotation = rot;
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectExtraNoAttr( string effectName)
	{
		if( _myBehavior == null)
			return;

		// Same no-attribute gate, applied to the extra-bone anchor.
		if( _myBehavior._param.effectFlag != 0)
			return;

		AttachEffectExtra( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectExtraFire( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.FIRE) == false)
			return;

		AttachEffectExtra( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectExtraIce( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.ICE) == false)
			return;

		AttachEffectExtra( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectExtraPoison( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.POISON) == false)
			return;

		AttachEffectExtra( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectExtraSlow( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.SLOW) == false)
			return;

		AttachEffectExtra( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectExtraBlind( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.BLIND) == false)
			return;

		AttachEffectExtra( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectCenter( string effectName)
	{
		if( _myBehavior == null)
			return;

		// スキル一致チェック
		if( ConvertSkillName( ref effectName) == false){
			return;
		}

		// 設置位置フィールド中央
		Vector3		vecPos = new Vector3( 4.5f, 0f, 2.25f);

		// Because the parent is set after spawning with the world position kept, the effect starts
		// at the fixed point and then moves with the character.
		Transform t = BattleEffectManager.Get().SetParticleSystem( _bEffectHighPriority, "Prefab/" + effectName, vecPos, Vector3.one, (_myBehavior._charaMat.GetDirection() == eCharaType.PLAYER), 0f, true);
		
		// 親に接続
		t.parent = _myBehavior._transform;
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectCenterNoAttr( string effectName)
	{
		if( _myBehavior == null)
			return;

		// Same no-attribute gate, applied to the fixed-point anchor.
		if( _myBehavior._param.effectFlag != 0)
			return;

		AttachEffectCenter( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectCenterFire( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.FIRE) == false)
			return;

		AttachEffectCenter( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectCenterIce( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.ICE) == false)
			return;

		AttachEffectCenter( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectCenterPoison( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.POISON) == false)
			return;

		AttachEffectCenter( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectCenterSlow( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.SLOW) == false)
			return;

		AttachEffectCenter( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void AttachEffectCenterBlind( string effectName)
	{
		if( _myBehavior == null)
			return;

		if( Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.BLIND) == false)
			return;

		AttachEffectCenter( effectName);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void ExecShakeCamera( string param)
	{
		if( _myBehavior == null)
			return;

		// The event's string argument is ignored, and the shake always uses the same two values.
		CameraManager.Get().SetShake( 1f, 1f);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void ExecSound( string soundName)
	{
		if( _myBehavior == null)
			return;

		// The sound name is passed through unchanged: unlike the effect events, there is no
		// ":SKILL" suffix handling, so a colon stays part of the name. It plays at the character's
		// current position.
		SoundManager.GetSePlayer().PlaySE( soundName, _myBehavior._transform.position, 1f, false);
	}
	/// <summary>
	/// エフェクトアニメ用再生イベント
	/// </summary>
	public void ExecResetZoom( string param)
	{
		if( _myBehavior == null)
			return;

		// The event's string argument is ignored, and the zoom reset always runs once the behavior
		// is set.
		CameraManager.Get().ResetZoom();
	}

}
