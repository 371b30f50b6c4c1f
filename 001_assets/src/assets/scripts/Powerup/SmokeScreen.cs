/*
 * Attaches an effect lasting effectTime seconds to the vehicle that used it. Its per-update hook
 * is empty.
 */
using UnityEngine;

public class SmokeScreen : PowerupBase
{
	public override string PowerupType { get { return "SmokeScreen"; } }

	public float effectTime = 3;

	public override void UseItem(VehicleBase launchingVehicle, PowerupManager powerupManager)
	{
		// applies to the launching vehicle
		PowerupEffect.CreateAttachedEffect(launchingVehicle, this, effectTime);
		base.UseItem(launchingVehicle, powerupManager);
	}

	public override void OnEffectUpdate(PowerupEffect effect)
	{
	}
}
