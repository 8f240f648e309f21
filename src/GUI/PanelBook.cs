/*
 * Runs the book animation on a quest result screen as a state machine held in _animState.
 * OpenBookCover starts the cover, page background and left-edge animations. Update then moves
 * OpenCover to OpenLeftSide to BookOpen as each one finishes. StartPageFadeIn and StartPageFadeOut
 * set the fade states, which Update turns into FadeDone once both sides report done. SetPageType
 * should be called before OpenBookCover, because the background that plays depends on
 * _curPageType. FlipPage records the page type that later fades use.
 */
using UnityEngine;

/// <summary>
/// クエスト結果画面の本パネル.
/// </summary>
public class PanelBook : MonoBehaviour
{
	public	enum BookAnimState
	{
		OpenCover,		// 本の上部(表紙部分)を開く
		OpenLeftSide,	// 左側の閉じ部分を開く
		BookOpen,		// 本が開き切った状態
		PageFadeIn,		// 本の中身を実体として表示
		PageFadeOut,	// 本の中身を半透明として表示
		FadeDone,		// 中身のフェードイン、及びフェードアウト完了
		FlipPage,		// 左側のページから右側のページをめくる
		FlipDone,		// 左側のページから右側のページをめくる(めくり完了待ち)
		Max,
	}

	public enum BookPageType
	{
		Dark,
		White,
		Max
	}

	public	BookController			_bookCover;			// 本の表紙
	public	GameObject				_nullPageWhite;		// 本の中身の白背景
	public	GameObject				_nullPageDark;		// 本の中身の暗背景
	public	PanelPageEffect			_bookPageEffect;	// 本のページ単位エフェクト
	public	Animation				_leftEdgeAnim;		// 左端の色を変えるアニメーション
	private	Animation				_pageAnimWhite;
    private	Animation				_pageAnimDark;
	private	BookPageType			_curPageType;		// 現在のページタイプ
	private	BookPageType			_flipPageType;		// フリップ時のページタイプ
	private	BookAnimState			_animState;			// アニメーション段階
	/// <summary>
	/// Set by FlipPage and stays Max until the first flip.
	/// </summary>
	private	PanelPageEffect.PageSide _curFlipSide;			// 現在のフリップページの面

	void Awake()
	{
		_pageAnimWhite			= _nullPageWhite.GetComponent<Animation>();
		_pageAnimDark			= _nullPageDark.GetComponent<Animation>();

		_bookCover.gameObject.SetActive(false);
		_bookPageEffect.EnablePages(false);
		_nullPageWhite.SetActive(false);
		_nullPageDark.SetActive(false);
		_curPageType			= BookPageType.Max;
		_flipPageType			= BookPageType.Max;
		// Max means nothing is running, so Update does nothing until a start call sets a state.
		_animState				= BookAnimState.Max;
		_curFlipSide			= PanelPageEffect.PageSide.Max;
	}
	
	void Update()
	{
		// アニメーション終了チェック
		switch (_animState) {
			case BookAnimState.OpenCover:
				// Pages are enabled once the cover reports ready, before the left side finishes
				// opening.
				if (_bookCover.IsReady()) {
					_bookPageEffect.EnablePages(true);
					_animState			= BookAnimState.OpenLeftSide;
				}
				break;

			case BookAnimState.OpenLeftSide:
				if (_bookCover.IsOpened()) {
					// HideCover can be called on several frames, because this state lasts until
					// the left-edge animation ends.
					_bookCover.HideCover();
				}
				if (_leftEdgeAnim.isPlaying == false) {
					// 本が開いた後は左側のページだけ見えるようにしておく
					_bookPageEffect.SetPageVisible(PanelPageEffect.PageSide.LeftSide, _flipPageType);
					_animState			= BookAnimState.BookOpen;
				}
				break;
			case BookAnimState.PageFadeIn:
			case BookAnimState.PageFadeOut:
				// Both sides must report done for the current _flipPageType before FadeDone is
				// set. A fade-out also hides the pages.
				if(_bookPageEffect.IsFadeDone(PanelPageEffect.PageSide.LeftSide, _flipPageType ) && _bookPageEffect.IsFadeDone(PanelPageEffect.PageSide.RightSide, _flipPageType)){
					if (_animState == BookAnimState.PageFadeOut) {
						_bookPageEffect.EnablePages(false);
					}
					_animState			= BookAnimState.FadeDone;
				}
				break;
		}
	}

	/// <summary>
	/// 閉じている本の表紙を開く
	/// </summary>
	public void OpenBookCover()
	{
		_bookCover.gameObject.SetActive(true);
		_bookCover.OpenBook();

		// If _curPageType is still Max, no background animation plays and _flipPageType keeps its
		// old value.
		if (_curPageType == BookPageType.White) {
			SetPageType(BookPageType.White);
			_pageAnimWhite.Play();
			_flipPageType = BookPageType.White;
		} else if (_curPageType == BookPageType.Dark) {
			SetPageType(BookPageType.Dark);
			_pageAnimDark.Play();
			_flipPageType = BookPageType.Dark;
		}
		_leftEdgeAnim.Play();
		_animState				= BookAnimState.OpenCover;
	}

