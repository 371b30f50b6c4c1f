/*
 * Models a purchasable booster with an owned quantity and, for race-passive boosters, membership
 * in the player settings' active booster list. Buy spends coins or gems and adds stock, Use
 * consumes one unit, and Activate, Deactivate and Toggle add it to or remove it from that list.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.ComponentModel;

[System.Serializable]
public class Booster {
	public enum Type
	{
		[Description("KO2ST PENRITE OIL")]PenriteOil,
		[Description("New Tires")]newTires,
		[Description("Skip Round")]skipRound,
	}
	public Type type;
	public enum Style
	{
		racePassive,		// can use multiple, each race
		immediateUse,		// use once during race
	}
	public Style style;
	public Sprite iconSprite;
	public ObscuredInt quantity;
	public int amountPerPurchase;
	public CurrencyType currency;
	public int price;
	public string description;
	public float engineHPIncrease = 0;
	public float tyreGripIncrease = 0;
	public float tyreGripIncreaseLong = 0f;
	public string buySound;
	/// <summary>
	/// immediateUse boosters always count as active. racePassive ones count only while this exact
	/// instance is in playerSettings.boosters, because Booster defines no Equals and List.Contains
	/// therefore compares references.
	/// </summary>
	public bool isActive(){
		if (style == Style.immediateUse)
			return true;
		
		return GameManager.Instance.playerSettings.boosters.Contains (this);
	}
	public bool isAvailable(){
		if (quantity > 0)
			return true;
		return false;
	}
	public bool Buy(){
		if (intExtensions.isAffordable (price, currency)) {
			switch (currency) {
			case CurrencyType.coins:
				GameManager.Instance.playerSettings.coins -= price;
				break;
			case CurrencyType.gems:
				GameManager.Instance.playerSettings.gems -= price;
				break;
			}

			// Stock is added only after the price has been deducted, and the single Save call
			// persists both changes.
			AudioController.Play (buySound);

			quantity += amountPerPurchase;
			GameManager.Instance.playerSettings.Save ();
			return true;
		}
		// When the price is unaffordable nothing is charged, and the currency purchase menu opens
		// instead.
		UImanager.Instance.buyCurrencyMenu.Open ();
		return false;
	}
	public bool Use(){
		// Using a booster needs stock and, for racePassive boosters, membership in the active
		// list. The booster stays in that list when its stock reaches zero.
		if (isAvailable() && isActive()) {
			--quantity;
			if (quantity < 0)
				quantity = 0;
			GameManager.Instance.playerSettings.Save ();
			
			return true;
		}
		return false;
	}
	public void Activate(){
		if (!isActive () && isAvailable () && style == Style.racePassive) {
			GameManager.Instance.playerSettings.boosters.Add (this);
		}
	}
	public void Deactivate(){
		if (isActive () && isAvailable () && style == Style.racePassive) {
			GameManager.Instance.playerSettings.boosters.Remove (this);
		}
	}
	public void Toggle(){
		if (isActive () )
			Deactivate ();
		else {
			Activate ();
		}
	}
}
