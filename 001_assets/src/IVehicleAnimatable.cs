/// <summary>
/// Read-only float queries for steering, throttle and wheel speed, none taking arguments.
/// </summary>
public interface IVehicleAnimatable
{
	float GetNormalisedSteeringAngle();
	float GetSteeringAngleLeft();
	float GetSteeringAngleRight();
	float GetNormalisedThrottlePosition();
	float GetWheelRotationSpeed();
}
