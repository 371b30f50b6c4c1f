/*
 * Read-only members placing an object along the track spline and in the world.
 */
using UnityEngine;

namespace BrameRel.RaceTrack
{
	public interface IDynamicTrackObject
	{
		float SplineTime { get; }
		TrackSpline.Transform TrackMarker { get; }
		Vector3 Position { get; }
		Transform Transform { get; }
	}
}
