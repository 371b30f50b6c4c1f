using UnityEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

/// <summary>
/// This represents the database for all drivers, karts, and cosmetics in the game.
/// </summary>
public class ItemDatabase : MonoBehaviour
{
	#region public static accessors
	// These structures allow you to access (read-only) driver, kart, etc. data from
	// the editor, rather than relying on a hard-coded web of UI database calls.
	// USAGE: ItemDatabase.Instance.drivers

	public const string resourcePath = "ItemDatabase";
	
	private static ItemDatabase instance = null;
	public static ItemDatabase Instance
	{
		get
		{
			if(instance == null)
			{
				// Resources.Load returns null when no asset exists at resourcePath, so a miss
				// leaves instance null and the next access tries the load again.
				instance = Resources.Load<ItemDatabase>(resourcePath);
			}
			
			return instance;
		}
	}

	public static DriverData GetDriverFromKey(string key)
	{
		if (string.IsNullOrEmpty (key))
		{
			return null;
		}

		string[] keys = key.Split (':');

		// Driver keys have the form "prefix:saveKey". Only the second segment is matched, so the
		// prefix is never checked.
		return Instance.drivers.Find(x => x.saveKey == keys[1]);
	}

	public static KartData GetKartFromKey(string key)
	{
		if (string.IsNullOrEmpty (key))
		{
			return null;
		}
		
		// Kart keys are built by KartData.Key as "kart:<generation saveKey>:<kart saveKey>". The
		// generation is resolved first, and the kart is then searched for only inside that
		// generation.
		string[] keys = key.Split (':');

		int gen = Instance.kartGenerations.FindIndex(x => x.saveKey == keys[1]);
		int kart = Instance.kartGenerations[gen].karts.FindIndex(x => x.saveKey == keys[2]);

		return instance.kartGenerations[gen].karts[kart];
	}
	#endregion
	
	#region public enums
	// These enums tell you what type of shop item (from the nested classes below)
	// you are dealing with.

	public enum ItemType
	{
		[Description("Driver")]
		Driver,
		[Description("Kart")]
		Kart,
		[Description("Cosmetic")]
		Cosmetic
	}
	
	#endregion public enums
	
	#region public editor fields
	// Any fields you're able to see and change from Unity's GUI are in here...

	public Sprite defaultHelmetSprite;

	public ItemDatabase sourceDBForCopy;
	#endregion

	/// <summary>
	/// Drivers, karts of every generation and cosmetics of every category go into one list, so a
	/// key shared across item kinds also counts as a duplicate.
	/// </summary>
	[ContextMenu("Generate Save Keys for empty and duped items")]
	public void GenerateSaveKeysForEmpty()
	{
		List<ShopItem> items = new List<ShopItem> ();
		items.AddRange (drivers.ToArray ());

		foreach(KartGen gen in kartGenerations)
		{
			items.AddRange(gen.karts.ToArray ());
		}

		foreach(CosmeticCategory category in cosmetics)
		{
			items.AddRange(category.items.ToArray());
		}

		foreach(ShopItem item in items)
		{
			// Counts are taken against keys already rewritten earlier in this loop. For two items
			// sharing "x", the first gets a new GUID and the second then has no duplicate, so it
			// keeps "x".
			if(String.IsNullOrEmpty(item.saveKey) || items.FindAll (i => i.saveKey == item.saveKey).Count > 1)
				item.saveKey = Guid.NewGuid().ToString();
		}
	}

	[ContextMenu("Set Driver prefab name to 'Driver 2015-07-26'")]
	public void SetDriverName()
	{
		foreach(DriverData driver in drivers)
			driver.driverName = "Driver 2015-07-26";
	}

	[ContextMenu("Perform Driver List Moves")]
	public bool PerformDriverMoveList()
	{
		// The moves count across the whole driver list. More than one flagged driver returns false
		// and swaps nothing.
		int upOrDowns = 0;

		// First: validate that only one move-up OR move-down exists...
		for(int i = 0; i < drivers.Count; i++)
		{
			if(drivers[i].moveUpInList || drivers[i].moveDownInList)
			{
				upOrDowns++;
				if(upOrDowns > 1)
					return false;
			}
		}
		
		for(int i = 0; i < drivers.Count; i++)
		{
			// Cannot move first driver up...
			if(drivers[i].moveUpInList && i > 0)
			{
				var temp = drivers[i];
				drivers[i] = drivers[i - 1];
				drivers[i - 1] = temp;
				return true;
			}
			// Cannot move last driver down...
			else if(drivers[i].moveDownInList && i < drivers.Count - 1)
			{
				var temp = drivers[i];
				drivers[i] = drivers[i + 1];
				drivers[i + 1] = temp;
				return true;
			}
		}

		// This also returns true when nothing moved, e.g. when only the first driver is flagged to
		// move up.
		return true;
	}

