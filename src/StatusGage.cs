/*
 * Draws a battle gauge over one character: an HP bar with a trailing damage bar or, after
 * SetExperience, an experience bar, plus a flashing gem, a guest logo and queued floating texts.
 * Initialize must run before Update or UpdatePosition, because it sets _myTrans, the widget list
 * and the depth table. SetHPGage snaps one bar at once and lets AnimateHPGage slide the other
 * toward the new HP. SetResultText and SetResultStatus create message prefabs under this object
 * and queue them. Update then shows queued damage texts at most one per 0.25 s and status messages
 * one per 0.5 s.
 */
using UnityEngine;
using System.Collections;

public class StatusGage : MonoBehaviour
{
	public UISprite _sprFrame;
	public UISprite _sprJemFrame;

	/// <summary>
	/// Chooses which per-frame update runs. Only SetExperience changes it, and nothing here sets it
	/// back to Life, so SetHPGage is ignored from then on.
	/// </summary>
	private enum eDisplayType
	{
		Life,
		Experience
	}
	
	private enum eJemDispType
	{
		None,
		Enable
	}
	
	public Transform _objGageBase;
	public Transform _nullGageDamage;
	public Transform _nullGageHP;
	public GameObject _nullJem;
	public GameObject _nullNoSkill;
	public UISprite _sprJem;
	public UISprite _sprHP;
	public UISprite _sprGuest;
	private eDisplayType _displayType = eDisplayType.Life;
	private eJemDispType _jemDispType = eJemDispType.None;
	private float _jemCounter = 0.0f;
	/// <summary>
	/// Read from the gem sprite in Awake and restored by UpdateChain when the flash ends.
	/// </summary>
	private float _jemDefScale = 0.0f;
	
	public int _maxHPVal;
	private Transform _myTrans = null;
	private int _currentHP;
	/// <summary>
	/// Position of the trailing bar in HP units, kept as a float so it can move by fractions per
	/// frame toward _currentHP.
	/// </summary>
	private float _currentDamage;
	private float _animHPCounter = 0.0f;
	/// <summary>
	/// Units per second. For HP it is the HP difference divided by 0.3, so a change animates in
	/// about 0.3 s. For experience it is the rate difference, so the bar takes about one second.
	/// </summary>
	private float _gageAnimSpeed = 0.0f;
	private bool _animateGage = false;
	/// <summary>
	/// Integer part counts levels and fractional part is the bar fill: 2.4 means level 2 with the
	/// bar at 40%.
	/// </summary>
	private float _currentExpRate = 0.0f;
	private float _targetExpRate = 0.0f;
	private int _currentLevel = 0;
	private readonly float _defaultTxtPosZ = -10.0f;
	private System.Collections.Queue _damageQueue = null;
	private System.Collections.Queue _statusQueue = null;
	/// <summary>
	/// -1 means idle, so the next queued damage text appears at once; a positive value is the
	/// seconds left before the next one.
	/// </summary>
	private float _counter = 0.0f;
	private float _counterStat = 0.0f;
	private float _txtPosZ = 0.0f;
	private readonly int _depthPlayer = -10000;
	private readonly int _depthEnemy = -20000;
	private readonly float _depthYScale = 200.0f;
	private readonly int _depthDiff = 8;
	private readonly int _depthMessage = -5000;
	internal Vector3 offset3D
	{
		get { return _offset3DPosition; }
		set { _offset3DPosition = value; }
	}
	private Vector3 _offset3DPosition = new Vector3();
	private float _gaugeScale;
	private eCharaType _widgetType;
	/// <summary>
	/// Replaced in Initialize by every UIWidget under this object; _widgetDepth keeps their
	/// starting depths so UpdatePosition adds offsets to a fixed baseline instead of piling them
	/// up.
	/// </summary>
	[HideInInspector] public UIWidget[] _widgetList = new UIWidget[7];
	private int[] _widgetDepth;
	/// <summary>
	/// Indexed by the character type's integer value, or by 2 for helpers, so that value must stay
	/// within 0 to 2.
	/// </summary>
	private static readonly string[] _frameName = new string[]{
		"btl_gui_HPguageBox_01",
		"btl_gui_HPguageBox_03",
		"btl_gui_HPguageBox_02"
	};
	private static readonly string[] _jemFrameName = new string[]{
		"btl_gui_HPguageJem_01",
		"btl_gui_HPguageJem_01",
		"btl_gui_HPguageJem_02"
	};
	private string _jemNameEnable = "btl_gui_Jem_01";
	private string _jemNameFlash = "btl_gui_Jem_01a";

