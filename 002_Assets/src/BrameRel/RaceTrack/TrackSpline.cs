using UnityEngine;
using System;
using System.Collections.Generic;

namespace BrameRel.RaceTrack {
	[Serializable]
	public class TrackSpline {
		[Serializable]
		public class Node {
			public Vector3 pos;
			public Vector3 normal;
			public Vector3 inTangent;
			public Vector3 outTangent;
			
			public float leftKerb;
			public float rightKerb;
			public float leftWall;
			public float rightWall;

			public bool autoTangent = true;

			public Node() {
				normal = Vector3.up;
				leftKerb = 7.0f;
				rightKerb = 7.0f;
				leftWall = 3.0f;
				rightWall = 3.0f;
				autoTangent = true;
			}

			public Node(Vector3 pos) {
				this.pos = pos;
				normal = Vector3.up;
				leftKerb = 7.0f;
				rightKerb = 7.0f;
				leftWall = 3.0f;
				rightWall = 3.0f;
				autoTangent = true;
			}

			public float BankingAngle
			{
				set
				{
					// The value is in degrees. The side vector's y is replaced by tan(angle); for
					// a unit horizontal side vector that tilts it by exactly the angle, e.g. 30°
					// gives y ≈ 0.577. outTangent must be non-zero.
					Vector3 binormal = Vector3.Cross(normal, outTangent.normalized);
					binormal.y = Mathf.Tan(value * Mathf.Deg2Rad);
					normal = Vector3.Cross(outTangent.normalized, binormal.normalized);
				}
			}

			/// <summary>
			/// Reverses the direction (in tangent &amp; out tangent switch, kerbs get swapped) of the node.
			/// </summary>
			public void Reverse() {
				var tempTangent = inTangent;
				var tempOutTangent = outTangent;
				
				float tempKerb = leftKerb;
				float tempKerbRight = rightKerb;
				float tempLeftWall = leftWall;
				float tempRightWall = rightWall;

				// Tangents are swapped but not negated, because both are offsets from the node:
				// inTangent points toward the previous node and outTangent toward the next.
				inTangent = tempOutTangent;
				outTangent = tempTangent;

				rightKerb = tempKerb;
				leftKerb = tempKerbRight;
				
				rightWall = tempLeftWall;
				leftWall = tempRightWall;
			}
		}

		/// <summary>
		/// Represents the position, normal and tangent of a point along the track spline.
		/// </summary>
		/// <remarks>
		/// The &quot;Right&quot; is calculated from the &quot;Up&quot; and &quot;At&quot; vectors.
		/// </remarks>
		public struct Transform {
			/// <summary>
			/// The normal pointing to the right from the track center.
			/// </summary>
			public Vector3 right;
			/// <summary>
			/// The normal pointing upwards from the track center.
			/// </summary>
			public Vector3 up;
			/// <summary>
			/// The tangent pointing forwards along the track.
			/// </summary>
			public Vector3 at;
			/// <summary>
			/// The world space position of the track center.
			/// </summary>
			public Vector3 pos;

			/// <summary>
			/// The left edge of tarmac
			/// </summary>
			public float leftKerb; // As positive numbers
			/// <summary>
			/// The right edge of tarmac
			/// </summary>
			public float rightKerb;

			/// <summary>
			/// Gets the position of left displacement at the point of this transform.
			/// </summary>
			/// <value>The left inner wall.</value>
			public float LeftKerb {
				// leftKerb is stored positive; this negates it so lateral offsets are signed,
				// negative to the left.
				get {
					return -leftKerb;
				}
			}
			/// <summary>
			/// Gets the position of the right displacement at the  point of this transform.
			/// </summary>
			/// <value>The right inner wall.</value>
			public float RightKerb {
				get {
					return rightKerb;
				}
			}

			public float leftWall;
			public float rightWall;

			/// <summary>
			/// The spline t value this transform was sampled at.
			/// </summary>
			public float t;

			public float LeftWall {
				get {
					// Walls lie beyond the kerbs: the defaults, kerb 7 and wall 3, give LeftWall
					// -10 and RightWall 10.
					return LeftKerb - leftWall;
				}
			}

