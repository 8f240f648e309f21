/*
 * Drives the book's page-flip animation and a set of page sprite faders that are addressed by side
 * and page type. FlipPage arms a curl clip and a delay. Update counts the delay down, plays the
 * clip, and hides the effect object once the clip stops. IsFlipDone reports that progress to
 * callers that poll each frame. The fade methods all map (type, side) to a fader slot as type * 2
 * + side and forward the call to that NGUISpriteFader.
 */
using UnityEngine;

public class PanelPageEffect : MonoBehaviour 
{
	public enum PageSide
	{
		LeftSide,
		RightSide,
		Max,
	}

	public GameObject _nullPages = null;

	public NGUISpriteFader[] _pageFader = null;

	public GameObject _flipEffect = null;

	/// <summary>
	/// Cached from _flipEffect on the first FlipPage; while it is null, Update does nothing and
	/// IsFlipDone returns true.
	/// </summary>
	Animation _effectAnim = null;
	string _animName = string.Empty;
	/// <summary>
	/// True from FlipPage until the frame its delay runs out, with _counter holding the remaining
	/// seconds.
	/// </summary>
	bool _playPageFlip = false;
	float _counter = 0.0f;

	void Awake()
	{
		_effectAnim = null;
		if( _pageFader.Length == 0 ) { // the prefab's four page sprites (dark, white; left, right)
			_pageFader = new NGUISpriteFader[ 4 ];
			for( int i = 0 ; i < 4 ; ++i ) { _pageFader[ i ] = NGUITools.AddChild( _nullPages ).AddComponent<NGUISpriteFader>(); _pageFader[ i ]._sprite = _pageFader[ i ].gameObject.AddComponent<UISprite>(); }
		}
		DisableAll();
		_animName = string.Empty;
	}

	void Update()
	{
		if( _effectAnim == null )
		{
			return;
		}

		if( _playPageFlip == true )
		{
			_counter -= Time.deltaTime;
			if( _counter <= 0.0f )
			{
				_flipEffect.SetActive( true );
				_effectAnim.Play( _animName );
				_playPageFlip = false;
			}

		}
		else
		{
			if( _flipEffect.activeSelf == true && _effectAnim.isPlaying == false )
			{
				_flipEffect.SetActive( false );
			}
		}
	}

	public void FlipPage( PageSide side , float delay )
	{
		_flipEffect.SetActive( true );
		if( _effectAnim == null )
		{
			_effectAnim = _flipEffect.GetComponent<Animation> ();
		}

		if( side == PageSide.LeftSide )
		{
			_animName = "PageCurl_01";
		}
		else
		{
			_animName = "PageCurl_00";
		}

		// Posing frame 0 of the chosen clip now shows the curl's starting pose during the delay,
		// before Update plays the clip.
		_flipEffect.SampleAnimation( _effectAnim.GetClip( _animName ) , 0.0f );

		_counter = delay;
		_playPageFlip = true;
	}

	public bool IsFlipDone()
	{
		if (_playPageFlip == true) 
		{
			return false;
		}

		if( _effectAnim == null )
		{
			return true;
		}

		return ( _effectAnim.isPlaying == false );
	}

	public void EnablePages( bool enable )
	{
		_nullPages.SetActive (enable);
	}

	public void DisableAll()
	{
		_flipEffect.SetActive( false );

		for( int i = 0 ; i < _pageFader.Length ; ++i )
		{
			_pageFader[ i ].Hide();
		}

		_nullPages.SetActive (false);
	}

	public void SetPageVisible( PageSide side , PanelBook.BookPageType type )
	{
        // Example: a type whose value is 1 with RightSide (1) gives 1 * 2 + 1 = 3; an index at or
        // past _pageFader.Length throws.
        int pageIndex = (int)type * 2 + (int)side ;

		_pageFader [pageIndex].SetVisible ();
	}

	public void HidePage( PageSide side , PanelBook.BookPageType type )
	{
		int pageIndex = (int)type * 2 + (int)side;

		_pageFader [pageIndex].Hide ();
	}

	public void PageFadeIn( PageSide side , PanelBook.BookPageType type , float duration , float delay )
	{
		int pageIndex = (int)type * 2 + (int)side;

		_pageFader [pageIndex].FadeIn( duration , delay );
    }

	public void PageFadeOut( PageSide side , PanelBook.BookPageType type , float duration , float delay )
	{
        int pageIndex = (int)type * 2 + (int)side;

		_pageFader [pageIndex].FadeOut (duration, delay);
	}

	public bool IsFadeDone( PageSide side , PanelBook.BookPageType type )
	{
		int pageIndex = (int)type * 2 + (int)side;

		return ! _pageFader[ pageIndex ].IsFading ();
	}
}
