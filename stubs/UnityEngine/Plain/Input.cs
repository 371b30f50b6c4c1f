// Stand-in for Unity's UnityEngine.Input: keys, touches and the accelerometer as the host sets them (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Menu = 319, Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), once = new HashSet<KeyCode>();
		static Dictionary<string, KeyCode> names;
		static Touch[] touchList = new Touch[0];

		public static bool multiTouchEnabled = true;
		public static Vector3 acceleration { get; private set; }
		public static Vector3 mousePosition { get; private set; }
		public static bool anyKey { get { return held.Count + once.Count + touchList.Length > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0 || touchList.Any(t => t.phase == TouchPhase.Began); } }
		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }

		public static Touch GetTouch(int index) { return touchList[index]; }
		public static bool GetKey(KeyCode key) { return held.Contains(key) || once.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetKey(string name) { return GetKey(Key(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(Key(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(Key(name)); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button) || button == 0 && touchList.Length > 0; }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button) || button == 0 && touchList.Any(t => t.phase == TouchPhase.Began); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button) || button == 0 && touchList.Any(t => t.phase == TouchPhase.Ended); }

		static KeyCode Key(string name)
		{
			if (names == null)
			{
				names = new Dictionary<string, KeyCode>();
				foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
				{
					var s = k.ToString();
					s = s.StartsWith("Alpha") ? s.Substring(5) : s.StartsWith("Keypad") && s.Length == 7 ? "[" + s[6] + "]" : s.EndsWith("Arrow") ? s.Substring(0, s.Length - 5) : s;
					s = Regex.Replace(s.Replace("Control", "Ctrl"), "(?<=[a-z])(?=[A-Z0-9])", " ").ToLowerInvariant();
					names.TryAdd(s, k);
				}
			}
			KeyCode r;
			if (!names.TryGetValue(name, out r)) throw new ArgumentException("Input Key named: " + name + " is unknown");
			return r;
		}

		public static void SetKey(KeyCode key, bool isHeld)
		{
			if (isHeld && held.Add(key)) down.Add(key);
			if (!isHeld && held.Remove(key)) up.Add(key);
		}

		public static void PressKey(KeyCode key)
		{
			once.Add(key);
			down.Add(key);
		}

		public static void SetAcceleration(Vector3 a) { acceleration = a; }

		public static void SetTouches(Touch[] t)
		{
			touchList = t != null ? (Touch[])t.Clone() : new Touch[0];
			if (touchList.Length > 0) mousePosition = touchList[0].position;
		}

		public static void EndFrame()
		{
			down.Clear();
			up.Clear();
			foreach (var k in once) if (!held.Contains(k)) up.Add(k);
			once.Clear();
			touchList = touchList.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
				.Select(t => new Touch { fingerId = t.fingerId, position = t.position, tapCount = t.tapCount, phase = TouchPhase.Stationary }).ToArray();
		}

		public static void Clear()
		{
			held.Clear();
			down.Clear();
			up.Clear();
			once.Clear();
			touchList = new Touch[0];
			acceleration = Vector3.zero;
			mousePosition = Vector3.zero;
		}
	}
}
