// NGUI stand-in: UICamera turns touches into OnPress/OnSelect/OnDrag/OnClick messages sent to the UI object under the
// touch.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	/// <summary>State of one touch (or the mouse) while it is down.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float pressTime = 0f;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool touchBegan = true;
		public bool pressStarted = false;
		public bool dragStarted = false;
	}

	/// <summary>The touch whose messages are being sent (null between events).</summary>
	public static MouseOrTouch currentTouch = null;
	/// <summary>Id of that touch: the finger id, or -1 for a click made by a call.</summary>
	public static int currentTouchID = -100;
	/// <summary>The camera that found the object under the touch.</summary>
	public static Camera currentCamera = null;
	/// <summary>The last ray hit that found a UI object.</summary>
	public static RaycastHit lastHit;

	static GameObject mSelected;

	/// <summary>
	/// The selected object (the last one pressed): changing it sends OnSelect(false) to the old one, OnSelect(true) to the
	/// new.
	/// </summary>
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			Notify(old, "OnSelect", false);
			Notify(value, "OnSelect", true);
		}
	}

	public LayerMask eventReceiverMask = -1;
	public float touchDragThreshold = 40f;
	public float touchClickThreshold = 40f;

	static readonly List<UICamera> mList = new List<UICamera>();
	static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();

	Camera mCam;

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null) mCam = GetComponent<Camera>();
			return mCam;
		}
	}

	void OnEnable() { if (!mList.Contains(this)) mList.Add(this); }

	void OnDisable() { mList.Remove(this); }

	/// <summary>Sends the message (with its argument) to the object, if it has a receiver.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>Clicks the object the way a tap on it would: OnPress(true), OnPress(false), then OnClick.</summary>
	public static void Click(GameObject go)
	{
		if (go == null) return;
		MouseOrTouch touch = new MouseOrTouch();
		touch.current = go;
		touch.pressed = go;
		touch.pressStarted = true;
		MouseOrTouch prevTouch = currentTouch;
		int prevID = currentTouchID;
		currentTouch = touch;
		currentTouchID = -1;
		try {
			Notify(go, "OnPress", true);
			Notify(go, "OnPress", false);
			Notify(go, "OnClick", null);
		} finally {
			currentTouch = prevTouch;
			currentTouchID = prevID;
		}
	}

	/// <summary>
	/// Finds the UI object under a screen point: of the first UI camera (highest depth) with hits, the hit of the
	/// front-most widget (its panel's depth first, then its own), else the nearest hit.
	/// </summary>
	public static GameObject Raycast(Vector3 screenPos)
	{
		// Cameras drawn last (highest depth) are tried first.
		List<UICamera> cams = new List<UICamera>(mList);
		cams.Sort((a, b) => (b.cachedCamera != null ? b.cachedCamera.depth : 0f).CompareTo(a.cachedCamera != null ? a.cachedCamera.depth : 0f));
		for (int c = 0; c < cams.Count; ++c) {
			UICamera uc = cams[c];
			Camera cam = uc.cachedCamera;
			if (cam == null || !cam.enabled || !uc.enabled) continue;
			// A point outside the camera's view is not its touch.
			if (!cam.pixelRect.Contains(screenPos)) continue;
			Ray ray = cam.ScreenPointToRay(screenPos);
			int mask = cam.cullingMask & (int)uc.eventReceiverMask;
			RaycastHit[] hits = Physics.RaycastAll(ray, cam.farClipPlane, mask);
			int best = -1;
			int bestDepth = int.MinValue;
			float bestDist = float.MaxValue;
			for (int i = 0; i < hits.Length; ++i) {
				GameObject go = hits[i].collider.gameObject;
				// A widget outside its clipped panel's window is not shown, and takes no touch.
				UIPanel clip = go.GetComponentInParent<UIPanel>();
				if (clip != null && !clip.IsVisible(hits[i].point)) continue;
				UIWidget w = go.GetComponent<UIWidget>();
				UIPanel panel = w != null ? clip : null;
				int depth = w == null ? int.MinValue : (panel != null ? panel.depth * 1000 : 0) + w.depth;
				if (depth > bestDepth || (depth == bestDepth && hits[i].distance < bestDist)) {
					best = i;
					bestDepth = depth;
					bestDist = hits[i].distance;
				}
			}
			if (best < 0) continue;
			lastHit = hits[best];
			currentCamera = cam;
			return lastHit.collider.gameObject;
		}
		return null;
	}

	void Update()
	{
		// Touches are handled once a frame, by the first enabled UI camera.
		if (mList.Count == 0 || mList[0] != this) return;
		Touch[] touches = Input.touches;
		for (int i = 0; i < touches.Length; ++i) ProcessTouch(touches[i]);
		// With no finger down, the left mouse button is touch -1.
		if (touches.Length == 0) {
			bool down = Input.GetMouseButtonDown(0);
			bool up = Input.GetMouseButtonUp(0);
			if (down || up || Input.GetMouseButton(0)) {
				Touch mouse = new Touch();
				mouse.fingerId = -1;
				mouse.position = Input.mousePosition;
				mouse.phase = down ? TouchPhase.Began : up ? TouchPhase.Ended : TouchPhase.Moved;
				ProcessTouch(mouse);
			}
		}
	}

	void ProcessTouch(Touch input)
	{
		MouseOrTouch touch;
		bool began = input.phase == TouchPhase.Began;
		if (!mTouches.TryGetValue(input.fingerId, out touch)) {
			if (!began) return;
			touch = new MouseOrTouch();
			mTouches[input.fingerId] = touch;
		}
		currentTouch = touch;
		currentTouchID = input.fingerId;
		try {
			if (began) {
				touch.pos = input.position;
				touch.lastPos = input.position;
				touch.delta = Vector2.zero;
				touch.totalDelta = Vector2.zero;
				touch.touchBegan = true;
				touch.current = Raycast(input.position);
				touch.pressed = touch.current;
				touch.pressStarted = true;
				touch.dragStarted = false;
				touch.dragged = touch.pressed;
				touch.clickNotification = ClickNotification.Always;
				touch.pressTime = RealTime.time;
				Notify(touch.pressed, "OnPress", true);
				selectedObject = touch.pressed;
				return;
			}
			touch.touchBegan = false;
			touch.lastPos = touch.pos;
			touch.pos = input.position;
			touch.delta = touch.pos - touch.lastPos;
			touch.totalDelta += touch.delta;
			if (input.phase == TouchPhase.Moved && touch.delta.sqrMagnitude > 0f) {
				if (!touch.dragStarted && touch.totalDelta.magnitude >= touchDragThreshold) {
					touch.dragStarted = true;
					Notify(touch.dragged, "OnDragStart", null);
				}
				if (touch.dragStarted) Notify(touch.dragged, "OnDrag", touch.delta);
			} else if (input.phase == TouchPhase.Ended || input.phase == TouchPhase.Canceled) {
				touch.current = input.phase == TouchPhase.Ended ? Raycast(input.position) : null;
				if (touch.dragStarted) Notify(touch.dragged, "OnDragEnd", null);
				Notify(touch.pressed, "OnPress", false);
				if (touch.pressed != null && touch.pressed == touch.current) {
					bool click = touch.clickNotification == ClickNotification.Always ||
						(touch.clickNotification == ClickNotification.BasedOnDelta && touch.totalDelta.magnitude < touchClickThreshold);
					if (click) Notify(touch.pressed, "OnClick", null);
				}
				touch.pressStarted = false;
				touch.pressed = null;
				touch.dragged = null;
				mTouches.Remove(input.fingerId);
			}
		} finally {
			currentTouch = null;
			currentTouchID = -100;
		}
	}
}
