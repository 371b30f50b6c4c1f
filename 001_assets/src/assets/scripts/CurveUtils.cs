using System.Collections.Generic;
using UnityEngine;

public static class CurveUtils
{
	// Rebuilds the curve as odd-symmetric (f(-x) = -f(x)) from its keys at x >= 0; running it again changes nothing.
	public static void MirrorXY(AnimationCurve curve)
	{
		if (curve == null)
		{
			return;
		}

		List<Keyframe> keys = new List<Keyframe>();
		foreach (Keyframe key in curve.keys)
		{
			if (key.time > 0f)
			{
				keys.Add(key);
				keys.Add(new Keyframe(-key.time, -key.value, key.outTangent, key.inTangent));
			}
			else if (key.time == 0f)
			{
				keys.Add(new Keyframe(0f, 0f, key.outTangent, key.outTangent));
			}
		}
		curve.keys = keys.ToArray();
	}
}
