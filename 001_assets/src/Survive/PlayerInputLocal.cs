/*
 * Turns a local player's controls into PlayerInput values and can send them over Photon.
 * PlayerInputLocal uses the racing HUD and settings menu when a UI manager with a HUD exists;
 * otherwise it falls back to a keyboard controller. In the editor or in touch mode, left and right
 * buttons move the steering angle at fixed rates; on a device, the accelerometer's x axis sets it
 * directly. PlayerInputLocalSender packs these inputs with position, velocity, yaw and lap
 * progress into the Photon stream in the order PlayerInputRemote reads them.
 */
using UnityEngine;

/// <summary>
/// Keyboard fallback that PlayerInputLocal creates in Start when no racing HUD is present, and
/// updates at the start of each UpdateInput.
/// </summary>
public class DebugLocalInputController
{
    private PlayerInputLocal playerInput;

    public DebugLocalInputController(PlayerInputLocal playerInput)
    {
        this.playerInput = playerInput;
    }

    public void Update()
    {
        playerInput.AccelButton = Input.GetKey("up") ? 1f : 0f;
        playerInput.BrakeButton = Input.GetKey("down");
        playerInput.SteerLeftButton = Input.GetKey("left");
        playerInput.SteerRightButton = Input.GetKey("right");

        // GetKeyDown fires once per press, so holding shift triggers the action only once.
        if (Input.GetKeyDown("left shift"))
        {
            playerInput.OnActionButton();
        }
    }
}

public class PlayerInputLocal : PlayerInput
{
    /// <summary>
    /// Control scheme read from the settings menu; when the editor is not running, anything other
    /// than touch uses accelerometer steering.
    /// </summary>
    private UISettingsMenu.inputType inputControls;

    private DebugLocalInputController debugInputController;

    public void RefreshInputControls()
    {
        if(UImanager.Instance != null)
        {
            inputControls = UImanager.Instance.settingsMenu.controlsState;
        }
    }

    protected void Start()
    {
        // With no UI manager or HUD, inputControls keeps its default and the keyboard controller
        // supplies the buttons.
        if(UImanager.Instance != null && UImanager.Instance.racingHUD != null)
        {
            RefreshInputControls();
        }
        else
        {
            debugInputController = new DebugLocalInputController(this);
        }
    }

    protected override void UpdateInput(float deltaTime)
    {
        if (debugInputController != null)
        {
            debugInputController.Update();
        }

        // Defaults to 1 when no UI manager exists, leaving the steering rates unscaled.
        float steeringSens = 1;
        if (UImanager.Instance != null)
        {
            steeringSens = UImanager.Instance.settingsMenu.steeringSensitivity;
        }

        if (UImanager.Instance != null && UImanager.Instance.racingHUD != null)
        {
            UImanager.Instance.racingHUD.UpdateInput(this);
        }

        if (Application.isEditor || inputControls == UISettingsMenu.inputType.touch)
        {
            if (SteerLeftButton)
            {
                // Pressing toward the side the wheel already points uses the attack rate; from
                // centre or the other side it uses the faster counter-steer rate. With
                // counter-steer 4, sensitivity 1 and dt 0.02, pressing left at +0.3 gives 0.22.
                if (SteeringAngle < 0)
                {
                    SteeringAngle -= steeringRateAttack * deltaTime * steeringSens;
                }
                else
                {
                    SteeringAngle -= steeringRateCounterSteer * deltaTime * steeringSens;
                }
            }
            else if (SteerRightButton)
            {
                if (SteeringAngle > 0)
                {
                    SteeringAngle += steeringRateAttack * deltaTime * steeringSens;
                }
                else
                {
                    SteeringAngle += steeringRateCounterSteer * deltaTime * steeringSens;
                }
            }
            else
            {
                // The angle moves toward zero by one step and snaps to exactly zero once it is
                // within a step, so it never overshoots past centre.
                float rate = steeringRateRelease * deltaTime * steeringSens;
                if (SteeringAngle > rate)
                {
                    SteeringAngle -= rate;
                }
                else if (SteeringAngle < -rate)
                {
                    SteeringAngle += rate;
                }
                else
                {
                    SteeringAngle = 0;
                }
            }
        }
        else // device
        {
            var gm = GameManager.Instance;
            if (gm != null)
            {
                var value = Mathf.Clamp(Input.acceleration.x, -1, 1);
                float inputSens = gm.deviceInputSensitivity;
                AnimationCurve normalCurve = gm.deviceInputCurve;
                // Tilt is clamped to ±1, scaled by device and menu sensitivity, and shaped by the
                // curve evaluated at its magnitude, so the curve can soften small tilts.
                SteeringAngle = value * inputSens * steeringSens * normalCurve.Evaluate(Mathf.Abs(value)) * maxSteeringAngle;
            }
            else
            {
                SteeringAngle = Input.acceleration.x * maxSteeringAngle;
            }
        }
        // Both button and tilt paths end within ±maxSteeringAngle.
        SteeringAngle = Mathf.Clamp(SteeringAngle, -maxSteeringAngle, maxSteeringAngle);
    }
}

public class PlayerInputLocalSender : PlayerInputLocal
{
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void UpdateInput(float deltaTime)
    {
        base.UpdateInput(deltaTime);
    }

    // Called on scene synchronisation
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Write our state to the stream
        if (stream.isWriting)
        {
            // Nothing is written while the racer has no race logic or is still on the starting
            // grid.
            if (vehicle.RaceLogic == null || vehicle.RaceLogic.racerInfo.State == Racer.RaceState.StartingGrid)
            {
                return;
            }

            // Pack up our race controls
            short packedControls = GetPackedControls(SteeringAngle, SteerLeftButton, SteerRightButton, AccelButton > 0.5f, BrakeButton, Neutral);

            // Send player data
            Vector3 velocity = GetComponent<Rigidbody>().velocity;
            // Only the horizontal plane is sent; height is left to the receiving side.
            Vector2 currentVel = new Vector2(velocity.x, velocity.z);
            Vector2 currentPos = new Vector2(transform.position.x, transform.position.z);
            // Yaw is mapped to 0–360 around the up axis: facing −x gives an angle of 90, and the
            // negative dot with right turns it into 270.
            float yaw = Vector3.Angle(Vector3.forward, transform.forward);
            if (Vector3.Dot(transform.forward, Vector3.right) < 0)
            {
                yaw = 360 - yaw;
            }

            // Pack up the lap and lap progression
            Racer racerInfo = logic.racerInfo; 
            // The lap is narrowed to a short for the stream.
            short encodedLap = (short)logic.racerInfo.CurrentLap;
            float progression = logic.racerInfo.CurrentLapProgression;

            // If host, we should update the authorative race progress. Using the inputs
            // of clients is error prone to timing problems.
            if (PhotonNetwork.isMasterClient)
            {
                racerInfo.RegisterRaceProgress(PhotonNetwork.time, encodedLap, progression);
            }

            // PlayerInputRemote reads these six values in this same order, so the two must change
            // together.
            stream.Serialize(ref packedControls);
            stream.Serialize(ref currentPos);
            stream.Serialize(ref currentVel);
            stream.Serialize(ref yaw);

            stream.Serialize(ref encodedLap);
            stream.Serialize(ref progression);
        }
    }
}