			public float RightWall {
				get {
					return RightKerb + rightWall;
				}
			}

			/// <summary>
			/// Normalize the &quot;At&quot; and &quot;Up&quot; and recalculates the &quot;Right&quot;.
			/// </summary>
			public void Validate() {
				up.Normalize();
				at.Normalize();
				// In Unity's left-handed space, up × at gives the vector to the right.
				right = Vector3.Cross(up, at);
			}

			/// <summary>
			/// Reorient the specified transform.
			/// </summary>
			/// <param name="transform">Transform.</param>
			/// <param name="atOffset">The at offset.</param>
			/// <param name="upOffset">Up offset.</param>
			public void SnapUnityTransform(UnityEngine.Transform transform, float atOffset, float upOffset) {
				// A positive atOffset moves the transform backwards along the track.
				transform.position = this.pos - this.at * atOffset + this.up * upOffset;
				transform.rotation = Quaternion.LookRotation(this.at, this.up);
			}

			/// <summary>
			/// Gets the position of the specified world space position relative to this transform.
			/// X is the right axis
			/// Y is the up axis
			/// Z is the at axis
			/// </summary>
			/// <returns>The spline space position.</returns>
			/// <param name="worldSpacePosition">World space position.</param>
			public Vector3 GetSplineSpacePosition(Vector3 worldSpacePosition) {
				Vector3 splineSpacePosition = new Vector3();
				Plane surfacePlane = new Plane(this.up, this.pos);

				// z holds the spline t value, not a distance along at.
				splineSpacePosition.z = this.t;
				splineSpacePosition.y = surfacePlane.GetDistanceToPoint(worldSpacePosition);
				// x is the in-plane distance from the centre, signed by side. It is a
				// straight-line distance, so any offset along at adds to it.
				splineSpacePosition.x = Vector3.Distance(this.pos, worldSpacePosition - this.up * splineSpacePosition.y) * Mathf.Sign(Vector3.Dot(this.right, worldSpacePosition - this.pos));
				return splineSpacePosition;
			}
		}

		public List<Node> nodes;

		public TrackSpline() {
		}

		public TrackSpline.Transform Interpolate(float t) {
			var result = new Transform();
			
			Interpolate(t, out result.pos, out result.up, out result.at, out result.leftKerb, out result.rightKerb,
			            out result.leftWall, out result.rightWall);

			result.Validate();
			result.t = t;

			return (result);
		}

		public void Interpolate(float t, out Vector3 pos, out Vector3 normal, out Vector3 at, out float leftKerb, out float rightKerb, 
		                        out float leftWall, out float rightWall) {
			// After wrapping, the integer part selects the segment and the remainder is the
			// position within it.
			t = WrapT(t);
			var prevNodeIndex = 	Mathf.FloorToInt(t);
			var nextNodeIndex = 	GetNextNodeIndex(prevNodeIndex);
			t -= prevNodeIndex;

			var prevNode = nodes[prevNodeIndex];
			var nextNode = nodes[nextNodeIndex];
			
			pos = InterpolateVec3(prevNode.pos, nextNode.pos, prevNode.outTangent, nextNode.inTangent, t);
			var dist = Vector3.Distance(prevNode.pos, nextNode.pos);
			// The normal gets Bezier-style tangents scaled by tangent length over chord length.
			// Node positions must differ, since dist is the divisor.
			var factor1 = prevNode.outTangent.magnitude / dist;
			var factor2 = nextNode.inTangent.magnitude / dist;

			// Derive "at" vector
			float delta = 0.005f;
			// This makes sure "at" always points in the right direction, since
			// if the sampling point is closer to the end, then delta will want to
			// be negative
			if (t > (1.0f - delta))
			{
				delta = -delta;
			}
			var at1 = InterpolateVec3(prevNode.pos, nextNode.pos, prevNode.outTangent, nextNode.inTangent, (t + delta));
			// Multiplying by the sign keeps at pointing forward when the sample was taken behind
			// t.
			at = ((at1 - pos).normalized) * Mathf.Sign(delta);

			normal = InterpolateVec3(prevNode.normal, nextNode.normal,
			                         prevNode.normal * factor1, nextNode.normal * factor2, t).normalized;
			var right = Vector3.Cross(normal, at).normalized;
			// Rebuilds the normal so that it is exactly perpendicular to at.
			normal = Vector3.Cross(at, right).normalized;

			leftKerb = Mathf.Lerp(prevNode.leftKerb, nextNode.leftKerb, t);
			rightKerb = Mathf.Lerp(prevNode.rightKerb, nextNode.rightKerb, t);

			//Calculate Wall length
			leftWall = Mathf.Lerp(prevNode.leftWall, nextNode.leftWall, t);
			rightWall = Mathf.Lerp(prevNode.rightWall, nextNode.rightWall, t);
		}

