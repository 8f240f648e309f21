// Stand-in for NGUI's UIScrollBar (Tasharen NGUI 2.x): a scroll value and bar size in 0..1, with a change callback.
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnScrollBarChange(UIScrollBar sb);
	public delegate void OnDragFinished();

	[SerializeField] UISprite mBG;
	[SerializeField] UISprite mFG;
	[SerializeField] Direction mDir = Direction.Horizontal;
	[SerializeField] bool mInverted = false;
	[SerializeField] float mScroll = 0f;
	[SerializeField] float mSize = 1f;

	public OnScrollBarChange onChange;
	public OnDragFinished onDragFinished;

	public UISprite background { get { return mBG; } set { mBG = value; } }

	public UISprite foreground { get { return mFG; } set { mFG = value; } }

	public Direction direction { get { return mDir; } set { mDir = value; } }

	public bool inverted { get { return mInverted; } set { mInverted = value; } }

	public float scrollValue {
		get { return mScroll; }
		set {
			float val = Mathf.Clamp01(value);
			if (mScroll != val) {
				mScroll = val;
				if (onChange != null) onChange(this);
			}
		}
	}

	public float barSize {
		get { return mSize; }
		set {
			float val = Mathf.Clamp01(value);
			if (mSize != val) {
				mSize = val;
				if (onChange != null) onChange(this);
			}
		}
	}

	/// Alpha of the bar's sprites.
	public float alpha {
		get {
			if (mFG != null) return mFG.alpha;
			if (mBG != null) return mBG.alpha;
			return 1f;
		}
		set {
			if (mFG != null) mFG.alpha = value;
			if (mBG != null) mBG.alpha = value;
		}
	}

	/// <summary>
	/// This only raises onChange. In NGUI it also resizes and moves the foreground sprite, which
	/// nothing in this stub does, including the scrollValue and barSize setters.
	/// </summary>
	public void ForceUpdate() {
		if (onChange != null) onChange(this);
	}
}
