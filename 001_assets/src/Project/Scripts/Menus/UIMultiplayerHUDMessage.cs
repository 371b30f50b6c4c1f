/*
 * Shows a HUD text message, uppercased unless turned off, and hides it once its timeout has
 * counted down in Update.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class UIMultiplayerHUDMessage : MonoBehaviour 
{
	public UILabel label;
	private float currentMessageTimeout;
	public bool uppercaseOnly = true;

	void Update () 
	{
		// A timeout of zero or less never counts down, so such a message stays until hidden.
		if( currentMessageTimeout > 0 ) {
			currentMessageTimeout -= Time.deltaTime;
			if( currentMessageTimeout <= 0f ) {
				Hide();	
			}
		}
	}

	public void ShowMessage(string message, float timeout)
	{
		if (uppercaseOnly) {
			message = message.ToUpper();
		}

		// Repeating the current text only resets the timeout. Hide clears the label, so the same
		// text shows again after hiding.
		if( message != label.text ) {
			label.text = message;
			Show();	
		}
		
		currentMessageTimeout = timeout;
	}

	public void Hide()
	{
		label.text = string.Empty;
		NGUITools.SetActive(this.gameObject, false);
		
	}

	public void Show()
	{
		NGUITools.SetActive(this.gameObject, true);
	}

	public void SetVisible(bool visible)
	{
		if (visible) {
			Show ();
		} else {
			Hide ();		
		}
	}
}
