/*
 * Settings menu: Refresh rebuilds every label from the current state, and each button changes one
 * setting and then calls Refresh. Sound is stored in GameManager.AudioEnabled, and music and game
 * services in player settings. Control type, cloud saving and steering sensitivity are plain
 * properties on this menu; UIRacingHUD.RefreshControls reads the control type. Closing saves
 * player settings after the base close.
 */
using UnityEngine;


public class UISettingsMenu : UItransition
{
	public enum inputType
	{
		tilt,
		touch
	}
	
	public float steeringSensitivityMax;
	public float steeringSensitivityMin;
	public UILabel soundLabel;
	public UILabel musicLabel;
	public UILabel controlsLabel;
	public UILabel gameCenterLabel;
	public UILabel cloudSavingLabel;
	public UILabel lastSaveLabel;
	public UILabel steeringSensitivityLabel;
	public GameObject cheatMenu;										// UI Cheat menu
	const string GAME_CENTER_TEXT = "GAME CENTER";
	const string PLAY_GAME_SERVICES_TEXT = "PLAY GAME SERVICES";
    
	public bool soundState
	{
		get
		{
			return GameManager.Instance.AudioEnabled;
		}
		set
		{
			GameManager.Instance.AudioEnabled = value;
		}
	}
	
	/// <summary>
	/// Its int value selects the HUD control set, with tilt as 0 and touch as 1.
	/// </summary>
	public inputType controlsState { get; set; }
	public bool cloudSavingState { get; set; }
	/// <summary>
	/// Stored as a fraction and shown as a percentage: 0.75 displays as "75%".
	/// </summary>
	public float steeringSensitivity { get; set; }
	
	
	public override void Open()
	{
		Refresh();
		base.Open();
	}
	
	public override void Close(bool transition)
	{
		// Player settings are saved after the base class closes the menu.
		base.Close(transition);
		//save prefs
		game.playerSettings.Save();
	}
	
	
	public void Refresh()
	{
		//sound
		if (soundState)
			soundLabel.text = "SOUND ON";
		else
			soundLabel.text = "SOUND OFF";
		
		//music
		if (GameManager.Instance.playerSettings.musicState)
			musicLabel.text = "MUSIC ON";
		else
			musicLabel.text = "MUSIC OFF";
		
		//controls
		switch(controlsState)
		{
			case inputType.tilt:
				controlsLabel.text = "TILT CONTROLS";
				break;
			case inputType.touch:
				controlsLabel.text = "TOUCH CONTROLS";
				break;
		}
		
		//game center
		string s = GameManager.Instance.playerSettings.gameServicesState ? " ON" : " OFF"; // or game api
		// The label always uses the Play Game Services text, for example "PLAY GAME SERVICES ON".
		s = PLAY_GAME_SERVICES_TEXT + s;
		gameCenterLabel.text = s;
		
		
		//cloud saving
		if (cloudSavingState)
		{
			cloudSavingLabel.text = "CLOUD SAVING ON";
			lastSaveLabel.text = "LAST SAVE: device name at date";
		}
		else
		{
			cloudSavingLabel.text = "CLOUD SAVING OFF";
			lastSaveLabel.text = "";
		}
		
		//sensitivity
		steeringSensitivityLabel.text = (steeringSensitivity * 100).ToString("0") + "%";
	}


	#region Button Responders

    public void OnCloseBtn()
    {
        this.Close(true);
    }
	
	
	public void OnSoundBtn()
	{
		soundState = !soundState;
		Refresh();
	}
	
	/// <summary>
	/// Toggles the stored music flag, then asks GameManager to try playing the named loop.
	/// </summary>
	public void OnMusicBtn()
	{
		GameManager.Instance.playerSettings.musicState = !GameManager.Instance.playerSettings.musicState;
        GameManager.Instance.TryPlayMusic("craziness loop 10");
		Refresh();
	}
	
	public void OnControlsBtn()
	{
		controlsState = controlsState.Next();
		Refresh();
	}
	
	/// <summary>
	/// Turning services on also logs in, and the start menu's services button is shown only while
	/// the setting is on.
	/// </summary>
	public void OnGameCenterBtn()
	{
		// Change state
		GameManager.Instance.playerSettings.gameServicesState = !GameManager.Instance.playerSettings.gameServicesState;

		// Login if true
		if( GameManager.Instance.playerSettings.gameServicesState )
			GameServices.Login();

		// Show the btn if true
		UImanager.Instance.startMenu.gameServicesBtn.gameObject.SetActive(GameManager.Instance.playerSettings.gameServicesState);

		Refresh();
	}

	public void OnRestorePurchasesBtn()
	{
		PurchaseManager.RestoreCompletedPurchases();
	}
	
	public void OnCloudSavingBtn()
	{
		cloudSavingState = !cloudSavingState;
		Refresh();
	}
	
	public void OnsteeringSensitivityPlusBtn()
	{
		steeringSensitivity += 0.01f;
		// The min and max fields are in percent units and are scaled by 0.01. With min 50 and max
		// 150, each press moves the value one point (0.01) within 0.5 to 1.5.
		steeringSensitivity = Mathf.Clamp(steeringSensitivity, steeringSensitivityMin*.01f, steeringSensitivityMax*.01f);
		Refresh();
	}
	
	public void OnsteeringSensitivityMinusBtn()
	{
		steeringSensitivity -= 0.01f;
		steeringSensitivity = Mathf.Clamp(steeringSensitivity, steeringSensitivityMin*.01f, steeringSensitivityMax*.01f);
		Refresh();
	}


	// Cheat Buttons
	public void OnCheatBtn_unlockAllRounds()
	{
		// Unlock all rounds
		for (int i = 0; i < 6; i++)
		{
			// Only round groups 0 to 5 are unlocked. Each of their rounds is set to unlocked
			// through GameManager's per-round data.
			foreach (RoundDatabase.Round r in RoundDatabase.Instance.roundGroups[i].rounds)
			{
				GameManager.Instance.GetRoundData(r).state = RoundDatabase.Round.State.unlocked;
			}
		}
	}

	public void OnCheatBtn_deletePrefs()
	{
		// Removes every PlayerPrefs key stored for the app.
		PlayerPrefs.DeleteAll();
	}

	#endregion
}
