/*
 * Shows a speech-bubble popup from a serializable Popup description. The bubble is sized and
 * placed, the text is laid out around an optional graphic, and three button slots are filled from
 * the left, middle and right templates. ShowPopup pauses a running race and stores a completion
 * action. Close unpauses the race, applies any gem or coin gift, saves the player settings and
 * then reports which button was pressed. That report goes first through the one-shot Callback
 * event and then through the stored action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIavatarController : MonoBehaviour {
	public UI2DSprite bubbleSprite;
	public UILabel bubbleTextLabel;
	public UI2DSprite graphicSprite;
	public UILabel graphicHeadingLabel;

	/// <summary>
	/// Indexed 0 to 2 to match the left, middle and right templates in BuildPopup, so it needs at
	/// least three entries. Entry 1 also supplies the gift origin in Close.
	/// </summary>
	public List<ButtonWidgetTemplate> buttons;

	public enum CallbackType { closed, leftBtn, middleBtn, rightBtn }
	public delegate void eventHandler(CallbackType callback);
	/// <summary>
	/// Cleared after it fires in Close, so subscribers hear only about the next close.
	/// </summary>
	public event eventHandler Callback;

	private Popup activePopup;
	private Action OnComplete;

	/// <summary>
	/// The race is only paused from the "Racing" or "StartingGrid" states. Close unpauses it only
	/// when the state is "PausedRace" or "PausedStartingGrid".
	/// </summary>
	public void ShowPopup (Popup popup, Action onComplete) {
		if (RaceManager.Instance.currentState == "Racing" ||
			RaceManager.Instance.currentState == "StartingGrid") {
			RaceManager.Instance.Pause();
		}
		OnComplete = onComplete;
		activePopup = popup;
		BuildPopup(activePopup);
	}

	private void BuildPopup (Popup popup) {
		bubbleSprite.transform.localPosition = new Vector3(
			bubbleSprite.transform.localPosition.x,
			popup.bubbleTopPos,
			bubbleSprite.transform.localPosition.z
		);
		bubbleSprite.height = popup.bubbleHeight;
		bubbleTextLabel.text = popup.text;

		Popup.ButtonTemplate[] templates = {
			popup.leftButton,
			popup.middleButton,
			popup.rightButton
		};
		// True when at least one of the three templates has a mode other than none. It moves the
		// text anchor up to clear the button row.
		bool anyButtonsPopulated = false;
		foreach (var template in templates) {
			if (template.mode != Popup.ButtonTemplate.buttonMode.none) {
				anyButtonsPopulated = true;
			}
		}
		// Without a graphic, the text's bottom anchor sits at 100, or at 350 when buttons are
		// shown. With a graphic, it is pushed up to 940 so the image fits below the text.
		if (popup.graphic == null) {
			graphicSprite.sprite2D = null;
			int textYPos = 100;
			if (anyButtonsPopulated) {
				textYPos = 350;
			}
			bubbleTextLabel.bottomAnchor.Set(0, textYPos);
		} else {
			bubbleTextLabel.bottomAnchor.Set(0, 940);
			graphicSprite.sprite2D = popup.graphic;
			// Screen types not listed here keep the sprite's current size.
			switch (Device.screenType) {
			case ScreenType.iphoneWide:
				graphicSprite.width = 1174;
				graphicSprite.height = 614;
				break;
			case ScreenType.iphone:
				graphicSprite.width = 1027;
				graphicSprite.height = 537;
				break;
			case ScreenType.ipad:
				graphicSprite.width = 882;
				graphicSprite.height = 462;
				break;
			}
			// The graphic is placed relative to the bubble height. For example, the default
			// bubbleHeight of 1334 gives y = -1334 + 330 = -1004.
			float graphicYPos = -bubbleSprite.height + 330;
			graphicSprite.cachedTransform.localPosition = new Vector3(0, graphicYPos, 0);
		}
		graphicHeadingLabel.text = popup.subText;

		int buttonIndex = 0;
		foreach (Popup.ButtonTemplate template in templates) {
			ButtonWidgetTemplate widget = buttons[buttonIndex++];
			widget.button.GetComponent<UIWidget>().color = template.color;
			// Every slot gets the popup's currency icon, but only currency mode makes it visible,
			// by setting its alpha to 1.
			widget.currency.sprite2D = UImanager.Instance.common.currencyDisplay.GetCurrencySprite(popup.currency);

			switch (template.mode) {
			case Popup.ButtonTemplate.buttonMode.none:
				widget.button.SetActive(false);
				break;
			case Popup.ButtonTemplate.buttonMode.text:
				widget.label.pivot = UIWidget.Pivot.Center;
				widget.label.alignment = NGUIText.Alignment.Automatic;
				widget.label.text = template.text;
				widget.currency.alpha = 0;
				widget.button.SetActive(true);
				break;
			case Popup.ButtonTemplate.buttonMode.currency:
				widget.label.pivot = UIWidget.Pivot.Center;
				widget.label.alignment = NGUIText.Alignment.Automatic;
				// The amount is formatted with group separators and no decimals. For example,
				// 12500 shows as "12,500" in a culture that uses commas.
				widget.label.text = popup.amount.ToString("N0");
				widget.currency.alpha = 1;
				widget.button.SetActive(true);
				break;
			// Time mode left-aligns the label instead of centering it.
			case Popup.ButtonTemplate.buttonMode.time:
				widget.label.pivot = UIWidget.Pivot.Left;
				widget.label.alignment = NGUIText.Alignment.Left;
				widget.label.text = template.text;
				widget.currency.alpha = 0;
				widget.button.SetActive(true);
				break;
			}
		}

		// The shown flag is set only for popups marked showOnlyOnce.
		if (popup.showOnlyOnce) {
			popup.shown = true;
		}

		gameObject.SetActive(true);
	}

	public void Close (CallbackType callback) {
		if (RaceManager.Instance.currentState == "PausedRace" ||
			RaceManager.Instance.currentState == "PausedStartingGrid") {
			RaceManager.Instance.Unpause();
		}
		gameObject.SetActive(false);

		// The middle button's local position is handed to the gift animations as their start
		// point.
		Vector3 coinButtonPos = buttons[1].button.transform.localPosition;

		switch (activePopup.specialAction) {
		case Popup.SpecialActionType.GiftGems:
			UImanager.Instance.buyCurrencyMenu.GiftGems(activePopup.amount, coinButtonPos);
			break;
		case Popup.SpecialActionType.GiftCoins:
			UImanager.Instance.buyCurrencyMenu.GiftCoins(activePopup.amount, coinButtonPos);
			break;
		}
		// Saved after the gift is applied and before any callback runs.
		GameManager.Instance.playerSettings.Save();

		if (Callback != null) {
			Callback(callback);
			Callback = null;
		}

		// OnComplete is not cleared here. It stays set until the next ShowPopup replaces it.
		if (OnComplete != null) {
			OnComplete();
		}
	}

	public void OnCloseBtn() {
		Close(CallbackType.closed);
	}

	public void OnLeftBtn() {
		Close(CallbackType.leftBtn);
	}

	public void OnMiddleBtn() {
		Close(CallbackType.middleBtn);
	}

	public void OnRightBtn() {
		Close(CallbackType.rightBtn);
	}

	[Serializable]
	public class ButtonWidgetTemplate {
		public GameObject button;
		public UILabel label;
		public UI2DSprite currency;
	}

	/// <summary>
	/// Serializable description of one avatar popup: text, optional graphic, three button
	/// templates, bubble layout values and an optional currency gift.
	/// </summary>
	[Serializable]
	public class Popup {
		public AvatarChar avatar;
		public string text;
		public string subText;
		public Sprite graphic;
		public ButtonTemplate leftButton;
		public ButtonTemplate middleButton;
		public ButtonTemplate rightButton;
		public int bubbleTopPos = 555;
		public int bubbleHeight = 1334;
		public int amount;
		public CurrencyType currency;
		public SpecialActionType specialAction;
		public bool showOnlyOnce;
		public bool shown { get; set; }

		/// <summary>
		/// Copies every serialized field, but the shown flag starts false on the copy. The button
		/// templates are class references, so the clone shares them with the source.
		/// </summary>
		public Popup Clone() {
			return new Popup {
				avatar = avatar,
				text = text,
				subText = subText,
				graphic = graphic,
				leftButton = leftButton,
				middleButton = middleButton,
				rightButton = rightButton,
				bubbleTopPos = bubbleTopPos,
				bubbleHeight = bubbleHeight,
				amount = amount,
				currency = currency,
				specialAction = specialAction,
				showOnlyOnce = showOnlyOnce
			};
		}

		public enum AvatarChar { sam }
		public enum SpecialActionType { none, GiftGems, GiftCoins }

		[Serializable]
		public class ButtonTemplate {
			public buttonMode mode;
			public string text;
			public Color color = new Color(0.3f, 1f, 0f, 1f);

			public enum buttonMode { none, text, currency, time }
		}
	}
}
