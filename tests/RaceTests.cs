using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
	// a save past the tutorial: the game's own setting turned off and saved, then a new start on that save
	static string BootPastTutorial()
	{
		string dir = BootTests.Boot();
		GameManager.Instance.playerSettings.tutorialActive = false;
		GameManager.Instance.playerSettings.SaveToFile();
		BootTests.Boot(dir);
		return dir;
	}

	// Play, single player, tap the round's node on the map, Next on the pre-race popup (and the avatar's button)
	static void StartRoundFromMap(int node)
	{
		UImanager ui = UImanager.Instance;
		ui.startMenu.OnPlayBtn();
		EngineHost.Run(2f);
		ui.modeMenu.singleplayerMenu.OnSinglePlayerBtnTap();
		EngineHost.Run(2f);
		UICamera.HostClick(ui.modeMenu.singleplayerMenu.levelMap.nodes[node].gameObject);
		EngineHost.Run(2f);
		ui.modeMenu.OnNextButton();
		EngineHost.Run(1f);
		if (ui.popups.avatarController.gameObject.activeInHierarchy)
		{
			ui.popups.avatarController.OnMiddleBtn();
		}
	}

	// game time until the race reaches "Racing"
	static Racer WaitForGo()
	{
		for (float t = 0f; t < 30f && RaceManager.Instance.currentState != "Racing"; t += 0.5f)
		{
			EngineHost.Run(0.5f);
		}
		Assert.Equal("Race", Application.loadedLevelName);
		Assert.Equal("Racing", RaceManager.Instance.currentState);
		return RaceManager.Instance.LocalPlayer;
	}

	// the HUD's gas held and the device tilted toward the road ahead (as a player steers by eye) until the
	// local player's race has ended
	static Racer RaceUntilFinished(float limit)
	{
		Racer player = WaitForGo();
		UImanager.Instance.racingHUD.OnAccellPedalPress();
		VehicleRaceLogic logic = player.Vehicle.GetComponent<VehicleRaceLogic>();
		for (float t = 0f; t < limit && player.State != Racer.RaceState.Finished; t += 0.1f)
		{
			Transform kart = player.Vehicle.transform;
			Vector3 ahead = kart.InverseTransformPoint(logic.GetAdvancedTrackMarker(0.25f).pos);
			Input.SetAcceleration(new Vector3(Mathf.Clamp(Mathf.Atan2(ahead.x, ahead.z) * 2f, -1f, 1f), 0f, 0f));
			EngineHost.Run(0.1f);
		}
		Input.SetAcceleration(Vector3.zero);
		Assert.Equal(Racer.RaceState.Finished, player.State);
		return player;
	}

	[Fact]
	public void ConventionalRoundFromTheMapToTheResultsUnlocksTheNextRound()
	{
		string dir = BootPastTutorial();
		PlayerSettings settings = GameManager.Instance.playerSettings;
		Assert.Equal(RoundDatabase.Round.State.locked, settings.roundData[1].state);
		StartRoundFromMap(0);
		RoundDatabase.Round round = settings.currentRound;
		Assert.Equal(RoundDatabase.Round.Mode.Conventional, round.mode);
		Assert.Equal(14, settings.Driver.Lives.numLives);

		Racer player = RaceUntilFinished(150f);
		Assert.Equal(1 + round.numberOfOpponents, RaceManager.Instance.Racers.Count);
		Assert.Equal(round.numberOfLaps + 1, player.CurrentLap);
		EngineHost.Run(4f);
		UIsingleplayerRaceResults results = UImanager.Instance.singleplayerRaceResults;
		Assert.True(results.gameObject.activeInHierarchy);
		// a star for each finishing-position objective met, the star rewards and the coins picked up on the track
		int stars = settings.roundData[0].stars;
		Assert.Equal(round.starObjectives.Count(o => player.RacePosition <= o), stars);
		Assert.True(stars > 0);
		int coins = player.NumCoinsCollected + round.starRewards.Take(stars).Sum();
		Assert.Equal(coins, (int)settings.coins);
		Assert.True(player.NumCoinsCollected > 0);
		Assert.Equal(15, settings.Driver.Lives.numLives);

		// Exit; the round's post-race avatar gifts its coins on its button, once
		results.OnExitBtn();
		EngineHost.Run(1f);
		UIavatarController.Popup gift = round.avatarInfoPostRace;
		Assert.Equal(UIavatarController.Popup.SpecialActionType.GiftCoins, gift.specialAction);
		Assert.True(UImanager.Instance.popups.avatarController.gameObject.activeInHierarchy);
		UImanager.Instance.popups.avatarController.OnMiddleBtn();
		Assert.True(gift.shown);
		EngineHost.Run(6f);
		Assert.Equal(coins + gift.amount, (int)settings.coins);
		Assert.Equal("Menus", Application.loadedLevelName);
		Assert.Equal(RoundDatabase.Round.State.unlocked, settings.roundData[1].state);

		// a new start on the same save: stars and the race's coins kept (the gift waits for the game's next Save),
		// and the map shows round 2 open
		BootTests.Boot(dir);
		settings = GameManager.Instance.playerSettings;
		Assert.Equal(stars, settings.roundData[0].stars);
		Assert.Equal(coins, (int)settings.coins);
		UImanager.Instance.startMenu.OnPlayBtn();
		EngineHost.Run(2f);
		UImanager.Instance.modeMenu.singleplayerMenu.OnSinglePlayerBtnTap();
		EngineHost.Run(2f);
		Assert.Equal(RoundDatabase.Round.State.unlocked, settings.roundData[1].state);
	}

	[Fact]
	public void BeatTheClockRoundEndsWhenItsClockRunsOut()
	{
		BootPastTutorial();
		PlayerSettings settings = GameManager.Instance.playerSettings;
		// the settings' cheat opens the map's rounds
		UImanager.Instance.settingsMenu.OnCheatBtn_unlockAllRounds();
		StartRoundFromMap(3);
		RoundDatabase.Round round = settings.currentRound;
		Assert.Equal(RoundDatabase.Round.Mode.BeatTheClock, round.mode);

		// the brake held from the start: no lap is finished, the clock alone ends the race
		Racer player = WaitForGo();
		UImanager.Instance.racingHUD.OnBrakePedalPress();
		EngineHost.Run(round.countDownTime - 1f);
		Assert.Equal(Racer.RaceState.Racing, player.State);
		EngineHost.Run(2f);
		Assert.Equal(Racer.RaceState.Finished, player.State);
		Assert.True(player.CurrentLap <= round.numberOfLaps);
		Assert.Equal(0f, RaceManager.Instance.GetCountdownTimeRemaining(player));

		EngineHost.Run(4f);
		UIsingleplayerRaceResults results = UImanager.Instance.singleplayerRaceResults;
		Assert.Equal("OUT OF TIME!", results.resultsLabel.text);
		Assert.Equal("ROUND 4 FAILED!", results.headingLabel.text);
		Assert.True(results.skipStageBtn.activeInHierarchy);
		Assert.Equal(0, settings.roundData[3].stars);
		Assert.Equal(0, (int)settings.coins);
	}
}
