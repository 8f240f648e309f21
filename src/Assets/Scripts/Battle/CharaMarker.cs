/*
 * Draws the floor marker under a battle character, makes it pulse on demand, and lays out range
 * overlays for the character's job and active skill. Awake loads the marker prefab, parents it to
 * the character and colors it by job. Start lifts it by the character index. Update runs the blink
 * animation that SetBlink starts and stops. DispJobRange and DispSkillRange first clear old
 * overlays, then spawn quads tagged "RangeMark" from the square or circle resource they are given.
 * The static marker and list are shared by every instance, so only one skill display exists at a
 * time, and DispSkillRange_Update moves it each frame.
 */
using UnityEngine;
using chUtils;
using System.Collections.Generic;

public class CharaMarker : MonoBehaviour {

	/// <summary>
	/// Length in seconds of one pulse of the brightness and shrink cycle in Update, and the value
	/// the counter is reset to after each pulse.
	/// </summary>
	const float _blinkTime = 0.5f;
	/// <summary>
	/// Length in seconds of the opening phase in which the marker shrinks from four times its size
	/// back to base size; it is played once per SetBlink(true).
	/// </summary>
	const float _scaleTime = 0.2f;

	/// <summary>
	/// Owning character, taken from the same GameObject; its transform, job, index and status
	/// decide where the marker goes and how big it is.
	/// </summary>
	CharaBehavior	_myBehavior;

	Transform		_markerTransform;
	/// <summary>
	/// Per-renderer material from renderer.material, so tinting it in Update recolors only this
	/// marker and not the shared prefab asset.
	/// </summary>
	Material		_markerMaterial;
	
	/// <summary>
	/// Resting color and scale that SetBlink(false) restores; the blink colors and sizes are
	/// offsets from these.
	/// </summary>
	Color			_baseColor;
	Vector3			_baseScale;
	/// <summary>
	/// Counts down in seconds while blinking. Above _blinkTime the marker is in the scale phase,
	/// and at or below it the marker is in the pulse phase.
	/// </summary>
	float			_blinkCounter;
	bool			_blinkFlag;

	// 攻撃ボーナスを受ける範囲マーカー
	static Transform s_skillRangeMarker;
	/// <summary>
	/// Skill overlays that come in several pieces (grid cells or one per character). The
	/// single-piece case uses s_skillRangeMarker instead, and ClearRangeMark empties both.
	/// </summary>
	static List<Transform> s_skillRangeMarkerList = new List<Transform>();

	/// <summary>
	/// Runs before Start, so the marker transform and material exist before any Set or Disp call.
	/// GetComponent needs a CharaBehavior on the same object; without one, every later access
	/// fails.
	/// </summary>
	public void Awake () {
		_myBehavior = GetComponent<CharaBehavior>();

		Vector3 firstPos = transform.position;
		GameObject markerObject = Instantiate(Resources.Load("Effect/Prefab/eff_framemarker"),
											   firstPos,
											   Quaternion.identity) as GameObject;
		_markerTransform = markerObject.transform;
		// The marker becomes a child of the character, so it follows the character without any
		// per-frame code.
		_markerTransform.parent = _myBehavior._transform;
		
		Renderer markerRend = markerObject.renderer;
		_markerMaterial = markerRend.material;

		_baseColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
		// Read after parenting, so this is the scale relative to the character; blink scaling
		// multiplies this value.
		_baseScale = _markerTransform.localScale;

		// Job types not listed here keep the full red set just above.
		switch( _myBehavior._param.jobType ){
		case JOB_TYPE.WARRIOR:
			_baseColor = new Color( 230.0f/255.0f, 45.0f/255.0f, 45.0f/255.0f, 1.0f );
			break;
		case JOB_TYPE.ARCHERY:
			_baseColor = new Color( 205.0f/255.0f, 185.0f/255.0f, 30.0f/255.0f, 1.0f );
			break;
		case JOB_TYPE.WIZARD:
			_baseColor = new Color( 150.0f/255.0f, 70.0f/255.0f, 215.0f/255.0f, 1.0f );
			break;
		case JOB_TYPE.HEALER:
			_baseColor = new Color( 65.0f/255.0f, 255.0f/255.0f, 65.0f/255.0f, 1.0f );
			break;
		case JOB_TYPE.SHIELD:
			_baseColor = new Color( 0.0f/255.0f, 45.0f/255.0f, 255.0f/255.0f, 1.0f );
			break;
		}

		_markerMaterial.color = _baseColor;
	}

	// Use this for initialization
	public virtual void Start () {
		// Starts idle; Update does nothing until SetBlink(true) is called.
		_blinkCounter = 0.0f;
		_blinkFlag = false;
		Vector3 pos = _markerTransform.position;
		// Each character's marker sits at its own small height above the floor: index 0 gives
		// 0.01, index 2 gives 0.03. The y set here is a world position, so it replaces the height
		// the character had at spawn.
		pos.y = 0.01f * (_myBehavior._index + 1);
		_markerTransform.position = pos;
	}

