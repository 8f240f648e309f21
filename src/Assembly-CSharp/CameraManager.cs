using UnityEngine;

public class CameraManager : MonoBehaviour
{
	static CameraManager _mgr = null;
	
	Camera m_Camera;
	Transform m_Transform;

	Vector3	m_DefaultPosition;
	Vector3	m_DefaultForward;

	public Camera	m_GuiCamera;

	NGUIRootCustom	m_RootCustom;

	public bool		m_ShakeFlag;
	public float	m_ShakeCount;
	public float	m_ShakeCountMax = 1.0f;
	public float	m_ShakeScale = 1.0f;
	public float	m_ShakePower = 0.2f;
	public float	m_ShakeCycle1 = 5000.0f;
	public float	m_ShakeCycle2 = 13000.0f;
	public float	m_ShakeCycle2Scale = 0.1f;

	public float	m_ZoomTime;
	public float	m_ZoomRate = 1.0f;
	public Vector3	m_ZoomVector;

	public bool m_DebugShakeFlag;
	public float	m_DebugShakeTime = 1.0f;
	public float	m_DebugShakeScale = 1.0f;

	void Awake()
	{
		// The first instance wins, but OnDestroy clears the static field on any instance.
		if ( _mgr == null ) {
			_mgr = this;
		}
		
		m_Camera = GetComponent<Camera>();
		m_Transform = transform;

		m_DefaultPosition = m_Transform.position;
		m_DefaultForward = m_Transform.forward;

		float ratio = ( float )Screen.height / ( float )Screen.width;

		// デザインの解像度基準のfovに対して現在の解像度から求めたfovを設定している
		// 基準はデザインが起こした解像度のyに対する増減値である点に依存
		float fov = ratio * 1.5f * m_Camera.fieldOfView;
		m_Camera.fieldOfView = fov;

		// NGUI 1.2.0 BETA10 は parent の RotCustom スクリプトを直接参照する仕様に戻っている
		m_RootCustom = m_GuiCamera.transform.parent.GetComponent<NGUIRootCustom>();
	}
	
	public static CameraManager Get()
	{
	    return( _mgr );
	}

	// Update is called once per frame
	void Update ()
	{
		// カメラ振動処理
		Vector3 shake = Vector3.zero;
		if ( m_ShakeFlag ) {
			// フレーム数依存なので、フレームレート依存にする
			m_ShakeCount -= Time.deltaTime;
			if ( m_ShakeCount > 0.0f ) {
				// The amplitude fades linearly to 0. A second sine adds 0.1 of the power.
				float rate = m_ShakeCount / m_ShakeCountMax;
				shake.y += m_ShakePower * rate * Mathf.Sin( m_ShakeCycle1 * Mathf.Deg2Rad * m_ShakeCount ) * m_ShakeScale;
				shake.y += m_ShakePower * rate * m_ShakeCycle2Scale * Mathf.Sin( m_ShakeCycle2 * Mathf.Deg2Rad * m_ShakeCount ) * m_ShakeScale;
			} else {
				m_ShakeFlag = false;
			}
		}

		// カメラズーム処理　
		if ( m_ZoomTime > 0.0f ) {
			m_ZoomTime -= Time.deltaTime;		// ズーム時間カウントダウン
			// The zoom eases 10% per frame toward 1 while time remains, then back toward 0. The
			// speed depends on frame rate.
			m_ZoomRate += ( 1.0f - m_ZoomRate ) * 0.1f;		// ズーム倍率の合成
			shake += m_ZoomVector * m_ZoomRate;				// 処理位置
		} else {
			m_ZoomRate += ( 0.0f - m_ZoomRate ) * 0.1f;		// ズーム倍率の減算
			shake += m_ZoomVector * m_ZoomRate;				// 処理位置
		}

		// 効果位置
		m_Transform.position = m_DefaultPosition + shake;

		if ( m_DebugShakeFlag ) {
			SetShake( m_DebugShakeTime, m_DebugShakeScale );
			m_DebugShakeFlag = false;
		}
	}

	void OnDestroy()
	{
		_mgr = null;
	}

	/// <summary>
	/// カメラ震動を指定秒数、指定の強さで行います。
	/// </summary>
	/// <param name='time'>
	/// Time.
	/// </param>
	/// <param name='scale'>
	/// Scale.
	/// </param>
	public void SetShake(float time, float scale)
	{
		m_ShakeFlag = true;
		// Max equals count so rate starts at 1. A time of 0 ends the shake on the next frame.
		m_ShakeCountMax = m_ShakeCount = time;
		m_ShakeScale = scale;
	}

	/// <summary>
	/// カメラを、指定された秒数でズームインを行わせます。
	/// </summary>
	/// <param name='pos'>
	/// Position.
	/// </param>
	/// <param name='time'>
	/// Time.
	/// </param>
	public void SetZoom( Vector3 pos, float time )
	{
		m_ZoomTime = time;
		m_ZoomRate = 0.0f;
		// The camera aims for a point 30 units back from pos along the default forward, stored
		// relative to the default position.
		m_ZoomVector = pos - m_DefaultForward * 30.0f - m_DefaultPosition;
	}

	/// <summary>
	/// カメラのズームをキャンセルして、元の位置に戻ります。
	/// </summary>
	public void ResetZoom()
	{
		m_ZoomTime = 0.0f;
	}

	/// <summary>
	/// カメラコンポーネントを返します。
	/// </summary>
	/// <returns>
	/// The camera.
	/// </returns>
	public Camera GetCamera()
	{
		return m_Camera;
	}

	/// <summary>
	/// Guiカメラコンポーネントを返します。
	/// </summary>
	/// <returns>
	/// The GUI camera.
	/// </returns>
	public Camera GetGuiCamera()
	{
		return m_GuiCamera;
	}

	/// <summary>
	/// Guiのワールド座標を、カメラのワールド座標に変換します。
	/// </summary>
	/// <returns>
	/// The position.
	/// </returns>
	/// <param name='pos'>
	/// Position.
	/// </param>
	public Vector3 GetPositionGuiToWorld( Vector3 pos )
	{
		// The point is mapped through screen space between the two cameras.
		Vector3 screen = m_GuiCamera.WorldToScreenPoint( pos );
		Vector3 res = m_Camera.ScreenToWorldPoint( screen );
		return res;
	}

	/// <summary>
	/// スクリーン座標をカメラのワールド座標に変換します。
	/// </summary>
	/// <returns>
	/// The position.
	/// </returns>
	/// <param name='pos'>
	/// Position.
	/// </param>
	public Vector3 GetPositionScreenToWorld( Vector3 pos )
	{
		Vector3 res = m_Camera.ScreenToWorldPoint( pos );
		return res;
	}

	/// <summary>
	/// カメラワールド座標をGuiのワールド座標に変換します。
	/// </summary>
	/// <returns>
	/// The position.
	/// </returns>
	/// <param name='pos'>
	/// Position.
	/// </param>
	public Vector3 GetPositionWorldToGui( Vector3 pos )
	{
		Vector3 screen = m_Camera.WorldToScreenPoint( pos );
		Vector3 res = m_GuiCamera.ScreenToWorldPoint( screen );
		return res;
	}

	// 横幅の解像度を取得します
	public float GetGUIWidth()
	{
		float res = 0f;
		// This returns 0 when the GUI root has no NGUIRootCustom.
		if( m_RootCustom ) {
			res = m_RootCustom.manualWidth;
		}
		return( res );
	}
}
