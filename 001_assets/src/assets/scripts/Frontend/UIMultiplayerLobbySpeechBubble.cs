/*
 * Shows a message in the child label for two seconds; cancelling the pending Hide first gives each
 * new message its full two seconds.
 */
using UnityEngine;

public class UIMultiplayerLobbySpeechBubble : MonoBehaviour {

	public void ShowMessage(string message) {
		gameObject.SetActive(true);
		gameObject.GetComponentInChildren<UILabel>().text = message;
		CancelInvoke("Hide");
		Invoke("Hide", 2.0f);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}
	
}
