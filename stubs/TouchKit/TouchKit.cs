// Stand-in for TouchKit's TouchKit, TKAbstractGestureRecognizer and TKOneFingerRotationRecognizer (see README).
using System;
using System.Collections.Generic;
using UnityEngine;

// TouchKit is also the hidden driver: one DontDestroyOnLoad object whose Update feeds Input.touches to the recognizers.
public class TouchKit : MonoBehaviour
{
	static TouchKit instance;
	readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();

	public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
	{
		if (instance == null)
		{
			GameObject go = new GameObject("TouchKit");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<TouchKit>();
		}
		instance.recognizers.Add(recognizer);
	}

	public static void removeAllGestureRecognizers()
	{
		if (instance != null) instance.recognizers.Clear();
	}

	void Update()
	{
		// Reads only Input.touches; TouchKit can also turn mouse input into touches in the editor.
		Touch[] touches = Input.touches;
		foreach (TKAbstractGestureRecognizer r in recognizers.ToArray()) r.update(touches);
	}
}

public abstract class TKAbstractGestureRecognizer
{
	internal abstract void update(Touch[] touches);
}

// Follows one finger around targetPosition (screen pixels); each move reports the angle swept, in degrees, as deltaRotation.
public class TKOneFingerRotationRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKOneFingerRotationRecognizer> gestureRecognizedEvent;
	public Vector2 targetPosition;
	public float deltaRotation;
	int finger = -1;
	float previous;

	internal override void update(Touch[] touches)
	{
		bool seen = false;
		foreach (Touch t in touches)
		{
			bool over = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
			if (finger < 0 && !over)
			{
				finger = t.fingerId;
				previous = angle(t.position);
			}
			if (t.fingerId != finger) continue;
			seen = !over;
			if (t.phase != TouchPhase.Moved) continue;
			float a = angle(t.position);
			deltaRotation = Mathf.DeltaAngle(a, previous);
			previous = a;
			if (deltaRotation != 0f && gestureRecognizedEvent != null) gestureRecognizedEvent(this);
		}
		if (!seen) finger = -1;
	}

	float angle(Vector2 p)
	{
		return Mathf.Atan2(p.y - targetPosition.y, p.x - targetPosition.x) * Mathf.Rad2Deg;
	}
}
