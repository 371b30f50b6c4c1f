/*
 * Describes one shop offer: the goods it grants, how it is paid for, and its icon and badge.
 */
using System;
using UnityEngine;

[Serializable]
public class PurchaseData
{
	public enum GoodsType
	{
		gems,
		coins,
		coinDoubler
	}

	public enum PriceType
	{
		inAppPurchase,
		gems
	}

	public enum BadgeType
	{
		none,
		mostPopular,
		bestValue
	}

	public string name;
	public string productId;
	public Sprite iconSprite;
	public GoodsType goodsType;
	public int goodsQuantity;
	public PriceType priceType;
	public int price;
	/// <summary>
	/// Filled with the store's price text once the product list arrives.
	/// </summary>
	public string formattedPrice;
	public BadgeType badge;
	[NonSerialized]
	public UIiapItem menuItem;
}