	public void OnDestroy()
	{
		_myBehavior = null;
		_markerTransform = null;
		_markerMaterial = null;
	}

	// Update is called once per frame
	public void Update () {
		// Time.deltaTime is subtracted before the test, so a frame that crosses zero only resets
		// the counter and keeps the previous frame's color and scale.
		if( _blinkFlag ){
			if( (_blinkCounter -= Time.deltaTime) > 0.0f ){
				if( _blinkCounter > _blinkTime ){
					// timeRate goes from 1 to 0 across the 0.2 s phase. At counter 0.6, timeRate
					// is 0.5 and the scale is 2.5 times base; at 0.7 it is 4 times base.
					float timeRate = (_blinkCounter - _blinkTime) / _scaleTime;
					_markerTransform.localScale = _baseScale * (1.0f + (timeRate * 3.0f));
				}
				else {
					// The sine rises from 0 to 1 and falls back as the counter goes from 0.5 to 0.
					// At its peak, at counter 0.25, the color gains half white and the marker is
					// 10% smaller.
					float sinValue = Mathf.Sin( _blinkCounter / _blinkTime * Mathf.PI );
					_markerMaterial.color = _baseColor + (Color.white * sinValue * 0.5f);
					_markerTransform.localScale = _baseScale * (1.0f - (sinValue * 0.1f));
				}
			}
			else{
				// Restarts only the pulse phase, so later cycles skip the grow-in and repeat every
				// 0.5 s.
				_blinkCounter = _blinkTime;
			}
		}
	}

	/// <summary>
	/// Turning on starts the counter at 0.7 s so the scale phase plays first. Turning off restores
	/// base color and scale at once, because Update stops touching them.
	/// </summary>
	public void SetBlink( bool flag ){
		_blinkFlag = flag;
		if( _blinkFlag ){
			_blinkCounter = _blinkTime + _scaleTime;
		}
		else{
			_blinkCounter = 0.0f;
			_markerMaterial.color = _baseColor;
			_markerTransform.localScale = _baseScale;
		}
	}

	public void SetVisible( bool flag  ){
		// Blinking is stopped first, so a hidden marker comes back at its resting color and size.
		SetBlink(false);
		_markerTransform.gameObject.SetActive(flag);
	}

