/*
 * Slide-in popup for buying one booster. Open fills the labels from the booster and tweens the
 * panel up from 1500 units below; Close tweens it back down and, when the tween completes,
 * deactivates it and clears the booster. A successful purchase disables the buy button, activates
 * the booster, plays the pre-race booster animation and closes the popup.
 */
using UnityEngine;

public class UIBoosterPopup : MonoBehaviour {

	enum Mode
	{
		prePurchase,
		purchaseSuccessful,
	}

	Mode mode;

	public UILabel headingLabel;
	public UI2DSprite boosterIconSprite;
	public UILabel quantityLabel;
	public UILabel descriptionLabel;
	public UIButton buyBtn;
	public UILabel priceLabel;
	public GameObject okBtn;
	public UI2DSprite sideGraphicSprite;
	Booster booster;

	public void Open (Booster newBooster) {		
		mode = Mode.prePurchase;
		booster = newBooster;		
		headingLabel.text = booster.type.GetDisplayName().ToUpper();
		boosterIconSprite.sprite2D = booster.iconSprite;
		quantityLabel.text = booster.amountPerPurchase.ToString();
		descriptionLabel.text = booster.description.ToUpper();
		priceLabel.text = booster.price.ToString();	
		buyBtn.gameObject.SetActive(true);
        buyBtn.isEnabled = true;
        okBtn.SetActive(false);
		
		// The side clock graphic appears only for PenriteOil.
		bool showClock = (booster.type == Booster.Type.PenriteOil);
		
		sideGraphicSprite.gameObject.SetActive(showClock);
		
		transform.localPosition = Vector3.down * 1500;
		gameObject.SetActive(true);
		Go.to(transform, 0.7f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.BackOut));
	}
	
	public void Close () {
		
		if (Tutorial.active)
			Tutorial.DoStep(17);
		
		// Keeps the object active so the slide-out tween is visible until the completion callback
		// hides it.
		gameObject.SetActive(true);
		Go.to(transform, 0.7f, new GoTweenConfig().localPosition(Vector3.down * 1500).setEaseType(GoEaseType.BackIn).onComplete(delegate (AbstractGoTween thisTween) {
			gameObject.SetActive(false);
			booster = null;
		}));
	}

	public void OnBuyBtn () {
		if (booster != null && booster.Buy())
		{
			// Disabled at once, so a second press during the close animation cannot buy again.
			buyBtn.isEnabled = false;
			booster.Activate();
			
			//CLOSE POP-UP
			UImanager.Instance.modeMenu.preRace.boosters.PostPurchaseAnim(booster);
			Close ();
		}
	}
	
	/// <summary>
	/// While the tutorial is active the close button buys instead, and a failed purchase leaves the
	/// popup open.
	/// </summary>
	public void OnCloseBtn () {
		if (Tutorial.active)
			OnBuyBtn ();
		else
			Close ();
	}
}
