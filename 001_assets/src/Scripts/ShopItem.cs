/*
 * Holds the fields that every shop entry shares, plus the purchase flow: Buy checks affordability,
 * deducts coins or gems from the player settings, then sets Purchased, which records Key among the
 * purchased keys and saves. Upgrade models a pip-based upgrade whose price and per-pip placement
 * depend on how many pips have been bought.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class ShopItem
{
	public string name;
	public string saveKey;

	public string displayName;
	
	public CurrencyType currency;
	public int cost;
	
	public int roundRequired;
	
	public bool shownInShop;
	
	public bool moveUpInList;
	public bool moveDownInList;

	/// <summary>
	/// Subclasses supply the key stored in purchasedItemKeys; the base returns empty, so reading
	/// Purchased on a plain ShopItem logs a warning.
	/// </summary>
	protected virtual string Key
	{
		get {return string.Empty;}
	}
	
	// If: we're in the editor, we return true...
	public bool Available
	{
		// With no GameManager every item counts as available; otherwise roundRequired must not
		// exceed the highest available round, so 5 against 3 gives false.
		get
		{
			if(GameManager.Instance == null)
			{
				return true;
			}
			else if(roundRequired > RoundDatabase.Instance.GetHighestAvailableRound().roundNumber)
			{		
				return false;
			}
			
			return true;
		}
	}

	public bool Purchased
	{
		get
		{
			if (string.IsNullOrEmpty (Key)) {
				Debug.LogWarning ("key return null or empty in purchase.get()");
			}
			// If: we're in the editor, or we HAVE bought this item...
			if(GameManager.Instance == null || GameManager.Instance.playerSettings.purchasedItemKeys.Contains(Key))
			{
				return true;
			}
			
			return false;
		}
		// Only true is acted on; assigning false leaves the stored key, so a purchase cannot be
		// undone here, and settings are saved only when the key is newly added.
		set
		{
			if(value == true)
			{
				if(!GameManager.Instance.playerSettings.purchasedItemKeys.Contains(Key))
				{
					GameManager.Instance.playerSettings.purchasedItemKeys.Add(Key);
					GameManager.Instance.playerSettings.Save();
				}
				else
				{
					Debug.LogWarning ("ignoring purchase-request since item is already purchased! ( " + Key + ")");
				}
			}
		}
	}
	
	public virtual bool Buy()
	{
		// Coins and gems are the only currencies deducted; any other value goes straight to
		// marking the item purchased. When the cost is unaffordable the buy-currency menu opens
		// instead.
		if(cost.isAffordable(currency))
		{
			switch(currency)
			{
			case CurrencyType.coins:
				GameManager.Instance.playerSettings.coins -= cost;
				break;
			case CurrencyType.gems:
				GameManager.Instance.playerSettings.gems -= cost;
				break;
			}
			
			this.Purchased = true;
			
			return true;
		}
		else
		{
			UImanager.Instance.buyCurrencyMenu.Open();
			return false;
		}	
	}
}

[Serializable]
public class Upgrade
{
	[HideInInspector]
	public string name;

	public int startCost;
	public int maxCost;

	public int startPips;
	public int maxPips;

	public int meshId;
	public int textureId;

	public List<PipSetting> perPipOffsets;
	
	// Since the Karts don't have anywhere to "save" as much as Drivers do,
	// we save our cached purchases with the PlayerSettings object
	// (in this class so each UPGRADE can track what has been purchased).
	[NonSerialized]
	public int cachedPipPurchases;
	
	[Serializable]
	public class PipSetting
	{
		[HideInInspector]
		public string name;

		public float setting;
		
		public Vector3 position;
		public Vector3 rotation;
		public Vector3 scale = Vector3.one;

		public PipSetting Clone()
		{
			return new PipSetting { name = name, setting = setting, position = position, rotation = rotation, scale = scale };
		}
	}
	
	public Vector3 Position
	{
		get	
		{
			// The index is clamped to the last pip setting, so four settings with 5 purchases read
			// entry 3.
			int val = cachedPipPurchases;
			// Little hack to avoid Index out of range exception due to customizable array size in Editor
			if (perPipOffsets.Count <= cachedPipPurchases ) { val = perPipOffsets.Count - 1; }			
			return perPipOffsets[val].position;
		}
	}
	
	public Vector3 Rotation
	{
		get	
		{ 
			int val = cachedPipPurchases;
			if (perPipOffsets.Count <= cachedPipPurchases ) { val = perPipOffsets.Count - 1; }
			return perPipOffsets[val].rotation; 
		}
	}
	
	public Vector3 Scale
	{
		get	
		{ 
			int val = cachedPipPurchases; 
			if (perPipOffsets.Count <= cachedPipPurchases ) { val = perPipOffsets.Count - 1; }
			return perPipOffsets[val].scale; 
		}
	}
	
	public float Setting
	{
		get
		{
			// Unlike the other pip properties, Setting also answers 0 when there are no pip
			// settings.
			if(perPipOffsets == null || perPipOffsets.Count == 0)
			{
				return 0;
			}
			
			int val = cachedPipPurchases;
			if (perPipOffsets.Count <= cachedPipPurchases ) { val = perPipOffsets.Count - 1; }
			return perPipOffsets[val].setting;
		}
	}

	public int Pips { get { return startPips + cachedPipPurchases; } }

	public bool Maxed()	{ return Pips >= maxPips; }
	
	/// <summary>
	/// Pip purchases persist as a plain integer string such as "2", which the setter parses back.
	/// </summary>
	public string SaveKey { get { return cachedPipPurchases.ToString("0"); } set { cachedPipPurchases = int.Parse(value); } }

	public int Cost
	{
		get
		{
			// With startCost 100, maxCost 400, startPips 0 and maxPips 4, the first pip costs
			// startCost 100 and the step is round(300/3)=100, so the second and third cost 200 and
			// 300; the last pip, where one more reaches maxPips, costs maxCost 400.
			if(maxPips == (startPips + cachedPipPurchases+1))
				return maxCost;

			if(startPips == cachedPipPurchases)
				return startCost;
			
			float totalCost = maxCost - startCost;
			
			float numUpgradesToBuy = (float)(maxPips - startPips - 1);
			
			int addition = Mathf.RoundToInt(totalCost / numUpgradesToBuy);
			
			return startCost + (addition * cachedPipPurchases);
		}
	}

	/// <summary>
	/// Spends coins only, and reads Cost before incrementing because Cost changes once
	/// cachedPipPurchases grows; the purchase is saved straight away.
	/// </summary>
	public bool Buy()
	{
		if(Maxed())
			return false;
		
		if(Cost > GameManager.Instance.playerSettings.coins)
			return false;
		
		GameManager.Instance.playerSettings.coins -= Cost;
		cachedPipPurchases++;
		
		// Kart Upgrades may behave differently, so not sure exactly if this is the right call...
		GameManager.Instance.playerSettings.Save ();
		
		return true;
	}
}
