using UnityEngine;

public class PanelIntroEvent : MonoBehaviour
{
	private readonly float[] _timeline = new float[9] { 2f, 5.5f, 10f, 15f, 21.5f, 28f, 35.5f, 43f, 49.5f };

	private AnimationState _animState;

	private int _curTimeIdx;

	[SerializeField]
	private UIButton _introSkipBtn;

	private bool _isFastForward;
	
	private void Start()
	{
		_animState = base.animation["Tutorial_A1_01"];
		_curTimeIdx = 0;
		_isFastForward = false;
		_introSkipBtn.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		FingerGestures.OnFingerTap += IntroEvent_OnFingerTap;
	}

	private void OnDisable()
	{
		FingerGestures.OnFingerTap -= IntroEvent_OnFingerTap;
	}

	private void Update()
	{
		// The last mark ends the timeline, so no index past it is read.
		if (_curTimeIdx >= _timeline.Length - 1)
		{
			return;
		}

		if (!_isFastForward)
		{
			float num = _timeline[_curTimeIdx + 1];
			if (_animState.time >= num)
			{
				_curTimeIdx++;
			}
		}
	}

	private void Skip()
	{
	}

	private void IntroEvent_OnFingerTap(int fingerIndex, Vector2 fingerPos)
	{
		if (_curTimeIdx >= _timeline.Length - 1)
		{
			return;
		}

		// A tap counts only one second after the current mark, then seeks to the next mark; e.g.
		// at mark 2s, a tap at 3s or later jumps to 5.5s.
		if (_animState.time >= _timeline[_curTimeIdx] + 1f)
		{
			_curTimeIdx++;
			_animState.time = _timeline[_curTimeIdx];
		}
	}
}
