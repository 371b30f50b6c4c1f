/*
 * Switches the single-player menu between full-screen and half-screen layouts, and opens the level
 * map with both the new and the previous state.
 */
using UnityEngine;

public class UISingleplayerMenu : UIsingletonAccess {
	public enum State { nullState = -1, fullscreen, halfScreen, minimised}
	
	public State state;
	public UIModeMenu modeMenu;
	public GameObject halfScreenGroup;
	public GameObject fullScreenGroup;
	
	public UILevelMapController levelMap;
	public GameObject DebugMenu;
	public bool DebugMode;
	
	public void Init() {
		DebugMenu.SetActive(DebugMode);
		levelMap.Init();
	}
	
	
	public void Open(State newState) {
		gameObject.SetActive(true);
		
		switch (newState) {
		case State.nullState:
			Debug.Log("ignoring request to UISingleplayerMenu.SwitchTo() since it was undefined!");
			break;
		
		case State.fullscreen:
			halfScreenGroup.SetActive(false);
			fullScreenGroup.SetActive(true);
			// state still holds the previous value here, which is why it is assigned only after
			// the switch.
			levelMap.Open(newState, state);
			break;
		
		case State.halfScreen:
			halfScreenGroup.SetActive(true);
			fullScreenGroup.SetActive(false);
			levelMap.Open(newState, state);
			break;
		
		case State.minimised:
			break;
		}
		
		// Recorded for every value, including nullState and minimised, even though they change no
		// layout.
		state = newState;
	}
	
	public void Close() {
		gameObject.SetActive(false);
		levelMap.Close();
	}
	
	
	public void OnSinglePlayerBtnTap() {
		modeMenu.ChangeStateTo(UIModeMenu.State.singleplayer);
	}
}
