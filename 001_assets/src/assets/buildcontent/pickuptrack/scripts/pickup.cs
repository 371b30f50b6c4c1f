/*
 * Applies a track pickup to the vehicle that hits it and reports whether the pickup was taken.
 * Coin and BeatTheClock templates change the racer's stats directly, and a non-empty powerupType
 * is passed to PowerupManager, which may refuse it. Only an accepted pickup plays its sound,
 * updates the HUD when the local player took it, and destroys itself.
 */
using UnityEngine;
using BrameRel.RaceTrack;

public class Pickup : TrackItem 
{	
	//Public Variables
	public string powerupType;
	public AudioClip pickupSound;

    protected override void Awake()
    {
        // The bob's refVal is offset by the pickup's spline position times 7, so pickups at
        // different spots along the track start at different values; this is set before base.Awake
        // runs.
        SinBob bob = GetComponentInChildren<SinBob>();
        if (bob != null)
        {
            bob.refVal = itemInfo.SplineTime * 7.0f;
        }

        base.Awake();
    }

    public override bool OnCollideWithVehicle (ITrackCollidable vehicle)
	{
		bool pickupAccepted = true;
		
		bool isPowerup = false;
        VehicleBase vehicleBase = vehicle.Transform.GetComponent<VehicleBase>();
		
		//Powerup Type Not Null or Empty
		if (!string.IsNullOrEmpty(powerupType))
		{
			isPowerup = true;	
		}

        // count coins
        if (itemInfo.templateName == "Coin")
        {
            vehicleBase.RaceLogic.racerInfo.NumCoinsCollected++;
        }
        else if (itemInfo.templateName == "BeatTheClock")
        {
            // The stat changes above happen before the powerup check, so they still apply even if
            // PowerupManager later refuses a powerup on the same item.
            vehicleBase.RaceLogic.racerInfo.TotalRaceTime -= 2;
        }

		//Handle Powerup
		if (isPowerup)
		{
			// Only pickups with a powerup type can be refused; every other pickup is accepted.
			pickupAccepted = PowerupManager.Instance.OnVehicleCollectedPowerup(vehicleBase, powerupType);
		}


		if (pickupAccepted)
		{
			//Do the sound
			if (pickupSound != null)
			{
                vehicleBase.PlaySoundClip(pickupSound, 1.0f, true);
			}
			
			//UI Updates
			if (UImanager.Instance != null && vehicleBase == RaceManager.Instance.LocalPlayer.Vehicle)
			{
                UImanager.Instance.racingHUD.OnLocalPlayerPickupItem(itemInfo);
				if (isPowerup)
				{
                    UImanager.Instance.racingHUD.OnLocalPlayerPickupPowerUp();
				}
			}
			
			//Destroy this pickup
			Destroy(gameObject);
		}
		
		
		return (pickupAccepted);
	}
}
