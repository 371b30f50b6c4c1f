/*
 * Drives the tutorial as a numbered list of steps. Init fills in each step's text and OnComplete
 * callback; most callbacks start the next step, and some set up a tutorial race, the shop or a
 * menu. doStep shows a step only while the tutorial is active and only once per session, as an
 * avatar popup, a highlight popup or by showing an object. Steps 6 and 7 are only reached when
 * other code calls DoStep. CleanUpTutorialRounds hides the rounds in group 6 once the tutorial
 * ends.
 */
using System;

using UnityEngine;

public class Tutorial : MonoBehaviour
{
    // Singleton
    static Tutorial instance=null;
	
    /// <summary>
    /// Found by searching the scene on first access; Awake keeps the object alive across scene
    /// loads.
    /// </summary>
    public static Tutorial Instance 
    {
        get 
        {
            if(instance == null)
            {
                instance = FindObjectOfType(typeof(Tutorial)) as Tutorial;
            }
                    
            return instance;
        }
    }
	
	// values
	
	[System.Serializable]
	public class Step
	{
		/// <summary>
		/// Unity's serializer skips properties, so shown is not saved with the steps and starts
		/// false each session.
		/// </summary>
		public bool shown { get; set; }
		
		public enum Mode
		{
			avatarPopup,
			miniPopup,
			showSomeObject
		};
		
		public Mode mode;
		
		// mode based values
		public UIavatarController.Popup avatarPopup;
		public UIhighlightPopupController.Popup highlightPopup;
		
		public GameObject objectToShow;

        /// <summary>
        /// Assigned in Init and passed to the popup, which runs it when the step is completed.
        /// </summary>
        public Action OnComplete;
	}
	
