/*
 * Controls the local player's emote menu and its child emote buttons. Show records where the local
 * driver stands in the line-up and resets the buttons to hidden but enabled. OnEmote uses that
 * place to choose an emote name and a random speech line and passes both to the menu; a send the
 * menu accepts hides and disables the options until EnableOptions runs. OptionsEnabled is applied
 * to buttons as they are shown, while Enable and DisableOptions only touch buttons that are
 * showing.
 */
using UnityEngine;

public class UIMultiplayerLobbyEmoteMenu : MonoBehaviour {

	public	UIMultiplayerMenu menu;
	
	public enum PlayerLocation {
		Centre,
		Left,
		Right
	}
	
	PlayerLocation location;
	
	public bool Hidden { get; private set; }	
	public bool OptionsShown { get; private set; }
	public bool OptionsEnabled { get; set; }
	
	public void OnEmote(string[] emoteNames, string[] emoteSpeechMessages) {
		string emoteName = string.Empty;
		string emoteMessage = string.Empty;
		
		if (emoteNames.Length > 0)
			emoteName = emoteNames[Mathf.Min((int)location, emoteNames.Length-1)];
		if (emoteSpeechMessages.Length > 0)
			emoteMessage = emoteSpeechMessages[Random.Range(0, emoteSpeechMessages.Length)];
		
		if (menu.OnLocalEmote(emoteName, emoteMessage)) {
			HideOptions();
			OptionsEnabled = false;
		}

	}
		
	public void Hide() {
			Hidden = true;
			HideOptions();
			this.gameObject.SetActive(false);
		}
	
	public void Show(int driverIndex, int numDrivers) {
		
		Debug.Log("Showing Emote Menu. Driver Index=" + driverIndex + ", numDrivers=" + numDrivers);
		
		// Checked before the last-index test, so a lone driver is Left; with four drivers, 0 is
		// Left, 3 is Right, and 1 and 2 are Centre.
		if (driverIndex == 0) {
			location = PlayerLocation.Left;
		}
		else if (driverIndex == numDrivers-1) {
			location = PlayerLocation.Right;
		}
		else {
			location = PlayerLocation.Centre;
		}
		
		Hidden = false;
		this.gameObject.SetActive(true);
		HideOptions();
		OptionsEnabled = true;
	}
	
	public void ShowOptions() {
		OptionsShown = true;
		
		// Passing true includes inactive children, so hidden buttons are found too.
		UIEmoteButton[] emoteButtons = GetComponentsInChildren<UIEmoteButton>(true);
		
		foreach (UIEmoteButton button in emoteButtons) {
			button.Show();
			button.GetComponent<UIButton>().isEnabled = OptionsEnabled;
		}
	}
	
	public void HideOptions()
	{
		OptionsShown = false;
		
		UIEmoteButton[] emoteButtons = GetComponentsInChildren<UIEmoteButton>(true);
		
		foreach (UIEmoteButton button in emoteButtons) {
			button.Hide();
		}
	}
	
	public void EnableOptions() {
		OptionsEnabled = true;
		
		if (OptionsShown) {
			// Covers every UIButton under the menu, not only those on emote buttons.
			UIButton[] emoteButtons = GetComponentsInChildren<UIButton>(true);
			
			foreach (UIButton button in emoteButtons) {
				button.isEnabled = true;
			}
		}
	}
	
	public void DisableOptions() {
		OptionsEnabled = false;
	
		if (OptionsShown) {
			UIButton[] emoteButtons = GetComponentsInChildren<UIButton>(true);
			
			foreach (UIButton button in emoteButtons) {
				button.isEnabled = false;
			}
		}
	}
}
