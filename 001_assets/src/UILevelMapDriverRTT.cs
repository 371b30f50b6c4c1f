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
		GameObject vehiclePreview = VehicleFactory.CreateDriverFromPrefab(driver, pos);
		vehiclePreview.transform.localPosition = Vector3.zero;
		vehiclePreview.transform.localRotation = Quaternion.identity;
		vehiclePreview.transform.localScale = Vector3.one;
		
		Animation driverAnimationComponent = vehiclePreview.GetComponentInChildren<Animation>();
		
		driverAnimationComponent.Play("Idle");
		driverAnimationComponent["Idle"].normalizedTime = startTime;
		
		foreach (AnimationState state in driverAnimationComponent)
			state.speed = animSpeed;
		
		return vehiclePreview;
	}
}
