/*
 * Runs the in-race HUD. The race code calls the On... event methods to update the countdown,
 * flags, wrong-way icon, action button and the widget set chosen by the current round mode.
 * On-screen buttons only set boolean flags in their press and release handlers. UpdateInput copies
 * those flags into a PlayerInputLocal, and the action press is consumed once. Open resets HUD
 * state, the widget set is opened only when vehicles are created, and Close stops it and destroys
 * the racer markers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BrameRel;
using RaceTrack = BrameRel.RaceTrack;

/// <summary>
/// An NGUI menu displayed on top of racing that handles user input and
/// helps display race information.
/// </summary>
public class UIRacingHUD : UImenu
{
	public bool DebugMode;
	public UIDebugRaceMenu debugMenu;
	public GameObject pauseMenu;
	public GameObject LostConnectionPopup;
	/// <summary>
	/// Indexed by the round mode cast to int. Entries may be null, which Open checks for.
	/// </summary>
	public List<UIHUDWidgetSet> widgetSets;
	public GameObject[] controlSets;
	public UI2DSprite actionBtnItemSprite;
	public GameObject actionBtn;
	public GameObject wrongWayIcon;
	public UIHUDreadyGo readyGo;
	public UIHUDflags flags;
	public UIBoosterMiniIcons miniBoosterIcons;
	public MiniMapHUD miniMapHUD;
	public GameObject holdGasPopup;
	public bool holdGasPopupCancelled;
	
	/// <summary>
	/// Written by the press and release handlers below and read by UpdateInput.
	/// </summary>
	bool	AccelBtnState;
	bool	BrakeBtnState;
	bool	SteerLeftBtnState;
	bool	SteerRightBtnState;
	/// <summary>
	/// One-shot latch: OnActionBtn sets it and UpdateInput clears it after firing the action once.
	/// </summary>
	bool	ActionButtonState;

	// Racer Markers
	List<MarkerUI>		markers;

	public UIHUDWidgetSet widgetSet
	{
		get
		{
			// Requires the list to have an entry at the mode's int value; for example, mode value
			// 2 returns widgetSets[2].
			return widgetSets[(int)RaceManager.Instance.currentRoundInfo.mode];
		}
	}


	public override void Open()
	{
		UICurrencyDisplay.ignoreChanges = false;
		UImanager.Instance.common.currencyDisplay.Refresh();
		miniBoosterIcons.Refresh();

		// Button states are cleared so nothing held in an earlier race carries into this one.
		AccelBtnState = false;
		BrakeBtnState = false;
		SteerLeftBtnState = false;
		SteerRightBtnState = false;
		GetComponent<UIPanel>().alpha = 1f;

		UI.common.SetBackBtnText("PAUSE");
		UI.common.ShowBackBtn(!Tutorial.active);

		base.Open();
		
		SetActionBtn(null);
		
		pauseMenu.SetActive(false);
		LostConnectionPopup.SetActive(false);
		wrongWayIcon.SetActive(false);
		
		this.holdGasPopup.SetActive(false);
		this.holdGasPopupCancelled = false;

		readyGo.Clear();
		flags.Close();
		RefreshControls();
		// Every widget set is closed here. The one for the current mode is opened later, by
		// OnVehiclesCreated.
		foreach (UIHUDWidgetSet widgetSet in widgetSets)
		{
			if (widgetSet != null)
				widgetSet.Close();
		}
		
		if (DebugMode)
		{
			debugMenu.Open();
		}
		else
		{
			debugMenu.Close();
		}

		if (miniMapHUD != null)
		{
			miniMapHUD.Open();
		}
	}


	public override void Close(bool transition)
	{
		pauseMenu.SetActive(false);
		LostConnectionPopup.SetActive(false);
		// Only the current mode's widget set is stopped.
		widgetSet.Stop();
		
		if (miniMapHUD != null)
		{
			miniMapHUD.Close();
		}

		DestroyMarkers();

		base.Close(transition);
	}
	


	/// <summary>
	/// Regaining focus is treated as a resume. When the app resumes outside a tutorial,
	/// OnApplicationPause(false) pauses the race, so the player returns to the pause menu.
	/// </summary>
	void OnApplicationFocus(bool focusStatus)
	{
		if (focusStatus) // if state is RESUMED
			OnApplicationPause( false );
	}
	void OnApplicationPause(bool paused)
	{
		if (!paused && !Tutorial.active)
			Pause();
	}

	public void OpenLostConnectionPopup()
	{
		LostConnectionPopup.SetActive(true);
	}
	
	public void OnVehiclesCreated()
	{
		widgetSet.Open();
	}
	
	public void OnCountdownBegin(bool autoCountdown)
	{
		readyGo.SetToReady(autoCountdown);
	}

	public void SetCountdownTimeRemaining(float timeInSeconds)
	{
		readyGo.SetCountdownTimeRemaining(timeInSeconds);
	}
	
	public void OnLocalPlayerStartRace()
	{
		readyGo.SetToGo();
		flags.Open(UIHUDflags.FlagType.green);

		// Both timers are started by string name. Unity's StopCoroutine(string) can cancel only
		// coroutines started that way, which OnAccellPedalPress relies on.
		if (Tutorial.active)
			StartCoroutine("tutorialPopupTimer");
		else
			StartCoroutine("HoldGasPopupTimer");
	}
	
	public void OnLocalPlayerCompleteLap()
	{
		widgetSet.OnCompleteLap();
	}
	
	// Called when we successfully pick up an item, update any overlays etc...
	public void OnLocalPlayerPickupItem(RaceTrack.TrackItemInfo itemInfo)
	{
		widgetSet.OnPickupItem(itemInfo);

		// For coins, the item's world position is converted to viewport coordinates of the camera
		// that renders its layer, and that point is the origin of the currency-gain effect.
		if (itemInfo.templateName == "Coin")
		{
			Camera camera = NGUITools.FindCameraForLayer(itemInfo.TrackItem.gameObject.layer);
			Vector3 cPos = camera.WorldToViewportPoint(itemInfo.TrackItem.transform.position);
			UI.common.currencyDisplay.AddSingleCurrency(cPos, CurrencyType.coins);
		}
	}
	
	public void OnLocalPlayerPickupPowerUp()
	{
		// Reads the powerup the local vehicle now carries. A null value hides the action button.
		PowerupBase pup = RaceManager.Instance.LocalPlayer.Vehicle.RaceLogic.carriedPowerup;
		
		SetActionBtn(pup);
	}
	
	public void OnWrongWay(bool state)
	{
		wrongWayIcon.SetActive(state);
	}
	
	public void OnLocalPlayerBeginFinalLap()
	{
		flags.Open(UIHUDflags.FlagType.white);
	}
	
	public void OnLocalPlayerUsePowerUp(PowerupBase powerUp)
	{
		// remove powerup icon from UI
		SetActionBtn(null);
	}

	public void OnPlayerCrossedFinishline()
	{
		flags.Open(UIHUDflags.FlagType.checkered);
	}
	
	public void OnRacerFinishedRace()
	{
		widgetSet.OnRacerFinishedRace();
	}
	
	
	/// <summary>
	/// The back button is hidden while the pause menu is up, and Unpause shows it again.
	/// </summary>
	public void Pause()
	{
		UI.common.ShowBackBtn(false);
		RaceManager.Instance.Pause();
		pauseMenu.SetActive(true);
	}
	
	public void Unpause()
	{
		RaceManager.Instance.Unpause();
		pauseMenu.SetActive(false);
		UI.common.ShowBackBtn(true);
	}
	
	public void RefreshControls()
	{
		// controlSets is matched to inputType by position: tilt is 0 and touch is 1. With touch
		// selected, controlSets[1] is activated and every other set is deactivated. The
		// post-increment compares before advancing t.
		UISettingsMenu.inputType type = UI.settingsMenu.controlsState;
		
		int t = 0;
		foreach (GameObject go in controlSets)
		{
			if ((int)type == (t++))
				go.SetActive(true);
			else
				go.SetActive(false);
		}
	}
	
	void SetActionBtn(PowerupBase powerUp)
	{
		if(powerUp == null)
		{
			actionBtnItemSprite.sprite2D = null;
			actionBtn.SetActive(false);
		}
		else
		{
			actionBtnItemSprite.sprite2D = powerUp.icon;
			actionBtn.SetActive(true);
		}
	}

	IEnumerator HoldGasPopupTimer()
	{
		// Three seconds after the start, the hold-gas hint appears unless the accelerator has
		// already been pressed.
		yield return new WaitForSeconds(3);

		if (holdGasPopupCancelled == false)
			holdGasPopup.SetActive(true);
	}


	/// <summary>
	/// Display the tutorial popups
	/// </summary>
	/// <returns>The popup timer.</returns>
	IEnumerator tutorialPopupTimer()
	{
		yield return new WaitForSeconds(2);
		// Compares the current round with the first round of group 6 to choose the tutorial step.
		bool isFirstTutorialRace = GameManager.Instance.playerSettings.currentRound == RoundDatabase.Instance.roundGroups[6].rounds[0];
		if (isFirstTutorialRace)
			Tutorial.DoStep(Tutorial.EVENTS.TUTORIAL_RACE_ACCELERATE); //tutorial 2
		else
			Tutorial.DoStep(Tutorial.EVENTS.TUTORIAL_RACE_8); //tutorial 7
	}
	
	/// <summary>
	/// Builds a new marker list and creates a marker anchored to the "Head01" child of each racer
	/// that is not the local human. Markers join the list through the creation callback, and
	/// ShowMarkers shows whatever the list holds when it runs.
	/// </summary>
	public void SetupMarkers(List<Racer> racers)
	{
		markers = new List<MarkerUI>();
		MarkerManager.LocalPlayer = RaceManager.Instance.LocalPlayer.Vehicle.transform;
		foreach (Racer racer in racers)
		{
			if (!racer.IsLocalHuman())
			{
				Transform locatorTransform = racer.Vehicle.transform.FindFirstChild("Head01");
				MarkerUI.CreateMarkerFromGameCenter(racer.Playerinfo, 0, locatorTransform, transform, Camera.main, (marker, index) =>
                {
					markers.Add(marker);
				});
			}
		}
		
		ShowMarkers();
	}
	
	public void DestroyMarkers()
	{
		if (markers != null)
		{
			foreach (MarkerUI marker in markers)
			{
				// Marker objects are destroyed immediately, and the list is emptied but kept
				// non-null.
				DestroyImmediate(marker.gameObject);
			}
			markers.Clear();
		}
	}
	
	public void ShowMarkers()
	{
		if (markers == null)
			return;
		foreach (MarkerUI marker in markers)
		{
			marker.Show();
		}
	}
	
	public void HideMarkers()
	{
		if (markers == null)
			return;
		foreach (MarkerUI marker in markers)
		{
			marker.Hide();
		}
	}
	
	
	public void OnBackButton()
	{
		// The back button is ignored once the race state is "Finished".
		if (RaceManager.Instance.currentState == "Finished")
            return;

		Pause();
	}
	
	public void OnResumeBtn()
	{
		Unpause();
	}
	
	public void OnExitBtn()
	{
		UI.LoadingScreen.DoRaceExit();
	}

	public void UpdateInput(PlayerInputLocal input)
	{
		if (input != null)
		{
			// The accelerator is sent as an analogue value: 1 when held, 0 otherwise.
			input.AccelButton = AccelBtnState ? 1f:0f;
			input.BrakeButton = BrakeBtnState;
			input.SteerLeftButton = SteerLeftBtnState;
			input.SteerRightButton = SteerRightBtnState;
			if (ActionButtonState)
			{
				input.OnActionButton();
				ActionButtonState = false;
			}
		}
	}

	/// <summary>
	/// The first accelerator press cancels the pending hint timer and hides the hint. The cancelled
	/// flag stops this from repeating on later presses.
	/// </summary>
	public void OnAccellPedalPress()
	{
		if (holdGasPopupCancelled == false)
		{
			StopCoroutine("HoldGasPopupTimer");
			holdGasPopup.SetActive(false);
			holdGasPopupCancelled = true;
		}

		AccelBtnState = true;
	}
	
	public void OnAccellPedalRelease()
	{
		AccelBtnState = false;
	}

	public void OnBrakePedalPress()
	{
		BrakeBtnState = true;
	}
	
	public void OnBrakePedalRelease()
	{
		BrakeBtnState = false;
	}
	
	public void OnSteerLeftPress()
	{
		SteerLeftBtnState = true;
	}
	
	public void OnSteerLeftRelease()
	{
		SteerLeftBtnState = false;
	}
	
	public void OnSteerRightPress()
	{
		SteerRightBtnState = true;
	}
	
	public void OnSteerRightRelease()
	{
		SteerRightBtnState = false;
	}
	
	public void OnActionBtn()
	{
		ActionButtonState = true;
	}
}
