// UnityEngine stand-in: GameObject, a named node with a Transform, an active flag and a component list; draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Components sit in one list, with the Transform placed first by the constructor, and every
	/// lookup scans that list, walking the Transform tree downward depth first or upward through
	/// parents. An object counts as active in the hierarchy only when it is not destroyed, not an
	/// asset, its own flag is set and every ancestor is active. SetActive calls Lifecycle only when
	/// that hierarchy result actually flips.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		internal bool activeFlag = true;
		internal bool dontDestroyOnLoad;
		internal bool isAsset;
		internal bool destroyScheduled;
		string tagValue = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			objectName = name ?? "";
			Scene.Register(this);
			transformComponent = (Transform)Lifecycle.CreateComponent(this, typeof(Transform));
			components.Add(transformComponent);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			if (components != null) {
				foreach (Type t in components) {
					AddComponent(t);
				}
			}
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return tagValue; }
			set { tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		/// <summary>
		/// Tags are plain strings here, so any value compares, sets or finds, and null or empty
		/// becomes Untagged; Unity rejects a tag not defined in its tag manager.
		/// </summary>
		public bool CompareTag(string tag)
		{
			return tagValue == tag;
		}

		public bool activeSelf
		{
			get { return activeFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset || !activeFlag) {
					return false;
				}
				Transform p = transformComponent.parentTransform;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		[Obsolete("use activeSelf")]
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (destroyed || activeFlag == value) {
				return;
			}
			bool wasActive = activeInHierarchy;
			activeFlag = value;
			bool nowActive = activeInHierarchy;
			if (!wasActive && nowActive) {
				Lifecycle.Activate(this);
			} else if (wasActive && !nowActive) {
				Lifecycle.Deactivate(this);
			}
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return Lifecycle.AddComponent(this, componentType);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) {
				if (c is T) {
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components) {
				if (c.GetType().Name == type || c.GetType().FullName == type) {
					return c;
				}
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c)) {
					found.Add(c);
				}
			}
			return found.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components) {
				if (c is T) {
					found.Add((T)(object)c);
				}
			}
			return found.ToArray();
		}

		public Component GetComponentInChildren(Type type)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, false, found, true);
			return found.Count > 0 ? found[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found, false);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, found, false);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; i++) {
				result[i] = (T)(object)found[i];
			}
			return result;
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		internal bool CollectInChildren(Type type, bool includeInactive, List<Component> found, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) {
				return false;
			}
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c)) {
					found.Add(c);
					if (firstOnly) {
						return true;
					}
				}
			}
			foreach (Transform child in transformComponent.children) {
				if (child.gameObject.CollectInChildren(type, includeInactive, found, firstOnly) && firstOnly) {
					return true;
				}
			}
			return false;
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transformComponent; t != null; t = t.parentTransform) {
				if (!t.gameObject.activeInHierarchy) {
					continue;
				}
				Component c = t.gameObject.GetComponent(type);
				if (c != null) {
					return c;
				}
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			for (Transform t = transformComponent; t != null; t = t.parentTransform) {
				if (!includeInactive && !t.gameObject.activeInHierarchy) {
					continue;
				}
				found.AddRange(t.gameObject.GetComponents<T>());
			}
			return found.ToArray();
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Messages.SendToObject(this, methodName, value) && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = transformComponent; t != null; t = t.parentTransform) {
				received |= Messages.SendToObject(t.gameObject, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		bool Broadcast(string methodName, object parameter)
		{
			if (!activeInHierarchy) {
				return false;
			}
			bool received = Messages.SendToObject(this, methodName, parameter);
			foreach (Transform child in transformComponent.children.ToArray()) {
				received |= child.gameObject.Broadcast(methodName, parameter);
			}
			return received;
		}

		// ---- find ----

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) {
				return null;
			}
			string trimmed = name.TrimStart('/');
			string[] parts = trimmed.Split('/');
			foreach (GameObject go in Scene.AllObjects()) {
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) {
					continue;
				}
				if (parts.Length == 1) {
					return go;
				}
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0; i--) {
					t = t.parentTransform;
					if (t == null || t.name != parts[i]) {
						match = false;
						break;
					}
				}
				if (match && (!name.StartsWith("/") || t.parentTransform == null)) {
					return go;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Scene.AllObjects()) {
				if (go.activeInHierarchy && go.tagValue == tag) {
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Scene.AllObjects()) {
				if (go.activeInHierarchy && go.tagValue == tag) {
					found.Add(go);
				}
			}
			return found.ToArray();
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			MeshFilter filter = go.AddComponent<MeshFilter>();
			filter.sharedMesh = new Mesh();
			filter.sharedMesh.name = type.ToString();
			go.AddComponent<MeshRenderer>();
			// Every shape but the sphere gets a BoxCollider here, and the mesh is empty; Unity
			// gives capsules and cylinders a CapsuleCollider, planes and quads a MeshCollider, and
			// fills in the shape's mesh.
			if (type == PrimitiveType.Sphere) {
				go.AddComponent<SphereCollider>();
			} else {
				go.AddComponent<BoxCollider>();
			}
			return go;
		}
	}
}
