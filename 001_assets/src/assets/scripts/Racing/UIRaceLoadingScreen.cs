/*
 * Shows a loading panel before a race and hands control over to the race once it is visible. Open
 * resets boosts and fills the labels, objectives and minimap for a tutorial, multiplayer or
 * single-player round. It then fades the panel in over 0.2 s after a 0.5 s delay. When that tween
 * completes it invokes the caller's callback and starts OnOpened. OnOpened saves settings, closes
 * leftover menus, fades the music, waits and starts the race. Close then fades the panel out and
 * tears down the minimap.
 */
using UnityEngine;
using System.Collections;

public class UIRaceLoadingScreen : MonoBehaviour
{
	public UILabel headingLabel;
	public UILabel raceDescriptionLabel;
	public UILabel raceNameLabel;
	public UIBoosterMiniIcons miniBoosterIcons;
	public UIPreRacePopup.Objective[] objectives;
	public UITexture minimapTexture;
	/// <summary>
	/// Seconds OnOpened waits between starting the music fade and starting the race.
	/// </summary>
	public float artificialDelayTime = 1f;
	
	
	public void Open(bool multiplayer, System.Action OnLoadScreenShow)
	{
		// Boosts are reset on every open, before any mode-specific content is filled in.
		GameManager.Instance.playerSettings.ResetBoosts();

		if (multiplayer)
		{
			// Booster mini icons appear only for single-player races.
			miniBoosterIcons.gameObject.SetActive(false);
		}
		else
		{
			miniBoosterIcons.gameObject.SetActive(true);
		}

		//show
		UIPanel p = GetComponent<UIPanel>();
		// The panel starts fully transparent so the later tween can fade it in. The minimap alpha
		// is restored to 1 because Close fades it to 0.
		p.alpha = 0f;
		minimapTexture.alpha = 1f;
		gameObject.SetActive(true);

		//update content
		if (Tutorial.active)
		{
			// Tutorial races blank every label and hide all objective containers, and no minimap
			// is generated for them.
			headingLabel.text = "";
			raceDescriptionLabel.text = "";
			raceNameLabel.text = "";
			foreach (UIPreRacePopup.Objective obj in objectives)
				obj.container.SetActive(false);
		}
		else if (multiplayer)
		{
			RoundDatabase.Round round = GameManager.Instance.playerSettings.currentRound;
			headingLabel.text = "Multiplayer";
			raceDescriptionLabel.text = "";
			// The track name is upper-cased and suffixed, so a track named "Dunes" shows as "DUNES
			// TRACK".
			raceNameLabel.text = round.track.name.ToUpper() + " TRACK";
			UImanager.Instance.modeMenu.preRace.RefreshObjectivesMultiplayer(objectives);
			GenerateMiniMap();
		}
		else
		{
			RoundDatabase.Round round = GameManager.Instance.playerSettings.currentRound;
			// The heading is the game's round prefix, a space, then the round number.
			headingLabel.text = GameManager.Instance.roundPrefix + " " + round.roundNumber;
			raceDescriptionLabel.text = round.GetDescriptionText();
			raceNameLabel.text = round.track.name.ToUpper() + " TRACK";
			UImanager.Instance.modeMenu.preRace.RefreshObjectives(objectives, round);
			GenerateMiniMap();
		}


		//force screen to be displayed for half a second
		Go.to(p, 0.2f, new GoTweenConfig()
				.setDelay(0.5f)
				.floatProp("alpha", 1f)
				.onComplete((thisTween) =>
		{
			// Fire the open event
			if (OnLoadScreenShow != null)
				OnLoadScreenShow();

			//start the race!
			StartCoroutine("OnOpened", multiplayer);
		}));
	}


	/// <summary>
	/// Started by name from the fade-in callback, with the multiplayer flag passed through.
	/// </summary>
	IEnumerator OnOpened(bool multiplayer)
	{
		// Settings are written to file before any menu closes or the race starts.
		GameManager.Instance.playerSettings.SaveToFile();

		//close menu
		if (UImanager.Instance.singleplayerRaceResults.gameObject.activeInHierarchy)
			UImanager.Instance.singleplayerRaceResults.Close(false);
		if (UImanager.Instance.startMenu.gameObject.activeInHierarchy)
			UImanager.Instance.startMenu.Close(false);
		
		//fade out the music
		AudioController.StopMusic(2f);
		
		yield return new WaitForSeconds(artificialDelayTime);

		//start race
		if (multiplayer)
			GameManager.Instance.StartRaceMultiplayer();
		else
			GameManager.Instance.StartRace();
		// Close runs after the race has been started, so the panel fades out over the running
		// race.
		Close();
	}

	
	/// <summary>
	/// Fades the minimap out over 1.5 s, and the panel over 2 s after a 0.2 s delay. The minimap is
	/// destroyed and the object deactivated only when the panel tween ends, about 2.2 s after the
	/// call.
	/// </summary>
	void Close()
	{
		//make sure boosts are closed
		if (UImanager.Instance.common.boosterPopup.gameObject.activeInHierarchy)
		{
			Debug.Log("booster popup was open when entering a race! Closing it...");
			UImanager.Instance.common.boosterPopup.gameObject.SetActive(false);
		}
		
		// Time.timeScale is forced to 1 whatever its previous value.
		Time.timeScale = 1f;
		
		Go.to(minimapTexture, 1.5f, new GoTweenConfig()
				.floatProp("alpha", 0f));
			
		//hide
		Go.to(GetComponent<UIPanel>(), 2f, new GoTweenConfig()
				.setDelay(0.2f)
				.floatProp("alpha", 0f)
				.onComplete((thisTween) =>
		{
			HideMiniMap();
			gameObject.SetActive(false);
		}));
	}


	/// <summary>
	/// Does nothing when no MiniMap child exists. The scene camera is the current NGUI camera if
	/// one is set, otherwise the first Camera found.
	/// </summary>
	void GenerateMiniMap()
	{
		MiniMap miniMap = GetComponentInChildren<MiniMap>();
		if(miniMap != null)
		{
			// Get the 3D camera
			Camera sceneCam = UICamera.currentCamera != null ? UICamera.currentCamera : FindObjectOfType<Camera>();

            // Get the NGUI UI camera
			Camera uiCam = FindObjectOfType<UICamera>().GetComponent<Camera>();

			miniMap.GenerateFromTrack(GameManager.Instance.playerSettings.currentRound.track, sceneCam, uiCam);
		}
	}

	/// <summary>
	/// Frees the minimap's meshes, textures and render camera, then moves the MiniMap object onto
	/// this panel's layer.
	/// </summary>
	void HideMiniMap()
	{
		MiniMap miniMap = GetComponentInChildren<MiniMap>();
		if(miniMap != null)
		{
			miniMap.DestroyMeshes();
			miniMap.DestroyTextures();
			miniMap.DestroyRenderCam();
			miniMap.gameObject.layer = this.gameObject.layer;
		}
	}
}
