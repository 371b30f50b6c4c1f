/*
 * Button widget that shows one booster's icon, its stock count, and either an active marker or a
 * plus sign, and handles taps on it. The booster is assigned from outside
 * (UIBoostersController.Init). After that, Refresh redraws the widget from the booster's quantity,
 * style and active state, and also makes the widget visible. In active mode a tap toggles a race
 * booster, opens the skip-round popup for an immediate-use booster, or opens the booster popup
 * when none are held; passive mode only displays. PlayPostPurchaseAnim runs a counting animation
 * and ends with Refresh.
 */
using UnityEngine;

public class UIBoosterWidget : MonoBehaviour {

	public UIButton btn;
	public UI2DSprite iconSprite, activeSprite;
	public UI2DSprite quantitySprite, plusSprite;
	public UILabel quantityLabel;
	/// <summary>
	/// Passive widgets ignore clicks and never show the plus sign.
	/// </summary>
	public Mode mode = Mode.active;
	public Booster booster {
		get;
		set;
	}

	public enum Mode {
		active,
		passive,
	}
	
	public void Hide() {
		gameObject.SetActive(false);
	}

	public void Show() {
		gameObject.SetActive(true);
	}

	public void Refresh() {
		// Without a booster the widget has nothing to draw, so it hides itself.
		if (booster == null) {
			Debug.LogWarning("Booster widget not initilized correcly! missing link to itemDatabase!");
			Hide();
			return;
		}

		iconSprite.sprite2D = booster.iconSprite;
		btn.normalSprite2D = booster.iconSprite;

		if (booster.quantity > 0) {
			quantityLabel.text = booster.quantity.ToString();
			quantitySprite.alpha = 1f;
			plusSprite.alpha = 0f;
			
			// Immediate-use boosters are spent at once, so they never show the active marker even
			// when held.
			if (booster.isActive() && booster.style != Booster.Style.immediateUse) {
				activeSprite.alpha = 1f;
			}
			else {
				activeSprite.alpha = 0f;
			}
		}
		else {
			quantitySprite.alpha = 0f;
			plusSprite.alpha = 1f;
			
			activeSprite.alpha = 0f;
		}

		// This check runs after the quantity branch so it overrides the plus sign set there.
		if (mode == Mode.passive) {
			plusSprite.alpha = 0f;
		}
		Show();
	}

	public void OnClick() {
		// While the tutorial runs, a true result from step 14 consumes the click.
		if (Tutorial.active && Tutorial.DoStep(14))
			return;

		if (booster != null && mode == Mode.active) {
			if (booster.quantity > 0) {
				switch (booster.style) {

				case Booster.Style.racePassive:
					// The sound reflects the state before Toggle, so the off click plays when an
					// active booster is switched off.
					if (booster.isActive())
						AudioController.Play("off click 02");
					else
						AudioController.Play(booster.buySound);

					booster.Toggle();
				break;

				case Booster.Style.immediateUse:
					UImanager.Instance.common.skipRoundPopup.Open(booster);
					break;
				}
			}
			else {
				// With no stock, every style opens the booster popup instead.
				UImanager.Instance.common.boosterPopup.Open(booster);
			}
			// Redraws the widget so the active marker follows the toggle.
			Refresh();
		}
	}

	/// <summary>
	/// Disables the button and, after 0.5 s, pulses the counter three times, showing 1, 2 and 3 at
	/// each peak; the six 0.3 s tweens make about 2.3 s in all. These digits are fixed, and the
	/// closing Refresh replaces them with the booster's real quantity and re-enables the button.
	/// </summary>
	public void PlayPostPurchaseAnim() {
		plusSprite.alpha = 0f;
		quantityLabel.text = string.Empty;
		quantitySprite.alpha = 1f;
		quantitySprite.transform.localScale = Vector3.zero;
		btn.isEnabled = false;

		GoTweenChain chain = new GoTweenChain();
		chain.appendDelay(0.5f);
		chain.append(new GoTween(quantitySprite.transform, 0.3f, new GoTweenConfig().scale(2)
			.setEaseType(GoEaseType.QuadIn)
			.onComplete((thisTween) => {
				quantityLabel.text = "1";
			})));
		
		chain.append(new GoTween(quantitySprite.transform, 0.3f, new GoTweenConfig().scale(1)
			.setEaseType(GoEaseType.QuadOut)));
		
		chain.append(new GoTween(quantitySprite.transform, 0.3f, new GoTweenConfig().scale(2)
			.setEaseType(GoEaseType.QuadIn)
			.onComplete((thisTween) => {
				quantityLabel.text = "2";
			})));
		
		chain.append(new GoTween(quantitySprite.transform, 0.3f, new GoTweenConfig().scale(1)
			.setEaseType(GoEaseType.QuadOut)));
		
		chain.append(new GoTween(quantitySprite.transform, 0.3f, new GoTweenConfig().scale(2)
			.setEaseType(GoEaseType.QuadIn)
			.onComplete((thisTween) => {
				quantityLabel.text = "3";
			})));

		chain.append(new GoTween(quantitySprite.transform, 0.3f, new GoTweenConfig().scale(1)
			.setEaseType(GoEaseType.QuadOut)));

		chain.setOnCompleteHandler((thisTween) => {
			Refresh();
			btn.isEnabled = true;
		});
	
		chain.play();
	}


}
