// Stand-in for Unity's asset loading: turns Resources/<path>.json into prefab templates and assets (engine stand-in; see README).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static partial class Serializer
	{
		static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();
		static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		internal static Type FindType(string name)
		{
			if (types.TryGetValue(name, out var t))
				return t;
			t = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft"))
				.SelectMany(a =>
				{
					try
					{
						return a.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						return e.Types.Where(k => k != null).ToArray();
					}
				})
				.Where(k => k.Name == name || k.FullName.Replace('+', '.') == name)
				.OrderBy(k => k.FullName.Replace('+', '.') == name ? 0 : k.Namespace == null ? 1 : k.Namespace == "UnityEngine" ? 2 : 3).FirstOrDefault();
			return t == null ? null : types[name] = t;
		}

		internal static Object LoadFile(string file, string name, Action<Object> register)
		{
			using (var doc = JsonDocument.Parse(File.ReadAllBytes(file), options))
			{
				var e = doc.RootElement;
				if (e.TryGetProperty("type", out var tn) && !e.TryGetProperty("components", out _))
				{
					var t = FindType(tn.GetString()) ?? throw new TypeLoadException(file + ": unknown type " + tn.GetString());
					if (typeof(Component).IsAssignableFrom(t))
					{
						var go = new GameObject(name, true);
						var c = go.AddComponentNoAwake(t);
						register(go);
						InitDefaults(c);
						Fill(c, e, go, true);
						return go;
					}
					var o = (Object)New(t);
					o.name = name;
					register(o);
					InitDefaults(o);
					Fill(o, e, null, true);
					(o as ScriptableObject)?.Created();
					return o;
				}
				var pending = new List<(Component c, JsonElement e, GameObject scope)>();
				var root = Build(e, name, null, pending, null);
				register(root);
				var outer = fileRoot;
				fileRoot = root;
				foreach (var p in pending)
					Fill(p.c, p.e, p.scope, true);
				fileRoot = outer;
				return root;
			}
		}

		// the root of the file being loaded: a "#" path not found inside an included file is looked up from here
		[ThreadStatic]
		static GameObject fileRoot;

		// a child {"prefab": "Views/X", ...} is that file's object built in place ("#" paths inside it start at its root);
		// the entry's own name, layer, tag, position, rotation, scale and active override the file's
		static GameObject Build(JsonElement e, string name, Transform parent, List<(Component c, JsonElement e, GameObject scope)> pending, GameObject scope)
		{
			JsonElement v;
			if (e.TryGetProperty("prefab", out var inc))
			{
				var file = JsonDocument.Parse(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", inc.GetString() + ".json")), options);
				var included = Build(file.RootElement, Path.GetFileName(inc.GetString()), parent, pending, null);
				Place(included, e, null);
				if (e.TryGetProperty("active", out v))
					included.SetActive(v.GetBoolean());
				return included;
			}
			var go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : name, true);
			scope = scope ?? go;
			Place(go, e, parent);
			if (e.TryGetProperty("components", out v))
			{
				foreach (var c in v.EnumerateArray())
				{
					var tn = c.GetProperty("type").GetString();
					var t = FindType(tn);
					if (t == null || !typeof(Component).IsAssignableFrom(t))
					{
						Debug.LogError("Resources: no component type " + tn + " (on " + go.name + ")");
						continue;
					}
					var comp = t == typeof(Transform) ? go.transform : go.AddComponentNoAwake(t);
					InitDefaults(comp);
					pending.Add((comp, c, scope));
				}
				foreach (var p in pending.Where(p => p.c.gameObject == go).ToArray())
					foreach (RequireComponent r in p.c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
						if (go.GetComponent(r.m_Type0) == null)
							InitDefaults(go.AddComponentNoAwake(r.m_Type0));
			}
			if (e.TryGetProperty("children", out v))
				foreach (var c in v.EnumerateArray())
					Build(c, "GameObject", go.transform, pending, scope);
			if (e.TryGetProperty("active", out v))
				go.SetActive(v.GetBoolean());
			return go;
		}

		static void Place(GameObject go, JsonElement e, Transform parent)
		{
			JsonElement v;
			if (parent != null)
				go.transform.SetParent(parent, false);
			if (e.TryGetProperty("name", out v))
				go.name = v.GetString();
			if (e.TryGetProperty("layer", out v))
				go.layer = v.GetInt32();
			if (e.TryGetProperty("tag", out v))
				go.tag = v.GetString();
			if (e.TryGetProperty("position", out v))
				go.transform.localPosition = (Vector3)Read(v, typeof(Vector3), null);
			if (e.TryGetProperty("rotation", out v))
				go.transform.localRotation = (Quaternion)Read(v, typeof(Quaternion), null);
			if (e.TryGetProperty("scale", out v))
				go.transform.localScale = (Vector3)Read(v, typeof(Vector3), null);
		}

		static void Fill(object o, JsonElement e, GameObject root, bool top)
		{
			var t = o.GetType();
			foreach (var p in e.EnumerateObject())
			{
				var f = Serialized(t).LastOrDefault(k => k.Name == p.Name) ?? t.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public);
				if (p.Name == "type" && (top || f == null))
					continue;
				if (f != null)
				{
					f.SetValue(o, Read(p.Value, f.FieldType, root));
					continue;
				}
				// Unity's serializer only restores fields, but here a public writable property of
				// that name is set too.
				var prop = t.GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(k => k.Name == p.Name && k.CanWrite && k.GetIndexParameters().Length == 0);
				if (prop != null)
					prop.SetValue(o, Read(p.Value, prop.PropertyType, root));
				else
					Debug.LogWarning("Resources: " + t.Name + " has no field or property " + p.Name);
			}
		}

		static object Read(JsonElement v, Type t, GameObject root)
		{
			t = Nullable.GetUnderlyingType(t) ?? t;
			var k = v.ValueKind;
			if (k == JsonValueKind.Null)
				return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string))
				return k == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t == typeof(bool))
				return k == JsonValueKind.True || k == JsonValueKind.Number && v.GetDouble() != 0;
			if (t.IsEnum)
				return k == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive || t == typeof(decimal))
				return Convert.ChangeType(k == JsonValueKind.String ? double.Parse(v.GetString(), CultureInfo.InvariantCulture) : v.TryGetInt64(out var l) ? l : v.GetDouble(), t, CultureInfo.InvariantCulture);
			if (t.IsArray || IsList(t))
			{
				var e = Element(t);
				var items = k == JsonValueKind.Array ? v.EnumerateArray().ToArray() : new[] { v };
				var list = t.IsArray ? Array.CreateInstance(e, items.Length) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Length; i++)
				{
					if (t.IsArray)
						list[i] = Read(items[i], e, root);
					else
						list.Add(Read(items[i], e, root));
				}
				return list;
			}
			if (typeof(Object).IsAssignableFrom(t))
				return k == JsonValueKind.String ? Ref(v.GetString(), t, root) : Inline(v, t, root);
			if (k == JsonValueKind.Array)
				return Value(v, t, root);
			if (k != JsonValueKind.Object)
				throw new FormatException("Resources: " + v.GetRawText() + " is not a " + t.Name);
			// A "type" entry may pick a derived class here, while Unity's plain field
			// serialization always builds the declared type.
			if (v.TryGetProperty("type", out var tn) && tn.ValueKind == JsonValueKind.String && !Serialized(t).Any(f => f.Name == "type"))
				t = FindType(tn.GetString()) ?? t;
			var o = New(t);
			if (!IsUnityValue(t))
				Init(o, 1);
			Fill(o, v, root, false);
			return o;
		}

		// Unity values written as number arrays: vectors, Euler or xyzw quaternions, colors, rects, keyframes, curves
		static object Value(JsonElement v, Type t, GameObject root)
		{
			if (t == typeof(AnimationCurve))
				return new AnimationCurve((Keyframe[])Read(v, typeof(Keyframe[]), root));
			var f = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
			if (t == typeof(Quaternion) && f.Length == 3)
				return Quaternion.Euler(f[0], f[1], f[2]);
			if (t.Name == "GradientColorKey")
				return Activator.CreateInstance(t, new Color(f[0], f[1], f[2]), f[3]);
			var c = t.GetConstructors().FirstOrDefault(x => x.GetParameters().Length == f.Length && x.GetParameters().All(p => p.ParameterType.IsPrimitive))
				?? throw new FormatException("Resources: " + v.GetRawText() + " is not a " + t.Name);
			return c.Invoke(c.GetParameters().Select((p, i) => Convert.ChangeType(f[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
		}

		static Object Ref(string s, Type t, GameObject root)
		{
			int colon = s.LastIndexOf(':');
			if (colon > s.LastIndexOf('/') && colon > 0)
			{
				t = FindType(s.Substring(colon + 1)) ?? t;
				s = s.Substring(0, colon);
			}
			if (!s.StartsWith("#"))
				return Resources.Load(s.TrimStart('@'), t);
			// "#/" is the root of the file being loaded (from inside an included file)
			var tr = root == null ? null : s == "#/" ? fileRoot.transform : s.Length == 1 ? root.transform : root.transform.Find(s.Substring(1)) ?? fileRoot.transform.Find(s.Substring(1));
			if (tr == null)
				Debug.LogWarning("Resources: no object " + s + " in " + (root == null ? "an asset" : root.name));
			return tr == null ? null : As(tr.gameObject, t);
		}

		static Object Inline(JsonElement v, Type t, GameObject root)
		{
			if (v.TryGetProperty("type", out var tn))
				t = FindType(tn.GetString()) ?? t;
			var o = (Object)New(t);
			o.name = t.Name;
			InitDefaults(o);
			Fill(o, v, root, true);
			return o;
		}

		internal static Object As(GameObject go, Type t)
		{
			return t.IsInstanceOfType(go) ? go : typeof(Component).IsAssignableFrom(t) || t.IsInterface ? go.GetComponent(t) : null;
		}

		// art that has no data here (textures, sprites, materials, meshes, clips, shaders, fonts ...)
		internal static bool IsArt(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t);
		}

		/// <summary>
		/// The object is built from its type alone and given the file's name, whereas Unity would
		/// read the asset's actual data.
		/// </summary>
		internal static Object Placeholder(Type t, string name)
		{
			if (t.Name == "Texture")
				t = FindType("UnityEngine.Texture2D") ?? t;
			if (t.IsAbstract)
				t = t.Assembly.GetTypes().FirstOrDefault(k => t.IsAssignableFrom(k) && !k.IsAbstract) ?? t;
			var o = (Object)New(t);
			o.name = name;
			return o;
		}
	}
}
