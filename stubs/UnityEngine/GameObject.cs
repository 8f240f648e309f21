// Stand-in for UnityEngine.GameObject (Unity engine): components, activation, tags, Find and SendMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		// Lifecycle bookkeeping: activeInHierarchy as the lifecycle last saw it.
		internal bool m_ActiveSeen;
		// Root objects outside the scene (Resources placeholders) are templates.
		internal bool m_InScene = true;
		internal bool m_KeepOnLoad;
		// Scene/prefab content: GetComponent<T>() adds a missing T, and added components get their fields filled.
		internal bool m_Prefab;
		// A prefab's top object: its contents refer to nothing above it.
		internal bool m_PrefabRoot;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			m_Transform = new Transform();
			m_Transform.Attach(this);
			m_Components.Add(m_Transform);
			Scene.Register(this);
		}
		public GameObject(string name, params Type[] components) : this(name) {
			foreach (Type t in components) AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_Transform; } }
		public int layer { get; set; }
		public string tag {
			get { return m_Tag; }
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}
		/// <summary>
		/// CompareTag only compares strings here; Unity also reports an error when the tag is not
		/// defined.
		/// </summary>
		public bool CompareTag(string t) { return m_Tag == t; }
		public bool isStatic { get; set; }

		// ---- activation ----
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy {
			get { return !m_Destroyed && m_ActiveChain && m_InSceneRoot; }
		}
		// activeSelf of this object and all its parents (whether or not the root is in the scene).
		internal bool m_ActiveChain {
			get {
				for (Transform t = m_Transform; t != null; t = t.parent)
					if (!t.gameObject.m_ActiveSelf) return false;
				return true;
			}
		}
		public bool active {
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}
		public void SetActive(bool value) {
			if (m_Destroyed || m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			Lifecycle.Refresh(this);
		}
		public void SetActiveRecursively(bool state) {
			foreach (Transform t in m_Transform.SelfAndDescendants()) t.gameObject.m_ActiveSelf = state;
			Lifecycle.Refresh(this);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className) {
			Type t = TypeFinder.Find(className);
			if (t == null) { Debug.LogError("AddComponent: no component class named " + className); return null; }
			return AddComponent(t);
		}
		public Component AddComponent(Type componentType) {
			if (m_Destroyed) return null;
			// As in Unity, an added component holds only what its own code gives it (no scene or prefab contents).
			return Lifecycle.Add(this, componentType, false);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) {
			Component c = FindComponent(type);
			// An abstract base: the prefab held the script that it is named after (its name begins with the class name).
			if (c == null && type.IsAbstract && m_Prefab) type = TypeFinder.Derived(type, name) ?? type;
			// Unity returns null for a missing component; here, on scene or prefab content that is
			// not destroyed, a call from game code adds the component with its fields filled and
			// wakes it, so later calls on the object get that same instance.
			if (c == null && m_Prefab && !m_Destroyed && Lifecycle.CanAdd(type) && CalledFromGame()) Lifecycle.WakeInstance(c = Lifecycle.Add(this, type, true));
			return c;
		}
		// True when the nearest caller outside the engine stand-in is game code (NGUI and plugin stand-ins look
		// components up without making them).
		static bool CalledFromGame() {
			foreach (var frame in new System.Diagnostics.StackTrace(2, false).GetFrames()) {
				Type t = frame.GetMethod()?.DeclaringType;
				if (t == null || t.Assembly == typeof(GameObject).Assembly) continue;
				return !Filler.IsStandIn(t);
			}
			return true;
		}
		public Component GetComponent(string type) {
			Type t = TypeFinder.Find(type);
			return t == null ? null : GetComponent(t);
		}
		internal Component FindComponent(Type type) {
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) {
			return m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) {
			Component c = GetComponentsInChildren(type, includeInactive).FirstOrDefault();
			// As with GetComponent: the prefab would have held it (here, on this object).
			if (c == null && m_Prefab && !m_Destroyed && m_ActiveChain && Lifecycle.CanAdd(type) && CalledFromGame()) c = Lifecycle.Add(this, type, true);
			return c;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
			var result = new List<Component>();
			foreach (Transform t in m_Transform.SelfAndDescendants()) {
				GameObject go = t.gameObject;
				if (!includeInactive && !go.m_ActiveChain) continue;
				result.AddRange(go.GetComponents(type));
			}
			// As with GetComponentInChildren: the prefab would have held one.
			if (result.Count == 0 && m_Prefab && !m_Destroyed && (includeInactive || m_ActiveChain) && Lifecycle.CanAdd(type) && CalledFromGame()) result.Add(Lifecycle.Add(this, type, true));
			return result.ToArray();
		}
		// True when the root of this object is in the scene (templates are not).
		internal bool m_InSceneRoot { get { return m_Transform.root.gameObject.m_InScene; } }

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type) {
			for (Transform t = m_Transform; t != null; t = t.parent) {
				Component c = t.gameObject.FindComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		// ---- messages ----
		public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options); }
		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) {
			var targets = new List<GameObject>();
			for (Transform t = m_Transform; t != null; t = t.parent) targets.Add(t.gameObject);
			Messages.SendToAll(targets, methodName, value, options);
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
			Messages.SendToAll(m_Transform.SelfAndDescendants().Select(t => t.gameObject).ToList(), methodName, parameter, options);
		}

		/// <summary>
		/// SampleAnimation does nothing here, while Unity poses the object as the clip is at that
		/// time.
		/// </summary>
		public void SampleAnimation(AnimationClip clip, float time) { }

		// ---- static finds ----
		public static GameObject Find(string name) { return Scene.Find(name); }
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		/// <summary>
		/// An undefined tag gives an empty array here, and FindGameObjectWithTag null, while Unity
		/// throws a UnityException.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return Scene.AllObjects().Where(g => g.activeInHierarchy && g.m_Tag == tag).ToArray();
		}

		// Unity 4 shortcut properties.
		public Animation animation { get { return GetComponent<Animation>(); } }
		/// <summary>
		/// These shortcuts go through GetComponent, so on prefab content they too can add a missing
		/// component, which Unity's never do.
		/// </summary>
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
	}
}
