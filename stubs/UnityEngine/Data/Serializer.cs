// Stand-in for Unity's serializer: serialized-field rules, Instantiate's deep copy, AddComponent's defaults (engine stand-in; see README).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static partial class Serializer
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// Nested [Serializable] objects are created only through this many levels, fewer than the
		/// 10 that Unity's serializer allows.
		/// </summary>
		const int MaxDepth = 7;
		static readonly ConcurrentDictionary<Type, FieldInfo[]> serialized = new ConcurrentDictionary<Type, FieldInfo[]>();
		static readonly ConcurrentDictionary<Type, FieldInfo[]> copied = new ConcurrentDictionary<Type, FieldInfo[]>();
		static readonly ConcurrentDictionary<Type, bool> hasRefs = new ConcurrentDictionary<Type, bool>();
		static readonly HashSet<string> unityValues = new HashSet<string> { "Vector2", "Vector3", "Vector4", "Quaternion", "Color", "Rect", "Bounds", "AnimationCurve", "Keyframe", "Gradient", "GradientColorKey", "GradientAlphaKey", "LayerMask" };

		static FieldInfo[] Serialized(Type t)
		{
			return serialized.GetOrAdd(t, k => Levels(k).SelectMany(b => b.GetFields(Declared)).Where(f => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType, false)).ToArray());
		}

		// Instantiate copies serialized fields; the stand-in engine's own types (namespace UnityEngine) keep all their instance state.
		static FieldInfo[] Copied(Type t)
		{
			return copied.GetOrAdd(t, k => Levels(k).SelectMany(b => b.Namespace == "UnityEngine" ? b.GetFields(Declared).Where(f => !f.IsStatic && !f.IsLiteral) : Serialized(b).Where(f => f.DeclaringType == b)).ToArray());
		}

		static IEnumerable<Type> Levels(Type t)
		{
			var r = new List<Type>();
			for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType) && b != typeof(Object) && b != typeof(Component) && b != typeof(Behaviour)
				&& b != typeof(MonoBehaviour) && b != typeof(ScriptableObject) && b != typeof(GameObject) && b != typeof(Transform); b = b.BaseType)
				r.Insert(0, b);
			return r;
		}

		static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		static Type Element(Type t)
		{
			return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
		}

		static bool IsSerializable(Type t, bool inner)
		{
			if (t.IsArray || IsList(t))
				return !inner && (!t.IsArray || t.GetArrayRank() == 1) && IsSerializable(Element(t), true);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsAbstract || t.IsInterface || t.IsPointer || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t))
				return false;
			return IsUnityValue(t) || t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
		}

		static bool IsUnityValue(Type t)
		{
			return t.Namespace == "UnityEngine" && unityValues.Contains(t.Name);
		}

		// a [Serializable] class or struct (or a Unity value type) that Unity creates for a serialized field
		static bool IsComposite(Type t)
		{
			return !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !IsList(t) && !typeof(Object).IsAssignableFrom(t) && IsSerializable(t, true);
		}

		static bool HasRefs(Type t)
		{
			return hasRefs.GetOrAdd(t, k => (bool)typeof(RuntimeHelpers).GetMethod("IsReferenceOrContainsReferences").MakeGenericMethod(k).Invoke(null, null));
		}

		internal static object New(Type t)
		{
			if (t.IsValueType)
				return Activator.CreateInstance(t);
			var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (c != null)
				return c.Invoke(null);
			c = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(k => k.GetParameters().Length).FirstOrDefault();
			if (c != null)
			{
				try
				{
					return c.Invoke(c.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
				}
				catch (TargetInvocationException)
				{
				}
			}
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		public static void InitDefaults(object o)
		{
			Init(o, 1);
		}

		static void Init(object o, int depth)
		{
			foreach (var f in Serialized(o.GetType()))
			{
				var v = f.GetValue(o);
				var n = Default(v, f.FieldType, depth);
				if (n != v || f.FieldType.IsValueType && IsComposite(f.FieldType))
					f.SetValue(o, n);
			}
		}

		static object Default(object v, Type t, int depth)
		{
			if (t == typeof(string))
				return v ?? "";
			if (t.IsArray || IsList(t))
			{
				var e = Element(t);
				var list = (IList)(v ?? (t.IsArray ? Array.CreateInstance(e, 0) : Activator.CreateInstance(t)));
				if (e == typeof(string) || IsComposite(e) && depth < MaxDepth)
					for (int i = 0; i < list.Count; i++)
						list[i] = Default(list[i], e, depth + 1);
				return list;
			}
			if (!IsComposite(t) || depth > MaxDepth)
				return v;
			v = v ?? New(t);
			if (!IsUnityValue(t))
				Init(v, depth + 1);
			return v;
		}

		public static Object Clone(Object original)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (original is GameObject || original is Component)
			{
				var src = original as GameObject ?? ((Component)original).gameObject;
				var pairs = new List<KeyValuePair<Component, Component>>();
				CloneTree(src, null, map, pairs);
				foreach (var p in pairs)
					CopyFields(p.Key, p.Value, map);
				return (Object)map[original];
			}
			var copy = (Object)New(original.GetType());
			copy.name = original.name;
			CopyFields(original, copy, map);
			return copy;
		}

		static void CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(src.name, true);
			map[src] = go;
			map[src.transform] = go.transform;
			go.layer = src.layer;
			go.tag = src.tag;
			if (parent != null)
				go.transform.SetParent(parent, false);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (var c in src.GetComponents<Component>())
			{
				if (c is Transform)
					continue;
				var d = go.AddComponentNoAwake(c.GetType());
				map[c] = d;
				pairs.Add(new KeyValuePair<Component, Component>(c, d));
				if (c is Behaviour b)
					((Behaviour)d).enabled = b.enabled;
			}
			for (int i = 0; i < src.transform.childCount; i++)
				CloneTree(src.transform.GetChild(i).gameObject, go.transform, map, pairs);
			go.SetActive(src.activeSelf);
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (var f in Copied(src.GetType()))
				if (TryCopy(f.GetValue(src), map, out var v))
					f.SetValue(dst, v);
		}

		static bool TryCopy(object v, Dictionary<object, object> map, out object r)
		{
			r = v;
			if (v == null || v is string)
				return true;
			if (v is Object)
			{
				if (map.TryGetValue(v, out var m))
					r = m;
				return true;
			}
			var t = v.GetType();
			if (t.IsValueType && !HasRefs(t) || map.TryGetValue(v, out r))
				return true;
			if (v is Array a)
			{
				var b = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = r = b;
				for (int i = 0; i < a.Length; i++)
					b.SetValue(TryCopy(a.GetValue(i), map, out var e) ? e : a.GetValue(i), i);
				return true;
			}
			if (t.IsGenericType && (IsList(t) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
			{
				var c = Activator.CreateInstance(t);
				map[v] = r = c;
				if (c is IList l)
					foreach (var e in (IList)v)
						l.Add(TryCopy(e, map, out var x) ? x : e);
				else
					foreach (DictionaryEntry e in (IDictionary)v)
						((IDictionary)c)[TryCopy(e.Key, map, out var k) ? k : e.Key] = TryCopy(e.Value, map, out var x) ? x : e.Value;
				return true;
			}
			if (!IsSerializable(t, true) && t.Namespace != "UnityEngine" || typeof(Delegate).IsAssignableFrom(t))
				return false;
			r = t.IsValueType ? v : New(t);
			if (!t.IsValueType)
				map[v] = r;
			CopyFields(v, r, map);
			return true;
		}
	}
}
