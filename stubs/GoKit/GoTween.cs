// Stand-in for GoKit's AbstractGoTween, GoTween and GoTweenChain (see README).
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractGoTween
{
	internal bool done;
	internal GoUpdateType updateType = Go.defaultUpdateType;
	internal Action<AbstractGoTween> onCompleteHandler;

	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
	}

	/// <summary>
	/// GoKit's play sets a paused tween running; here it only puts the tween in Go's list, where
	/// Go.to has already put it, and a finished tween stays finished because advance returns at
	/// once.
	/// </summary>
	public void play()
	{
		Go.addTween(this);
	}

	// Advances by dt seconds; returns true once finished (onComplete fired) or dropped.
	internal abstract bool advance(float dt);

	protected bool finish()
	{
		done = true;
		if (onCompleteHandler != null) onCompleteHandler(this);
		return true;
	}
}

public class GoTween : AbstractGoTween
{
	public readonly object target;
	readonly float duration;
	readonly GoTweenConfig config;
	float delayLeft, time;
	List<Action<float>> appliers;

	public GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		this.config = config;
		delayLeft = config.delay;
		updateType = config.updateType;
		onCompleteHandler = config.onCompleteHandler;
	}

	internal override bool advance(float dt)
	{
		if (done) return true;
		if (target is UnityEngine.Object o && o == null) return done = true;
		if (delayLeft > 0f)
		{
			delayLeft -= dt;
			if (delayLeft > 0f) return false;
			dt = -delayLeft;
			delayLeft = 0f;
		}
		if (appliers == null)
		{
			appliers = new List<Action<float>>();
			foreach (Func<object, Action<float>> p in config.properties)
			{
				Action<float> a = p(target);
				if (a != null) appliers.Add(a);
			}
		}
		time += dt;
		int iterations = config.iterations;
		bool end = iterations >= 0 && time >= duration * iterations;
		int iteration = end ? iterations - 1 : duration > 0f ? (int)(time / duration) : 0;
		float t = end || duration <= 0f ? 1f : time / duration - iteration;
		if (config.loopType == GoLoopType.PingPong && iteration % 2 == 1) t = 1f - t;
		float e = Ease(config.easeType, t);
		foreach (Action<float> a in appliers) a(e);
		return end && finish();
	}

	static float Ease(GoEaseType type, float t)
	{
		const float s = 1.70158f;
		switch (type)
		{
			case GoEaseType.QuadIn: return t * t;
			case GoEaseType.QuadOut: return t * (2f - t);
			case GoEaseType.QuartIn: return t * t * t * t;
			case GoEaseType.SineInOut: return 0.5f * (1f - MathF.Cos(MathF.PI * t));
			case GoEaseType.CircOut: return MathF.Sqrt(1f - (t - 1f) * (t - 1f));
			case GoEaseType.BackIn: return t * t * ((s + 1f) * t - s);
			case GoEaseType.BackOut: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
			case GoEaseType.ElasticOut: return t <= 0f || t >= 1f ? t : MathF.Pow(2f, -10f * t) * MathF.Sin((t - 0.075f) * 2f * MathF.PI / 0.3f) + 1f;
			default: return t;
		}
	}
}

public class GoTweenChain : AbstractGoTween
{
	readonly List<AbstractGoTween> items = new List<AbstractGoTween>();
	int current;

	public GoTweenChain append(AbstractGoTween tween)
	{
		items.Add(tween);
		return this;
	}

	public GoTweenChain appendDelay(float delay)
	{
		return append(new GoTween(null, delay, new GoTweenConfig()));
	}

	internal override bool advance(float dt)
	{
		if (done) return true;
		for (; current < items.Count; current++, dt = 0f)
			if (!items[current].advance(dt)) return false;
		return finish();
	}
}
