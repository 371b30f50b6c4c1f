/*
 * Tests the multiplayer flow against the running game host. Each test boots a save, drives the UI
 * by tapping scene paths, and advances engine time in fixed steps. It then checks the Photon room
 * state, the lobby's drivers, markers and emotes, and the race results. Later checks depend on
 * EnterLobby's waits of one second after Play and three seconds after Find Race. The coin test
 * calls the award table and the PlayerInfo hash-table round trip directly, without entering a
 * lobby.
 */
using System.Linq;
using BrameRel;
using UnityEngine;
using Xunit;

public class MultiplayerTests
{
	/// <summary>
	/// The trailing slash lets child names be appended directly, as in Lobby + "DebugMessage".
	/// </summary>
	const string Lobby = "UI Root/ModeMenu/MultiplayerMenu/FullScreenGroup/";

	/// <summary>
	/// Goes through the same Host.Program command runner that the press, drag and release steps
	/// use.
	/// </summary>
	static void Tap(string path) { Host.Program.Run("tap", path); }

	// a save past the tutorial: Play → dual view → Find Race, and time to connect
	static UIMultiplayerMenu EnterLobby()
	{
		BootTests.Boot();
		GameManager.Instance.playerSettings.tutorialActive = false;
		Tap("UI Root/StartMenu/PlayButton");
		EngineHost.Run(1f);
		Tap("UI Root/ModeMenu/MultiplayerMenu/HalfScreenGroup/FindRaceBtn");
		// Three seconds is the time allowed for the Photon connection and room join; callers
		// assert room state right after this returns.
		EngineHost.Run(3f);
		return UIMultiplayerMenu.Instance;
	}

	static string Text(string path) { return EngineHost.Find(path).GetComponent<UILabel>().text; }

