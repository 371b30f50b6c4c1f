/*
 * Attaches an effect lasting effectTime seconds to the vehicle that used it. Its update hook is
 * empty.
 */
using UnityEngine;

public class Spanner : PowerupBase
{
	public override string PowerupType { get { return "Spanner"; } }

	public float effectTime = 3;

	public override void UseItem(VehicleBase launchingVehicle, PowerupManager powerupManager)
	{
		// applies to oneself
		PowerupEffect.CreateAttachedEffect(launchingVehicle, this, effectTime);

		base.UseItem(launchingVehicle, powerupManager);
	}

	public override void OnEffectUpdate(PowerupEffect effect)
	{
	}
}
