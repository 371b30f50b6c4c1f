/*
 * Drives the start menu, settings, mode menu, level map, dialogs and tutorial with the host's tap,
 * key, press, drag and release commands, and checks UI state and the save. Tap waits a given time
 * after each tap; a wait of 0 lets several taps land on one open menu. BootToModeMenu and
 * BootWithRounds prepare a save and open the mode menu, MapNode and TapNode reach map nodes by
 * round number, and DriveToTheFinish and RaceTheFirstRoundToThreeStars run races to their results.
 * Several tests boot twice into one directory to check what was saved.
 */
using UnityEngine;
using Xunit;

// Menus, level map, settings, dialogs and the tutorial (JOBS.md 3-8, 25), driven by the host's own commands
public class MenuTests
{
	/// <summary>
	/// These are shared paths: the level map, the tap areas that advance the avatar and highlight
	/// popups, and the common Next and Back buttons.
	/// </summary>
	const string Map = "UI Root/ModeMenu/SingleplayerMenu/BottomAnchor/LevelMap";
	const string Avatar = "UI Root/Popups/AvatarPopup/TapToContinue", Highlight = "UI Root/Popups/HighlightPopup/TapArea";
	const string Next = "UI Root/Common/NextBtnContainer/NextBtn", Back = "UI Root/Common/BackAndLives/BackBtn";

	static void Tap(string path, float wait = 1f)
	{
		Host.Program.Run("tap", path);
		EngineHost.Run(wait);
	}

	static string Node(int n)
	{
		// Round 12 gives .../Nodes/012/LevelMapNode(Clone).
		return Map + "/Nodes/" + n.ToString("000") + "/LevelMapNode(Clone)";
	}

	static UIModeMenu ModeMenu { get { return UImanager.Instance.modeMenu; } }
	/// <summary>
	/// Save reads GameManager's settings on every use, so it follows the new object that a reboot
	/// creates.
	/// </summary>
	static PlayerSettings Save { get { return GameManager.Instance.playerSettings; } }

	// after the tutorial, Play leads to the mode menu
	static void BootToModeMenu(string dir = null)
	{
		BootTests.Boot(dir);
		// This is turned off before Play because with the tutorial active, Play opens the
		// tutorial's first dialog instead of the mode menu.
		Save.tutorialActive = false;
		Tap("UI Root/StartMenu/PlayButton");
	}

	// holding the touch gas pedal is enough to finish the tutorial's ovals
	static void DriveToTheFinish()
	{
		// The gas is pressed once and never released, so it stays held through all the frames
		// below.
		Host.Program.Run("press", "UI Root/RacingHUD/Controls/Touch/GasButton");
		// This waits up to 150 seconds of game time for the results screen, then 3 more for it to
		// settle.
		for (int i = 0; i < 150 && !UImanager.Instance.singleplayerRaceResults.gameObject.activeInHierarchy; i++)
		{
			EngineHost.Run(1f);
		}
		Assert.True(UImanager.Instance.singleplayerRaceResults.gameObject.activeInHierarchy);
		EngineHost.Run(3f);
	}

