// Stand-in for Unity's UnityEngine.Input: keys, touches and the accelerometer as the host sets them (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum KeyCode { Escape = 27, UpArrow = 273, DownArrow, RightArrow, LeftArrow, LeftShift = 304, Menu = 319 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), once = new HashSet<KeyCode>();
		static Dictionary<string, KeyCode> names;
		static Touch[] touchList = new Touch[0];

		public static Vector3 acceleration { get; private set; }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }

		public static bool GetKey(KeyCode key) { return held.Contains(key) || once.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKey(string name) { return GetKey(Key(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(Key(name)); }

		static KeyCode Key(string name)
		{
			if (names == null)
			{
				names = new Dictionary<string, KeyCode>();
				foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
				{
					var s = k.ToString();
					s = s.EndsWith("Arrow") ? s.Substring(0, s.Length - 5) : s;
					s = Regex.Replace(s, "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant();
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
			if (!isHeld) held.Remove(key);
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
		}

		/// <summary>
		/// Unity's Input has no such call and advances frames itself; here the host must call this
		/// after each frame, or GetKeyDown and pressed keys stay true and ended touches remain.
		/// </summary>
		public static void EndFrame()
		{
			down.Clear();
			once.Clear();
			touchList = touchList.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
				.Select(t => new Touch { fingerId = t.fingerId, position = t.position, phase = TouchPhase.Stationary }).ToArray();
		}

		public static void Clear()
		{
			held.Clear();
			down.Clear();
			once.Clear();
			touchList = new Touch[0];
			acceleration = Vector3.zero;
		}
	}
}
