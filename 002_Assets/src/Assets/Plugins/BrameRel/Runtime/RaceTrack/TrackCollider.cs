/*
 * Keeps a vehicle inside the track and describes the surface beneath it, measuring from the
 * vehicle's current track marker. Each Update tests the object's position against inward-facing
 * planes at both walls. On contact it passes the push-out vector, track direction and wall
 * material to the ITrackCollidable found in Start. KeepWithinTrackRails applies the same test at
 * the kerbs. GenerateGroundPlane fits a plane to the track cross-section under a position, and the
 * instance wrapper keeps the plane, surface and verts that OnDrawGizmos draws.
 */
using UnityEngine;

namespace BrameRel.RaceTrack
{
    /// <summary>
    /// Attached to any vehicle that interacts with the race track world.
    /// One day it may want to be compartmentalised more.
    /// Vehicles can override this for more precise control over the behaviour.
    /// </summary>
    public class TrackCollider : MonoBehaviour
    {
        /// <summary>
        /// Found on this GameObject in Start; trackObject supplies the TrackMarker every query here
        /// reads.
        /// </summary>
        IDynamicTrackObject trackObject;
        ITrackCollidable vehicle;

        /// <summary>
        /// Full width; collision uses half of it (0.7 by default) as the radius.
        /// </summary>
        public float vehicleWidth = 1.4f;
        
        /// <summary>
        /// Added to the left wall offset and subtracted from the right one when the wall planes are
        /// built.
        /// </summary>
        public float wallThickness = 0f; // Useful for offsetting the track wall in/out of the wall (grip application, etc.)

        public Plane groundPlane;
        public TrackSurface trackSurface;
        
        Vector3[] worldSpaceVerts;


        /** UNITY EVENTS **/
        void Awake()
        {
            trackSurface = TrackSurface.GetDefault();
        }

        void Start()
        {
            vehicle = gameObject.GetInterface<ITrackCollidable>();
            trackObject = gameObject.GetInterface<IDynamicTrackObject>();
        }

        void Update()
        {
            Vector3 correction;
            Vector3 at;
            TrackMaterial wallMat;
            bool hitWall = CollideAgainstTrackWalls(out correction, out at, out wallMat);

            if (hitWall && (vehicle != null))
            {
                vehicle.OnCollideWithWall(correction, at, wallMat);
            }
        }
        /** END UNITY EVENTS **/

        public bool CollideAgainstTrackWalls(out Vector3 correction, out Vector3 trackAt, out TrackMaterial wallMaterial)
        {   
            TrackSpline.Transform trackMarker = trackObject.TrackMarker;
            trackAt = trackMarker.at;

            // The left plane's normal is right and the right plane's is -right, so both face the
            // centre and a positive distance means the track side.
            Plane leftWallPlane = new Plane(trackMarker.right, trackMarker.pos + trackMarker.right * (trackMarker.LeftWall + wallThickness));
            Plane rightWallPlane = new Plane(-trackMarker.right, trackMarker.pos + trackMarker.right * (trackMarker.RightWall - wallThickness));

            // When the left wall reports contact the right wall is not tested, so at most one
            // correction is returned per call.
            if (ResolveCollisionAgainstWallPlane(leftWallPlane, out correction))
            {
                wallMaterial = RaceTrack.Instance.GetDefaultModelInfo().GetLeftWallMaterial();
                return true;
            }
            if (ResolveCollisionAgainstWallPlane(rightWallPlane, out correction))
            {
                wallMaterial = RaceTrack.Instance.GetDefaultModelInfo().GetRightWallMaterial();
                return true;
            }
            wallMaterial = null;
            return false;
        }

        public bool KeepWithinTrackRails(float kerbMargin, out Vector3 correction, out Vector3 trackAt)
        {
            TrackSpline.Transform trackMarker = trackObject.TrackMarker;
            trackAt = trackMarker.at;

            // Same test as the walls, but at the kerbs shifted by kerbMargin, and no material is
            // reported.
            Plane leftRailPlane = new Plane(trackMarker.right, trackMarker.pos + trackMarker.right * (trackMarker.LeftKerb + kerbMargin));
            Plane rightRailPlane = new Plane(-trackMarker.right, trackMarker.pos + trackMarker.right * (trackMarker.RightKerb - kerbMargin));

            if (ResolveCollisionAgainstWallPlane(leftRailPlane, out correction))
            {
                return true;
            }
            if (ResolveCollisionAgainstWallPlane(rightRailPlane, out correction))
            {
                return true;
            }

            return false;
        }

        // Returns correction with total correction of collision against wall plane. The plane must normal facing inwards.
        bool ResolveCollisionAgainstWallPlane(Plane plane, out Vector3 correction)
        {
            // Contact means the signed distance to the plane is at most the radius, and the
            // correction is the remaining overlap along the normal. Example: radius 0.7 at
            // distance 0.3 pushes 0.4; a position 0.5 past the plane (distance -0.5) pushes 1.2;
            // exactly 0.7 is contact with zero push.
            float vehicleRadius = vehicleWidth / 2f;

            float dist = plane.GetDistanceToPoint(transform.position);

            if (dist > vehicleRadius)
            {
                correction = Vector3.zero;
                return false;
            }

            float correctionAmt = vehicleRadius - dist;
            correction = plane.normal * correctionAmt;
            return true;
        }

