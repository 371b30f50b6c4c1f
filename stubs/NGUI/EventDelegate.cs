// Stand-in for the NGUI library's EventDelegate (see README).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	public MonoBehaviour target;
	public string methodName;
	public bool oneShot;
	[NonSerialized] Callback mCall;

	public EventDelegate() { }

	public EventDelegate(Callback call)
	{
		mCall = call;
		if (call != null && call.Target is MonoBehaviour mb && !call.Method.Name.StartsWith("<"))
		{
			target = mb;
			methodName = call.Method.Name;
		}
	}

	public bool Execute()
	{
		if (mCall != null)
		{
			if (mCall.Target is UnityEngine.Object o && o == null) return false;
			mCall();
			return true;
		}
		if (target == null || string.IsNullOrEmpty(methodName)) return false;
		if (Invoke(target)) return true;
		// NGUI looks for the method only on target itself; here, when target lacks it, the other
		// MonoBehaviours on the same GameObject are tried too, and the first that has it is
		// called.
		foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
			if (mb != target && Invoke(mb)) return true;
		Debug.LogError("EventDelegate: no method " + methodName + "() on " + target.name);
		return false;
	}

	bool Invoke(MonoBehaviour mb)
	{
		for (Type t = mb.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m == null) continue;
			((Action)Delegate.CreateDelegate(typeof(Action), mb, m))();
			return true;
		}
		return false;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate ed in list.ToArray())
		{
			if (ed == null || !list.Contains(ed)) continue;
			if (ed.oneShot) list.Remove(ed);
			ed.Execute();
		}
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		return list.RemoveAll(ed => ed != null && ed.mCall != null && ed.mCall.Equals(callback)) > 0;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
	{
		foreach (EventDelegate ed in list)
			if (ed != null && ed.mCall != null && ed.mCall.Equals(callback)) return ed;
		EventDelegate d = new EventDelegate(callback) { oneShot = oneShot };
		list.Add(d);
		return d;
	}
}
