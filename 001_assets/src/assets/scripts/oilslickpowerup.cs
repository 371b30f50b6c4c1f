using UnityEngine;

public class OilSlick : PowerupBase 
{ 
	//Public Variables
	public float effectTime = 3;
	
    public override string PowerupType { get { return "OilSlick"; } }

	public override void UseItem(VehicleBase launchingVehicle, PowerupManager powerupManager)
	{
		//OilSlick is an effect that is launched like a projectile
		
		LaunchProjectile(launchingVehicle);	
		
        //Then send Back Use Item
        base.UseItem(launchingVehicle, powerupManager);
	}

	public override void OnEffectUpdate(PowerupEffect effect)
	{
        //OilSlick has no effect, so do nothing here

	}
	
	/// <summary>
	/// Loads the prefab from Resources/Projectiles on each launch. If it is missing, nothing
	/// spawns, but UseItem still plays the sound.
	/// </summary>
	public static void LaunchProjectile(VehicleBase launchingVehicle)
	{
		string projectileName = "ProjectileOilSlick";
		TriggerPad prefab = Resources.Load<TriggerPad>("Projectiles/" + projectileName);
		if (prefab == null) {
			Debug.Log ("Projectile resource not found: " + projectileName);
			return;
		}

		// Spawns 1 unit behind the vehicle, facing the same way.
		Vector3 spawnPosition = launchingVehicle.transform.position
			- (launchingVehicle.transform.forward * 1.0f);
		
		GameObject.Instantiate (prefab, spawnPosition, launchingVehicle.transform.rotation);
	}
}
