using UnityEngine;

namespace BrameRel.RaceTrack
{
	/// <summary>
	/// track extrusions are how the track verts and strips are made up. This describes rails, track bulges, etc
	/// They make up the TrackCrossSection
	/// </summary>
	public class TrackExtrusion
	{
		public TrackCrossSection crossSection; // this is a back reference set by TrackCrossSection.

		public bool mirror = false;
		public bool useCollision = false;

		public TrackCrossSection.Vert weldFirst;
		public TrackCrossSection.Vert weldLast;

		/// <summary>
		/// verts which make up this extrusion. The first and last verts can be welded
		/// to weldFirst and weldLast
		/// </summary>
		public TrackCrossSection.Vert[] Verts
		{
			get
			{
				// New Vert objects are built on every call, so the welding below changes only the
				// returned copies, never crossSection.verts.
				TrackCrossSection.Vert[] ret = new TrackCrossSection.Vert[crossSection.verts.Length];

				if (!mirror)
				{
					for (int i = 0; i < ret.Length; i++)
					{
						TrackCrossSection.Vert v = crossSection.verts[i];
						ret[i] = new TrackCrossSection.Vert()
						{
							anchor = v.anchor,
							material = v.material,
							pos = v.pos,
							texV = v.texV,
							texV1 = v.texV1,
						};
					}
				}
				else
				{
					for (int i = 0; i < ret.Length; i++)
					{
						// Reads the verts in reverse and negates x, so the order still runs the
						// same way across the mirrored section.
						TrackCrossSection.Vert v = crossSection.verts[(ret.Length - (i + 1))];
						float texV = v.texV;
						float texV1 = v.texV1;
						// When flipTexVOnMirror is set, texV and texV1 are swapped on mirrored
						// verts.
						if (crossSection.flipTexVOnMirror)
						{
							texV = v.texV1;
							texV1 = v.texV;
						}
						ret[i] = new TrackCrossSection.Vert()
						{
							// use mirrored anchor
							anchor = v.GetMirroredAnchor(),
							// copy material
							material = v.material,
							// mirror pos
							pos = new Vector2(-v.pos.x, v.pos.y),
							// copy texV
							texV = texV,
							texV1 = texV1,
						};
					}
				}

				// Welding is applied after mirroring, so weldFirst replaces the first vert of the
				// mirrored order. It needs at least one vert.
				if (weldFirst != null)
				{
					// weld verts = copy pos and anchor into the beginning and end if required
					TrackCrossSection.Vert v = ret[0];
					v.pos = weldFirst.pos;
					v.anchor = weldFirst.anchor;
				}

				if (weldLast != null)
				{
					TrackCrossSection.Vert v = ret[ret.Length - 1];
					v.pos = weldLast.pos;
					v.anchor = weldLast.anchor;
				}

				return ret;
			}
		}

		/// <summary>
		/// takes two indices for verts in the cross section and corrects them for mirroring if mirroring is enabled
		/// </summary>
		/// <param name="firstVert">First vert.</param>
		/// <param name="lastVert">Last vert.</param>
		public void CorrectVertIndicesForMirror(ref int firstVert, ref int lastVert)
		{
			// For example, with 6 verts, first 1 and last 3 become 5 and 3, then are swapped to 3
			// and 5.
			if (mirror)
			{
				// simply reverse if we are in mirrored mode
				firstVert = crossSection.verts.Length - firstVert;
				lastVert = crossSection.verts.Length - lastVert;
				if (lastVert < firstVert)
				{
					// swap if also reversed
					int temp = lastVert;
					lastVert = firstVert;
					firstVert = temp;
				}
			}
		}
	}
}
