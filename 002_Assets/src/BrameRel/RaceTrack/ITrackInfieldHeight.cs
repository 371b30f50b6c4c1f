/*
 * Gives, for a world position, the track infield's height as a point and its UV.
 */
using UnityEngine;

namespace BrameRel.RaceTrack
{
	public interface ITrackInfieldHeight
	{
		Vector3 GetInfieldHeightAtWorldPos(Vector3 worldPos);
		Vector2 GetInfieldUVAtWorldPos(Vector3 worldPos);
	}
}
