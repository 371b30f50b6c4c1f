// Stand-in for Unity's UnityEngine.Time, Application and Debug (engine stand-in; see README).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		internal const float frame = 1f / 60f;
		static double now, fixedNow;
		internal static bool inFixedStep;

		internal static double Now { get { return inFixedStep ? fixedNow : now; } }
		public static float time { get { return (float)Now; } }
		/// <summary>
		/// Every frame lasts exactly 1/60 s times timeScale, whereas Unity measures the real time
		/// between frames.
		/// </summary>
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frame * timeScale; } }
		public static float unscaledDeltaTime { get { return frame; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void BeginFrame()
		{
			frameCount++;
			now += (double)frame * timeScale;
		}

		internal static bool NextFixedStep()
		{
			inFixedStep = false;
			if (fixedDeltaTime <= 0f || fixedNow + fixedDeltaTime > now + 1e-6)
				return false;
			fixedNow += fixedDeltaTime;
			inFixedStep = true;
			return true;
		}

		internal static void Reset()
		{
			now = fixedNow = 0;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}

	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string loadedLevelName { get; internal set; } = "";

		/// <summary>
		/// Uses GAME_DATA_DIR or a SaveData folder beside the program and creates it, not Unity's
		/// per-platform folder.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(AppContext.BaseDirectory, "SaveData");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static void LoadLevel(int index)
		{
			if (index < 0 || index >= EngineHost.scenes.Count)
				Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
			else
				EngineHost.pendingLevel = index;
		}

		public static void LoadLevel(string name)
		{
			int index = EngineHost.scenes.FindIndex(s => s.Key == name);
			if (index < 0)
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			else
				LoadLevel(index);
		}

		public static void Quit() { EngineHost.QuitRequested = true; }
		/// <summary>
		/// Only prints the URL, where Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message ?? "Null"); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + (message ?? "Null")); }
		public static void LogError(object message) { Console.WriteLine("Error: " + (message ?? "Null")); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
	}
}
