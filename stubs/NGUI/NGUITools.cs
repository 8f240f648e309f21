// Stand-in for NGUI's NGUITools (Tasharen NGUI 2.x): helpers to add children and widgets, destroy and activate objects.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	/// Adds an empty child object under the parent, with the parent's layer and a reset local transform.
	public static GameObject AddChild(GameObject parent) {
		GameObject go = new GameObject();
		if (parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// Instantiates the prefab under the parent, with the parent's layer and a reset local transform.
	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T AddChild<T>(GameObject parent) where T : Component {
		GameObject go = AddChild(parent);
		go.name = GetName<T>();
		return go.AddComponent<T>();
	}

	public static string GetName<T>() where T : Component {
		string s = typeof(T).ToString();
		if (s.StartsWith("UI")) s = s.Substring(2);
		else if (s.StartsWith("UnityEngine.")) s = s.Substring(12);
		return s;
	}

	/// Depth one above the deepest widget among the object's panel.
	public static int CalculateNextDepth(GameObject go) {
		int depth = -1;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; ++i) depth = Mathf.Max(depth, widgets[i].depth);
		return depth + 1;
	}

	public static T AddWidget<T>(GameObject go) where T : UIWidget {
		int depth = CalculateNextDepth(go);
		T widget = AddChild<T>(go);
		widget.depth = depth;
		Transform t = widget.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = new Vector3(100f, 100f, 1f);
		widget.gameObject.layer = go.layer;
		return widget;
	}

	public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName) {
		UIAtlas.Sprite sp = (atlas != null) ? atlas.GetSprite(spriteName) : null;
		UISprite sprite = (sp == null || sp.inner.Equals(sp.outer)) ? AddWidget<UISprite>(go) : (UISprite)AddWidget<UISlicedSprite>(go);
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		return sprite;
	}

	/// Adds (or fits) a box collider around the widgets of the object.
	public static BoxCollider AddWidgetCollider(GameObject go) {
		if (go == null) return null;
		Collider col = Find<Collider>(go);
		BoxCollider box = col as BoxCollider;
		if (box == null) {
			if (col != null) Object.Destroy(col);
			box = go.AddComponent<BoxCollider>();
		}
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}

	public static T FindInParents<T>(GameObject go) where T : Component {
		if (go == null) return null;
		Transform t = go.transform;
		while (t != null) {
			T comp = Find<T>(t.gameObject);
			if (comp != null) return comp;
			t = t.parent;
		}
		return null;
	}

	/// The component of that type on the object, or null (never adds one).
	internal static T Find<T>(GameObject go) where T : Component {
		if (go == null) return null;
		T[] all = go.GetComponents<T>();
		return (all != null && all.Length > 0) ? all[0] : null;
	}

	/// The first component of that type on the object or below it, or null (never adds one).
	internal static T FindInChildren<T>(GameObject go) where T : Component {
		if (go == null) return null;
		T[] all = go.GetComponentsInChildren<T>();
		return (all != null && all.Length > 0) ? all[0] : null;
	}

	/// Destroys the object; a game object leaves its parent at once.
	public static void Destroy(Object obj) {
		if (obj != null) {
			GameObject go = obj as GameObject;
			if (go != null) go.transform.parent = null;
			Object.Destroy(obj);
		}
	}

	public static void DestroyImmediate(Object obj) {
		if (obj != null) Object.DestroyImmediate(obj);
	}

	/// Sends the message to every active object of the scene (NGUI 2.x).
	public static void Broadcast(string funcName) {
		GameObject[] gos = Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
		if (gos == null) return;
		for (int i = 0; i < gos.Length; ++i) gos[i].SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
	}

	public static void Broadcast(string funcName, object param) {
		GameObject[] gos = Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
		if (gos == null) return;
		for (int i = 0; i < gos.Length; ++i) gos[i].SendMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
	}

	public static string GetHierarchy(GameObject obj) {
		if (obj == null) return "";
		string path = obj.name;
		Transform t = obj.transform.parent;
		while (t != null) {
			path = t.name + "/" + path;
			t = t.parent;
		}
		return path;
	}

	public static bool GetActive(GameObject go) {
		return go != null && go.activeInHierarchy;
	}

	public static void SetActiveSelf(GameObject go, bool state) {
		if (go != null && go.activeSelf != state) go.SetActive(state);
	}

	/// Activates the object (and, when all its children are off, the children too), or deactivates it.
	public static void SetActive(GameObject go, bool state) {
		if (go == null) return;
		if (state) Activate(go.transform);
		else SetActiveSelf(go, false);
	}

	static void Activate(Transform t) {
		SetActiveSelf(t.gameObject, true);
		for (int i = 0, imax = t.childCount; i < imax; ++i) {
			if (t.GetChild(i).gameObject.activeSelf) return;
		}
		for (int i = 0, imax = t.childCount; i < imax; ++i) Activate(t.GetChild(i));
	}

	/// Tells the widgets of the object to find their panel again (after a change of parent).
	public static void MarkParentAsChanged(GameObject go) {
		if (go == null) return;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; ++i) widgets[i].panel = null;
	}
}
