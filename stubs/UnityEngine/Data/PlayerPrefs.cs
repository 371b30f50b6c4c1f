// Stand-in for Unity's UnityEngine.PlayerPrefs: kept in PlayerPrefs.json in Application.persistentDataPath (engine stand-in; see README).
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs == null)
					Reload();
				return prefs;
			}
		}

		public static void Reload()
		{
			var d = new Dictionary<string, object>();
			if (File.Exists(FilePath))
			{
				using (var doc = JsonDocument.Parse(File.ReadAllBytes(FilePath)))
				{
					foreach (var kind in doc.RootElement.EnumerateObject())
						foreach (var p in kind.Value.EnumerateObject())
							d[p.Name] = kind.Name == "ints" ? p.Value.GetInt32() : kind.Name == "floats" ? p.Value.GetSingle() : (object)p.Value.GetString();
				}
			}
			prefs = d;
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			using (var file = File.Create(FilePath))
			using (var w = new Utf8JsonWriter(file, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				w.WriteStartObject();
				foreach (var kind in new[] { "ints", "floats", "strings" })
				{
					w.WriteStartObject(kind);
					foreach (var p in Prefs)
					{
						if (p.Value is int i && kind == "ints")
							w.WriteNumber(p.Key, i);
						else if (p.Value is float f && kind == "floats")
							w.WriteNumber(p.Key, f);
						else if (p.Value is string s && kind == "strings")
							w.WriteString(p.Key, s);
					}
					w.WriteEndObject();
				}
				w.WriteEndObject();
			}
		}

		/// <summary>
		/// Every change rewrites the whole file at once, whereas Unity holds changes in memory
		/// until Save or quit.
		/// </summary>
		static void Set(string key, object value)
		{
			Prefs[key] = value;
			Save();
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Prefs.ContainsKey(key);
		}

		public static void DeleteAll()
		{
			Prefs.Clear();
			Save();
		}
	}
}
