using UnityEngine;

public class MechanicalFailure : PowerupBase 
{ 
	//Public Variables
	public float effectTime = 3;
	
    public override string PowerupType { get { return "MechanicalFailure"; } }

	public override void UseItem(VehicleBase launchingVehicle, PowerupManager powerupManager)
	{
		//MechanicalFailure is an effect, not a projectile
		//Create an attached effect
		PowerupEffect.CreateAttachedEffect(launchingVehicle, this, effectTime);
		
        //Then send Back Use Item
        base.UseItem(launchingVehicle, powerupManager);
	}
	
	/// <summary>
	/// Runs every frame while the effect lasts, so the failure is reapplied for effectTime seconds
	/// of race time.
	/// </summary>
	public override void OnEffectUpdate(PowerupEffect effect)
	{
		//Stop the attached vehicle from accelerating
		effect.attachedVehicle.ApplyMechanicalFailure();
	}
}
