using UnityEngine;

/// <summary>
/// Helper component to attach to each emote button on the UI.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class UIEmoteButton : MonoBehaviour 
{
	[Tooltip("Emote animation names:\n  0=Centre\n  1=Left\n  2=Right")]
	public string[] emoteNames;		// names of the possible emote animations

	[Tooltip("Emote speech messages, these are chosen at random")]
	public string[] emoteSpeechMessages;
	
	void Awake()
	{
		// setup the button click event handler
		UIButton button = this.GetComponent<UIButton>();
		// Inspector-assigned handlers are dropped; clicks reach OnClick through NGUI's OnClick
		// message.
		button.onClick.Clear();
	}

	// public callback for the UI button click
	public void OnClick()
	{
		// Looked up on each click; needs an ancestor UIMultiplayerLobbyEmoteMenu.
		UIMultiplayerLobbyEmoteMenu emoteMenu = this.GetComponentInParent<UIMultiplayerLobbyEmoteMenu>();
		emoteMenu.OnEmote(emoteNames, emoteSpeechMessages);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
	}

}