	[ContextMenu("Perform Cosmetic List Moves")]
	public bool PerformCosmeticMoveList()
	{
		// The flags are counted across all categories, but a swap only happens inside the flagged
		// item's own category.
		int upOrDowns = 0;
		
		// First: validate that only one move-up OR move-down exists...
		for(int i = 0; i < cosmetics.Count; i++)
		{
			var list = cosmetics[i].items;

			for(int j = 0; j < list.Count; j++)
			{
				if(list[j].moveUpInList || list[j].moveDownInList)
				{
					upOrDowns++;
					if(upOrDowns > 1)
						return false;
				}
			}
		}
		
		for(int i = 0; i < cosmetics.Count; i++)
		{
			var list = cosmetics[i].items;
			
			for(int j = 0; j < list.Count; j++)
			{
				// Cannot move first cosmetic up...
				if(list[j].moveUpInList && j > 0)
				{
					var temp = list[j];
					list[j] = list[j - 1];
					list[j - 1] = temp;
					return true;
				}
				// Cannot move last cosmetic down...
				else if(list[j].moveDownInList && j < list.Count - 1)
				{
					var temp = list[j];
					list[j] = list[j + 1];
					list[j + 1] = temp;
					return true;
				}
			}
		}

		return true;
	}

	public KartData GetBestLegalKartForRound(RoundDatabase.Round round)
	{
		KartData.KartGenType gen = round.generation;
		// The round's group index is cast straight to KartClassType, so group order must match
		// that enum's order.
		KartClassType cls = (KartClassType)RoundDatabase.Instance.GetGroupIndex (round);

		KartData bestLegalKart = null;

		List<KartData> legalKarts = new List<KartData> ();
		foreach(KartData kart in kartGenerations[(int)gen].karts)
		{
			// World Championship rounds use International class karts.
			if(cls == KartClassType.WorldChampionship)
				cls = KartClassType.International;

			if(kart.Class == cls)
				legalKarts.Add(kart);
		}

		// Hack: in case there's no legal karts available, we just insert
		// the default kart into the mix...
		if(legalKarts.Count == 0)
		{
			legalKarts.Add(kartGenerations[0].karts[0]);
		}
		
		// Later entries overwrite earlier ones, so the last purchased legal kart in list order is
		// chosen.
		foreach(KartData kart in legalKarts)
		{
			if(kart.Purchased)
				bestLegalKart = kart;
		}

		// Hack: in case none of the karts were purchased, we default to
		// the inital kart...
		if(bestLegalKart == null)
		{
			Debug.Log ("Auto-purchasing the free kart...");
			bestLegalKart = legalKarts[0];
			// Setting Purchased adds the kart's key to the player's purchased keys and saves the
			// settings.
			bestLegalKart.Purchased = true;
		}

		Debug.Log ("Auto-selecting kart " + bestLegalKart.name + " (gen: " + bestLegalKart.generation.GetDisplayName () + " class: " + bestLegalKart.Class.GetDisplayName () + ")");

		return bestLegalKart;
	}
	// returns the AI drivers, or the first driver if there are none
	public DriverData[] GetAllAIDrivers()
	{
		List<DriverData> retDrivers = new List<DriverData>();
		foreach(DriverData driver in drivers)
		{
			if(driver.driverType == DriverData.DriverType.AI)
				retDrivers.Add(driver);
		}
		
		// The fallback requires at least one driver in the list.
		if(retDrivers.Count == 0)
		{
			retDrivers.Add(drivers[0]);
		}
		
		return retDrivers.ToArray();
	}
	
	#region public editor-exposed lists
	public List<DriverData> drivers;
	
	public List<KartGen> kartGenerations;
	
	public List<CosmeticCategory> cosmetics;
	/// <summary>
	/// A new list is built on every access, ordered by category and then by item.
	/// </summary>
	public List<CosmeticData> AllCosmetics
	{
		get
		{
			List<CosmeticData> retList = new List<CosmeticData>();
			foreach(CosmeticCategory cat in cosmetics)
				retList.AddRange(cat.items);
			return retList;
		}
	}
	
	public List<Booster> boosters;
	public List<PurchaseData> purchases;
	public List<AchievementData> achievements;
	#endregion

	public List<CosmeticData> GetCosmeticsFromSerialised(string serialised)
	{
		List<CosmeticData> ret = new List<CosmeticData> ();

		if (string.IsNullOrEmpty (serialised))
		{
			return ret;
		}

		string[] keys = serialised.Split ('~');

		foreach(string key in keys)
		{
			// Matching ignores case and surrounding whitespace. Unknown keys are skipped, so the
			// result can be shorter than the key list.
			CosmeticData cos = AllCosmetics.Find(c => string.Equals(c.saveKey.ToLower().Trim(), key.ToLower().Trim())); 

			if(cos != null)
				ret.Add(cos);
		}

		return ret;
	}
}

[Serializable]
public class KartGen
{
	/// <summary>
	/// This saveKey forms the middle segment of every kart key in this generation.
	/// </summary>
	[HideInInspector]
	public string name;
	[HideInInspector]
	public string saveKey;

	public List<KartData> karts;
}