		public Vector3 InterpolatePos(float t) {
			t = WrapT(t);
			var prevNodeIndex = 	Mathf.FloorToInt(t);
			var nextNodeIndex = 	GetNextNodeIndex(prevNodeIndex);
			t -= prevNodeIndex;

			var prevNode = nodes[prevNodeIndex];
			var nextNode = nodes[nextNodeIndex];

			return InterpolateVec3(prevNode.pos, nextNode.pos, prevNode.outTangent, nextNode.inTangent, t);
		}

		/// <summary>
		/// Gets the length of the spline in nodes.
		/// </summary>
		/// <value>The length.</value>
		public int Length {
			get {
				// This is the last node index, not the node count; the closed loop has Length + 1
				// segments.
				return nodes.Count - 1;
			}
		}

		/// <summary>
		/// Gets the maximum t value of the track.
		/// </summary>
		/// <value>The max T.</value>
		public float MaxT {
			get {
				// Kept just below Length + 1 so FloorToInt never passes the last node. For
				// example, 4 nodes give MaxT 3.999.
				return Length + 1 - 0.001f;
			}
		}

		/// <summary>
		/// Loop T if it exceeds the bounds of 0 -> LastNodeIndex
		/// </summary>
		/// <returns>The T.</returns>
		/// <param name="t">A positive or negative t value</param>
		public float WrapT(float t) {

			if (t < 0.0f) {
				// Shifts by only one lap, so values more than MaxT outside the range stay out of
				// range.
				t += MaxT;
			} else if (t > MaxT) {
				t -= MaxT;
			}
			return (t);
		}

		public int GetPrevNodeIndex(int nodeIndex) {
			return nodeIndex <= 0 ? Length : nodeIndex - 1;
		}

		public int GetNextNodeIndex(int nodeIndex) {
			return nodeIndex >= Length ? 0 : nodeIndex + 1;
		}
		
		
		/// <summary>
		/// A cubic Bezier with its inner control points at a + outTangent and b + inTangent.
		/// </summary>
		private Vector3 InterpolateVec3(Vector3 a, Vector3 b, Vector3 outTangent, Vector3 inTangent, float t) {
			var p0 = a;
			var p1 = a + outTangent;
			var p2 = b + inTangent;
			var p3 = b;

			return Mathf.Pow(1.0f - t, 3) * p0 + 3.0f * Mathf.Pow(1.0f - t, 2) * t
				* p1 + 3.0f * (1.0f - t) * Mathf.Pow(t, 2) * p2 + Mathf.Pow(t, 3) * p3;
		}
		
		public int GetNearestNodeIndex(Vector3 point, int startNode) {
			return GetNearestNodeIndex(point, startNode, nodes.Count );
		}

		public int GetNearestNodeIndex(Vector3 point, int startNode, int endNode) {
			float nearestSqrDist = Mathf.Infinity;
			int nearestIndex = 0;
			int splineLength = nodes.Count;

			if (nodes != null && startNode < splineLength) {
				endNode = Mathf.Min(splineLength, endNode);

				// endNode is exclusive and clamped to the node count. The result is 0 when the
				// range is empty.
				for (int i = startNode; i < endNode; i++) {
					Node node = nodes[i];
					float sqrDist = Vector3.SqrMagnitude(point - node.pos);

					if (sqrDist < nearestSqrDist) {
						nearestSqrDist = sqrDist;
						nearestIndex = i;
					}
				}
			}

			return nearestIndex;
		}
		
		
		public float GetInitialWarmUpTimeAccurate(Vector3 point)
		{
			float nearestDistance = Mathf.Infinity;
			float warmUpTime = 0;

			float deltaWarmUp = 0.1f;
			// A coarse scan in steps of 0.1 t; the result is the nearest sample, not the exact
			// nearest point.
			for (float splineT = 0f; splineT < MaxT; splineT += deltaWarmUp)
			{
				float distance = Vector3.SqrMagnitude(point - InterpolatePos(splineT));

				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					warmUpTime = splineT;
				}
			}
			return warmUpTime;
		}

