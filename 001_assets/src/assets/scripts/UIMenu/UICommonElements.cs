/*
 * Sets up and toggles the controls that many menus share: the back and next buttons, the currency
 * display, the social sidebar, driver lives and the booster popups. Init must run first. It shows
 * the back and currency containers, hides the popups and the lives button, and initialises the
 * currency display and sidebar. The other methods each switch one element on or off.
 */
using UnityEngine;

/// <summary>
/// controller for common-elements' - back and next btn.
/// These commands are shared amongst many menus.
/// </summary>
public class UICommonElements : MonoBehaviour {
	public GameObject backBtn;
	public UILabel backLabel;
	public GameObject nextBtnContainer;
	public UIButton nextButton;
	public UIPlaySound nextBtnSound;
	public UICurrencyDisplay currencyDisplay;
	public UISocialSidebar socialSidebar;
	public UIDriverLivesController driverLives;
	public UIBoosterPopup boosterPopup;
	public UIBoosterSkipRoundPopup skipRoundPopup;
	public GameObject backAndLivesContainer;
	public GameObject currencyContainer;
	public GameObject facebookDisabledPopup;

	public void Init() {
		backAndLivesContainer.SetActive(true);
		currencyContainer.SetActive (true);

		skipRoundPopup.gameObject.SetActive(false);
		boosterPopup.gameObject.SetActive(false);
		facebookDisabledPopup.SetActive(false);

		//init children
		currencyDisplay.Init();
		socialSidebar.Init();

		//hide driver lives btn (not currently used)
		driverLives.gameObject.SetActive(false);
	}

	public void Open() {
		gameObject.SetActive(true);
	}

	public void Close() {
		gameObject.SetActive(false);
	}

	public void SetBackBtnText(string text) {
		backLabel.text = text;
	}

	public void ShowBackBtn(bool state) {
		if (state) {
			backBtn.SetActive(true);
		}
		else {
			backBtn.SetActive(false);
		}
	}

	public void ShowNextBtn(bool state) {
		// The next button is re-enabled on every call, even when its container is being hidden, so
		// a button disabled earlier is usable again the next time it shows.
		nextButton.isEnabled = true;

		if (state) {
			nextBtnContainer.SetActive(true);
		}
		else {
			nextBtnContainer.SetActive(false);
		}
	}

	public void SetNextBtnSoundPitch(float pitch) {
		nextBtnSound.pitch = pitch;
	}

	public void ShowCashDisplay(bool state) {
		if (state) {
			currencyDisplay.Open();
		}
		else {
			// Hides the display with the transition flag set.
			currencyDisplay.Close(true);
		}
	}

	public void ShowFacebookDisbaledPopup() {
		facebookDisabledPopup.SetActive(true);
	}

	public void OnFaceBookDisabledPopupClose() {
		facebookDisabledPopup.SetActive(false);
	}
}
