/*
 * Debug panel for forcing race outcomes. Open shows the singleplayer or the multiplayer button set
 * according to the game state. Each button hides the pause menu and ends the race early through
 * RaceManager, either with a set star count for the current round or at a given finishing
 * position. A further button simulates a lost connection.
 */
using UnityEngine;

public class UIDebugRaceMenu : UIsingletonAccess {

	public GameObject sp;
	public GameObject mp;

	public void Open() {
		// In any other state both sets keep their previous visibility.
		if (game.state == GameManager.State.SingleplayerRace) {
			sp.SetActive(true);
			mp.SetActive(false);
		}
		else if (game.state == GameManager.State.MultiplayerRace) {
			sp.SetActive(false);
			mp.SetActive(true);
		}
		gameObject.SetActive(true);
	}

	public void Close() {
		gameObject.SetActive(false);
	}

	//back btn
	public void OnHideBtn() {
		Close();
	}


	public void OnFinish3StarsBtn() {
		UI.racingHUD.pauseMenu.SetActive(false);
		// Stars are set on the current round data before the race is forced to end.
		game.playerSettings.CurrentRoundData.stars = 3;
		RaceManager.Instance.OverrideFinishRace();
	}
	public void OnFinish2StarsBtn() {
		UI.racingHUD.pauseMenu.SetActive(false);
		game.playerSettings.CurrentRoundData.stars = 2;
		RaceManager.Instance.OverrideFinishRace();
	}
	public void OnFinish1StarsBtn() {
		UI.racingHUD.pauseMenu.SetActive(false);
		game.playerSettings.CurrentRoundData.stars = 1;
		RaceManager.Instance.OverrideFinishRace();
	}
	public void OnFinish0StarsBtn() {
		UI.racingHUD.pauseMenu.SetActive(false);
		game.playerSettings.CurrentRoundData.stars = 0;
		RaceManager.Instance.OverrideFinishRace();
	}

	public void On1stBtn() {
		UI.racingHUD.pauseMenu.SetActive(false);
		// The argument is the finishing position; 1st, 2nd, 3rd and 8th are offered.
		RaceManager.Instance.OverrideFinishRace(1);
	}
	public void On2ndBtn() {
		UI.racingHUD.pauseMenu.SetActive(false);
		RaceManager.Instance.OverrideFinishRace(2);
	}
	public void On3rdBtn() {
		UI.racingHUD.pauseMenu.SetActive(false);
		RaceManager.Instance.OverrideFinishRace(3);
	}
	public void On8thBtn() {
		UI.racingHUD.pauseMenu.SetActive(false);
		RaceManager.Instance.OverrideFinishRace(8);
	}



	public void OnLostConnectionBtn() {
		// The race is paused before the connection loss is simulated.
		RaceManager.Instance.Pause();
		UI.racingHUD.pauseMenu.SetActive(false);
		RaceManager.Instance.SimulateLostConnection();
	}
}
