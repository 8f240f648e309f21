/*
 * Drives how one character looks each frame: the material multiply and additive colours, a red or
 * purple damage flash, a gradual turn between two facings, a position shake and renderer blinking.
 * Awake caches the SkinnedMeshRenderer, its original mesh and texture, a bounds radius and the
 * parent's CharaBehavior. Each Update picks a colour mode from that behavior's status during
 * battle, or keeps a heal pulse running. It then works out a single additive colour, runs the
 * damage fade, turning, shake and blinks, and writes the additive colour last. Most public setters
 * only arm fields and timers that later Updates consume, while SetBaseColor and SetBlendRate write
 * the multiply colour at once.
 */
using UnityEngine;

/// <summary>
/// キャラクター用マテリアル制御
/// </summary>
public class CharaMaterial : MonoBehaviour
{
	/// <summary>
	/// マテリアルのマジックナンバーを落とす
	/// </summary>
	private enum eMatMode
	{
		None = 0,		// 通常
		ParamUp,		// パラメータアップ時
		Stop,			// 停止時
		Heal,			// 回復時
		SteelGuard,		// 鉄壁
	};

	/// <summary>
	/// 揺らすマジックナンバー
	/// </summary>
	public enum eShakeMode
	{
		/// <summary>
		/// OneShot and OneShotX shake on y and x with an amplitude that decays to zero; AllTime
		/// shakes on x at full amplitude with no end time.
		/// </summary>
		None = 0,
		OneShot,
		AllTime,
		OneShotX,
	};

	private Transform			_myTransform;
	private SkinnedMeshRenderer	_renderer;
	private Mesh				_orgMesh;
	private Texture				_orgTexture;
	private float				_orgBoundRadius;
	/// <summary>
	/// Scaled-down radius returned by GetBoundsRadius; it equals the original radius when that is
	/// 0.8 or less.
	/// </summary>
	private float				_newBoundRadius;
		
	private CharaBehavior	_myBehavior;			// attachされているCharaBehavior

	private Color			_baseColor;				// マテリアルのベースカラー
	private float			_blendRate;				// ブレンドレート

	private eMatMode		_matMode;				// 現在のステータスを元にしたマテリアルのモード
	/// <summary>
	/// Seconds spent in the current mode; ParamUp wraps it and Heal uses it as an end time.
	/// </summary>
	private	float			_modeCount;				// モードの時間制御用カウンタ
	private float			_modeCount1;			// 汎用モードカウンタ

	/// <summary>
	/// Starts above _dmgCountMax so the flash holds at full colour for a moment before fading.
	/// </summary>
	private float			_dmgCount = 0;			// ダメージ受けた時のカウンタ
	private float			_dmgCountMax = 0;		// 同上　MAX値
	private bool			_dmgPoison = false;		// 毒ダメージ

	private bool			_isVisible;				// キャラの表示フラグ
	/// <summary>
	/// While positive, and Blink2 is off, the renderer flickers; when it runs out the renderer
	/// settles on _isVisible.
	/// </summary>
	private float			_visibleTimer;			// 表示非表示を切り替えた時に一瞬強制的に表示状態にするタイマー

	private bool			_isBlink;				// ライトが光るようなエフェクトを入れるフラグ
	private	bool			_isBone;				// ボーン状態フラグ

	private float			_blinkTimer;			// 点滅処理用タイマー

	private	bool			_isBlink2;
	private float			_blink2Timer;

	/// <summary>
	/// 1 means player facing and 0 enemy facing; Update moves this value toward _DirectionTarget.
	/// </summary>
	private float			_DirectionCurrent;		// 向きを制御するための現在値
	private float			_DirectionTarget;		// 向きを制御するための　目標値

