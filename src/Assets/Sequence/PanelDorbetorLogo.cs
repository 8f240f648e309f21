/*
 * Runs the startup logo sequence on a timer: Start fades the Galnovo logo in and notifies
 * _appInit, the finish callbacks registered in Awake re-arm _counter, and Update starts the next
 * fade when _counter runs out. The Galnovo logo fading back out ends the sequence with
 * _appInit.SetFinishLogo().
 */
using UnityEngine;

public class PanelDorbetorLogo : MonoBehaviour
{
	public AppInit		_appInit;
	public TweenAlpha	_tweenLogo;
	public TweenAlpha	_galnovoLogo;


	private float		_counter;
	private bool		_isDorbetorLogoDone;
	private bool		_isGalnovoLogoDone;


	/////////////////////////////////////////////
	void Awake()
	{
		_counter = 0.0f;
		_isDorbetorLogoDone = true;
		_isGalnovoLogoDone = false;
		// The tweens report their end by method name to this object, so DoneFadeLogo and
		// DoneFadeGalnovoLogo must keep these exact names.
		_tweenLogo.eventReceiver = gameObject;
		_tweenLogo.callWhenFinished = "DoneFadeLogo";
		_galnovoLogo.eventReceiver = gameObject;
		_galnovoLogo.callWhenFinished = "DoneFadeGalnovoLogo";
	}

	/////////////////////////////////////////////
	void Start()
	{
		_tweenLogo.gameObject.SetActive( false );	//Start()が呼ばれる順番があるので、ここで入れられないと思う
		_galnovoLogo.gameObject.SetActive ( true );
		_galnovoLogo.Play( true );
		_appInit.DoneFadeLogo();
		_isDorbetorLogoDone = true;
		_isGalnovoLogoDone = false;
		_counter = 0.8f;
	}

	/////////////////////////////////////////////
	void Update()
	{
		// A negative _counter means no countdown is armed; the frame that expires drives it below
		// zero, so each countdown triggers its action once.
		if ( _counter < 0.0f )
		{
			return;
		}

		_counter -= Time.deltaTime;
		if ( _isDorbetorLogoDone )
		{
			//全て表示して1秒経過したらGumiロゴのフェードを掛ける
			if ( _counter <= 0.0f )
			{
				// With _counter re-armed to 1.5 by DoneFadeGalnovoLogo, about 1.5 s of frames pass
				// before this branch plays the Galnovo logo out; before that fade-in has finished,
				// the other logo is played in reverse instead.
				if ( !_isGalnovoLogoDone )
				{
					_tweenLogo.Play( false );
				}
				else
				{
					_galnovoLogo.Play( false );
				}
			}
		}
		else
		{
			//全て表示して1秒経過しても操作されていなかったら自動で消える
			if ( _counter <= 0.0f )
			{
				// Stops the tween and forces the texture to opaque white before reporting the logo
				// as shown.
				_tweenLogo.enabled = false;
				UITexture texture = _tweenLogo.gameObject.GetComponent<UITexture>();
				if ( texture != null )
				{
					texture.color = Color.white;
				}
				_appInit.DoneFadeLogo();
				_isDorbetorLogoDone = true;
				_counter = 1.0f;
			}
		}
	}

	/////////////////////////////////////////////
	private void DoneFadeLogo()
	{
		if ( _isDorbetorLogoDone )
		{
			//Gumiロゴを表示する
			_galnovoLogo.gameObject.SetActive ( true );
			_galnovoLogo.Play( true );
		}
		else
		{
			// Only a finished forward fade counts as the logo being shown; a reverse finish does
			// nothing here.
			if ( _tweenLogo.direction == AnimationOrTween.Direction.Forward )
			{
				//終了した[ロゴページを表示しました]を通知する
				_appInit.DoneFadeLogo();
				_isDorbetorLogoDone = true;
				_counter = 1.0f;
			}
		}
	}
	
	/////////////////////////////////////////////
	private void DoneFadeGalnovoLogo()
	{
		// A forward finish holds the logo for 1.5 s before Update fades it out; the reverse finish
		// ends the sequence.
		if ( _galnovoLogo.direction == AnimationOrTween.Direction.Forward )
		{
			//Gumiロゴをフェードインした時
			_counter = 1.5f;
			_isGalnovoLogoDone = true;
		}
		else
		{
			//操作が終了した
			_appInit.SetFinishLogo();
		}
	}
}