	[Fact]
	public void SettingsAreSavedOnCloseAndSensitivityStaysWithinItsBounds()
	{
		string dir = BootTests.Boot();
		UISettingsMenu settings = UImanager.Instance.settingsMenu;
		Tap("UI Root/StartMenu/SettingsButton");
		// A wait of 0 lets these taps switch sound, music and game services off in turn while the
		// menu stays open.
		Tap("UI Root/SettingsMenu/SoundBtn", 0);
		Tap("UI Root/SettingsMenu/MusicBtn", 0);
		Tap("UI Root/SettingsMenu/GameCenterBtn", 0);
		Tap("UI Root/SettingsMenu/RestorePurchasesBtn", 0);
		Assert.False(GameManager.Instance.playerSettings.coinDoubler);   // the store restores nothing
		// 60 taps on plus go past the top, and the label stops at 150%.
		for (int i = 0; i < 60; i++)
		{
			Tap("UI Root/SettingsMenu/SteeringSensitivity/PlusBtn", 0);
		}
		Assert.Equal("150%", settings.steeringSensitivityLabel.text);
		// 30 taps on minus from 150% leave 120% (saved and checked after the reboot), so each tap
		// moves 1%.
		for (int i = 0; i < 30; i++)
		{
			Tap("UI Root/SettingsMenu/SteeringSensitivity/MinusBtn", 0);
		}
		Assert.Equal("SOUND OFF", settings.soundLabel.text);
		// Turning game services off hides the start menu's game services button.
		Assert.False(UImanager.Instance.startMenu.gameServicesBtn.gameObject.activeSelf);
		// A 0.1 s wait leaves the menu mid-close for the tap that reopens it.
		Tap("UI Root/SettingsMenu/CloseBtn", 0.1f);
		Tap("UI Root/StartMenu/SettingsButton");                       // reopened while closing, it stays open
		Assert.True(settings.gameObject.activeSelf);
		Tap("UI Root/SettingsMenu/CloseBtn");
		Assert.False(settings.gameObject.activeSelf);

		BootTests.Boot(dir);
		settings = UImanager.Instance.settingsMenu;
		Tap("UI Root/StartMenu/SettingsButton");
		Assert.Equal("SOUND OFF", settings.soundLabel.text);
		Assert.Equal("MUSIC OFF", settings.musicLabel.text);
		Assert.Equal("PLAY GAME SERVICES OFF", settings.gameCenterLabel.text);
		Assert.False(UImanager.Instance.startMenu.gameServicesBtn.gameObject.activeSelf);
		Assert.Equal("120%", settings.steeringSensitivityLabel.text);
		// With sound off, the listener volume is 0 after the reload.
		Assert.Equal(0f, AudioListener.volume);
		for (int i = 0; i < 80; i++)
		{
			Tap("UI Root/SettingsMenu/SteeringSensitivity/MinusBtn", 0);
		}
		// 80 taps down from 120% stop at the lower bound of 50%.
		Assert.Equal("50%", settings.steeringSensitivityLabel.text);
	}

	[Fact]
	public void CheatsUnlockTheMapRoundsAndDeleteTheSave()
	{
		string dir = BootTests.Boot();
		Tap("UI Root/StartMenu/SettingsButton");
		// Every round in the database is unlocked.
		Tap("UI Root/SettingsMenu/CheatMenu/UnlockAllRoundsBtn");
		Assert.All(RoundDatabase.Instance.AllRounds, r => Assert.Equal(RoundDatabase.Round.State.unlocked, GameManager.Instance.GetRoundData(r).state));
		Save.coins = 777;
		// The coins are written so the delete below has a real save to remove.
		Save.Save();
		Tap("UI Root/SettingsMenu/CheatMenu/DeletePrefsBtn");
		BootTests.Boot(dir);
		// After DeletePrefs the reboot starts from defaults: no coins, and round 2 locked again.
		Assert.Equal(0, (int)Save.coins);
		Assert.Equal(RoundDatabase.Round.State.locked, Save.roundData[1].state);
	}

