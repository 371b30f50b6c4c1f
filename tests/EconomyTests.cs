/*
 * Plays the shop, lives, boosters, round skipping, store purchases and ad rewards through the
 * host's taps, and checks coins, gems, owned items and what a restart reloads. Start boots a fresh
 * save, sets the currencies, turns the tutorial off, unlocks rounds and saves, then boots again
 * into the same directory kept in dir, so each test begins from a save on disk. Restart boots that
 * directory again and returns the reloaded settings, which proves a change was saved. Tap runs
 * frames after each tap so menu animations settle before the next check.
 */
using System;
using System.Linq;
using Store;
using UnityEngine;
using Xunit;

// The shop and economy jobs (JOBS.md 9-18), each driven from the start by the player's taps.
public class EconomyTests
{
	/// <summary>
	/// These are path prefixes for the shop, the pre-race popup's centre block and the in-app item
	/// rows; an index such as [0] added to Iap picks one row.
	/// </summary>
	const string Shop = "UI Root/Shop/";
	const string PreRace = "UI Root/ModeMenu/PreRacePopup/CentreBlock/";
	const string Iap = "UI Root/BuyCurrencyMenu/Popup/Items/Grid/IapItem(Clone)";
	/// <summary>
	/// This is the save directory of the running test, set by Start and reused by Restart; xUnit
	/// builds a new instance for each test, so no other test shares it.
	/// </summary>
	string dir;

	// a save past the tutorial with the first `rounds` rounds unlocked, started again as the player would
	PlayerSettings Start(int coins, int gems, int rounds)
	{
		// The first boot gives default settings to change.
		dir = BootTests.Boot();
		PlayerSettings s = GameManager.Instance.playerSettings;
		s.tutorialActive = false;
		s.coins = coins;
		s.gems = gems;
		// This unlocks rounds 1..rounds by index, so rounds must not exceed the length of
		// roundData.
		for (int i = 0; i < rounds; i++)
			s.roundData[i].state = RoundDatabase.Round.State.unlocked;
		s.SaveToFile();
		// Booting again after the save makes the test start from what a real start loads, not from
		// values set in memory.
		return Restart();
	}

	PlayerSettings Restart()
	{
		BootTests.Boot(dir);
		return GameManager.Instance.playerSettings;
	}

	static void Tap(string path, float seconds = 1f)
	{
		Host.Program.Run("tap", path);
		EngineHost.Run(seconds);
	}

	static void OpenPreRace(int round)
	{
		// The route is Play, then the singleplayer half of the mode menu, then the round's node;
		// the 2 s waits let each menu slide in before the next tap.
		Tap("UI Root/StartMenu/PlayButton");
		Tap("UI Root/ModeMenu/SingleplayerMenu/HalfScreenGroup/SingleplayerBtn", 2f);
		Tap(Node(round), 2f);
	}

	static string Node(int round)
	{
		// Node folders are named by the round number padded to three digits: round 2 gives
		// .../Nodes/002/LevelMapNode(Clone).
		return "UI Root/ModeMenu/SingleplayerMenu/BottomAnchor/LevelMap/Nodes/" + round.ToString("000") + "/LevelMapNode(Clone)";
	}

	static bool BuyCurrencyMenuOpen { get { return UImanager.Instance.buyCurrencyMenu.gameObject.activeSelf; } }

