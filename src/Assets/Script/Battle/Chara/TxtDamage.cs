/*
 * A floating damage number for the battle UI. Awake hides it. A caller then sets the text, colour,
 * scale, motion style and optional status icon with SetDamageTxt, and calls Show with a position.
 * SetDamageTxt must come first because Show reads _scale and _moveType. Show starts a countdown
 * from _dispTime. On each unpaused frame, Update moves the label in the chosen style, fades its
 * alpha as the time runs down and destroys the object when the countdown ends.
 */
using UnityEngine;

public class TxtDamage : MonoBehaviour {

	public enum eMoveType{
		Normal,		// 通常時
		Weak,		// 急所時
		Protect,	// 護身時
		Jump,		// ジャンプ
		NoMove,		// 固定
	}

	public enum eIconType{
		None,
		Fire,		// 火
		Ice,		// 氷
	}

	public UILabel _damageTxt;
	public UISprite _iconSprite;
	public float _dispTime;
	
	Transform _myTrans;
	Vector3 _textPos;
	float _textY;
	/// <summary>
	/// Holds the remaining display time. Update does nothing while it is zero or below, which stays
	/// true until Show sets it.
	/// </summary>
	float _counter;
	float _scale;
	eMoveType _moveType;
    
	void Awake() {
		_myTrans = transform;
		_textPos = _myTrans.localPosition;
		_textY = 0.0f;
		_counter = 0.0f;
		_scale = 1.0f;
		_moveType = eMoveType.Normal;
        gameObject.SetActive(false);
		if (_dispTime <= 0.0f) { _dispTime = 1.0f; }	// the prefab's display time
    }

    void Update() {
		// ポーズ中は何もしない.
		if (BattleManager.Get().IsPause()) {
			return;
		}
		if (_counter > 0.0f) {
			switch (_moveType) {
			case eMoveType.Normal:
				// _textY grows every frame and is added to the position every frame, so the label
				// rises faster and faster and the rise also depends on frame count.
				_textY += Time.deltaTime * 5.0f * _scale;
				_textPos.y += _textY;
				_myTrans.localPosition = _textPos;
				break;
			case eMoveType.Weak:
				{
					// The scale grows by 10 per second and is capped at 2 before the _scale
					// factor. The position jitters up to 5 units around _textPos each frame
					// without drifting.
					float scale = _scale * Mathf.Min(_myTrans.localScale.x + 10.0f * Time.deltaTime, 2.0f);
					_myTrans.localScale = new Vector3(scale, scale, scale);
					float def = 5; // 振動させる場合はここをいじる
					_myTrans.localPosition = new Vector3(_textPos.x + UnityEngine.Random.Range(-def,def),_textPos.y + UnityEngine.Random.Range(-def, def),_textPos.z);
				}
				break;
			case eMoveType.Protect:
				{
					// The scale shrinks by 10 per second down to a floor of 0.75 × _scale, with a
					// smaller 2-unit jitter.
					float scale = Mathf.Max(_myTrans.localScale.x - 10.0f * Time.deltaTime, 0.75f * _scale);
					_myTrans.localScale = new Vector3(scale, scale, scale);
					float def = 2; // 振動させる場合はここをいじる
					_myTrans.localPosition = new Vector3(_textPos.x + UnityEngine.Random.Range(-def, def), _textPos.y + UnityEngine.Random.Range(-def, def), _textPos.z);
				}
				break;
			case eMoveType.Jump:
				{
					// Elapsed time over 70% of _dispTime, clamped to 0–1, drives a sine arc. With
					// _dispTime 1, an elapsed 0.35 gives rate 0.5 and the full 20 × _scale lift,
					// and by 0.7 s the label is back at _textPos.
					float rate = (_dispTime - _counter) / (_dispTime - (_dispTime * 0.3f));
					if (rate < 0.0f) {
						rate = 0.0f;
					} else if (rate > 1.0f) {
						rate = 1.0f;
					}
					float up = _scale * 20.0f * Mathf.Sin(Mathf.Deg2Rad * rate * 180.0f);
					Vector3 pos = _textPos;
					pos.y += up;
					_myTrans.localPosition = pos;
					// The vertical scale opens from 0 to _scale over the first 20% of _dispTime
					// along a quarter sine.
					rate = (_dispTime - _counter) / (_dispTime - (_dispTime * 0.8f));
					if (rate < 0.0f) {
						rate = 0.0f;
					} else if (rate > 1.0f) {
						rate = 1.0f;
					}
					float scale = _scale * Mathf.Sin(Mathf.Deg2Rad * rate * 90);
					Vector3 iScale = _myTrans.localScale;
					iScale.y = scale;
					_myTrans.localScale = iScale;
				}
				break;
			case eMoveType.NoMove:
				{
					_myTrans.localPosition = _textPos;
				}
				break;
			}
			// 透明度
			Color col = _damageTxt.color;
			// Alpha follows the remaining time plus 0.2: with _dispTime 1 and 0.5 s left, it is
			// 0.7.
			col.a = (_counter + 0.2f) / _dispTime;
			_damageTxt.color = col;
			_counter -= Time.deltaTime;
			if (_counter <= 0.0f) {
				GameObject.Destroy(gameObject);
			}
		}
    }

	public void SetDamageTxt(string val, Color col, float scale, eMoveType type, eIconType icon) {
		_damageTxt.text = val;
		_damageTxt.color = col;
		_scale = scale;
		_moveType = type;

		// eIconType.None changes nothing here, so the icon keeps whatever state the prefab gave
		// it.
		switch(icon) {
			case eIconType.Fire: 
				_iconSprite.spriteName = "btl_gui_StatusMark01";
				_iconSprite.gameObject.SetActive(true);
				break;
			case eIconType.Ice: 
				_iconSprite.spriteName = "btl_gui_StatusMark02";
				_iconSprite.gameObject.SetActive(true);
				break;
		}
	}
	
	public void Show(Vector3 pos) {
		_textPos = pos;
		// The label starts 30 units below the given position.
		_textPos.y -= 30.0f;
		_textPos.z = -2.0f;	// 手前固定
		_myTrans.localPosition = _textPos;
		_myTrans.localScale = new Vector3(_scale, _scale, _scale);
		_textY = 0.0f;
		_counter = _dispTime;
		gameObject.SetActive(true);
		if (_moveType == eMoveType.Protect) {
			// 少し跳ねる
			_textY = 2.0f;
		}
	}	
}