	[Fact]
	public void ModeMenuNavigatesWithNextBackAndEscape()
	{
		BootToModeMenu();
		// Play opens the mode menu in its dualview state, with the start menu hidden and no Next
		// button.
		Assert.Equal(UIModeMenu.State.dualview, ModeMenu.state);
		Assert.False(UImanager.Instance.startMenu.gameObject.activeSelf);
		Assert.False(UImanager.Instance.common.nextButton.gameObject.activeInHierarchy);
		Tap("UI Root/ModeMenu/SingleplayerMenu/HalfScreenGroup/SingleplayerBtn");
		Assert.Equal(UIModeMenu.State.singleplayer, ModeMenu.state);
		Assert.True(ModeMenu.singleplayerMenu.fullScreenGroup.activeSelf);
		Assert.True(UImanager.Instance.common.driverLives.gameObject.activeSelf);
		// This is the map's position in the full singleplayer view; in dualview it sits at half
		// that height.
		Vector3 full = ModeMenu.singleplayerMenu.levelMap.transform.localPosition;
		Tap(Back);
		Assert.Equal(UIModeMenu.State.dualview, ModeMenu.state);
		Assert.True(ModeMenu.singleplayerMenu.halfScreenGroup.activeSelf);
		Assert.Equal(full.y / 2, ModeMenu.singleplayerMenu.levelMap.transform.localPosition.y, 1);
		// Find race switches to multiplayer and hides the singleplayer menu; Back must also leave
		// the Photon room.
		Tap("UI Root/ModeMenu/MultiplayerMenu/HalfScreenGroup/FindRaceBtn", 3f);
		Assert.Equal(UIModeMenu.State.multiplayer, ModeMenu.state);
		Assert.False(ModeMenu.singleplayerMenu.gameObject.activeSelf);
		Tap(Back);
		Assert.Equal(UIModeMenu.State.dualview, ModeMenu.state);
		Assert.False(PhotonNetwork.inRoom);
		Tap("UI Root/ModeMenu/SingleplayerMenu/HalfScreenGroup/SingleplayerBtn");
		Assert.Equal(full.y, ModeMenu.singleplayerMenu.levelMap.transform.localPosition.y, 1);
		// Round 1 is unlocked on a fresh save, so its node opens the pre-race popup with a Next
		// button.
		Tap(Node(1));
		Assert.Equal(UIModeMenu.State.preRacePopup, ModeMenu.state);
		Assert.True(UImanager.Instance.common.nextButton.gameObject.activeInHierarchy);
		Tap(Back);
		Assert.Equal(UIModeMenu.State.singleplayer, ModeMenu.state);
		Assert.False(ModeMenu.preRace.gameObject.activeSelf);

		// the Menu key acts only in a race; Escape is ignored while a popup is open, then goes back a step at a time
		Host.Program.Run("key", "Menu");
		Assert.Equal(UIModeMenu.State.singleplayer, ModeMenu.state);
		// The info popup is opened directly so that Escape meets an open popup.
		UImanager.Instance.popups.infoPopup.Open();
		Host.Program.Run("key", "Escape");
		Assert.Equal(UIModeMenu.State.singleplayer, ModeMenu.state);
		UImanager.Instance.popups.infoPopup.OnCloseBtn();
		EngineHost.Run(1f);
		Host.Program.Run("key", "Escape");
		Assert.Equal(UIModeMenu.State.dualview, ModeMenu.state);
		// A second Escape from dualview returns to the start menu.
		Host.Program.Run("key", "Escape");
		EngineHost.Run(1f);
		Assert.True(UImanager.Instance.startMenu.gameObject.activeSelf);
		Assert.False(ModeMenu.gameObject.activeSelf);
		Assert.Equal(UImanager.State.startMenu, UImanager.Instance.state);
	}

	/// <summary>
	/// This saves a chosen star count for round 1 and one state for both rounds 2 and 4, then
	/// reboots into that save and opens the singleplayer map.
	/// </summary>
	static void BootWithRounds(int firstStars, RoundDatabase.Round.State second)
	{
		string dir = BootTests.Boot();
		Save.roundData[0].stars = firstStars;
		Save.roundData[1].state = Save.roundData[3].state = second;   // round 4 has a blue node
		Save.SaveToFile();
		BootToModeMenu(dir);
		Tap("UI Root/ModeMenu/SingleplayerMenu/HalfScreenGroup/SingleplayerBtn");
	}

	static UILevelMapNode MapNode(int n)
	{
		// Round numbers start at 1 and node indices at 0.
		return ModeMenu.singleplayerMenu.levelMap.nodes[n - 1];
	}

