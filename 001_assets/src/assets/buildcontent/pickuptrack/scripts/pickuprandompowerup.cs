using System;
using UnityEngine;

public class PickupRandom : PowerupBase 
{
	//Public Variables
	public float effectTime = 3;

    public override string PowerupType { get { return "Random"; } }

	/// <summary>
	/// Attaches an effect lasting effectTime, then base plays the use sound. OnEffectUpdate is
	/// empty, so the effect only runs out its time.
	/// </summary>
	public override void UseItem(VehicleBase launchingVehicle, PowerupManager powerupManager)
	{
		//PickupRandom is an effect, not a projectile
		//Create an attached effect
		PowerupEffect.CreateAttachedEffect(launchingVehicle, this, effectTime);
		
        //Then send Back Use Item
        base.UseItem(launchingVehicle, powerupManager);
	}
	
	public override void OnEffectUpdate(PowerupEffect effect)
	{
	}
}
