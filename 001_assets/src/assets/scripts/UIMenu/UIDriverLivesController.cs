/*
 * Shows the current driver's remaining lives and helmet and keeps the count current as lives
 * regenerate. Open loads the player's driver and calls Refresh, which remembers that driver.
 * Update then checks its regeneration about once a second with the current UTC ticks and redraws
 * when the call reports a change.
 */
using UnityEngine;
using System;

public class UIDriverLivesController : MonoBehaviour {

	public UILabel livesLabel;
	public UI2DSprite helmetSprite;
	public GameObject lifePrefab;
	public float spacing;

	/// <summary>
	/// Seconds since the last regeneration check; reset after each check.
	/// </summary>
	private float timeSinceLastLivesRefresh = 0f;
	private DriverData currentDriverData;

	protected void Update() {
		timeSinceLastLivesRefresh += Time.deltaTime;

		if (timeSinceLastLivesRefresh > 1f) {

			//check if we need to refresh, if so Refresh() is automatically called
			if (currentDriverData.Lives.UpdateRegeneration(DateTime.UtcNow.Ticks, currentDriverData.maxRegenLives, currentDriverData.LifeRegenSeconds)) {
				Refresh(currentDriverData);
			}			
			timeSinceLastLivesRefresh = 0f;
		}
	}


	public void Open(bool useLife) {
		// During the tutorial the widget stays hidden.
		if (Tutorial.active)
			return;

		gameObject.SetActive(true);

		DriverData driverData = GameManager.Instance.playerSettings.Driver;
		Refresh(driverData);

		if(useLife) {
			PlayUseLifeAnim();
		}
	}

	public void Close() {
		gameObject.SetActive(false);
	}

	public void Refresh(DriverData driver) {

		// Regeneration is updated here only when a different driver is shown.
		if (currentDriverData != driver) {
			driver.Lives.UpdateRegeneration(DateTime.UtcNow.Ticks, driver.maxRegenLives, driver.LifeRegenSeconds); //this resets the time!
		}

		currentDriverData = driver;
		// Keeps the current helmet image when the selected helmet has no icon.
		if (currentDriverData.SelectedHelmet.iconSprite != null) {
			helmetSprite.sprite2D = currentDriverData.SelectedHelmet.iconSprite;
		}

		//update texts
		livesLabel.text = driver.Lives.numLives.ToString();
	}

	public void PlayUseLifeAnim() {
		Debug.Log("playering use life anim...");
	}

	public void PlayAddLivesAnim(int numLives) {
		Debug.Log("playering add lives anim...");
	}

	public void OnClick() {
		UImanager.Instance.popups.LivesPopup.Open(currentDriverData);
	}
}