	[Fact]
	public void MapShowsTheSaveAndATapOnAnUnlockedNodeOpensItsPreRacePopup()
	{
		BootWithRounds(3, RoundDatabase.Round.State.unlocked);
		Assert.Equal("1", MapNode(1).numLabel.text);
		// Three stars on round 1 show as all three star objects active.
		Assert.Equal(new[] { true, true, true }, System.Array.ConvertAll(MapNode(1).stars, s => s.activeSelf));
		Assert.True(MapNode(2).btn.isEnabled);
		Assert.Equal(new[] { false, false, false }, System.Array.ConvertAll(MapNode(2).stars, s => s.activeSelf));
		// Round 4's node uses the blue sprite and the number colour of node skin 2.
		Assert.Equal("node blue", MapNode(4).unlockedSprite.sprite2D.name);
		Assert.Equal(ModeMenu.singleplayerMenu.levelMap.nodeSkins[2].NumColor, MapNode(4).numLabel.color);
		UILevelMapNode third = MapNode(3);
		// Round 3 is still locked: its button is disabled, the locked sprite shows and there are
		// no stars.
		Assert.False(third.btn.isEnabled);
		Assert.True(third.lockedSprite.activeSelf);
		Assert.False(third.unlockedSprite.gameObject.activeSelf);
		Assert.False(third.starsContainer.activeSelf);
		Assert.Equal("ME", UImanager.Instance.common.socialSidebar.GetComponentInChildren<UIsocialSidebarItem>().nameLabel.text);

		// A tap on a locked node leaves the map in singleplayer with no popup.
		Tap(Node(3));
		Assert.Equal(UIModeMenu.State.singleplayer, ModeMenu.state);
		Assert.False(ModeMenu.preRace.gameObject.activeSelf);

		Tap(Node(2));
		Assert.Equal(UIModeMenu.State.preRacePopup, ModeMenu.state);
		Assert.Same(RoundDatabase.Instance.AllRounds[1], Save.currentRound);
		Assert.Equal("ROUND 2", ModeMenu.preRace.headingLabel.text);
		// Round 2 has no stars yet, so every star starts at zero scale.
		Assert.All(ModeMenu.preRace.StarController.stars, s => Assert.Equal(Vector3.zero, s.localScale));
		// Round 2's popup shows only the QualifyTime objective.
		Assert.True(ModeMenu.preRace.objectives[(int)RoundDatabase.Round.Mode.QualifyTime].container.activeSelf);
		Assert.False(ModeMenu.preRace.objectives[(int)RoundDatabase.Round.Mode.Conventional].container.activeSelf);
	}

	[Fact]
	public void ARoundWithStarsUnlocksTheNextNodeOnTheMap()
	{
		// With one star on round 1 and round 2 locked, the map unlocks round 2 by itself on
		// opening.
		BootWithRounds(1, RoundDatabase.Round.State.locked);
		UILevelMapNode second = MapNode(2);
		Transform holder = ModeMenu.singleplayerMenu.levelMap.nodesContainer.transform.Find("002");
		// After 4 s of the unlock, the node, the map highlight and the player's portrait must all
		// sit at node holder 002.
		EngineHost.Run(4f);
		Assert.True(second.btn.isEnabled);
		Assert.True(second.unlockedSprite.gameObject.activeSelf);
		Assert.Equal(RoundDatabase.Round.State.unlocked, Save.roundData[1].state);
		Assert.Same(RoundDatabase.Instance.AllRounds[1], Save.currentRound);
		Assert.True(holder.position == second.transform.position);
		Assert.True(holder.position == ModeMenu.singleplayerMenu.levelMap.highlight.position);
		Assert.True(second.portraitAnchor.position == ModeMenu.singleplayerMenu.levelMap.portraits.localPlayerPortrait.transform.position);
	}

	// a tap on a node wherever its unlock or star animation has put it (what the host's tap does)
	static void TapNode(int n)
	{
		UICamera.HostClick(MapNode(n).gameObject);
		EngineHost.Run(1f);
	}

	// round 1 from the map to its results, finished with three stars by the race's debug menu
	static void RaceTheFirstRoundToThreeStars()
	{
		TapNode(1);
		Tap(Next);
		// The round's pre-race dialog only appears the first time, so its button is tapped only
		// when the popup shows.
		if (UImanager.Instance.popups.avatarController.gameObject.activeSelf)
		{
			Tap("UI Root/Popups/AvatarPopup/Bubble/MiddleBtn");
		}
		// This gives the race 8 s to start before the debug finish.
		EngineHost.Run(8f);
		// The debug finish is called straight on the debug menu, without pausing first as
		// DemoTests does.
		UImanager.Instance.racingHUD.debugMenu.OnFinish3StarsBtn();
		EngineHost.Run(5f);
		Tap("UI Root/SingleplayerResults/ExitButton");
	}

