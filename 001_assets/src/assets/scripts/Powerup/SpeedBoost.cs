/*
 * Attaches a five-second effect to the user. When the effect begins, the boost animation plays,
 * along with the sound if one is set, and each update applies the boost.
 */
using UnityEngine;

public class SpeedBoost : PowerupBase
{
	public override string PowerupType { get { return "SpeedBoost"; } }

	public float effectTime = 5;

	public override void UseItem(VehicleBase launchingVehicle, PowerupManager powerupManager)
	{
		PowerupEffect.CreateAttachedEffect(launchingVehicle, this, effectTime);

		base.UseItem(launchingVehicle, powerupManager);
	}

	public override void OnEffectBegin(PowerupEffect effect)
	{
		effect.attachedVehicle.Animator.PlayBoostEvent();
		// play sfx
		if (usePowerupSound != null)
			AudioSource.PlayClipAtPoint(usePowerupSound, effect.attachedVehicle.transform.position);
	}

	public override void OnEffectUpdate(PowerupEffect effect)
	{
		// modify speed
		effect.attachedVehicle.ApplyBoost();
	}
}