	public void Awake()
	{
		_displayType = eDisplayType.Life;
		_jemDispType = eJemDispType.None;
		// Read before the object is deactivated below.
		_jemDefScale = _sprJem.transform.localScale.x;
		_currentHP = 100;
		_currentDamage = 100.0f;
		_animHPCounter = 0.0f;
		_animateGage = false;
		_damageQueue = new System.Collections.Queue(20);
		_statusQueue = new System.Collections.Queue(20);
		// Both message counters start idle, so the first queued message shows on the first active
		// frame.
		_counter = -1;
		_counterStat = -1;
		_txtPosZ = _defaultTxtPosZ;
		// Stays hidden until Initialize or UpdatePosition finds the indicator parent.
		gameObject.SetActive(false);
	}
	
	public void OnDestroy()
	{
		_myTrans = null;
		_damageQueue = null;
		_statusQueue = null;
	}
	
	public void Update()
	{
		if(!gameObject.activeInHierarchy)
		{
			return;
		}
		switch(_displayType)
		{
		case eDisplayType.Life:
			UpdateLife();
			break;
		case eDisplayType.Experience:
			UpdateExperience();
			break;
		}
		UpdateChain();
		if(_damageQueue.Count > 0)
		{
			// A new text shows as soon as the counter is idle or has run out, then starts a 0.25 s
			// gap before the next one.
			if(_counter < 0.0f)
			{
				TxtDamage damageTxt = (TxtDamage)_damageQueue.Dequeue();
				Vector3 pos = _myTrans.position;
				pos.z = _txtPosZ;
				damageTxt.Show(pos);
				_counter = 0.25f;
			}
			else
			{
				_counter -= Time.deltaTime;
			}
		}
		else if(_counter > 0.0f)
		{
			_counter -= Time.deltaTime;
			if(_counter <= 0.0f)
			{
				_counter = -1;
				_txtPosZ = _defaultTxtPosZ;
			}
		}
		if(_statusQueue.Count > 0)
		{
			// This counter only counts down while messages wait. A message queued long after the
			// previous one still waits out whatever was left of that 0.5 s gap.
			_counterStat -= Time.deltaTime;
			if(_counterStat < 0)
			{
				StatusMessage message = (StatusMessage)_statusQueue.Dequeue();
				message.Show(_myTrans.position);
				_counterStat = 0.5f;
			}
		}
	}
	
	private void UpdateLife()
	{
		if(_animateGage)
		{
			// _animHPCounter is a delay before the trailing bar starts draining, set to 0.2 s on
			// damage.
			if(_animHPCounter > 0.0f)
			{
				_animHPCounter -= Time.deltaTime;
			}
			else
			{
				AnimateHPGage();
			}
		}
	}
	
	private void UpdateExperience()
	{
		if(_animateGage)
		{
			// If one frame crosses more than one integer, only one level-up text is shown.
			_currentExpRate += _gageAnimSpeed * Time.deltaTime;
			if(_currentExpRate > _targetExpRate)
			{
				_currentExpRate = _targetExpRate;
				_animateGage = false;
			}
			int intRate = (int)_currentExpRate;
			SetExpScale(_currentExpRate - intRate);
			if(intRate > _currentLevel)
			{
				_currentLevel = intRate;
				SetResultText(Text.Get("Common_LvlUp"), new Color(0.99f, 0.45f, 0.09f));
			}
		}
	}
	
