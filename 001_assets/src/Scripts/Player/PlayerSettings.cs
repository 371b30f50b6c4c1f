/*
 * Extends the networked player data with the local save: currencies, purchased items with their
 * upgrades and cosmetics, round progress, boosters, driver lives, stats and settings, stored
 * through ObscuredPrefs under fixed keys. Save flattens each list into comma-joined entries with
 * colon-separated fields, and Load parses them back in the same field order, writing upgrade and
 * cosmetic state straight onto ItemDatabase entries. The two methods must change together. Several
 * setters have side effects: coins and gems refresh the currency display, musicState switches
 * music, and hattrickCounter rolls over into hattricks.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerSettings : PlayerInfo
{
    /// <summary>
    /// Kart keys have three colon parts, driver keys have two, and keys starting with "cosmetic"
    /// are kept whole; Load rebuilds keys on that basis.
    /// </summary>
    public List<string> purchasedItemKeys;

    public List<RoundDatabase.Round.SaveData> roundData;

    public List<Booster> boosters;

    public List<DriverLives> driverLives;
    public bool tutorialActive { get; set; }
    /// <summary>
    /// The NonSerialized stats are left out of Unity serialization and are persisted only by Save
    /// and Load.
    /// </summary>
    [NonSerialized]
    public ObscuredInt singleplayerRaceCount;

    [NonSerialized]
    public ObscuredInt singleplayer1stPlaceCount;

    [NonSerialized]
    public ObscuredInt multiplayerRaceCount;

    [NonSerialized]
    public ObscuredInt multiplayerWinsCount;

    [NonSerialized]
    public ObscuredBool coinDoubler;

    [NonSerialized]
    public ObscuredInt adGemsCollected;

    [NonSerialized]
    public ObscuredInt hattricks;

    private ObscuredInt _hattrickCounter;

    /// <summary>
    /// Setting a value above 2 adds one hattrick and resets the counter. For example, 2 then 3
    /// gives hattricks + 1 and counter 0. Setting 7 at once still counts only one hattrick.
    /// </summary>
    public ObscuredInt hattrickCounter
    {
        get
        {
            return this._hattrickCounter;
        }
        set
        {
            this._hattrickCounter = value;
            if ((int)this._hattrickCounter > 2)
            {
                this.hattricks++;
                this._hattrickCounter = 0;
            }
        }
    }

    private Texture2D _playerPortrait;

    public Texture2D playerPortrait
    {
        get
        {
            // If the default portrait cannot be loaded, this stays null and the load is tried
            // again on the next get.
            if (this._playerPortrait == null)
            {
                this._playerPortrait = Resources.Load<Texture2D>("default player portrait");
            }
            return this._playerPortrait;
        }
        set
        {
            this._playerPortrait = value;
        }
    }

    private RoundDatabase.Round _round;

    public RoundDatabase.Round currentRound
    {
        get
        {
            // The highest available round is cached once found, so the choice is not re-evaluated
            // until the setter changes it.
            if (this._round == null)
            {
                this._round = RoundDatabase.Instance.GetHighestAvailableRound();
            }
            return this._round;
        }
        set
        {
            this._round = value;
        }
    }

    public RoundDatabase.Round.SaveData CurrentRoundData
    {
        get
        {
            // Looked up through GameManager on every get, never cached.
            return GameManager.Instance.GetRoundData(this.currentRound);
        }
    }

    private ObscuredInt _coins;

    public ObscuredInt coins
    {
        get
        {
            return this._coins;
        }
        set
        {
            this._coins = value;
            // Every assignment, including those in Load, needs UImanager.Instance and its currency
            // display to be available.
            UImanager.Instance.common.currencyDisplay.Refresh();
        }
    }

    private ObscuredInt _gems;

    public ObscuredInt gems
    {
        get
        {
            return this._gems;
        }
        set
        {
            this._gems = value;
            UImanager.Instance.common.currencyDisplay.Refresh();
        }
    }

    /// <summary>
    /// The doubling happens before the add. For example, 50 with the doubler on adds 100, and with
    /// allowCoinDoubler false it adds 50. Both go through the coins setter and refresh the display.
    /// </summary>
    public void AddCoins(int quantity, bool allowCoinDoubler = true)
    {
        if (allowCoinDoubler && (bool)this.coinDoubler)
        {
            quantity *= 2;
        }
        this.coins += quantity;
    }

    public int GetCurrencyAmount(CurrencyType type)
    {
        int result = 0;
        switch (type)
        {
            case CurrencyType.coins:
                result = (int)this.coins;
                break;
            case CurrencyType.gems:
                result = (int)this.gems;
                break;
        }
        // Currency types other than coins and gems give 0.
        return result;
    }

    public void ResetBoosts()
    {
        // Drops every booster whose isAvailable() is false, then refreshes both the loading-screen
        // and the HUD booster icons.
        this.boosters.RemoveAll((Booster b) => !b.isAvailable());
        UImanager.Instance.RaceLoadingScreen.miniBoosterIcons.Refresh();
        UImanager.Instance.racingHUD.miniBoosterIcons.Refresh();
    }

    private bool _gameCenterState;

    public bool gameServicesState
    {
        get
        {
            return this._gameCenterState;
        }
        set
        {
            this._gameCenterState = value;
        }
    }

    private bool _musicState;

    public bool musicState
    {
        get
        {
            return this._musicState;
        }
        set
        {
            this._musicState = value;
            // Music is switched on or off on every assignment, including during Load.
            AudioController.EnableMusic(this._musicState);
        }
    }

    public void SaveToFile()
    {
        this.Save();
        // Save only writes the values, and PlayerPrefs.Save then flushes the stored prefs to disk.
        PlayerPrefs.Save();
    }

    public void Save()
    {
        ObscuredPrefs.SetInt("player_cash", (int)this.coins);
        ObscuredPrefs.SetInt("player_gems", (int)this.gems);
        ObscuredPrefs.SetString("player_selectedKart", this.selectedKartKey);
        ObscuredPrefs.SetString("player_selectedDriver", this.selectedDriverKey);
        List<string> entries = new List<string>();
        foreach (string itemKey in this.purchasedItemKeys)
        {
            string entry = itemKey;
            // parts[0] is the item type. Kart entries become the three-part key plus three upgrade
            // save keys and the cosmetics, seven fields in all. Driver entries become the two-part
            // key plus race number, nationality as an int, one upgrade save key and the cosmetics,
            // six fields in all. Any ':' or ',' inside a save key or cosmetics string would shift
            // the fields that Load reads.
            string[] parts = itemKey.Split(':');
            switch (parts[0])
            {
                case "kart":
                    KartData kart = ItemDatabase.GetKartFromKey(itemKey);
                    entry = entry + ":" + kart.upgrades[0].SaveKey;
                    entry = entry + ":" + kart.upgrades[1].SaveKey;
                    entry = entry + ":" + kart.upgrades[2].SaveKey;
                    entry = entry + ":" + kart.GetSerialisedAppliedCosmetics();
                    break;
                case "driver":
                    DriverData driver = ItemDatabase.GetDriverFromKey(itemKey);
                    entry = entry + ":" + driver.raceNumber;
                    entry = entry + ":" + (int)driver.nationality;
                    entry = entry + ":" + driver.upgrades[0].SaveKey;
                    entry = entry + ":" + driver.GetSerialisedAppliedCosmetics();
                    break;
            }
            entries.Add(entry);
        }
        // Entries are joined with ',', which Load splits on.
        string purchasedItems = string.Join(",", entries.ToArray());
        ObscuredPrefs.SetString("player_purchasedItems_and_upgrades", purchasedItems);
        // A null roundData or driverLives is skipped, so the value saved earlier under that key
        // stays as it was.
        if (this.roundData != null)
        {
            List<string> roundEntries = new List<string>();
            foreach (RoundDatabase.Round.SaveData saveData in this.roundData)
            {
                roundEntries.Add(saveData.GetSerializedString());
            }
            string rounds = string.Join(",", roundEntries.ToArray());
            ObscuredPrefs.SetString("rounds", rounds);
        }
        if (this.driverLives != null)
        {
            List<string> livesEntries = new List<string>();
            foreach (DriverLives driverLives in this.driverLives)
            {
                livesEntries.Add(driverLives.GetSerialized());
            }
            string lives = string.Join(",", livesEntries.ToArray());
            ObscuredPrefs.SetString("driver_lives", lives);
        }
        // Settings are taken from the settings menu and GameManager, not from this object.
        ObscuredPrefs.SetInt("settings_controls", (int)UImanager.Instance.settingsMenu.controlsState);
        ObscuredPrefs.SetBool("settings_sound", GameManager.Instance.AudioEnabled);
        ObscuredPrefs.SetBool("settings_gameCenter", this.gameServicesState);
        ObscuredPrefs.SetBool("settings_music", this.musicState);
        ObscuredPrefs.SetBool("settings_cloudSaving", UImanager.Instance.settingsMenu.cloudSavingState);
        ObscuredPrefs.SetFloat("settings_steeringSensitivity", UImanager.Instance.settingsMenu.steeringSensitivity);
        ObscuredPrefs.SetInt("raceCount", (int)this.singleplayerRaceCount);
        ObscuredPrefs.SetInt("singleplayer1stPlaceCount", (int)this.singleplayer1stPlaceCount);
        ObscuredPrefs.SetInt("adGemsCollected", (int)this.adGemsCollected);
        ObscuredPrefs.SetInt("multiplayerRaceCount", (int)this.multiplayerRaceCount);
        ObscuredPrefs.SetInt("multiplayerWinsCount", (int)this.multiplayerWinsCount);
        ObscuredPrefs.SetInt("hattrickCounter", (int)this.hattrickCounter);
        ObscuredPrefs.SetInt("hattricks", (int)this.hattricks);
        int index = 0;
        // Quantities are stored by index into ItemDatabase.Instance.boosters, not this.boosters.
        // Achievements and round popups are also stored by index, so reordering those lists shifts
        // the restored values.
        foreach (Booster booster in ItemDatabase.Instance.boosters)
        {
            ObscuredPrefs.SetInt("boosters_quantity" + index, (int)booster.quantity);
            index++;
        }
        List<AchievementData> achievements = ItemDatabase.Instance.achievements;
        for (int i = 0; i < achievements.Count; i++)
        {
            ObscuredPrefs.SetInt("achievement_stepsCompleted" + i, achievements[i].completedSteps);
        }
        index = 0;
        foreach (RoundDatabase.Round round in RoundDatabase.Instance.AllRounds)
        {
            ObscuredPrefs.SetBool("avatarPopup_shown_round_preRace" + index, round.avatarInfoPreRace.shown);
            ObscuredPrefs.SetBool("avatarPopup_shown_round_postRace" + index, round.avatarInfoPostRace.shown);
            index++;
        }
        ObscuredPrefs.SetBool("tutorial", this.tutorialActive);
        ObscuredPrefs.SetBool("coinDoubler", (bool)this.coinDoubler);
    }

    public void Load()
    {
        Debug.Log("PlayerSettings.Load()....");
        // Assigning through the setter refreshes the currency display.
        this.coins = ObscuredPrefs.GetInt("player_cash", 0);
        this.gems = ObscuredPrefs.GetInt("player_gems", 0);
        this.selectedKartKey = ObscuredPrefs.GetString("player_selectedKart");
        this.selectedDriverKey = ObscuredPrefs.GetString("player_selectedDriver");
        List<string> keys = new List<string>();
        string purchasedData = ObscuredPrefs.GetString("player_purchasedItems_and_upgrades");
        // An empty saved string splits into one empty entry. Its type matches no case, so it is
        // skipped.
        List<string> savedEntries = new List<string>(purchasedData.Split(','));
        foreach (string entry in savedEntries)
        {
            string[] parts = entry.Split(':');
            string key = string.Empty;
            string itemType = parts[0];
            if (itemType != null)
            {
                // Only kart, driver and cosmetic entries go back into purchasedItemKeys; any other
                // type is dropped.
                if (!(itemType == "kart"))
                {
                    if (!(itemType == "driver"))
                    {
                        if (itemType == "cosmetic")
                        {
                            keys.Add(entry);
                        }
                    }
                    else
                    {
                        // The key is rebuilt from the first two fields, and fields 2 to 5 are
                        // written onto the database driver. An entry with fewer fields throws
                        // IndexOutOfRangeException, and a non-numeric race number or nationality
                        // throws FormatException, which stops the rest of Load.
                        key = parts[0] + ":" + parts[1];
                        keys.Add(key);
                        DriverData driver = ItemDatabase.GetDriverFromKey(key);
                        driver.raceNumber = int.Parse(parts[2]);
                        driver.nationality = (DriverData.Nationality)int.Parse(parts[3]);
                        driver.upgrades[0].SaveKey = parts[4];
                        driver.ApplySerialisedCosmetics(parts[5], true);
                    }
                }
                else
                {
                    // Kart keys span three fields, so the upgrades and cosmetics are read from
                    // fields 3 to 6.
                    key = parts[0] + ":" + parts[1] + ":" + parts[2];
                    keys.Add(key);
                    KartData kart = ItemDatabase.GetKartFromKey(key);
                    kart.upgrades[0].SaveKey = parts[3];
                    kart.upgrades[1].SaveKey = parts[4];
                    kart.upgrades[2].SaveKey = parts[5];
                    kart.ApplySerialisedCosmetics(parts[6], true);
                }
            }
        }
        this.purchasedItemKeys = keys;
        string roundsData = ObscuredPrefs.GetString("rounds");
        // roundData is replaced only when something was saved; otherwise it keeps its current
        // value.
        if (!string.IsNullOrEmpty(roundsData))
        {
            this.roundData = new List<RoundDatabase.Round.SaveData>();
            string[] roundEntries = roundsData.Split(',');
            foreach (string data in roundEntries)
            {
                this.roundData.Add(new RoundDatabase.Round.SaveData(data));
            }
        }
        // driverLives is always replaced, and stays empty when nothing was saved.
        this.driverLives = new List<DriverLives>();
        string livesData = ObscuredPrefs.GetString("driver_lives");
        if (!string.IsNullOrEmpty(livesData))
        {
            string[] livesEntries = livesData.Split(',');
            foreach (string serialized in livesEntries)
            {
                this.driverLives.Add(DriverLives.CreateFromSerialized(serialized));
            }
        }
        UImanager.Instance.settingsMenu.controlsState = (UISettingsMenu.inputType)ObscuredPrefs.GetInt("settings_controls", 0);
        GameManager.Instance.AudioEnabled = ObscuredPrefs.GetBool("settings_sound");
        this.musicState = ObscuredPrefs.GetBool("settings_music");
        UImanager.Instance.settingsMenu.cloudSavingState = ObscuredPrefs.GetBool("settings_cloudSaving");
        UImanager.Instance.settingsMenu.steeringSensitivity = ObscuredPrefs.GetFloat("settings_steeringSensitivity");
        this.singleplayerRaceCount = ObscuredPrefs.GetInt("raceCount", 0);
        this.singleplayer1stPlaceCount = ObscuredPrefs.GetInt("singleplayer1stPlaceCount", 0);
        this.adGemsCollected = ObscuredPrefs.GetInt("adGemsCollected", 0);
        this.multiplayerRaceCount = ObscuredPrefs.GetInt("multiplayerRaceCount", 0);
        this.multiplayerWinsCount = ObscuredPrefs.GetInt("multiplayerWinsCount", 0);
        // Assigning through the setter applies the rollover rule of hattrickCounter.
        this.hattrickCounter = ObscuredPrefs.GetInt("hattrickCounter", 0);
        this.hattricks = ObscuredPrefs.GetInt("hattricks", 0);
        int index = 0;
        foreach (Booster booster in ItemDatabase.Instance.boosters)
        {
            // A booster with no saved quantity gets 0.
            booster.quantity = ObscuredPrefs.GetInt("boosters_quantity" + index, 0);
            index++;
        }
        List<AchievementData> achievements = ItemDatabase.Instance.achievements;
        for (int i = 0; i < achievements.Count; i++)
        {
            achievements[i].completedSteps = ObscuredPrefs.GetInt("achievement_stepsCompleted" + i, 0);
        }
        index = 0;
        foreach (RoundDatabase.Round round in RoundDatabase.Instance.AllRounds)
        {
            // Popups default to not shown when no value was saved.
            round.avatarInfoPreRace.shown = ObscuredPrefs.GetBool("avatarPopup_shown_round_preRace" + index, false);
            round.avatarInfoPostRace.shown = ObscuredPrefs.GetBool("avatarPopup_shown_round_postRace" + index, false);
            index++;
        }
        this.tutorialActive = ObscuredPrefs.GetBool("tutorial");
        this.coinDoubler = ObscuredPrefs.GetBool("coinDoubler", false);
        this.gameServicesState = ObscuredPrefs.GetBool("settings_gameCenter", false);
        Debug.Log("PlayerSettings.Load( completed!");
    }
}