	[Fact]
	public void BuyingTakesTheMoneyOwnsSelectsAndSaves_TooLittleOpensTheBuyMenu_LockedRoundCannotBuy()
	{
		// The player has 1000 coins, too few for the second vintage kart, and two rounds unlocked.
		PlayerSettings s = Start(1000, 0, 2);
		Tap("UI Root/StartMenu/ShopButton", 2f);
		UIShopMenu shop = UImanager.Instance.shopMenu;
		ShopPreview preview = UnityEngine.Object.FindObjectOfType<ShopPreview>();
		Tap(Shop + "SelectionPanel/NextItemBtn");
		KartData kart = shop.DisplayedKart;
		// One Next tap from the first kart shows vintage02.
		Assert.Equal("vintage02", kart.saveKey);

		Tap(Shop + "SelectionPanel/ChooseBtn");
		// With too few coins, Choose opens the buy-currency menu, and nothing is spent or owned.
		Assert.True(BuyCurrencyMenuOpen);
		Assert.False(kart.Purchased);
		Assert.Equal(1000, (int)s.coins);
		Tap("UI Root/BuyCurrencyMenu/Popup/CloseBtn");
		Assert.False(BuyCurrencyMenuOpen);

		s.coins = 3000;
		Tap(Shop + "SelectionPanel/ChooseBtn");
		// With 3000 coins the purchase leaves 1500, so vintage02 costs 1500; buying also owns its
		// selected chassis colour and makes it the player's kart.
		Assert.Equal(1500, (int)s.coins);
		Assert.True(kart.Purchased);
		Assert.True(kart.SelectedChassisColor.Purchased);
		Assert.Equal(kart, s.Kart);
		Tap(Shop + "SelectionPanel/PrevItemBtn");
		// An owned kart that is not selected shows CHOOSE; tapping it selects the kart without
		// charging, since the coins still read 1500 below.
		Assert.Equal("CHOOSE", shop.selectionPanel.buttonLabel.text);
		Tap(Shop + "SelectionPanel/ChooseBtn");
		Assert.Equal("vintage01", s.Kart.saveKey);

		Tap(Shop + "SelectionPanel/NextItemBtn");
		Tap(Shop + "SelectionPanel/NextItemBtn");
		// Two more Next taps reach a kart whose button names the round that unlocks it; with two
		// rounds open, Choose neither buys it nor charges.
		Assert.Equal("ROUND 3", shop.selectionPanel.buttonLabel.text);
		Tap(Shop + "SelectionPanel/ChooseBtn");
		Assert.False(shop.DisplayedKart.Purchased);
		Assert.Equal(1500, (int)s.coins);
		Tap(Shop + "TopPanel/NextClassBtn");
		Assert.Equal("SPRINT CLASS", shop.topPanel.headingLabel.text);
		// The last child of the preview container is the model on show, here the sprint class's
		// first chassis.
		Assert.Equal("Kart_sprint_chassis01", preview.kartContainer.GetChild(preview.kartContainer.childCount - 1).name);

		Tap(Shop + "ModeSelector/CustomizeBtn");
		Tap(Shop + "SelectionPanel/NextItemBtn");
		CosmeticData helmet = shop.DisplayedCosmetic;
		Tap(Shop + "SelectionPanel/ChooseBtn");
		// In customize mode the second helmet costs 800, taking 1500 to 700, and it is put on the
		// selected driver.
		Assert.Equal(700, (int)s.coins);
		Assert.True(helmet.Purchased);
		Assert.Equal(helmet, s.Driver.SelectedHelmet);
		// the copy the shop previews is the same driver in the same helmet
		DriverData copy = s.Driver.Clone();
		Assert.Equal(s.Driver, copy);
		Assert.Equal(helmet, copy.SelectedHelmet);

		s = Restart();
		Assert.Equal(700, (int)s.coins);
		Assert.Equal("vintage01", s.Kart.saveKey);
		Assert.True(ItemDatabase.Instance.kartGenerations[0].karts[1].Purchased);
		// After a restart the coins, the selected kart, vintage02 owned at index 1 and the helmet
		// all come back from the save.
		Assert.Equal("helmet02", s.Driver.SelectedHelmet.saveKey);
	}

	// a finger pressed on a view and swiped 200 pixels to the right, as the host's drag moves one
	static void Swipe(string view)
	{
		Host.Program.Run("press", view);
		Host.Program.Run("drag", view + " 200 0");
		Host.Program.Run("release", view);
	}

	[Fact]
	public void ASwipeRoundThePreviewSpinsTheKart_LeavingTheShopStopsIt()
	{
		// No money is needed because the test only turns the preview.
		Start(0, 0, 1);
		Tap("UI Root/StartMenu/ShopButton", 2f);
		ShopPreview preview = UnityEngine.Object.FindObjectOfType<ShopPreview>();
		// This is the screen x of the kart's pivot, the centre that the finger's sweep is measured
		// around.
		float x = preview.shopCam.GetComponent<Camera>().WorldToScreenPoint(preview.kartContainer.position).x;
		Swipe("UI Root/Shop");
		// the kart turns by the angle the finger sweeps round its point on screen
		Vector2 to = UICamera.currentTouch.pos - new Vector2(x, 0f), from = to - new Vector2(200f, 0f);
		// Only x is taken off, so y stays the raw screen height; from is the same point 200 pixels
		// further left, where the drag began. The difference of the two polar angles is negative
		// when the finger moves right above the pivot.
		float swept = (Mathf.Atan2(to.y, to.x) - Mathf.Atan2(from.y, from.x)) * Mathf.Rad2Deg;
		Assert.InRange(swept, -90f, -10f);
		// The Y euler angle reads in 0..360, so a turn of -30 degrees shows as 330.
		Assert.Equal(360f + swept, preview.kartContainer.localEulerAngles.y, 1);

		Tap("UI Root/Common/BackAndLives/BackBtn");
		Swipe("UI Root/StartMenu");
		// After Back the kart reads 0 again, and a swipe on the start menu does not turn it.
		Assert.Equal(0f, preview.kartContainer.localEulerAngles.y, 1);
	}

