using UnityEngine;

// Full-screen colour fade (prefab 2D/Prefab/FadeObject, used for the boss-defeat flash): the colour of its
// sprite goes from one colour to another over a time, then the object may remove itself.
public class FadeObject : MonoBehaviour {
	public UISprite _sprite;

	private Color _fromColor;
	private Color _toColor;
	private float _fadeTime;
	private float _passTime;
	private bool _destroyAtEnd;
	private bool _isFade;

	public void SetParent(GameObject parent, float z) {
		Transform t = transform;
		t.parent = parent.transform;
		t.localPosition = new Vector3(0f, 0f, z);
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		gameObject.layer = parent.layer;
	}

	public void FadeStart(float time, Color from, Color to, bool destroyAtEnd) {
		_fromColor = from;
		_toColor = to;
		_fadeTime = time;
		_passTime = 0f;
		_destroyAtEnd = destroyAtEnd;
		_isFade = true;
		SetColor(from);
	}

	void Update() {
		if(!_isFade) return;
		_passTime += Time.deltaTime;
		float rate = (_fadeTime > 0f) ? Mathf.Clamp01(_passTime / _fadeTime) : 1f;
		SetColor(Color.Lerp(_fromColor, _toColor, rate));
		if(rate >= 1f) {
			_isFade = false;
			if(_destroyAtEnd) {
				Destroy(gameObject);
			}
		}
	}

	private void SetColor(Color col) {
		if(_sprite != null) {
			_sprite.color = col;
		}
	}
}
