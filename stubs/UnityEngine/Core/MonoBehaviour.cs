// Stand-in for Unity's UnityEngine.MonoBehaviour, ScriptableObject, Coroutine and yield instructions (engine stand-in; see README).
using System;
using System.Collections;

namespace UnityEngine
{
	public sealed class WaitForEndOfFrame { }

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done;
		internal int kind, mark; // kind: 0 next frame, 1 seconds, 2 end of frame, 4 nested
		internal double until;
		internal Coroutine waiter;

		internal void Resume()
		{
			if (done)
				return;
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (done)
				return;
			if (!more)
			{
				done = true;
				if (waiter != null && waiter.kind == 4)
					waiter.Resume();
				return;
			}
			object y = routine.Current;
			kind = 0;
			mark = Time.frameCount;
			if (y is WaitForSeconds w)
			{
				kind = 1;
				until = Time.Now + w.seconds;
			}
			else if (y is WaitForEndOfFrame)
			{
				kind = 2;
				mark += EngineHost.inEndOfFrame ? 1 : 0;
			}
			else if ((y as Coroutine ?? (y is IEnumerator e ? owner.StartCoroutine(e) : null)) is Coroutine c && !c.done)
			{
				kind = 4;
				c.waiter = this;
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnabled, dying;

		internal bool Running { get { return !destroyed && enabled && go.activeInHierarchy; } }

		internal void Refresh()
		{
			if (destroyed || go.isTemplate)
				return;
			if (!awoken && go.activeInHierarchy)
			{
				awoken = true;
				EngineHost.Call(this, "Awake");
			}
			bool on = Running && awoken;
			if (on != onEnabled)
			{
				onEnabled = on;
				EngineHost.Call(this, on ? "OnEnable" : "OnDisable");
			}
			if (!go.activeInHierarchy)
				StopAllCoroutines();
		}

		internal void SendDestroy()
		{
			if (dying)
				return;
			dying = true;
			if (onEnabled)
			{
				onEnabled = false;
				EngineHost.Call(this, "OnDisable");
			}
			if (awoken)
				EngineHost.Call(this, "OnDestroy");
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			return Begin(EngineHost.Call(this, methodName, value, out object r) ? r as IEnumerator : null, methodName);
		}

		Coroutine Begin(IEnumerator routine, string method)
		{
			if (!go.activeInHierarchy || routine == null)
			{
				Debug.LogError("Coroutine '" + method + "' couldn't be started on the game object '" + name + "'" + (routine == null ? "!" : ", which is inactive!"));
				return null;
			}
			var c = new Coroutine { owner = this, routine = routine, method = method };
			EngineHost.routines.Add(c);
			c.Resume();
			return c;
		}

		public void StopCoroutine(IEnumerator routine) { Stop(routine, null, null); }
		public void StopCoroutine(string methodName) { Stop(null, null, methodName); }
		public void StopAllCoroutines() { Stop(null, null, null); }

		void Stop(IEnumerator routine, Coroutine co, string method)
		{
			foreach (Coroutine c in EngineHost.routines)
				if (c.owner == this && (routine == null || c.routine == routine) && (co == null || c == co) && (method == null || c.method == method))
					c.done = true;
		}

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineHost.timers.Add(new EngineHost.Timer { owner = this, method = methodName, due = Time.Now + time, rate = repeatRate });
		}

		public void CancelInvoke(string methodName)
		{
			foreach (EngineHost.Timer t in EngineHost.timers)
				if (t.owner == this && (methodName == null || t.method == methodName))
					t.dead = true;
		}
	}

	public class ScriptableObject : Object
	{
		internal void Created()
		{
			EngineHost.Call(this, "Awake");
			EngineHost.Call(this, "OnEnable");
		}
	}
}
