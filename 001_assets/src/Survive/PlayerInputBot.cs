/*
 * Drives a kart by AI: each frame it steers toward a racing-line point ahead, chooses throttle or
 * brake from the steering angle and speed, and re-drops the kart when it seems stuck. The base
 * PlayerInput Update calls UpdateInput only while the racer is neither finished nor using the
 * error bot. Stuck detection uses two timers: time spent within 6 units of a reference point while
 * racing, and time in continuous contact, which the collision callbacks add to. DoReDrop resets
 * both timers and the reference point after moving the kart.
 */
using UnityEngine;
using BrameRel.RaceTrack;
using BrameRel;

public class PlayerInputBot : PlayerInput 
{
    // Reference position for stuck detection
    private Vector3 refPos;

    // Time spend before being deemed stuck
    private float stoppedTime;
    // Counts before being deemed stuck
    private float overlappedTime;

    // How far ahead to they look on the racing line
    private float lookAhead;

    /// <summary>
    /// Look-ahead distance is lookAheadBase plus lookAheadVel scaled by the square of speed over
    /// 60.
    /// </summary>
    public float lookAheadBase;
    public float lookAheadVel;
    /// <summary>
    /// Weight per unit of distance from the track marker that pulls steering toward the centre line
    /// instead of the racing-line direction.
    /// </summary>
    public float steerToCentre;

    /// <summary>
    /// Steering magnitude above which the bot stops accelerating; brakes engage 0.05 above it.
    /// </summary>
    public float steeringAngleForCoast;

	private TrackSpline.Transform advRacingLineMarker;

    protected override void Awake()
    {
        stoppedTime = 0;
        overlappedTime = 0;

        refPos = transform.position;

        // Default values set here are overwritten by RandomiseBehaviour when it is called.
        lookAheadBase = 0.01f;
        lookAheadVel = 0.1f;
        steerToCentre = 0.035f;

        steeringAngleForCoast = 0.4f;

        base.Awake();
    }

    public void RandomiseBehaviour(int seed)
    {
        BrameRel.Random random = new BrameRel.Random(seed);

        lookAheadBase = random.Range(1.0f, 1.0f);
        lookAheadVel = random.Range(12.0f, 16.0f);
        steerToCentre = random.Range(0.05f, 0.15f);

        steeringAngleForCoast = random.Range(0.25f, 0.3f);
    }

    //Set the current input state
    protected override void UpdateInput(float deltaTime)
    {
        float targetAngle;

        // Speed is capped at 60, so fac runs from 0 to 1. At speed 30 with lookAheadVel 14 and
        // lookAheadBase 1, look-ahead is 1 + 14 × 0.25 = 4.5.
        float fac = Mathf.Min(vehicle.Speed, 60.0f) / 60.0f;
        lookAhead = lookAheadBase + lookAheadVel * (fac * fac);
        TrackSpline.Transform racingLine = logic.GetAdvancedRacingLineMarker(lookAhead);
        TrackSpline.Transform referenceMarker = logic.TrackMarker;

        advRacingLineMarker = racingLine;

        float steereAngle = Vector3.Dot(transform.right, racingLine.at) * Mathf.PI;

        Vector3 offset = (referenceMarker.pos - transform.position).normalized;
        float offsetAngle = Vector3.Dot(offset, referenceMarker.right) * Mathf.Sign(Vector3.Dot(transform.forward, referenceMarker.at));

        // The blend weight grows with distance from the marker. With steerToCentre 0.1, a kart 4
        // units off uses 0.4; Mathf.Lerp clamps the weight at 1, so from 10 units out only the
        // centring angle counts.
        targetAngle = Mathf.Lerp(steereAngle, offsetAngle, Vector3.Distance(transform.position, referenceMarker.pos) * steerToCentre);
        // Steering changes by at most 3 per second, then is clamped to the maximum angle.
        SteeringAngle = Mathf.Clamp(targetAngle, SteeringAngle - 3 * deltaTime, SteeringAngle + 3 * deltaTime);
        SteeringAngle = Mathf.Clamp(SteeringAngle, -maxSteeringAngle, maxSteeringAngle);

        // Between the two thresholds the bot coasts. With a coast value of 0.3 and steering 0.32
        // above speed 40, neither brake nor throttle is pressed, though throttle is always pressed
        // below speed 25.
        BrakeButton = Mathf.Abs(SteeringAngle) > steeringAngleForCoast + 0.05f && vehicle.Speed > 40;
        AccelButton = (Mathf.Abs(SteeringAngle) < steeringAngleForCoast || vehicle.Speed < 25) ? 1.0f : 0.0f;

        // Moving more than 6 units from the reference point resets it and the stopped timer.
        if (Vector3.Distance(transform.position, refPos) > 6)
        {
            refPos = transform.position;
            stoppedTime = 0;
        }
        else if (logic.racerInfo.State == Racer.RaceState.Racing)
        {
            stoppedTime += deltaTime;
        }

        if(overlappedTime > 0)
        {
            // Contact time decays at a tenth of real time, so brief separations do not clear it.
            overlappedTime -= 0.1f * deltaTime;
        }

        // Re-drop after more than 4 seconds of racing within 6 units, or after more than 1.5 of
        // accumulated contact.
        if (overlappedTime > 1.5f || stoppedTime > 4)
        {
            DoReDrop();
        }
    }

    protected void OnCollisionEnter()
    {
        // Contact time restarts on each new collision and on exit, so only unbroken contact builds
        // toward a re-drop.
        overlappedTime = 0;
    }

    protected void OnCollisionStay()
    {
        overlappedTime += RaceManager.DeltaTime;
    }

    protected void OnCollisionExit()
    {
        overlappedTime = 0;
    }

    protected void DoReDrop()
    {
        logic.ReDropVehicle();

        // The timers and reference point are cleared after the move so the re-drop does not fire
        // again on the next frame.
        stoppedTime = 0;
        overlappedTime = 0;
        refPos = transform.position;
    }

    protected void OnDrawGizmos()
    {
        if (logic == null)
        {
            return;
        }

        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(advRacingLineMarker.pos, 0.25f);

        var l = logic.GetRacingLineMarker();
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(l.pos, 0.25f);

        Gizmos.color = Color.green;
        if (AccelButton > 0.5f)
        {
            Gizmos.DrawSphere(transform.position, 1.5f);
        }

        Gizmos.color = Color.red;
        if (BrakeButton)
        {
            Gizmos.DrawSphere(transform.position, 1.8f);
        }
    }
}
