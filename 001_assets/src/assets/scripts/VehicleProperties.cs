using System;
using UnityEngine;

/// <summary>
/// Serializable so it can be edited as a nested field. CreateWheels places each wheel at half the
/// track and wheelbase values from the centre.
/// </summary>
[Serializable]
public class VehicleProperties {
	/// <summary>
	/// Wheelbase, in metres
	/// </summary>
	public float wheelbase = 1.02f;
	/// <summary>
	/// Ride height, in metres
	/// </summary>
	public float rideHeight = 0.2f;
	/// <summary>
	/// Wheel track, front, in metres
	/// </summary>
	public float frontTrack = 0.82f;
	/// <summary>
	/// Wheel track, rear, in metres
	/// </summary>
	public float rearTrack = 0.85f;

	/// <summary>
	/// Tyre diameter, front, in metres
	/// </summary>
	public float frontTyreDiameter = 0.3f;
	/// <summary>
	/// Tyre diameter, rear, in metres
	/// </summary>
	public float rearTyreDiameter = 0.31f;

	/// <summary>
	/// Tyre width, in metres
	/// </summary>
	public float frontTyreWidth = 0.1f; // 3.9" 
	
	/// <summary>
	/// Tyre width, in metres
	/// </summary>
	public float rearTyreWidth = 0.12f; // 4.7"
}
