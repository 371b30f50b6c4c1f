/*
 * A hook for wall contact, given a correction, a track point and the wall's material.
 */
using UnityEngine;

namespace BrameRel.RaceTrack
{
	public interface ITrackCollidable
	{
		Transform Transform { get; }
		void OnCollideWithWall(Vector3 correction, Vector3 trackAt, TrackMaterial wallMaterial);
	}
}