	[Fact]
	public void AvatarDialogsShowOnceAndTheWonRoundsDialogGiftsItsCoins()
	{
		BootToModeMenu();
		UIavatarController avatar = UImanager.Instance.popups.avatarController;
		RoundDatabase.Round first = RoundDatabase.Instance.AllRounds[0];
		Tap("UI Root/ModeMenu/SingleplayerMenu/HalfScreenGroup/SingleplayerBtn");
		RaceTheFirstRoundToThreeStars();
		Assert.Equal(3, Save.roundData[0].stars);
		Assert.True(avatar.gameObject.activeSelf);
		Assert.Equal(first.avatarInfoPostRace.text, avatar.bubbleTextLabel.text);
		// The middle button's label shows the 500-coin gift that its tap adds.
		Assert.Equal("500", avatar.buttons[1].label.text);
		long coins = Save.coins;
		Tap("UI Root/Popups/AvatarPopup/Bubble/MiddleBtn", 3f);
		Assert.Equal(coins + 500, Save.coins);

		// back on the map, round 2 unlocks and its pre-race popup opens
		Assert.Equal(UIModeMenu.State.singleplayerPostRace, ModeMenu.state);
		// After 5 s on the map, round 2 is unlocked and its pre-race popup has opened by itself.
		EngineHost.Run(5f);
		Assert.Equal(UIModeMenu.State.preRacePopup, ModeMenu.state);
		Assert.Same(RoundDatabase.Instance.AllRounds[1], Save.currentRound);

		// round 1 again: neither of its dialogs comes back
		Tap(Back);
		RaceTheFirstRoundToThreeStars();
		// The second time through, no post-race dialog appears, and exiting the results returns to
		// Menus.
		Assert.False(avatar.gameObject.activeSelf);
		EngineHost.Run(3f);
		Assert.Equal("Menus", Application.loadedLevelName);
	}

