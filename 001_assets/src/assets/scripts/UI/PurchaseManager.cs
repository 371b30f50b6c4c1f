/*
 * Connects the shop's offers to the app store. Init asks the store for the prices of the offers
 * that have a product id, and the reply writes them into those offers and refreshes the
 * buy-currency menu. Real-money purchases show a processing popup until the store answers, while
 * gem-priced coin offers are paid from the player's gems here. Store purchases and restores grant
 * through GrantGoods, which refreshes the menu and saves the player's settings.
 */
using System.Collections.Generic;
using Store;
using UnityEngine;

public static class PurchaseManager {
	public static void Init() {
		List<string> productIds = new List<string>();
		foreach (PurchaseData purchase in ItemDatabase.Instance.purchases) {
			if (!string.IsNullOrEmpty(purchase.productId)) {
				productIds.Add(purchase.productId);
			}
		}
		// Offers without a product id are left out of the request.
		AppStore.RequestProducts(productIds.ToArray(), OnProductListReceived);
	}

	private static void OnProductListReceived(Dictionary<string, string> prices) {
		foreach (PurchaseData purchase in ItemDatabase.Instance.purchases) {
			string price;
			// An offer the store returned no price for keeps its existing formattedPrice.
			if (!string.IsNullOrEmpty(purchase.productId) && prices.TryGetValue(purchase.productId, out price)) {
				purchase.formattedPrice = price;
			}
		}
		UImanager.Instance.buyCurrencyMenu.OnProductListReceived();
	}

	public static void RequestPurchase(PurchaseData purchase) {
		UIprocessingPurchasePopup popup = UImanager.Instance.popups.processingPurchasePopup;
		popup.Open();
		AppStore.Purchase(purchase.productId, (bool success) => {
			if (success) {
				GrantGoods(purchase);
				popup.Close();
			} else {
				// On failure the popup stays open in its cancelled state instead of closing.
				popup.SetAsCancelled();
			}
		});
	}

	public static void RequestGemsToCoinsPurchase(PurchaseData purchase) {
		UIBuyCurrencyMenu menu = UImanager.Instance.buyCurrencyMenu;
		PlayerSettings player = GameManager.Instance.playerSettings;
		if (purchase.price.isAffordable(CurrencyType.gems)) {
			player.gems -= purchase.price;
			menu.GiftCoins(purchase.goodsQuantity, purchase.menuItem.flyingCurrencySpawnPt.position);
			player.SaveToFile();
			menu.Refresh();
		} else {
			// not enough gems: show the smallest gem pack that covers the shortfall
			int shortfall = purchase.price - player.GetCurrencyAmount(CurrencyType.gems);
			List<PurchaseData> gemPacks = ItemDatabase.Instance.purchases.FindAll(x => x.goodsType == PurchaseData.GoodsType.gems && x.menuItem != null);
			if (gemPacks.Count > 0) {
				gemPacks.Sort(x => x.goodsQuantity);
				menu.JumpToItem((gemPacks.Find(x => x.goodsQuantity >= shortfall) ?? gemPacks[gemPacks.Count - 1]).menuItem);
			}
		}
	}

	public static void RestoreCompletedPurchases() {
		AppStore.Restore((string[] productIds) => {
			foreach (string id in productIds) {
				PurchaseData purchase = ItemDatabase.Instance.purchases.Find(x => x.productId == id);
				// Only the coin doubler is granted again on restore; gem and coin packs are not.
				if (purchase != null && purchase.goodsType == PurchaseData.GoodsType.coinDoubler) {
					GrantGoods(purchase);
				}
			}
		});
	}

	private static void GrantGoods(PurchaseData purchase) {
		UImanager ui = UImanager.Instance;
		PlayerSettings player = GameManager.Instance.playerSettings;
		switch (purchase.goodsType) {
		case PurchaseData.GoodsType.gems:
			ui.buyCurrencyMenu.GiftGems(purchase.goodsQuantity, purchase.menuItem.flyingCurrencySpawnPt.position);
			break;
		case PurchaseData.GoodsType.coins:
			ui.buyCurrencyMenu.GiftCoins(purchase.goodsQuantity, purchase.menuItem.flyingCurrencySpawnPt.position);
			break;
		case PurchaseData.GoodsType.coinDoubler:
			player.coinDoubler = true;
			ui.common.currencyDisplay.Refresh();
			ui.popups.coinDoubler.RefreshButtonText();
			break;
		}
		ui.buyCurrencyMenu.Refresh();
		player.SaveToFile();
	}
}