	private void UpdateChain()
	{
		if(_jemDispType == eJemDispType.None)
		{
			return;
		}
		// The sprite choice depends on _jemCounter: up to 2 it toggles every 0.08 units, above 2
		// every 0.16. With a counter of 1.0, 200 % 32 = 8, which is below 16, so the enabled
		// sprite is shown.
		if(_jemCounter > 0.0f)
		{
			if(_jemCounter <= 2.0f)
			{
				_sprJem.spriteName = (int)(_jemCounter * 200.0f) % 32 < 16 ? _jemNameEnable : _jemNameFlash;
			}
			else
			{
				_sprJem.spriteName = (int)(_jemCounter * 100.0f) % 32 < 16 ? _jemNameEnable : _jemNameFlash;
			}
		}
		else
		{
			// A counter at or below zero shows the steady sprite at its default scale.
			_sprJem.transform.localScale = new Vector3(_jemDefScale, _jemDefScale, _jemDefScale);
			_sprJem.spriteName = _jemNameEnable;
		}
	}
	
	public void Initialize(int hp, Vector3 pos3d, Vector3 offset3d, float scale, eCharaType type, bool isHelper, bool isFriend, bool isSPHelper)
	{
		// Set first, because SetParent, UpdatePosition and message creation all use it.
		_myTrans = transform;
		Transform parent = InterfaceManager.Get().GetParentIndicator();
        // Without a parent the gauge stays inactive, and UpdatePosition retries the lookup on
        // later calls.
        if (parent != null)
        {
            gameObject.SetActive(true);
            SetParent(parent);
        }
	
		// Both bars start at hp. They divide by _maxHPVal, so it must be set before this call.
		SetHPScale((float)hp);
		SetDamageScale((float)hp);
		_currentHP = hp;
		_currentDamage = hp;
		_animateGage = false;
		_animHPCounter = 0.0f;
		_gageAnimSpeed = 0.0f;
		Vector3 localOffset = _objGageBase.localPosition;
		// The offset grows with scale: at scale 1.5 the gauge base sits at x = -75.
		localOffset.x = -50.0f * scale;
		localOffset.z = 3;
		_objGageBase.localPosition = localOffset;
		_objGageBase.localScale = new Vector3(scale, scale, 1.0f);
		// Helpers always use index 2, whatever their character type.
		_sprFrame.spriteName = _frameName[isHelper ? 2 : (int)type];
		_sprJemFrame.spriteName = _jemFrameName[isHelper ? 2 : (int)type];
		_widgetType = type;
		// The depth baseline is captured only here; widgets added later, such as message prefabs,
		// are not re-sorted by UpdatePosition.
		_widgetList = GetComponentsInChildren<UIWidget>();
		int length = _widgetList.Length;
		_widgetDepth = new int[length];
		for(int ii = 0; ii < length; ii++)
		{
			_widgetDepth[ii] = _widgetList[ii].depth;
		}
		
		offset3D = offset3d;
		_gaugeScale = scale;
		// The first placement is skipped without a parent; a later UpdatePosition both attaches
		// and places the gauge.
		if(null != parent)
		{
			UpdatePosition(pos3d, 0);
		}
		// Enemies get no gem and no guest logo, and an orange-yellow HP bar. Helpers show the gem
		// only when isFriend is set, and the SP logo takes priority over the friend logo.
		if(type == eCharaType.ENEMY)
		{
			_nullJem.SetActive(false);
			_sprHP.color = new Color(1.0f, 0.78f, 0);
			_sprGuest.gameObject.SetActive(false);
		}
		else if(isHelper)
		{
			_nullJem.SetActive(isFriend);
			_sprGuest.gameObject.SetActive(true);
			if(isSPHelper)
			{
				_sprGuest.spriteName = "btl_gui_SPguest_logo_01";
			}
			else if(isFriend)
			{
				_sprGuest.spriteName = "btl_gui_guest_logo_02";
			}
			else
			{
				_sprGuest.spriteName = "btl_gui_guest_logo_01";
			}
		}
		else
		{
			_sprGuest.gameObject.SetActive(false);
		}
		// Both stay hidden until SetSPJem or SetSilent2D turns them on.
		_sprJem.gameObject.SetActive(false);
		_nullNoSkill.SetActive(false);
	}
	
