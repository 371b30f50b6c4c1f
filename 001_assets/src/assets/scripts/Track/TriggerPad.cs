using BrameRel.RaceTrack;
using UnityEngine;

public class TriggerPad : TrackItem
{
	public string powerupType;

	private float lastContact;
	public float contactTimeout = 1.0f;

	protected override void Awake ()
	{
		lastContact = 0;

		base.Awake();
	}

	protected void Update()
	{
		if (lastContact > 0)
		{
			lastContact -= RaceManager.DeltaTime;
		}
		foreach (VehicleBase vehicle in PowerupManager.Instance.GetAllVehicles(null))
		{
			if (Vector3.Distance(vehicle.transform.position, transform.position) < collisionRadius)
				OnCollideWithVehicle(vehicle);
		}
	}

	public override bool OnCollideWithVehicle(ITrackCollidable vehicle)
	{
		if (lastContact > 0)
		{
			// keep pushing back the timeout so we dont retrigger the pad
			lastContact = contactTimeout;
			return false;
		}
		// first point of contact, set this and run around as normal
		lastContact = contactTimeout;

		if (!string.IsNullOrEmpty(powerupType))
		{
			PowerupBase powerup;
			if (!PowerupManager.Instance.TryGetPowerupFromType(powerupType, out powerup))
				return false;

			PowerupManager.Instance.OnVehicleUsedPowerup(vehicle.Transform.GetComponent<VehicleBase>(), powerup);
		}
		return false;
	}
}
