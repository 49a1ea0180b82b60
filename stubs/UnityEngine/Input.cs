// UnityEngine stand-in: Input reports only the touches, mouse clicks and keys a caller queued (EngineHost.QueueTouch/QueueMouseButton/QueueKey), frame by frame; location services report failure.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only queued input exists. Named axes, named buttons and keys looked up by name always read
	/// zero or false, and the scroll delta is always zero. inputString is empty, every touch has a
	/// tapCount of 1, and touchSupported is false although queued touches are still reported.
	/// </summary>
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }

		public Vector2 position { get; set; }

		public Vector2 rawPosition { get; set; }

		public Vector2 deltaPosition { get; set; }

		public float deltaTime { get; set; }

		public int tapCount { get; set; }

		public TouchPhase phase { get; set; }
	}

	public enum LocationServiceStatus
	{
		Stopped = 0,
		Initializing = 1,
		Running = 2,
		Failed = 3
	}

	public struct LocationInfo
	{
		public float latitude { get; internal set; }

		public float longitude { get; internal set; }

		public float altitude { get; internal set; }

		public float horizontalAccuracy { get; internal set; }

		public float verticalAccuracy { get; internal set; }

		public double timestamp { get; internal set; }
	}

	public class LocationService
	{
		LocationServiceStatus state = LocationServiceStatus.Stopped;

		public bool isEnabledByUser
		{
			// Always false here, whatever the device allows, whereas Unity reports the user's
			// location permission.
			get { return false; }
		}

		public LocationServiceStatus status
		{
			get { return state; }
		}

		public LocationInfo lastData
		{
			// Always a default LocationInfo here, while Unity returns the last fix the service
			// received.
			get { return new LocationInfo(); }
		}

		public void Start()
		{
			// Goes straight to Failed; Unity passes through Initializing and reaches Running when
			// the device supplies fixes.
			state = LocationServiceStatus.Failed;
		}

		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
		{
			Start();
		}

		public void Stop()
		{
			state = LocationServiceStatus.Stopped;
		}
	}

	public static class Input
	{
		// A queued finger, mouse button or key: one position (or step) per frame, from the frame after it is queued.
		// Touches are keyed by finger id, mouse buttons by -1 - button, keys by 1000 + key code; one of each key at a time.
		class Gesture
		{
			public int key;
			public Vector2[] path;
			public int step = -1;
		}

		static readonly LocationService locationService = new LocationService();
		static readonly List<Gesture> queued = new List<Gesture>();
		static readonly List<Touch> frameTouches = new List<Touch>();
		static Touch[] touchArray = new Touch[0];
		static readonly HashSet<int> held = new HashSet<int>();
		static readonly HashSet<int> down = new HashSet<int>();
		static readonly HashSet<int> up = new HashSet<int>();
		static Vector3 mousePos;

		internal static void QueueTouch(int fingerId, Vector2[] path)
		{
			Queue(fingerId, path);
		}

		internal static void QueueMouseButton(int button, Vector2[] path)
		{
			Queue(-1 - button, path);
		}

		internal static void QueueKey(KeyCode key)
		{
			Queue(1000 + (int)key, new Vector2[0]);
		}

		// A single position is a tap: down on one frame, up on the next. A screen reports no touch or click outside
		// itself, so a point off the screen is refused.
		static void Queue(int key, Vector2[] path)
		{
			foreach (Vector2 p in path) {
				if (p.x < 0f || p.y < 0f || p.x >= Screen.width || p.y >= Screen.height) {
					throw new System.ArgumentOutOfRangeException(nameof(path), "(" + p.x + ", " + p.y + ") is off the " + Screen.width + "x" + Screen.height + " screen");
				}
			}
			Gesture g = new Gesture();
			g.key = key;
			g.path = path.Length >= 2 ? path : new Vector2[] { path.Length == 1 ? path[0] : Vector2.zero, path.Length == 1 ? path[0] : Vector2.zero };
			queued.Add(g);
		}

		// Called by EngineHost.Step at the start of each frame: every queued gesture whose key is free takes its next step.
		internal static void NextFrame()
		{
			frameTouches.Clear();
			down.Clear();
			up.Clear();
			HashSet<int> busy = new HashSet<int>();
			for (int i = 0; i < queued.Count; i++) {
				Gesture g = queued[i];
				if (!busy.Add(g.key)) {
					continue;
				}
				g.step++;
				bool first = g.step == 0;
				bool last = g.step == g.path.Length - 1;
				Vector2 pos = g.path[g.step];
				if (first) {
					held.Add(g.key);
					down.Add(g.key);
				} else if (last) {
					held.Remove(g.key);
					up.Add(g.key);
				}
				if (g.key >= 0 && g.key < 1000) {
					Vector2 delta = first ? Vector2.zero : pos - g.path[g.step - 1];
					Touch t = new Touch();
					t.fingerId = g.key;
					t.position = pos;
					t.rawPosition = pos;
					t.deltaPosition = delta;
					t.deltaTime = Time.deltaTime;
					t.tapCount = 1;
					t.phase = first ? TouchPhase.Began : last ? TouchPhase.Ended : delta == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
					frameTouches.Add(t);
				} else if (g.key < 0) {
					mousePos = new Vector3(pos.x, pos.y, 0f);
				}
			}
			queued.RemoveAll(g => g.step == g.path.Length - 1);
			touchArray = frameTouches.ToArray();
		}

		internal static void Reset()
		{
			queued.Clear();
			frameTouches.Clear();
			touchArray = new Touch[0];
			held.Clear();
			down.Clear();
			up.Clear();
			mousePos = new Vector3(0f, 0f, 0f);
		}

		public static LocationService location
		{
			get { return locationService; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])touchArray.Clone(); }
		}

		public static int touchCount
		{
			get { return touchArray.Length; }
		}

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= touchArray.Length) {
				throw new UnityException("Index out of bounds.");
			}
			return touchArray[index];
		}

		public static bool multiTouchEnabled { get; set; } = true;

		public static bool simulateMouseWithTouches { get; set; }

		public static bool touchSupported
		{
			get { return false; }
		}

		public static Vector3 mousePosition
		{
			get { return mousePos; }
		}

		public static Vector2 mouseScrollDelta
		{
			get { return new Vector2(0f, 0f); }
		}

		// Keys and mouse buttons (not touches), as in Unity.
		public static bool anyKey
		{
			get { return Any(held); }
		}

		public static bool anyKeyDown
		{
			get { return Any(down); }
		}

		static bool Any(HashSet<int> set)
		{
			foreach (int key in set) {
				if (key < 0 || key >= 1000) {
					return true;
				}
			}
			return false;
		}

		public static string inputString
		{
			get { return ""; }
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(1000 + (int)key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(1000 + (int)key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return up.Contains(1000 + (int)key);
		}

		public static bool GetKey(string name)
		{
			// A key looked up by name is always false here, while Unity maps names such as space
			// to keys and throws for an unknown name.
			return false;
		}

		public static bool GetKeyDown(string name)
		{
			return false;
		}

		public static bool GetKeyUp(string name)
		{
			return false;
		}

		public static bool GetMouseButton(int button)
		{
			return held.Contains(-1 - button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return down.Contains(-1 - button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return up.Contains(-1 - button);
		}

		public static float GetAxis(string axisName)
		{
			// Any axis name reads 0 here, even one no input manager defines, for which Unity
			// throws an ArgumentException.
			return 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			return 0f;
		}

		public static bool GetButton(string buttonName)
		{
			return false;
		}

		public static bool GetButtonDown(string buttonName)
		{
			return false;
		}

		public static bool GetButtonUp(string buttonName)
		{
			return false;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Exclaim = 33,
		DoubleQuote = 34,
		Hash = 35,
		Dollar = 36,
		Ampersand = 38,
		Quote = 39,
		LeftParen = 40,
		RightParen = 41,
		Asterisk = 42,
		Plus = 43,
		Comma = 44,
		Minus = 45,
		Period = 46,
		Slash = 47,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		Colon = 58,
		Semicolon = 59,
		Less = 60,
		Equals = 61,
		Greater = 62,
		Question = 63,
		At = 64,
		LeftBracket = 91,
		Backslash = 92,
		RightBracket = 93,
		Caret = 94,
		Underscore = 95,
		BackQuote = 96,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		Keypad0 = 256,
		Keypad1 = 257,
		Keypad2 = 258,
		Keypad3 = 259,
		Keypad4 = 260,
		Keypad5 = 261,
		Keypad6 = 262,
		Keypad7 = 263,
		Keypad8 = 264,
		Keypad9 = 265,
		KeypadPeriod = 266,
		KeypadDivide = 267,
		KeypadMultiply = 268,
		KeypadMinus = 269,
		KeypadPlus = 270,
		KeypadEnter = 271,
		KeypadEquals = 272,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292,
		F12 = 293,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		LeftCommand = 310,
		RightCommand = 309,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}
}
