/*
 * Shows a tap-to-dismiss hint bubble that points at a UI item. ShowPopup pauses a running race,
 * activates the arrow container for the chosen mode and places the bubble using a per-screen-type
 * position. Tapping closes the bubble, unpauses the race if it was paused, and then runs the
 * stored completion action once.
 */
using System;
using UnityEngine;

public class UIhighlightPopupController : MonoBehaviour {
	public Transform bubble;
	/// <summary>
	/// Indexed by the Mode enum value, from leftUp = 0 to rightDown = 3, so it needs four
	/// containers in that order.
	/// </summary>
	public GameObject[] modesContainers;
	public UILabel messageLabel;
	[Serializable]
	public class Popup {
		public enum Mode {
			leftUp,
			leftDown,
			rightUp,
			rightDown,
		}
		public Mode mode;
		public string text { get; set; }
		public GameObject highlightedItem;
		public Vector3 iPhoneWidePos;
		public Vector3 iPhonePos;
		public Vector3 iPadPos;
	}

	private Action cachedOnComplete;

	public void ShowPopup(Popup data, Action onComplete) {
		if (RaceManager.Instance.currentState == "Racing" ||
			RaceManager.Instance.currentState == "StartingGrid") {
			RaceManager.Instance.Pause();
		}
		cachedOnComplete = onComplete;
		
		// Every container is hidden first so that exactly one arrow layout is visible.
		foreach (var modesContainer in modesContainers) {
			modesContainer.SetActive(false);
		}
		modesContainers[(int)data.mode].SetActive(true);

		messageLabel.text = data.text;

		// Screen types not listed here leave the bubble at the origin.
		Vector3 pos = Vector3.zero;
		switch (Device.screenType) {
		case ScreenType.iphoneWide:
			pos = data.iPhoneWidePos;
			break;
		case ScreenType.iphone:
			pos = data.iPhonePos;
			break;
		case ScreenType.ipad:
			pos = data.iPadPos;
			break;
		}
		bubble.localPosition = pos;

		gameObject.SetActive(true);
	}

	public void Close() {
		if (RaceManager.Instance.currentState == "PausedRace" ||
			RaceManager.Instance.currentState == "PausedStartingGrid") {
			RaceManager.Instance.Unpause();
		}
		gameObject.SetActive(false);
	}

	public void OnTap() {
		Close();
		// The action is copied and cleared before it runs. A callback that opens a new hint
		// therefore keeps its own stored action.
		var callback = cachedOnComplete;
		cachedOnComplete = null;
		if (callback != null) {
			callback();
		}
	}
}
