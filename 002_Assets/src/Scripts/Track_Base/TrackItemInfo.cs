/*
 * Serializable record of a placed item: its template name, loaded from the Resources folder
 * "TrackItems", its collision type and a track-space position whose z is the spline time.
 * GenerateTrackItem instantiates the template under a parent, snaps it to the spline, and links
 * the item and this info to each other. It then applies environment overrides, faces the item
 * along the flattened spline direction, and copies the parent's layer.
 */
using System;
using UnityEngine;
using System.Diagnostics;

namespace BrameRel.RaceTrack
{
	// the serializable track item info structure
	[Serializable]
	public class TrackItemInfo
	{
		public const string placeableItemsFolder = "TrackItems";

		public enum CollisionType
		{
			None = 0,
			CollideWithPlayer = 1,
			CollideWithAll = 2,
			/// <summary>
			/// Evaluates to 3, the number of collision types above it.
			/// </summary>
			Count
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		TrackItem _trackItem;
		/// <summary>
		/// The backing field is private and has no SerializeField attribute, so Unity's serializer
		/// does not keep the live instance.
		/// </summary>
		public TrackItem TrackItem { get { return _trackItem; } set { _trackItem = value; } }

		public CollisionType collision = CollisionType.None;

		public string templateName;

		/// <summary>
		/// The manager uses the integer part of this value as the item's segment bucket.
		/// </summary>
		public float SplineTime { get { return trackSpacePosition.z; } }
		public Vector3 trackSpacePosition;

		public TrackItemInfo Clone()
		{
			TrackItemInfo ret = new TrackItemInfo();
			ret.templateName = templateName;
			ret.collision = collision;
			ret.trackSpacePosition = trackSpacePosition;
			// The clone shares the same scene instance rather than creating a new one.
			ret.TrackItem = TrackItem; // reference still
			return ret;
		}

		public TrackItem GenerateTrackItem(TrackSpline spline, Transform parent, string environmentName)
		{
			GameObject prefab = GetItemTemplate(templateName);
			// A missing template yields null, and nothing is instantiated.
			if (prefab == null) return null;

			// instantiate
			GameObject item = UnityEngine.Object.Instantiate(prefab);
			item.transform.parent = parent;
			TrackItem = item.EnsureComponent<TrackItem>();
			TrackItem.name = prefab.name;

			// snap platform to track
			TrackItem.SnapTrackSpacePosition(trackSpacePosition);

			// position
			TrackSpline.Transform pos = TrackItem.UpdateSnappedPosition(spline);

			// orientation
			TrackItem.itemInfo = this;

			TrackItem.ApplyPerEnvironmentOverrides(environmentName);

			// default rotation matches track at z = 0
			Vector3 towardsCentre = new Vector3(pos.at.x, 0, pos.at.z).normalized;

			// left 1 and right -1
			if (TrackItem.itemInfo.trackSpacePosition.x > 0f)
			{
				// The heading is the spline direction with y removed. For a positive x offset it
				// is reversed, so an item at x = 3 faces against the track direction.
				towardsCentre = -towardsCentre;
			}

			item.transform.forward = towardsCentre;

			// Ground-aligned items take the spline's up and forward instead, which replaces the
			// heading set above.
			if (TrackItem.alignWithGround)
			{
				item.transform.up = pos.up;
				item.transform.forward = pos.at;
			}

			item.SetLayer(parent.gameObject.layer);

			return TrackItem;
		}

		public static GameObject GetItemTemplate(string templateName)
		{
			GameObject ret = Resources.Load(placeableItemsFolder + "/" + templateName) as GameObject;

			if (ret == null)
			{
				UnityEngine.Debug.LogWarning("Track Item template \"" + templateName + "\" not found in " + placeableItemsFolder);
				return null;
			}

			// The loaded prefab's own info is given the name it was loaded by.
			TrackItemInfo itemInfo = ret.GetComponent<TrackItem>().itemInfo;
			if (itemInfo.templateName != templateName)
			{
				itemInfo.templateName = templateName;
			}

			return ret;
		}
	}
}