	[Fact]
	public void InfoPopupReopenedWhileClosingStaysOpenAndEscapeAsksToQuit()
	{
		BootTests.Boot();
		UIPopupsContainer popups = UImanager.Instance.popups;
		Tap("UI Root/StartMenu/InfoButton");
		// With a wait of 0, Info is tapped again while the popup is still closing, and it must
		// stay open.
		Tap("UI Root/Popups/InfoPopup/OKButton", 0);
		Tap("UI Root/StartMenu/InfoButton");
		Assert.True(popups.infoPopup.gameObject.activeSelf);
		Tap("UI Root/Popups/InfoPopup/OKButton");
		Assert.False(popups.infoPopup.gameObject.activeSelf);

		Host.Program.Run("key", "Escape");
		Assert.True(popups.quitPopup.gameObject.activeSelf);
		Tap("UI Root/Popups/QuitPopup/NoButton");
		Assert.False(popups.quitPopup.gameObject.activeSelf);
		// No leaves QuitRequested false; a second Escape and Yes set it.
		Assert.False(EngineHost.QuitRequested);
		Host.Program.Run("key", "Escape");
		Tap("UI Root/Popups/QuitPopup/YesButton");
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void DraggingPansTheMapWithinItsBounds()
	{
		BootToModeMenu();
		Tap("UI Root/ModeMenu/SingleplayerMenu/HalfScreenGroup/SingleplayerBtn");
		UILevelMapPan pan = ModeMenu.singleplayerMenu.levelMap.panningController;
		string background = Map + "/Background";
		float start = pan.transform.localPosition.y;
		// A drag of -300 pans within bounds; -20000 and 20000 try to push the map past each end.
		foreach (float dy in new[] { -300f, -20000f, 20000f })
		{
			Host.Program.Run("press", background);
			Host.Program.Run("drag", background + " 0 5");
			Host.Program.Run("drag", background + " 0 " + dy);
			Host.Program.Run("release", background);
			if (dy == -300f)
			{
				// This is checked before any frames run, so the map followed the finger at once,
				// by more than 100 units.
				Assert.True(pan.transform.localPosition.y < start - 100f);
			}
			// The bounds are checked after 2 s of frames.
			EngineHost.Run(2f);
			// the map still covers the screen: its top edge above world y 1, its bottom edge below -1
			Assert.True(pan.topClamp.position.y >= 0.99f, "top " + pan.topClamp.position.y);
			Assert.True(pan.bottomClamp.position.y <= -0.99f, "bottom " + pan.bottomClamp.position.y);
		}
	}

	[Fact]
	public void TutorialLeadsFromTheFirstPlayToTheFirstMapRoundWithoutUsingLives()
	{
		BootTests.Boot();
		Tutorial tutorial = Tutorial.Instance;
		// These are the lives before the tutorial; its races must not use any.
		int lives = Save.Driver.Lives.numLives;
		Tap("UI Root/StartMenu/PlayButton");
		Assert.True(tutorial.steps[0].shown);
		// With the tutorial on, Play shows its first dialog instead of the mode menu.
		Assert.Equal(UIModeMenu.State.nullState, ModeMenu.state);
		Assert.False(ModeMenu.gameObject.activeSelf);
		Tap(Avatar);
		Tap(Avatar, 8f);                                               // 1: first tutorial race
		Assert.Equal("Race", Application.loadedLevelName);
		// The tutorial races are the rounds of round group 6.
		Assert.Same(RoundDatabase.Instance.roundGroups[6].rounds[0], Save.currentRound);
		Tap("Tutorial/InputSelectPopup/TouchButton");                  // 2: input choice
		Assert.Equal(UISettingsMenu.inputType.touch, UImanager.Instance.settingsMenu.controlsState);
		Assert.Equal("PausedRace", RaceManager.Instance.currentState);
		Tap(Highlight);                                                // 3-5: gas, brake, steer
		Tap(Highlight);
		Assert.Equal("HOLD ARROWS TO STEER", UImanager.Instance.popups.highlightPopup.messageLabel.text);
		Tap(Highlight);
		Assert.Equal("Racing", RaceManager.Instance.currentState);
		DriveToTheFinish();
		Assert.Equal("CLEARED!", UImanager.Instance.singleplayerRaceResults.headingLabel.text);
		Tap("UI Root/SingleplayerResults/ExitButton");                 // 6: second race
		Tap(Avatar, 10f);
		Assert.Same(RoundDatabase.Instance.roundGroups[6].rounds[1], Save.currentRound);
		Tap(Highlight);                                                // 7: needs 1st place
		DriveToTheFinish();
		Tap("UI Root/SingleplayerResults/ExitButton");                 // 8: the kart gift, back to the menus
		Tap(Avatar, 5f);
		Assert.Equal("Menus", Application.loadedLevelName);
		Assert.True(UImanager.Instance.shopMenu.gameObject.activeSelf);
		Tap(Avatar);                                                   // 9-11: shop
		Tap(Highlight);
		Tap(Highlight);
		Assert.Equal(UIModeMenu.State.singleplayer, ModeMenu.state);   // 12-13: map
		Tap(Avatar);
		Tap(Highlight);
		Assert.Equal(UIModeMenu.State.preRacePopup, ModeMenu.state);
		Assert.Same(RoundDatabase.Instance.roundGroups[0].rounds[0], Save.currentRound);
		int gems = (int)Save.gems;
		Tap(Next);                                                     // 14-16: boosters
		Tap(Avatar);
		Tap("UI Root/Popups/AvatarPopup/Bubble/MiddleBtn");
		// The tutorial gives the oil booster's price plus 6 gems; buying the booster then takes
		// the price back, leaving 6 extra.
		Assert.Equal(gems + ItemDatabase.Instance.boosters[0].price + 6, (int)Save.gems);
		Tap(Highlight);
		Assert.True(UImanager.Instance.common.boosterPopup.gameObject.activeSelf);
		Tap("UI Root/Common/BoosterPopup/BuyBtn");                     // 17-18: ready, race
		Assert.Equal(gems + 6, (int)Save.gems);
		Tap(Avatar);
		Assert.True(tutorial.steps[18].shown);
		Assert.Equal(lives, Save.Driver.Lives.numLives);
		Assert.True(Tutorial.active);
		Tap(Highlight);
		Assert.False(Tutorial.active);
		// When the tutorial ends, its rounds are hidden from the map.
		Assert.All(RoundDatabase.Instance.roundGroups[6].rounds, r => Assert.Equal(RoundDatabase.Round.State.hidden, GameManager.Instance.GetRoundData(r).state));
		Assert.All(tutorial.steps, s => Assert.True(s.shown));

		// the first map round's own pre-race dialog, then its race: the first life used
		Assert.Equal(RoundDatabase.Instance.AllRounds[0].avatarInfoPreRace.text, UImanager.Instance.popups.avatarController.bubbleTextLabel.text);
		Tap("UI Root/Popups/AvatarPopup/Bubble/MiddleBtn", 8f);
		Assert.Equal("Race", Application.loadedLevelName);
		// Only this first real round spends a life.
		Assert.Equal(lives - 1, Save.Driver.Lives.numLives);
	}
}