	// the paint shop's texture on each named part of a model the game built
	static string[] Textures(Transform model, params string[] parts)
	{
		Renderer[] renderers = model.GetComponentsInChildren<Renderer>();
		// Each part is found by renderer name; First throws if a part is missing, which fails the
		// test.
		return parts.Select(p => renderers.First(r => r.name == p).sharedMaterial.mainTexture.name).ToArray();
	}

	[Fact]
	public void TheShopBuildsTheKartAndDriverFromTheirData_AnotherKartBuildsItsOwn()
	{
		PlayerSettings s = Start(0, 0, 1);
		Tap("UI Root/StartMenu/ShopButton", 2f);
		Tap(Shop + "ModeSelector/KartsBtn", 2f);
		ShopPreview preview = UnityEngine.Object.FindObjectOfType<ShopPreview>();
		// vintage01: the vintage chassis, tyres and engine of its upgrades (texture 1), paint01 (paint shop chassis 0), no decals
		Transform kart = preview.kartContainer.GetChild(preview.kartContainer.childCount - 1);
		Assert.Equal("Kart_vintage_chassis01", kart.name);
		// The front-left and rear-right wheels are both checked, so they are expected to share the
		// tyre texture.
		Assert.Equal(new[] { "chassis00", "tires01", "tires01", "engine01" }, Textures(kart, "body", "wheelFL", "wheelRR", "engine"));
		// With no decals, the bodykit's renderer is switched off.
		Assert.False(kart.Find("chassis/bodykit").GetComponent<Renderer>().enabled);
		// the driver in the suit and helmet selected for him
		Transform driver = preview.driverContainer.GetChild(preview.driverContainer.childCount - 1);
		Assert.Equal("Driver_" + s.Driver.driverName, driver.name);
		// The body carries the suit texture and Head01 carries the helmet texture named in the
		// driver's data.
		Assert.Equal(new[] { s.Driver.SelectedRacingSuit.textureName, s.Driver.SelectedHelmet.textureName }, Textures(driver, "body", "Head01"));

		// vintage02: paint02 (chassis 1) and decals01 (bodykit 1); the sprint class: its own chassis
		Tap(Shop + "SelectionPanel/NextItemBtn");
		kart = preview.kartContainer.GetChild(preview.kartContainer.childCount - 1);
		Assert.Equal(new[] { "chassis01", "bodykit01" }, Textures(kart, "body", "bodykit"));
		Assert.True(kart.Find("chassis/bodykit").GetComponent<Renderer>().enabled);
		Tap(Shop + "TopPanel/NextClassBtn");
		kart = preview.kartContainer.GetChild(preview.kartContainer.childCount - 1);
		Assert.Equal("Kart_sprint_chassis01", kart.name);
	}

