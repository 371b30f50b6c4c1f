/*
 * Attaches an effect lasting effectTime seconds that applies mechanical failure on each update to
 * the best-placed racer other than the user.
 */
using UnityEngine;

public class SlowFirstPlace : PowerupBase
{
	public override string PowerupType { get { return "SlowFirstPlace"; } }

	public float effectTime = 3;

	public override void UseItem(VehicleBase launchingVehicle, PowerupManager powerupManager)
	{
		// item applies to first place
		PowerupEffect.CreateAttachedEffect(powerupManager.GetFirstPlaceVehicle(launchingVehicle), this, effectTime);
		base.UseItem(launchingVehicle, powerupManager);
	}

	public override void OnEffectUpdate(PowerupEffect effect)
	{
		effect.attachedVehicle.ApplyMechanicalFailure();
	}
}