	[Fact]
	public void QuickMatchCreatesARoomAndShowsTheLocalDriverWaitingAlone()
	{
		EnterLobby();
		Assert.True(PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
		Assert.Equal(4, PhotonNetwork.room.maxPlayers);
		Assert.True(PhotonNetwork.room.open && PhotonNetwork.room.visible);
		PlayerSettings settings = GameManager.Instance.playerSettings;
		// Rebuilds the local player from the custom properties Photon holds, so the comparisons
		// below check what was published rather than the settings object itself.
		PlayerInfo published = new PlayerInfo(PhotonNetwork.player.customProperties, true, PhotonNetwork.player.ID);
		Assert.Equal(settings.selectedDriverKey, published.selectedDriverKey);
		Assert.Equal(settings.selectedKartKey, published.selectedKartKey);
		Assert.Equal(settings.Driver.raceNumber, published.driverRaceNumber);
		Assert.Equal("Player", published.name);

		UIMultiplayerLobbyScene scene = Object.FindObjectOfType<UIMultiplayerLobbyScene>();
		Assert.Equal(0, scene.GetLocalDriverIndex());
		Assert.NotNull(scene.GetDriver(0).transform.FindFirstChild("Head01"));
		Assert.Null(scene.GetDriver(1));
		Assert.Equal("Player", Text(Lobby + "Markers/Marker Template(Clone)/NameLabel"));
		// the marker shrinks and fades while its driver is far off, and is whole again when the driver is back
		MarkerUI marker = Object.FindObjectOfType<MarkerUI>();
		// Forty units along z takes the driver far enough that 0.1 s of update must drop alpha
		// below 0.5 and scale below 1.
		scene.driverPositions[0].position += new Vector3(0, 0, 40);
		EngineHost.Run(0.1f);
		Assert.True(marker.panel.alpha < 0.5f && marker.transform.localScale.x < 1f);
		scene.driverPositions[0].position -= new Vector3(0, 0, 40);
		EngineHost.Run(0.1f);
		// Exact equality: scale and alpha must return fully to 1, not only near it.
		Assert.Equal(new Vector3(1, 1, 1), marker.transform.localScale);
		Assert.Equal(1f, marker.panel.alpha);
		Assert.StartsWith("Waiting for players!\n1 connected", Text(Lobby + "DebugMessage"));

		// alone: no countdown, even past the 30 s a second player would get
		EngineHost.Run(31f);
		Assert.False(EngineHost.Find(Lobby + "RaceCountdown").activeSelf);
		Assert.Equal("Menus", Application.loadedLevelName);

		// Back must leave the room, return to dual view, re-enable Find Race and hide the lobby
		// scene content.
		Tap("UI Root/Common/BackAndLives/BackBtn");
		EngineHost.Run(1f);
		Assert.False(PhotonNetwork.inRoom);
		Assert.Equal(UIModeMenu.State.dualview, UImanager.Instance.modeMenu.state);
		Assert.True(EngineHost.Find("UI Root/ModeMenu/MultiplayerMenu/HalfScreenGroup/FindRaceBtn").GetComponent<UIButton>().isEnabled);
		Assert.False(scene.content.activeSelf);
	}

	[Fact]
	public void EmoteShowsTheBubbleThenTheDriverIdlesAndTheOptionsComeBack()
	{
		EnterLobby();
		UIMultiplayerLobbyDriver driver = Object.FindObjectOfType<UIMultiplayerLobbyScene>().GetDriver(0);
		Tap(Lobby + "EmoteMenu/ShowBtn");
		System.IO.TextWriter stdout = System.Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		// Console output is redirected only around the Cheer tap, so the log holds just what that
		// tap writes.
		System.Console.SetOut(log);
		Tap(Lobby + "EmoteMenu/CheerBtn");
		System.Console.SetOut(stdout);
		// Assert.Single needs exactly one "Local emote:" line, so an emote logged twice fails.
		Assert.Single(log.ToString().Split('\n'), l => l.StartsWith("Local emote:"));
		EngineHost.Run(0.5f);
		Assert.True(driver.driver.IsPlaying("cheer"));
		// The bubble text may be either phrase, so both are accepted.
		Assert.Contains(Text(Lobby + "SpeechBubbles/Bubble1/Label"), new[] { "WOOHOO!", "LET'S RACE!" });
		Assert.True(EngineHost.Find(Lobby + "SpeechBubbles/Bubble1").activeSelf);
		Assert.False(EngineHost.Find(Lobby + "EmoteMenu/CheerBtn").activeSelf);

		// At 2.5 s after the tap, the bubble has closed and the driver has returned to Idle.
		EngineHost.Run(2f);
		Assert.False(EngineHost.Find(Lobby + "SpeechBubbles/Bubble1").activeSelf);
		Assert.True(driver.driver.IsPlaying("Idle"));
		Assert.False(driver.driver.IsPlaying("cheer"));
		Tap(Lobby + "EmoteMenu/ShowBtn");
		Assert.True(EngineHost.Find(Lobby + "EmoteMenu/CheerBtn").GetComponent<UIButton>().isEnabled);

		// a swipe to the right plays the right-hand emote
		Host.Program.Run("press", Lobby + "EmoteInput");
		// A drag of 200 along x and 0 along y is a swipe to the right.
		Host.Program.Run("drag", Lobby + "EmoteInput 200 0");
		Host.Program.Run("release", Lobby + "EmoteInput");
		EngineHost.Run(0.2f);
		Assert.True(driver.driver.IsPlaying("shaking head"));
	}

	[Fact]
	public void CoinAwardsByPositionAndPlayerInfoTravelsInItsHashTable()
	{
		// Positions 1 to 6 pay 50 to 10, with 10 less per place down to a floor of 10. Position 0
		// pays 50 like 1st, and 99 pays 10 like 6th, so positions outside the table take its end
		// values.
		Assert.Equal(new[] { 50, 40, 30, 20, 10, 10 }, Enumerable.Range(1, 6).Select(RaceControllerMultiplayer.GetAwardAmount));
		Assert.Equal(50, RaceControllerMultiplayer.GetAwardAmount(0));
		Assert.Equal(10, RaceControllerMultiplayer.GetAwardAmount(99));

		BootTests.Boot();
		DriverData driver = ItemDatabase.Instance.drivers[2];
		KartData kart = ItemDatabase.Instance.kartGenerations[1].karts[0];
		// The Assert.Same checks below rely on Activate making these the player's selected driver
		// and kart.
		driver.Activate();
		kart.Activate();
		PlayerSettings mine = GameManager.Instance.playerSettings;
		PlayerInfo sent = new PlayerInfo { name = "Rival", selectedDriverKey = mine.selectedDriverKey, selectedKartKey = mine.selectedKartKey, driverRaceNumber = 77, gameCenterID = "g2" };
		// False and 2 mark the copy as a remote player with network ID 2.
		PlayerInfo received = new PlayerInfo(sent.GetHashTable(), false, 2);
		Assert.Equal(new[] { "Rival", sent.selectedDriverKey, sent.selectedKartKey, "g2" }, new[] { received.name, received.selectedDriverKey, received.selectedKartKey, received.gameCenterID });
		// Cosmetics were never set on sent, yet the received copy holds the driver's serialised
		// applied cosmetics.
		Assert.Equal(driver.GetSerialisedAppliedCosmetics(), received.driverCosmetics);
		Assert.False(received.IsLocal);
		Assert.Equal(2, received.NetworkID);
		Assert.Same(driver, received.Driver);
		Assert.Same(kart, received.Kart);
		// RemoteDriver carries the sent race number 77, not the driver's own number.
		Assert.Equal(77, received.RemoteDriver.raceNumber);
		Assert.Equal(kart.displayName, received.RemoteKart.displayName);
	}

	// A room of one never starts by itself; the lobby's start-race handler (the debug button's) runs the race code.
	[Fact]
	public void ARaceOfOneRunsTheMultiplayerChainToResultsAndBackToTheLobby()
	{
		UIMultiplayerMenu menu = EnterLobby();
		menu.OnStartRaceButtonPressed();
		// Two seconds is allowed for the Race level to load.
		EngineHost.Run(2f);
		Assert.Equal("Race", Application.loadedLevelName);
		Assert.IsType<RaceControllerMultiplayer>(RaceManager.Instance.RaceController);
		Racer me = RaceManager.Instance.LocalPlayer;
		Assert.Equal(Racer.ControlType.HumanSender, me.controlType);
		Assert.Equal(RoundDatabase.Round.Mode.Multiplayer, RaceManager.Instance.currentRoundInfo.mode);
		EngineHost.Run(5f);
		Assert.Equal("Racing", RaceManager.Instance.currentState);

		// the line crossed three times (as VehicleRaceLogic does), the first crossing starting lap 1;
		// a German device shows 1.000 coins, which the results count up from
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// de-DE uses "." as its thousands separator, so 1050 coins read "1.050".
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		GameManager.Instance.playerSettings.coins = 1000;
		// Four calls mean one crossing to start and three completed laps. This ends the race in
		// first place, which pays 50, so 1000 + 50 = 1050.
		for (int lap = 0; lap < 4; lap++) me.OnLapCompleted();
		Assert.Equal("PostRaceParade", RaceManager.Instance.currentState);
		Assert.Equal(1050, (int)GameManager.Instance.playerSettings.coins);
		EngineHost.Run(3f);
		Assert.Equal("1.", Text("UI Root/MultiplayerResults/ResultTemplate(Clone)/Position"));
		Assert.Equal("50", Text("UI Root/MultiplayerResults/ResultTemplate(Clone)/Award"));
		EngineHost.Run(1f);
		Assert.Equal("1.050", Text("UI Root/Common/Currency/CurrencyDisplay/Coins/Label"));
		System.Globalization.CultureInfo.CurrentCulture = culture;

		Tap("UI Root/MultiplayerResults/ContinueButton");
		EngineHost.Run(3f);
		Assert.Equal("Menus", Application.loadedLevelName);
		// Continue returns to the menus in the multiplayerPostRace state with the room still
		// joined.
		Assert.Equal(UIModeMenu.State.multiplayerPostRace, UImanager.Instance.modeMenu.state);
		Assert.True(PhotonNetwork.inRoom);
		Assert.StartsWith("Waiting for players!\n1 connected", Text(Lobby + "DebugMessage"));
	}
}
