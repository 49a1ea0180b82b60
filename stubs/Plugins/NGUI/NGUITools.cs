// NGUI stand-in: NGUITools, helpers for activation, hierarchy, depth, layers and cameras of UI objects.
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// Activates or deactivates the object. When activating, children are activated too if none of them
	/// was active (the nested scheme of older prefabs); with at least one active child they are left as they are.
	/// </summary>
	public static void SetActive(GameObject go, bool state) { SetActive(go, state, true); }

	public static void SetActive(GameObject go, bool state, bool compatibilityMode)
	{
		if (go == null) return;
		if (state) {
			Activate(go.transform, compatibilityMode);
		} else {
			go.SetActive(false);
		}
	}

	static void Activate(Transform t, bool compatibilityMode)
	{
		t.gameObject.SetActive(true);
		if (!compatibilityMode) return;
		int count = t.childCount;
		for (int i = 0; i < count; ++i) {
			if (t.GetChild(i).gameObject.activeSelf) return;
		}
		for (int i = 0; i < count; ++i) Activate(t.GetChild(i), true);
	}

	public static void SetActiveSelf(GameObject go, bool state) { go.SetActive(state); }

	public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

	public static bool GetActive(Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	/// <summary>The object's path from its root, e.g. "UI Root/Panel/Button".</summary>
	public static string GetHierarchy(GameObject obj)
	{
		if (obj == null) return "";
		string path = obj.name;
		Transform t = obj.transform.parent;
		while (t != null) {
			path = t.name + "/" + path;
			t = t.parent;
		}
		return path;
	}

	/// <summary>The camera that draws the layer: a UICamera's camera first, then any enabled camera whose culling mask has it.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int layerMask = 1 << layer;
		UICamera[] uiCams = (UICamera[])Object.FindObjectsOfType(typeof(UICamera));
		for (int i = 0; i < uiCams.Length; ++i) {
			Camera cam = uiCams[i].cachedCamera;
			if (cam != null && cam.enabled && (cam.cullingMask & layerMask) != 0) return cam;
		}
		Camera[] cams = (Camera[])Object.FindObjectsOfType(typeof(Camera));
		for (int i = 0; i < cams.Length; ++i) {
			Camera cam = cams[i];
			if (cam.enabled && (cam.cullingMask & layerMask) != 0) return cam;
		}
		return null;
	}

	/// <summary>Adds the adjustment to the depth of the panels under the object if it has a panel, else of its widgets.</summary>
	public static int AdjustDepth(GameObject go, int adjustment)
	{
		if (go == null) return 0;
		UIPanel panel = go.GetComponent<UIPanel>();
		if (panel != null) {
			UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
			for (int i = 0; i < panels.Length; ++i) panels[i].depth = panels[i].depth + adjustment;
			return 1;
		}
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		for (int i = 0; i < widgets.Length; ++i) widgets[i].depth = widgets[i].depth + adjustment;
		return 2;
	}

	/// <summary>Tells the widgets under the object that their parent changed (after a reparent).</summary>
	public static void MarkParentAsChanged(GameObject go)
	{
		UIRect[] rects = go.GetComponentsInChildren<UIRect>();
		for (int i = 0; i < rects.Length; ++i) rects[i].ParentHasChanged();
	}

	/// <summary>The colour with its RGB multiplied by its alpha.</summary>
	public static Color ApplyPMA(Color c)
	{
		if (c.a != 1f) {
			c.r *= c.a;
			c.g *= c.a;
			c.b *= c.a;
		}
		return c;
	}

	/// <summary>Marks an asset dirty for the editor; nothing to do at run time.</summary>
	public static void SetDirty(Object obj) { }

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0, imax = t.childCount; i < imax; ++i) SetLayer(t.GetChild(i).gameObject, layer);
	}

	/// <summary>Adds a new empty object under the parent, with a reset local transform and the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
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

	/// <summary>Clones the prefab under the parent with a reset local position, rotation and scale and the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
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

	/// <summary>Destroys the object; a game object is first taken out of its parent so layouts stop counting it.</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		while (trans != null) {
			T comp = trans.GetComponent<T>();
			if (comp != null) return comp;
			trans = trans.parent;
		}
		return null;
	}
}