	private eShakeMode		_ShakeMode	= eShakeMode.None;	// シェイクモード
	private float			_ShakeCount;					// シェイク中のカウンタ
	private float			_ShakeCountMax;					// シェイク中　MAX値
	private float			_ShakeScale;					// シェイク中のスケール
	private Vector3			_ShakeDefPos;					// シェイク前のデフォルト位置

	//--------------------------------------------------------------
	// 初期設定・インスタンス削除時
	//--------------------------------------------------------------
	public void Awake()
	{
		// 変数の初期化
		//
		_myTransform	= transform;
		// A SkinnedMeshRenderer must exist on this object or a child, because every later renderer
		// access depends on it.
		_renderer		= gameObject.GetComponentInChildren< SkinnedMeshRenderer >();
		_renderer.castShadows	= false;
		_renderer.receiveShadows= false;
		_orgMesh			= _renderer.sharedMesh;
		_orgTexture			= _renderer.material.mainTexture;
		// Example: a bounds height of 2.4 gives 1.2; sca = max(1/1.4, 0.5) ≈ 0.714, so the new
		// radius is min(0.857, 1.3) ≈ 0.857.
		_orgBoundRadius		= _renderer.bounds.size.y * 0.5f;
		_newBoundRadius		= _orgBoundRadius;
		if( _orgBoundRadius > 0.8f )
		{
			float sca	= Mathf.Max( 1f / (1f+(_orgBoundRadius - 0.8f)), 0.5f );
			_newBoundRadius	= Mathf.Min( _orgBoundRadius * sca, 1.3f );
		}
		_baseColor			= Color.white;
		_blendRate			= 1.0f;
		_matMode			= eMatMode.None;

		_isVisible			= true;
		_visibleTimer		= 0;

		_isBlink			= false;
		_isBone				= false;

		_isBlink2			= false;

		_ShakeMode			= eShakeMode.None;
		// Rest position that every shake offset is added to and that a finished shake snaps back
		// to.
		_ShakeDefPos		= _myTransform.localPosition;

		// 親を探して、CharaBehaviorスクリプトがあるか調べる
		// （フレームごとの状態チェック処理をここで行いたくないので、ここで有無を調べておく）
		if( _myTransform.parent != null )
		{
			// Looked up once; without it CheckMatMode always returns None and SetBone plays no
			// effect.
			_myBehavior = _myTransform.parent.GetComponent< CharaBehavior >();
		}
	}
	//--------------------------------------------------------------
	// 設定されたキャラのマテリアルの値をリセットする
	//--------------------------------------------------------------
	public void resetCharaMaterial()
	{
		_baseColor					= Color.white;
		_blendRate					= 1.0f;
		_matMode					= eMatMode.None;
		_modeCount					= 0f;					// モードの時間制御用カウンタ
		_modeCount1					= 0f;					// 汎用モードカウンタ
		_dmgCount					= 0f;					// ダメージ受けた時のカウンタ
		_dmgCountMax				= 0f;					// 同上　MAX値
		_dmgPoison					= false;				// 毒ダメージ
		_isVisible					= true;					// キャラの表示フラグ
		_visibleTimer				= 0;
		_isBlink					= false;
		_blinkTimer					= 0f;					// 点滅処理用タイマー
		_isBlink2					= false;
		_blink2Timer				= 0f;					// 点滅処理用タイマー
		_ShakeMode					= eShakeMode.None;		// シェイクモード
		_ShakeCount					= 0f;					// シェイク中のカウンタ
		_ShakeCountMax				= 0f;					// シェイク中　MAX値
		_ShakeScale					= 1f;					// シェイク中のスケール
		_ShakeDefPos				= _myTransform.localPosition;	// シェイク前のデフォルト位置
		// BONE状態解除
		_isBone = false;
		// Undoes any SetBone swap whatever the current bone state.
		_renderer.sharedMesh = _orgMesh;
		_renderer.material.mainTexture = _orgTexture;
		// Reapplies the ground tint as the base colour so the multiply colour is written again
		// after the reset.
		if( GroundManager.Get() )
		SetBaseColor( GroundManager.Get().GetCharaColor() );
		else
		SetBaseColor( _baseColor );
	}

