// Stand-in for Unity's player loop and scene loading: the host's handle on the engine stand-in (see README).
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal sealed class Timer
		{
			internal MonoBehaviour owner;
			internal string method;
			internal double due;
			internal float rate;
			internal bool dead;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<Timer> timers = new List<Timer>();
		internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<(Type, string, bool), (MethodInfo, Type)> methods = new Dictionary<(Type, string, bool), (MethodInfo, Type)>();
		internal static int pendingLevel = -1;
		internal static bool inEndOfFrame;

		public static bool QuitRequested { get; set; }

		public static IEnumerable<GameObject> RootObjects
		{
			get { return objects.FindAll(g => !g.destroyed && g.transform.parent == null); }
		}

		public static void RegisterScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

		public static GameObject Find(string path)
		{
			// Inactive objects are found too, unlike Unity's GameObject.Find, which returns only
			// active ones; if several roots share a name, the first whose child path resolves
			// wins.
			int slash = path.IndexOf('/');
			foreach (GameObject g in RootObjects)
				if (g.name == (slash < 0 ? path : path.Substring(0, slash)))
				{
					Transform t = slash < 0 ? g.transform : g.transform.Find(path.Substring(slash + 1));
					if (t != null)
						return t.gameObject;
				}
			return null;
		}

		public static void SendApplicationMessage(string name, object arg = null)
		{
			int n = behaviours.Count;
			for (int i = 0; i < n; i++)
				if (!behaviours[i].destroyed && behaviours[i].gameObject.activeInHierarchy)
					Call(behaviours[i], name, arg);
		}

		public static void Run(float seconds)
		{
			for (int n = (int)Math.Ceiling(seconds / Time.frame - 1e-3); n > 0; n--)
				Step();
		}

		public static void Step()
		{
			Time.BeginFrame();
			LoadPendingLevel();
			while (Time.NextFixedStep())
			{
				Send("FixedUpdate");
				int n = bodies.Count;
				for (int i = 0; i < n; i++)
					if (!bodies[i].destroyed && bodies[i].gameObject.activeInHierarchy)
						bodies[i].Simulate(Time.fixedDeltaTime);
			}
			// Start comes after this frame's fixed steps, and Send skips behaviours that have not
			// started, so a new behaviour misses those FixedUpdates; Unity calls Start before the
			// first FixedUpdate.
			for (int i = 0; i < behaviours.Count; i++)
			{
				MonoBehaviour mb = behaviours[i];
				if (!mb.started && mb.awoken && mb.Running)
				{
					mb.started = true;
					if (Call(mb, "Start", null, out object r) && r is IEnumerator e)
						mb.StartCoroutine(e);
				}
			}
			Send("Update");
			Resume(0);
			int count = timers.Count;
			for (int i = 0; i < count; i++)
			{
				Timer t = timers[i];
				if (t.dead || t.owner.destroyed || Time.Now < t.due - 1e-5)
					continue;
				t.dead = t.rate < 0f;
				t.due += t.rate;
				if (!Call(t.owner, t.method))
					Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.method + " couldn't be called.");
			}
			Send("LateUpdate");
			inEndOfFrame = true;
			Resume(2);
			inEndOfFrame = false;
			for (int i = 0; i < doomed.Count; i++)
				if (doomed[i].Value <= Time.Now + 1e-5)
				{
					Object o = doomed[i].Key;
					doomed.RemoveAt(i--);
					DestroyNow(o);
				}
			Input.EndFrame();
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			bodies.RemoveAll(b => b.destroyed);
			routines.RemoveAll(c => c.done);
			timers.RemoveAll(t => t.dead || t.owner.destroyed);
		}

		public static void Reset()
		{
			foreach (GameObject g in RootObjects)
				DestroyNow(g);
			objects.Clear();
			behaviours.Clear();
			bodies.Clear();
			routines.Clear();
			timers.Clear();
			doomed.Clear();
			scenes.Clear();
			pendingLevel = -1;
			QuitRequested = false;
			Application.loadedLevelName = "";
			Time.Reset();
			Input.Clear();
			PlayerPrefs.Reload();
			Resources.Clear();
		}

		static void LoadPendingLevel()
		{
			if (pendingLevel < 0)
				return;
			int index = pendingLevel;
			pendingLevel = -1;
			foreach (GameObject g in RootObjects)
				if (!g.keepOnLoad)
					DestroyNow(g);
			Application.loadedLevelName = scenes[index].Key;
			try
			{
				scenes[index].Value();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			int n = behaviours.Count;
			for (int i = 0; i < n; i++)
				if (!behaviours[i].destroyed && behaviours[i].gameObject.activeInHierarchy)
					Call(behaviours[i], "OnLevelWasLoaded", index);
		}

		// only behaviours running when the phase begins get it: one switched on during the phase waits for the next frame
		static void Send(string message)
		{
			MonoBehaviour[] due = behaviours.Where(b => b.started && b.Running).ToArray();
			foreach (MonoBehaviour b in due)
				if (b.Running)
					Call(b, message);
		}

		static void Resume(int kind)
		{
			int n = routines.Count;
			for (int i = 0; i < n; i++)
			{
				Coroutine c = routines[i];
				if (c.done || c.owner.destroyed)
					c.done = true;
				else if (kind == 0 ? (c.kind == 0 || c.kind == 1 && Time.Now >= c.until - 1e-5) && c.mark < Time.frameCount
					: c.kind == kind && c.mark <= Time.frameCount)
					c.Resume();
			}
		}

		internal static void Register(Component c)
		{
			if (c is MonoBehaviour mb)
				behaviours.Add(mb);
			else if (c is Rigidbody rb)
				bodies.Add(rb);
		}

		internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Object copy = Serializer.Clone(original);
			GameObject go = copy as GameObject ?? (copy as Component)?.gameObject;
			if (go == null)
			{
				copy.name = original.name + "(Clone)";
				(copy as ScriptableObject)?.Created();
				return copy;
			}
			Transform src = (original as GameObject ?? ((Component)original).gameObject).transform;
			go.name = src.name + "(Clone)";
			if (go.transform.parent != null)
				go.transform.SetParent(null, false);
			go.transform.localPosition = place ? position : src.position;
			go.transform.localRotation = place ? rotation : src.rotation;
			if (go.isTemplate)
				go.MakeLive();
			return copy;
		}

		internal static void DestroyLater(Object obj, float t)
		{
			if (obj != null)
				doomed.Add(new KeyValuePair<Object, double>(obj, Time.Now + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			if (obj is GameObject g)
			{
				g.Kill(true);
				g.transform.parent?.children.Remove(g.transform);
				g.Kill(false);
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c)
			{
				(c as MonoBehaviour)?.SendDestroy();
				c.gameObject?.components.Remove(c);
				c.destroyed = true;
			}
			else
				obj.destroyed = true;
		}

		internal static bool Call(object target, string method, object arg = null) { return Call(target, method, arg, out object r); }

		internal static bool Call(object target, string method, object arg, out object result)
		{
			result = null;
			(MethodInfo m, Type p) = FindMethod(target.GetType(), method, arg != null);
			if (m == null)
				return false;
			if (arg is IConvertible && p != null && p.IsPrimitive && !p.IsInstanceOfType(arg))
				arg = Convert.ChangeType(arg, p);
			try
			{
				result = m.Invoke(target, p == null ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		static (MethodInfo, Type) FindMethod(Type type, string name, bool withArg)
		{
			if (methods.TryGetValue((type, name, withArg), out (MethodInfo, Type) cached))
				return cached;
			MethodInfo found = null;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && (found == null || m.GetParameters().Length == (withArg ? 1 : 0)))
						found = m;
			ParameterInfo[] ps = found?.GetParameters();
			return methods[(type, name, withArg)] = (found, ps != null && ps.Length == 1 ? ps[0].ParameterType : null);
		}
	}
}