	/// <summary>
	/// Shows the normal attack or heal area for the character's job. snapGrid places it on the grid
	/// cell containing pos instead of under the character. If time is positive, the overlay fades
	/// and is destroyed after that many seconds; otherwise it stays until ClearRangeMark.
	/// </summary>
	public void DispJobRange( Vector3 pos, GameObject ResourceSquare, GameObject ResourceCircle, bool snapGrid, float time ){
		// Removes every earlier overlay, including skill ranges, so only one range display exists
		// at a time.
		CharaMarker.ClearRangeMark();

		Vector3 offset = Vector3.zero;
		Transform parent = _myBehavior._transform;

		// マスにつく
		if (snapGrid) {
			// GroundX and GroundZ turn the world coordinates into cell indices, and GetPos turns
			// them back into the cell's world position.
			int[] grid_pos = new int[] {
				GroundManager.GetGroundX(pos.x),
				GroundManager.GetGroundZ(pos.z)
			};
			offset = GroundManager.GetPos(grid_pos[0], grid_pos[1]);
			// With no parent, localPosition below is a world position, so the overlay stays on the
			// cell and does not follow the character.
			parent = null;
		}



		switch( _myBehavior._param.jobType ){
		case JOB_TYPE.WARRIOR:
		case JOB_TYPE.SHIELD:
		{
			// Fixed reach of 1.8, so the circle quad is 3.6 across.
			float width = 1.8f;
			GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
			Transform rangeTransform = rangeObject.transform;
			rangeTransform.parent = parent;
			rangeTransform.localPosition = offset;
			rangeTransform.localScale = new Vector3( width * 2.0f, 0.0f, width * 2.0f );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.8f);
			rangeObject.tag = "RangeMark";
			// The fade animation and the timed Destroy share the same call, so an overlay that is
			// shown briefly cleans itself up.
			if (time > 0.0f) {
				rangeObject.animation.Play("grid_fadeout");
				Destroy(rangeObject, time);
			}
			break;
		}
		case JOB_TYPE.ARCHERY:
		case JOB_TYPE.WIZARD:
		{
			GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
			Transform rangeTransform = rangeObject.transform;
			rangeTransform.parent = parent;
			float x = 1.0f;
			float z = 1.0f;
			// The width and offset are adjusted only when the character's status is at its minimum
			// or maximum.
			bool flag = _myBehavior._charaStatus.isMinimum () || _myBehavior._charaStatus.isMaximum();
			// When parented, X is divided by statusBodyRadius. For example, r = 2 halves both the
			// strip width and its offset, which offsets a parent scaled by that radius.
			if( parent != null && flag ){
				float r = _myBehavior._param.statusBodyRadius;
				x = 1.0f / r;
				z = 1.0f;
			}
			else if( parent == null && flag ){
				// When unparented and snapped, depth and the z offset are multiplied by the radius
				// instead.
				float r = _myBehavior._param.statusBodyRadius;
				x = 1.0f;
				z = r;
			}
			// The strip extends toward negative X. With x = 1 its center is 3.75 behind the
			// origin, and it spans groundWidth × 1.5.
			rangeTransform.localPosition = new Vector3(offset.x - 3.75f * x, offset.y, offset.z * z);
			rangeTransform.localScale = new Vector3( GroundManager.groundWidth * 1.5f * x, 0.0f, 1.5f * z );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.8f);
			rangeObject.tag = "RangeMark";
			if (time > 0.0f) {
				rangeObject.animation.Play("grid_fadeout");
				Destroy(rangeObject, time);
			}
			break;
		}
		case JOB_TYPE.HEALER: {
			GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
			
			// Radius comes from the healer parameters; the circle quad is twice that across.
			if( rangeObject != null ){
				BattleParam param = _myBehavior._param;
				BattleParam.sHealerParam healParam = param.getHealerParam();
				float scale = healParam._healRadius;
				
				Transform rangeTransform = rangeObject.transform;
				rangeTransform.parent = parent;
				rangeTransform.localPosition = offset;
				rangeTransform.localScale = new Vector3( scale * 2.0f, 0.0f, scale * 2.0f );
				rangeObject.renderer.material.color = new Color(0.0f,0.17f,0.0f, 0.8f);
				rangeObject.tag = "RangeMark";
				if (time > 0.0f) {
					rangeObject.animation.Play("grid_fadeout");
					Destroy(rangeObject, time);
				}
			}
			break;
		}
		}
	}
	
	/// <summary>
	/// Shows the area of the character's active skill, chosen by atvSkillID. Pieces that stay with
	/// the character are parented to it. Pieces that must track a computed point are left
	/// unparented and stored so that DispSkillRange_Update can move them. Skill types not listed
	/// draw nothing.
	/// </summary>
	public void DispSkillRange( GameObject ResourceSquare, GameObject ResourceCircle ){
		CharaMarker.ClearRangeMark();

		BattleParam param = _myBehavior._param;

		// Shared by every case, including the lambdas, so it always holds the last overlay
		// created.
		Transform rangeTransform = null;	// ShieldBashaのターゲット類縁の判定で使う

		switch ( (SKILL_TYPE)param.atvSkillID) {
		case SKILL_TYPE.SUPPORT_RANDOM:
		case SKILL_TYPE.GATHER_ENEMY:
			break;

		// 召喚
		case SKILL_TYPE.SUMMON:
			// The three parameters are ORed into one bitmask in which bit i marks grid cell i,
			// counted row by row. The loop stops once no set bits remain or every cell has been
			// checked. For example, flags 0b101 marks cells 0 and 2, which are (0,0) and (2,0)
			// when the ground is more than two cells wide.
			for( int flags = (int)param.skillparam2 | (int)param.skillparam4 | (int)param.skillparam6, i = 0; flags != 0 && i < GroundManager.groundWidth * GroundManager.groundDepth; ++i ){
				int used = flags & 1;
				flags >>= 1;

				if (used != 0) {
					GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
					rangeTransform = rangeObject.transform;
					// Row-major index: i = z × groundWidth + x.
					int x = i % GroundManager.groundWidth;
					int z = i / GroundManager.groundWidth;
					rangeTransform.position = GroundManager.GetPos( x, z );
					rangeTransform.localScale = new Vector3( 1.5f, 0.0f, 1.5f );
					rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
					rangeObject.tag = "RangeMark";
					s_skillRangeMarkerList.Add( rangeTransform );
				}
			}
			break;
			
		// 通常攻撃・浄化の転瞬
		case SKILL_TYPE.ATTACK_NORMAL:
		case SKILL_TYPE.ATTACK_REPEAT:
		case SKILL_TYPE.ATTACK_CURSE:
		case SKILL_TYPE.ARMOR_BREAK:
		case SKILL_TYPE.KNUCKLE_RUSH:
		case SKILL_TYPE.ATTACK_THROW:
		{
			GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.parent = _myBehavior._transform;
			rangeTransform.localPosition = Vector3.zero;
			// Radius is the base attack radius times the status multiplier, and the quad is twice
			// that across.
			float scale = param.attackRadius * param.statusAtkRadius;
			rangeTransform.localScale = new Vector3( scale * 2.0f, 0.0f, scale * 2.0f );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		}

		// 疾駆剣
		case SKILL_TYPE.ATTACK_DASH:
		{
			// Same min/max status correction as DispJobRange: X lengths are divided by
			// statusBodyRadius.
			float x = 1.0f;
			bool flag = _myBehavior._charaStatus.isMinimum() || _myBehavior._charaStatus.isMaximum();
			if( flag ){
				float r = _myBehavior._param.statusBodyRadius;
				x = 1.0f / r;
			}
			GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.parent = _myBehavior._transform;
			float range = param.skillparam2;
			// With skillparam2 = 3 and x = 1, the strip is 4.5 long and centered at −2.25, so it
			// runs from the character to 4.5 units toward negative X.
			float scaleX = (range + 1.5f) * x;
			rangeTransform.localPosition = new Vector3( -scaleX * 0.5f, 0.0f, 0.0f );
			rangeTransform.localScale = new Vector3( scaleX, 0.0f, 1.5f );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		}

		// 範囲に攻撃
		case SKILL_TYPE.ATTACK_AREA:
		case SKILL_TYPE.DAMAGED_ATTACK:
		{
			float x = 1.0f;
			bool flag = _myBehavior._charaStatus.isMinimum() || _myBehavior._charaStatus.isMaximum();
			if( flag ){
				float r = _myBehavior._param.statusBodyRadius;
				x = 1.0f / r;
			}
			GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.parent = _myBehavior._transform;
			rangeTransform.localPosition = Vector3.zero;
			float range = param.skillparam2;
			// skillparam2 is the radius, so the quad's side is twice it. For example, 2 gives 4,
			// or 2 when statusBodyRadius is 2 at a min or max status.
			float scale = range * 2.0f * x;
			rangeTransform.localScale = new Vector3( scale, 0.0f, scale );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		}

		// 前方に発射
		case SKILL_TYPE.SHOOT_NORMAL:
		case SKILL_TYPE.SHOOT_BACK:
		case SKILL_TYPE.DAMAGED_SHOOT:
		case SKILL_TYPE.SHOOT_CURSE:
		case SKILL_TYPE.MAGIC_CIRCLE:
		case SKILL_TYPE.SHOOT_REPEAT:
		case SKILL_TYPE.SHOOT_SPREAD:
		{
			float x = 1.0f;
			bool flag = _myBehavior._charaStatus.isMinimum() || _myBehavior._charaStatus.isMaximum();
			if( flag ){
				float r = _myBehavior._param.statusBodyRadius;
				x = 1.0f / r;
			}
			GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.parent = _myBehavior._transform;
			// Fixed strip 9 long in X (6 × 1.5), centered 3.75 toward negative X, both scaled by
			// x.
			rangeTransform.localPosition = new Vector3( -7.5f * x * 0.5f, 0.0f, 0.0f );
			rangeTransform.localScale = new Vector3( 6.0f*1.5f * x, 0.0f, 1.5f );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		}
		
		// 味方全体指定
		case SKILL_TYPE.HEAL_ALL:
		case SKILL_TYPE.SUPPORT_ALL:
		case SKILL_TYPE.SHIELD_ALL:
		case SKILL_TYPE.ADDITION_ALL:
		case SKILL_TYPE.REGENERATION_ALL:
		case SKILL_TYPE.HEAL_POWER:
		case SKILL_TYPE.HEAL_DEFENSE:
		case SKILL_TYPE.HEAL_STRENGTH:
		{
			// One green circle under every character GetMemberList returns for the player side.
			// The circles are children of those characters, so they need no per-frame update.
			List<CharaBehavior> allMemberList = BattleManager.Get().GetMemberList( eCharaType.PLAYER, true, false, true, false );
			Color col = new Color(0.0f,0.5f,0.0f, 0.8f);
			Vector3 vec_scale = new Vector3( 1.5f, 0.0f, 1.5f );
			allMemberList.ForEach((CharaBehavior chr)=>{
				GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
				rangeTransform = rangeObject.transform;
				rangeTransform.parent = chr.transform;
				rangeTransform.localPosition = Vector3.zero;
				rangeTransform.localScale = vec_scale;
				rangeObject.renderer.material.color = col;
				rangeObject.tag = "RangeMark";
				s_skillRangeMarkerList.Add( rangeTransform );
			});
			break;
		}

		case SKILL_TYPE.LOCKED_SUPPORT:
		case SKILL_TYPE.LOCKED_HEAL:
		{
			List<CharaBehavior> allMemberList = BattleManager.Get().GetMemberList( eCharaType.PLAYER, true, false, true, false );
			Color col = new Color(0.0f,0.5f,0.0f, 0.8f);
			Vector3 vec_scale = new Vector3( 1.5f, 0.0f, 1.5f );
			allMemberList.ForEach((CharaBehavior chr)=>{
				// Same as the group above, but the caster itself gets no circle.
				if( chr != _myBehavior ){
					GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
					rangeTransform = rangeObject.transform;
					rangeTransform.parent = chr.transform;
					rangeTransform.localPosition = Vector3.zero;
					rangeTransform.localScale = vec_scale;
					rangeObject.renderer.material.color = col;
					rangeObject.tag = "RangeMark";
					s_skillRangeMarkerList.Add( rangeTransform );
				}
			});
			break;
		}

		// 味方自身
		case SKILL_TYPE.HEAL_OWN:
		case SKILL_TYPE.SUPPORT_OWN:
		case SKILL_TYPE.SHIELD_OWN:
		case SKILL_TYPE.DAMAGED_SUPPORT:
		case SKILL_TYPE.ADDITION_OWN:
		{
			GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.parent = _myBehavior._transform;
			rangeTransform.localPosition = Vector3.zero;
			rangeTransform.localScale = new Vector3( 1.5f, 0.0f, 1.5f );
			rangeObject.renderer.material.color = new Color(0.0f,0.5f,0.0f, 0.8f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		}

		// 前方範囲
		case SKILL_TYPE.ATTACK_FRONT:
		{
			float x = 1.0f;
			bool flag = _myBehavior._charaStatus.isMinimum() || _myBehavior._charaStatus.isMaximum();
			if( flag ){
				float r = _myBehavior._param.statusBodyRadius;
				x = 1.0f / r;
			}
			GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.parent = _myBehavior._transform;
			// Rectangle of skillparam2 by skillparam3, both scaled by x, reaching from the
			// character toward negative X.
			float scaleX = param.skillparam2 * x;
			float scaleZ = param.skillparam3 * x;
			rangeTransform.localPosition = new Vector3( -scaleX * 0.5f, 0.0f, 0.0f );
			rangeTransform.localScale = new Vector3( scaleX, 0.0f, scaleZ );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		}

		// 全体
		case SKILL_TYPE.ATTACK_ALL:
		case SKILL_TYPE.SHOOT_RANDOM:
		case SKILL_TYPE.LOCKED_MAGNET:
		{
			GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
			rangeTransform = rangeObject.transform;
			// Not parented, so these values are world coordinates: one fixed 10.5 × 4.5 rectangle.
			rangeTransform.localPosition = new Vector3( 3.75f, 0.0f, 2.25f );
			rangeTransform.localScale = new Vector3( 7.0f * 1.5f, 0.0f, 1.5f * 3.0f );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		}

		case SKILL_TYPE.LOCKED_CURSE:
		{
			// Marks each character GetMemberList returns for the enemy side, in the attack color.
			List<CharaBehavior> list = BattleManager.Get().GetMemberList( eCharaType.ENEMY, true, false, true, false );
			Color col = new Color(0.54f,0.08f,0.08f, 0.5f);
			Vector3 vec_scale = new Vector3( 1.5f, 0.0f, 1.5f );
			list.ForEach((CharaBehavior chr)=>{
				GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
				rangeTransform = rangeObject.transform;
				rangeTransform.parent = chr.transform;
				rangeTransform.localPosition = Vector3.zero;
				rangeTransform.localScale = vec_scale;
				rangeObject.renderer.material.color = col;
				rangeObject.tag = "RangeMark";
				s_skillRangeMarkerList.Add( rangeTransform );
			});
			break;
		}
		// 現在地の前
		case SKILL_TYPE.CREATE_TRAP:
		case SKILL_TYPE.CREATE_WALL:
		{
			// Targets the cell one step toward lower X from the character's cell. It is not
			// parented, so DispSkillRange_Update recomputes it every frame.
			int x = (int)_myBehavior.GroundX() - 1;
			int z = (int)_myBehavior.GroundZ();
			Vector3 pos = GroundManager.GetPos( x, z );
			GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.position = pos;
			rangeTransform.localScale = new Vector3( 1.5f, 0.0f, 1.5f );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		}

		// HP低いの回復
		case SKILL_TYPE.HEAL_WEAK:
		{
			// Picks the member with the lowest hp / hpMax. The first member is always taken
			// because tgt starts null. Ties go to the one with the smaller world X. For example,
			// rates 0.5 at x = 2 and 0.5 at x = −1 select the second.
			List<CharaBehavior> allMemberList = BattleManager.Get().GetMemberList( eCharaType.PLAYER, true, false, true, false );
			CharaBehavior tgt = null;
			float minRate = 1.0f;
			allMemberList.ForEach( (CharaBehavior cb)=>{
				bool update = (tgt == null);
				float rate = (cb._param.hp) * cb._param.inv_hpMax;
				if( update == false && rate < minRate ){
					update = true;
				}
				// 同じなら左から
				// 判定するキャラがターゲットより左にいれば 
				if( update == false && rate == minRate ){
					if( cb._transform.position.x < tgt._transform.position.x ){
						update = true;
					}
				}
				if( update ){
					tgt = cb;
					minRate = rate;
				}
			});

			if( tgt != null ){
				Color col = new Color(0.0f,0.5f,0.0f, 0.8f);
				Vector3 vec_scale = new Vector3( 1.5f, 0.0f, 1.5f );
				GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
				rangeTransform = rangeObject.transform;
				rangeTransform.parent = tgt.transform;
				rangeTransform.localPosition = Vector3.zero;
				rangeTransform.localScale = vec_scale;
				rangeObject.renderer.material.color = col;
				rangeObject.tag = "RangeMark";
				
				s_skillRangeMarker = rangeTransform;
			}
			break;
		}

		case SKILL_TYPE.ATTACK_HIGHJUMP : {
			Transform parent = _myBehavior._transform;
			// Players aim toward negative X and others toward positive X, by skillparam2 units
			// from the character's current position.
			float signedDistance = (_myBehavior._type == eCharaType.PLAYER) ? -param.skillparam2: param.skillparam2;
			Vector3 displayPos = parent.position;
			displayPos.x += signedDistance;

			float minLimit = GroundManager.GetPosXMin();
			float maxLimit = GroundManager.GetPosXMax();

			// Clamped so the circle never leaves the ground's X range.
			if (displayPos.x < minLimit) {
				displayPos.x = minLimit;
			} else if (displayPos.x > maxLimit) {
				displayPos.x = maxLimit;
			}

			GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.position = displayPos;
			float attackRange = param.attackRadius * param.statusAtkRadius;
			rangeTransform.localScale = new Vector3( attackRange * 2.0f, 0.0f, attackRange * 2.0f );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
		}
			break;
		case SKILL_TYPE.FALL_AREA: {
			Transform parent = _myBehavior._transform;
			float signedDistance = (_myBehavior._type == eCharaType.PLAYER) ? -param.skillparam3: param.skillparam3;
			Vector3 displayPos = parent.position;
			displayPos.x += signedDistance;
			
			float minLimit = GroundManager.GetPosXMin();
			float maxLimit = GroundManager.GetPosXMax();
			
			if (displayPos.x < minLimit) {
				displayPos.x = minLimit;
			} else if (displayPos.x > maxLimit) {
				displayPos.x = maxLimit;
			}
			
			GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.position = displayPos;
			
			float rate_x = param.skillparam4;
			float rate_z = param.skillparam5;
			// skillparam4 and skillparam5 stretch the circle into an ellipse, and a zero value
			// means no stretch. For example, a radius of 1 with rates 0 and 2 gives a 2 × 4 quad.
			if (Mathf.Abs (rate_x) <= float.Epsilon) {
				rate_x = 1.0f;
			}
			if (Mathf.Abs (rate_z) <= float.Epsilon) {
				rate_z = 1.0f;
			}
			
			float attackRange = param.skillparam2;
			rangeTransform.localScale = new Vector3( attackRange * 2.0f * rate_x, 0.0f, attackRange * 2.0f * rate_z);
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			} break;

		case SKILL_TYPE.SHOOT_FRONT: {
			Transform parent = _myBehavior._transform;
			float signedDistance = (_myBehavior._type == eCharaType.PLAYER) ? -param.skillparam2: param.skillparam2;
			Vector3 displayPos = parent.position;
			displayPos.x += signedDistance;
			float minZLimit = GroundManager.GetPosZMin();
			float maxZLimit = GroundManager.GetPosZMax();
			// Z is forced to the middle of the ground, and the quad's depth is 1.5 × groundDepth,
			// so it marks one full column.
			displayPos.z = (minZLimit + maxZLimit) * 0.5f;
			
			float minLimit = GroundManager.GetPosXMin();
			float maxLimit = GroundManager.GetPosXMax();
			
			if (displayPos.x < minLimit) {
				displayPos.x = minLimit;
			} else if (displayPos.x > maxLimit) {
				displayPos.x = maxLimit;
			}
			
			GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.position = displayPos;
			
			
			rangeTransform.localScale = new Vector3( 1.5f, 0.0f, 1.5f*GroundManager.groundDepth );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			} break;

		case SKILL_TYPE.SNIPE_AREA: {
			// Same cell bitmask as SUMMON, read from skillparam2 only.
			for( int flags = (int)param.skillparam2, i = 0; flags != 0 && i < GroundManager.groundWidth * GroundManager.groundDepth; ++i ){
				int used = flags & 1;
				flags >>= 1;
				
				if (used != 0) {
					GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
					rangeTransform = rangeObject.transform;
					int x = i % GroundManager.groundWidth;
					int z = i / GroundManager.groundWidth;
					rangeTransform.position = GroundManager.GetPos( x, z );
					rangeTransform.localScale = new Vector3( 1.5f, 0.0f, 1.5f );
					rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
					rangeObject.tag = "RangeMark";
					s_skillRangeMarkerList.Add( rangeTransform );
				}
			}
			} break;
		case SKILL_TYPE.STEEL_GUARD: {
			// A nonzero skillparam2 marks every player member. Those circles are stored in neither
			// static, so only the tag search in ClearRangeMark removes them.
			bool isAllTarget = ((int)param.skillparam2 != 0) ? true : false;
			if (isAllTarget) {
				List<CharaBehavior> allMemberList = BattleManager.Get().GetMemberList( eCharaType.PLAYER, true, false, true, false );
				Color col = new Color(0.0f,0.5f,0.0f, 0.8f);
				Vector3 vec_scale = new Vector3( 1.5f, 0.0f, 1.5f );
				allMemberList.ForEach((CharaBehavior chr)=>{
					GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
					rangeTransform = rangeObject.transform;
					rangeTransform.parent = chr.transform;
					rangeTransform.localPosition = Vector3.zero;
					rangeTransform.localScale = vec_scale;
					rangeObject.renderer.material.color = col;
					rangeObject.tag = "RangeMark";
				});
			} else {
				GameObject rangeObject = Instantiate( ResourceCircle ) as GameObject;
				rangeTransform = rangeObject.transform;
				rangeTransform.parent = _myBehavior._transform;
				rangeTransform.localPosition = Vector3.zero;
				rangeTransform.localScale = new Vector3( 1.5f, 0.0f, 1.5f );
				rangeObject.renderer.material.color = new Color(0.0f,0.5f,0.0f, 0.8f);
				rangeObject.tag = "RangeMark";
				s_skillRangeMarker = rangeTransform;
			}

			} break;
		case SKILL_TYPE.SHOOT_SET: {
			float x = 1.0f;
			bool flag = _myBehavior._charaStatus.isMinimum() || _myBehavior._charaStatus.isMaximum();
			if( flag ){
				float r = _myBehavior._param.statusBodyRadius;
				x = 1.0f / r;
			}
			GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
			rangeTransform = rangeObject.transform;
			rangeTransform.parent = _myBehavior._transform;
			// Strip length is skillparam2 plus 0.75, laid toward negative X like ATTACK_DASH.
			float scaleX = (param.skillparam2 + 3.0f/4.0f) * x;
			rangeTransform.localPosition = new Vector3( -scaleX * 0.5f, 0.0f, 0.0f );
			rangeTransform.localScale = new Vector3( scaleX, 0.0f, 1.5f );
			rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			rangeObject.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			} break;
			
		default:
			break;
		}
	}

	// 毎フレーム呼ぶ必要があるもの
	public void DispSkillRange_Update( GameObject ResourceSquare, GameObject ResourceCircle ){
		// Nothing to update when no skill display is active, for example after ClearRangeMark or
		// for skills that stored nothing.
		if( s_skillRangeMarker == null && s_skillRangeMarkerList.Count <= 0 ){
			return;
		}

		BattleParam param = _myBehavior._param;
		
		// Only the skills with unparented or target-dependent overlays are handled; all others
		// stay as DispSkillRange drew them.
		switch ( (SKILL_TYPE)param.atvSkillID ) {
		// 王国マーキング
		case SKILL_TYPE.CREATE_TRAP:
		case SKILL_TYPE.CREATE_WALL:
			// Repeats the cell calculation from DispSkillRange so the marker follows the character
			// as it moves between cells.
			if( s_skillRangeMarker != null ){
				int x = (int)_myBehavior.GroundX() - 1;
				int z = (int)_myBehavior.GroundZ();
				Vector3 pos = GroundManager.GetPos( x, z );
				s_skillRangeMarker.position = pos;
			}
			break;
		case SKILL_TYPE.ATTACK_HIGHJUMP : {
			if( s_skillRangeMarker != null ){
				float signedDistance = (_myBehavior._type == eCharaType.PLAYER) ? -param.skillparam2: param.skillparam2;
				Transform parent = _myBehavior._transform;
				Vector3 displayPos = parent.position;
				displayPos.x += signedDistance;
				
				float minLimit = GroundManager.GetPosXMin();
				float maxLimit = GroundManager.GetPosXMax();
				
				if (displayPos.x < minLimit) {
					displayPos.x = minLimit;
				} else if (displayPos.x > maxLimit) {
					displayPos.x = maxLimit;
				}
				
				s_skillRangeMarker.position = displayPos;
			}
			} break;
		case SKILL_TYPE.FALL_AREA: {
			if( s_skillRangeMarker != null ){
				Transform parent = _myBehavior._transform;
				float signedDistance = (_myBehavior._type == eCharaType.PLAYER) ? -param.skillparam3: param.skillparam3;
				Vector3 displayPos = parent.position;
				displayPos.x += signedDistance;
				
				float minLimit = GroundManager.GetPosXMin();
				float maxLimit = GroundManager.GetPosXMax();
				
				if (displayPos.x < minLimit) {
					displayPos.x = minLimit;
				} else if (displayPos.x > maxLimit) {
					displayPos.x = maxLimit;
				}
				
				s_skillRangeMarker.position = displayPos;
			}
			} break;


		case SKILL_TYPE.SHOOT_FRONT: {
			if( s_skillRangeMarker != null ){
				Transform parent = _myBehavior._transform;
				float signedDistance = (_myBehavior._type == eCharaType.PLAYER) ? -param.skillparam2: param.skillparam2;
				Vector3 displayPos = parent.position;
				displayPos.x += signedDistance;
				float minZLimit = GroundManager.GetPosZMin();
				float maxZLimit = GroundManager.GetPosZMax();
				displayPos.z = (minZLimit + maxZLimit) * 0.5f;

				float minLimit = GroundManager.GetPosXMin();
				float maxLimit = GroundManager.GetPosXMax();
				
				if (displayPos.x < minLimit) {
					displayPos.x = minLimit;
				} else if (displayPos.x > maxLimit) {
					displayPos.x = maxLimit;
				}
				
				s_skillRangeMarker.position = displayPos;
			}
			} break;

		case SKILL_TYPE.ARMOR_BREAK: {
			if( s_skillRangeMarker != null ){
				// DispSkillRange left a circle in s_skillRangeMarker for this skill, which is what
				// makes this branch run; here, squares are added at the current targets.
				long arg_skillflag = _myBehavior._param.skillflag;

				// 敵のリストを取得する
				List<CharaBehavior> target_list = new List<CharaBehavior>();
				
				if ( _myBehavior._nearEnemyList.Count > 0) {
					// A multi-hit attack marks every nearby enemy, and otherwise only the enemy
					// the skill utility picks.
					if ( Constants.GetAttackFlag( arg_skillflag, ATTACK_FLAG.MULTIHIT ) ){
						_myBehavior._nearEnemyList.ForEach((Pair<CharaBehavior, float> elm)=>{
							CharaBehavior cb = elm.Chara;
							if( cb == null ){
								return;
							}
							target_list.Add(cb);
						} );
					}
					else{
						CharaBehavior raw_target = bhSkillUtil.GetTargetEnemy(_myBehavior);
						target_list.Add( raw_target );
					}
				}
				
				if(target_list.Count > 0) {
					List<Transform> use_list = new List<Transform>();

					float paramScaleX = _myBehavior._param.skillparam3;
					float paramScaleZ = _myBehavior._param.skillparam4;

					target_list.ForEach((CharaBehavior cb)=>{
						Transform rangeTransform = null;	// ShieldBashaのターゲット類縁の判定で使う
						
						// すでに持ってるのがあるか見る
						// 各キャラの足元に一個ずつ RangeMarkerが作られてる
						foreach( Transform tr in s_skillRangeMarkerList ){
							if( tr == null ){
								continue;
							}
							if( tr.gameObject == null ){
								continue;
							}
							if( tr.parent == cb._transform ){
								rangeTransform = tr;
							}
						}
						
						if( rangeTransform == null ){	// 前回のシールドバッシャーの候補にいないなら
							GameObject rangeObject = Instantiate( ResourceSquare ) as GameObject;
							rangeObject.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
							rangeObject.tag = "RangeMark";
							
							rangeTransform = rangeObject.transform;
							rangeTransform.parent = cb._transform;
						}
						else{	// もし前回シールドバッシャーの候補にいたら
							// A reused square is taken out of the old list so the cleanup below
							// does not destroy it.
							s_skillRangeMarkerList.Remove( rangeTransform );	// 削除対象から外す
						}
						
						// The square starts one scaled body radius behind the target's center and
						// is skillparam3 by skillparam4 in size.
						float fromPosX = (cb._param.bodyRadius * cb._param.statusBodyRadius);
						float scaleX = paramScaleX;
						float scaleZ = paramScaleZ;
						rangeTransform.localPosition = new Vector3( -fromPosX, 0.0f, 0.0f );
						rangeTransform.localScale = new Vector3( scaleX, 0.0f, scaleZ );
						
						use_list.Add( rangeTransform );
					});
					
					// つかわなさそうなやは消す
					if( s_skillRangeMarkerList.Count > 0 ){
						// Whatever is left in the old list belongs to enemies that are no longer
						// targets and is destroyed. The new list then becomes the stored set. When
						// there are no targets at all, the old squares are kept.
						s_skillRangeMarkerList.ForEach((Transform tr)=>{
							if( tr == null ){
								return;
							}
							if( tr.gameObject == null ){
								return;
							}
							Destroy( tr.gameObject );
						});
						
						s_skillRangeMarkerList.Clear();
					}
					
					// 本使う対象表示用リストにする
					s_skillRangeMarkerList = use_list;
				}
			}
			} break;
		}
	}

	/// <summary>
	/// Clears every range overlay made by any CharaMarker. The list entries are destroyed first.
	/// The tag search then catches pieces that were never stored, such as the job ranges and the
	/// STEEL_GUARD circles.
	/// </summary>
	public static void ClearRangeMark(){
		// リストで持ってるもの、後でレパートリー増えたらここに書く
		s_skillRangeMarkerList.ForEach((Transform tr)=>{
			if( tr == null ){
				return;
			}
			if( tr.gameObject == null ){
				return;
			}
			Destroy( tr.gameObject );
		});

		// 消せるかどうかわからないから総あたり
		GameObject[] allObject = GameObject.FindGameObjectsWithTag( "RangeMark" );
		// FindGameObjectsWithTag returns only active objects, so the list pass above is the only
		// one that reaches inactive stored pieces.
		foreach( GameObject obj in allObject ){
			Destroy( obj );
		}
		// Resetting both statics makes the next DispSkillRange_Update return early until a new
		// skill range is shown.
		s_skillRangeMarker = null;
		s_skillRangeMarkerList.Clear ();
	}
}