	[Fact]
	public void UpgradesRaiseThePricePerPip_FitnessSetsLifeRegen_NationalityAndNumberAreSaved()
	{
		// 1100 coins pay for two engine pips, 200 then 400, leaving 500, which is not enough for
		// the third at 600.
		PlayerSettings s = Start(1100, 0, 1);
		Tap("UI Root/StartMenu/ShopButton", 2f);
		UIShopMenu shop = UImanager.Instance.shopMenu;
		Upgrade engine = shop.DisplayedKart.upgrades[0];
		string engineBtn = Shop + "OptionsPanel/KartOptions/EngineBtn";
		// The first tap on an upgrade button only selects it and spends nothing; each later tap
		// buys a pip.
		Tap(engineBtn);
		Assert.Equal(1100, (int)s.coins);
		Tap(engineBtn);
		Assert.Equal(900, (int)s.coins);
		// The label shows the next pip's price: after the 200 pip it reads 400.
		Assert.Equal("400", shop.optionsPanel.upgradeBtns[0].creditsLabel.text);
		Tap(engineBtn);
		Assert.Equal(500, (int)s.coins);
		Assert.Equal(2, engine.Pips);
		Assert.Equal(600, engine.Cost);
		Tap(engineBtn);
		Assert.True(BuyCurrencyMenuOpen);
		Assert.Equal(2, engine.Pips);
		Tap("UI Root/BuyCurrencyMenu/Popup/CloseBtn");

		Tap(Shop + "ModeSelector/DriversBtn");
		DriverData driver = shop.DisplayedDriver;
		// With fitness not upgraded, a life regenerates every 1000 seconds.
		Assert.Equal(1000, driver.LifeRegenSeconds);
		Tap(Shop + "OptionsPanel/DriverOptions/FitnessBtn");
		Tap(Shop + "OptionsPanel/DriverOptions/FitnessBtn");
		// Again the first tap selects and the second buys one pip with the last 500 coins; regen
		// drops to 960 seconds and StartingBoost reads 4.
		Assert.Equal(0, (int)s.coins);
		Assert.Equal(960, driver.LifeRegenSeconds);
		Assert.Equal(4f, driver.StartingBoost);
		// Race numbers stay in 0..99, so the expected next number wraps 99 to 0.
		int number = (driver.raceNumber + 1) % 100;
		Tap(Shop + "OptionsPanel/DriverOptions/NextRaceNumBtn");
		Tap(Shop + "OptionsPanel/DriverOptions/NextNationalityBtn");
		Assert.Equal(number.ToString(), shop.optionsPanel.racingNumLabel.text);
		// One Next tap on nationality from the default gives AUS.
		Assert.Equal("AUS", shop.optionsPanel.nationalityLabel.text);
		// No save is made by hand; the restart below shows the shop stored these options.
		Tap("UI Root/Common/BackAndLives/BackBtn");

		Restart();
		driver = ItemDatabase.Instance.drivers[0];
		Assert.Equal(2, ItemDatabase.Instance.kartGenerations[0].karts[0].upgrades[0].Pips);
		Assert.Equal(960, driver.LifeRegenSeconds);
		Assert.Equal(number, driver.raceNumber);
		Assert.Equal(DriverData.Nationality.AUS, driver.nationality);
	}

	[Fact]
	public void LivesRegenerate_NoLifeOpensThePopup_GemsBuyNineUpTo99_ARaceStartSpendsOne()
	{
		// 18 gems pay for two lots of lives at 9 gems each, as the checks below show.
		PlayerSettings s = Start(0, 18, 2);
		OpenPreRace(2);
		DriverData driver = s.Driver;
		DriverLives lives = driver.Lives;
		lives.numLives = 2;
		// Setting the last use 2.5 regen periods back makes two whole lives due, so 2 becomes 4;
		// the leftover half period adds nothing.
		lives.utcTicksAtLastUse = DateTime.UtcNow.Ticks - TimeSpan.FromSeconds(2.5 * driver.LifeRegenSeconds).Ticks;
		EngineHost.Run(1.5f);
		Assert.Equal(4, lives.numLives);
		Assert.Equal("4", UImanager.Instance.common.driverLives.livesLabel.text);

		lives.numLives = 0;
		// With no lives, Next opens the lives popup instead of starting the race.
		Tap("UI Root/Common/NextBtnContainer/NextBtn");
		UILivesPopup popup = UImanager.Instance.popups.LivesPopup;
		Assert.True(popup.gameObject.activeSelf);
		Tap("UI Root/Popups/LivesPopup/BuyLivesBtn");
		// 9 gems buy 9 lives, from 0 to 9.
		Assert.Equal(9, lives.numLives);
		Assert.Equal(9, (int)s.gems);
		lives.numLives = 95;
		Tap("UI Root/Popups/LivesPopup/BuyLivesBtn");
		// From 95 the purchase stops at the cap of 99 but still costs the full 9 gems.
		Assert.Equal(99, lives.numLives);
		Assert.Equal(0, (int)s.gems);
		Assert.Equal("DRIVER HAS MAX LIVES!", popup.headingLabel.text);
		Tap("UI Root/Popups/LivesPopup/CloseBtn");

		// with lives again, Next on the same popup starts the race
		Tap("UI Root/Common/NextBtnContainer/NextBtn", 0.1f);
		// The count is read 0.1 s after Next, right after the race start has spent one life, and
		// the restart shows the spent life in the save.
		Assert.Equal(98, lives.numLives);
		Assert.Equal(98, Restart().Driver.Lives.numLives);
	}

