/*
 * Shows one map route between two points as a base sprite under a filled gauge whose fill is the
 * still-closed fraction, so 1 means nothing open and 0 fully open. Initialize stretches the
 * children to the route length and resets the gauge to full. SetOpenPathRatio maps an open ratio
 * inside a margin at each end and either sets the fill at once or lets Update shrink it at a fixed
 * speed, turning the base to the open colour once it reaches zero. The position helpers map ratios
 * to points between the two ends, so markers line up with the gauge edge. Initialize must run
 * before any other call, since the route data and length come from it.
 */
using UnityEngine;

/// <summary>
/// ルートのコントロール.
/// </summary>
public class MapPath : MonoBehaviour
{
	/// <summary>
	/// Fill amount is the closed remainder, 1 minus the shown open fraction.
	/// </summary>
	public UIFilledSprite _pathGage;
	public UISprite _pathBase;
	
	private daRouteInfo _routeInfo;
	private Vector3 _fromPos;
	private Vector3 _toPos;
	private float _dist;	// from-to間の距離.
	private float _openRatio;	// 開放率.
	/// <summary>
	/// Target fill that Update shrinks toward; -1 until Initialize sets it.
	/// </summary>
	private float _curRatio;	// 現在の表示率.
	private bool _isAnimating;
	private readonly Color _openColor = new Color(0.9f, 0.8f, 0.0f, 1f);
	/// <summary>
	/// Partial ratios are mapped between this margin and length minus margin, so a partly opened
	/// path never looks empty or complete.
	/// </summary>
	private readonly float _margin = 50.0f;	// 端からの遊び.
	/// <summary>
	/// Units of route length per second, so a 350-long path takes 2 seconds to open from empty.
	/// </summary>
	private readonly float _animSpeed = 175;	// ルート延伸速度.

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		this._openRatio = 0.0f;
		this._curRatio = -1.0f;
		this._isAnimating = false;
	}

	/// <summary>
	/// 出発点と到達点が一致しているか.
	/// </summary>
	/// <returns><c>true</c>, if match was ised, <c>false</c> otherwise.</returns>
	/// <param name="from">FROM.</param>
	/// <param name="to">TO.</param>
	public bool isMatch(int from, int to)
	{
		// The match is ordered: a query with from and to swapped does not match.
		return ((from == this._routeInfo.from) && (to == this._routeInfo.to));
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		if (this._isAnimating) {
			float _toLen = this._pathGage.fillAmount * this._dist;
			_toLen -= (this._animSpeed * Time.deltaTime);
			// Fill is turned into a length, shortened by speed times frame time and turned back;
			// with length 350 and a 0.02 s frame, 350 becomes 346.5, a fill of 0.99.
			_toLen /= this._dist;
			// Clamps to the exact target instead of overshooting it, then stops.
			if (_toLen <= this._curRatio) {
				this._pathGage.fillAmount = this._curRatio;
				this._isAnimating = false;

				// Only a fully drained gauge recolours the base as open.
				if (this._curRatio <= 0.0f) {
					this._pathBase.color = this._openColor;
				}
			} else {
				this._pathGage.fillAmount = _toLen;
			}
		}
	}

	/// <summary>
	/// Initialize the specified route, fromPos and toPos.
	/// </summary>
	public void Initialize(daRouteInfo route, Vector3 fromPos, Vector3 toPos, float dist)
	{
		// ルートの距離を変更する.
		Transform _tr;
		Vector3 _scale;
		// Every direct child is stretched along x to the route length.
		for(int i=0; i<this.transform.childCount; i++) {
			_tr = this.transform.GetChild(i);
			_scale = _tr.localScale;
			_scale.x = dist;
			_tr.localScale = _scale;
		}

		this._routeInfo = route;
		this._fromPos = fromPos;
		this._toPos = toPos;
		this._dist = dist;
		this._pathGage.fillAmount = 1.0f;
		this._curRatio = 1.0f;
		this._isAnimating = false;
	}

	/// <summary>
	/// 開放率を設定する.
	/// </summary>
	public void SetOpenPathRatio(float ratio)
	{
		this.SetOpenPathRatio(ratio, true);
	}

	/// <summary>
	/// 開放率を設定する.
	/// </summary>
	public void SetOpenPathRatio(float ratio, bool animate)
	{
		this._openRatio = ratio;
		float _fillRatio = ratio;
		if( ratio > 0.0f && ratio < 1.0f) {
			// For length 300 and ratio 0.25: (300 - 100) * 0.25 = 50, plus 50 gives 100, and 100 /
			// 300 = 0.33; ratios of 0 and 1 and anything outside them pass through unchanged.
			_fillRatio = (this._dist - (this._margin * 2)) * ratio;
			_fillRatio = (_fillRatio + this._margin) / this._dist;
		}
		// Inverted because the gauge covers the closed part.
		_fillRatio = 1.0f - _fillRatio;

		if (animate) {
			float _diff = this._pathGage.fillAmount - _fillRatio;
			// Only shrinking the gauge animates; a target at or above the current fill is applied
			// at once.
			if (_diff <= 0.0f) {
				this._pathGage.fillAmount = _fillRatio;
			} else {
				this._isAnimating = true;
			}
		} else {
			this._pathGage.fillAmount = _fillRatio;
		}
		this._curRatio = _fillRatio;
		
		// A finished animation toward ratio 1 keeps the base white here, and Update recolours it
		// when the gauge reaches zero.
		if (ratio < 1.0f || this._isAnimating) {
			if (ratio > 0.0f) {
				_pathBase.gameObject.SetActive(true);
				_pathBase.color = Color.white;
			} else {
				this._pathBase.gameObject.SetActive(false);
			}
		} else {
				// Immediately fully open: the base takes the open colour and the gauge object is
				// hidden.
				this._pathBase.gameObject.SetActive(true);
				this._pathBase.color = this._openColor;
				this._pathGage.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// 開放率を取得する.
	/// </summary>
	public float GetOpenPathRatio()
	{
		return this._openRatio;
	}

	/// <summary>
	/// ルートを開放する距離の座標を取得する.
	/// </summary>
	public Vector3 GetPositionOnPath(float ratio)
	{
		if (ratio <= 0.0f) return this._fromPos;
		else if (ratio >= 1.0f) return this._toPos;

		// Uses the same margin mapping as SetOpenPathRatio, so the returned point matches where
		// the gauge edge will stop.
		float _ratio = (this._dist - (this._margin * 2)) * ratio;
		_ratio = (_ratio + this._margin) / this._dist;
		Vector3 _edgePos = (this._toPos - this._fromPos) * _ratio;
		_edgePos += this._fromPos;
		_edgePos.z = 0.0f;

		return _edgePos;
	}

	/// <summary>
	/// 現在の最先端の座標を取得する.
	/// </summary>
	public Vector3 GetCurrentEdgePos()
	{
		// Reads the live fill, so during animation this returns the moving edge; no margin mapping
		// is needed because the fill already includes it.
		float _ratio = 1.0f - this._pathGage.fillAmount;
		if (_ratio <= 0.0f) return this._fromPos;
		else if (_ratio >= 1.0f) return this._toPos;

		Vector3 _edgePos = (this._toPos - this._fromPos) * _ratio;
		_edgePos += this._fromPos;
		_edgePos.z = 0.0f;

		return _edgePos;
	}

	/// <summary>
	/// 開放したときのエフェクトを再生する.
	/// </summary>
	public void SetOpenEffect()
	{
		SoundManager.GetSePlayer().PlaySE("SE_ROUTE_OPEN");

		GameObject _effObj = NGUITools.AddChild( this.gameObject, Resources.Load("2D/Prefab/Map/MapPath_effect") as GameObject);
		// the prefab's base under Null_Base
		if (_effObj.transform.Find("Null_Base/Base") == null)
		{
			// Builds an empty Null_Base/Base pair when the prefab lacks one, so the lookup and
			// scaling below always find a transform.
			GameObject _nullBase = NGUITools.AddChild(_effObj);
			_nullBase.name = "Null_Base";
			NGUITools.AddChild(_nullBase).name = "Base";
		}

		Transform _baseObj = _effObj.transform.Find("Null_Base/Base");
		Vector3 _scale = _baseObj.localScale;
		_scale.x = this._dist;
		_baseObj.localScale = _scale;

		// The effect destroys itself after its animation clip length.
		Destroy( _effObj, _effObj.animation.clip.length);
	}

	/// <summary>
	/// アニメーション中かどうか.
	/// </summary>
	public bool IsAnimating()
	{
		return this._isAnimating;
	}

	/// <summary>
	/// ルート情報を取得する.
	/// </summary>
	public daRouteInfo GetRouteInfo()
	{
		return this._routeInfo;
	}

	/// <summary>
	/// 出発点IDを取得する.
	/// </summary>
	public int GetFromID()
	{
		return this._routeInfo.from;
	}

	/// <summary>
	/// 到達点IDを取得する.
	/// </summary>
	public int GetToID()
	{
		return this._routeInfo.to;
	}

	/// <summary>
	/// 出発地点を取得.
	/// </summary>
	/// <returns>座標.</returns>
	public Vector3 GetFromPos()
	{
		return this._fromPos;
	}

	/// <summary>
	/// 到達地点を取得.
	/// </summary>
	/// <returns>座標.</returns>
	public Vector3 GetToPos()
	{
		return this._toPos;
	}

	/// <summary>
	/// パスの長さを取得.
	/// </summary>
	/// <returns>wPathの長さ.</returns>
	public float GetDistance()
	{
		return this._dist;
	}
}
