/*
 * Stores track item data per spline segment as TrackItemSet arrays of ItemBucket. There is one set
 * on this component and, when Round is assigned, a second set held by that container. Instances
 * from both sets live under one "TrackItems" child. OnTrackUpdated sizes each set to the spline
 * node count and regenerates dirty segments, or all of them on refresh. OnGenerateMesh rebuilds
 * every item. Removal, range queries and reversal act on both sets, and segment lookups expect an
 * item to sit in the bucket at the floor of its spline time.
 */
using System.Collections.Generic;
using UnityEngine;
using BrameRel.Environment;
using System;
using System.Diagnostics;

namespace BrameRel.RaceTrack
{
	[RequireComponent(typeof(RaceTrack))]
	public class TrackItemManager : MonoBehaviour, ITrackEditorUpdatable
	{
		const string itemsParentObjectName = "TrackItems";

		[Serializable]
		public class ItemBucket
		{
			public List<TrackItemInfo> trackItems;

			public ItemBucket()
			{
				trackItems = new List<TrackItemInfo>();
			}

			/// <summary>
			/// The list is new, but each TrackItemInfo.Clone shares its scene instance with the
			/// original.
			/// </summary>
			public ItemBucket Clone()
			{
				var ret = new ItemBucket();
				ret.trackItems = new List<TrackItemInfo>();

				// go through and clone all items
				foreach (var item in trackItems)
				{
					ret.trackItems.Add(item.Clone());
				}

				return ret;
			}

			public List<TrackItemInfo> GetItems(TrackItemInfo.CollisionType collisionType)
			{
				List<TrackItemInfo> ret = new List<TrackItemInfo>();

				foreach (var item in trackItems)
				{
					if (item.collision == collisionType)
					{
						ret.Add(item);
					}
				}

				return ret;
			}

			/// <summary>
			/// The Contains check lets removing an absent item do nothing; only the first
			/// occurrence is removed.
			/// </summary>
			public void RemoveItem(TrackItemInfo item)
			{
				if (trackItems.Contains(item))
				{
					trackItems.Remove(item);
				}
			}
		}

		[Serializable]
		public class TrackItemSet
		{
			[SerializeField]
			/// <summary>
			/// track item buckets for each segment of the track
			/// </summary>
			public ItemBucket[] trackItems;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			string _environmentName;
			public string EnvironmentName { get { return _environmentName; } set { _environmentName = value; } }

			/// <summary>
			/// Every bucket starts null. Only growth in ResizeTrackItemArray fills new slots with
			/// empty buckets, and every loop over the array checks for null.
			/// </summary>
			public TrackItemSet(int length)
			{
				trackItems = new ItemBucket[length];
			}

			public TrackItemSet Clone()
			{
				TrackItemSet ret = new TrackItemSet(trackItems.Length);
				ret.EnvironmentName = EnvironmentName;
				for (int i = 0; i < trackItems.Length; i++)
				{
					ret.trackItems[i] = trackItems[i] != null ? trackItems[i].Clone() : null;
				}
				return ret;
			}

			public int Length
			{
				get
				{
					return trackItems != null ? trackItems.Length : 0;
				}
			}

			/// <summary>
			/// A zero-length set also counts as empty, so the manager replaces it with a fresh set
			/// sized to the node count.
			/// </summary>
			public static bool IsNullOrEmpty(TrackItemSet itemSet)
			{
				return itemSet == null || itemSet.trackItems == null || itemSet.Length == 0;
			}

			public void RemoveItem(TrackItemInfo item)
			{
				foreach (var bucket in trackItems)
				{
					if (bucket != null)
					{
						bucket.RemoveItem(item);
					}
				}
			}

			/// <summary>
			/// Growing appends empty buckets. Each shrinking pass destroys the scene instances of
			/// the items in the last bucket, then removes one entry equal to that bucket from the
			/// list.
			/// </summary>
			public void ResizeTrackItemArray(int desiredSize)
			{
				if (trackItems.Length == desiredSize) return;

				var trackItemsList = new List<ItemBucket>(trackItems);
				while (trackItemsList.Count < desiredSize)
				{
					trackItemsList.Add(new ItemBucket());
				}
				while (trackItemsList.Count > desiredSize)
				{
					var bucket = trackItemsList[trackItemsList.Count - 1];
					if (bucket != null)
					{
						foreach (var itemInfo in bucket.trackItems)
						{
							if (itemInfo.TrackItem != null)
							{
								DestroyImmediate(itemInfo.TrackItem.gameObject);
							}
						}
					}
					trackItemsList.Remove(bucket);
				}

				trackItems = trackItemsList.ToArray();
			}

