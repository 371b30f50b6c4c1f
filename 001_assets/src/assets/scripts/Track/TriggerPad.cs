using BrameRel.RaceTrack;
using UnityEngine;

public class TriggerPad : TrackItem
{
	public string powerupType;

	private float contactCooldown;
	public float contactTimeout = 1.0f;

	protected override void Awake ()
	{
		contactCooldown = 0;

		base.Awake();
	}

	protected void Update()
	{
		// The cooldown counts down in race time and may go below zero. Any value at or below zero
		// lets the pad fire.
		if (contactCooldown > 0)
		{
			contactCooldown -= RaceManager.DeltaTime;
		}
		// Every vehicle inside collisionRadius calls OnCollideWithVehicle each frame, refreshing
		// the cooldown. The pad therefore fires on first contact, and again only after no vehicle
		// has been in range for contactTimeout.
		foreach (VehicleBase vehicle in PowerupManager.Instance.GetAllVehicles(null))
		{
			if (Vector3.Distance(vehicle.transform.position, transform.position) < collisionRadius)
				OnCollideWithVehicle(vehicle);
		}
	}

	public override bool OnCollideWithVehicle(ITrackCollidable vehicle)
	{
		if (contactCooldown > 0)
		{
			// keep pushing back the timeout so we dont retrigger the pad
			contactCooldown = contactTimeout;
			return false;
		}
		// first point of contact, set this and run around as normal
		contactCooldown = contactTimeout;

		// An empty powerupType still starts the cooldown but uses nothing. The method always
		// returns false.
		if (!string.IsNullOrEmpty(powerupType))
		{
			PowerupBase powerup;
			if (!PowerupManager.Instance.TryGetPowerupFromType(powerupType, out powerup))
				return false;

			// The powerup is used at once on the touching vehicle, not handed to it to carry.
			PowerupManager.Instance.OnVehicleUsedPowerup(vehicle.Transform.GetComponent<VehicleBase>(), powerup);
		}
		return false;
	}
}