	/// <summary>
	/// Init indexes steps 0 to 18, so this array needs at least 19 entries.
	/// </summary>
	public Step[] steps;


    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Must run before any step is shown; otherwise the popups lack their text and callbacks.
    /// </summary>
    public void Init()
    {
		Step step = steps[0];
		
		step.avatarPopup.text = "HEY CADET! YOU NEW? \n I'M SAM, RACE MANAGER WITH TEAM TALSAVIO. \n\n TAP TO CONTINUE";
		step.OnComplete = delegate() {
			doStep(1);
		};
		
		step = steps[1];
		
		step.avatarPopup.text = "HEAD ON DOWN TO THE TRACK. I WANT TO SEE IF YOU CAN DRIVE! \n\n TAP TO CONTINUE";
		step.OnComplete = delegate() {
            UImanager.Instance.startMenu.playButton.isEnabled = false;
			
			// Sets the first tutorial round and kart, then opens the race loading screen with the
			// start menu's play button disabled.
			GameManager.Instance.playerSettings.currentRound = RoundDatabase.Instance.roundGroups[6].rounds[0];
            ItemDatabase.Instance.kartGenerations[1].karts[14].Activate();

            UImanager.Instance.RaceLoadingScreen.Open(false, null);

		};
		
		step = steps[2];


        // Step 2 has no popup: its object is hidden here and shown again when doStep runs it in
        // showSomeObject mode.
        if (step.objectToShow != null) 
		{
            step.objectToShow.SetActive(false);			
		}

		
		step = steps[3];
		step.highlightPopup.text = "HOLD GAS PEDAL TO ACCELLERATE";
		step.OnComplete = delegate() {
            Step nextStep = steps[4];
            var controls = UImanager.Instance.settingsMenu.controlsState;

            // Step 4's brake popup is placed according to the control type. Touch points
            // right-down and uses one set of positions for each screen shape; any other control
            // type points left-down.
            if (controls == UISettingsMenu.inputType.touch)
			{
				nextStep.highlightPopup.mode = UIhighlightPopupController.Popup.Mode.rightDown;
				nextStep.highlightPopup.iPhoneWidePos = new Vector3(-81,-254,0);
				nextStep.highlightPopup.iPhonePos = new Vector3(-166,-311,0); 
				nextStep.highlightPopup.iPadPos = new Vector3(-180,-311,0); 
			}
			else
			{
				nextStep.highlightPopup.mode = UIhighlightPopupController.Popup.Mode.leftDown;
				nextStep.highlightPopup.iPhoneWidePos = new Vector3(-90,-361,0);
				nextStep.highlightPopup.iPhonePos = new Vector3(-90,-361,0); 
				nextStep.highlightPopup.iPadPos = new Vector3(-104,-340,0); 
			}
				
			doStep(4);
		};
		
		step = steps[4];
		step.highlightPopup.text = "BRAKE PEDAL TO SLOW DOWN";
		step.OnComplete = delegate() {
            var controls = UImanager.Instance.settingsMenu.controlsState;
            // Only touch controls continue to step 5, the steering arrows; with other control
            // types the chain stops after the brake step.
            if (controls == UISettingsMenu.inputType.touch)
            {
                doStep(5);
            }
		};
		
		step = steps[5];
		step.highlightPopup.text = "HOLD ARROWS TO STEER";
		
		step = steps[6];
		
		step.avatarPopup.text = "NOT BAD! NOW TRY RACING AGAINST OTHER DRIVERS! \n\n TAP TO CONTINUE";
		step.OnComplete = delegate() {
			GameManager.Instance.playerSettings.currentRound = RoundDatabase.Instance.roundGroups[6].rounds[1];
            ItemDatabase.Instance.kartGenerations[2].karts[11].Activate();

            UImanager.Instance.RaceLoadingScreen.Open(false, null);

		};
		
		step = steps[7];
		step.highlightPopup.text = "THIS RACE NEEDS 1ST PLACE TO GET THREE STARS!";
		
		step = steps[8];
		
		step.avatarPopup.text = "YOU'VE GOT SOME SKILLS! HEAD ON BACK TO THE SHOP. I'VE GOT SOMETHING FOR YOU! \n\n TAP TO CONTINUE";
		// Activates the starter kart between the two tutorial rounds and leaves the race, which
		// leads to the menu load that runs step 9.
		step.OnComplete = delegate() {
			// give the player a kart betwee the two rounds
            ItemDatabase.Instance.kartGenerations[0].karts[0].Activate();

            UImanager.Instance.LoadingScreen.DoRaceExit();
		};

        step = steps[9];

        step.avatarPopup.text = "HERE'S A FREE KART TO GET YOU STARTED. \n\n TAP TO CONTINUE";
        step.OnComplete = delegate() {
            UImanager.Instance.shopMenu.selectionPanel.SetupForTutorial();

            doStep(10);
        };

        step = steps[10];
        step.highlightPopup.text = "TAP FOR YOUR FREE KART!";
        step.OnComplete = delegate()
        {
            UImanager.Instance.shopMenu.Refresh();

            doStep(11);
        };

        step = steps[11];
        step.highlightPopup.text = "TAP TO CONTINUE";
        step.OnComplete = delegate()
        {
            UImanager.Instance.modeMenu.Open(UIModeMenu.State.singleplayer);
            UImanager.Instance.shopMenu.Close();

            doStep(12);
        };

        step = steps[12];
        step.avatarPopup.text = "IT'S A LONG WAY TO THE TOP CADET! WELCOME TO TEAM TALSAVIO AND THE WORLD KARTING CHAMPIONSHIP! \n\n TAP TO CONTINUE";
        step.OnComplete = delegate()
        {
            doStep(13);
        };

        step = steps[13];
        // Built from roundPrefix when Init runs; a prefix of "round" gives "TAP ROUND 1 TO ENTER
        // YOUR FIRST RACE!".
        step.highlightPopup.text = "TAP " + GameManager.Instance.roundPrefix.ToUpper() + " 1 TO ENTER YOUR FIRST RACE!";
        step.OnComplete = delegate()
        {
			UILevelMapNode node = UImanager.Instance.modeMenu.singleplayerMenu.levelMap.nodes[0];
			UImanager.Instance.modeMenu.singleplayerMenu.levelMap.OnRoundSelected (node);
		};

        step = steps[14];
        step.avatarPopup.text = "IF YOU HAVE TROUBLE WINNING TRY UPGRADING YOUR KART OR BUY SOME BOOSTERS. \n\n TAP TO CONTINUE";
        step.OnComplete = delegate()
        {
            doStep(15);
        };

        step = steps[15];
        step.avatarPopup.text = "HERE'S SOME GEMS, TRY BUYING SOME ENGINE-BLUEPRINT BOOSTERS. EACH ONE WILL MAKE YOU FASTER FOR ONE ROUND!";
        step.OnComplete = delegate()
        {
            doStep(16);
        };

        // Turns on booster slot 1 for the first round and sets the popup amount to booster 0's
        // price plus 6, so a price of 10 gives 16.
        RoundDatabase.Instance.roundGroups[0].rounds[0].boosters[1] = true;
        step.avatarPopup.amount = ItemDatabase.Instance.boosters[0].price + 6;

        step = steps[16];
        step.highlightPopup.text = "TAP TO BUY A BOOSTER";
        step.OnComplete = delegate()
        {
            UImanager.Instance.modeMenu.preRace.boosters.widgets[0].controller.OnClick();
        };

        step = steps[17];
        step.avatarPopup.text = "OKAY, LOOKS LIKE YOU'RE READY. \n\n GOOD LUCK, CADET!";
        step.OnComplete = delegate()
        {
            doStep(18);
        };

        step = steps[18];
        step.highlightPopup.text = "TAP TO RACE!";
        step.OnComplete = delegate()
        {
            // Ends the tutorial: clears the flag, hides the tutorial rounds and saves, all before
            // moving on to the race.
            GameManager.Instance.playerSettings.tutorialActive = false;
            CleanUpTutorialRounds();

            // save state
            GameManager.Instance.playerSettings.Save();
            UImanager.Instance.modeMenu.OnNextButton();
		};
    
    }
	
