/*
 * Shows the current wave and the wave count as sprite digits and plays an intro animation. Dismiss
 * plays the outro, and the banner destroys itself once that animation stops. Each number uses
 * either the single-digit sprite or the two-digit pair, and the unused sprites are deactivated.
 */
using UnityEngine;

public class PanelWaveInfo : MonoBehaviour
{
	public UISprite _digit1Num;

	public UISprite[] _digit2Num;

	public UISprite _digit1Max;

	public UISprite[] _digit2Max;

	private Animation _myAnim;

	private bool _deleteFlag;

	private string _numberSpriteName = "btl_gui_waveNum_";

	private void Awake()
	{
		_myAnim = base.animation;
		if (_digit2Num.Length == 0) { _digit2Num = new UISprite[] { NGUITools.AddChild<UISprite>(base.gameObject), NGUITools.AddChild<UISprite>(base.gameObject) }; }	// the prefab's two-digit sprites
		if (_digit2Max.Length == 0) { _digit2Max = new UISprite[] { NGUITools.AddChild<UISprite>(base.gameObject), NGUITools.AddChild<UISprite>(base.gameObject) }; }
		_deleteFlag = false;
	}

	public void Initialize(int waveNow, int waveMax)
	{
		// For two digits, index 0 holds the ones and index 1 the tens: wave 12 gets
		// _numberSpriteName + "2" and _numberSpriteName + "1".
		if (waveNow >= 10)
		{
			_digit1Num.gameObject.SetActive(value: false);
			_digit2Num[0].spriteName = _numberSpriteName + waveNow % 10;
			_digit2Num[1].spriteName = _numberSpriteName + waveNow / 10;
		}
		else
		{
			_digit1Num.spriteName = _numberSpriteName + waveNow;
			_digit2Num[0].gameObject.SetActive(value: false);
			_digit2Num[1].gameObject.SetActive(value: false);
		}
		if (waveMax >= 10)
		{
			_digit1Max.gameObject.SetActive(value: false);
			_digit2Max[0].spriteName = _numberSpriteName + waveMax % 10;
			_digit2Max[1].spriteName = _numberSpriteName + waveMax / 10;
		}
		else
		{
			_digit1Max.spriteName = _numberSpriteName + waveMax;
			_digit2Max[0].gameObject.SetActive(value: false);
			_digit2Max[1].gameObject.SetActive(value: false);
		}
		_myAnim.Play("WaveInfo_In_00");
	}

	private void Update()
	{
		// The object is destroyed on the first frame after Dismiss in which no animation is
		// playing, so the outro always finishes first.
		if (_deleteFlag && !_myAnim.isPlaying)
		{
			Object.Destroy(base.gameObject);
		}
	}

	public void Dismiss()
	{
		_myAnim.Play("WaveInfo_Out_00");
		_deleteFlag = true;
	}
}
