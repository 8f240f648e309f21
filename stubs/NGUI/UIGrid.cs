// Stand-in for NGUI's UIGrid (Tasharen NGUI 2.x): lays out its children on a grid of fixed cells (sorted by name if asked).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow = false;
	public bool sorted = false;
	public bool hideInactive = true;

	bool mStarted = false;

	protected virtual void Start() {
		mStarted = true;
		Reposition();
	}

	protected virtual void Update() {
		if (repositionNow) {
			repositionNow = false;
			Reposition();
		}
	}

	public static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }

	/// Places the children cell by cell: along x then down (Horizontal), or down then along x (Vertical).
	public void Reposition() {
		if (!mStarted) {
			repositionNow = true;
			return;
		}
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i) {
			Transform t = myTrans.GetChild(i);
			if (t != null && (!hideInactive || t.gameObject.activeSelf)) list.Add(t);
		}
		if (sorted) list.Sort(SortByName);

		int x = 0, y = 0;
		for (int i = 0; i < list.Count; ++i) {
			Transform t = list[i];
			float depth = t.localPosition.z;
			t.localPosition = (arrangement == Arrangement.Horizontal)
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (++x >= maxPerLine && maxPerLine > 0) {
				x = 0;
				++y;
			}
		}

		UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (drag != null) drag.UpdateScrollbars(true);
	}
}
