/*
 * Runs the mode-selection screen across its states: a dual view with singleplayer and multiplayer
 * halves, either menu full-screen, post-race variants and the pre-race popup. ChangeStateTo lays
 * out the submenus and shared UI for each state, and the Next, Back and Shop handlers move between
 * states according to the current one. Open subscribes OnNextButton to UI.OnNextButton and Close
 * unsubscribes it, so each Open needs a matching Close. Starting a race goes through TryStartRace,
 * which handles the tutorial and avatar popup, then StartRace, which spends a life or opens the
 * lives popup.
 */
using UnityEngine;

public class UIModeMenu : UImenu {
	public UIModeMenu.State state;
	public UIMultiplayerMenu multiplayerMenu;
	public UISingleplayerMenu singleplayerMenu;
	public UIPreRacePopup preRace;
	
	public enum State{
		/// <summary>
		/// Explicit values fix each state's number, with nullState as -1.
		/// </summary>
		nullState = -1,
		dualview = 0,
		singleplayer = 1,
		singleplayerPostRace = 2,
		multiplayer = 3,
		multiplayerPostRace = 4,
		preRacePopup = 5
	}
	
	/// <summary>
	/// The submenus and pre-race popup are initialised before the base menu.
	/// </summary>
	public override void Init(){
		singleplayerMenu.Init ();
		multiplayerMenu.Init ();
		preRace.Init ();
		
		base.Init ();
	}
	public void Open(State newState){
		if(Tutorial.active){
			Tutorial.DoStep(12);
		}
		GameManager.Instance.TryPlayMusic("craziness loop 8");
		UI.state = thisMenu;
		// Calling Open twice without a Close subscribes the handler twice, so one press would run
		// it twice.
		UI.OnNextButton += OnNextButton;
		ChangeStateTo (newState);
		UI.common.SetNextBtnSoundPitch (1.4f);
		base.Open ();
	}
	
	public override void Close (bool transition){
		UI.OnNextButton -= OnNextButton;
		base.Close (transition);
	}
	
	public void ChangeStateTo(State newState)
	{
		// state is stored even for nullState, so Next and Back then match no case.
		state = newState;
		
		string btnText = string.Empty;
		
		switch (newState) {
		// nullState only logs. The back button is still shown, with an empty label.
		case State.nullState:
			Debug.Log("ignoring request to modeMenu.SwitchTo() since it was undefined!");
			break;
		case State.dualview:
			this.multiplayerMenu.Open (UIMultiplayerMenu.State.halfScreen);
			this.singleplayerMenu.Open (UISingleplayerMenu.State.halfScreen);

			UI.common.ShowNextBtn(false);
			UI.common.ShowCashDisplay(false);
			UI.common.driverLives.Close();
			UI.common.socialSidebar.CloseInstantly();


			btnText = "BACK";
			break;
		case State.singleplayer:
			multiplayerMenu.Open(UIMultiplayerMenu.State.minimised);
			singleplayerMenu.Open(UISingleplayerMenu.State.fullscreen);

			UI.common.ShowNextBtn(false);
			UI.common.ShowCashDisplay(true);
			UI.common.driverLives.Open(false);

		
			btnText = "BACK";

			UI.common.socialSidebar.OpenRankings();
			UI.common.socialSidebar.OpenSocialButtons(0.5f);
			break;
		case State.multiplayer:
			multiplayerMenu.Open(UIMultiplayerMenu.State.fullscreen);
			singleplayerMenu.Close();

			UI.common.ShowNextBtn(false);
			UI.common.ShowCashDisplay(true);
			UI.common.driverLives.Close();

			UI.common.socialSidebar.CloseInstantly();
			
			btnText = "BACK";
			break;
		case State.singleplayerPostRace:
			multiplayerMenu.Open(UIMultiplayerMenu.State.minimised);
			singleplayerMenu.Open(UISingleplayerMenu.State.fullscreen);

			UI.common.ShowNextBtn(false);
			UI.common.ShowCashDisplay(true);
			UI.common.driverLives.Open(false);
			
			
			btnText = "BACK";
			break;
		case State.multiplayerPostRace:
			multiplayerMenu.Open(UIMultiplayerMenu.State.fullscreen);
			singleplayerMenu.Close();

			UI.common.ShowNextBtn(false);
			UI.common.ShowCashDisplay(true);
			UI.common.driverLives.Close();

			UI.common.socialSidebar.CloseInstantly();
			
			btnText = "BACK";
			break;
		case State.preRacePopup:
			// Only a half-screen singleplayer menu is expanded. The multiplayer menu is left as it
			// was.
			if(singleplayerMenu.state == UISingleplayerMenu.State.halfScreen){
				singleplayerMenu.Open(UISingleplayerMenu.State.fullscreen);
			}
			preRace.Open();

			UI.common.ShowNextBtn(true);
			UI.common.ShowCashDisplay(true);

			btnText = "BACK";
			break;
		}
		// Every other state sets the label to "BACK", and the back button is shown afterwards in
		// every case.
		UI.common.SetBackBtnText(btnText);
		UI.common.ShowBackBtn(true);
	}
	