			/// <summary>
			/// Instantiates every item without destroying old instances, so the caller passes a
			/// freshly rebuilt parent.
			/// </summary>
			public void GenerateAllTrackItems(TrackSpline spline, Transform parent)
			{
				foreach (var bucket in trackItems)
				{
					// generate the meshes
					if (bucket != null)
					{
						foreach (var itemData in bucket.trackItems)
						{
							itemData.GenerateTrackItem(spline, parent, EnvironmentName);
						}
					}
				}
			}

			/// <summary>
			/// Reverses the track, fixing the track item positions in the array and in space too.
			/// </summary>
			public void ReverseTrack(float splineMaxT)
			{
				// Each position keeps y, negates x and becomes splineMaxT minus its time. The
				// bucket order is reversed by inserting at the front. With 10 buckets and
				// splineMaxT 10, an item at (2, 0, 3.5) moves to (-2, 0, 6.5), and its bucket
				// moves from index 3 to index 6, which matches floor(6.5).
				var newRoundTrackItemsList = new List<ItemBucket>();

				foreach (var bucket in trackItems)
				{
					if (bucket != null)
					{
						foreach (var trackItem in bucket.trackItems)
						{
							var vect = trackItem.trackSpacePosition;
							trackItem.trackSpacePosition = new Vector3(-vect.x, vect.y, splineMaxT - vect.z);
						}
					}

					newRoundTrackItemsList.Insert(0, bucket);
				}

				trackItems = newRoundTrackItemsList.ToArray();
			}

			public void OnTrackUpdated(bool refresh, List<int> dirtySegmentIndices, TrackSpline spline, Transform parent)
			{
				// Resizing comes first, so every index below matches a spline node.
				if (trackItems.Length != spline.nodes.Count)
				{
					ResizeTrackItemArray(spline.nodes.Count);
				}

				for (int i = 0; i < trackItems.Length; i++)
				{
					// On refresh every segment is regenerated; otherwise only listed indices are.
					// Each item's old instance is destroyed before its new one is made.
					if (!refresh && !dirtySegmentIndices.Contains(i)) continue;

					if (trackItems[i] != null)
					{
						foreach (var item in trackItems[i].trackItems)
						{
							if (item.TrackItem != null)
							{
								DestroyImmediate(item.TrackItem.gameObject);
							}
							item.GenerateTrackItem(spline, parent, EnvironmentName);
						}
					}
				}
			}
		}

		RaceTrack raceTrack;

		public TrackItemSet trackItems;

		/// <summary>
		/// Reads through Round, so every caller checks Round for null first.
		/// </summary>
		public TrackItemSet RoundItems { get { return Round.TrackItems; } set { Round.TrackItems = value; } }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		ITrackItemSetContainer _round;
		public ITrackItemSetContainer Round { get { return _round; } set { _round = value; } }

		protected void Start()
		{
		}

		public void OnTrackUpdated(bool refresh, List<int> dirtySegmentIndices, BrameRel.Environment.Environment environment)
		{
			raceTrack = GetComponent<RaceTrack>();
			TrackSpline spline = raceTrack.centreSpline;

			// On refresh the old "TrackItems" child and every instance under it are destroyed,
			// which is why the set updates below regenerate every segment.
			Transform group = EnsureGroupParent(raceTrack.transform, refresh);

			// A missing or empty set is replaced with one bucket slot per spline node.
			if (TrackItemSet.IsNullOrEmpty(trackItems))
			{
				trackItems = new TrackItemSet(spline.nodes.Count);
			}

			trackItems.OnTrackUpdated(refresh, dirtySegmentIndices, spline, group);

			if (Round != null)
			{
				if (TrackItemSet.IsNullOrEmpty(RoundItems))
				{
					RoundItems = new TrackItemSet(spline.nodes.Count);
				}

				RoundItems.OnTrackUpdated(refresh, dirtySegmentIndices, spline, group);
			}
		}

		public void OnGenerateMesh(BrameRel.Environment.Environment environment)
		{
			raceTrack = GetComponent<RaceTrack>();
			TrackSpline spline = raceTrack.centreSpline;

			Transform group = EnsureGroupParent(raceTrack.transform, true /* remove existing track mesh */);

			if (!TrackItemSet.IsNullOrEmpty(trackItems))
			{
				trackItems.GenerateAllTrackItems(spline, group);
			}

			if (Round != null && !TrackItemSet.IsNullOrEmpty(RoundItems))
			{
				RoundItems.GenerateAllTrackItems(spline, group);
			}
		}

