// Stand-in for GoKit's GoTweenConfig (see README).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GoTweenConfig
{
	// Each property, given the target when the tween starts, reads its start value and returns the setter for an eased 0..1.
	internal readonly List<Func<object, Action<float>>> properties = new List<Func<object, Action<float>>>();
	internal float delay;
	internal int iterations = 1;
	internal GoLoopType loopType;
	internal GoEaseType easeType;
	internal GoUpdateType updateType = Go.defaultUpdateType;
	internal Action<AbstractGoTween> onCompleteHandler;

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		properties.Add(o =>
		{
			const BindingFlags f = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			PropertyInfo p = null;
			FieldInfo fi = null;
			for (Type t = o.GetType(); t != null && p == null && fi == null; t = t.BaseType)
			{
				p = t.GetProperty(propertyName, f);
				fi = t.GetField(propertyName, f);
			}
			if (p == null && fi == null)
			{
				Debug.LogWarning("GoKit: " + o.GetType().Name + " has no property " + propertyName);
				return null;
			}
			float a = Convert.ToSingle(p != null ? p.GetValue(o) : fi.GetValue(o)), b = isRelative ? a + endValue : endValue;
			return e =>
			{
				if (p != null) p.SetValue(o, a + (b - a) * e);
				else fi.SetValue(o, a + (b - a) * e);
			};
		});
		return this;
	}

	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
	{
		return vector(endValue, isRelative, t => t.localPosition, (t, v) => t.localPosition = v);
	}

	public GoTweenConfig position(Vector3 endValue, bool isRelative = false)
	{
		return vector(endValue, isRelative, t => t.position, (t, v) => t.position = v);
	}

	public GoTweenConfig scale(float endValue, bool isRelative = false)
	{
		return vector(Vector3.one * endValue, isRelative, t => t.localScale, (t, v) => t.localScale = v);
	}

	public GoTweenConfig rotation(Quaternion endValue, bool isRelative = false)
	{
		return quaternion(endValue, isRelative, t => t.rotation, (t, q) => t.rotation = q);
	}

	public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false)
	{
		return quaternion(endValue, isRelative, t => t.localRotation, (t, q) => t.localRotation = q);
	}

	GoTweenConfig vector(Vector3 endValue, bool isRelative, Func<Transform, Vector3> get, Action<Transform, Vector3> set)
	{
		properties.Add(o =>
		{
			Transform t = o as Transform;
			if (t == null) return null;
			Vector3 a = get(t), b = isRelative ? a + endValue : endValue;
			return e => set(t, a + (b - a) * e);
		});
		return this;
	}

	GoTweenConfig quaternion(Quaternion endValue, bool isRelative, Func<Transform, Quaternion> get, Action<Transform, Quaternion> set)
	{
		properties.Add(o =>
		{
			Transform t = o as Transform;
			if (t == null) return null;
			Quaternion a = get(t), b = isRelative ? a * endValue : endValue;
			return e => set(t, Quaternion.Slerp(a, b, e));
		});
		return this;
	}
}
