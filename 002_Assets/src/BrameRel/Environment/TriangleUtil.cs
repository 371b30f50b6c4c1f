/*
 * Helpers for triangles: a top-down overlap test between a segment and a triangle, using only x
 * and z, and a plane split that classifies a triangle and, if it straddles the plane, cuts it into
 * front and back polygons fanned into triangles. Both overlap checks rest on the private
 * signed-area helper. The split shares a running vertex counter with its caller. The returned
 * vertices and UVs follow the order of the indices taken from nextIndex, so appending them to the
 * mesh arrays in that order keeps the new indices valid.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrameRel.Environment
{
	public static class TriangleUtil
	{
		// Does the segment a-b touch the triangle, seen from above (x and z)?
		public static bool LineOverlapsTri2D(Vector3 a, Vector3 b, Vector3[] tri)
		{
			// Either end inside counts as overlap even when no edge is crossed, as for a segment
			// lying wholly within the triangle.
			if (InsideTri2D(a, tri) || InsideTri2D(b, tri))
			{
				return true;
			}
			for (int i = 0; i < 3; i++)
			{
				if (SegmentsCross2D(a, b, tri[i], tri[(i + 1) % 3]))
				{
					return true;
				}
			}
			return false;
		}

		// Splits a triangle by a plane. A straddling triangle becomes the triangles of its front and back parts (same winding);
		// new vertices are numbered from nextIndex on and returned in newVerts/newUvs. Otherwise no triangles are returned.
		public static void SplitTriangleWithPlane(ref int nextIndex, Vector3[] verts, int[] indices, Vector2[] uvs, Plane plane, float epsilon,
			out ClassificationUtil.Classification classification, out int[] newTris, out Vector3[] newVerts, out Vector2[] newUvs)
		{
			float[] d = new float[3];
			int front = 0;
			int back = 0;
			for (int i = 0; i < 3; i++)
			{
				// A vertex within epsilon of the plane is counted in neither front nor back, so it
				// is treated as lying on the plane.
				d[i] = plane.GetDistanceToPoint(verts[i]);
				front += d[i] > epsilon ? 1 : 0;
				back += d[i] < -epsilon ? 1 : 0;
			}
			var tris = new List<int>();
			var addedVerts = new List<Vector3>();
			var addedUvs = new List<Vector2>();
			if (front == 0 || back == 0)
			{
				// With all three vertices within epsilon the result is Coplanar; a triangle
				// touching the plane at a vertex but otherwise on one side is Front or Back and is
				// not split.
				classification = front > 0 ? ClassificationUtil.Classification.Front : back > 0 ? ClassificationUtil.Classification.Back : ClassificationUtil.Classification.Coplanar;
			}
			else
			{
				classification = ClassificationUtil.Classification.Straddle;
				var parts = new List<int>[] { new List<int>(), new List<int>() };
				for (int i = 0; i < 3; i++)
				{
					int j = (i + 1) % 3;
					// A vertex on the plane passes both tests below, so it becomes a shared corner
					// of the front and back polygons.
					if (d[i] >= -epsilon)
					{
						parts[0].Add(indices[i]);
					}
					if (d[i] <= epsilon)
					{
						parts[1].Add(indices[i]);
					}
					// Only an edge whose ends lie strictly on opposite sides gets a new vertex; k
					// is where the distance crosses zero, e.g. d = 2 and -1 gives k = 2 / 3.
					if ((d[i] > epsilon && d[j] < -epsilon) || (d[i] < -epsilon && d[j] > epsilon))
					{
						float k = d[i] / (d[i] - d[j]);
						addedVerts.Add(Vector3.Lerp(verts[i], verts[j], k));
						addedUvs.Add(Vector2.Lerp(uvs[i], uvs[j], k));
						parts[0].Add(nextIndex);
						parts[1].Add(nextIndex);
						nextIndex++;
					}
				}
				foreach (List<int> part in parts)
				{
					// Fan from the first corner: 3 corners give one triangle, 4 give two; the
					// corners were collected in edge order, which keeps the winding.
					for (int k = 1; k + 1 < part.Count; k++)
					{
						tris.Add(part[0]);
						tris.Add(part[k]);
						tris.Add(part[k + 1]);
					}
				}
			}
			newTris = tris.ToArray();
			newVerts = addedVerts.ToArray();
			newUvs = addedUvs.ToArray();
		}

		static float Cross2D(Vector3 o, Vector3 a, Vector3 b)
		{
			// Twice the signed area of o, a, b in the xz plane; its sign tells which side of line
			// o-a point b lies on, and it is zero on the line.
			return (a.x - o.x) * (b.z - o.z) - (a.z - o.z) * (b.x - o.x);
		}

		static bool InsideTri2D(Vector3 p, Vector3[] tri)
		{
			float d0 = Cross2D(tri[0], tri[1], p);
			float d1 = Cross2D(tri[1], tri[2], p);
			float d2 = Cross2D(tri[2], tri[0], p);
			// Inside or on an edge when the three areas don't mix signs, so either winding of tri
			// works; a zero area counts as on the edge.
			return !((d0 < 0f || d1 < 0f || d2 < 0f) && (d0 > 0f || d1 > 0f || d2 > 0f));
		}

		static bool SegmentsCross2D(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
		{
			bool boxesMeet = Mathf.Min(a.x, b.x) <= Mathf.Max(c.x, d.x) && Mathf.Min(c.x, d.x) <= Mathf.Max(a.x, b.x)
				&& Mathf.Min(a.z, b.z) <= Mathf.Max(c.z, d.z) && Mathf.Min(c.z, d.z) <= Mathf.Max(a.z, b.z);
			// The box test rejects collinear segments that don't meet; then each segment's ends
			// must lie on opposite sides of, or on, the other's line.
			return boxesMeet && Cross2D(c, d, a) * Cross2D(c, d, b) <= 0f && Cross2D(a, b, c) * Cross2D(a, b, d) <= 0f;
		}
	}
}
