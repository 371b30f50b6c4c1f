// Stand-in for Unity's UnityEngine.Resources: loads Resources/<path>.json beside the program (engine stand-in; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		static string Root
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			var t = systemTypeInstance ?? typeof(Object);
			lock (loaded)
			{
				if (!loaded.TryGetValue(path, out var o) || o == null)
				{
					var file = Path.Combine(Root, path + ".json");
					try
					{
						o = File.Exists(file) ? Serializer.LoadFile(file, Path.GetFileName(path), x => loaded[path] = x) : null;
					}
					catch (Exception e)
					{
						loaded.Remove(path);
						throw new FormatException("Resources/" + path + ".json: " + e.Message, e);
					}
				}
				if (o != null)
					return o is GameObject g ? Serializer.As(g, t) : t.IsInstanceOfType(o) ? o : null;
				// For art types with no file, a named placeholder is made and cached, where Unity
				// returns null for a missing asset.
				if (!Serializer.IsArt(t))
					return null;
				var key = path + "|" + t.FullName;
				if (!loaded.TryGetValue(key, out o) || o == null)
					loaded[key] = o = Serializer.Placeholder(t, Path.GetFileName(path));
				return o;
			}
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return LoadAll(path, typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var dir = Path.Combine(Root, path.Trim('/'));
			if (!Directory.Exists(dir))
				return new Object[0];
			return Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Load(Path.GetRelativePath(Root, f).Replace('\\', '/')[..^5], systemTypeInstance)).Where(o => o != null).ToArray();
		}

		// for EngineHost.Reset: a new world loads its assets anew, as a new process would
		internal static void Clear()
		{
			lock (loaded)
				loaded.Clear();
		}

		/// <summary>
		/// Does nothing and returns no AsyncOperation, unlike Unity, which frees unreferenced
		/// assets.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
		}
	}
}