	/// <summary>
	/// Applies the ground colour correction once, if GroundManager exists; otherwise the base
	/// colour stays white.
	/// </summary>
	public void Start()
	{
		// 地上画面でかかる色補正データ取ってカラー補正掛ける
		if( GroundManager.Get() )
		SetBaseColor( GroundManager.Get().GetCharaColor() );
	}

	public void OnDestroy()
	{
		this._myTransform = null;
		this._renderer = null;
		this._orgMesh = null;
		this._orgTexture = null;
		this._myBehavior = null;
	}
	//--------------------------------------------------------------
	// 初期設定
	//--------------------------------------------------------------	
	public void InitDirection(eCharaType type)
	{
		// Setting current equal to target means Update does no turning and leaves the existing
		// rotation alone.
		_DirectionTarget = (type == eCharaType.PLAYER) ? 1f : 0f;
		_DirectionCurrent = _DirectionTarget;
	}
	//--------------------------------------------------------------
	// 更新
	//--------------------------------------------------------------	
	public void Update()
	{
		bool isUpDate		= false;				// カラーを更新するかフラグ
		Color newAddColor	= Color.black;			// 加算するカラー


		// A heal pulse set by SetHeal is not replaced by the status check until it ends on its
		// own.
		if( _matMode != eMatMode.Heal )
		{
			// マテリアルモード
			eMatMode newMatMode = CheckMatMode();
			if( _matMode != newMatMode )
			{
				// モードが変わるときにまだ時間経過が終わってないモードだった場合は
				// 終わってないモードの反映を終了

				isUpDate		= true;
				newAddColor		= Color.black;

				// Leaving a mode drops any damage tint back to the base colour; the additive
				// colour goes to black below.
				SetBlendColor( _baseColor );
				_matMode		= newMatMode;
				_modeCount		= 0f;
			}
		}
		switch( _matMode )
		{
		case eMatMode.ParamUp:
			{
				float	tMod	= 0.7f;
				_modeCount	+= Time.deltaTime;
				if( _modeCount > tMod )
				{
					_modeCount -= tMod;
				}
				// ParamUp pulses every 0.7 s: at 0.35 s, t2 = 1 and the additive colour is (0.4,
				// 0.35, 0, 0.5); at 0 and 0.7 s it is black.
				float	t2 = Mathf.Sin(Mathf.PI * _modeCount/tMod);

				isUpDate		= true;
				newAddColor		= new Color( 0.8f, 0.7f, 0f, 1f ) * t2 * 0.5f;
			}
			break;
		case eMatMode.Stop:
			{
				isUpDate		= true;
				newAddColor		= Color.white * 0.5f;
			}
			break;
		case eMatMode.Heal:
			{
				// 回復時だけは少し特殊です。
				float	tMod		= 1f;
				_modeCount	+= Time.deltaTime;
				// Heal is a single green pulse lasting 1 s that peaks at half green at 0.5 s, then
				// falls back to None so the status check runs again next frame.
				if( _modeCount < tMod )
				{
					float	t2 = Mathf.Sin(Mathf.PI * _modeCount/tMod);

					isUpDate		= true;
					newAddColor		= Color.green * t2 * 0.5f;
				}
				else
				{
					_matMode		= eMatMode.None;

					isUpDate		= true;
					newAddColor		= Color.black;
				}
			}
			break;
		case eMatMode.SteelGuard:
			{
				isUpDate		= true;
				newAddColor		= Color.cyan;
			}
			break;
		}

		if( _dmgCount > 0 )
		{
			_dmgCount -= Time.deltaTime;

			if( _dmgCount > 0 )
			{
				// Example after SetDamage: _dmgCount 0.4 over max 0.3 clamps t to 1 for the first
				// 0.1 s, then t falls linearly to 0 at 0.4 s. ignoreRate keeps the blend rate off
				// the flash colour, which is applied only to the base part.
				float	t = Mathf.Min( 1f, _dmgCount / _dmgCountMax );
				if( _dmgPoison )
				{
					SetBlendColor( new Color( 1f, 0f, 1f, 1f ) * t + _baseColor * (1f-t) * _blendRate, true );
				}
				else
				{
					SetBlendColor( Color.red * t + _baseColor * (1f-t) * _blendRate, true );
				}
			}
			else
			{
				// On the frame the flash ends, the base colour is written back with the blend
				// rate.
				SetBlendColor( _baseColor );
			}
		}
		// 向きを調整
		if( Mathf.Abs( _DirectionCurrent - _DirectionTarget ) > 0.1f )
		{
			// Moves 10% of the remaining gap per frame and stops within 0.1 of the target, so the
			// current value never quite reaches it and the turn speed depends on frame rate.
			_DirectionCurrent = _DirectionCurrent + ((_DirectionTarget - _DirectionCurrent) * 0.1f );

			// The rotation is rebuilt from identity each time: first a 45° pitch, then a yaw about
			// the tilted local axis that goes from 135° (enemy) toward 225° (player).
			_myTransform.rotation = Quaternion.identity;
			_myTransform.Rotate( new Vector3(45f, 0f, 0f) );						// 45度下向かせる
			_myTransform.Rotate( new Vector3(0f, 135f+(90f*_DirectionCurrent), 0f) );	// 45度上向いてたん で、法線ベクトルを90度振る
		}
		if( _ShakeMode != eShakeMode.None )
		{
			switch( _ShakeMode )
			{
			case eShakeMode.OneShotX:
				{
					_ShakeCount -= Time.deltaTime;

					if( _ShakeCount > 0 )
					{
						Vector3 wkPos = _ShakeDefPos;
						float wkShake = _ShakeCount / _ShakeCountMax;
						float wkScale = 0.1f * _ShakeScale;
						float wkLevel0 = 5000f;
						float wkLevel1 = 13000f;
						float wkLevel2 = 0.02f;
						// The offset is 0.1×scale times the remaining fraction, from a sine at
						// 5000°/s (about 13.9 Hz) plus a 2%-size sine at 13000°/s.
						wkPos.x = wkPos.x + wkScale * wkShake * Mathf.Sin( wkLevel0 * Mathf.Deg2Rad * _ShakeCount );
						wkPos.x = wkPos.x + wkScale * wkShake * wkLevel2 * Mathf.Sin( wkLevel1 * Mathf.Deg2Rad * _ShakeCount );

						_myTransform.localPosition = wkPos;
					}
					else
					{
						// When time runs out the transform snaps back to the rest position and
						// shaking stops.
						_myTransform.localPosition = _ShakeDefPos;
						_ShakeMode = eShakeMode.None;
					}
				}
				break;
			case eShakeMode.OneShot:
				{
					_ShakeCount -= Time.deltaTime;

					if( _ShakeCount > 0 )
					{
						Vector3 wkPos = _ShakeDefPos;
						float wkShake = _ShakeCount / _ShakeCountMax;
						float wkScale = 0.1f * _ShakeScale;
						float wkLevel0 = 5000f;
						float wkLevel1 = 13000f;
						float wkLevel2 = 0.02f;
						// The same decaying shake as OneShotX, but on the y axis.
						wkPos.y = wkPos.y + wkScale * wkShake * Mathf.Sin( wkLevel0 * Mathf.Deg2Rad * _ShakeCount );
						wkPos.y = wkPos.y + wkScale * wkShake * wkLevel2 * Mathf.Sin( wkLevel1 * Mathf.Deg2Rad * _ShakeCount );

						_myTransform.localPosition = wkPos;
					}
					else
					{
						_myTransform.localPosition = _ShakeDefPos;
						_ShakeMode = eShakeMode.None;
					}
				}
				break;

			case eShakeMode.AllTime:
				{
					// The counter only grows here, so this shake runs at full amplitude until
					// SetShake picks another mode.
					_ShakeCount += Time.deltaTime;

					Vector3 wkPos = _ShakeDefPos;
					float wkScale = 0.1f * _ShakeScale;


					float wkLevel0 = 5000f;
					float wkLevel1 = 13000f;
					float wkLevel2 = 0.02f;
					wkPos.x = wkPos.x + wkScale * Mathf.Sin( wkLevel0 * Mathf.Deg2Rad * _ShakeCount );
					wkPos.x = wkPos.x + wkScale * wkLevel2 * Mathf.Sin( wkLevel1 * Mathf.Deg2Rad * _ShakeCount );

					_myTransform.localPosition = wkPos;
				}
				break;
			}
		}
		//--------------------------------------------------
		// ブリンク
		//
		if( _isBlink == true )
		{
			float	tMod	= 0.5f;
			_blinkTimer	+= Time.deltaTime;
			if( _blinkTimer > tMod )
			{
				_blinkTimer -= tMod;
			}

			float	t2 = Mathf.Sin(Mathf.PI * _blinkTimer/tMod);

			isUpDate	= true;
			// Blink is applied after the mode colour and replaces it: a white pulse every 0.5 s
			// that peaks at 0.3.
			newAddColor	= Color.white * t2 * 0.3f;
		}
		//--------------------------------------------------
		// ブリンク２
		//
		if( _isBlink2 == true )
		{
			float	blink2Max	= 0.15f;
			_blink2Timer	+= Time.deltaTime;
			if( _blink2Timer > blink2Max )
			{
				_blink2Timer -= blink2Max;

				// Blink2 turns the renderer on and off every 0.15 s, whatever _isVisible says.
				_renderer.enabled = !(_renderer.enabled);
			}
		}
		else
		{
			//
			// フレームランダムで表示されたりされなかったりを防ぐ対策
			//
			if( _visibleTimer > 0 )
			{
				float	visibleMax	= 0.15f;
				_visibleTimer	-= Time.deltaTime;
				// This flicker shares _blink2Timer with Blink2 and uses the same 0.15 s toggle.
				_blink2Timer	+= Time.deltaTime;
				if( _visibleTimer <= 0 )
				{
					// At the end of the 1 s window the renderer is forced to the requested
					// visibility, whatever state the toggling left it in.
					_renderer.enabled	= _isVisible;
				}
				else if( _blink2Timer > visibleMax )
				{
					_blink2Timer -= visibleMax;

					_renderer.enabled = !(_renderer.enabled);
				}
			}
		}

		// When nothing set the flag, the materials keep whatever additive colour they last
		// received.
		if( isUpDate == true )
		{
			SetAddColor( newAddColor );
		}
	}

