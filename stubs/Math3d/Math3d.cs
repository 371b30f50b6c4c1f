// Stand-in for the Math3d helper's ProjectPointOnLineSegment (see README).
using UnityEngine;

public static class Math3d
{
	// The point of the segment linePoint1-linePoint2 nearest to point.
	public static Vector3 ProjectPointOnLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
	{
		Vector3 d = linePoint2 - linePoint1;
		float len2 = Vector3.Dot(d, d);
		if (len2 == 0f) return linePoint1;
		return linePoint1 + d * Mathf.Clamp01(Vector3.Dot(point - linePoint1, d) / len2);
	}
}
