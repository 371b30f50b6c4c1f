using UnityEngine;
using System.Collections.Generic;
using System;

namespace BrameRel.RaceTrack
{
    public class TrackCrossSection : MonoBehaviour
    {
        /// <summary>
        /// A cross section is a cross section of the track mesh at a certain position along the centre spline.
        /// Look at the example component to get a feel for what parts of the road mesh cross-section correspond to.
        /// Used as the basis for meshes that are trivially skinned along the centre spline to
        /// deform automatically around corners at points specified in the inspector.
        /// </summary>

        // Verts go from left to right
        public Vert[] verts;
        public bool castShadows = false;
        public bool receiveShadows = true;
        public bool flipTexVOnMirror = true; // Useful for e.g. inside curbs to stop texture pattern repetition.

        /// <summary>
        /// Values 0 to 4 index the anchorPoints array in GetVertWorldPos, so the order must match
        /// it. Count is not a usable anchor.
        /// </summary>
        public enum Anchor
        {
            Centre = 0,
            LeftWall,
            RightWall,
            LeftKerb,
            RightKerb,

            Count
        }

        [Serializable]
        public class Vert
        {
            public Vector2 pos;
            public float texV;
            public float texV1;
            public Anchor anchor;

            public TrackMaterial material;

            /// <summary>
            /// Get the mirrored anchor id. Useful for e.g. left kerb vs right kerb, left wall vs right wall.
            /// </summary>
            /// <returns></returns>
            public Anchor GetMirroredAnchor()
            {
                switch(anchor)
                {
                    // Centre and any unlisted value map to Centre.
                    default:
                        return Anchor.Centre;
                    case Anchor.LeftWall:
                        return Anchor.RightWall;
                    case Anchor.RightWall:
                        return Anchor.LeftWall;
                    case Anchor.LeftKerb:
                        return Anchor.RightKerb;
                    case Anchor.RightKerb:
                        return Anchor.LeftKerb;
                    case Anchor.Count:
                        return Anchor.Count;
                }
            }
        }

        public struct TrackMaterialGroup
        {
            public int firstVert;
            public int lastVert;
            public TrackMaterial material;
        }

        /// <summary>
        /// Returns the material to use for a given vert on the track cross section.
        /// </summary>
        /// <param name="vertIndex"></param>
        /// <returns></returns>
        public TrackMaterial GetMaterial(int vertIndex)
        {
            return verts[vertIndex].material;
        }

        public static Vector3 GetVertWorldPos(Vert vert, TrackSpline.Transform trackTransform)
        {
            float[] anchorPoints = new float[] { 0f, trackTransform.LeftWall, trackTransform.RightWall, trackTransform.LeftKerb, trackTransform.RightKerb};

            // pos.x is an offset along right from the anchor, and pos.y is an offset along up.
            Vector3 anchorPoint = trackTransform.pos + trackTransform.right * anchorPoints[(int)vert.anchor];
            return anchorPoint + trackTransform.right * vert.pos.x + trackTransform.up * vert.pos.y;
        }

        /// <summary>
        /// Uses the identity frame: world axes, origin at zero, and scale 1.
        /// </summary>
        public static void SetVertPos(Vert vert, Vector3 vertWorldPos, float leftWall, float rightWall)
        {
            SetVertPos(vert, vertWorldPos, Vector3.right, Vector3.up, Vector3.forward, Vector3.zero, 1f, 1f, leftWall, rightWall);
        }

        public static void SetVertPos(Vert vert, Vector3 vertWorldPos, Vector3 trackRight, Vector3 trackUp, Vector3 trackAt, Vector3 trackPos, float leftScale, float rightScale, float leftWall, float rightWall)
        {
            Vector3 vLW = trackPos + trackRight * (leftWall * leftScale);
            Vector3 vRW = trackPos + trackRight * (rightWall * rightScale);
            
            Vector3 anchorPoint = trackPos;
            // Only the wall anchors are handled here. Kerb and Centre verts are measured from
            // trackPos.
            if(vert.anchor == Anchor.LeftWall) { anchorPoint = vLW; }
            if(vert.anchor == Anchor.RightWall) { anchorPoint = vRW;  }

            vert.pos = new Vector2(Vector3.Dot(vertWorldPos - anchorPoint, trackRight), Vector3.Dot(vertWorldPos - anchorPoint, trackUp));
        }
        
        /// <summary>
        /// Splits up the cross-section into groups of verts which share a material.
        /// </summary>
        /// <returns></returns>
        public TrackMaterialGroup[] GetMaterialGroups()
        {
            List<TrackMaterialGroup> groups = new List<TrackMaterialGroup>();

            int currentFirstVert = 0;
            int n = 0;
            TrackMaterial currentMaterial = null;
            
            while (n < verts.Length - 1)
            {
                currentMaterial = verts[currentFirstVert].material;

                n = currentFirstVert;
                while (verts[n].material == currentMaterial && n < (verts.Length - 1))
                {
                    n++;
                }

                groups.Add(new TrackMaterialGroup() { firstVert = currentFirstVert, lastVert = n + 1, material = currentMaterial });
                currentFirstVert = n;
            }

            return groups.ToArray();
        }
    }
}