	//--------------------------------------------------------------
	// ステータスを元に、マテリアルの状態を決める関数
	//--------------------------------------------------------------
	private eMatMode CheckMatMode()
	{
		// Priority is SteelGuard, then Stop, then ParamUp; BattleManager.Get() must be non-null
		// whenever a behavior is attached.
		eMatMode	newMode = eMatMode.None;

		// バトルシーン中以外は通常のまま
		if( _myBehavior != null && BattleManager.Get().GetBattleSequence() == BattleManager.eBattleSeq.Battle )
		{
			CharaStatus	status = _myBehavior._charaStatus;

			if( status.isSteelGuard() )
			{
				newMode = eMatMode.SteelGuard;
			}
			else if( status.isStop() )
			{
				newMode = eMatMode.Stop;
			}
			else if (_myBehavior._param.isAbilityAttackPowerUp() ||
				_myBehavior._param.isAbilityDefencePowerUp() ||
				_myBehavior._param.chainStoryAtk > 1 ||
				status.GetSupportAttack() > 1 ||
				status.GetSupportGuard() > 0 ||
				status.GetSupportRegist() != 0 ||
				status.GetShieldRegist() != 0 ||
				status.GetSupportFlag() != 0 ||
				_myBehavior._param.isBattleConditionUp())
			{
				newMode = eMatMode.ParamUp;
			}
		}
		return	newMode;
	}

