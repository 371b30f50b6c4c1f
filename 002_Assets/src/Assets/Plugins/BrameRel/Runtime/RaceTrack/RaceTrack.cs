/*
 * Holds the centre spline that defines a looped race track and derives other splines and queries
 * from it. Awake publishes the component through the static Instance. Unless RacingLine was
 * already set, Awake also builds an ideal racing line: it resamples the centre spline into evenly
 * spaced points and relaxes them inside the kerbs. Vehicles register through AddVehicle and
 * RemoveVehicle so that region queries can scan them by spline time. Editor helpers build an oval
 * layout, reverse node order and hand mesh and grid work to the TrackMesh and StartingGrid
 * components on the same object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BrameRel.RaceTrack
{
    [RequireComponent(typeof(TrackMesh))]
    [SelectionBase]
    [RequireComponent(typeof(TrackEdgeSkirt))]
    [RequireComponent(typeof(StartingGrid))]
    public class RaceTrack : MonoBehaviour
    {
        /// <summary>
        /// Set by the most recent Awake, so with several tracks loaded the last one to wake wins;
        /// TrackCollider reads model info through it.
        /// </summary>
        public static RaceTrack Instance { get; private set; }

        public TrackSpline centreSpline;
        public TrackModelInfo modelInfo;
        public BrameRel.Environment.Environment defaultEnvironment;

        /// <summary>
        /// When non-null, replaces modelInfo in GetDefaultModelInfo and so in
        /// GetDefaultCrossSection.
        /// </summary>
        public TrackModelInfo OverrideModelInfo { get; set; }
        public TrackSpline RacingLine { get; set; }

        /// <summary>
        /// Created lazily by AddVehicle, so it is null until the first vehicle registers; every
        /// method here checks for that.
        /// </summary>
        [HideInInspector]
        public List<IDynamicTrackObject> vehicles;

        public bool debugRacingLine = false;

        public TrackCrossSection GetDefaultCrossSection()
        {
            return GetDefaultModelInfo().GetDefaultCrossSection();
        }

        public TrackModelInfo GetDefaultModelInfo()
        {
            if (OverrideModelInfo != null)
            {
                return OverrideModelInfo;
            }
            return modelInfo;
        }

        /// <summary>
        /// The checks short-circuit left to right, so later checks never dereference a null.
        /// </summary>
        public static bool IsNullOrEmpty(RaceTrack raceTrack)
        {
            return raceTrack == null || raceTrack.centreSpline == null || raceTrack.centreSpline.nodes.Count == 0;
        }

        void Awake()
        {
            Instance = this;
            if (RacingLine == null)
            {
                CreateIdealRacingLine(centreSpline);
            }
        }

        protected void OnDrawGizmos()
        {
            if (debugRacingLine && RacingLine != null)
            {
                RacingLine.DebugRender();
            }
        }

        [ContextMenu("Create New Oval Track")]
        public void CreateNewOvalTrack()
        {
            // Worked layout: width 130 and length 220 put the sides at x = ±65, the apexes at z =
            // ±110 and the ends of the straights at z = ±45 (110 − 65). The ninth node repeats the
            // first at (65, 0, 0) to close the loop.
            float width = 130f;
            float length = 220f;

            centreSpline = new TrackSpline();
            centreSpline.nodes = new List<TrackSpline.Node>
            {
                new TrackSpline.Node(new Vector3(width / 2f, 0f, 0f)),
                new TrackSpline.Node(new Vector3(width / 2f, 0f, length / 2f - width / 2f)),
                new TrackSpline.Node(new Vector3(0f, 0f, length / 2f)),
                new TrackSpline.Node(new Vector3(-width / 2f, 0f, length / 2f - width / 2f)),
                new TrackSpline.Node(new Vector3(-width / 2f, 0f, 0f)),
                new TrackSpline.Node(new Vector3(-width / 2f, 0f, -length / 2f + width / 2f)),
                new TrackSpline.Node(new Vector3(0f, 0f, -length / 2f)),
                new TrackSpline.Node(new Vector3(width / 2f, 0f, -length / 2f + width / 2f)),
                new TrackSpline.Node(new Vector3(width / 2f, 0f, 0f))
            };

            // Tangents are a quarter of the width (32.5). Banking ramps from 2.5 at the middle of
            // each side to 5 entering the ends and 10 at the two apexes.
            float tangentLength = width / 4f;
            float bankingAngle = 10f;

            centreSpline.nodes[0].outTangent = new Vector3(0f, 0f, tangentLength);
            centreSpline.nodes[1].outTangent = new Vector3(0f, 0f, tangentLength);
            centreSpline.nodes[2].outTangent = new Vector3(-tangentLength, 0f, 0f);
            centreSpline.nodes[3].outTangent = new Vector3(0f, 0f, -tangentLength);
            centreSpline.nodes[4].outTangent = new Vector3(0f, 0f, -tangentLength);
            centreSpline.nodes[5].outTangent = new Vector3(0f, 0f, -tangentLength);
            centreSpline.nodes[6].outTangent = new Vector3(tangentLength, 0f, 0f);
            centreSpline.nodes[7].outTangent = new Vector3(0f, 0f, tangentLength);
            centreSpline.nodes[8].outTangent = new Vector3(0f, 0f, tangentLength);

            centreSpline.nodes[0].BankingAngle = bankingAngle / 4f;
            centreSpline.nodes[1].BankingAngle = bankingAngle / 2f;
            centreSpline.nodes[2].BankingAngle = bankingAngle;
            centreSpline.nodes[3].BankingAngle = bankingAngle / 2f;
            centreSpline.nodes[4].BankingAngle = bankingAngle / 4f;
            centreSpline.nodes[5].BankingAngle = bankingAngle / 2f;
            centreSpline.nodes[6].BankingAngle = bankingAngle;
            centreSpline.nodes[7].BankingAngle = bankingAngle / 2f;
            centreSpline.nodes[8].BankingAngle = bankingAngle / 4f;

            // Mirroring each out tangent into the in tangent keeps every node smooth, with no kink
            // where segments meet.
            foreach (TrackSpline.Node node in centreSpline.nodes)
            {
                node.inTangent = -node.outTangent;
            }

            GetComponent<TrackMesh>().OnGenerateMesh(null);
        }

        public TrackSpline.Transform GetStartingGridPosition(int racePosition, int numRacers)
        {
            return GetComponent<StartingGrid>().GetStartingGridPosition(racePosition, numRacers);
        }

        public void AddVehicle(IDynamicTrackObject vehicle)
        {
            if (vehicles == null)
            {
                vehicles = new List<IDynamicTrackObject>();
            }
            vehicles.Add(vehicle);
        }

        public void RemoveVehicle(IDynamicTrackObject vehicle)
        {
            if (vehicles != null)
            {
                vehicles.Remove(vehicle);
            }
        }

        public void RemoveAllVehicles()
        {
            if (vehicles != null)
            {
                vehicles.Clear();
            }
        }

        /// <summary>
        /// Matches vehicles whose SplineTime lies strictly inside t ± 0.5, compared by plain
        /// subtraction with no wrap-around; for t = 0.2 the window is (-0.3, 0.7).
        /// </summary>
        public IDynamicTrackObject[] GetVehiclesWithinRegion(float t)
        {
            float range = 0.5f;
            List<IDynamicTrackObject> result = new List<IDynamicTrackObject>();
            if (vehicles != null)
            {
                foreach (IDynamicTrackObject vehicle in vehicles)
                {
                    float vehicleT = vehicle.SplineTime;
                    if (vehicleT > t - range && vehicleT < t + range)
                    {
                        result.Add(vehicle);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Shifts each centre node by leftWall + leftKerb along the negative right vector and
        /// copies its tangents unchanged. Right is the node normal crossed with the out-tangent
        /// direction, so both must be set on every node.
        /// </summary>
        public static TrackSpline CreateEdgeSplineFromCentre(TrackSpline centreSpline)
        {
            TrackSpline edgeSpline = new TrackSpline();
            edgeSpline.nodes = new List<TrackSpline.Node>();
            for (int i = 0; i < centreSpline.nodes.Count; i++)
            {
                TrackSpline.Node centreNode = centreSpline.nodes[i];
                Vector3 right = Vector3.Cross(centreNode.normal, centreNode.outTangent.normalized).normalized;
                float inTangentScale = 1f;
                float outTangentScale = 1f;

                TrackSpline.Node edgeNode = new TrackSpline.Node
                {
                    pos = centreNode.pos + right * -(centreNode.leftWall + centreNode.leftKerb),
                    outTangent = centreNode.outTangent * outTangentScale,
                    inTangent = centreNode.inTangent * inTangentScale
                };
                edgeSpline.nodes.Add(edgeNode);
            }
            return edgeSpline;
        }

        /// <summary>
        /// Shifts each node sideways in proportion to where its previous node lies. cornerAmount is
        /// minus the dot of right with the unit vector to the previous node, so it is 0 when that
        /// node is straight behind and ±1 when it is fully to one side.
        /// </summary>
        public void CreateRacingLine(TrackSpline centreSpline)
        {
            RacingLine = new TrackSpline();
            RacingLine.nodes = new List<TrackSpline.Node>();
            for (int i = 0; i < centreSpline.nodes.Count; i++)
            {
                TrackSpline.Node node = centreSpline.nodes[i];
                // WrapT maps index -1 for the first node back onto the spline, and rounding turns
                // the result into a node index.
                TrackSpline.Node prevNode = centreSpline.nodes[Mathf.RoundToInt(centreSpline.WrapT(i - 1))];
                Vector3 toPrev = (prevNode.pos - node.pos).normalized;
                Vector3 right = Vector3.Cross(node.normal, node.outTangent.normalized).normalized;
                float cornerAmount = -Vector3.Dot(right, toPrev);
                float inTangentScale = 1f;
                float outTangentScale = 1f;
                float kerbMargin = 1f;

                TrackSpline.Node racingNode = new TrackSpline.Node
                {
                    pos = node.pos + right * -(node.leftKerb - kerbMargin) * cornerAmount,
                    outTangent = node.outTangent * outTangentScale,
                    inTangent = node.inTangent * inTangentScale
                };
                RacingLine.nodes.Add(racingNode);
            }
        }

        /// <summary>
        /// Works in two phases. First it samples the centre spline at about 15 units of
        /// straight-line spacing, recording each sample's spline time in tMap. Then it runs 100
        /// smoothing passes that pull points toward their neighbours while keeping them inside the
        /// kerbs.
        /// </summary>
        public void CreateIdealRacingLine(TrackSpline centreSpline)
        {
            RacingLine = new TrackSpline();
            RacingLine.nodes = new List<TrackSpline.Node>();
            List<float> tMap = new List<float>();

            float nodeSpacing = 15f;
            float carWidth = 2.5f;
            float maxT = centreSpline.MaxT;
            int iterations = 100;
            float t = 0f;
            Vector3 lastPos = Vector3.zero;

            // The pass at t = 0 takes that sample and moves t to 0.1; later passes step t by 0.01
            // until the point is at least 15 units from the previous one.
            while (t < maxT)
            {
                TrackSpline.Transform marker = centreSpline.Interpolate(t);
                if (t == 0f)
                {
                    t += 0.1f;
                }
                else
                {
                    while (Vector3.Distance(marker.pos, lastPos) < nodeSpacing)
                    {
                        t += 0.01f;
                        marker = centreSpline.Interpolate(t);
                    }
                }

                RacingLine.nodes.Add(new TrackSpline.Node { pos = marker.pos });
                // tMap must stay index-aligned with RacingLine.nodes, because ClampPosToTrack only
                // searches within ±0.5 of tMap[i].
                tMap.Add(t);
                lastPos = marker.pos;
            }

            int nodeCount = RacingLine.nodes.Count;
            // Each step moves a point 10% toward its neighbours' midpoint and pushes both
            // neighbours 5% of that offset the other way. Example: a point 2 off the midpoint
            // moves 0.2 toward it, and each neighbour moves 0.1 toward the point's old side.
            // Indices wrap, so the first and last points are neighbours.
            for (int iteration = 0; iteration < iterations; iteration++)
            {
                for (int i = 0; i < nodeCount; i++)
                {
                    int prevIndex = i - 1;
                    int nextIndex = i + 1;
                    if (prevIndex < 0)
                    {
                        prevIndex = nodeCount - 1;
                    }
                    if (nextIndex >= nodeCount)
                    {
                        nextIndex = 0;
                    }

                    TrackSpline.Node prevNode = RacingLine.nodes[prevIndex];
                    TrackSpline.Node node = RacingLine.nodes[i];
                    TrackSpline.Node nextNode = RacingLine.nodes[nextIndex];

                    Vector3 midPoint = (prevNode.pos + nextNode.pos) / 2f;
                    Vector3 toMid = midPoint - node.pos;
                    node.pos += toMid * 0.1f;
                    // Only the current point is clamped; neighbours nudged here are clamped when
                    // their own index is visited.
                    node.pos = ClampPosToTrack(node.pos, carWidth, i, tMap);
                    prevNode.pos -= toMid * 0.05f;
                    nextNode.pos -= toMid * 0.05f;
                }
            }

            // The sampled nodes only carry positions, so tangents are derived from them here.
            foreach (TrackSpline.Node node in RacingLine.nodes)
            {
                RacingLine.CalculateAutoTangents(node);
            }
        }

        /// <summary>
        /// Two refining calls of GetNearestPointOnSpline, limited to tMap[n] ± 0.5, find the
        /// nearest centre time. The straight-line distance from that centre point is then capped at
        /// leftKerb − carWidth. Example: leftKerb 8 and carWidth 2.5 give 5.5, so a point 7 from
        /// centre moves to 5.5 along the same direction. The search uses the centreSpline field.
        /// </summary>
        Vector3 ClampPosToTrack(Vector3 pos, float carWidth, int n, List<float> tMap)
        {
            float lastDeltaSplineStep = 0f;
            float startT = tMap[n];
            float nearestT = startT;
            for (int i = 0; i < 2; i++)
            {
                centreSpline.GetNearestPointOnSpline(pos, ref nearestT, ref lastDeltaSplineStep, startT - 0.5f, startT + 0.5f);
            }

            TrackSpline.Transform marker = centreSpline.Interpolate(nearestT);
            float distFromCentre = Vector3.Distance(pos, marker.pos);
            if (distFromCentre > marker.leftKerb - carWidth)
            {
                pos = marker.pos + (pos - marker.pos).normalized * (marker.leftKerb - carWidth);
            }
            return pos;
        }

        /// <summary>
        /// Every node after the first is inserted at index 1, so the first node stays first and the
        /// rest are reversed: A B C D becomes A D C B. Each node is also reversed in place, and the
        /// racing line is rebuilt afterwards.
        /// </summary>
        public void ReverseTrack()
        {
            List<TrackSpline.Node> oldNodes = centreSpline.nodes;
            centreSpline.nodes = new List<TrackSpline.Node>();
            for (int i = 0; i < oldNodes.Count; i++)
            {
                TrackSpline.Node node = oldNodes[i];
                node.Reverse();
                int insertIndex = i == 0 ? 0 : 1;
                centreSpline.nodes.Insert(insertIndex, node);
            }
            CreateIdealRacingLine(centreSpline);
        }
    }
}
