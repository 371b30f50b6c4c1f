/*
 * A MonoBehaviour placed along the centre spline, whose TrackItemInfo holds its track-space
 * position: x is the lateral offset, y is the height and z is the spline time.
 * UpdateSnappedPosition turns that position into a world transform and records where it placed the
 * item, so IsSnapped turns false once the transform has been moved elsewhere. Environment
 * overrides retint the shared materials of child renderers, but only during play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrameRel.RaceTrack
{
	/// <summary>
	/// A functional track item which can be placed along the track
	/// </summary>
	[SelectionBase]
	public class TrackItem : MonoBehaviour
	{
		public TrackItemInfo itemInfo;

		public Vector3 snappedWorldSpacePosition; // this is how we detect when the user has touched the transform of the item
		private bool isSnapped = false;

		public bool roundItem = false;
		public bool alignWithGround = false;

		public float collisionRadius = 2.0f;
		public float terrainCutRadius = 4.0f;

		public List<EnvironmentOverride> environmentOverrides;

		protected virtual void Awake()
		{
			// Links the info back to this component only when no instance is set yet.
			if (itemInfo.TrackItem == null) itemInfo.TrackItem = this;
		}

		public void SnapTrackSpacePosition(Vector3 trackSpacePos)
		{
			isSnapped = true;
			itemInfo.trackSpacePosition = trackSpacePos;
		}

		/// <summary>
		/// The nearest spline time picks the spline frame, and that frame's GetSplineSpacePosition
		/// of the point becomes the stored track-space position.
		/// </summary>
		public void SnapTrackSpacePosition(Vector3 worldPos, TrackSpline spline)
		{
			// find time
			float time;
			spline.GetNearestPointOnSpline(worldPos, out time);

			// calculate offset
			TrackSpline.Transform closest = spline.Interpolate(time);
			itemInfo.trackSpacePosition = closest.GetSplineSpacePosition(worldPos);

			isSnapped = true;
		}

		public TrackSpline.Transform UpdateSnappedPosition(TrackSpline spline)
		{
			// Interpolates at the stored spline time, shifts along right by x, and lets
			// SnapUnityTransform apply y. The resulting world position becomes the new reference
			// for IsSnapped.
			TrackSpline.Transform pos = spline.Interpolate(itemInfo.SplineTime);
			pos.pos = pos.pos + pos.right * itemInfo.trackSpacePosition.x;
			pos.SnapUnityTransform(transform, 0.0f, itemInfo.trackSpacePosition.y);

			snappedWorldSpacePosition = transform.position;

			return pos;
		}

		public bool IsSnapped()
		{
			// Any movement away from the last snapped position clears the flag, and it stays
			// cleared until the next SnapTrackSpacePosition call.
			if (transform.position != snappedWorldSpacePosition)
			{
				isSnapped = false;
			}
			return isSnapped;
		}

		///<summary>
		///return true if the item is done colliding and should be destroyed
		///</summary>
		public virtual bool OnCollideWithVehicle(ITrackCollidable vehicle)
		{
			// The base item never asks to be destroyed.
			return false;
		}

		[Serializable]
		public class EnvironmentOverride
		{
			public List<string> environmentNames;
			public Texture texture;
			public Color colorTint;
		}

		public void ApplyPerEnvironmentOverrides(string environmentName)
		{
			if (environmentOverrides == null || environmentOverrides.Count == 0 || string.IsNullOrEmpty(environmentName)) return;

			// Editor-time calls do nothing, so the shared materials are changed only while
			// playing.
			if (!Application.isPlaying) return;

			// The first override whose name list contains the environment wins. Changing
			// sharedMaterial affects every renderer that uses those materials.
			EnvironmentOverride over = environmentOverrides.Find(e => e.environmentNames.Contains(environmentName));
			if (over != null)
			{
				Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
				foreach (Renderer renderer in renderers)
				{
					renderer.sharedMaterial.mainTexture = over.texture;
					renderer.sharedMaterial.color = over.colorTint;
				}
			}
		}
	}
}