	//--------------------------------------------------------------
	// スキルが使えるかどうかチェック
	//--------------------------------------------------------------
	private bool CheckSkillEnable()
	{
		// True only for player characters whose job's mana element has at least the skill cost
		// available in the mana gauge panel.
		if( _myBehavior != null && _myBehavior._type == eCharaType.PLAYER )
		{
			ELEMENT_TYPE job = Constants.GetJobMana( _myBehavior._param.jobType );
			if (InterfaceManager.Get().GetManaGagePanel().IsExistEnoughMana( job, _myBehavior._param.skillCost ) )
			{
				return true;
			}
		}
		return	false;
	}
	


	//--------------------------------------------------------------
	// 使われているマテリアルのベースカラーを変更する
	//--------------------------------------------------------------
	public void SetBaseColor( Color	col )
	{
		// Later calls to SetBlendColor(_baseColor) and SetBlendRate reuse this stored colour.
		_baseColor = col;
		SetBlendColor( col );
	}
	public void SetBlendColor( Color col )
	{
		SetBlendColor( col, false );
	}
	public void SetBlendColor( Color col, bool ignoreRate )
	{
		foreach( Material mat in _renderer.materials )
		{
			// Writes every material the renderer uses; unless ignoreRate is set, the colour is
			// scaled by _blendRate, so 0.5 halves all channels.
			mat.color = col * (ignoreRate ? 1f : _blendRate);
		}
	}
	//--------------------------------------------------------------
	// 使われているマテリアルの加算カラーを変更する
	//--------------------------------------------------------------
	public void SetAddColor( Color	col )
	{
		foreach( Material mat in _renderer.materials )
		{
			// Sets the "_AddColor" shader property on every material the renderer uses.
			mat.SetColor( "_AddColor", col );
		}
	}
	//--------------------------------------------------------------
	// ダメージ処理
	//--------------------------------------------------------------
	public void SetDamage( bool isPoison )
	{
		_dmgCountMax	= 0.3f;
		// Total flash time is 0.4 s, with the fade computed against 0.3 s; see Update.
		_dmgCount		= 0.4f;
		_dmgPoison		= isPoison;
	}
	//--------------------------------------------------------------
	// 揺らす処理
	//--------------------------------------------------------------
	public void SetShake( eShakeMode mode, float time, float scale )
	{
		_ShakeMode = mode;
		switch( mode )
		{
		case eShakeMode.OneShotX:
		case eShakeMode.OneShot:
			// The current and starting counts are both set to time, so the decay fraction starts
			// at 1.
			_ShakeCount = _ShakeCountMax = time;
			_ShakeScale = scale;
			break;

		case eShakeMode.AllTime:
			// AllTime keeps the old counter, so the sine phase carries on from where it was.
			_ShakeScale = scale;
			break;
		}
	}

