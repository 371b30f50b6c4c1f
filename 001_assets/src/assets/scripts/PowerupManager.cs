/*
 * Loads the PowerupBase assets under Resources/Powerups into a lookup keyed by PowerupType and
 * exposes them through a static Instance set in Awake. A vehicle collects a powerup by type name
 * into RaceLogic.carriedPowerup, and using it calls the powerup's UseItem with this manager.
 * Powerups then ask the manager for target vehicles, which come from RaceManager's racer list.
 */
using System;
using System.Collections.Generic;
using BrameRel.RaceTrack;
using UnityEngine;

[RequireComponent(typeof(RaceTrack))]
public class PowerupManager : MonoBehaviour
{
	public static PowerupManager Instance { get; private set; }

	private Dictionary<string, PowerupBase> powerups;

	// Use this for initialization
	private void Awake ()
	{
		// Each Awake overwrites Instance, so the last manager to wake is the one others reach.
		Instance = this;
		powerups = new Dictionary<string, PowerupBase>();

		try
		{
			PowerupBase[] allPowerups = Resources.LoadAll<PowerupBase>("Powerups/");
			// A duplicate PowerupType makes Add throw. The catch logs the error, keeps the
			// powerups added before it and skips the rest.
			foreach (var powerup in allPowerups)
				powerups.Add(powerup.PowerupType, powerup);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	public bool OnVehicleCollectedPowerup(VehicleBase vehicle, string powerupType)
	{
		PowerupBase powerup;
		if (!TryGetPowerupFromType(powerupType, out powerup))
			return false;

		// vehicle cannot carry multiple powerups at once
		if (vehicle.RaceLogic.carriedPowerup != null)
			return false;

		// give the player the item
		vehicle.RaceLogic.carriedPowerup = powerup;

		return true;
	}

	public bool OnVehicleUsedPowerup(VehicleBase vehicle, PowerupBase powerup)
	{
		powerup.UseItem(vehicle, this);

		return true;
	}

	public bool TryGetPowerupFromType(string powerupType, out PowerupBase powerup)
	{
		if (!powerups.TryGetValue(powerupType, out powerup))
		{
			Debug.LogWarning("No powerup definition found for " + powerupType + "!");
			return false;
		}

		return true;
	}

	public VehicleBase GetFirstPlaceVehicle(VehicleBase excludeVehicle)
	{
		VehicleBase firstPlacePlayer = null;
		// 999 is a starting bound, so racers at position 999 or higher are never picked. For
		// example, with positions 1 (excluded), 2 and 3, the vehicle at position 2 is returned.
		// The result is null if no other racer qualifies.
		int smallestPos = 999;

		foreach (var racer in RaceManager.Instance.Racers)
            if (racer.RacePosition < smallestPos && racer.Vehicle != excludeVehicle)
            {
                firstPlacePlayer = racer.Vehicle;
                smallestPos = racer.RacePosition;
            }
        

		return firstPlacePlayer;
	}

	public VehicleBase[] GetAllVehicles(VehicleBase excludeVehicle)
	{
        // Passing null excludes no vehicle and returns every racer's vehicle.
        List<VehicleBase> vehicles = new List<VehicleBase>();

        foreach (var racer in RaceManager.Instance.Racers)
            if (racer.Vehicle != excludeVehicle)
                vehicles.Add(racer.Vehicle);


		return vehicles.ToArray();
	}
}
