/*
 * Runs the three-drum mana slot and turns its result into mana. Awake builds the symbol list from
 * the battle's active mana plus ELEMENT_TYPE.MAX as the empty symbol, and InitializeDrum adds a
 * SlotDrumItem to each drum object. Update then steps through Appear, Rotate, WaitStop, Decide and
 * Finish. LotSlot chooses each drum's target before the spin, the drums are stopped strictly left
 * to right, and GenerateBonus emits one mana per drum that landed on a real element. A click can
 * cut the spin short through OnClickStop.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelWaveBonus : MonoBehaviour
{
	private enum eSlotState
	{
		Appear,
		Rotate,
		WaitStop,
		Decide,
		Finish
	}

	private const int _slotNum = 3;

	public GameObject[] _drumObject;

	private SlotDrumItem[] _drum = new SlotDrumItem[_slotNum]
	{
		null,
		null,
		null
	};

	private eSlotState _state;

	private List<ELEMENT_TYPE> _flagList = new List<ELEMENT_TYPE>();

	private float _counter;

	private int _step;

	private bool _forceStop;

	private float _fManaSpeedRate = 1f;

	private AudioSource _spinAudio;

	/// <summary>
	/// The rate is clamped to 0.01..1 before it is passed to every drum, so the Appear spin time of
	/// 2 / rate stays between 2 and 200 seconds; a rate of 0.5 gives 4 seconds. The drums must
	/// already exist, so InitializeDrum has to run first.
	/// </summary>
	public void setManaSpeedRate(float rate)
	{
		if (rate <= 0.01f)
		{
			rate = 0.01f;
		}
		else if (rate > 1f)
		{
			rate = 1f;
		}
		_fManaSpeedRate = rate;
		for (int i = 0; i < _slotNum; i++)
		{
			_drum[i].setSpeedRate(rate);
		}
	}

	private void Awake()
	{
		// the prefab's three drums
		if (_drumObject.Length == 0)
		{
			_drumObject = new GameObject[] {
				NGUITools.AddChild<UISprite>(gameObject).gameObject,
				NGUITools.AddChild<UISprite>(gameObject).gameObject,
				NGUITools.AddChild<UISprite>(gameObject).gameObject
			};
		}
		// The appended MAX becomes the last entry of the list, which is the one entry LotSlot's
		// target range leaves out.
		_flagList = BattleManager.Get().GetActiveManaList(false);
		_flagList.Add(ELEMENT_TYPE.MAX);
		// This flag is never set false in this class, so every ReqStop here is a fast stop that
		// jumps straight to the target.
		_forceStop = true;
	}

	public void InitializeDrum(GameObject objEffect)
	{
		for (int i = 0; i < _slotNum; i++)
		{
			int index = Random.Range(0, _flagList.Count);
			_drum[i] = _drumObject[i].AddComponent<SlotDrumItem>();
			_drum[i].setPanelWaveBonusEffectPrefab(objEffect);
			_drum[i].Initialize(_flagList, _flagList[index]);
		}
	}

	private void OnDisable()
	{
		if (_spinAudio != null)
		{
			_spinAudio.Stop();
			Object.DestroyImmediate(_spinAudio.gameObject);
			_spinAudio = null;
		}
	}

	private void OnDestroy()
	{
		_drum = null;
		_flagList = null;
		_spinAudio = null;
	}

	private void Update()
	{
		switch (_state)
		{
		case eSlotState.Appear:
			// Appear lasts a single frame: it arms the spin timer, starts all drums, draws the
			// targets and starts the looping spin sound at the same rate.
			_counter = 2f / _fManaSpeedRate;
			_state = eSlotState.Rotate;
			for (int j = 0; j < _slotNum; j++)
			{
				_drum[j].ReqRotate();
			}
			LotSlot();
			SoundManager.GetSePlayer().PlaySE("SE_SLOT_SPIN", 1f, loop: true, _fManaSpeedRate);
			_spinAudio = SoundManager.GetSePlayer().GetSESource("SE_SLOT_SPIN");
			break;
		case eSlotState.Rotate:
			if ((_counter -= Time.deltaTime) <= 0f)
			{
				_step = 0;
				// Only drum 0 is told to stop here; the other two go back to full speed.
				_drum[0].ReqStop(_forceStop);
				_state = eSlotState.WaitStop;
				for (int k = 1; k < _slotNum; k++)
				{
					_drum[k].setSpeedRate(1f);
				}
			}
			break;
		case eSlotState.WaitStop:
			// Drums stop one at a time, and the next drum gets its stop request only after the
			// previous one reports IsStop. After the third drum, a 0.5 s Decide pause follows and
			// the looping sound is destroyed.
			if (_drum[_step].IsStop())
			{
				_step++;
				if (_step < _slotNum)
				{
					_drum[_step].ReqStop(_forceStop);
					break;
				}
				_state = eSlotState.Decide;
				_counter = 0.5f;
				if (_spinAudio != null)
				{
					_spinAudio.Stop();
					Object.DestroyImmediate(_spinAudio.gameObject);
					_spinAudio = null;
				}
			}
			break;
		case eSlotState.Decide:
			if ((_counter -= Time.deltaTime) <= 0f)
			{
				_state = eSlotState.Finish;
			}
			break;
		}
	}

	private void LotSlot()
	{
		bool[] withTarget = new bool[_slotNum];
		// These are the default odds, which the player's abilities may adjust: 0.55 for one
		// target, 0.4 for two and 0.05 for three. For example, a lotValue of 0.7 is above 0.55 but
		// within 0.95, so one random drum is left out and the other two get targets.
		float EXP_NONE = 0.55f;
		float EXP_ONE = 0.4f;
		float EXP_ALL = 0.05f;
		PlayerManager.Get().GetAbilityManaLotRate(ref EXP_NONE, ref EXP_ONE, ref EXP_ALL);
		float lotValue = Random.Range(0f, 1f);
		if (lotValue <= EXP_NONE)
		{
			int onlyIdx = Random.Range(0, _slotNum);
			for (int i = 0; i < _slotNum; i++)
			{
				withTarget[i] = ((i == onlyIdx) ? true : false);
			}
		}
		else if (lotValue <= EXP_NONE + EXP_ONE)
		{
			int exceptIdx = Random.Range(0, _slotNum);
			for (int j = 0; j < _slotNum; j++)
			{
				withTarget[j] = ((j == exceptIdx) ? false : true);
			}
		}
		else
		{
			for (int k = 0; k < _slotNum; k++)
			{
				withTarget[k] = true;
			}
		}
		for (int l = 0; l < _slotNum; l++)
		{
			// A drum without a target keeps the MAX set in SlotDrumItem.Awake and lands empty. The
			// index range stops one short of Count, so MAX itself is never drawn; if MAX is the
			// only entry in the list, no drum gets a target.
			if (withTarget[l] && _flagList.Count > 1)
			{
				int index = Random.Range(0, _flagList.Count - 1);
				_drum[l].SetTarget(_flagList[index]);
			}
		}
	}

	public bool IsFinish()
	{
		// This also reads true once the battle sequence is neither Battle nor BattleWait, not only
		// when the slot reaches Finish.
		if (_state != eSlotState.Finish)
		{
			if (BattleManager.Get().GetBattleSequence() != BattleManager.eBattleSeq.Battle)
			{
				return BattleManager.Get().GetBattleSequence() != BattleManager.eBattleSeq.BattleWait;
			}
			return false;
		}
		return true;
	}

	public void GenerateBonus()
	{
		int manaCount = 0;
		PanelManaGage manaGagePanel = InterfaceManager.Get().GetManaGagePanel();
		for (int i = 2; i >= 0; i--)
		{
			ELEMENT_TYPE value = _drum[i].GetValue();
			// Only element values below 5 count as mana, and each spawns at its drum's world
			// position. When all three drums hit, the mana-slot mission also advances.
			if ((int)value < 5)
			{
				manaGagePanel.ProduceManaFromGUI(value, _drum[i].transform.position);
				manaCount++;
			}
		}
		if (manaCount == _slotNum)
		{
			BattleManager.Get().Mission_incManaSlot();
		}
	}

	private void OnClickStop()
	{
		if (_state == eSlotState.Rotate || _state == eSlotState.WaitStop)
		{
			if (!_drum[0].IsStop())
			{
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			}
			_drum[0].ForceStop();
			// ForceStop can leave drum 0 on a real element even though its target was empty. In
			// that case, the first later drum that has a real target is switched to MAX, which
			// takes that hit back.
			if (_drum[0].GetValue() != _drum[0].GetTarget() && _drum[0].GetTarget() == ELEMENT_TYPE.MAX)
			{
				for (int i = 1; i < _slotNum; i++)
				{
					if (_drum[i].GetTarget() != ELEMENT_TYPE.MAX)
					{
						_drum[i].SetTarget(ELEMENT_TYPE.MAX);
						break;
					}
				}
			}
			_forceStop = true;
			// Jumping to WaitStop means the remaining drums are then stopped in order, at full
			// speed.
			_counter = 0f;
			_state = eSlotState.WaitStop;
			for (int j = 1; j < _slotNum; j++)
			{
				_drum[j].setSpeedRate(1f);
			}
		}
	}
}
