// Stand-in for NGUI's UITable (Tasharen NGUI 2.x): lays out its children in rows and columns sized by their widgets.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Direction
	{
		Down,
		Up,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;
	public bool sorted = false;
	public bool hideInactive = true;
	public bool repositionNow = false;
	public bool keepWithinPanel = false;
	public OnReposition onReposition;

	List<Transform> mChildren = new List<Transform>();
	bool mStarted = false;

	/// The children that take part in the layout (active ones unless hideInactive is off), sorted by name if asked.
	public List<Transform> children {
		get {
			if (mChildren.Count == 0) {
				Transform myTrans = transform;
				mChildren.Clear();
				for (int i = 0; i < myTrans.childCount; ++i) {
					Transform child = myTrans.GetChild(i);
					if (child != null && child.gameObject != null && (!hideInactive || child.gameObject.activeSelf)) mChildren.Add(child);
				}
				if (sorted) mChildren.Sort(UIGrid.SortByName);
			}
			return mChildren;
		}
	}

	protected virtual void Start() {
		mStarted = true;
		Reposition();
	}

	protected virtual void LateUpdate() {
		if (repositionNow) {
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition() {
		if (!mStarted) {
			repositionNow = true;
			return;
		}
		mChildren.Clear();
		List<Transform> ch = children;
		if (ch.Count > 0) RepositionVariableSize(ch);

		if (keepWithinPanel) {
			UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
			if (drag != null) drag.UpdateScrollbars(true);
		}
		if (onReposition != null) onReposition();
	}

	void RepositionVariableSize(List<Transform> list) {
		int count = list.Count;
		int cols = (columns > 0) ? columns : count;
		int rows = (columns > 0) ? (count + columns - 1) / columns : 1;
		float[] minX = new float[count], maxX = new float[count], minY = new float[count], maxY = new float[count];
		float[] colWidth = new float[cols], colMinX = new float[cols];
		float[] rowHeight = new float[rows];
		for (int c = 0; c < cols; ++c) colMinX[c] = float.MaxValue;

		for (int i = 0; i < count; ++i) {
			Transform t = list[i];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
			Vector3 s = t.localScale;
			minX[i] = b.min.x * s.x; maxX[i] = b.max.x * s.x;
			minY[i] = b.min.y * s.y; maxY[i] = b.max.y * s.y;
			int x = (columns > 0) ? i % columns : i;
			int y = (columns > 0) ? i / columns : 0;
			colWidth[x] = Mathf.Max(colWidth[x], maxX[i] - minX[i]);
			colMinX[x] = Mathf.Min(colMinX[x], minX[i]);
			rowHeight[y] = Mathf.Max(rowHeight[y], maxY[i] - minY[i]);
		}

		float yOffset = 0f;
		for (int y = 0; y < rows; ++y) {
			float xOffset = 0f;
			for (int x = 0; x < cols; ++x) {
				int i = y * cols + x;
				if (i >= count) break;
				Transform t = list[i];
				Vector3 pos = t.localPosition;
				pos.x = xOffset - colMinX[x] + padding.x;
				if (direction == Direction.Down) pos.y = -yOffset - maxY[i] - padding.y;
				else pos.y = yOffset - minY[i] + padding.y;
				t.localPosition = pos;
				xOffset += colWidth[x] + padding.x * 2f;
			}
			yOffset += rowHeight[y] + padding.y * 2f;
		}
	}
}
