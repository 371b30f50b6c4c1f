/*
 * Boots the game headlessly into a chosen data directory and checks that the player's progress
 * survives a restart. Boot points GAME_DATA_DIR at the directory, resets the engine host,
 * registers the host's scenes, loads Loader and runs frames. It returns the directory, so a second
 * Boot with it reads what the first one wrote. Each test boots once to get the defaults or to make
 * changes, then boots again into the same directory and checks the reloaded state.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
	// what the player does by starting the program: the host's scenes, "Loader", and 3 s of frames
	public static string Boot(string dataDir = null)
	{
		// A null directory gives a fresh, empty temp directory, so the boot is a first start with
		// default settings.
		dataDir = dataDir ?? Directory.CreateTempSubdirectory().FullName;
		// This is set before the engine reset and the scene load, so the save the boot writes and
		// reads lives in this directory; the first test finds PlayerPrefs.json there.
		System.Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		EngineHost.Reset();
		Host.Program.RegisterScenes();
		Application.LoadLevel("Loader");
		// This is enough time for Loader to hand over to Menus, as the first test checks.
		EngineHost.Run(3f);
		return dataDir;
	}

	[Fact]
	public void FirstStartSavesTheDefaultsAndTheNextStartLoadsThem()
	{
		string dir = Boot();
		// The loader has finished: Menus is loaded, the start menu shows and no UIGameLoader is
		// left.
		Assert.Equal("Menus", Application.loadedLevelName);
		Assert.True(UImanager.Instance.startMenu.gameObject.activeInHierarchy);
		Assert.Null(Object.FindObjectOfType<UIGameLoader>());
		PlayerSettings settings = GameManager.Instance.playerSettings;
		Assert.True(settings.tutorialActive);
		Assert.True(ItemDatabase.Instance.drivers[0].Purchased);
		Assert.True(ItemDatabase.Instance.kartGenerations[0].karts[0].Purchased);
		Assert.Equal(RoundDatabase.Round.State.unlocked, settings.roundData[0].state);
		Assert.All(settings.driverLives, l => Assert.Equal(15, l.numLives));
		// A first start writes its defaults to disk by itself, without any save call from the
		// test.
		Assert.True(File.Exists(Path.Combine(dir, "PlayerPrefs.json")));

		// a setting changed and the settings menu closed, as a player would
		UImanager.Instance.settingsMenu.Open();
		// This changes the controls type from the default to touch; closing the menu keeps it, and
		// the second boot shows that closing also saved it.
		UImanager.Instance.settingsMenu.OnControlsBtn();
		UImanager.Instance.settingsMenu.OnCloseBtn();
		Assert.Equal(UISettingsMenu.inputType.touch, UImanager.Instance.settingsMenu.controlsState);

		Boot(dir);
		Assert.Equal(UISettingsMenu.inputType.touch, UImanager.Instance.settingsMenu.controlsState);
		Assert.True(ItemDatabase.Instance.drivers[0].Purchased);
		Assert.True(GameManager.Instance.playerSettings.tutorialActive);
	}

	[Fact]
	public void SaveKeepsOwnedItemsUpgradesRoundsLivesAndSettings()
	{
		string dir = Boot();
		PlayerSettings settings = GameManager.Instance.playerSettings;
		KartData kart = ItemDatabase.Instance.kartGenerations[1].karts[2];
		DriverData driver = ItemDatabase.Instance.drivers[1];
		kart.Purchased = true;
		kart.upgrades[0].cachedPipPurchases = 2;
		driver.Purchased = true;
		driver.raceNumber = 42;
		driver.upgrades[0].cachedPipPurchases = 1;
		settings.coins = 1234;
		settings.gems = 56;
		settings.roundData[1].state = RoundDatabase.Round.State.unlocked;
		settings.roundData[1].stars = 2;
		settings.driverLives[1].numLives = 7;
		UImanager.Instance.settingsMenu.steeringSensitivity = 1.4f;
		// The save is made by hand before rebooting, so the second boot has these values to load.
		settings.SaveToFile();

		Boot(dir);
		settings = GameManager.Instance.playerSettings;
		kart = ItemDatabase.Instance.kartGenerations[1].karts[2];
		driver = ItemDatabase.Instance.drivers[1];
		Assert.True(kart.Purchased);
		Assert.Equal(2, kart.upgrades[0].cachedPipPurchases);
		Assert.True(driver.Purchased);
		Assert.Equal(42, driver.raceNumber);
		Assert.Equal(1, driver.upgrades[0].cachedPipPurchases);
		// A kart that was never bought must stay unowned, so the save does not mark every kart as
		// purchased.
		Assert.False(ItemDatabase.Instance.kartGenerations[2].karts[0].Purchased);
		Assert.Equal(1234, (int)settings.coins);
		Assert.Equal(56, (int)settings.gems);
		Assert.Equal(RoundDatabase.Round.State.unlocked, settings.roundData[1].state);
		Assert.Equal(2, settings.roundData[1].stars);
		// Lives are matched by the driver's save key, not by list position.
		Assert.Equal(7, settings.driverLives.First(l => l.driverDataKey == driver.saveKey).numLives);
		// The value is compared to 3 decimal places because the sensitivity is a float that goes
		// through the save.
		Assert.Equal(1.4f, UImanager.Instance.settingsMenu.steeringSensitivity, 3);
	}
}