	public eShakeMode GetShakeMode()
	{
		return _ShakeMode;
	}
	//--------------------------------------------------------------
	// 回復カラーON
	//--------------------------------------------------------------
	public void SetHeal()
	{
		// Restarts the 1 s green pulse even if one is already running.
		_matMode	= eMatMode.Heal;
		_modeCount	= 0f;
	}

	//--------------------------------------------------------------
	// 表示非表示切り替え
	//--------------------------------------------------------------
	public void SetVisible( bool	flag )
	{
		// Only a real change starts the 1 s flicker window, so repeated calls with the same value
		// do not restart it.
		if( _isVisible != flag )
		{
			_renderer.enabled	= flag;
			_isVisible			= flag;
			_visibleTimer		= 1f;
		}
	}

	//--------------------------------------------------------------
	// 表示非表示強制切り替え
	//--------------------------------------------------------------
	public void SetVisibleForce( bool	flag )
	{
		if( _isVisible != flag )
		{
			_renderer.enabled	= flag;
			_isVisible			= flag;
			// A zero timer skips the flicker, so the change shows at once.
			_visibleTimer		= 0f;
		}
	}
	//--------------------------------------------------------------
	// 向き切り替え
	//--------------------------------------------------------------
	public void SetDirection( eCharaType type )
	{
		// Only the target changes; Update turns the model toward it over later frames.
		_DirectionTarget = (type == eCharaType.PLAYER) ? 1f : 0f;
	}
	public eCharaType GetDirection()
	{
		// Maps the 0/1 target back to a type using a 0.5 threshold.
		return	(_DirectionTarget > 0.5f) ? eCharaType.PLAYER : eCharaType.ENEMY;
	}
	
