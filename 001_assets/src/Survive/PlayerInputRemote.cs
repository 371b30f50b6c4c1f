using UnityEngine;

/// <summary>
/// Drives a remote vehicle from received packets, spreading the error toward the extrapolated state
/// over the frames between packets.
/// </summary>
public class PlayerInputRemote : PlayerInput
{
    private const float positionSmooth = 4;     
    private const float velocitySmooth = 4;

    private const float maxPosDelta = 1;        
    private const float maxVelDelta = 1;

    /// <summary>
    /// This is counted in FixedUpdate steps without a packet.
    /// </summary>
    private const int maxFramesBeforeBot = 50;

    protected Vector2 posErrorRemaining;
    protected Vector2 velErrorRemaining;

    protected Vector2 posSmoothed;
    protected Vector2 velSmoothed;

    protected Quaternion lastReceivedRotation;

    protected float framesSinceLastReceive;
    protected float averageFramesSinceLastReceive;

    public float packetTime;

    private VehicleSimple vehicleSimple;

    protected override void Awake()
    {
        base.Awake();

        // Stays null unless the vehicle is a VehicleSimple, which the correction code requires.
        vehicleSimple = vehicle as VehicleSimple;

        posSmoothed = Vector3.zero;
        velSmoothed = Vector3.zero;
    }

    protected override void UpdateInput(float deltaTime)
    {
        base.UpdateInput(deltaTime);
    }

    protected override void UpdateInputPostRace(float deltaTime, float targetSpeed, float maxThrottle)
    {
        if (logic.racerInfo.UseErrorBot && PhotonNetwork.isMasterClient)
        {
            logic.racerInfo.RegisterRaceProgress(PhotonNetwork.time, logic.racerInfo.CurrentLap, 
                logic.racerInfo.CurrentLapProgression);
        }

        base.UpdateInputPostRace(deltaTime, targetSpeed, maxThrottle);
    }

    // Called on scene synchronisation
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Reading scene data from server
        if (!stream.isWriting)
        {
            // This is a running half-and-half blend: starting at 0 with gaps of 6, 6 gives 3, then
            // 4.5.
            averageFramesSinceLastReceive = (averageFramesSinceLastReceive + framesSinceLastReceive) / 2;
            framesSinceLastReceive = 0;

            // Read in predicted state data
            short packedControls = 0;
            Vector2 currentPos = Vector2.zero;
            Vector2 currentVel = Vector2.zero;
            float yaw = 0;

            short encodedLap = -1;
            float progression = -1;

            stream.Serialize(ref packedControls);
            stream.Serialize(ref currentPos);
            stream.Serialize(ref currentVel);
            stream.Serialize(ref yaw);

            stream.Serialize(ref encodedLap);
            stream.Serialize(ref progression);
       

            // Packet age in seconds.
            packetTime = (float)(PhotonNetwork.time - info.timestamp);
            float relativeExtraTime = (float)(PhotonNetwork.time - info.timestamp);
            
            if (relativeExtraTime < 0)
            {
                Debug.LogWarning("Negative extrapolation time!");
            }
            else if(relativeExtraTime > 0.8f)
            {
                transform.position = new Vector3(currentPos.x, transform.position.y, currentPos.y);
                relativeExtraTime -= 0.8f;
            }

            relativeExtraTime = Mathf.Clamp(relativeExtraTime, 0, 0.25f);

	        Vector2 futurePos = currentPos + currentVel * relativeExtraTime;
            
            posErrorRemaining = futurePos - new Vector2(transform.position.x, transform.position.z);
            velErrorRemaining = currentVel - new Vector2(vehicleSimple.Velocity.x, vehicleSimple.Velocity.z);            
            
            uint u = (uint)packedControls;
            // Steering comes from the low 8 bits, with the same total of 64 the sender uses; 96
            // gives 32 / 63, about 0.508.
            SteeringAngle = GetActualValue((int)(u & 255), 64);
            SteerLeftButton = (u & (1 << 9)) != 0;
            SteerRightButton = (u & (1 << 10)) != 0;
            // Throttle was sent as one bit, so here it is only ever 0 or 1.
            AccelButton = (u & (1 << 11)) > 0 ? 1 : 0;
            BrakeButton = (u & (1 << 12)) != 0;
            Neutral = (u & (1 << 13)) != 0;

            lastReceivedRotation = Quaternion.AngleAxis(yaw, transform.up);

            // Apply the received race progress if it is valid
            if(encodedLap >= 0 && progression >= 0)
            {
                logic.racerInfo.SetEncodedRaceProgress(encodedLap, progression);
            }

            if (PhotonNetwork.isMasterClient)
            {
                logic.racerInfo.RegisterRaceProgress(info.timestamp, encodedLap, progression);
            }
        }
    }

    void FixedUpdate()
    {
        // Spread the remaining position and velocity error over the average number of frames
        // between packets. The per-frame corrections are smoothed and clamped; the position
        // correction is applied directly and the velocity correction is handed to the vehicle.
        // If no packets arrive for too long, the vehicle falls back to bot control.

        logic.racerInfo.UseErrorBot = framesSinceLastReceive > maxFramesBeforeBot;
        if (!logic.racerInfo.UseErrorBot)
        {
            // On occasion, vehicles will overlap. When they are seperated again, the position error is often significant.
            // It doesn't make sense the vehicle to repeatedly move back and forth between the two positions as latest updates are recieved.
            // Therefore discard old errors once we have waited longer than the average update interval

            if (framesSinceLastReceive > averageFramesSinceLastReceive)
            {
                posErrorRemaining = Vector2.zero;
                velErrorRemaining = Vector2.zero;
            }

            // Corrections are skipped until the average gap reaches one step, which avoids
            // dividing by a tiny average.
            if (averageFramesSinceLastReceive >= 1)
            {
                Vector2 posErrorThisFrame = posErrorRemaining / averageFramesSinceLastReceive;
                // Each step blends in a quarter of the new per-step error, and the result is
                // capped at 1 unit per step.
                posSmoothed = (posSmoothed * (positionSmooth - 1) + posErrorThisFrame) / positionSmooth;

                if (posSmoothed.magnitude > maxPosDelta)
                {
                    posSmoothed.Normalize();
                    posSmoothed *= maxPosDelta;
                }

                Vector3 correctionDir3 = new Vector3(posSmoothed.x, 0, posSmoothed.y); 
                transform.position += correctionDir3;


                Vector2 velErrorThisFrame = velErrorRemaining / averageFramesSinceLastReceive;
                velSmoothed = (velSmoothed * (velocitySmooth - 1) + velErrorThisFrame) / velocitySmooth;

                // Clamp to velocity delta so we don't oversteer
                if (velSmoothed.magnitude > maxVelDelta)
                {
                    velSmoothed.Normalize();
                    velSmoothed *= maxVelDelta;
                }

                vehicleSimple.correctionVelocity = new Vector3(velSmoothed.x, 0, velSmoothed.y);
            }

            // Each step turns 25% of the remaining way toward the last received yaw.
            transform.rotation = Quaternion.Slerp(transform.localRotation, lastReceivedRotation, 0.25f);
            // The count stops while the error bot is active, so the bot stays on until the next
            // packet resets it to 0.
            framesSinceLastReceive++;
        }     
    }
}
