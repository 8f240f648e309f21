/*
 * Plays a short lottery dialog scene as typewriter text. StartEvent loads the drama text for the
 * current language, picks the entry for the bar ID and shows its first line. Update reveals that
 * line in chunks, and taps either complete the line or step to the next one until the list ends
 * and IsEventEnd reports true. The tap handler is subscribed only while the object is enabled.
 */
using System;
using UnityEngine;

public class PanelLotteryEvent : MonoBehaviour
{
	public UILabel _dialogTxt;

	public GameObject _nextIcon;

	private EventParser.QuestData _eventData;

	private int _curEventIdx;

	private string _curDialogTxt;

	private int _curOffset;

	private float _counter;

	private float _tapCounter;

	private bool _isEventDone;

	private void Awake()
	{
		_eventData = null;
		// Stays true until StartEvent, so Update and taps do nothing before an event starts.
		_isEventDone = true;
	}

	private void OnEnable()
	{
		FingerGestures.OnFingerTap += LotteryEvent_OnFingerTap;
	}

	private void OnDisable()
	{
		FingerGestures.OnFingerTap -= LotteryEvent_OnFingerTap;
	}

	private void Update()
	{
		if (_isEventDone)
		{
			return;
		}
		if (_tapCounter > 0f)
		{
			// _tapCounter is a short guard after each new line; while it is positive, a tap on a
			// finished line is swallowed instead of advancing.
			_tapCounter -= Time.deltaTime;
		}
		if (_curOffset >= _curDialogTxt.Length)
		{
			if (!_nextIcon.activeSelf)
			{
				_nextIcon.SetActive(value: true);
			}
			return;
		}
		if (_counter <= 0f)
		{
			string dispText = _curDialogTxt.Substring(0, _curOffset);
			if (_curOffset == 0)
			{
				dispText = string.Empty;
			}
			string restText = _curDialogTxt.Substring(_curOffset);
			char[] separator = new char[2] { '\r', '\n' };
			string[] restLines = restText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			string addText = string.Empty;
			// A line starting with '[' is an NGUI markup tag and is added whole with no wait: "[-"
			// takes three characters, any other tag eight, such as a colour code like "[ff0000]".
			if (restLines[0].Length > 0 && restLines[0][0] == '[')
			{
				if (restLines[0][1] == '-')
				{
					addText = restLines[0].Substring(0, 3);
					if (restLines[0].Length == 3)
					{
						addText += Environment.NewLine;
					}
				}
				else
				{
					addText = restLines[0].Substring(0, 8);
				}
				_counter = 0f;
			}
			else
			{
				// Plain text is added EventPlayer._msgAddNum characters at a time, and a line
				// whose rest fits is ended with a newline; with 2 per step, "abc" shows "ab", then
				// "c" plus a newline.
				int addLen = EventPlayer._msgAddNum;
				string lineEnd = string.Empty;
				if (restLines[0].Length <= addLen)
				{
					addLen = restLines[0].Length;
					lineEnd = Environment.NewLine;
				}
				addText = restLines[0].Substring(0, addLen) + lineEnd;
				_counter = EventPlayer._msgWaitTimeFast;
			}
			dispText += addText;
			_curOffset += addText.Length;
			EventPlayer.rubiTextUpdate(ref _curDialogTxt, ref _curOffset, ref dispText);
			_dialogTxt.text = dispText;
		}
		else
		{
			_counter -= Time.deltaTime;
		}
	}

	private void OnDestroy()
	{
		_eventData = null;
	}

	public void StartEvent(int barID)
	{
		_isEventDone = false;
		TextAsset textAsset = null;
		if (Text.Language == Language.JAPANESE || Text.Language == Language.ENGLISH)
		{
			textAsset = Resources.Load("Data/Drama/LotteryEvent") as TextAsset;
		}
		else if (Text.Language == Language.FRENCH)
		{
			textAsset = Resources.Load("Data/Drama/LotteryEvent_FR") as TextAsset;
		}
		EventParser eventParser = new EventParser(textAsset.text);
		_eventData = eventParser.GetQuestData(barID.ToString());
		// A bar with no entry falls back to entry "0".
		if (_eventData._tag == "empty")
		{
			_eventData = eventParser.GetQuestData("0");
		}
		_curEventIdx = 0;
		SetEvent();
	}

	public bool IsEventEnd()
	{
		return _isEventDone;
	}

	private void SetEvent()
	{
		_dialogTxt.text = string.Empty;
		string dialog = _eventData._eventList[_curEventIdx]._dialog;
		dialog = dialog.Replace("<player_name>", DataManager.user.player.heroName);
		_curDialogTxt = dialog;
		_curOffset = 0;
		_counter = 0f;
		_tapCounter = EventPlayer._tapWaitTime;
		_nextIcon.SetActive(value: false);
	}

	private void LotteryEvent_OnFingerTap(int fingerIndex, Vector2 fingerPos)
	{
		if (_isEventDone)
		{
			return;
		}
		// The first tap on an unfinished line shows it at once and clears the guard, so the next
		// tap advances.
		if (_curOffset < _curDialogTxt.Length)
		{
			_dialogTxt.text = _curDialogTxt;
			_curOffset = _curDialogTxt.Length;
			_tapCounter = -1f;
			_nextIcon.SetActive(value: true);
		}
		else
		{
			if (_tapCounter > 0f)
			{
				_tapCounter = -1f;
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			_curEventIdx++;
			if (_curEventIdx >= _eventData._eventList.Count)
			{
				_isEventDone = true;
				_nextIcon.SetActive(value: false);
			}
			else
			{
				SetEvent();
			}
		}
	}
}
