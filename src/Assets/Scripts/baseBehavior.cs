using UnityEngine;

// Base of the AI behaviours of a character (bh*/ex*). CharaBehavior keeps a list of them: entry 0 is a plain
// baseBehavior (reserved for the ex behaviour, it only adjusts the position); each frame the first one whose
// CheckEntry() is true becomes current, runs Execute() until it returns true, and is ended with Terminate()
// (finished) or Interrupted() (another one took over), then finishTask().
public class baseBehavior {
	public eBehaviorMode mode;

	protected CharaBehavior _chara;
	protected Transform _charaTransform;
	protected BattleParam _charaBattleParam;
	protected BattleManager _battleManager;
	protected BattleEffectManager _battleEffectManager;
	protected SePlayer _sePlayer;
	protected bool _onProcess;
	protected float _animetionTime;

	public baseBehavior(CharaBehavior chr) {
		mode = eBehaviorMode.MAX;
		_chara = chr;
		_charaTransform = chr._transform;
		_charaBattleParam = chr._param;
		_battleManager = BattleManager.Get();
		_battleEffectManager = BattleEffectManager.Get();
		_sePlayer = SoundManager.GetSePlayer();
		_onProcess = false;
		_animetionTime = 0f;
	}

	public void ClearBaseBehavior() {
		_chara = null;
		_charaTransform = null;
		_charaBattleParam = null;
		_battleManager = null;
		_battleEffectManager = null;
		_sePlayer = null;
	}

	// true: this behaviour wants to run now
	public virtual bool CheckEntry() {
		return false;
	}

	// true: finished
	public virtual bool Execute() {
		return true;
	}

	// ended after Execute() returned true
	public virtual int Terminate() {
		return 0;
	}

	// ended because another behaviour took over
	public virtual bool Interrupted() {
		return true;
	}

	public virtual void startTask() {
		_onProcess = true;
	}

	public virtual void finishTask() {
		_onProcess = false;
	}

	// hit timing of the current motion (CharaMotionEvent)
	public virtual void ExecActionEvent() {
	}

	// the battle is continued after a defeat
	public virtual void continueReset() {
	}

	// keeps the character inside the depth of the ground
	public void AdjustPosition() {
		if(_chara == null || _charaTransform == null) return;
		if(!_chara._isActive || !_chara.IsAlive()) return;
		Vector3 pos = _charaTransform.position;
		float z = Mathf.Clamp(pos.z, GroundManager.GetPosZMin(), GroundManager.GetPosZMax());
		if(z != pos.z) {
			pos.z = z;
			_charaTransform.position = pos;
		}
	}
}
