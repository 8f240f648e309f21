/*
 * Places one selectable target marker on a map path and drives its look through a small state
 * machine. Initialize puts the icon at a ratio along a MapPath and adds a separate route-point
 * circle. It sets sprites from the step type, then calls SetState, which sets the button, sprite
 * depths, scale and circle colour for that state. An Active target shows a stamina label. A move
 * from Active to Done plays the goal animation, and Update hides the icon once that animation
 * ends. Taps are reported to the parent object by message.
 */
using UnityEngine;

/// <summary>
/// ターゲットアイコン.
/// </summary>
public class TargetIcon : MonoBehaviour
{
	public GameObject	_buttonRoot;
	public UISprite	_baseIcon;		// アイコンの背景
	public UISprite	_typeIcon;		// アイコン
	public UISprite _marker;		// マーカー(現在時刻位置)
	private GameObject _parentObj;
	private MapPath _myPath;
	private daRouteInfo _myRoute;
	private float _ratio;
	private int _myIndex;
	private GameObject _targetInfo;
	private UIButton _button;
	private UISprite _circle;
	/// <summary>
	/// Starts as Max from Awake, so the first SetState call can never match the Done-to-Done guard.
	/// </summary>
	private TargetIcon.TargetState _state;
	private RouteStepType _targetType;
	private readonly Vector3 _disabledSize = new Vector3(0.5f, 0.5f, 1f);
	/// <summary>
	/// Sprite depths for an Active target are based on this value. The marker, base icon and type
	/// icon get 6, 7 and 8, or 9, 10 and 11 for a Battle target.
	/// </summary>
	private readonly int _activeDepth = 6;
	private readonly int _disabledDepth = 1;
	private Animation _animation;
	private bool _isAnimating;

	public enum TargetState
	{
		Active = 0,  // ボタンが触れる
		Waiting,     // 次の目標
		Disabled,    // 触れない
		Done,		 // 既に到達している
		Max
	}

	/// <summary>
	/// Caches the UIButton and Animation components, so it must have run before Initialize or
	/// SetState uses them.
	/// </summary>
	void Awake()
	{
		_button			= _buttonRoot.GetComponent<UIButton>();
		_animation		= gameObject.animation;
		_targetInfo		= null;
		_parentObj		= null;
		_myPath			= null;
		_myRoute		= null;
		_circle			= null;
		_state			= TargetState.Max;
		_isAnimating	= false;
	}

	// 毎フレーム呼ばれる

    void Update()
	{
		// ゴール状態でエフェクトが終了したらターゲットを消す
		if (_isAnimating == true && _animation.isPlaying == false) {
			// The icon is hidden only after the goal effect stops playing, so the effect stays
			// visible while it runs.
			DisableTarget();
			_isAnimating = false;
		}
	}

	/// <summary>
	/// ターゲットの設定
	/// </summary>
	/// <param name="path">Path.</param>
	/// <param name="ratio">Ratio.</param>
	/// <param name="route">Route.</param>
	public void Initialize(GameObject parent, daRouteInfo route, MapPath path, float ratio, int index, TargetState state)
	{
		_parentObj		= parent;
		_myRoute		= route;
		_myPath			= path;
		_ratio			= ratio;
		_myIndex		= index;

		// 自分の位置を設定
		Vector3 pos		= path.GetPositionOnPath(ratio);
		transform.localPosition = pos;

		// 進捗位置を示すポイントを設置
		GameObject obj	= NGUITools.AddChild(path.transform.parent.gameObject, Resources.Load("2D/Prefab/Map/RoutePoint") as GameObject);
		// The route point is parented to the path's parent rather than to this icon, which is why
		// DestroyItem removes it separately. Its name carries the index, e.g. RoutePoint_3.
		obj.name		= "RoutePoint_" + index;
		obj.transform.localPosition = pos;

		_circle			= obj.GetComponentInChildren<UISprite>();

		// Step type and sprites are set only for Active and Waiting targets. Other states leave
		// _targetType unassigned by this call.
		if (state == TargetState.Active || state == TargetState.Waiting) {
			// 目的地のタイプ設定(今回のターゲットのみ)
			_targetType = route.getStepType(index);
			// Sprite suffix is 3 for Battle, 2 for Treasure and 1 for any other type, written as
			// two digits. For example, Battle gives main_gui_MapButtonBase_03.
			int resIndex = 1;
			if (_targetType == RouteStepType.Battle) {
				resIndex = 3;
			} else if (_targetType == RouteStepType.Treasure) {
				resIndex = 2;
			}
			_baseIcon.spriteName= string.Format("main_gui_MapButtonBase_{0:D2}", resIndex);
			_typeIcon.spriteName= string.Format("main_gui_MapIcon_{0:D2}", resIndex);
		}
		SetState(state);
	}

