/*
 * Holds a driver's shop data: identity, default helmet and suit names, a list of upgrades whose
 * first entry is read as fitness, and a runtime-only list of applied cosmetics. Fitness sets the
 * life regeneration time and the starting boost. Lives are fetched from GameManager for this
 * driver, then spent, returned or bought here, with most changes saved through playerSettings.
 * Applied cosmetics are persisted as a '~'-joined string of save keys and restored by matching
 * those keys against the item database. Equality and hashing use saveKey only.
 */
using System.Collections.Generic;
using UnityEngine;
using System.ComponentModel;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Serialization;

[Serializable]
public class DriverData : ShopItem
{
    /// <summary>
    /// At fitness 0 a life takes 1000 seconds to regenerate. Each fitness point takes 8 seconds off
    /// that time and adds 0.8 starting boost.
    /// </summary>
    private const float maxRegenSeconds = 1000;
    private const float regenSecondDecreasePerFitnessPoint = 8;
    private const float startingBoostIncreasePerFitnessPoint = 0.8f;

    public enum Nationality
    {
        [Description("United States")] USA,
        [Description("Japan")]JPN,
        [Description("United Kingdom")]GBR,
        [Description("Australia")]AUS,
        [Description("Germany")]GER,
        [Description("Canada")]CAN,
        [Description("France")]FRA,
        [Description("Italy")]ITA,
        [Description("China")]CHN,
        [Description("Switzerland")]SUI,
        [Description("Russia")]RUS,
        [Description("Korea")]KOR,
        [Description("Netherlands")]NED,
        [Description("Ireland")]IRL,
        [Description("Brazil")]BRA,
        [Description("Denmark")]DEN,
        [Description("Spain")]ESP,
        [Description("Thailand")]THA,
        [Description("Norway")]NOR,
        [Description("Sweden")]SWE
    }

    public enum DriverType
    {
        Player,
        AI,
        Special
    }

    public enum DriverCatagory
    {
        Pro,
        Amateur,
    }

    public DriverType driverType;
    public DriverCatagory catagory;
    public Nationality nationality;
    public int raceNumber;
    public string driverName;

    public string helmetName;
    public string racingSuitName;

    /// <summary>
    /// FormerlySerializedAs lets data saved under the field name maxLives load into this field.
    /// </summary>
    [SerializeField, FormerlySerializedAs("maxLives")]
    public int maxRegenLives;

    public string aiChassisColorName;
    public string aiKartDecalsName;

    /// <summary>
    /// An applied helmet takes priority. Otherwise the default is looked up by name in
    /// cosmetics[0], so this relies on that category holding helmets. The result is null if neither
    /// lookup finds one.
    /// </summary>
    public CosmeticData SelectedHelmet
    {
        get
        {
            // Try to find the selected helmet in the appliedCosmetics
            CosmeticData result = null;
            if (AppliedCosmetics != null)
            {
                result = AppliedCosmetics.Find(c => c.cosmeticType == CosmeticData.CosmeticType.Helmet);
            }

            // If no helmet was applied for this driver, use the default pick from the database
            if (result == null)
            {
                result = ItemDatabase.Instance.cosmetics[0].items.Find(h => h.name == helmetName);
            }

            return result;
        }
    }

    /// <summary>
    /// Same fallback as SelectedHelmet, but it reads cosmetics[1], so that category must hold
    /// racing suits.
    /// </summary>
    public CosmeticData SelectedRacingSuit
    {
        get
        {
            // Try to find the selected racing suit in the appliedCosmetics
            CosmeticData result = null;
            if (AppliedCosmetics != null)
            {
                result = AppliedCosmetics.Find(c => c.cosmeticType == CosmeticData.CosmeticType.RacingSuit);
            }

            // If no racing suit was applied for this driver, use the default pick from the database
            if (result == null)
            {
                result = ItemDatabase.Instance.cosmetics[1].items.Find(h => h.name == racingSuitName);
            }

            return result;
        }
    }

    /// <summary>
    /// Not part of Unity serialization. It is persisted through GetSerialisedAppliedCosmetics and
    /// rebuilt by ApplySerialisedCosmetics.
    /// </summary>
    [NonSerialized]
    private List<CosmeticData> AppliedCosmetics;

    public List<DriverUpgrade> upgrades;

