using UnityEngine;
using BrameRel.RaceTrack;

// PlayerInput
// Responsible for converting inputs from different sources into input variables on the vehicle.
// Its sub-classes PlayerInputBot, PlayerInputLocal and PlayerInputRemote handle AI, local and networked controls respectively.
// All derived input classes ultimately drive the attached VehicleBase.
public class PlayerInput : MonoBehaviour 
{
    protected const int steerQuantizeTotal = 128;

    public float maxSteeringAngle = 0.5f;               // Max steering input
    public float steeringRateAttack = 1;                // The rate at which input updates towards a left/right limit
    public float steeringRateRelease = 2;               // The rate at which input centres on button-release
    public float steeringRateCounterSteer = 4;          // The rate input updates to a left/right limit if the car is already turning towards that limit

    protected VehicleBase vehicle;
    public VehicleRaceLogic logic { get; private set; }   // The race logic attached to this vehicle

    private float postRaceTimer;

    public float SteeringAngle { get; set; }            // Current steering input
    public bool SteerLeftButton { get; set; }           // Current left input
    public bool SteerRightButton { get; set; }          // Current right input
    public float AccelButton { get; set; }              // Current accelerator input
    public bool BrakeButton { get; set; }               // Current brake input
    public bool Neutral { get; set; }                   // Current neutral(no input) input

    protected virtual void Awake()
    {
        vehicle = GetComponent<VehicleBase>();
        logic = GetComponent<VehicleRaceLogic>();   
        SteeringAngle = 0;
        AccelButton = 0;
        postRaceTimer = 0;
        BrakeButton = false;
        Neutral = true;         
    }

    // Update inputs each frame
    protected void Update()
    {
        if(logic == null)
        {
            return;
        }
        if (logic.racerInfo.UseErrorBot)
        {
            // UseErrorBot is set by PlayerInputRemote when packets stop arriving. It uses a higher
            // target speed and throttle than the finished-race autopilot below.
            UpdateInputPostRace(RaceManager.DeltaTime, 25, 0.7f);
        }
        else if (logic.racerInfo.State == Racer.RaceState.Finished)
        {
            UpdateInputPostRace(RaceManager.DeltaTime, 18, 0.6f);
        }
        else
        {
            // Neutral only records controllability; the derived UpdateInput still runs every
            // frame.
            if (!logic.IsControllable())
            {
                Neutral = true;
            }
            else
            {
                Neutral = false;
            }
            UpdateInput(RaceManager.DeltaTime);
        }
    }

    // Define this in derived objects to modify the input variables in some way. Pressing a button would require a different 
    // approach on mobile vs. PC for instance.
    protected virtual void UpdateInput(float deltaTime)
    {

    }

    // Action button
    public void OnActionButton()
    {
        vehicle.OnActionButton();
    }
    
    /// <summary>
    /// This is the inverse of GetQuantizedValue. With a total of 64, the value 127 gives (127 - 64)
    /// / 63 = 1.
    /// </summary>
    protected float GetActualValue(int quantizedValue, int absQuantizeTotal)
    {
        return (quantizedValue - absQuantizeTotal) / (float)(absQuantizeTotal - 1);
    }

    protected int GetQuantizedValue(float actualValue, int absQuantizeTotal)
    {
        // With a total of 64, steering -1 becomes 1, 0 becomes 64 and 1 becomes 127. A steering of
        // 0.5 rounds 31.5 to 32, giving 96.
        return Mathf.RoundToInt(actualValue * (absQuantizeTotal - 1)) + absQuantizeTotal;
    }

    protected short GetPackedControls(float steering, bool steerLeft, bool steerRight, bool accel, bool brake, bool neutral)
    {
        // Steering uses the low bits (values up to 127 for input in [-1, 1]), and the flags use
        // bits 9 to 13. The highest bit used is 13, so the short cast below never sets the sign
        // bit.
        uint packedControls = (uint)GetQuantizedValue(steering, 64);
        if (steerLeft)
        {
            packedControls |= (1 << 9);
        }
        if (steerRight)
        {
            packedControls |= (1 << 10);
        }
        if (accel)
        {
            packedControls |= (1 << 11);
        }
        if (brake)
        {
            packedControls |= (1 << 12);
        }
        if (neutral)
        {
            packedControls |= (1 << 13);
        }
        return (short)packedControls;
    }

    /// <summary>
    /// Post-race autopilot. Steering changes by at most 3 per second and stays within
    /// maxSteeringAngle. Throttle is full for the first 2 seconds after this starts running.
    /// </summary>
    protected virtual void UpdateInputPostRace(float deltaTime, float targetSpeed, float maxThrottle)
    {
        postRaceTimer += deltaTime;

        var n = logic.GetAdvancedTrackMarker(0.05f);
        // The track direction is 0.05 ahead. The result is 0 when the kart is aligned with the
        // track and is scaled by pi.
        float steereAngle = Vector3.Dot(transform.right, n.at) * Mathf.PI;

        Vector3 offset = (n.pos - transform.position).normalized;
        // The sign flips when the kart faces against the track, so the correction still points
        // toward the marker.
        float offsetAngle = Vector3.Dot(offset, n.right) * Mathf.Sign(Vector3.Dot(transform.forward, n.at));

        float targetAngle = Mathf.Lerp(steereAngle, offsetAngle, 0.1f);
        SteeringAngle = Mathf.Clamp(targetAngle, SteeringAngle - 3 * deltaTime, SteeringAngle + 3 * deltaTime);
        SteeringAngle = Mathf.Clamp(SteeringAngle, -maxSteeringAngle, maxSteeringAngle);

        BrakeButton = false;

        float throttle = vehicle.Speed < targetSpeed ? maxThrottle : 0.1f;
        if (postRaceTimer < 2)
        {
            throttle = 1.0f;
        }
        // This moves 1/16 of the way toward the target each frame; from 0 with a target of 0.6, it
        // reaches 0.0375 after one frame.
        AccelButton = (AccelButton * 15 + throttle) / 16.0f;
    }

    private static string GetShortBinaryString(short n)
    {
        char[] b = new char[16];
        int pos = 15;

        for (int i = 0; i < 16; i++)
        {
            if ((n & (1 << i)) != 0)
            {
                b[pos] = '1';
            }
            else
            {
                b[pos] = '0';
            }
            pos--;
        }
        return new string(b);
    }

    // Returns the racing line time, the velocity and offset relative to the marker,
    // and the yaw rotation of the forward vector
    public static void GetTrackSpaceValues(Vector3 position, Vector3 forward, TrackSpline.Transform marker, Vector3 velocity,
        out float racingLineTime, out float velInRacingLineDir,
        out float velAcrossRacingLine, out float offsetFromRacingLine, out float rotation)
    {
        Vector3 offset = position - marker.pos;

        racingLineTime = marker.t;

        velInRacingLineDir = Vector3.Dot(velocity, marker.at);
        velAcrossRacingLine = Vector3.Dot(velocity, marker.right);
        offsetFromRacingLine = offset.magnitude * Mathf.Sign(Vector3.Dot(offset.normalized, marker.right));

        rotation = Vector3.Angle(Vector3.forward, forward);
        if (Vector3.Dot(forward, Vector3.right) < 0)
        {
            rotation = 360 - rotation;
        }

    }
}
