/*
 * Shows a preview of the player's selected driver while this object is enabled. Each enable spawns
 * a fresh copy under the position transform, and disabling destroys it.
 */
using UnityEngine;

public class UILevelMapDriverRTT : MonoBehaviour 
{
	public GameObject content;
	public Transform position;
	GameObject driver;

	public void OnEnable()
	{
		content.SetActive(true);

		if (driver != null) 
			Destroy (driver);

		driver = SpawnDriver(GameManager.Instance.playerSettings.Driver, position, 1f, 0);
	}

	public void OnDisable()
	{
		content.SetActive(false);

		if (driver != null) 
			Destroy (driver);
	}

	GameObject SpawnDriver(DriverData driver, Transform pos, float animSpeed, float startTime)
	{
		GameObject driverPreview = VehicleFactory.CreateDriverFromPrefab(driver, pos);
		driverPreview.transform.localPosition = Vector3.zero;
		driverPreview.transform.localRotation = Quaternion.identity;
		driverPreview.transform.localScale = Vector3.one;
		
		Animation driverAnimationComponent = driverPreview.GetComponentInChildren<Animation>();
		
		driverAnimationComponent.Play("Idle");
		// OnEnable passes a start time of zero and a speed of one, so Idle plays from its
		// beginning at normal speed.
		driverAnimationComponent["Idle"].normalizedTime = startTime;
		
		foreach (AnimationState state in driverAnimationComponent)
			state.speed = animSpeed;
		
		return driverPreview;
	}
}
