/*
 * Serializable description of which named track pieces form the cross-section: surface, plus
 * kerbs, runoffs, walls and lines on each side. GetAllExtrusionsFromFactory loads each named piece
 * from Resources and returns extrusions in a fixed order: collidable pieces from left runoff to
 * right runoff first, then walls, then lines. Right-hand pieces are mirrored, and each runoff is
 * linked to a weld vertex from its neighbour. GetDefaultCrossSection concatenates the collidable
 * extrusions into one cross-section on a scene object and caches it on the instance.
 * GetLastCollidableExtrusionIndex is shared with mesh building to pick the inner edge.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace BrameRel.RaceTrack
{
	[Serializable]
	public class TrackModelInfo
	{
		/// <summary>
		/// Sentinel meaning no piece; IsValidTrackPiece rejects it just like a null or empty name.
		/// </summary>
		public const string None = "None";
		/// <summary>
		/// Default piece names, each resolved to
		/// TrackPieces/&lt;category&gt;/&lt;name&gt;/&lt;name&gt; under Resources.
		/// </summary>
		private const string DefaultTrackName = "Asphalt 1";
		private const string DefaultKerbName = "Red Line";
		private const string DefaultRunoffName = "Red White Stripes";
		private const string DefaultWallName = "Armco 1";
	
		public float startTime;
	
		public string trackName;
		public string leftKerbName;
		public string rightKerbName;
		public string leftRunoffName;
		public string rightRunoffName;
		public string leftWallName;
		public string rightWallName;
		public string leftLineName;
		public string rightLineName;
	
		/// <summary>
		/// Defaults give a full track with kerbs, runoffs and walls on both sides, and no lines.
		/// </summary>
		public TrackModelInfo()
		{
			startTime = 0;
		
			trackName = DefaultTrackName;
			leftKerbName = DefaultKerbName;
			rightKerbName = DefaultKerbName;
			leftRunoffName = DefaultRunoffName;
			rightRunoffName = DefaultRunoffName;
			leftWallName = DefaultWallName;
			rightWallName = DefaultWallName;
			leftLineName = None;
			rightLineName = None;
		}
		
		/// <summary>
		/// Field-by-field copy; the cached defaultCrossSection is not copied, so a clone builds its
		/// own on first request.
		/// </summary>
		public TrackModelInfo Clone()
		{
			TrackModelInfo clone = new TrackModelInfo();
			clone.startTime = startTime;
			clone.trackName = trackName;
			clone.leftKerbName = leftKerbName;
			clone.rightKerbName = rightKerbName;
			clone.leftRunoffName = leftRunoffName;
			clone.rightRunoffName = rightRunoffName;
			clone.leftWallName = leftWallName;
			clone.rightWallName = rightWallName;
			clone.leftLineName = leftLineName;
			clone.rightLineName = rightLineName;
			return clone;
		}
	
		/// <summary>
		/// ignoreWalls leaves walls out, which GetDefaultCrossSection uses. A name whose asset
		/// fails to load is skipped silently, so the array can be shorter than the set of
		/// configured pieces.
		/// </summary>
		public TrackExtrusion[] GetAllExtrusionsFromFactory(bool ignoreWalls)
		{
			List<TrackExtrusion> returnList = new List<TrackExtrusion>();
	
			TrackExtrusion leftRunoffExtrusion = null;
			TrackExtrusion rightRunoffExtrusion = null;
		
			TrackCrossSection.Vert leftWeld = null;
			TrackCrossSection.Vert rightWeld = null;
		
			// load it with a cross section object
			// LEFT RUNOFF
			if (IsValidTrackPiece(leftRunoffName))
			{
				string leftRunoffCrossSecPath = "TrackPieces/Runoffs/" + leftRunoffName + "/" + leftRunoffName;
				TrackCrossSection leftRunoffCrossSec = Resources.Load<TrackCrossSection>(leftRunoffCrossSecPath);
				if (leftRunoffCrossSec != null)
				{
					leftRunoffExtrusion = new TrackExtrusion{crossSection = leftRunoffCrossSec, mirror = false, useCollision = true};
					returnList.Add(leftRunoffExtrusion);
				}
			}
		
			// LEFT KERB
			if (IsValidTrackPiece(leftKerbName))
			{
				string leftKerbCrossSecPath = "TrackPieces/Kerbs/" + leftKerbName + "/" + leftKerbName;
				TrackCrossSection leftKerbCrossSec = Resources.Load<TrackCrossSection>(leftKerbCrossSecPath);
				if (leftKerbCrossSec != null)
				{
					TrackExtrusion leftKerbExtrusion = new TrackExtrusion{crossSection = leftKerbCrossSec, mirror = false, useCollision = true};
					returnList.Add(leftKerbExtrusion);
				
					// The left weld is the left kerb's first vertex; without a kerb, it falls back
					// to the surface's first vertex below.
					leftWeld = leftKerbExtrusion.Verts[0];
				}
			}
		
			// TRACK SURFACE
			if (IsValidTrackPiece(trackName))
			{
				string trackSurfCrossSecPath = "TrackPieces/Surfaces/" + trackName + "/" + trackName;
				TrackCrossSection trackSurfCrossSec = Resources.Load<TrackCrossSection>(trackSurfCrossSecPath);
				if (trackSurfCrossSec != null)
				{
					TrackExtrusion trackSurfExtrusion = new TrackExtrusion{crossSection = trackSurfCrossSec, mirror = false, useCollision = true};
					returnList.Add(trackSurfExtrusion);

					if (leftWeld == null) leftWeld = trackSurfExtrusion.Verts[0];
					// The surface's last vertex is the right weld unless a right kerb loads, in
					// which case that kerb's last vertex replaces it.
					rightWeld = trackSurfExtrusion.Verts[trackSurfExtrusion.crossSection.verts.Length - 1];
				}
			}
		
			// RIGHT KERB
			if (IsValidTrackPiece(rightKerbName))
			{
				string rightKerbCrossSecPath = "TrackPieces/Kerbs/" + rightKerbName + "/" + rightKerbName;
				TrackCrossSection rightKerbCrossSec = Resources.Load<TrackCrossSection>(rightKerbCrossSecPath);
				if (rightKerbCrossSec != null)
				{
					// mirror = true on every right-hand piece, so one asset serves both sides.
					TrackExtrusion rightKerbExtrusion = new TrackExtrusion{crossSection = rightKerbCrossSec, mirror = true, useCollision = true};
					returnList.Add(rightKerbExtrusion);
				
					rightWeld = rightKerbExtrusion.Verts[rightKerbExtrusion.crossSection.verts.Length - 1];
				}
			}
		
			// RIGHT RUNOFF
			if (IsValidTrackPiece(rightRunoffName))
			{
				string rightRunoffCrossSecPath = "TrackPieces/Runoffs/" + rightRunoffName + "/" + rightRunoffName;
				TrackCrossSection rightRunoffCrossSec = Resources.Load<TrackCrossSection>(rightRunoffCrossSecPath);
				if (rightRunoffCrossSec != null)
				{
					rightRunoffExtrusion = new TrackExtrusion{crossSection = rightRunoffCrossSec, mirror = true, useCollision = true};
					returnList.Add(rightRunoffExtrusion);
				}
			}
				 
			// Walls and lines use useCollision = false and come after all collidable pieces, so
			// the collidable pieces form a contiguous run at the front of the array.
			if (!ignoreWalls)
			{
				// LEFT WALL
				if (IsValidTrackPiece(leftWallName))
				{
					string leftWallCrossSecPath = "TrackPieces/Walls/" + leftWallName + "/" + leftWallName;
					TrackCrossSection leftWallCrossSec = Resources.Load<TrackCrossSection>(leftWallCrossSecPath);
					if (leftWallCrossSec != null)
					{
						returnList.Add(new TrackExtrusion{crossSection = leftWallCrossSec, mirror = false, useCollision = false});
					}
				}
		
				// RIGHT WALL
				if (IsValidTrackPiece(rightWallName))
				{
					string rightWallCrossSecPath = "TrackPieces/Walls/" + rightWallName + "/" + rightWallName;
					TrackCrossSection rightWallCrossSec = Resources.Load<TrackCrossSection>(rightWallCrossSecPath);
					if (rightWallCrossSec != null)
					{
						returnList.Add(new TrackExtrusion{crossSection = rightWallCrossSec, mirror = true, useCollision = false});
					}
				}
			}
		
			// LEFT LINE
			if (IsValidTrackPiece(leftLineName))
			{
				string leftLineCrossSecPath = "TrackPieces/Lines/" + leftLineName + "/" + leftLineName;
				TrackCrossSection leftLineCrossSec = Resources.Load<TrackCrossSection>(leftLineCrossSecPath);
				if (leftLineCrossSec != null)
				{
					returnList.Add(new TrackExtrusion{crossSection = leftLineCrossSec, mirror = false, useCollision = false});
				}
			}
		
			// RIGHT LINE
			if (IsValidTrackPiece(rightLineName))
			{
				string rightLineCrossSecPath = "TrackPieces/Lines/" + rightLineName + "/" + rightLineName;
				TrackCrossSection rightLineCrossSec = Resources.Load<TrackCrossSection>(rightLineCrossSecPath);
				if (rightLineCrossSec != null)
				{
					returnList.Add(new TrackExtrusion{crossSection = rightLineCrossSec, mirror = true, useCollision = false});
				}
			}
				
			// Welds are assigned only after every piece is loaded: the left runoff's last vertex
			// joins leftWeld, and the right runoff's first vertex joins rightWeld.
			if (leftRunoffExtrusion != null && leftWeld != null)
			{
				leftRunoffExtrusion.weldLast = leftWeld;
			}
			
			if (rightRunoffExtrusion != null && rightWeld != null)
			{
				rightRunoffExtrusion.weldFirst = rightWeld;
			}
		
			return returnList.ToArray();
		}
		
		private bool IsValidTrackPiece(string resourceName)
		{
			return !string.IsNullOrEmpty(resourceName) && resourceName != TrackModelInfo.None;
		}
		
		// builds a single cross section from all collidable extrusions (walls excluded),
		// joining them so that edges stay continuous across the whole track width.
		private TrackCrossSection defaultCrossSection;
		/// <summary>
		/// On first call, any scene object already named DefaultCrossSection is destroyed, then a
		/// new one is created and its component is cached. Later calls return the cache without
		/// rebuilding, even if piece names have changed.
		/// </summary>
		public TrackCrossSection GetDefaultCrossSection()
		{
			if (defaultCrossSection == null)
			{
				GameObject alreadyGot = GameObject.Find("DefaultCrossSection");
				if (alreadyGot != null)
				{
					UnityEngine.Object.DestroyImmediate(alreadyGot);
				}
	
				GameObject crossSectionObject = new GameObject("DefaultCrossSection", typeof(TrackCrossSection));
				TrackCrossSection returnCrossSection = crossSectionObject.GetComponent<TrackCrossSection>();
				
				TrackExtrusion[] extrusions = GetAllExtrusionsFromFactory(true);
				List<TrackCrossSection.Vert> verts = new List<TrackCrossSection.Vert>();
				
				int lastCollidableIdx = GetLastCollidableExtrusionIndex(extrusions);
				for (int i = 0; i < extrusions.Length; i++)
				{
					TrackExtrusion extrusion = extrusions[i];
					if (!extrusion.useCollision) continue;
					
					TrackCrossSection.Vert[] subVerts = extrusion.Verts;

					// this section is designed to ensure continious walls.
					int subVertsLengthToUse = i != lastCollidableIdx ? subVerts.Length - 1 : subVerts.Length;
					for (int k = 0; k < subVertsLengthToUse; k++)
					{
						verts.Add(subVerts[k]);
					}
				}
				returnCrossSection.verts = verts.ToArray();
				
				defaultCrossSection = returnCrossSection;
			}
			return defaultCrossSection;
		}
		
		/// <summary>
		/// Loads the wall asset on every call and returns its material 0, or null when no right
		/// wall is set or the asset does not load.
		/// </summary>
		public TrackMaterial GetRightWallMaterial()
		{
			if (IsValidTrackPiece(rightWallName))
			{
				string rightWallCrossSecPath = "TrackPieces/Walls/" + rightWallName + "/" + rightWallName;
				TrackCrossSection rightWallCrossSec = Resources.Load<TrackCrossSection>(rightWallCrossSecPath);
				if (rightWallCrossSec != null)
				{
					return rightWallCrossSec.GetMaterial(0);
				}
			}
			return null;
		}
		
		/// <summary>
		/// Same as the right-wall lookup, but for leftWallName.
		/// </summary>
		public TrackMaterial GetLeftWallMaterial()
		{
			if (IsValidTrackPiece(leftWallName))
			{
				string leftWallCrossSecPath = "TrackPieces/Walls/" + leftWallName + "/" + leftWallName;
				TrackCrossSection leftWallCrossSec = Resources.Load<TrackCrossSection>(leftWallCrossSecPath);
				if (leftWallCrossSec != null)
				{
					return leftWallCrossSec.GetMaterial(0);
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns the highest index whose useCollision is true, or 0 when the array is empty or
		/// has no collidable entry; with all five collidable pieces present, this is 4.
		/// </summary>
		public static int GetLastCollidableExtrusionIndex(TrackExtrusion[] extrusions)
		{
			int lastCollidableIdx = 0;
			for (int i = 0; i < extrusions.Length; i++)
			{
				TrackExtrusion extrusion = extrusions[i];
				if (!extrusion.useCollision) continue;
				lastCollidableIdx = i;
			}
			return lastCollidableIdx;
		}
	}
}
