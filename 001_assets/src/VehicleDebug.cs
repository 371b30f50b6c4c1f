/*
 * Keeps a rolling five-second trail of the vehicle's measured pose and a pose rebuilt from its
 * track-space values, and draws both as scene gizmos during play. Update adds one measured and one
 * predicted marker each frame. AddDebugMarkerWithPrediction adds a linked pair. Update and
 * OnDrawGizmos both drop markers older than five seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using RaceTrack = BrameRel.RaceTrack;

public class VehicleDebug : MonoBehaviour
{
    /// <summary>
    /// One gizmo marker: green if measured, red if predicted, with optional up and forward lines
    /// and a line to a linked marker.
    /// </summary>
    private class DebugPos
    {
        public float time;
        public bool predicted;
        public DebugPos linkedPos;
        public Vector3 pos;
        public Vector3 up;
        public Vector3 at;
        public bool showAxis = true;

        public void DrawDebugMarker()
        {
            if (predicted)
            {
                Gizmos.color = Color.red;
            }
            else
            {
                Gizmos.color = Color.green;
            }
            Gizmos.DrawSphere(pos, 0.1f);

            if (showAxis)
            {
                Gizmos.DrawLine(pos, pos + up);
                Gizmos.DrawLine(pos, pos + at);
            }

            if (linkedPos != null)
            {
                Gizmos.DrawLine(pos, linkedPos.pos);
            }
        }
    }
	private List<DebugPos> debugPos;
	private PlayerInput playerInput;
	
	protected void Awake()
	{
		playerInput = GetComponent<PlayerInput>();

		debugPos = new List<DebugPos>();
	}

    protected void Update()
    {
        float rideHeight = GetComponent<VehicleBase>().properties.rideHeight;
        Vector3 velocity = GetComponent<Rigidbody>().velocity;

        float time, trackY, aY, trackX, aRotY;
        // Only the spline time, lateral offset trackX and heading aRotY feed the prediction below.
        PlayerInput.GetTrackSpaceValues(transform.position, transform.forward, playerInput.logic.TrackMarker, velocity, out time, out trackY, out aY, out trackX, out aRotY);
		
        debugPos.Add(new DebugPos() { pos = transform.position, up = transform.up, at = transform.forward, time = Time.time });

		// Predicted pos
		// Interpolate - requires a length
		RaceTrack.TrackSpline.Transform xform = RaceTrack.RaceTrack.Instance.centreSpline.Interpolate(time);
		// Example: trackX 1.5 and rideHeight 0.3 give a point 1.5 along the spline's right and 0.3
		// along its up from the centre line.
		Vector3 predictedPos = xform.pos + xform.right * trackX + xform.up * rideHeight;
		Quaternion predictedRot = Quaternion.AngleAxis(aRotY, xform.up);

		debugPos.Add(new DebugPos() { predicted = true, pos = predictedPos, up = xform.up, at = predictedRot * Vector3.forward, time = Time.time });

        debugPos.RemoveAll((DebugPos p) => { return p.time < Time.time - 5.0f; });
    }

    public void AddDebugMarkerWithPrediction(Vector3 pos, Vector3 pos2)
    {
        // The prediction is made first so the measured marker can link to it.
        DebugPos prediction = new DebugPos() { predicted = true, pos = pos2, time = Time.time };
        debugPos.Add(prediction);
        debugPos.Add(new DebugPos() { pos = pos, linkedPos = prediction, time = Time.time });
    }

    public void OnDrawGizmos()
    {
        // Drawing runs only in play mode, after Awake has created the list.
        if (!Application.isPlaying)
            return;

        float time = Time.time;
        foreach (var pos in debugPos)
        {
            pos.DrawDebugMarker();
        }

        debugPos.RemoveAll((DebugPos p) => { return p.time < time - 5.0f; });
    }

}