    [Serializable]
    public class DriverUpgrade : Upgrade
    {
        /// <summary>
        /// Scalar fields are copied, and each PipSetting is cloned so that editing the copy's pips
        /// leaves the original's alone. A null perPipOffsets stays null.
        /// </summary>
        public DriverUpgrade Clone()
        {
            var newUpgrade = new DriverUpgrade()
            {
                name = name,
                startCost = startCost,
                maxCost = maxCost,
                startPips = startPips,
                maxPips = maxPips,
                meshId = meshId,
                textureId = textureId,
                cachedPipPurchases = cachedPipPurchases,
            };

            if (perPipOffsets != null)
            {
                newUpgrade.perPipOffsets = new List<PipSetting>();
                foreach(var pip in perPipOffsets)
                {
                    newUpgrade.perPipOffsets.Add(pip.Clone());
                }
            }

            return newUpgrade;
        }
    }

    /// <summary>
    /// Fetched from GameManager on every access, so it is not cached on the driver.
    /// </summary>
    public DriverLives Lives
    {
        get
        {
            return GameManager.Instance.GetDriverLives(this);
        }
    }

    /// <summary>
    /// Fitness is the first upgrade's Setting, or 0 when there are no upgrades or the first one is
    /// null.
    /// </summary>
    public float Fitness
    {
        get
        {
            if (upgrades == null || upgrades.Count == 0 || upgrades[0] == null)
            {
                return 0;
            }

            return upgrades[0].Setting;
        }
    }

    /// <summary>
    /// For example, Fitness 25 gives 1000 - 25 * 8 = 800 seconds, rounded to the nearest int.
    /// </summary>
    public int LifeRegenSeconds
    {
        get
        {
            return Mathf.RoundToInt(DriverData.maxRegenSeconds - this.Fitness * DriverData.regenSecondDecreasePerFitnessPoint);
        }
    }

    /// <summary>
    /// For example, Fitness 25 gives 25 * 0.8 = 20.
    /// </summary>
    public float StartingBoost
    {
        get
        {
            return this.Fitness * DriverData.startingBoostIncreasePerFitnessPoint;
        }
    }

    /// <summary>
    /// Upgrades and applied cosmetics are deep-copied item by item. cachedKey is not copied, so the
    /// clone rebuilds its key when first read.
    /// </summary>
    public DriverData Clone()
    {
        var newDriver = new DriverData()
        {
            driverType = driverType,
            catagory = catagory,
            nationality = nationality,
            raceNumber = raceNumber,
            driverName = driverName,
            helmetName = helmetName,
            racingSuitName = racingSuitName,
            maxRegenLives = maxRegenLives,
            aiChassisColorName = aiChassisColorName,
            aiKartDecalsName = aiKartDecalsName,
            name = name,
            saveKey = saveKey,
            displayName = displayName,
            currency = currency,
            cost = cost,
            roundRequired = roundRequired
        };

        if (upgrades != null)
        {
            newDriver.upgrades = new List<DriverUpgrade>();
            foreach (var up in upgrades)
            {
                newDriver.upgrades.Add(up.Clone());
            }
        }

        if (AppliedCosmetics != null)
        {
            newDriver.AppliedCosmetics = new List<CosmeticData>();
            foreach (var cos in AppliedCosmetics)
            {
                newDriver.AppliedCosmetics.Add(cos.Clone());
            }
        }

        return newDriver;
    }

    /// <summary>
    /// Keeps at most one cosmetic per type. Applying a new helmet removes the old helmet but keeps
    /// an applied suit.
    /// </summary>
    public void ApplyCosmetic(CosmeticData cosmetic)
    {
        if (AppliedCosmetics == null)
        {
            AppliedCosmetics = new List<CosmeticData>();
        }

        AppliedCosmetics.RemoveAll(c => c.cosmeticType == cosmetic.cosmeticType);
        AppliedCosmetics.Add(cosmetic);
    }

    /// <summary>
    /// The match uses CosmeticData ==, so any instance with the same saveKey counts as applied.
    /// </summary>
    public bool IsCosmeticApplied(CosmeticData cosmetic)
    {
        if (AppliedCosmetics == null)
        {
            return false;
        }

        return AppliedCosmetics.Find(c => c == cosmetic) != null;
    }

    /// <summary>
    /// For example, keys "a" and "b" give "a~b". A null or empty list gives an empty string.
    /// </summary>
    public string GetSerialisedAppliedCosmetics()
    {
        if (AppliedCosmetics == null || AppliedCosmetics.Count == 0)
        {
            return string.Empty;
        }
        string result = string.Empty;
        string prefix = string.Empty;

        // {key}~{key}~{key}~{key}
        for(int i = 0; i < AppliedCosmetics.Count; ++i)
        {
            result += prefix;
            result += AppliedCosmetics[i].saveKey;
            prefix = "~";
        }

        return result;
    }

