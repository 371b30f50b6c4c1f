/*
 * Shows the shop's current-item panel: an "n OF total" counter, a heading and one action button
 * whose text, colour and currency icon follow the displayed item's state. The state is worked out
 * afresh on each read of mode, from the shop's displayed driver, kart or cosmetic. The same state
 * decides which shop action the button triggers. The next and previous buttons step the shop's
 * currentItemId and refresh the whole shop.
 */
using UnityEngine;

public class UIShopSelectionPanel : UIsingletonAccess {
	public enum Mode { unavailable, active, purchased, available}
			
	public UILabel itemNumLabel;
	public UILabel headingLabel;
	public UIButton button;
	public UILabel buttonLabel;
	public UI2DSprite currencyIcon;
	public UI2DSprite greenTick;
	public UI2DSprite smallGreenTick;
	
	public UIShopMenu shop;
	public Color defaultBtnColor;
	public Color selectedBtnColor;
	public Color licenseBtnColor;
	public Color defaultTextColor;
	public Color unafordableTextColor;
	
	private Mode _mode;
	
	/// <summary>
	/// Recomputed on every read. The order of precedence is active, then unavailable, then
	/// purchased, then available, so an active item is shown as active even when it is not
	/// available.
	/// </summary>
	public Mode mode {
		get {
			bool available = true;
			bool active = false;
			bool purchased = false;
			
			switch (shop.mode) {
			
			case UIShopMenu.MenuType.Drivers:
				purchased = shop.DisplayedDriver.Purchased;
				if (shop.DisplayedDriver == game.playerSettings.Driver) active = true;
				available = shop.DisplayedDriver.Available;
				break;
				
			
			case UIShopMenu.MenuType.Karts:
				purchased = shop.DisplayedKart.Purchased;
				if (shop.DisplayedKart == game.playerSettings.Kart) active = true;
				available = shop.DisplayedKart.Available;
				break;
			
			
			case UIShopMenu.MenuType.Customize:
				// In Customize mode currentItemId is cosmeticId, so this indexes the same cosmetic
				// as DisplayedCosmetic.
				purchased = itemDB.cosmetics[shop.cosmeticCatagoryId].items[shop.currentItemId].Purchased;
				active = itemDB.cosmetics[shop.cosmeticCatagoryId].items[shop.currentItemId].IsActive(shop.DisplayedDriver, shop.DisplayedKart);
				available = shop.DisplayedCosmetic.Available;
				break;
			}
			
			if (active) _mode = Mode.active;
			
			else if (!available) _mode = Mode.unavailable;
			
			else if (purchased) _mode = Mode.purchased;
			
			else _mode = Mode.available;
			return _mode;
		}
	}
	
	private int cost {
		get {
			int cost = 0;
			switch (shop.mode) {
			case UIShopMenu.MenuType.Drivers:
				cost = shop.DisplayedDriver.cost;
				break;
			
			case UIShopMenu.MenuType.Karts:
				cost = shop.DisplayedKart.cost;
				break;
			
			case UIShopMenu.MenuType.Customize:
				cost = itemDB.cosmetics[shop.cosmeticCatagoryId].items[shop.currentItemId].cost;
				break;
			}
			return cost;
		}
	}
	
	private CurrencyType currency {
		get {
			// Coins is returned only when the shop mode matches none of the cases.
			CurrencyType _currency = CurrencyType.coins;
			switch (shop.mode) {
			case UIShopMenu.MenuType.Drivers:
				_currency = shop.DisplayedDriver.currency;
				break;
			
			case UIShopMenu.MenuType.Karts:
				_currency = shop.DisplayedKart.currency;
				break;
			
			case UIShopMenu.MenuType.Customize:
				_currency = itemDB.cosmetics[shop.cosmeticCatagoryId].items[shop.currentItemId].currency;
				break;
			}
			return _currency;
		}
	}
					
	
	string GetUnavailableBtnTxt() {
		// Builds the round prefix, a space, and the required round number of the displayed item.
		string roundText = GameManager.Instance.roundPrefix + " ";
		switch (shop.mode) {
		case UIShopMenu.MenuType.Drivers:
			roundText += shop.DisplayedDriver.roundRequired.ToString();
			break;
		case UIShopMenu.MenuType.Karts:
			roundText += shop.DisplayedKart.roundRequired.ToString();
			break;
		case UIShopMenu.MenuType.Customize:
			roundText += shop.DisplayedCosmetic.roundRequired.ToString();
			break;
		}
		return roundText;
	}
	
