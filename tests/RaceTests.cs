using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class RaceTests
{
	const string HUD = "UI Root/RacingHUD/";

	// a save past the tutorial: the game's own setting turned off and saved, then a new start on that save
	static string BootPastTutorial()
	{
		// The setting is saved and the game booted again on the same directory, so it is read back
		// as a new start would read it.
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
		// The avatar popup is not always up after Next; when it is, its middle button continues.
		if (ui.popups.avatarController.gameObject.activeInHierarchy)
		{
			ui.popups.avatarController.OnMiddleBtn();
		}
	}

	// game time until the race reaches "Racing"
	static Racer WaitForGo()
	{
		// The loop polls in 0.5 s steps and is capped at 30 s, so a race that never starts fails
		// at the asserts instead of hanging.
		for (float t = 0f; t < 30f && RaceManager.Instance.currentState != "Racing"; t += 0.5f)
		{
			EngineHost.Run(0.5f);
		}
		Assert.Equal("Race", Application.loadedLevelName);
		Assert.Equal("Racing", RaceManager.Instance.currentState);
		return RaceManager.Instance.LocalPlayer;
	}

	// the device tilted toward the road `advance` ahead (behind when negative), as a player steers by eye, for
	// `limit` seconds of game time or until `done`
	static void Drive(Racer player, float limit, Func<bool> done, float advance = 0.25f)
	{
		for (float t = 0f; t < limit && !done(); t += 0.1f)
		{
			Transform kart = player.Vehicle.transform;
			// `ahead` is in kart space, so Atan2(x, z) is the bearing in radians. Doubled and
			// clamped, 0.25 rad gives a tilt of 0.5, and 0.5 rad or more gives full lock.
			Vector3 ahead = kart.InverseTransformPoint(player.RaceLogic.GetAdvancedTrackMarker(advance).pos);
			Input.SetAcceleration(new Vector3(Mathf.Clamp(Mathf.Atan2(ahead.x, ahead.z) * 2f, -1f, 1f), 0f, 0f));
			EngineHost.Run(0.1f);
		}
	}

	// the HUD's gas held, steering by eye, until the local player's race has ended
	static Racer RaceUntilFinished(float limit)
	{
		Racer player = WaitForGo();
		UImanager.Instance.racingHUD.OnAccellPedalPress();
		Drive(player, limit, () => player.State == Racer.RaceState.Finished);
		// The tilt is zeroed so later runs of the engine don't keep steering.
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
		// Finishing gives one life back; 15 is checked after the race.
		Assert.Equal(14, settings.Driver.Lives.numLives);

		Racer player = RaceUntilFinished(150f);
		Assert.Equal(1 + round.numberOfOpponents, RaceManager.Instance.Racers.Count);
		// A finished racer's lap count is one past the round's laps.
		Assert.Equal(round.numberOfLaps + 1, player.CurrentLap);
		EngineHost.Run(4f);
		UIsingleplayerRaceResults results = UImanager.Instance.singleplayerRaceResults;
		Assert.True(results.gameObject.activeInHierarchy);
		// a star for each finishing-position objective met, the star rewards and the coins picked up on the track
		int stars = settings.roundData[0].stars;
		Assert.Equal(round.starObjectives.Count(o => player.RacePosition <= o), stars);
		Assert.True(stars > 0);
		// The save starts with no coins, so the total is the track's coins plus the rewards of the
		// first `stars` stars.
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
		// The gift is marked shown on the tap itself; the coins arrive within the 6 s after.
		Assert.True(gift.shown);
		EngineHost.Run(6f);
		Assert.Equal(coins + gift.amount, (int)settings.coins);
		Assert.Equal("Menus", Application.loadedLevelName);
		Assert.Equal(RoundDatabase.Round.State.unlocked, settings.roundData[1].state);

		// a new start on the same save: stars, the race's coins and the gift kept, and the map shows round 2 open
		BootTests.Boot(dir);
		settings = GameManager.Instance.playerSettings;
		Assert.Equal(stars, settings.roundData[0].stars);
		Assert.Equal(coins + gift.amount, (int)settings.coins);
		Assert.True(RoundDatabase.Instance.AllRounds[0].avatarInfoPostRace.shown);
		UImanager.Instance.startMenu.OnPlayBtn();
		EngineHost.Run(2f);
		UImanager.Instance.modeMenu.singleplayerMenu.OnSinglePlayerBtnTap();
		EngineHost.Run(2f);
		Assert.Equal(RoundDatabase.Round.State.unlocked, settings.roundData[1].state);
	}

	[Fact]
	public void PausedDuringTheCountdownAndResumed_TheLabelsCountDownInOrder()
	{
		BootPastTutorial();
		StartRoundFromMap(0);
		UILabel label = UImanager.Instance.racingHUD.readyGo.mainLabel;
		// The loop steps frame by frame, capped at 1200 frames, until "3" appears, so the pause
		// lands on the countdown's first number.
		for (int i = 0; i < 1200 && label.text != "3"; i++)
			EngineHost.Step();
		Host.Program.Run("key", "Escape");
		// A pause before the start gives PausedStartingGrid, not PausedRace.
		Assert.Equal("PausedStartingGrid", RaceManager.Instance.currentState);
		EngineHost.Run(1f);
		Host.Program.Run("tap", HUD + "PauseMenu/ResumeButton");
		// Labels are recorded only when they change. After resume the label starts empty and the
		// count runs 3, 2, GO! with no "1".
		var labels = new List<string> { label.text };
		for (int i = 0; i < 300; i++)
		{
			EngineHost.Step();
			if (label.text != labels.Last())
				labels.Add(label.text);
		}
		Assert.Equal(new[] { "", "3", "2", "GO!" }, labels);
	}

	static int Stars(RoundDatabase.Round round, int position = 0, float time = 0f, int coins = 0)
	{
		// The racer has no vehicle; only the fields the star rules read are set.
		Racer racer = new Racer { State = Racer.RaceState.Racing, TotalRaceTime = time, NumCoinsCollected = coins };
		racer.RacePosition = position;
		// The method is private static and reached by name, so renaming it breaks this test only
		// at run time.
		MethodInfo stars = typeof(RaceManager).GetMethod("GetAwardedStars", BindingFlags.NonPublic | BindingFlags.Static);
		return (int)stars.Invoke(null, new object[] { round, racer });
	}

	[Fact]
	public void StarsFollowEachModesObjectives_CoinsOnlyForNewlyEarnedStars()
	{
		BootTests.Boot();
		RoundDatabase db = RoundDatabase.Instance;
		RoundDatabase.Round conventional = db.AllRounds[0], qualify = db.AllRounds[1], coins = db.AllRounds[2];
		RoundDatabase.Round clock = db.AllRounds[3], obstacles = db.AllRounds[4], multiplayer = db.roundGroups[7].rounds[0];
		// Position 1 earns 3 stars, each place lower earns one fewer, and 4th earns none.
		Assert.Equal(new[] { 3, 2, 1, 0 }, new[] { 1, 2, 3, 4 }.Select(p => Stars(conventional, p)));
		Assert.Equal(2, Stars(multiplayer, 2));
		// times are rounded to hundredths, then must be within each objective
		Assert.Equal(new[] { 3, 2, 1, 0 }, new[] { 70.004f, 70.01f, 100f, 100.01f }.Select(t => Stars(qualify, time: t)));
		Assert.Equal(new[] { 3, 0 }, new[] { 80f, 110.01f }.Select(t => Stars(obstacles, time: t)));
		Assert.Equal(new[] { 3, 2, 1, 0 }, new[] { 15, 14, 6, 5 }.Select(c => Stars(coins, coins: c)));
		// beat the clock: the time left of its countdown (100 s)
		Assert.Equal(new[] { 3, 2, 1, 0 }, new[] { 60f, 76f, 90.004f, 90.01f }.Select(t => Stars(clock, time: t)));

		int[] rewards = conventional.starRewards;
		// Only stars above the ones already held pay: 0→3 pays all, 1→3 pays rewards 1 and 2, and
		// 2→1 or 3→3 pay nothing.
		Assert.Equal(rewards.Sum(), RaceManager.GetAwardCoins(rewards, 0, 3));
		Assert.Equal(rewards[1] + rewards[2], RaceManager.GetAwardCoins(rewards, 1, 3));
		Assert.Equal(0, RaceManager.GetAwardCoins(rewards, 2, 1));
		Assert.Equal(0, RaceManager.GetAwardCoins(rewards, 3, 3));
	}

	[Fact]
	public void ALapCountsOnlyOnAForwardCrossing_BackwardsTheKartIsReDropped_PauseStopsTheRace()
	{
		BootPastTutorial();
		StartRoundFromMap(0);
		Racer player = WaitForGo();
		UIRacingHUD hud = UImanager.Instance.racingHUD;
		VehicleRaceLogic logic = player.RaceLogic;

		// Escape pauses: the race clock stands until Resume
		Host.Program.Run("key", "Escape");
		Assert.Equal("PausedRace", RaceManager.Instance.currentState);
		float clock = player.TotalRaceTime;
		EngineHost.Run(2f);
		Assert.Equal(clock, player.TotalRaceTime);
		Host.Program.Run("tap", HUD + "PauseMenu/ResumeButton");
		Assert.Equal("Racing", RaceManager.Instance.currentState);

		// the grid is behind the line: crossing it forwards, slowly, begins lap 1
		Assert.Equal(0, player.CurrentLap);
		hud.OnAccellPedalPress();
		// The kart is braked below 4 before the line so the lap is counted on a slow forward
		// crossing.
		Drive(player, 10f, () => logic.SplineTime > 7.8f);
		hud.OnAccellPedalRelease();
		hud.OnBrakePedalPress();
		Drive(player, 5f, () => player.Vehicle.Speed < 4f);
		hud.OnBrakePedalRelease();
		hud.OnAccellPedalPress();
		Drive(player, 10f, () => player.CurrentLap == 1);
		Assert.Equal(1, player.CurrentLap);

		// turn round on full lock (the wrong-way sign shows) and drive back over the line: no lap counts, the
		// kart is dropped again at its furthest point, facing the road
		Transform kart = player.Vehicle.transform;
		Input.SetAcceleration(new Vector3(-1f, 0f, 0f));
		// Turning stops once the kart faces within about 37° of straight back down the road (dot
		// product below -0.8), or after 5 s.
		for (float t = 0f; t < 5f && Vector3.Dot(kart.forward, logic.TrackMarker.at) > -0.8f; t += 0.1f)
			EngineHost.Run(0.1f);
		Assert.True(hud.wrongWayIcon.activeSelf);
		float furthest = logic.SplineTime;
		// With advance negative the kart steers toward the road behind it, driving back until the
		// wrong-way flag clears.
		Drive(player, 10f, () => !logic.wrongWay, -0.25f);
		Assert.False(hud.wrongWayIcon.activeSelf);
		Assert.Equal(1, player.CurrentLap);
		// The kart is re-dropped no further along than where it turned, with 0.1 of slack.
		Assert.InRange(logic.SplineTime, 0f, furthest + 0.1f);
		// on forwards, the line is a lap away
		Drive(player, 5f, () => false);
		Assert.Equal(1, player.CurrentLap);

		// the Menu key pauses too; Quit leaves for the map
		Host.Program.Run("key", "Menu");
		Assert.Equal("PausedRace", RaceManager.Instance.currentState);
		Host.Program.Run("tap", HUD + "PauseMenu/QuitButton");
		EngineHost.Run(5f);
		Assert.Equal("Menus", Application.loadedLevelName);
		Assert.Equal(UIModeMenu.State.singleplayerPostRace, UImanager.Instance.modeMenu.state);
	}

	// drives on until a pickup has given the player its item, which the action button then shows
	static PowerupBase NextItem(Racer player)
	{
		Drive(player, 40f, () => player.RaceLogic.carriedPowerup != null);
		Assert.True(UImanager.Instance.racingHUD.actionBtn.activeSelf);
		return player.RaceLogic.carriedPowerup;
	}

	static void UseItem(Racer player)
	{
		Host.Program.Run("tap", HUD + "ActionButton");
		Assert.Null(player.RaceLogic.carriedPowerup);
		Assert.False(UImanager.Instance.racingHUD.actionBtn.activeSelf);
	}

	static string Effects(Racer racer)
	{
		return string.Join(",", racer.Vehicle.GetComponentsInChildren<PowerupEffect>().Select(e => e.name));
	}

	[Fact]
	public void PowerupPickupsGiveTheirItem_TheActionButtonUsesItOnItsTargetsForItsEffectTime()
	{
		BootPastTutorial();
		// the karts' chances (the game seeds them from the clock at boot) the same every run
		UnityEngine.Random.InitState(1);
		// Round index 4 is locked on this save until the cheat opens it.
		UImanager.Instance.settingsMenu.OnCheatBtn_unlockAllRounds();
		StartRoundFromMap(4);
		Racer player = WaitForGo();
		Racer[] others = RaceManager.Instance.Racers.Where(r => r != player).ToArray();
		UImanager.Instance.racingHUD.OnAccellPedalPress();

		// slow first place: the leader (not the player) loses speed, the other kart keeps its own
		Assert.Equal("SlowFirstPlace", NextItem(player).PowerupType);
		// The item is used while the player is not leading, so the leader is an opponent.
		Assert.True(player.RacePosition > 1);
		Racer leader = others.OrderBy(r => r.RacePosition).First(), next = others.First(r => r != leader);
		float leaderSpeed = leader.Vehicle.Speed, nextSpeed = next.Vehicle.Speed;
		UseItem(player);
		Drive(player, 0.5f, () => false);
		Assert.Equal("Effect_SlowFirstPlace", Effects(leader));
		Assert.Equal("", Effects(next) + Effects(player));
		// The leader must lose over 3 in speed, while the other kart loses less than 1.
		Assert.True(leader.Vehicle.Speed < leaderSpeed - 3f);
		Assert.True(next.Vehicle.Speed > nextSpeed - 1f);

		// speed boost: the player's own kart, far beyond its speed
		Assert.Equal("SpeedBoost", NextItem(player).PowerupType);
		float speed = player.Vehicle.Speed;
		UseItem(player);
		Drive(player, 1f, () => false);
		Assert.Equal("Effect_SpeedBoost", Effects(player));
		Assert.True(player.Vehicle.Speed > speed + 10f);

		// rain cloud: a mechanical failure on every other kart, for its effect time
		PowerupBase rain = NextItem(player);
		Assert.Equal("RainCloud", rain.PowerupType);
		UseItem(player);
		Assert.All(others, r => Assert.Equal("Effect_RainCloud", Effects(r)));
		Assert.Equal("", Effects(player));
		float effectTime = ((RainCloud)rain).effectTime;
		// The effect must still hold 0.3 s before its time and be gone 0.2 s after it.
		Drive(player, effectTime - 0.3f, () => false);
		Assert.All(others, r => Assert.Equal("Effect_RainCloud", Effects(r)));
		Drive(player, 0.5f, () => false);
		Assert.All(others, r => Assert.Equal("", Effects(r)));

		// the other two, in the order the kart meets them: mechanical failure, which the first commit puts on the
		// kart that uses it, and the oil slick, dropped on the road behind the kart
		string[] met = new string[2];
		for (int i = 0; i < 2; i++)
		{
			met[i] = NextItem(player).PowerupType;
			UseItem(player);
			Transform kart = player.Vehicle.transform;
			if (met[i] == "MechanicalFailure")
			{
				Assert.Equal("Effect_MechanicalFailure", Effects(player));
				continue;
			}
			TriggerPad slick = Object.FindObjectOfType<TriggerPad>();
			Assert.Equal("ProjectileOilSlick(Clone)", slick.name);
			// The slick lies within 3 behind the kart, measured along its forward axis.
			Assert.InRange(Vector3.Dot(slick.transform.position - kart.position, kart.forward), -3f, 0f);
		}
		// The check ignores order because the kart may meet the two pickups either way round.
		Assert.Equal(new[] { "MechanicalFailure", "OilSlick" }, met.OrderBy(m => m));
	}

	[Fact]
	public void TheOilSlickActsOnAKartThatDrivesOverIt_NotOnTheKartThatDropsIt()
	{
		BootPastTutorial();
		StartRoundFromMap(0);
		Racer player = WaitForGo();
		// The item is granted directly, and the HUD is told to show the action button as a pickup
		// would.
		PowerupManager.Instance.OnVehicleCollectedPowerup(player.Vehicle, "OilSlick");
		UImanager.Instance.racingHUD.OnLocalPlayerPickupPowerUp();
		UseItem(player);
		EngineHost.Run(1f);
		Assert.Equal("", Effects(player));

		// the slick on the road just ahead of an AI kart: it drives over it and fails for the effect time
		Racer ai = RaceManager.Instance.Racers.First(r => r != player);
		// The slick is moved 3 ahead of the AI kart along that kart's heading.
		Object.FindObjectOfType<TriggerPad>().transform.position = ai.Vehicle.transform.position + ai.Vehicle.transform.forward * 3f;
		EngineHost.Run(1f);
		Assert.Equal("Effect_MechanicalFailure", Effects(ai));
		PowerupBase failure;
		PowerupManager.Instance.TryGetPowerupFromType("MechanicalFailure", out failure);
		EngineHost.Run(((MechanicalFailure)failure).effectTime);
		Assert.Equal("", Effects(ai) + Effects(player));
	}

	// round 4's clock runs out with the brake held: no lap is finished, the clock alone ends the race and fails the round
	static void FailTheClockRound()
	{
		Racer player = WaitForGo();
		RoundDatabase.Round round = RaceManager.Instance.currentRoundInfo;
		UImanager.Instance.racingHUD.OnBrakePedalPress();
		// The run stops 1 s short of the clock and then goes 2 s past it, bracketing the moment it
		// runs out.
		EngineHost.Run(round.countDownTime - 1f);
		Assert.Equal(Racer.RaceState.Racing, player.State);
		EngineHost.Run(2f);
		Assert.Equal(Racer.RaceState.Finished, player.State);
		Assert.True(player.CurrentLap <= round.numberOfLaps);
		Assert.Equal(0f, RaceManager.Instance.GetCountdownTimeRemaining(player));
		EngineHost.Run(4f);
		UImanager.Instance.racingHUD.OnBrakePedalRelease();
		Assert.True(UImanager.Instance.singleplayerRaceResults.gameObject.activeInHierarchy);
		Assert.True(UImanager.Instance.singleplayerRaceResults.skipStageBtn.activeInHierarchy);
	}

	[Fact]
	public void FailedRound_TryAgainSpendsALifeAndRestarts_NoLifeOpensThePopup_SkipSpendsGems()
	{
		BootPastTutorial();
		PlayerSettings settings = GameManager.Instance.playerSettings;
		// the settings' cheat opens the map's rounds
		UImanager.Instance.settingsMenu.OnCheatBtn_unlockAllRounds();
		StartRoundFromMap(3);
		Assert.Equal(RoundDatabase.Round.Mode.BeatTheClock, settings.currentRound.mode);
		FailTheClockRound();
		UIsingleplayerRaceResults results = UImanager.Instance.singleplayerRaceResults;
		Assert.Equal("OUT OF TIME!", results.resultsLabel.text);
		Assert.Equal("ROUND 4 FAILED!", results.headingLabel.text);
		Assert.Equal(0, settings.roundData[3].stars);
		Assert.Equal(0, (int)settings.coins);

		DriverLives lives = settings.Driver.Lives;
		// With no lives, Retry opens the lives popup instead of restarting.
		lives.numLives = 0;
		Host.Program.Run("tap", "UI Root/SingleplayerResults/RetryButton");
		Assert.True(UImanager.Instance.popups.LivesPopup.gameObject.activeSelf);
		Host.Program.Run("tap", "UI Root/Popups/LivesPopup/CloseBtn");
		EngineHost.Run(1f);

		lives.numLives = 5;
		Host.Program.Run("tap", "UI Root/SingleplayerResults/RetryButton");
		// Retry spends one life: 5 becomes 4.
		Assert.Equal(4, lives.numLives);
		FailTheClockRound();

		int price = ItemDatabase.Instance.boosters[(int)Booster.Type.skipRound].price;
		// The gems are set to the price plus 2, so exactly 2 must remain after the skip.
		settings.gems = price + 2;
		Host.Program.Run("tap", "UI Root/SingleplayerResults/SkipStageButton");
		EngineHost.Run(6f);
		Assert.Equal(2, (int)settings.gems);
		Assert.Equal("Menus", Application.loadedLevelName);
		// A skipped round is given 3 stars.
		Assert.Equal(3, settings.roundData[3].stars);
	}
}