	//--------------------------------------------------------------
	// 点滅エフェクト切り替え
	//--------------------------------------------------------------
	public void SetBlink( bool enable )
	{
		_isBlink = enable;
		if( _isBlink )
		{
			_blinkTimer = 0;
		}
		else
		{
			// Clears the additive colour at once; the next Update may write a mode colour again.
			SetAddColor( Color.black );
		}
	}
	public void SetBlink2( bool enable )
	{
		_isBlink2 = enable;
		if( _isBlink2 != true )
		{
			// Turning Blink2 off restores the renderer to the last requested visibility.
			_renderer.enabled			= _isVisible;
		}
		else
		{
			_blink2Timer= 0;
		}
	}

	
	//--------------------------------------------------------------
	// ボーン状態に変更
	//--------------------------------------------------------------
	public void SetBone( bool enable )
	{
		// Only a change of state acts, so repeated calls with the same value neither swap meshes
		// nor replay the flash.
		if( enable == true && _isBone == false )
		{
			_isBone = true;
			// The bone mesh and texture come from BattleEffectManager; the originals saved in
			// Awake are restored below.
			_renderer.sharedMesh			= BattleEffectManager.Get().getBoneMesh();
			_renderer.material.mainTexture	= BattleEffectManager.Get().getBoneTexture();
			
			// エフェクト再生
			if( _myBehavior != null )
			{
				// The flash plays at the behavior's position plus the ground effect offset, scaled
				// like its body.
				Vector3	playPosition	= _myBehavior._transform.position + GroundManager.GetOffsetEffect();
				Vector3	scale				= _myBehavior._bodyTransform.localScale;
				BattleEffectManager.Get().SetParticleSystem( false, "Prefab/BtEffect_PostFlash", playPosition, scale );	// ボーン状態
			}
		}
		else if( enable == false && _isBone == true )
		{
			_isBone = false;
			_renderer.sharedMesh			= _orgMesh;
			_renderer.material.mainTexture	= _orgTexture;
			
			// エフェクト再生
			if( _myBehavior != null )
			{
				Vector3	playPosition	= _myBehavior._transform.position + GroundManager.GetOffsetEffect();
				Vector3	scale				= _myBehavior._bodyTransform.localScale;
				BattleEffectManager.Get().SetParticleSystem( false, "Prefab/BtEffect_PostFlash", playPosition, scale );	// ボーン状態
			}
		}
	}
	public void SetBlendRate ( float rate )
	{
		// The new rate is applied to the stored base colour straight away.
		_blendRate = rate;
		SetBlendColor ( _baseColor );
	}
	public float GetBoundsRadius()
	{
		// Returns the radius scaled down in Awake, not the raw half-height.
		return	_newBoundRadius;
	}
	public float GetOrgBoundsRadius()
	{
		return	_orgBoundRadius;
	}
}
