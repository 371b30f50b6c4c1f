/*
 * Quit-confirmation popup: yes closes the application, no deactivates the popup.
 */
using UnityEngine;

public class UIAndroidQuitPopup : MonoBehaviour {


	public void Open () {
		gameObject.SetActive(true);
	}
	
	public void Close () {
		gameObject.SetActive(false);
	}
	
	public void OnYesBtn () {	
		Application.Quit();
	}

	public void OnNoBtn () {
		Close();
	}
}
