/*
 * Base class for full-screen menus. On Open it sets up the shared next button, cash display and
 * driver lives according to three per-menu settings, and records itself as the manager's current
 * state. With the next button enabled, Open subscribes OnNextButton to the manager's event and
 * Close unsubscribes it. OnNextButton opens nextMenu and then closes this menu with a transition.
 */
using UnityEngine;

public class UImenu : UItransition {
	/// <summary>
	/// For each shared element, enabled shows it, disabled hides it, and selfManaged leaves it for
	/// the subclass to handle.
	/// </summary>
	public enum componentState {
		enabled,
		disabled,
		selfManaged
	}

	public UImanager.State thisMenu;
	public UImanager.State nextMenu;
	public componentState nextButton;
	public componentState cashDisplay;
	public componentState driverLives;
	public string backBtnText;

	public override void Init() {
		base.Init();
	}

	public override void Open() {
		switch (nextButton) {
		case componentState.enabled:
			UI.common.ShowNextBtn(true);
			UI.OnNextButton += OnNextButton;
			break;
		case componentState.disabled:
			UI.common.ShowNextBtn(false);
			break;
		case componentState.selfManaged:
			// do nothing
			break;
		}

		switch (cashDisplay) {
		case componentState.enabled:
			UI.common.ShowCashDisplay(true);
			break;
		case componentState.disabled:
			UI.common.ShowCashDisplay(false);
			break;
		case componentState.selfManaged:
			// do nothing
			break;
		}

		switch (driverLives) {
		case componentState.enabled:
			UI.common.driverLives.Open(false);
			break;
		case componentState.disabled:
			UI.common.driverLives.Close();
			break;
		case componentState.selfManaged:
			// do nothing
			break;
		}

		// The state is recorded before the base transition opens the menu.
		UI.state = thisMenu;
		base.Open();
	}

	public override void Close(bool transition) {
		// This unsubscribes only under the same condition that Open used to subscribe, so the
		// handler is added and removed in pairs.
		if (nextButton == componentState.enabled) {
			UI.OnNextButton -= OnNextButton;
		}
		base.Close(transition);
	}

	public virtual void OnNextButton() {
		UI.OpenMenu(nextMenu);
		Close(true);
	}
}
