/*
 * Gives every racer except the user an attached effect lasting effectTime seconds, and each effect
 * update applies mechanical failure to that vehicle.
 */
using UnityEngine;

public class RainCloud : PowerupBase
{
	public override string PowerupType { get { return "RainCloud"; } }

	public float effectTime = 3;

	public override void UseItem(VehicleBase launchingVehicle, PowerupManager powerupManager)
	{
		// affect all other vehicles
		foreach (var vehicle in powerupManager.GetAllVehicles(launchingVehicle))
			PowerupEffect.CreateAttachedEffect(vehicle, this, effectTime);


		base.UseItem(launchingVehicle, powerupManager);
	}

	public override void OnEffectUpdate(PowerupEffect effect)
	{
		// apply mechanical failure
		effect.attachedVehicle.ApplyMechanicalFailure();
	}
}
