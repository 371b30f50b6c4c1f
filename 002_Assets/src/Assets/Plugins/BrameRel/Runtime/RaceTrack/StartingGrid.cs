/*
 * Places cars on the starting grid and builds the grid's marker meshes. GetStartingGridPosition
 * turns a race position into a sideways and lengthwise offset chosen by gridPattern. It converts
 * the lengthwise part to spline time from t = 0, shifts sideways and tilts the frame to the
 * track's ground plane. GenerateMeshes calls it for the start line and twelve slots and rebuilds a
 * child named StartingGrid. Track edits, mesh generation and a pattern change noticed in
 * OnDrawGizmos trigger that rebuild, and OnPrepareForSave deletes the child.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BrameRel.RaceTrack
{
    [RequireComponent(typeof(RaceTrack))]
    public class StartingGrid : MonoBehaviour, ITrackEditorUpdatable
    {
        public Material gridSpaceMaterial;
        public Material startLineMaterial;

        public enum GridPattern
        {
            LeftStagger,
            RightStagger,
            LeftLine,
            RightLine,
            SingleFile
        }
        public GridPattern gridPattern = GridPattern.SingleFile;
        /// <summary>
        /// Pattern the gizmo pass last built meshes for; it starts at LeftStagger, the enum's zero
        /// value, so the first gizmo draw with any other pattern rebuilds the grid.
        /// </summary>
        GridPattern prevGridPattern;

        RaceTrack raceTrack;

        /// <summary>
        /// Lookup and deletion both use this name, so a renamed child would not be found and a
        /// second grid would be created.
        /// </summary>
        const string gridObjectName = "StartingGrid";

        /// <summary>
        /// Get the position along a race track that a vehicle should be in the starting grid based on its current
        /// race position.
        /// Useful for placing vehicles in the correct starting order with some variation.
        /// </summary>
        /// <param name="racePosition"></param>
        /// <returns></returns>
        public TrackSpline.Transform GetStartingGridPosition(int racePosition, int numRacers)
        {
            raceTrack = GetComponent<RaceTrack>();
            var centreSpline = raceTrack.centreSpline;
            
            TrackSpline.Transform gridPositionTransform = new TrackSpline.Transform();

            Vector2 offset;

            // Position 0 is the start line itself, used by GenerateMeshes for the start-line
            // marker.
            if (racePosition == 0)
            {
                offset = Vector2.zero;
            }
            else
            {
                // Offsets are x across the track and y along it; slots are 10 apart lengthwise,
                // and staggered slots sit 3 either side of centre.
                float width = 6f;
                float length = 10f;
                float carsPerRow = 4f;
                float yStagger = 3f;

                switch (gridPattern)
                {
                    case GridPattern.LeftStagger:
                        // Odd positions go to -x and even ones to +x: position 1 gives (-3, 10)
                        // and position 2 gives (3, 20). RightStagger flips the signs.
                        float leftStaggerSign = (racePosition & 1) != 0 ? -1 : 1;
                        offset = new Vector2(leftStaggerSign * width / 2f, length * racePosition);
                        break;
                    case GridPattern.RightStagger:
                        float rightStaggerSign = (racePosition & 1) != 0 ? 1 : -1;
                        offset = new Vector2(rightStaggerSign * width / 2f, length * racePosition);
                        break;
                    case GridPattern.LeftLine:
                        // Rows of four: position 6 is row 1, slot 1. Row length is 3.5 × 3 = 10.5,
                        // so slots sit at x = -5.25, -2.25, 0.75 and 3.75, and each row is 10
                        // further than the last. Position 6 therefore gets (-2.25, 20).
                        int leftLineRow = (racePosition - 1) / (int)carsPerRow;
                        int leftLinePosition = (racePosition - 1) % (int)carsPerRow;
                        float leftRowLength = (carsPerRow - 0.5f) * yStagger;    // This is par for the course
                        float leftRowOffset = -leftRowLength / 2f + leftLinePosition * yStagger;

                        offset = new Vector2(leftRowOffset, length * (leftLineRow + 1));
                        break;
                    case GridPattern.RightLine:
                        int rightLineRow = (racePosition - 1) / (int)carsPerRow;
                        int rightLinePosition = (racePosition - 1) % (int)carsPerRow;
                        float rightRowLength = (carsPerRow - 0.5f) * yStagger;    // This is par for the course
                        // Mirror of LeftLine: slots run from x = 5.25 down to -3.75.
                        float rightRowOffset = rightRowLength / 2f - rightLinePosition * yStagger;

                        offset = new Vector2(rightRowOffset, length * (rightLineRow + 1));
                        break;
                    case GridPattern.SingleFile:
                    default:
                        offset = new Vector2(0f, length * racePosition);
                        break;
                }
            }

            
            // offset.y goes to DecrementAlongMetres starting at t = 0, and the transform
            // interpolated at the resulting time is the slot's frame before the sideways shift.
            float t = centreSpline.DecrementAlongMetres(0f, offset.y); // Enough to push it out slightly behind the start/finish gate
            // Get space
            gridPositionTransform = centreSpline.Interpolate(t);

            // Reposition next to the kerbs.
            gridPositionTransform.pos += gridPositionTransform.right * offset.x;

            // Blend between start/end node mesh up normals.
            gridPositionTransform.Validate();
            // The up vector is replaced by the normal of a ground plane fitted to the default
            // cross section at this spot, so the frame follows the road's tilt; Validate runs
            // after each change to the frame.
            Vector3 aGroundPoint;
            gridPositionTransform.up = TrackCollider.GenerateGroundPlane(gridPositionTransform, raceTrack.GetDefaultCrossSection(), out aGroundPoint).normal;
            gridPositionTransform.Validate();
            
            return gridPositionTransform;
        }

        /// <summary>
        /// Runs in the editor as well as in play mode, so a gridPattern change made in the
        /// inspector is picked up here and rebuilt once. Twelve slots are then drawn, each as a bar
        /// 2 wide with ticks 0.3 long pointing along -at.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (gridPattern != prevGridPattern)
            {
                GenerateMeshes();
                prevGridPattern = gridPattern;
            }

            int numPositions = 12;
            float margin = 1f;
            float arrowLength = .3f;

            for (int i = 1; i <= numPositions; i++)
            {
                var trans = GetStartingGridPosition(i, numPositions);

                Gizmos.color = Color.white;
                Gizmos.DrawLine(trans.pos - trans.right * margin, trans.pos + trans.right * margin);
                Gizmos.DrawLine(trans.pos - trans.right * margin, trans.pos - trans.right * margin - trans.at * arrowLength);
                Gizmos.DrawLine(trans.pos + trans.right * margin, trans.pos + trans.right * margin - trans.at * arrowLength);
            }
        }

        void GenerateMeshes()
        {
            GenerateMeshes(12);
        }

        void GenerateMeshes(int numGridPositions)
        {
            // Destroy the existing grid.
            var existingGrid = transform.FindChild(gridObjectName);
            if (existingGrid != null)
            {
                // Each marker owns a mesh made in CreateGridMarkerObject, so the meshes are
                // destroyed first; destroying only the GameObject would leave them allocated.
                foreach (MeshFilter oldMeshFilter in existingGrid.GetComponentsInChildren<MeshFilter>()) DestroyImmediate(oldMeshFilter.sharedMesh);
                DestroyImmediate(existingGrid.gameObject);
            }
            
            // Passed as the up offset to SnapUnityTransform so the quads sit slightly above the
            // road surface.
            float carZOffset = 0.025f;

            GameObject gridObj = new GameObject(gridObjectName);
            {
                gridObj.transform.parent = transform;
                gridObj.layer = gameObject.layer;
                gridObj.isStatic = true;
                
                TrackSpline.Transform startingGridPos = GetStartingGridPosition(0, 0);

                // The start line is 3 long and leftKerb + rightKerb wide at slot 0; grid slots are
                // 0.5 by 2.
                CreateGridMarkerObject(gridObj.transform, "StartLine", startLineMaterial, startingGridPos, 3f, startingGridPos.leftKerb + startingGridPos.rightKerb, carZOffset);

                for (int d = 1; d <= numGridPositions; d++)
                {
                    startingGridPos = GetStartingGridPosition(d, numGridPositions);

                    CreateGridMarkerObject(gridObj.transform, "GridPosition", gridSpaceMaterial, startingGridPos, 0.5f, 2f, carZOffset);
                }
            }
        }

        /// <summary>
        /// Create a grid position/start line marker object and populate it with a mesh representing a rectangle of the specified length and width.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <param name="mat"></param>
        /// <param name="trans"></param>
        /// <param name="length"></param>
        /// <param name="width"></param>
        static void CreateGridMarkerObject(Transform parent, string name, Material mat, TrackSpline.Transform trans, float length, float width, float upOffset)
        {
            GameObject gridMarker = new GameObject(name, typeof (MeshFilter), typeof (MeshRenderer));
            var gridSpaceTransform = gridMarker.transform;
            gridSpaceTransform.parent = parent;
            gridSpaceTransform.gameObject.layer = parent.gameObject.layer;

            trans.SnapUnityTransform(gridSpaceTransform, 0f, upOffset);

            MeshFilter mf = gridSpaceTransform.GetComponent<MeshFilter>();
            MeshRenderer mr = gridSpaceTransform.GetComponent<MeshRenderer>();

            // A new quad mesh per marker; GenerateMeshes frees these through sharedMesh on the
            // next rebuild.
            mf.mesh = MeshUtils.CreateQuadMesh(length, width);
            mr.material = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        /// <summary>
        /// Rebuilds when refresh is set or any dirty segment index is above Length − 3. Example:
        /// with Length 10, a dirty segment 8 or 9 forces a rebuild, while segment 7 alone does not.
        /// </summary>
        public  void OnTrackUpdated(bool refresh, List<int> dirtySegmentIndices, BrameRel.Environment.Environment environment)
        {
            raceTrack = GetComponent<RaceTrack>();
            var centreSpline = raceTrack.centreSpline;

            bool refreshIfOnTrackEnd = refresh;
            foreach (var id in dirtySegmentIndices)
            {
                if (id > (centreSpline.Length - 3))
                {
                    refreshIfOnTrackEnd = true;
                }
            }
            if (refreshIfOnTrackEnd)
            {
                GenerateMeshes();
            }
        }

        public void OnGenerateMesh(BrameRel.Environment.Environment environment)
        {
            GenerateMeshes();
        }

        /// <summary>
        /// Deletes the generated grid child if present; the next GenerateMeshes recreates it.
        /// </summary>
        public void OnPrepareForSave()
        {
            var existingGrid = transform.FindChild(gridObjectName);
            if (existingGrid != null)
            {
                DestroyImmediate(existingGrid.gameObject);
            }
        }
    }
}
