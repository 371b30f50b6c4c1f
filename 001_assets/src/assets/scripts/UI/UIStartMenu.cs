/*
 * Start menu screen that a UImenu subclass drives. Open sets up the shared chrome, starts the menu
 * music and opens an optional background object before the base UImenu open logic runs. The play
 * and shop buttons give the tutorial the first chance to consume the tap. Escape opens a quit
 * popup.
 */
using UnityEngine;

public class UIStartMenu : UImenu {
	public UIButton playButton;
	public UIButton gameServicesBtn;
	public Sprite GPGS_sprite;
	public Sprite GC_sprite;

	private UIstartMenuBackground background;
	/// <summary>
	/// Looked up lazily with FindObjectOfType and cached, because the scene may hold no background.
	/// Every use is null-checked for that reason.
	/// </summary>
	private UIstartMenuBackground Background {
		get {
			if (background == null) {
				background = GameObject.FindObjectOfType<UIstartMenuBackground>();
			}
			return background;
		}
	}

	private void Awake() {
		gameServicesBtn.normalSprite2D = GPGS_sprite;
	}

	public override void Open() {
		// The game services button is only visible when the player settings report the services as
		// available.
		bool gamingServicesAvailable = GameManager.Instance.playerSettings.gameServicesState;
		gameServicesBtn.gameObject.SetActive(gamingServicesAvailable);

		GameManager.Instance.TryPlayMusic("craziness loop 10");
		playButton.isEnabled = true;

		UI.common.ShowBackBtn(false);
		UI.common.socialSidebar.CloseInstantly();

		// The object is activated before the background and base.Open run.
		gameObject.SetActive(true);
		if (Background != null) {
			Background.Open();
		}
		base.Open();
	}

	public override void Close(bool transition) {
		if (Background != null) {
			Background.Close();
		}
		base.Close(transition);
	}

	private void Update () {
		// Escape asks to quit only when no popup is open and the settings menu is not showing, so
		// that those screens keep the key.
		if (Input.GetKeyDown(KeyCode.Escape) &&
			!UImanager.Instance.popups.IsAnyOpen() &&
			!UImanager.Instance.settingsMenu.gameObject.activeInHierarchy) {
			UImanager.Instance.popups.quitPopup.Open();
		}
	}

	public void OnWebsiteBtn() {
		UImanager.Instance.popups.openElviDexWebsite.Open();
	}

	public void OnPlayBtn() {
		Debug.Log("UIStartMenu.OnPlayBtn()");
		// When Tutorial.DoStep(0) returns true, the tutorial has taken over and the menu neither
		// navigates nor closes.
		if (Tutorial.DoStep(0)) return;
		UI.OpenMenu(nextMenu);
		Close(true);
	}

	public void OnShopBtn() {
		Debug.Log("UIStartMenu.OnShopBtn()");
		if (Tutorial.DoStep(0)) return;
		UI.shopMenu.Open();
		Close(true);
	}

	public void OnFacebookBtn () {
		UI.popups.openFacebookPage.Open();
	}

	public void OnSettingsBtn () {
		UI.settingsMenu.Open();
	}

	public void OnGameCenterBtn () {
		GameServices.ShowNativePopup();
	}

	public void OnInfoBtn () {
		UI.popups.infoPopup.Open();
	}
}