	public void Refresh() {
		// The counter is 1-based; for example, index 0 of 5 items reads "1 OF 5".
		itemNumLabel.text = (shop.currentItemId+1).ToString() + " OF " + shop.totalItems.ToString();
		
		switch(mode) {
		case Mode.unavailable:
			headingLabel.text = "AVAILABLE AT";

			UpdateButton( GetUnavailableBtnTxt(), defaultTextColor, false, licenseBtnColor );
			greenTick.alpha = 0f;

			
			break;
		
		case Mode.active:
			headingLabel.text = string.Empty;
			
			// The active state hides the button and shows the tick instead.
			button.gameObject.SetActive(false);
			greenTick.alpha = 1f;
			break;
		
		case Mode.purchased:
			headingLabel.text = string.Empty;
			
			UpdateButton("CHOOSE", defaultTextColor, false, defaultBtnColor);
			greenTick.alpha = 0f;
			break;
		
		case Mode.available:
			headingLabel.text = "BUY";
			

			// The cost is formatted with group separators, so 12500 shows as "12,500" under an
			// English culture; a cost of 0 is shown as the word FREE.
			string _cost = cost.ToString("N0");
			
			if (cost == 0) _cost = "FREE";
			
			UpdateButton(_cost, defaultTextColor, true, defaultBtnColor);
			
			
			greenTick.alpha = 0f;
			break;
		}
	}

	private void UpdateButton(string text, Color textColor, bool isPrice, Color btnColor) {
		// Re-enables the button, since the active state hides it.
		button.gameObject.SetActive(true);
		
		buttonLabel.text = text;
		buttonLabel.color = textColor;
		button.defaultColor = btnColor;
		button.UpdateColor(true);
		
		if(isPrice) {
			currencyIcon.sprite2D = UI.common.currencyDisplay.GetCurrencySprite(currency);
			currencyIcon.alpha = 1f;
			// With a price, the label moves 45 units right to leave room for the currency icon;
			// otherwise it is centred.
			buttonLabel.transform.localPosition = new Vector3(45, 0, 0);
		}
		else {
			currencyIcon.alpha = 0f;
			buttonLabel.transform.localPosition = Vector3.zero;
		}
	}
	
	public void SetupForTutorial() {
		// Shows a free price button without reading the displayed item's cost or state.
		UpdateButton("FREE", defaultTextColor, true, defaultBtnColor);
		greenTick.alpha = 0f;
	}

	public void OnNextItemBtn() {
		// currentItemId wraps at the ends, so stepping past the last item returns to the first.
		shop.currentItemId++;
		shop.Refresh();
		shop.optionsPanel.ResetUpgradeBtns();
	}
	
	public void OnPrevItemBtn() {
		shop.currentItemId--;
		shop.Refresh();
		shop.optionsPanel.ResetUpgradeBtns();
	}
	
	public void OnChooseItemBtn() {
		// The computed state decides the action: an unavailable item reports that it is
		// unavailable, the active item calls DeactivateSelection, a purchased item is activated
		// and any other item is bought.
		switch(mode) {
		case Mode.unavailable:
			shop.SelectionUnavailable();
			break;
		
		case Mode.active:
			shop.DeactivateSelection();
			break;
		
		case Mode.purchased:
			shop.ActivateSelection();
			break;
		
		case Mode.available:
			shop.BuySelection();
			break;
		}
		
		shop.optionsPanel.ResetUpgradeBtns();
	}
}