	/// <summary>
	/// ターゲットの状態切り替え
	/// </summary>
	/// <param name="state"></param>
	public void SetState(TargetState state)
	{
		// Without this return, a second Done would go to the else branch, because _state is no
		// longer Active. DisableTarget would then hide the icon while the goal animation may still
		// be playing.
		if (_state == TargetState.Done && state == TargetState.Done) {
			// 複数回正解状態が呼ばれることがあるので無視
			return;
		}

		switch (state) {
			case TargetState.Active:
				_animation.enabled= true;
				gameObject.SampleAnimation(_animation.clip, 0f);
				_button.isEnabled = true;
				_buttonRoot.transform.localScale = Vector3.one;
				_baseIcon.enabled = true;
				_typeIcon.enabled = true;
				_marker.enabled = true;
				if(_targetType == RouteStepType.Battle){
					_marker.depth	= _activeDepth+3;
					_baseIcon.depth	= _activeDepth+4;
					_typeIcon.depth	= _activeDepth+5;
				}else{
					_marker.depth	= _activeDepth;
					_baseIcon.depth=_activeDepth+1;
					_typeIcon.depth=_activeDepth+2;
				}


				_circle.color   = Color.white;
				// Treasure targets get no stamina label. Other types create or reset it through
				// SetTargetInfo.
				if (_targetType != RouteStepType.Treasure) {
					SetTargetInfo();
				}
				break;

			case TargetState.Waiting:
				_animation.enabled = false;
				_button.isEnabled = false;
				_buttonRoot.transform.localScale = _disabledSize;
				_baseIcon.enabled = true;
				_typeIcon.enabled = true;
				_marker.enabled = true;
				// A Waiting target uses depths 1 to 3 and half scale, so it draws small and below
				// Active targets.
				_marker.depth 	= _disabledDepth;
				_baseIcon.depth	= _disabledDepth+1;
				_typeIcon.depth	= _disabledDepth+2;
				_circle.color = Color.gray;
				break;

			case TargetState.Disabled:
				_animation.enabled = false;
				_button.isEnabled = false;
				_baseIcon.enabled = false;
				_typeIcon.enabled = false;
				_marker.enabled = false;
				_circle.color = Color.gray;
				break;

			case TargetState.Done:
				// Only a move from Active plays the effect. From Waiting, Disabled or the initial
				// Max state, the target is hidden at once.
				if (_state == TargetState.Active) {
					// Activeから正解へ移行したときのみ演出再生
					_animation.Play();

					// アニメーション効果(animationを取っている時間の分、遅れて再生しているのでそちらをつける)
					if (_targetInfo) {
						_targetInfo.gameObject.animation.Play();
					}
					_isAnimating = true;
				} else {
					DisableTarget();
				}
				break;
		}
		// The state is stored after the switch because the Done case reads the previous value.
		_state = state;
		if (_typeIcon.enabled) {
			_typeIcon.MakePixelPerfect();
		}
	}

	/// <summary>
	/// タッチイベントのon/off切り替え
	/// </summary>
	/// <param name="enable"></param>
	public void EnableCollider(bool enable)
	{
		_button.gameObject.collider.enabled = enable;
	}