	public void UpdatePosition(Vector3 pos3d, int index)
	{
		// Attaches the gauge lazily once the indicator parent exists.
		if (!gameObject.activeInHierarchy)
		{
			Transform parent2 = InterfaceManager.Get().GetParentIndicator();
			if (null == parent2)
			{
				return;
			}
			gameObject.SetActive(true);
			SetParent(parent2);
		}
		
		float width = GroundManager.groundWidth;
		pos3d += offset3D;
		// Gauges larger than scale 1 keep wider margins from both ends of the range 0 to 1.5 times
		// the ground width.
		if (_gaugeScale > 1.0f)
		{
			pos3d.x = Mathf.Clamp(pos3d.x, 0.75f, width * 1.5f - 0.5f);
		}
		else
		{
			pos3d.x = Mathf.Clamp(pos3d.x, 0.35f, width * 1.5f - 0.2f);
		}
		
		Vector3 posGui = CameraManager.Get().GetPositionWorldToGui(pos3d);
		posGui.z = 0;
		_myTrans.position = posGui;
		// Caps the local height at 300.
		if (_myTrans.localPosition.y > 300)
		{
			Vector3 localPos = _myTrans.localPosition;
			localPos.y = Mathf.Min(localPos.y, 300);
			_myTrans.localPosition = localPos;
		}
		
		// Players use base -10000 and everyone else -20000. The y term makes widgets lower on
		// screen sort higher, and index separates gauges at the same height. For a player with
		// posGui.y = 0.5, a screen height of 720 and index 1, the offset is -10000 - 7200 + 10,
		// added to each widget's starting depth.
		int depthBase = _widgetType == eCharaType.PLAYER1 ? _depthPlayer : _depthEnemy;
		int length = _widgetList.Length;
		int height = Screen.height;
		for (int i = 0; i < length; i++)
		{
			_widgetList[i].depth = _widgetDepth[i] + depthBase
				+ (int)(-(int)(posGui.y * height) * 20.0f + index * 10);
		}
	}
	
	public void SetHPGage(int hp)
	{
		if(_displayType != eDisplayType.Life)
		{
			return;
		}
		// Unchanged, negative or above-maximum values are ignored.
		if(_currentHP == hp ||
			hp < 0 || hp > _maxHPVal)
		{
			return;
		}
		float animVal = 0;
		// On damage the HP bar snaps down and the trailing bar drains after the delay. A hit that
		// lands mid-drain keeps the delay already running, and the speed is recomputed from this
		// hit alone. For 100 to 40 the speed is 60 / 0.3 = 200 per second.
		if(hp < _currentHP)
		{
			SetHPScale(hp);
			animVal = _currentHP - hp;
			if(_animHPCounter <= 0.0f)
			{
				_animHPCounter = 0.2f;
			}
		}
		else
		{
			// On healing the trailing bar snaps back to the old HP, and AnimateHPGage then grows
			// both bars together with no delay.
			_currentDamage = _currentHP;
			SetDamageScale(_currentDamage);
			animVal = (float)hp - _currentHP;
			_animHPCounter = 0.0f;
		}
		
		_gageAnimSpeed = animVal / 0.3f;
		_currentHP = hp;
		_animateGage = true;
	}
	