    /// <summary>
    /// With clearExisting false, the loaded keys merge into the current list. Keys are matched
    /// case-insensitively with surrounding whitespace trimmed, and unknown keys are skipped. A
    /// later key of the same type replaces an earlier one through ApplyCosmetic.
    /// </summary>
    public void ApplySerialisedCosmetics(string serialised, bool clearExisting)
    {
        if (clearExisting)
        {
            AppliedCosmetics = new List<CosmeticData>();
        }

        if (string.IsNullOrEmpty(serialised))
        {
            return;
        }

        var keys = serialised.Split('~');

        var allCosmeticsInDatabase = ItemDatabase.Instance.AllCosmetics;

        foreach (var key in keys)
        {
            var cosmetic = allCosmeticsInDatabase.Find(c => string.Equals(c.saveKey.ToLower().Trim(), key.ToLower().Trim()));

            if (cosmetic != null)
            {
                ApplyCosmetic(cosmetic);
            }
        }
    }


    public bool UseLife()
	{
        // During the tutorial, using a life always succeeds and spends nothing.
        if(Tutorial.active)
        {
            return true;
        }

        // Returns false without changing anything when no lives remain. Otherwise one life is
        // spent, which also stamps the regeneration clock, and the change is saved.
        var lives = this.Lives;
        if (lives.numLives > 0)
        {
            lives.UseLife();
            GameManager.Instance.playerSettings.Save();
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Adds one life back, capped at maxLivesPerDriver, and does nothing during the tutorial.
    /// Nothing is saved here.
    /// </summary>
    public void ReturnLifeToPLayer()
    {
        if (Tutorial.active)
        {
            return;
        }

        var lives = this.Lives;
        if (lives.numLives < GameManager.Instance.maxLivesPerDriver)
        {
            lives.numLives += 1;
        }
    }

    public bool BuyLivesWithGems()
    {
        int cost = GameManager.Instance.buyLivesCost;
        int amount = GameManager.Instance.buyLivesAmount;
        int max = GameManager.Instance.maxLivesPerDriver;

        // For example, with 4 lives, a buy amount of 3 and a max of 5, the total becomes 7 and is
        // clamped to 5, while the full gem cost is charged.
        if (intExtensions.isAffordable(cost, CurrencyType.gems))
        {
            AudioController.Play("get lives");
            GameManager.Instance.playerSettings.gems -= cost;
            Lives.numLives += amount;

            //Don't want to have more than the max number of lives
            Lives.numLives = Mathf.Clamp(Lives.numLives, 0, max);

            UImanager.Instance.common.driverLives.Refresh(this);

            GameManager.Instance.playerSettings.Save();

            return true;
        }
        UImanager.Instance.buyCurrencyMenu.Open();
        return false;
    }

    /// <summary>
    /// The key is "driver:" + saveKey, built on first read and then cached.
    /// </summary>
    protected sealed override string Key
    {
        get
        {
            if (string.IsNullOrEmpty(cachedKey))
            {
                var raceKey = "driver:" + saveKey;
                this.cachedKey = raceKey;
            }

            return cachedKey;
        }
    }

    [NonSerialized]
    private string cachedKey;

    /// <summary>
    /// Records this driver as the selected one, along with its race number, then saves.
    /// </summary>
    public void Activate()
    {
        var settings = GameManager.Instance.playerSettings;
        settings.selectedDriverKey = Key;
        settings.driverRaceNumber = raceNumber;
        settings.Save();
    }

    /// <summary>
    /// Once the base purchase succeeds, the currently selected helmet and suit (applied or default)
    /// are marked as purchased.
    /// </summary>
    public override bool Buy()
    {
        if (base.Buy())
        {
            SelectedHelmet.Purchased = true;
            SelectedRacingSuit.Purchased = true;
            return true;
        }
        return false;
    }

    public override bool Equals(object obj)
    {
        // If parameter is null return false.
        DriverData comparer = obj as DriverData;
        if (comparer == null)
        {
            return false;
        }

        // Return true if the fields match:
        return (this == comparer);
    }

    public override int GetHashCode()
    {
        return saveKey != null ? saveKey.GetHashCode() : 0;
    }

    /// <summary>
    /// Two drivers are equal when their saveKeys match, including two drivers whose saveKeys are
    /// both null.
    /// </summary>
    public static bool operator ==(DriverData a, DriverData b)
    {
        // If both are null, or both are same instance, return true.
        if (System.Object.ReferenceEquals(a, b))
        {
            return true;
        }

        // If one is null, but not both, return false.
        if (((object)a == null) || ((object)b == null))
        {
            return false;
        }

        return a.saveKey == b.saveKey;
    }

    public static bool operator !=(DriverData a, DriverData b)
    {
        return !(a == b);
    }
}