	/// <summary>
	/// ターゲット情報の設定
	/// </summary>
	private void SetTargetInfo()
	{
		// ターゲット情報を生成し、必要なスタミナ数を設定する
		if (_targetInfo == null) {
			_targetInfo		= NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Map/TargetInfo") as GameObject);
			_targetInfo.name= "TargetInfo";
			// If the loaded prefab has no UILabel, one named _stamina is added so the [0] lookup
			// below finds a label.
			if (_targetInfo.GetComponentsInChildren<UILabel>(true).Length == 0) NGUITools.AddChild<UILabel>(_targetInfo).name = "_stamina";	// the prefab's AP label
		} else {
			// 現在アニメーションを止める
			_targetInfo.gameObject.SampleAnimation(_targetInfo.gameObject.animation.clip, 0f);
		}

		// ラベル設定
		UILabel lab		= _targetInfo.GetComponentsInChildren<UILabel>(true)[0];
		int stamina		= 0;
		if (_targetType != RouteStepType.Treasure) {
			stamina		= _myRoute.getQuest().stamina;
		}
		lab.text		= stamina.ToString();
	}

	/// <summary>
	/// このターゲットのボタン機能を無効化する
	/// </summary>
	private void DisableTarget()
	{
		_circle.color	= Color.white;
		_button.isEnabled = false;
		_baseIcon.enabled = false;
		_typeIcon.enabled = false;
		_marker.enabled = false;
		// Zero scale hides the button root. The route-point circle stays visible and turns white.
		_buttonRoot.transform.localScale = Vector3.zero;
		if (_targetInfo != null) {
			_targetInfo.SetActive(false);
			// The label is deactivated before it is destroyed, and the reference is cleared so a
			// later SetTargetInfo builds a new one.
			NGUITools.Destroy(_targetInfo);
			_targetInfo = null;
		}
	}

	/// <summary>
	/// ボタンタップ時
	/// </summary>
	private void Tap()
	{
		// タップのSE設定
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// The collider is turned off first so further taps cannot send SelectTarget again until
		// EnableCollider(true) is called.
		EnableCollider(false);
		_parentObj.SendMessage("SelectTarget", this, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// ルート情報を返す
	/// </summary>
	/// <returns>ルート情報</returns>
	public daRouteInfo GetRouteInfo()
	{
		return _myRoute;
	}

	/// <summary>
	/// パスを返す
	/// </summary>
	/// <returns>パス情報</returns>
	public MapPath GetPath()
	{
		return _myPath;
	}

	/// <summary>
	/// 割合を返す
	/// </summary>
	/// <returns>割合(小数表記、0-1)</returns>
	public float GetRatio()
	{
		return _ratio;
	}

	/// <summary>
	/// 現在の状態を返す
	/// </summary>
	/// <returns>現在の状態</returns>
	public TargetState GetState()
	{
		return _state;
	}

	/// <summary>
	/// ターゲットタイプを返す
	/// </summary>
	/// <returns>ターゲットタイプ</returns>
	public RouteStepType GetTargetType()
	{
		return _targetType;
	}

	/// <summary>
	/// マイルストーンのインデックスを返す
	/// </summary>
	/// <returns>マイルストーンのインデックス</returns>
	public int GetIndex()
	{
		return _myIndex;
	}

	/// <summary>
	/// 親のローカル座標系のポジションを返す
	/// </summary>
	/// <returns></returns>
	public Vector3 GetLocalPosition()
	{
		return transform.localPosition;
	}

	/// <summary>
	/// 演出効果中判定
	/// </summary>
	/// <returns></returns>
	public bool IsAnimating()
	{
		return _isAnimating;
	}

	/// <summary>
	/// ターゲットを削除する
	/// </summary>
	public void DestroyItem()
	{
		_targetInfo			= null;
		_parentObj			= null;
		_circle.gameObject.SetActive(false);
		// The circle lives under the path's parent, not under this object, so it must be destroyed
		// here or it would stay on the map.
		DestroyImmediate(_circle.gameObject);
		_circle				= null;
		gameObject.SetActive(false);
		DestroyImmediate(gameObject);
	}
}