	/// <summary>
	/// 本を強制的に開いた状態に
	/// </summary>
	public void ForceOpenBook()
	{
		// 本の表紙を開く
		_bookCover.ForceOpen();

		// ページ背景セット
		if (_curPageType == BookPageType.White) {
			_pageAnimWhite.Stop();
			// Sampling each clip at its length jumps it to its last frame, so the book shows as
			// opened without playing. _animState is not changed here.
			_pageAnimWhite.gameObject.SampleAnimation(_pageAnimWhite.clip, _pageAnimWhite.clip.length);
		} else if (_curPageType == BookPageType.Dark) {
			_pageAnimDark.Stop();
			_pageAnimDark.gameObject.SampleAnimation(_pageAnimDark.clip, _pageAnimDark.clip.length);
		}
		
		// ページの左端を表示
		_leftEdgeAnim.Stop();
		_leftEdgeAnim.gameObject.SampleAnimation(_leftEdgeAnim.clip, _leftEdgeAnim.clip.length);
	}

	/// <summary>
	/// 本の背景を変える
	/// </summary>
	/// <param name="type"></param>
	public void SetPageType(BookPageType type)
	{
		switch (type) {
			case BookPageType.Dark:
				_nullPageWhite.SetActive(false);
				_nullPageDark.SetActive(true);
				break;
			case BookPageType.White:
				_nullPageWhite.SetActive(true);
				_nullPageDark.SetActive(false);
				break;
		}
		// Only stores the type. It does not change _flipPageType, which fades and the left-page
		// setup use.
		_curPageType			= type;
	}

	/// <summary>
	/// 現在のページタイプを返す
	/// </summary>
	/// <returns>The current page type.</returns>
	public BookPageType GetCurrentPageType()
	{
		return _curPageType;
	}

	/// <summary>
	/// ページの中身のフェード表示を開始する
	/// </summary>
	/// <param name="duration">Duration.</param>
	/// <param name="delayLeft">フェードインの遅延時間</param>
	/// <param name="delayRight">Delay right.</param>
	public void StartPageFadeIn(float duration, float delayLeft, float delayRight)
	{
		_bookPageEffect.EnablePages(true);
		// A negative delay skips that side, so a fade can run on one page only.
		if( delayLeft >= 0){
			_bookPageEffect.PageFadeIn(PanelPageEffect.PageSide.LeftSide, _flipPageType, duration, delayLeft);
		}
		if( delayRight >= 0){
			_bookPageEffect.PageFadeIn(PanelPageEffect.PageSide.RightSide, _flipPageType, duration, delayRight);
		}
		_animState				= BookAnimState.PageFadeIn;
	}

	/// <summary>
	/// ページの中身のフェードアウトを開始する
	/// </summary>
	/// <param name="duration">Duration.</param>
	/// <param name="delayLeft">フェードアウトの遅延時間</param>
	/// <param name="delayRight">Delay right.</param>
	public void StartPageFadeOut(float duration, float delayLeft, float delayRight)
	{
		_bookPageEffect.EnablePages(true);
		if( delayLeft >= 0){
			_bookPageEffect.PageFadeOut(PanelPageEffect.PageSide.LeftSide, _flipPageType, duration, delayLeft);
		}
		if( delayRight >= 0){
			_bookPageEffect.PageFadeOut(PanelPageEffect.PageSide.RightSide, _flipPageType, duration, delayRight);
		}
		_animState				= BookAnimState.PageFadeOut;
	}

	/// <summary>
	/// 中身のフェードイン、フェードアウトが完了したかどうか
	/// </summary>
	/// <returns></returns>
	public bool IsFadeDone(PanelPageEffect.PageSide side)
	{
		if (_animState == BookAnimState.PageFadeIn || _animState == BookAnimState.PageFadeOut) {
			return _bookPageEffect.IsFadeDone(side, _flipPageType);
		} 
		// Outside the two fade states, every side counts as done, so callers polling this are not
		// held up.
		return true;
	}

	/// <summary>
	/// ページを捲る
	/// </summary>
	/// <param name="side">捲るページの面</param>
	/// <param name="pageType">Page type.</param> 
	/// <param name="delay">フリップ開始遅延時間</param>
	public void FlipPage(PanelPageEffect.PageSide side, BookPageType pageType, float delay)
	{
		// _animState is left unchanged. Callers read flip completion through IsFlipDone rather
		// than through Update.
		_bookPageEffect.FlipPage(side, delay);
		_curFlipSide			= side;
		// The new page type applies to later fades and to fade-done checks.
		_flipPageType			= pageType;
	}

	/// <summary>
	/// 現在捲っている最中のページサイドを返す
	/// </summary>
	/// <returns></returns>
	public PanelPageEffect.PageSide GetCurrentPageFlipSide()
	{
		return _curFlipSide;
	}

	/// <summary>
	/// ページフリップアニメーションが終了したかどうか
	/// </summary>
	/// <returns></returns>
	public bool IsFlipDone()
	{
		return _bookPageEffect.IsFlipDone();
	}

	/// <summary>
	/// 本の状態を返す
	/// </summary>
	/// <returns>The current book anim state.</returns>
	public BookAnimState GetBookState()
	{
		return _animState;
	}
}