	[Fact]
	public void BoostersAreBoughtSwitchedAndUsedUpInTheRace()
	{
		// The player has 30 gems; the booster bought below takes 4 and gives 3 oils.
		PlayerSettings s = Start(0, 30, 2);
		OpenPreRace(2);
		Booster oil = ItemDatabase.Instance.boosters[(int)Booster.Type.PenriteOil];
		// The first tap on widget 0 opens the booster popup, whose Buy charges the gems, adds 3
		// oils and turns the booster on.
		Tap(PreRace + "Boosters/BoosterWidget0");
		Assert.True(UImanager.Instance.common.boosterPopup.gameObject.activeSelf);
		Tap("UI Root/Common/BoosterPopup/BuyBtn", 3f);
		Assert.Equal(26, (int)s.gems);
		Assert.Equal(3, (int)oil.quantity);
		Assert.True(oil.isActive());
		// Once oil is owned, each tap on the widget switches whether it is used in the next race.
		Tap(PreRace + "Boosters/BoosterWidget0");
		Assert.False(oil.isActive());
		Tap(PreRace + "Boosters/BoosterWidget0");
		Assert.True(oil.isActive());

		Tap("UI Root/Common/NextBtnContainer/NextBtn");
		// This waits up to 30 seconds of game time for the race start to use one oil.
		for (int i = 0; i < 60 && oil.quantity == 3; i++)
			EngineHost.Run(0.5f);
		Assert.Equal(2, (int)oil.quantity);
		VehicleEngine engine = RaceManager.Instance.LocalPlayer.Vehicle.GetComponentInChildren<VehicleEngine>();
		// The engine's torque multiplier is the engine upgrade's setting plus the oil's horsepower
		// increase.
		Assert.Equal(s.Kart.upgrades[0].Setting + oil.engineHPIncrease, engine.torqueMultiplier);
		Restart();
		Assert.Equal(2, (int)ItemDatabase.Instance.boosters[0].quantity);
	}

	[Fact]
	public void SkipRoundSpendsGemsAndMarksThreeStars_TooFewGemsOpensTheBuyMenu()
	{
		// 5 gems are too few for a skip; the 25 set later pay for one skip costing 10.
		PlayerSettings s = Start(0, 5, 2);
		OpenPreRace(2);
		Tap(PreRace + "Boosters/SkipRoundBtn");
		Tap("UI Root/Common/SkipRoundPopup/OkBtn");
		Assert.True(BuyCurrencyMenuOpen);
		Assert.Equal(0, s.roundData[1].stars);
		Tap("UI Root/BuyCurrencyMenu/Popup/CloseBtn");

		// OK tapped again while the popup slides away skips nothing more
		s.gems = 25;
		// A 0.1 s wait leaves the popup mid-slide when the second OK tap lands.
		Tap("UI Root/Common/SkipRoundPopup/OkBtn", 0.1f);
		Tap("UI Root/Common/SkipRoundPopup/OkBtn", 2f);
		// Only one skip is charged, 25 - 10 = 15; round 2 gets three stars and round 3 none.
		Assert.Equal(15, (int)s.gems);
		Assert.Equal(3, s.roundData[1].stars);
		Assert.Equal(0, s.roundData[2].stars);
		s = Restart();
		Assert.Equal(15, (int)s.gems);
		Assert.Equal(3, s.roundData[1].stars);
	}

