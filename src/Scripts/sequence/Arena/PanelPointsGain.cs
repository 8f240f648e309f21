/*
 * Shows a points-gained message and waits for a tap. Taps are ignored for the first m_touchTimeMax
 * seconds, after which a touch prompt appears. The first tap after that hides the prompt and moves
 * to Finish, which isDone reports.
 */
using UnityEngine;

public class PanelPointsGain : MonoBehaviour{

    [SerializeField]
    UILabel _pointsGained;

	/// <summary>
	/// Delay in seconds before taps count; Awake copies it into _touchTime.
	/// </summary>
	float m_touchTimeMax = 1f;

    enum eState{
        Display,
        Info,
        Finish,
    }

    eState _state;
    float _touchTime;
 
    public bool isDone()
    {
        return _state == eState.Finish;
    }

    public void Init(string message)
    {
        _pointsGained.text = message;
	}

    void OnEnable()
    {
        FingerGestures.OnFingerTap += PointsGained_OnFingerTap;
    }

    void OnDisable()
    {
        FingerGestures.OnFingerTap -= PointsGained_OnFingerTap;
    }

    void Awake()
    {
        _state = eState.Display;
        _touchTime = m_touchTimeMax;
    }

    void PointsGained_OnFingerTap(int fingerIndex, Vector2 fingerPos)
    {
        // Taps are ignored while the delay is still counting down.
        if(_touchTime > 0)
        {
            return;
        }
        switch (_state)
        {
            case eState.Display:
                SequenceManager.ShowTouchPlease(false);
                _state = eState.Finish;
                break;
            default:
                break;
        }
    }

    void Update()
    {
        if(_touchTime > 0)
        {
            _touchTime -= Time.deltaTime;
            // The prompt is turned on once, on the frame the timer first reaches zero or below.
            if(_touchTime <= 0)
            {
                SequenceManager.ShowTouchPlease(true);
            }
        }
        
    }
    
}
