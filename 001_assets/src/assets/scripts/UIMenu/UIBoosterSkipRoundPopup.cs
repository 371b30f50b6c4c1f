/*
 * Confirmation popup for spending gems to skip the current round with an immediate-use booster.
 * Open stores the booster, fills the price and prompt labels, and slides the panel up from 1500
 * units below. Close slides it back down and clears the booster once it is hidden.
 */
using UnityEngine;

public class UIBoosterSkipRoundPopup : MonoBehaviour {
	public UILabel costLabel, descriptionLabel;
	private Booster booster;
	
	public void Open(Booster newBooster) {
		booster = newBooster;
		costLabel.text = booster.price.ToString("N0");
		descriptionLabel.text = "SKIP " + GameManager.Instance.roundPrefix+"?";
		transform.localPosition = Vector3.down * 1500;
		gameObject.SetActive(true);
		Go.to(transform, 0.7f, new GoTweenConfig().localPosition(Vector3.zero)
		          .setEaseType(GoEaseType.BackOut));
	}

	public void Close() {
		Go.to(transform, 0.7f, new GoTweenConfig().localPosition(Vector3.down * 1500)
		          .setEaseType(GoEaseType.BackIn)
			.onComplete((thisTween) => {
				gameObject.SetActive(false);
				booster = null;
			})
		);
	}
	
	public void OnOkBtn() {
		// The booster is cleared both on confirm and after closing, so taps that arrive during the
		// close tween return here instead of charging again.
		if (booster == null)
			return;
		if (booster.price.isAffordable(CurrencyType.gems)) {
			GameManager.Instance.playerSettings.gems -= booster.price;
			booster = null;
			Close();
			
			// When the race results screen is showing, the skip is deferred until the level map is
			// enabled after the race exits; otherwise the mode menu steps back and the map skips
			// at once.
			if (UImanager.Instance.singleplayerRaceResults.gameObject.activeInHierarchy) {
				UImanager.Instance.LoadingScreen.DoRaceExit();
				UImanager.Instance.modeMenu.singleplayerMenu.levelMap.SkipRoundOnEnable();
			}
			else {
				UImanager.Instance.modeMenu.OnBackButton();
				UImanager.Instance.modeMenu.singleplayerMenu.levelMap.SkipRound();
			}
		}
		else {
			// If the player lacks the gems, this popup stays open and the currency shop is opened
			// as well.
			UImanager.Instance.buyCurrencyMenu.Open();
		}
	}
	
	public void OnCloseBtn() {
		Close();
	}
}
