// Stand-in for Unity's UnityEngine.GameObject (engine stand-in; see README).
// Hook: new GameObject(name, true) makes a template (isTemplate = true): outside the scene, no messages, not found.
// Hook: AddComponentNoAwake(Type) attaches a component without InitDefaults, RequireComponent or messages.
// Hook: MakeLive() puts a template hierarchy into the scene and runs Awake/OnEnable where active (Instantiate does it).
// Hook: keepOnLoad is the DontDestroyOnLoad mark.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only DontRequireReceiver is declared here; Unity's enum also has RequireReceiver, with value
	/// 0.
	/// </summary>
	public enum SendMessageOptions { DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isTemplate, keepOnLoad;
		bool selfActive = true;
		readonly Transform tr;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true)
		{
			MakeLive();
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool template)
		{
			this.name = name;
			isTemplate = true;
			tr = (Transform)AddComponentNoAwake(typeof(Transform));
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is stored here; Unity only accepts layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		/// <summary>
		/// Any string is kept here; Unity throws when the tag is not defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy { get { return selfActive && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (selfActive == value)
				return;
			selfActive = value;
			Refresh();
		}

		internal void MakeLive()
		{
			Register();
			Refresh();
		}

		void Register()
		{
			isTemplate = false;
			EngineHost.objects.Add(this);
			foreach (Component c in components)
				EngineHost.Register(c);
			foreach (Transform child in tr.children)
				child.gameObject.Register();
		}

		internal void Refresh()
		{
			if (isTemplate || destroyed)
				return;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb)
					mb.Refresh();
			foreach (Transform child in tr.children.ToArray())
				child.gameObject.Refresh();
		}

		internal void Kill(bool messages)
		{
			if (messages)
			{
				foreach (Component c in components.ToArray())
					if (c is MonoBehaviour mb)
						mb.SendDestroy();
				foreach (Transform child in tr.children.ToArray())
					child.gameObject.Kill(true);
				return;
			}
			destroyed = true;
			foreach (Component c in components)
				c.destroyed = true;
			foreach (Transform child in tr.children)
				child.gameObject.Kill(false);
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null)
					AddComponent(r.m_Type0);
			Component c = AddComponentNoAwake(componentType);
			Serializer.InitDefaults(c);
			if (!isTemplate)
			{
				EngineHost.Register(c);
				if (c is MonoBehaviour mb)
					mb.Refresh();
			}
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal Component AddComponentNoAwake(Type t)
		{
			var c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			components.Add(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { return Collect<T>(false, true, false).ToArray(); }

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			List<T> found = Collect<T>(true, includeInactive, true);
			return found.Count > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect<T>(true, includeInactive, false).ToArray(); }

		public T GetComponentInParent<T>()
		{
			for (Transform t = tr; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy)
				{
					Component c = t.gameObject.GetComponent(typeof(T));
					if (c != null)
						return (T)(object)c;
				}
			return default(T);
		}

		List<T> Collect<T>(bool children, bool inactive, bool first, List<T> list = null)
		{
			list = list ?? new List<T>();
			if (!inactive && !activeInHierarchy)
				return list;
			foreach (Component c in components)
				if (c is T t)
				{
					list.Add(t);
					if (first)
						return list;
				}
			if (children)
				foreach (Transform child in tr.children)
				{
					child.gameObject.Collect(true, inactive, first, list);
					if (first && list.Count > 0)
						break;
				}
			return list;
		}

		/// <summary>
		/// The options argument is ignored here; with RequireReceiver, Unity reports an error when
		/// no component has the method.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (activeInHierarchy)
				foreach (Component c in components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed)
						EngineHost.Call(mb, methodName, value);
		}

		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			foreach (GameObject go in slash < 0 ? EngineHost.objects : EngineHost.RootObjects)
			{
				if (go.destroyed || !go.activeInHierarchy)
					continue;
				if (slash < 0 && go.name == path)
					return go;
				Transform t = slash > 0 && go.name == path.Substring(0, slash) ? go.transform.Find(path.Substring(slash + 1)) : null;
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}
	}
}