		/// <summary>
		/// Gets the nearest point on the spline accurately.
		/// </summary>
		/// <returns>The nearest point on the spline.</returns>
		/// <param name="point">Point.</param>
		/// <param name="t">The spline t value of the nearest point.</param>
		public Vector3 GetNearestPointOnSpline(Vector3 point, out float t)
		{
			float warmUpTime = -1;
			float lastDeltaSplineStep = 0;
			Vector3 nearestPoint = GetNearestPointOnSpline(point, ref warmUpTime, ref lastDeltaSplineStep,0,Mathf.Infinity);
			t = warmUpTime;
			return nearestPoint;

		}
		// search in the given range for the normal on spline.
		public Vector3 GetNearestPointOnSpline(Vector3 point, ref float warmUpTime, ref float lastDeltaSplineStep, float splineStart = float.NegativeInfinity, float splineEnd = float.PositiveInfinity)
		{
			//set up crude accuracy, we will make this more accurate by looping to our required accuracy.
			float maxAccuracy = 0.025f;
			float sqrMaxAccuracy = maxAccuracy * maxAccuracy;
			
			float lastSplineTimeWarmUp = warmUpTime;
			
			if (float.IsNaN(point.x) || float.IsNaN(point.y) || float.IsNaN(point.z)) {
				Debug.LogError("No Solution Found for Spline position! Input position is NaN!");
				return nodes[0].pos;
			}
			
			float[] splineTs = new float[3];
			float[] splineDistances = new float[3];
			Vector3[] splinePositions  = new Vector3[3];
			
			// The window spans ±0.05 around the previous t and is stretched by twice the last step
			// in its direction. For example, warm-up 2.0 and last step 0.01 give [1.95, 2.07].
			if (warmUpTime > 0)
			{
				float splineTWarmUpLength = 0.05f;
				// lastDeltaSplineStep: has this warmUp spline step from the previous found location
				// if the last step was negative, search in the negtive direction
				if(lastDeltaSplineStep < 0)
				{
					splineTs[0] = Mathf.Max(splineStart, warmUpTime -splineTWarmUpLength + lastDeltaSplineStep*2);
					splineTs[2] = Mathf.Min(splineEnd, warmUpTime + splineTWarmUpLength);
				}
				// otherwise do normal positive direction spline warm up search
				else
				{
					splineTs[0] = Mathf.Max(splineStart, warmUpTime - splineTWarmUpLength);
					splineTs[2] = Mathf.Min(splineEnd, warmUpTime + splineTWarmUpLength + lastDeltaSplineStep*2);
				}

			}
			else
			{
				//if no warmup time given, work it out from the was the nearest node
				int nearestIndex = Mathf.Clamp(GetNearestNodeIndex(point,0) - 1, 0, Mathf.CeilToInt(splineEnd)-1);

				// The window runs from two nodes before the nearest node to one node after it. For
				// example, nearest node 5 gives [3, 6].
				splineTs[0] = Mathf.Max(splineStart, (float)nearestIndex - 1);
				// if we are clamped, cap splineTs[2] to 1 behind the length
				splineTs[2] = Mathf.Min(splineEnd - 1, (float)nearestIndex + 2);
				lastDeltaSplineStep = 1;
				warmUpTime = splineTs[0];
			}
			
			splinePositions[0] = InterpolatePos(splineTs[0]);
			splinePositions[2] = InterpolatePos(splineTs[2]);
			
			splineDistances[0] = (splinePositions[0] - point).sqrMagnitude;
			splineDistances[2] = (splinePositions[2] - point).sqrMagnitude;
			
			// Each pass replaces the farther endpoint with the midpoint, which assumes a single
			// distance minimum inside the window.
			while (splineTs[2] - splineTs[0] > 0.000001f)
			{
				splineTs[1] = (splineTs[0] + splineTs[2]) / 2;
				splinePositions[1] = InterpolatePos(splineTs[1]);
				splineDistances[1] = (splinePositions[1] - point).sqrMagnitude;
				
				// The search stops once any sample is within 2.5 cm of the point, or the endpoints
				// are within 2.5 cm of each other, and returns the closest of the three samples.
				if (splineDistances[0] < sqrMaxAccuracy || splineDistances[1] < sqrMaxAccuracy || splineDistances[2] < sqrMaxAccuracy ||
				    (splinePositions[0] - splinePositions[2]).sqrMagnitude < sqrMaxAccuracy) {
					Vector3 result = new Vector3();
					if (splineDistances[0] < splineDistances[1] && splineDistances[0] < splineDistances[2]) {
						result = splinePositions[0];
						warmUpTime = splineTs[0];
					}
					else if (splineDistances[1] < splineDistances[0] && splineDistances[1] < splineDistances[2]) {
						result = splinePositions[1];
						warmUpTime = splineTs[1];
					}
					else {
						result = splinePositions[2];
						warmUpTime = splineTs[2];
					}
					if(lastSplineTimeWarmUp > 0)
					{
						// The step is recorded only when a warm-up was passed in; it biases the
						// window of the next call.
						lastDeltaSplineStep = warmUpTime - lastSplineTimeWarmUp;
					}
					return result;
				}
				
				// j is the position which is most "wrong" compared to the required accuracy
				int j = (splineDistances[0] > splineDistances[2]) ? 0 : 2;
				// set the worse distance position to be the middle position
				splineTs[j] = splineTs[1];
				splinePositions[j] = splinePositions[1];
				splineDistances[j] = splineDistances[1];
			}
			
			// we should never get here, the loop above "while (splineTs[2] - splineTs[0] > 0.000001f)" should always return first
			Debug.LogWarning("No Solution Found for Spline position!\nSplineStart=" + splineStart + ",\nSplineEnd=" + splineEnd);
			return nodes[GetNearestNodeIndex(point, 0)].pos;
		}
		
