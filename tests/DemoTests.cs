/*
 * Drives the start menu's background demo and the debug-menu finishes of round one through the
 * host's taps, and checks the karts, the posing drivers and the saved stars. Drive samples a
 * kart's spline position every quarter second of game time and sums the forward steps.
 * StartRoundOne taps from the start menu to a running round-one race and opens the pause menu's
 * debug menu, which the finish tests then use. Every test starts with BootTests.Boot, and the ones
 * that tap Play turn the tutorial off first.
 */
using System.Linq;
using BrameRel.RaceTrack;
using UnityEngine;
using Xunit;

public class DemoTests
{
	// spline distance the kart covers in that game time; never backwards, never far enough off the road to be re-dropped
	static float Drive(VehicleRaceLogic kart, float seconds)
	{
		float progress = 0f;
		// MaxT is the spline's full length in its own time units; SplineTime wraps at it when the
		// kart crosses the start line.
		float maxT = RaceTrack.Instance.centreSpline.MaxT;
		for (float s = 0f; s < seconds; s += 0.25f)
		{
			float t = kart.SplineTime;
			EngineHost.Run(0.25f);
			// The change is shifted by half a lap, wrapped into 0..maxT and shifted back, which
			// gives a step in -maxT/2..maxT/2, so crossing the line counts as a small step. With
			// maxT 100, going from 99 to 1 gives Repeat(-98 + 50, 100) - 50 = 52 - 50 = 2.
			float step = Mathf.Repeat(kart.SplineTime - t + maxT / 2f, maxT) - maxT / 2f;
			Assert.True(step >= 0f, "backwards at t " + t);
			Assert.True(Vector3.Distance(kart.transform.position, kart.TrackMarker.pos) < kart.maxDistFromTrackForRedrop);
			progress += step;
		}
		return progress;
	}

	static void StartRoundOne()
	{
		Host.Program.Run("tap", "UI Root/StartMenu/PlayButton");
		Host.Program.Run("tap", "UI Root/ModeMenu/SingleplayerMenu/BottomAnchor/LevelMap/Nodes/001/LevelMapNode(Clone)");
		EngineHost.Run(1f);
		Host.Program.Run("tap", "UI Root/Common/NextBtnContainer/NextBtn");
		EngineHost.Run(1f);
		Host.Program.Run("tap", "UI Root/Popups/AvatarPopup/Bubble/MiddleBtn");
		// This waits at most 60 half-second steps, 30 seconds of game time, for the race to reach
		// Racing.
		for (int i = 0; i < 60 && RaceManager.Instance.currentState != "Racing"; i++)
		{
			EngineHost.Run(0.5f);
		}
		Assert.Equal("Racing", RaceManager.Instance.currentState);
		// pause, then the pause menu's debug button
		Host.Program.Run("tap", "UI Root/Common/BackAndLives/BackBtn");
		Host.Program.Run("tap", "UI Root/RacingHUD/PauseMenu/DebugButton");
	}

	[Fact]
	public void DemoKartDrivesTheTrackPausesWithTheStartMenuAndResumes()
	{
		BootTests.Boot();
		// With the tutorial on, Play starts the tutorial's dialog instead of the map, so it is
		// turned off before the taps below.
		GameManager.Instance.playerSettings.tutorialActive = false;
		DemoRunner demo = Object.FindObjectOfType<DemoRunner>();
		VehicleRaceLogic kart = demo.GetComponentInChildren<VehicleRaceLogic>();
		// The track hangs under the demo, so deactivating the demo also takes the track out of the
		// hierarchy.
		Assert.Same(demo.transform, RaceTrack.Instance.transform.parent);
		// More than one spline unit in 4 seconds shows the kart really drives.
		Assert.True(Drive(kart, 4f) > 1f);
		Assert.True(Vector3.Distance(Camera.main.transform.position, kart.transform.position) < 10f);

		Host.Program.Run("tap", "UI Root/StartMenu/PlayButton");
		Vector3 left = kart.transform.position;
		EngineHost.Run(1f);
		Assert.False(demo.gameObject.activeInHierarchy);
		// The kart has not moved after a second, so the demo is stopped and not just hidden.
		Assert.Equal(left, kart.transform.position);

		Host.Program.Run("tap", "UI Root/Common/BackAndLives/BackBtn");
		EngineHost.Run(0.5f);
		Assert.True(demo.gameObject.activeInHierarchy);
		// The old kart now reads as null, and the second drive takes a fresh kart from the demo,
		// so going back rebuilt it.
		Assert.True(kart == null);
		Assert.True(Drive(demo.GetComponentInChildren<VehicleRaceLogic>(), 2f) > 0.5f);
	}

	[Fact]
	public void DriversPosingPutsThePlayersDriverAndDriversFiveAndSixInPlaceWithThePlayersKart()
	{
		BootTests.Boot();
		UIstartMenuBackground background = Object.FindObjectOfType<UIstartMenuBackground>();
		background.backgroundScene = UIstartMenuBackground.BackgroundScene.DriversPosing;
		background.Open();
		EngineHost.Run(0.5f);
		Assert.False(background.demoScene.gameObject.activeSelf);
		// The three posing spots hold, in order, the player's selected driver and database drivers
		// 5 and 6.
		DriverData[] drivers = { GameManager.Instance.playerSettings.Driver, ItemDatabase.Instance.drivers[5], ItemDatabase.Instance.drivers[6] };
		for (int i = 0; i < 3; i++)
		{
			Animation driver = background.driverPositions[i].GetComponentInChildren<Animation>();
			Assert.Equal("Driver_" + drivers[i].driverName, driver.name);
			Assert.True(driver.IsPlaying("Idle"));
		}
		string[] wheels = { "wheelFL", "wheelFR", "wheelRL", "wheelRR" };
		// Exactly four wheel transforms under the kart's VehicleAnimator show the player's kart
		// model was built with its wheels.
		Assert.Equal(4, background.kartPosition.GetComponentInChildren<VehicleAnimator>().GetComponentsInChildren<Transform>().Count(t => wheels.Contains(t.name)));
	}

	[Fact]
	public void DebugFinishWithStarsSavesThemAsTheRoundsStars()
	{
		string dir = BootTests.Boot();
		GameManager.Instance.playerSettings.tutorialActive = false;
		StartRoundOne();
		// This finishes the race with two stars; 3 s lets the results screen open.
		Host.Program.Run("tap", "UI Root/RacingHUD/DebugMenu/SP/Finish2StarsButton");
		EngineHost.Run(3f);
		Assert.True(UImanager.Instance.singleplayerRaceResults.gameObject.activeInHierarchy);

		BootTests.Boot(dir);
		// Reading the stars after a fresh boot proves they reached disk and were not only set in
		// memory.
		Assert.Equal(2, GameManager.Instance.playerSettings.roundData[0].stars);
	}

	[Fact]
	public void DebugFinishInPositionAwardsThatPositionsStars()
	{
		BootTests.Boot();
		GameManager.Instance.playerSettings.tutorialActive = false;
		StartRoundOne();
		Host.Program.Run("tap", "UI Root/RacingHUD/DebugMenu/SP/1stButton");
		EngineHost.Run(3f);
		// First place is worth three stars on round one.
		Assert.Equal(1, RaceManager.Instance.LocalPlayer.RacePosition);
		Assert.Equal(3, GameManager.Instance.playerSettings.roundData[0].stars);
	}
}