		/// <summary>
		/// Destroys the instance, then removes its info from the bucket at the floor of its spline
		/// time; a time of 4.7 uses bucket 4. The round set is touched only when that index is
		/// inside its array.
		/// </summary>
		public void RemoveItem(TrackItem item)
		{
			DestroyImmediate(item.gameObject);
			int segment = Mathf.FloorToInt(item.itemInfo.SplineTime);

			trackItems.trackItems[segment].RemoveItem(item.itemInfo);
			if (Round != null && !TrackItemSet.IsNullOrEmpty(RoundItems))
			{
				if (segment < RoundItems.trackItems.Length)
				{
					RoundItems.trackItems[segment].RemoveItem(item.itemInfo);
				}
			}
		}

		/// <summary>
		/// Searches every bucket of both sets, so it also finds info stored in a bucket that does
		/// not match its spline time.
		/// </summary>
		public void RemoveItemFromAll(TrackItem item)
		{
			DestroyImmediate(item.gameObject);
			trackItems.RemoveItem(item.itemInfo);
			if (Round != null && !TrackItemSet.IsNullOrEmpty(RoundItems))
			{
				RoundItems.RemoveItem(item.itemInfo);
			}
		}

		/// <summary>
		/// Ensures the mesh exists.
		/// </summary>
		public static Transform EnsureGroupParent(Transform trackParent, bool refresh)
		{
			// With refresh, any existing group and all instances under it are destroyed and a new
			// empty child is made; otherwise the existing group is reused.
			Transform g = trackParent.FindChild(itemsParentObjectName);

			if (refresh && g != null)
			{
				// delete existing mesh
				DestroyImmediate(g.gameObject);
				g = null;
			}

			if (g == null)
			{
				// new mesh
				g = new GameObject(itemsParentObjectName).transform;
				g.transform.parent = trackParent;
			}

			g.gameObject.layer = trackParent.gameObject.layer;

			return g;
		}

		/// <summary>
		/// Scans the whole segments that the range touches, then keeps items strictly inside it
		/// that have a scene instance. For minT 2.3 and maxT 4.1 it scans segments 2 to 4 and drops
		/// items at exactly 2.3 or 4.1.
		/// </summary>
		public TrackItem[] GetAllItemsInRange(float minT, float maxT, TrackItemInfo.CollisionType collisionType)
		{
			List<TrackItemInfo> items = new List<TrackItemInfo>();
			List<TrackItem> trackItemObjects = new List<TrackItem>();

			int minSegment = Mathf.FloorToInt(minT);
			int maxSegment = Mathf.CeilToInt(maxT);

			for (int i = minSegment; i < maxSegment; i++)
			{
				if (trackItems != null && i < trackItems.Length && trackItems.trackItems[i] != null)
				{
					items.AddRange(trackItems.trackItems[i].GetItems(collisionType));
				}
			}

			if (Round != null && !TrackItemSet.IsNullOrEmpty(RoundItems))
			{
				for (int i = minSegment; i < maxSegment; i++)
				{
					if (RoundItems.trackItems != null && i < RoundItems.trackItems.Length && RoundItems.trackItems[i] != null)
					{
						items.AddRange(RoundItems.trackItems[i].GetItems(collisionType));
					}
				}
			}

			foreach (TrackItemInfo item in items)
			{
				if (item.SplineTime > minT && item.SplineTime < maxT)
				{
					if (item.TrackItem != null)
					{
						trackItemObjects.Add(item.TrackItem);
					}
				}
			}

			return trackItemObjects.ToArray();
		}

		/// <summary>
		/// Only the generated instances are deleted; the item data in both sets stays, and
		/// OnGenerateMesh can rebuild the instances from it.
		/// </summary>
		public void OnPrepareForSave()
		{
			Transform t = transform.FindChild(itemsParentObjectName);
			if (t != null)
			{
				DestroyImmediate(t.gameObject);
			}
		}

		/// <summary>
		/// Reverses the main set, then the round set when Round is assigned and its set is not
		/// empty.
		/// </summary>
		public void ReverseTrack(float splineMaxT)
		{
			trackItems.ReverseTrack(splineMaxT);
			if (Round != null && !TrackItemSet.IsNullOrEmpty(RoundItems))
			{
				RoundItems.ReverseTrack(splineMaxT);
			}
		}
	}
}