	public void OnFindRaceBtn(){
		ChangeStateTo(State.multiplayer);
	}
	
	public override void OnNextButton(){
		// Only dualview and preRacePopup act on Next. The other listed states just log.
		switch(this.state){
		case State.dualview:
			ChangeStateTo(State.singleplayer);
			break;
		case State.singleplayer:
			Debug.Log("Next-button pressed during unexpected state");
			break;
		case State.multiplayer:
			Debug.Log("Next-button pressed during unexpected state");
			break;
		case State.singleplayerPostRace:
			Debug.Log("Next-button pressed during unexpected state");
			break;
		case State.multiplayerPostRace:
			Debug.Log("Next-button pressed during unexpected state");
			break;
		case State.preRacePopup:
			TryStartRace();
			break;
		}
	}

	private void TryStartRace(){
		//tutorial
		if(Tutorial.active)
		{
			//Are we starting the first race of the tutorial?
			bool isFirstTutorialRace = 
				game.playerSettings.currentRound == RoundDatabase.Instance.roundGroups[0].rounds[0];
			
			if(isFirstTutorialRace && Tutorial.DoStep(14)){
				//tutorial took over and will start the race
				return;
			}
		}

		//check if we need to show avatar popup
		bool showAvatarInfo = false;
		RoundDatabase.Round round = game.playerSettings.currentRound;
		RoundDatabase.Round.RaceAvatarMode avatarRule = round.avatarPopups;
		// The pre-race avatar popup appears only when the round's rule is both or preRace and that
		// info has not been shown. The race then starts from the popup's callback.
		if(avatarRule == RoundDatabase.Round.RaceAvatarMode.both || avatarRule == RoundDatabase.Round.RaceAvatarMode.preRace){
			if(!round.avatarInfoPreRace.shown){
				showAvatarInfo = true;
			}
		}
		
		if(showAvatarInfo){
			UI.popups.avatarController.ShowPopup(round.avatarInfoPreRace,()=>
			                                     {
				StartRace();
			});
		}else{
			StartRace();
		}
	}
	
	private void StartRace(){
		var playerDriver = game.playerSettings.Driver;
	
		// A life must be spent to race. On success the next button is disabled to block repeat
		// starts, otherwise the lives popup opens for the driver.
		if( playerDriver.UseLife() == true) {
			UI.common.nextButton.isEnabled = false;
			UI.RaceLoadingScreen.Open(false, null);
		} else {
			UI.popups.LivesPopup.Open(playerDriver);
		}
	}
	public void OnBackButton(){
		
		switch(this.state){
		case State.preRacePopup:
			// During the tutorial, Back from the pre-race popup starts the race instead of leaving
			// it.
			if(Tutorial.active){
				TryStartRace();
			}else{
				ChangeStateTo(State.singleplayer);
				preRace.Close();
			}
			break;
		case State.dualview:
			ExitMapToMain();
			break;
		case State.singleplayer: 
		case State.singleplayerPostRace:
			ChangeStateTo(State.dualview);
			break;
		case State.multiplayer:
		case State.multiplayerPostRace:
			// The multiplayer menu is closed before dualview reopens it at half-screen.
			multiplayerMenu.Close();
			ChangeStateTo(State.dualview);
			break;
		}
	}

	public void OnShopButton(){
		switch(this.state){
		// Leaving for the shop from a multiplayer state closes that menu first.
		case State.multiplayer:
		case State.multiplayerPostRace:
			multiplayerMenu.Close();
			break;
		}
		ExitMapToShop();
	}

	/// <summary>
	/// The target menu opens before this one closes with its transition, and rankings are closed
	/// afterwards.
	/// </summary>
	public void ExitMapToShop(){
		UI.OpenMenu(UImanager.State.shop);
		Close(true);
		
		UI.common.socialSidebar.CloseRankings();
	}
	
	public void ExitMapToMain(){
		UI.OpenMenu(UImanager.State.startMenu);
		Close(true);
		
		UI.common.socialSidebar.CloseRankings();
	}
}
