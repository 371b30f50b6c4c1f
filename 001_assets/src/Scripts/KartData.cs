/*
 * Describes one purchasable kart: its generation, class, engine size, upgrades and applied
 * cosmetics, and builds the save key under which its purchase and selection are stored. Key is
 * found by searching ItemDatabase.Instance.kartGenerations for the generation that holds this
 * kart, so a kart should sit in that database before Key, Purchased, Activate or Buy are used.
 * Applied cosmetics live only in memory and pass to and from storage as a '~'-joined string of
 * cosmetic save keys.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// isLegalForRound casts the round's group index straight to this enum, so group 0 is Sprint, 1
/// Touring and so on, and the declaration order has to follow the round groups.
/// </summary>
public enum KartClassType
{
	[Description("Sprint Class")]
	Sprint,
	
	[Description("Touring Class")]
	Touring,
	
	[Description("History ofthe Motorsports Class")]
	History,
	
	[Description("World Championship")]
	WorldChampionship,

	[Description("International Kart Class")]
	International
}

/// <summary>
/// A certain STYLE of kart, as in, Sprint or Vintage.
/// This ALSO includes the upgrades available...
/// </summary>
[Serializable]
public class KartData : ShopItem
{
	/// <summary>
	/// GetBestLegalKartForRound uses a generation's integer value as an index into
	/// ItemDatabase.kartGenerations, so Vintage is entry 0, Sprint 1 and Super 2.
	/// </summary>
	public enum KartGenType
	{
		[Description("Vintage")]
		Vintage,
		
		[Description("Sprint")]
		Sprint,
		
		[Description("Super")]
		Super
	}
	
	public enum KartUpgradeType
	{
		[Description("Engine")]
		Engine,
		
		[Description("Tires")]
		Tires,
		
		[Description("Chassis")]
		Chassis
	}
	
	public enum EngineSizeType
	{
		UseVehicleSetup,
		
		[Description("50cc Restricted")]
		engine50ccRestricted,
		
		[Description("80cc")]
		engine80cc,
		
		[Description("80cc Restricted")]
		engine80ccRestricted,
		
		[Description("100cc Restricted")]
		engine100ccRestricted,
		
		[Description("100cc")]
		engine100cc,
		
		[Description("125cc")]
		engine125cc,
		
		[Description("125cc Restricted")]
		engine125ccRestricted,
		
		[Description("150cc Restricted")]
		engine150ccRestricted,
		
		[Description("200cc")]
		engine200cc,
		
		[Description("250cc Restricted")]
		engine250ccRestricted,
		
		[Description("250cc")]
		engine250cc
	}
	
	public KartGenType generation;
	public KartClassType Class;
	public EngineSizeType engineSize;
	
	public string chassisColorName;
	public string kartDecalsName;
	
	public List<KartUpgrade> upgrades;
	
	/// <summary>
	/// Kept out of serialisation; it starts null and is only created by ApplyCosmetic or a clearing
	/// ApplySerialisedCosmetics, so every reader checks for null first.
	/// </summary>
	[NonSerialized]
	private List<CosmeticData> AppliedCosmetics;

	/// <summary>
	/// An applied ChassisColor cosmetic wins; otherwise it falls back to the item named
	/// chassisColorName in the third cosmetic category, and gives null if neither matches.
	/// </summary>
	public CosmeticData SelectedChassisColor
	{
		get
		{
			CosmeticData retData = null;

			if(AppliedCosmetics != null)
				retData = AppliedCosmetics.Find(c => c.cosmeticType == CosmeticData.CosmeticType.ChassisColor);

			if(retData == null)
				retData = ItemDatabase.Instance.cosmetics[2].items.Find (h => h.name == chassisColorName);

			return retData;
		}
	}

	/// <summary>
	/// Same order as SelectedChassisColor, but the fallback searches the fourth category and is
	/// skipped when kartDecalsName is empty.
	/// </summary>
	public CosmeticData SelectedKartDecals
	{
		get
		{
			CosmeticData retData = null;
			
			if(AppliedCosmetics != null)
				retData = AppliedCosmetics.Find(c => c.cosmeticType == CosmeticData.CosmeticType.KartDecals);

			if(retData == null && !String.IsNullOrEmpty(kartDecalsName))
				retData = ItemDatabase.Instance.cosmetics[3].items.Find (h => h.name == kartDecalsName);
			
			return retData;
		}
	}
	
	[NonSerialized]
	private string cachedKey;
	/// <summary>
	/// Built as "kart:&lt;generation saveKey&gt;:&lt;kart saveKey&gt;", the form
	/// ItemDatabase.GetKartFromKey splits on ':'; generation g1 and kart k7 give "kart:g1:k7", and
	/// a kart in no generation gets "kart:k7". Once non-empty the key is cached for the object's
	/// life, so later saveKey edits are not picked up.
	/// </summary>
	protected override string Key 
	{
		get
		{
			if (String.IsNullOrEmpty (cachedKey)) {
				string key = "kart";
				foreach(KartGen gen in ItemDatabase.Instance.kartGenerations)
				{
					if(gen.karts.Contains(this))
					{
						key += ":" + gen.saveKey;
						break;
					}
				}
				
				key += ":" + saveKey;

				cachedKey = key;
			}
			
			return cachedKey;
		}
	}
	
	/// <summary>
	/// Records this kart's key as the player's selected kart and saves the player settings at once.
	/// </summary>
	public void Activate()
	{
		GameManager.Instance.playerSettings.selectedKartKey = Key;
		GameManager.Instance.playerSettings.Save();
	}

	/// <summary>
	/// After the base purchase succeeds, the current chassis colour and any decals are marked
	/// purchased as well, so they are owned along with the kart.
	/// </summary>
	public override bool Buy ()
	{
		if(base.Buy())
		{
			// This is a workaround to fix a brand new bug with Chassis Colors
			// not being automatically marked as purchased...
			SelectedChassisColor.Purchased = true;

			CosmeticData decal = SelectedKartDecals;
			if(decal != null)
				decal.Purchased = true;

			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Starts from DefaultKartData, so a source with null upgrades still yields the three default
	/// upgrades; upgrades and applied cosmetics are cloned one by one rather than shared. saveKey,
	/// shownInShop and the move flags are not copied.
	/// </summary>
	public KartData Clone()
	{
		KartData ret = DefaultKartData(this.name, generation);
		
		ret.displayName = this.displayName;
		ret.cost = this.cost;
		ret.currency = this.currency;
		ret.generation = this.generation;
		ret.Class = this.Class;
		ret.engineSize = this.engineSize;
		ret.roundRequired = this.roundRequired;
		ret.chassisColorName = this.chassisColorName;
		ret.kartDecalsName = this.kartDecalsName;
		
		
		if(this.upgrades != null)
		{
			ret.upgrades = new List<KartUpgrade>();
			
			foreach(KartUpgrade upg in this.upgrades)
			{
				ret.upgrades.Add(upg.Clone());
			}
		}
		
		if(this.AppliedCosmetics != null)
		{
			ret.AppliedCosmetics = new List<CosmeticData>();

			foreach(CosmeticData cos in this.AppliedCosmetics)
			{
				ret.AppliedCosmetics.Add(cos.Clone());
			}
		}

		return ret;
	}

	/// <summary>
	/// Removing every entry of the incoming type first keeps at most one cosmetic per CosmeticType;
	/// applying a second decal replaces the first.
	/// </summary>
	public void ApplyCosmetic(CosmeticData cosmetic)
	{
		if(AppliedCosmetics == null)
			AppliedCosmetics = new List<CosmeticData>();

		// Only one cosmetic of each type can be applied at a time...
		AppliedCosmetics.RemoveAll(c => c.cosmeticType == cosmetic.cosmeticType);
		AppliedCosmetics.Add(cosmetic);
	}

	public bool IsCosmeticApplied(CosmeticData cosmetic)
	{
		if(AppliedCosmetics == null)
			return false;

		return AppliedCosmetics.Find(c => c == cosmetic) != null;
	}

	/// <summary>
	/// Joins the applied cosmetics' save keys with '~', so keys a and b give "a~b"; with none
	/// applied the result is an empty string.
	/// </summary>
	public string GetSerialisedAppliedCosmetics()
	{
		if(AppliedCosmetics == null || AppliedCosmetics.Count == 0)
			return string.Empty;

		string ret = string.Empty;
		string separator = string.Empty;

		foreach(CosmeticData cos in AppliedCosmetics)
		{
			ret += separator;
			ret += cos.saveKey;
			separator = "~";
		}

		return ret;
	}

	/// <summary>
	/// Reverses GetSerialisedAppliedCosmetics: keys match save keys ignoring case and surrounding
	/// spaces, and unknown keys are skipped. With clearExisting false the loaded cosmetics merge
	/// into the current ones, each replacing any of its type.
	/// </summary>
	public void ApplySerialisedCosmetics(string serialised, bool clearExisting)
	{
		if(clearExisting)
			AppliedCosmetics = new List<CosmeticData>();

		if(string.IsNullOrEmpty(serialised))
			return;

		string[] keys = serialised.Trim().Split('~');
		List<CosmeticData> allCosmetics = ItemDatabase.Instance.AllCosmetics;

		foreach(string key in keys)
		{
			CosmeticData cos = allCosmetics.Find(c => string.Equals(c.saveKey.ToLower().Trim(), key.ToLower().Trim()));

			if(cos != null)
				ApplyCosmetic(cos);
		}
	}
	
	[Serializable]
	public class KartUpgrade : Upgrade
	{
		/// <summary>
		/// Three pips with four pip settings, one for each purchase count from 0 to 3, because
		/// Upgrade reads perPipOffsets by cachedPipPurchases.
		/// </summary>
		public static KartUpgrade DefaultKartUpgrade(string name)
		{
			KartUpgrade newUpgrade = new KartUpgrade ();
			newUpgrade.maxPips = 3;
			newUpgrade.name = name;
			newUpgrade.perPipOffsets = new List<PipSetting> {
				new PipSetting() { position = Vector3.zero, rotation = Vector3.zero, scale = Vector3.one, name = "No pips purchased" },
				new PipSetting() { position = Vector3.zero, rotation = Vector3.zero, scale = Vector3.one, name = "Purchased 1 pip" },
				new PipSetting() { position = Vector3.zero, rotation = Vector3.zero, scale = Vector3.one, name = "Purchased 2 pips" },
				new PipSetting() { position = Vector3.zero, rotation = Vector3.zero, scale = Vector3.one, name = "Purchased 3 pips" }
			};
			
			return newUpgrade;
		}

		public KartUpgrade Clone()
		{
			KartUpgrade ret = new KartUpgrade ();

			ret.name = this.name;
			ret.startCost = this.startCost;
			ret.maxCost = this.maxCost;
			ret.startPips = this.startPips;
			ret.maxPips = this.maxPips;
			ret.meshId = this.meshId;
			ret.textureId = this.textureId;
			ret.cachedPipPurchases = this.cachedPipPurchases;

			if(this.perPipOffsets != null)
			{
				ret.perPipOffsets = new List<PipSetting>();
				foreach(PipSetting pip in this.perPipOffsets)
				{
					ret.perPipOffsets.Add(pip.Clone());
				}
			}

			return ret;
		}
	}

	public static KartData DefaultKartData(string name, KartGenType generation)
	{
		KartData newKart = new KartData ();
		newKart.name = name;
		newKart.displayName = string.Empty;
		newKart.generation = generation;
		newKart.upgrades = new List<KartUpgrade> { KartUpgrade.DefaultKartUpgrade ("Engine"), KartUpgrade.DefaultKartUpgrade ("Tires"), KartUpgrade.DefaultKartUpgrade ("Chassis") };

		return newKart;
	}

	/// <summary>
	/// During an active tutorial every kart passes; otherwise the generation and the class taken
	/// from the round's group index must both match exactly.
	/// </summary>
	public bool isLegalForRound(RoundDatabase.Round round)
	{
		if (Tutorial.active)
		{
			return true;
		}

		
		bool legalGen = false;
		// Determine legal generation from round...
		if(generation == round.generation)
		{
			legalGen = true;
		}

		
		bool legalCls = false;
		// The round's group index tells us which kart class is legal...
		KartClassType cls = (KartClassType)RoundDatabase.Instance.GetGroupIndex (round);

		if(Class == cls)
		{
			legalCls = true;
		}

		if(legalGen && legalCls)
		{
			return true;
		}
		
		Debug.Log ("Selected kart was not legal for this round!");
		return false;
	}

}
