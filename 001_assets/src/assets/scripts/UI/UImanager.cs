/*
 * Singleton hub for the game's menus. It holds references to every screen, initialises them in
 * order and routes race events and the back and next buttons to whichever screen is active.
 * OpenMenu maps a State value to the matching screen's Open. Update turns Escape and the Menu key
 * into back-button presses, but only in contexts where back navigation applies.
 */
using System.Collections.Generic;
using UnityEngine;

public class UImanager : UIsingletonAccess {
	public delegate void eventHandler();

	public enum State {
		none = -1,
		startMenu,
		shop,
		modeMenu,
		racingHUD,
		singleplayerResults,
		multiplayerResults,
		multiplayerPodium
	}

	public event eventHandler OnBackButton;
	public event eventHandler OnNextButton;

	private static UImanager instance;
	/// <summary>
	/// Found lazily with FindObjectOfType and marked DontDestroyOnLoad so it survives scene loads.
	/// It can return null when no UImanager exists.
	/// </summary>
	public static UImanager Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType<UImanager>();
				if (instance != null) {
					DontDestroyOnLoad(instance.gameObject);
				}
			}
			return instance;
		}
	}

	public UICommonElements common;
	public UIStartMenu startMenu;
	public UIShopMenu shopMenu;
	public UIModeMenu modeMenu;
	public UIPreRacePopup preRacePopup;
	public UIRacingHUD racingHUD;
	public UIsingleplayerRaceResults singleplayerRaceResults;
	public UImultiplayerRaceResults multiplayerRaceResults;
	public UImultiplayerPodium multiplayerPodium;
	public UIRaceLoadingScreen RaceLoadingScreen;
	public UILoadingScreen LoadingScreen;
	public UIBuyCurrencyMenu buyCurrencyMenu;
	public UISettingsMenu settingsMenu;
	public UIPopupsContainer popups;
	public State state = State.none;

	/// <summary>
	/// The tutorial is initialised first. The shared chrome is opened before the start menu, whose
	/// Open uses the common back button and social sidebar.
	/// </summary>
	public void Init () {
		Tutorial.Instance.Init();
		common.Init();
		modeMenu.Init();
		shopMenu.Init();
		racingHUD.Init();
		singleplayerRaceResults.Init();
		multiplayerRaceResults.Init();
		multiplayerPodium.Init();
		settingsMenu.Init();
		common.Open();
		startMenu.Open();
		buyCurrencyMenu.Init();
		RaceLoadingScreen.gameObject.SetActive(false);
		popups.Init();
	}
	
	public void OnPlayerCrossedFinishline() {
		racingHUD.OnPlayerCrossedFinishline();
	}

	public void OnPostRace() {
		// The HUD fades over 0.3 s and closes without a transition once the fade completes, while
		// the results screen opens right away.
		racingHUD.FadeOut(0.3f, 0f, delegate (AbstractGoTween thisTween) {
			racingHUD.Close(false);
		});
		if (game.state == GameManager.State.SingleplayerRace) {
			singleplayerRaceResults.Open();
		} else if(game.state == GameManager.State.MultiplayerRace) {
			multiplayerRaceResults.Open();
			// The next button is hidden on multiplayer results.
			common.ShowNextBtn(false);
		}
	}

	public void RefreshMultiplayerResults(List<Racer> racers, bool allHumansFinished) {
		multiplayerRaceResults.RefreshResults(racers, allHumansFinished);
	}

	public void OnLostConnection() {
		racingHUD.OpenLostConnectionPopup();
	}

	public void OpenMenu(State nextState) {
		// racingHUD has no case here, so requests for it do nothing, like none but without the log
		// message.
		switch (nextState) {
		case State.none:
			Debug.Log("ignoring request to to open menu 'none'");
			break;
		case State.startMenu:
			startMenu.Open();
			break;
		case State.shop:
			shopMenu.Open();
			break;
		case State.modeMenu:
			modeMenu.Open(UIModeMenu.State.dualview);
			break;
		case State.singleplayerResults:
			singleplayerRaceResults.Open();
			break;
		case State.multiplayerResults:
			multiplayerRaceResults.Open();
			break;
		case State.multiplayerPodium:
			multiplayerPodium.Open();
			break;
		}
	}

	private void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Escape only counts as back while the mode menu, the shop or the racing HUD is
			// active.
			if(!modeMenu.gameObject.activeInHierarchy &&
				!shopMenu.gameObject.activeInHierarchy &&
				!racingHUD.gameObject.activeInHierarchy
				) {
				return;
			}
			// Escape is also ignored while settings, a results screen, the pause menu, the
			// tutorial or any popup is showing.
			if (
				settingsMenu.gameObject.activeInHierarchy ||
				singleplayerRaceResults.gameObject.activeInHierarchy ||
				multiplayerRaceResults.gameObject.activeInHierarchy ||
				racingHUD.pauseMenu.gameObject.activeInHierarchy ||
				Tutorial.active ||
				popups.IsAnyOpen()
			) {
				return;
			}
			OnBackBtn();
		}
		// The Menu key acts as back only during a race that is not paused and has no tutorial
		// running.
		if (Input.GetKeyDown(KeyCode.Menu) && racingHUD.gameObject.activeInHierarchy && !racingHUD.pauseMenu.gameObject.activeInHierarchy && !Tutorial.active) {
			OnBackBtn();
		}
	}

	public void OnNextBtn() {
		if (OnNextButton != null) {
			OnNextButton();
		}
	}

	/// <summary>
	/// When several screens are active, the racing HUD takes priority, then the mode menu, then the
	/// shop.
	/// </summary>
	public void OnBackBtn() {
		if (racingHUD.gameObject.activeInHierarchy) {
			racingHUD.OnBackButton();
		} else if (modeMenu.gameObject.activeInHierarchy) {
			modeMenu.OnBackButton();
		} else if (shopMenu.gameObject.activeInHierarchy) {
			shopMenu.OnBackButton();
		}
	}
}
