// Stand-in for GoKit's Go, GoEaseType, GoLoopType and GoUpdateType (see README).
using System.Collections.Generic;
using UnityEngine;

public enum GoEaseType { Linear, QuadIn, QuadOut, QuartIn, SineInOut, CircOut, BackIn, BackOut, ElasticOut }

public enum GoLoopType { PingPong = 1 }

public enum GoUpdateType { Update, TimeScaleIndependentUpdate }

// Go is also the hidden driver: one DontDestroyOnLoad object whose Update advances every running tween.
public class Go : MonoBehaviour
{
	public static GoUpdateType defaultUpdateType = GoUpdateType.Update;
	static Go instance;
	static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static void killAllTweensWithTarget(object target)
	{
		foreach (AbstractGoTween t in tweens)
			if (t is GoTween g && ReferenceEquals(g.target, target)) t.done = true;
	}

	internal static void addTween(AbstractGoTween tween)
	{
		if (instance == null)
		{
			tweens.Clear();
			GameObject go = new GameObject("GoKit");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<Go>();
		}
		if (!tweens.Contains(tween)) tweens.Add(tween);
	}

	void Update()
	{
		tweens.RemoveAll(t => t.done);
		int n = tweens.Count;
		for (int i = 0; i < n; i++)
		{
			AbstractGoTween t = tweens[i];
			if (!t.done) t.advance(t.updateType == GoUpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
		}
	}
}