	public void SetSPJem(ELEMENT_TYPE type, bool isEnable, float time)
	{
		if(!isEnable)
		{
			if(_jemDispType != eJemDispType.None)
			{
				_jemDispType = eJemDispType.None;
				_sprJem.gameObject.SetActive(false);
			}
			return;
		}
		if(_jemDispType == eJemDispType.None)
		{
			_jemDispType = eJemDispType.Enable;
			_sprJem.gameObject.SetActive(true);
		}
		// UpdateChain reads this value to pick the flash rate.
		_jemCounter = time;
	}
	
	public void SetSilent2D(bool bSilent)
	{
		if(bSilent)
		{
			if(!_nullNoSkill.activeInHierarchy)
			{
				_nullNoSkill.SetActive(true);
			}
		}
		else
		{
			if(_nullNoSkill.activeInHierarchy)
			{
				_nullNoSkill.SetActive(false);
			}
		}
	}
	
	public void SetExperience(float baseRate, float targetRate, string msg, bool maxLv)
	{
		// Switches to Experience for good, so later SetHPGage calls are ignored.
		_displayType = eDisplayType.Experience;
		if(maxLv)
		{
			SetExpScale(1.0f);
			SetResultText("MAX", Color.red);
		}
		else
		{
			// For base 2.3 and target 3.1: level 2, bar at 30%, speed 0.8 per second. Crossing 3
			// shows the level-up text, and the bar ends at 10%.
			_currentExpRate = baseRate;
			_targetExpRate = targetRate;
			_currentLevel = (int)_currentExpRate;
			SetExpScale(_currentExpRate - _currentLevel);
			_gageAnimSpeed = targetRate - baseRate;
			_animateGage = true;
			SetResultText(msg, Color.yellow);
		}
		// Tints the bar yellow and hides the gem while experience is shown.
		UISlicedSprite gageTx = _nullGageHP.GetComponentInChildren<UISlicedSprite>();
		gageTx.color = Color.yellow;
		_nullJem.SetActive(false);
	}
	
	public int GetCurrentHP()
	{
		return _currentHP;
	}

    /// <summary>
    /// Each overload fills in defaults until the last one, which creates the prefab; the
    /// _SystemFont variants differ only in the prefab path.
    /// </summary>
    public void SetResultText(string txt, Color col)
    {
        SetResultText(txt, col, 1.0f);
    }

    public void SetResultText(string txt, Color col, float scale)
    {
        SetResultText(txt, col, scale, TxtDamage.eMoveType.Normal, TxtDamage.eIconType.None);
    }

    public void SetResultText(string txt, Color col, float scale, TxtDamage.eMoveType type, TxtDamage.eIconType icon)
    {
        SetResultText(txt, col, scale, type, icon, "2D/Prefab/Battle/TxtDamage");
    }

    public void SetResultText_SystemFont(string txt, Color col)
    {
        SetResultText_SystemFont(txt, col, 1.0f);
    }

    public void SetResultText_SystemFont(string txt, Color col, float scale)
    {
        SetResultText_SystemFont(txt, col, scale, TxtDamage.eMoveType.Normal, TxtDamage.eIconType.None);
    }

    public void SetResultText_SystemFont(string txt, Color col, float scale, TxtDamage.eMoveType type, TxtDamage.eIconType icon)
    {
        SetResultText(txt, col, scale, type, icon, "2D/Prefab/Battle/TxtDamageSystemFont");
    }

    public void SetResultText(string txt, Color col, float scale, TxtDamage.eMoveType type, TxtDamage.eIconType icon, string prefab)
	{
		// Does nothing while the gauge base is hidden, for example after SetActive(false).
		if(!_objGageBase.gameObject.activeInHierarchy)
		{
			return;
		}
		GameObject obj = NGUITools.AddChild(_myTrans.gameObject, Resources.Load(prefab) as GameObject);
		TxtDamage damageTxt = obj.GetComponent<TxtDamage>();
		damageTxt.SetDamageTxt(txt, col, scale, type, icon);
		UIWidget[] list2 = obj.GetComponentsInChildren<UIWidget>(true);
		int len = list2.Length;
		for(int ii = 0; ii < len; ii++)
		{
			// Shifting by _depthMessage keeps message widgets in their own depth band apart from
			// the gauge widgets.
			list2[ii].depth += _depthMessage;
		}
		// The text is not shown yet; Update releases it once the damage-text gap allows.
		_damageQueue.Enqueue(damageTxt);
	}
	