	public enum EVENTS
	{
		TUTORIAL_RACE_ACCELERATE = 2,
		TUTORIAL_RACE_8 = 7
	}

	/// <summary>
	/// The enum values are step indices: TUTORIAL_RACE_ACCELERATE shows step 2 and TUTORIAL_RACE_8
	/// shows step 7.
	/// </summary>
	public static bool DoStep(EVENTS e)
	{
		return DoStep((int)e);
	}

	public static bool DoStep(int Id)
	{
		return (Instance.doStep(Id));
	}
	
	public static bool active
	{
		get { return (GameManager.Instance.playerSettings.tutorialActive); }
	}
	
	// handler
    public bool doStep(int Id)
	{
        // The array is indexed before the active check, so an out-of-range Id throws even when the
        // tutorial is off.
        Step step = steps[Id];
		if (!active) return (false);
		
		// Returns false for a step already shown, so repeated triggers show each step only once.
		if (step.shown) return (false);
		step.shown = true;
		
		switch (step.mode)
		{
		case Step.Mode.avatarPopup:
			avatar.ShowPopup(step.avatarPopup, step.OnComplete);
			break;
		case Step.Mode.miniPopup:
			highlight.ShowPopup(step.highlightPopup, step.OnComplete);
			break;
		// This mode only shows the object and never calls OnComplete.
		case Step.Mode.showSomeObject:
			if (step.objectToShow != null) 
			{
				step.objectToShow.SetActive(true);				
			}
			break;
		}

		return (true);
	}

	private UIavatarController avatar
	{
		get { return (UImanager.Instance.popups.avatarController); }
	}

	
	private UIhighlightPopupController highlight
	{
		get { return (UImanager.Instance.popups.highlightPopup); }
	}
	
	private UISettingsMenu.inputType controls
	{
		get { return (UImanager.Instance.settingsMenu.controlsState); }
	}
	
	/// <summary>
	/// Sets every round in group 6 to hidden through GetRoundData, so roundData must already cover
	/// those rounds; GameManager.Awake calls this after sizing the list.
	/// </summary>
	public void CleanUpTutorialRounds()
	{
        // after tutorial, don't wait, clean up the tutorial rounds
        var rounds = RoundDatabase.Instance.roundGroups[6].rounds;
        foreach (var round in rounds)
		{
            var saveData = GameManager.Instance.GetRoundData(round);
			saveData.state = RoundDatabase.Round.State.hidden;
		}
	}
}