	[Fact]
	public void InAppPacksAndTheCoinDoublerAreCancelledByTheStore_GrantedOnlyWhenTheStorePays()
	{
		// Store payments are cancelled unless AppStore.PayForTests is set.
		PlayerSettings s = Start(0, 5, 1);
		Tap("UI Root/Common/Currency/CurrencyDisplay/PlusBtn");
		UIprocessingPurchasePopup popup = UImanager.Instance.popups.processingPurchasePopup;
		// Row [0] is a gem pack sold by the store; row [6] opens the coin doubler.
		Tap(Iap + "[0]/Btn/PriceBtn");
		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal("YOUR PAYMENT WAS CANCELLED BEFORE IT WAS COMPLETED.", popup.messageLabel.text);
		Assert.Equal(5, (int)s.gems);
		Tap("UI Root/Popups/ProcessingPurchasePopup/CloseBtn");
		Tap(Iap + "[6]/Btn/InfoBtn");
		Tap("UI Root/Popups/CoinDoublerPopup/Popup/BuyBtn");
		Assert.False(s.coinDoubler);
		// closed and at once opened again, it stays open
		Tap("UI Root/Popups/CoinDoublerPopup/Popup/CloseBtn", 0.1f);
		Tap(Iap + "[6]/Btn/InfoBtn");
		Assert.True(UImanager.Instance.popups.coinDoubler.gameObject.activeSelf);

		// The flag is static, so finally clears it even if a tap throws, which keeps other tests
		// on cancelled payments.
		try
		{
			AppStore.PayForTests = true;
			Tap("UI Root/Popups/CoinDoublerPopup/Popup/BuyBtn");
			Tap("UI Root/Popups/CoinDoublerPopup/Popup/CloseBtn");
			Tap(Iap + "[0]/Btn/PriceBtn", 3f);
		}
		finally
		{
			AppStore.PayForTests = false;
		}
		Assert.False(popup.gameObject.activeSelf);
		// The paid pack adds 20 gems, taking 5 to 25.
		Assert.Equal(25, (int)s.gems);
		Assert.True(s.coinDoubler);
		Assert.Equal("PURCHASED", UImanager.Instance.popups.coinDoubler.buttonLabel.text);
		// With the doubler owned, AddCoins(100, true) adds 200.
		s.AddCoins(100, true);
		Assert.Equal(200, (int)s.coins);
		s = Restart();
		Assert.Equal(25, (int)s.gems);
		Assert.True(s.coinDoubler);
	}

	[Fact]
	public void GemsBuyCoinsForReal_TooFewGemsBuyNothing()
	{
		// Row [5] trades 10 gems for 2500 coins; with only 5 gems it buys nothing.
		PlayerSettings s = Start(0, 5, 1);
		Tap("UI Root/Common/Currency/CurrencyDisplay/PlusBtn");
		Tap(Iap + "[5]/Btn/PriceBtn", 3f);
		Assert.Equal(0, (int)s.coins);
		Assert.Equal(5, (int)s.gems);
		s.gems = 15;
		Tap(Iap + "[5]/Btn/PriceBtn", 4f);
		Assert.Equal(2500, (int)s.coins);
		Assert.Equal(5, (int)s.gems);
		// The currency display writes coins with a thousands separator.
		Assert.Equal("2,500", UImanager.Instance.common.currencyDisplay.currencies[0].label.text);
		Assert.Equal(2500, (int)Restart().coins);
	}

	[Fact]
	public void RewardsGrantTheirOfferOnceAndSave()
	{
		PlayerSettings s = Start(0, 0, 2);
		// Dating the last ad view a day back makes the ad offers available.
		PlayerPrefs.SetString("LastAdViewTimeTicksUTC", (DateTime.UtcNow.Ticks - TimeSpan.TicksPerDay).ToString());
		OpenPreRace(2);
		Assert.Equal("+1 GEM", UImanager.Instance.modeMenu.preRace.AdRewardController.offerText.text);
		Tap(PreRace + "AdReward/OfferButton", 3f);
		Assert.Equal(1, (int)s.gems);
		// The offer button hides once used and stays hidden when the popup reopens.
		Assert.False(EngineHost.Find(PreRace + "AdReward/OfferButton").activeSelf);
		Tap("UI Root/Common/BackAndLives/BackBtn");
		Tap(Node(2), 2f);
		Assert.False(EngineHost.Find(PreRace + "AdReward/OfferButton").activeSelf);

		int lives = s.Driver.Lives.numLives;
		Tap("UI Root/Common/BackAndLives/DriverLives");
		Tap("UI Root/Popups/LivesPopup/AdReward/LargeBtn");
		// The lives popup's ad reward adds one life and then hides its button.
		Assert.Equal(lives + 1, s.Driver.Lives.numLives);
		Assert.False(EngineHost.Find("UI Root/Popups/LivesPopup/AdReward/LargeBtn").activeSelf);

		s = Restart();
		Assert.Equal(1, (int)s.gems);
		Assert.Equal(lives + 1, s.Driver.Lives.numLives);
	}
}