		public float DecrementAlongMetres(float startT, float distance) {
			// This is a fixed rate of 0.01 t per metre, not the measured arc length.
			return WrapT(startT - (distance * 0.01f));
		}

		/// <summary>
		/// Calculates the auto tangents for a given node
		/// </summary>
		/// <param name="node">The node to calculate the tangents for</param>
		public void CalculateAutoTangents(Node node) {
			int nodeIndex = nodes.IndexOf(node);
			int prevNodeIndex = GetPrevNodeIndex(nodeIndex);
			int nextNodeIndex = GetNextNodeIndex(nodeIndex);
			
			Node prevNode = nodes[prevNodeIndex];
			Node nextNode = nodes[nextNodeIndex];
			
			Vector3 tangentDir = (nextNode.pos - prevNode.pos).normalized;
			float prevTangentMag = Vector3.Distance(prevNode.pos, node.pos);
			float nextTangentMag = Vector3.Distance(node.pos, nextNode.pos);
			
			// Set the in/out tangents by using a fixed fraction of 
			// the tangent direction times their length
			node.inTangent = -tangentDir * prevTangentMag / 3;
			node.outTangent = tangentDir * nextTangentMag / 3;
		}

		public void DebugRender() {
			const float increament = 0.05f;
			
			for (float t = 0; t < MaxT; t += increament) {
				var fromTrans = Interpolate(t);
				
				float nextT = t + increament;
				if (nextT > MaxT) {
					// The final step wraps to t = 0 so the drawn loop closes.
					nextT = 0;
				}
				var toTrans = Interpolate(nextT);
				
				Gizmos.color = Color.red;
				Gizmos.DrawLine(fromTrans.pos, toTrans.pos);
			}
			
		}

	}

}
