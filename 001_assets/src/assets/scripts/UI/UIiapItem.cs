/*
 * Renders one shop entry from a PurchaseData and routes its buy button. Refresh picks the controls
 * for the entry: coin doubler entries show an info button and hide the amount. Real-money items
 * show the store price, and gem-priced items show a gem icon and the price in gems, tinted when
 * the player cannot afford it. A badge is chosen from the badge type. OnBuyBtn sends coin doubler
 * taps to their popup, and other taps to the real-money purchase or the gems-to-coins purchase.
 */
using System;
using UnityEngine;

public class UIiapItem : MonoBehaviour {
	public UILabel nameLabel;
	public UI2DSprite iconSprite;
	public UILabel amountLabel;
	public Transform btn;
	public Transform priceBtn;
	public Transform infoBtn;
	public UILabel priceLabel;
	public UI2DSprite gemIconSprite;
	public UI2DSprite[] badges;
	public Transform flyingCurrencySpawnPt;
	public PurchaseData purchase;
	/// <summary>
	/// Index 0 is the gradient for gem-priced items and index 1 is the gradient for real-money
	/// items.
	/// </summary>
	public GradColor[] amountGradColors;
	public Color unaffordableColor;

	public void Init(PurchaseData newPurchase) {
		purchase = newPurchase;
		Refresh();
	}

	public void Refresh() {
		nameLabel.text = purchase.name.ToUpper();
		iconSprite.sprite2D = purchase.iconSprite;
		// The quantity is prefixed with "+", for example "+1,000" for 1000 in a comma-grouping
		// culture.
		amountLabel.text = "+" + purchase.goodsQuantity.ToString("N0");

		Color priceColor = Color.white;
		string priceString = "BUY";

		if (purchase.goodsType == PurchaseData.GoodsType.coinDoubler) {
			priceBtn.gameObject.SetActive(false);
			infoBtn.gameObject.SetActive(true);
			amountLabel.alpha = 0;
		} else {
			switch (purchase.priceType) {
			case PurchaseData.PriceType.inAppPurchase:
				priceBtn.gameObject.SetActive(true);
				infoBtn.gameObject.SetActive(false);
				amountLabel.gradientTop = amountGradColors[1].top;
				amountLabel.gradientBottom = amountGradColors[1].bottom;
				gemIconSprite.alpha = 0;
				priceString = purchase.formattedPrice;
				break;
			case PurchaseData.PriceType.gems:
				priceBtn.gameObject.SetActive(true);
				infoBtn.gameObject.SetActive(false);
				amountLabel.gradientTop = amountGradColors[0].top;
				amountLabel.gradientBottom = amountGradColors[0].bottom;
				if (!purchase.price.isAffordable(CurrencyType.gems)) {
					priceColor = unaffordableColor;
				}
				gemIconSprite.transform.localPosition = GetGemIconPos(purchase.price);
				gemIconSprite.alpha = 1;
				// The four leading spaces leave room for the gem icon, which is drawn over the
				// start of the label.
				priceString = "    " + purchase.price.ToString();
				break;
			}
		}
		priceLabel.color = priceColor;
		priceLabel.text = priceString;

		// badges[0] is the most-popular badge and badges[1] is the best-value badge. The none case
		// hides both.
		switch (purchase.badge) {
		case PurchaseData.BadgeType.none:
			badges[0].alpha = 0;
			badges[1].alpha = 0;
			break;
		case PurchaseData.BadgeType.mostPopular:
			badges[0].alpha = 1;
			badges[1].alpha = 0;
			break;
		case PurchaseData.BadgeType.bestValue:
			badges[0].alpha = 0;
			badges[1].alpha = 1;
			break;
		}
	}

	public void Highlight() {
		// The scale is reset first so repeated highlights always start from 1.
		btn.localScale = Vector3.one;
		btn.gameObject.SetActive(true);
		// After a 0.3 s delay, the button scales up to 1.4 over 0.25 s and back, because two
		// ping-pong iterations play.
		Go.to(btn, 0.25f, new GoTweenConfig().setDelay(0.3f)
			.scale(1.4f)
			.setEaseType(GoEaseType.QuadIn)
			.setIterations(2, GoLoopType.PingPong)
		);
	}

	/// <summary>
	/// Shifts the gem icon left by the number of characters in the price. For example, 250 has 3
	/// digits and gives -65. Five or more characters fall through to -93.
	/// </summary>
	private Vector3 GetGemIconPos(int cost) {
		float xPos = -93f;
		switch (cost.ToString().Length) {
		case 1:
			xPos = -28f; break;
		case 2:
			xPos = -52f; break;
		case 3:
			xPos = -65f; break;
		case 4:
			xPos = -88f; break;
		}
		return new Vector3(xPos, 0, 0);
	}

	public void OnBuyBtn() {
		// Nothing happens before Init has assigned a purchase.
		if (purchase == null) {
			return;
		}

		switch (purchase.goodsType) {
		case PurchaseData.GoodsType.coinDoubler:
			UImanager.Instance.popups.coinDoubler.Open();
			break;
		default:
			switch (purchase.priceType) {
			case PurchaseData.PriceType.inAppPurchase:
				PurchaseManager.RequestPurchase(purchase);
				break;
			case PurchaseData.PriceType.gems:
				PurchaseManager.RequestGemsToCoinsPurchase(purchase);
				break;
			}
			break;
		}
	}

	[Serializable]
	public struct GradColor {
		public Color top;
		public Color bottom;
	}
}
