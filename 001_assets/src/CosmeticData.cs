/*
 * Describes a shop cosmetic (helmet, suit, chassis paint or decals) and routes applying and
 * checking it to either the driver or the kart, depending on its type. Its save key is built from
 * whichever database category lists it, then cached. Equality and hashing go by saveKey alone, so
 * a clone counts as the same cosmetic as its source.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.ComponentModel;
using System;

[System.Serializable]
public class CosmeticData : ShopItem
{
	public enum CosmeticType
    {
        [Description("Racing Helmet")]Helmet,
        [Description("Racing Suit")]RacingSuit,
        [Description("Chassis Paint")]ChassisColor,
        [Description("Sticker Set")]KartDecals,
    }
	public CosmeticType cosmeticType;
	public int paintShopTextureIndex = -1;
	public string textureName;
	public Sprite iconSprite;
	public string prefabName;

	/// <summary>
	/// The key is "cosmetic:" + category saveKey + ":" + saveKey. For example, category "helm" with
	/// item "red" gives "cosmetic:helm:red", and an item that no category contains gives
	/// "cosmetic:red". Contains matches on saveKey through the overridden Equals. The value is
	/// built on first read and never rebuilt afterwards.
	/// </summary>
	protected sealed override string Key
	{
		get
		{
			if (string.IsNullOrEmpty(cachedKey))
			{
				var raceKey = "cosmetic:";
				//find parent key
				foreach (CosmeticCategory cat in ItemDatabase.Instance.cosmetics)
                {
                    if (cat.items.Contains(this))
                    {
                        raceKey += cat.saveKey + ":";
                        break;
                    }
                }
                raceKey += saveKey;
                this.cachedKey = raceKey;
			}

			return cachedKey;
		}
	}

	/// <summary>
	/// Marked NonSerialized so the cached key is not stored, and is rebuilt from the database after
	/// loading.
	/// </summary>
	[NonSerialized]
	private string cachedKey;

    /// <summary>
    /// cachedKey is not copied, so the clone works out its own key the first time it is read.
    /// </summary>
    public CosmeticData Clone()
	{
		return new CosmeticData()
		{
		    cosmeticType = cosmeticType,
            paintShopTextureIndex = paintShopTextureIndex,
			textureName = textureName,
            iconSprite = iconSprite,
			prefabName = prefabName,
			name = name,
			saveKey = saveKey,
			displayName = displayName,
			currency = currency,
			cost = cost,
			roundRequired = roundRequired
        };
	}

	/// <summary>
	/// Helmets and suits are checked on the driver, paint and decals on the kart. Any other type
	/// value returns false.
	/// </summary>
	public bool IsActive(DriverData selectedDriver, KartData selectedKart)
	{
        switch (cosmeticType)
            {
                case CosmeticType.Helmet:
                case CosmeticType.RacingSuit:
                    return selectedDriver.IsCosmeticApplied(this);
                case CosmeticType.ChassisColor:
                case CosmeticType.KartDecals:
                    return selectedKart.IsCosmeticApplied(this);
            }
        return false;
	}

	public void Activate(DriverData selectedDriver, KartData selectedKart)
	{
		// The driver or kart replaces any cosmetic of the same type, and the change is saved right
		// away.
		switch (cosmeticType)
		{
			case CosmeticType.Helmet:
            case CosmeticType.RacingSuit:
                selectedDriver.ApplyCosmetic(this);
			    break;

		    case CosmeticType.ChassisColor:
            case CosmeticType.KartDecals:
                selectedKart.ApplyCosmetic(this);
                break;
		}

		GameManager.Instance.playerSettings.Save();
	}
    public override bool Equals(object obj)
    {
        // If parameter is null return false.
        CosmeticData cosmeticDataObj = obj as CosmeticData;
        if (cosmeticDataObj == null)
        {
            return false;
        }

        // Return true if the fields match:
        return (this == cosmeticDataObj);
    }

    public override int GetHashCode()
    {
        return saveKey != null ? saveKey.GetHashCode() : 0;
    }

    /// <summary>
    /// Two distinct instances with equal saveKeys are equal. Two instances whose saveKeys are both
    /// null also compare equal, because string == treats null == null as true.
    /// </summary>
    public static bool operator ==(CosmeticData a, CosmeticData b)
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

    public static bool operator !=(CosmeticData a, CosmeticData b)
    {
        return !(a == b);
    }
}

/// <summary>
/// Groups the cosmetics of one type. Its saveKey is hidden in the inspector and becomes the middle
/// segment of CosmeticData.Key.
/// </summary>
[System.Serializable]
public class CosmeticCategory
{
	public CosmeticData.CosmeticType cosmeticType;
    [HideInInspector]
    public string saveKey;
    public List<CosmeticData> items;
}