        /// <summary>
        /// Finds track mesh vertices underneath the current wheel position, based on the current track centre point.
        /// Should only be relied upon once every frame at most - generating ground lanes is expensive!
        /// </summary>
        public Plane GenerateGroundPlaneForVehicle(Vector3 vehiclePos)
        {
            // Overwrites groundPlane, trackSurface and worldSpaceVerts on this component, so the
            // gizmo and later reads see this call's result.
            TrackCrossSection crossSection = RaceTrack.Instance.GetDefaultCrossSection();
            var trackMarker = trackObject.TrackMarker;
            Vector3 point;
            groundPlane = GenerateGroundPlane(vehiclePos, trackMarker, crossSection, out point, out trackSurface, out worldSpaceVerts);
            return groundPlane;
        }

        /// <summary>
        /// Samples at the marker's own position and discards the surface and verts; StartingGrid
        /// uses it to tilt grid slots.
        /// </summary>
        public static Plane GenerateGroundPlane(TrackSpline.Transform trackMarker, TrackCrossSection crossSection, out Vector3 point)
        {
            Vector3[] worldSpaceVerts;
            TrackSurface matOn;
            return GenerateGroundPlane(trackMarker.pos, trackMarker, crossSection, out point, out matOn, out worldSpaceVerts);
        }

        public static Plane GenerateGroundPlane(Vector3 vehiclePos, TrackSpline.Transform trackMarker, TrackCrossSection crossSection, out Vector3 point, out TrackSurface trackSurface, out Vector3[] worldSpaceVerts)
        {
            // Find the world-space positions of all the cross-section verts.
            worldSpaceVerts = new Vector3[crossSection.verts.Length];
            for (int i = 0; i < crossSection.verts.Length; i++)
            {
                worldSpaceVerts[i] = TrackCrossSection.GetVertWorldPos(crossSection.verts[i], trackMarker);
            }

            // Compute the nearest segment.
            Vector3 right;
            int border = 0;

            const float offsetFromMidPoint = 0.5f;
            Vector3 aCross;
            int n, p;

            // Two probes 0.5 either side of the position are snapped onto the cross-section
            // polyline. The line between the snapped points gives the slope across the road, and
            // their midpoint c lies on the plane.
            Vector3 a = GetNearestPointOnCrossSection(worldSpaceVerts, border, vehiclePos - trackMarker.right * offsetFromMidPoint, out aCross, out n);
            Vector3 b = GetNearestPointOnCrossSection(worldSpaceVerts, border, vehiclePos + trackMarker.right * offsetFromMidPoint, out aCross, out p);
            Vector3 c = (a + b) / 2f;

            right = (a - b).normalized;
            // a comes from the -right probe, so right here points toward -right, and crossing it
            // with at gives an upward normal. Example: on a flat road with right (1,0,0) and at
            // (0,0,1), right becomes (-1,0,0) and the cross product is (0,1,0).
            Vector3 normal = Vector3.Cross(right, trackMarker.at);
            
            Plane ret = new Plane(normal, c);
            
            // The surface is always a fresh one with drag, wheel-spin damping and friction
            // multipliers of 1.
            trackSurface = new TrackSurface();
            trackSurface.dragMultiplier = 1f;
            trackSurface.wheelSpinDamping = 1f;
            trackSurface.frictionMultiplier = 1f;

            point = c;
            return ret;
        }
        
        /// <summary>
        /// Tests each segment between consecutive verts, skipping indexMargin at both ends, and
        /// keeps the closest projected point. Ties keep the earlier segment because the comparison
        /// is strict. right runs from the winning segment's second vert back to its first, and at
        /// least two verts are needed for any segment to exist.
        /// </summary>
        private static Vector3 GetNearestPointOnCrossSection(Vector3[] worldVerts, int indexMargin, Vector3 point, out Vector3 right, out int segmentIndex)
        {
            Vector3 nearest = Vector3.zero;
            float dist = Mathf.Infinity;
            int nearestIndex = 0;

            for (int p = indexMargin; p < (worldVerts.Length - indexMargin - 1); p++)
            {
                Vector3 vert = worldVerts[p];
                Vector3 vert2 = worldVerts[p + 1];

                Vector3 pt = Math3d.ProjectPointOnLineSegment(vert, vert2, point);
                var newDist = Vector3.Distance(point, pt);
                if (newDist < dist)
                {
                    dist = newDist;
                    nearest = pt;
                    nearestIndex = p;
                }
            }
            
            right = (worldVerts[nearestIndex] - worldVerts[nearestIndex + 1]).normalized; 
            segmentIndex = nearestIndex;
            return nearest;
        }
        
        void OnDrawGizmos()
        {
            // Only draws in play mode. The empty catch absorbs the exception thrown while
            // trackObject or worldSpaceVerts is still null, for example before the first
            // GenerateGroundPlaneForVehicle call.
            try
            {
                if (!Application.isPlaying)
                {
                    return;
                }

                TrackSpline.Transform trackMarker = trackObject.TrackMarker;
                Vector3 leftWallPos = trackMarker.pos + trackMarker.right * trackMarker.LeftWall;
                Vector3 rightWallPos = trackMarker.pos + trackMarker.right * trackMarker.RightWall;

                Gizmos.color = Color.cyan;
                // Cyan posts one unit tall mark both walls, followed by the cross-section polyline
                // from the last ground-plane query.
                Gizmos.DrawLine(leftWallPos, leftWallPos + trackMarker.up);
                Gizmos.DrawLine(rightWallPos, rightWallPos + trackMarker.up);

                for (int i = 0; i < worldSpaceVerts.Length - 1; i++)
                {
                    Gizmos.DrawLine(worldSpaceVerts[i], worldSpaceVerts[i + 1]);
                }
            }
            catch
            {
            }
        }
    }
}