	/// <summary>
	/// Works like SetResultText but queues a StatusMessage, which Update shows at most one per 0.5
	/// s.
	/// </summary>
	public void SetResultStatus(StatusMessage.eStatusType type, bool invalid = false)
	{
		if(!_objGageBase.gameObject.activeInHierarchy)
		{
			return;
		}
		GameObject obj = NGUITools.AddChild(_myTrans.gameObject,
			Resources.Load("2D/Prefab/Battle/StatusMessage") as GameObject);
		StatusMessage statusMessage = obj.GetComponent<StatusMessage>();
		statusMessage.SetStatus(type, invalid);
		UIWidget[] list2 = obj.GetComponentsInChildren<UIWidget>(true);
		int len = list2.Length;
		for(int ii = 0; ii < len; ii++)
		{
			list2[ii].depth += _depthMessage;
		}
		_statusQueue.Enqueue(statusMessage);
	}
	
	public void SetActive(bool active)
	{
		_objGageBase.gameObject.SetActive(active);
	}

	/// <summary>
	/// Resets the local transform so the parent's layout does not carry an offset, rotation or
	/// scale over.
	/// </summary>
	private void SetParent(Transform parent)
	{
		_myTrans.parent = parent;
		_myTrans.localPosition = Vector3.zero;
		_myTrans.localRotation = Quaternion.identity;
		_myTrans.localScale = Vector3.one;
	}
	
	private void SetHPScale(float val)
	{
		// With _maxHPVal 200 and val 50 the fill is 0.25. Only the upper end is clamped; SetHPGage
		// rejects negative input.
		float gageRate = 1.0f / _maxHPVal * val;
		if(gageRate > 1.0f)
		{
			gageRate = 1.0f;
		}
		Vector3 scale = _nullGageHP.localScale;
		scale.x = gageRate;
		_nullGageHP.localScale = scale;
	}
	
	private void SetDamageScale(float val)
	{
		float gageRate = 1.0f / _maxHPVal * val;
		if(gageRate > 1.0f)
		{
			gageRate = 1.0f;
		}
		Vector3 scale = _nullGageDamage.localScale;
		scale.x = gageRate;
		_nullGageDamage.localScale = scale;
	}
	
	private void SetExpScale(float val)
	{
		// The experience fill is used as a 0 to 1 value directly, and the trailing bar is emptied.
		Vector3 scale = _nullGageHP.localScale;
		scale.x = val;
		_nullGageHP.localScale = scale;
		SetDamageScale(0.0f);
	}
	
	private void AnimateHPGage()
	{
		float val = 0;
		// When draining, only the trailing bar moves. When filling, both bars move together.
		// Either way an overshoot snaps to _currentHP and stops the animation.
		if(_currentHP < _currentDamage)
		{
			val = _currentDamage - _gageAnimSpeed * Time.deltaTime;
			if(val < _currentHP)
			{
				_currentDamage = _currentHP;
				_animateGage = false;
			}
			else
			{
				_currentDamage = val;
			}
			SetDamageScale(_currentDamage);
		}
		else
		{
			val = _currentDamage + _gageAnimSpeed * Time.deltaTime;
			if(val > _currentHP)
			{
				_currentDamage = _currentHP;
				_animateGage = false;
			}
			else
			{
				_currentDamage = val;
			}
			SetHPScale(_currentDamage);
			SetDamageScale(_currentDamage);
		}
	}
}
