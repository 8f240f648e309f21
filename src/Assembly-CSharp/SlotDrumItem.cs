/*
 * Animates one slot drum: a sprite that scrolls down through the mana symbol list until told to
 * stop, then lands on its target with a camera shake, a scale pulse and a hit or miss effect.
 * PanelWaveBonus drives it by calling Initialize, SetTarget, ReqRotate and then ReqStop or
 * ForceStop, and by reading IsStop and GetValue. The states run Stop, Rotate, StopTo, Decide and
 * back to Stop.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlotDrumItem : MonoBehaviour
{
	private enum eDrumState
	{
		Stop,
		Rotate,
		StopTo,
		Decide
	}

	private const int _itemNum = 6;

	private const float NORMAL_SPEED = 450f;

	private const float SLOW_SPEED = 300f;

	private const float DIFF_Y = 30f;

	private const float SLOW_SPEED_RATE = 0.6666667f;

	private static string[] _drumItemName = new string[6]
	{
		"btl_gui_jem_blue_03",
		"btl_gui_jem_green_03",
		"btl_gui_jem_purple_03",
		"btl_gui_jem_red_03",
		"btl_gui_jem_yellow_03",
		"btl_gui_jem_s_empty"
	};

	private Transform _myTransform;

	private eDrumState _state;

	private UISprite _sprite;

	private ELEMENT_TYPE _value;

	private ELEMENT_TYPE _target;

	private Vector3 _basePosition;

	private Vector3 _baseScale;

	private bool _ReqStop;

	private bool _StopFast;

	private float _counter;

	private List<ELEMENT_TYPE> _flagList;

	private float _slotSpeed;

	private GameObject _objPanelWaveBonusEffectPrefab;

	public void setPanelWaveBonusEffectPrefab(GameObject obj)
	{
		_objPanelWaveBonusEffectPrefab = obj;
	}

	private void Awake()
	{
		_myTransform = base.transform;
		_state = eDrumState.Stop;
		_sprite = GetComponent<UISprite>();
		_value = ELEMENT_TYPE.MAX;
		_target = ELEMENT_TYPE.MAX;
		_basePosition = _myTransform.localPosition;
		_baseScale = _myTransform.localScale;
		_ReqStop = false;
		_StopFast = false;
		// MAX indexes the last sprite name, so a fresh drum shows the empty symbol.
		_sprite.spriteName = _drumItemName[(int)_value];
		_slotSpeed = 450f;
	}

	private void OnDestroy()
	{
		_myTransform = null;
		_sprite = null;
		_objPanelWaveBonusEffectPrefab = null;
	}

	public void setSpeedRate(float speed_rate)
	{
		// Scales the base speed of 450 units per second; a rate of 0.5 gives 225.
		_slotSpeed = 450f * speed_rate;
	}

	public void Initialize(List<ELEMENT_TYPE> flag, ELEMENT_TYPE initVal)
	{
		_flagList = flag;
		_value = initVal;
		_sprite.spriteName = _drumItemName[(int)_value];
		Vector3 localPosition = _myTransform.localPosition;
		// A random offset of up to 30 either way starts the drums out of phase.
		localPosition.y = _basePosition.y + Random.Range(-30f, 30f);
		_myTransform.localPosition = localPosition;
	}

	private void Update()
	{
		switch (_state)
		{
		case eDrumState.Stop:
			break;
		case eDrumState.Rotate:
		{
			Vector3 localPosition3 = _myTransform.localPosition;
			localPosition3.y -= _slotSpeed * Time.deltaTime;
			// Each time the sprite passes 30 below its base, it wraps 60 up (to no lower than 30
			// above the base) and shows the next symbol. At 450 units per second and 30 fps, that
			// is 15 units per frame, so a new symbol appears every 4 frames. A stop request takes
			// effect only on the wrap that brings up the target.
			if (localPosition3.y <= _basePosition.y - 30f)
			{
				localPosition3.y = Mathf.Max(_basePosition.y + 30f, localPosition3.y + 60f);
				NextValue();
				if (_ReqStop && _value == _target)
				{
					_state = eDrumState.StopTo;
				}
			}
			_myTransform.localPosition = localPosition3;
			break;
		}
		case eDrumState.StopTo:
		{
			Vector3 localPosition2 = _myTransform.localPosition;
			// Unless the stop is fast, the final slide to the base line runs at 2/3 speed, which
			// is 300 at the base rate.
			localPosition2.y -= (_StopFast ? _slotSpeed : (_slotSpeed * 0.6666667f)) * Time.deltaTime;
			if (localPosition2.y <= _basePosition.y)
			{
				localPosition2.y = _basePosition.y;
				_counter = 0.2f;
				_state = eDrumState.Decide;
				ExecStopEffect();
			}
			_myTransform.localPosition = localPosition2;
			break;
		}
		case eDrumState.Decide:
		{
			_counter -= Time.deltaTime;
			if (_counter > 0f)
			{
				// The pulse runs for 0.2 s along half a sine wave. For a real element it peaks at
				// twice the base scale when 0.1 s remain; for the empty symbol it peaks at 1.3
				// times.
				float num = Mathf.Sin(_counter / 0.2f * Mathf.PI);
				if (_value == ELEMENT_TYPE.MAX)
				{
					_myTransform.localScale = _baseScale * (1f + num * 0.3f);
				}
				else
				{
					_myTransform.localScale = _baseScale * (1f + num * 1f);
				}
			}
			else
			{
				_myTransform.localScale = _baseScale;
				_state = eDrumState.Stop;
			}
			break;
		}
		}
	}

	private void NextValue()
	{
		// A fast stop replaces the next symbol with the target at once. Otherwise the list is
		// cycled in order, and a value missing from the list restarts at entry 0 because IndexOf
		// returns -1.
		if (_StopFast)
		{
			_value = _target;
		}
		else
		{
			int index = _flagList.IndexOf(_value) + 1;
			if (index >= _flagList.Count)
			{
				index = 0;
			}
			_value = _flagList[index];
		}
		_sprite.spriteName = _drumItemName[(int)_value];
	}

	private void ExecStopEffect()
	{
		CameraManager.Get().SetShake(0.2f, 0.5f);
		if (_value != ELEMENT_TYPE.MAX)
		{
			// The effect is placed in front of the drum and then unparented, so later drum
			// movement or scaling does not carry it along. It is destroyed after its particle
			// duration plus its start lifetime.
			GameObject gameObject = NGUITools.AddChild(_myTransform.gameObject, _objPanelWaveBonusEffectPrefab);
			Transform transform = gameObject.transform;
			transform.localPosition = new Vector3(0f, 0f, -500f);
			transform.parent = null;
			ParticleSystem component = gameObject.GetComponent<ParticleSystem>();
			Object.Destroy(gameObject, component.duration + component.startLifetime);
			SoundManager.GetSePlayer().PlaySE("SE_SLOT_HIT");
		}
		else
		{
			SoundManager.GetSePlayer().PlaySE("SE_SLOT_NONE");
		}
	}

	public void ReqRotate()
	{
		_state = eDrumState.Rotate;
	}

	public void SetTarget(ELEMENT_TYPE target)
	{
		_target = target;
	}

	public void ReqStop(bool fast)
	{
		_ReqStop = true;
		_StopFast = fast;
	}

	public void ForceStop()
	{
		// Only a moving drum is affected. If it shows the empty symbol while a real element is its
		// target, it jumps straight to the target. It then snaps to the base line and starts the
		// stop pulse.
		if (_state == eDrumState.Rotate || _state == eDrumState.StopTo)
		{
			if (_value == ELEMENT_TYPE.MAX && _target != ELEMENT_TYPE.MAX)
			{
				_StopFast = true;
				NextValue();
			}
			Vector3 localPosition = _myTransform.localPosition;
			localPosition.y = _basePosition.y;
			_myTransform.localPosition = localPosition;
			_counter = 0.2f;
			_state = eDrumState.Decide;
			ExecStopEffect();
			// This is set after the pulse starts, so IsStop reads true at once even while the
			// pulse is still playing.
			_StopFast = true;
		}
	}

	public bool IsStop()
	{
		bool result = false;
		if (_state == eDrumState.Stop)
		{
			result = true;
		}
		// A fast stop counts as stopped during the pulse; a slow stop counts only once the drum is
		// back in Stop.
		if (_state == eDrumState.Decide && _StopFast)
		{
			result = true;
		}
		return result;
	}

	public ELEMENT_TYPE GetValue()
	{
		return _value;
	}

	public ELEMENT_TYPE GetTarget()
	{
		return _target;
	}
}
