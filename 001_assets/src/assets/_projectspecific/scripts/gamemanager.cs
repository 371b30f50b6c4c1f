/*
 * Boots the game once, keeps that one object alive across scene loads, and moves play between the
 * menu scene and the race scene. Awake starts the services and loads playerSettings. On first run
 * it writes the default save: starter driver and kart, one round save slot per round, and starting
 * lives per driver. On later runs it instead pads those saved lists to match the current
 * databases, then loads the menu scene. StartRace and StartRaceMultiplayer set up RaceManager and
 * load the race scene. ExitRace sets the postRace flags, which OnLevelWasLoaded reads on the next
 * menu load to pick a menu and then clears. Round saves are found by overallRoundNumber minus one
 * and driver lives by list position, so both saved lists must stay in database order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameManager : MonoBehaviour
{
	private const string MENU_SCENE_NAME = "Menus";
	
	// Singleton implementation
	private static GameManager instance=null;
	
    /// <summary>
    /// The first access searches the scene for a GameManager and marks it DontDestroyOnLoad so it
    /// outlives Application.LoadLevel; if no GameManager is in the scene, this stays null and is
    /// searched for again on the next access.
    /// </summary>
    public static GameManager Instance 
	{
        get 
		{
            if(instance == null)
			{
                instance = FindObjectOfType(typeof(GameManager)) as GameManager;
				
				if (instance != null)
					GameObject.DontDestroyOnLoad(instance.gameObject);
			}
                    
            return instance;
        }
    }
	
	// Member variables
		
	public enum State
	{
		Undefined,
		Menu,
		SingleplayerRace,
		MultiplayerRace
	};

    /// <summary>
    /// Set from ItemDatabase.Instance in Awake and used by both save branches; it is null until
    /// Awake has run.
    /// </summary>
    private ItemDatabase database;

    // Public members
	
	public State state;
	/// <summary>
	/// Holds the persisted roundData and driverLives lists that GetRoundData and GetDriverLives
	/// index into; Awake loads it before anything reads those lists.
	/// </summary>
	public PlayerSettings playerSettings;
	
	[Range(0.1f,2f)]
	public float deviceInputSensitivity = 1.0f;
	
	public AnimationCurve deviceInputCurve;

    public string roundPrefix;
	
	// new track/round progression info
	public int maxRoundPlayable;

	/// <summary>
	/// Used only when the save is first created; drivers added to an existing save get their own
	/// maxRegenLives instead.
	/// </summary>
	public int firstPlayLivesPerDriver=15;
	public int buyLivesCost = 9;
	public int buyLivesAmount = 9;
	public int maxLivesPerDriver = 99;
	
	/// <summary>
	/// The setter snaps the listener volume at once; UpdateAudioFade only raises the volume while
	/// this is true.
	/// </summary>
	public bool AudioEnabled
	{
		get { return audioEnabled; }
		set { audioEnabled = value; AudioListener.volume = (audioEnabled ? 1.0f : 0.0f); }
	}
	// temporary variables for post-race interaction
	[NonSerialized]
	public bool postRaceSinglePlayer = false;
	/// <summary>
	/// These three flags pass the way a race ended across the scene load: ExitRace sets them and
	/// the menu branch of OnLevelWasLoaded consumes them and resets them.
	/// </summary>
	[NonSerialized]
	public bool postRaceMultiplayer = false;
	[NonSerialized]
	public bool postRaceTutorial = false;


    // member variables
	private bool audioEnabled=true;

	// Unity's base functions

    private void Awake()
    {
		PurchaseManager.Init ();

		GameServices.Init();

		// Seeds Unity's generator from the tick count so the random race number given on a fresh
		// install varies from run to run.
		UnityEngine.Random.seed = System.Environment.TickCount;

		VideoAds.Init ();

        // cache database for easy access
        database = ItemDatabase.Instance;

        // get frame rate at 60 fps (since we use fixed-time intervals this is our maximum frame rate)
        Application.targetFrameRate = 60;

		// determine hardware quality
		QualityManager.Init();

        // animation handler initialization
        Go.defaultUpdateType = GoUpdateType.TimeScaleIndependentUpdate;

		// initialize all player settings
		playerSettings.Load();

        // The stored flag decides between writing defaults and repairing an existing save.
        bool freshInstall = false;

        // Save point prevents game reset issue v112
        if (ObscuredPrefs.GetInt("firstRun_v101") == 0)
        {
            // The flag is written before the defaults below; if an exception stops the default
            // setup, the next launch takes the repair branch, which pads the lists but does not
            // redo the defaults.
            ObscuredPrefs.SetInt("firstRun_v101", 1);
            freshInstall = true;
        }

		if (freshInstall)
		{
			// game defaults
            playerSettings.tutorialActive = true;
            // Unity's integer Random.Range excludes its upper bound, so the starter driver gets a
            // number from 1 to 98.
            database.drivers[0].Purchased=true;
            database.drivers[0].raceNumber=UnityEngine.Random.Range(1,99);
			database.drivers[0].Activate();

            database.kartGenerations[0].karts[0].Purchased=true;
            database.kartGenerations[0].karts[0].Activate();

			// build round data object
			playerSettings.roundData = new List<RoundDatabase.Round.SaveData>();
            // GetRoundData looks entries up by overallRoundNumber - 1, so the list needs one slot
            // per round across all groups, added here in group order.
            foreach (RoundDatabase.RoundGroup roundGroup in RoundDatabase.Instance.roundGroups)
			{
				for (int i = 0; i < roundGroup.rounds.Count; i++)
				{
					playerSettings.roundData.Add(new RoundDatabase.Round.SaveData());
				}
			}
			 
			// init round data
			// lock all rounds of the first sub group that have no state yet
            RoundDatabase.Round firstRound = RoundDatabase.Instance.roundGroups[0].rounds[0];
            // This must run after the list above is filled, because GetRoundData indexes into it;
            // rounds in the first sub group that are still hidden become locked, and rounds in any
            // other state keep it.
            List<RoundDatabase.Round> firstSubGroupRounds = RoundDatabase.Instance.GetSubGroupRounds(firstRound);

            foreach (RoundDatabase.Round round in firstSubGroupRounds)
			{
				RoundDatabase.Round.SaveData roundData = Instance.GetRoundData(round);
				
				if (roundData.state == RoundDatabase.Round.State.hidden)
					roundData.state = RoundDatabase.Round.State.locked;
			}
			
			// first round is unlocked
			playerSettings.roundData[0].state = RoundDatabase.Round.State.unlocked;

            // One lives entry per driver, in the same order as ItemDatabase.drivers, because
            // GetDriverLives finds the entry by the driver's IndexOf position.
            int numDrivers = ItemDatabase.Instance.drivers.Count;

            // driver lives
            playerSettings.driverLives = new List<DriverLives>();
            for (int i = 0; i < numDrivers; i++ )
            {
                DriverData driver = ItemDatabase.Instance.drivers[i];
                DriverLives driverLives = new DriverLives()
                {
                    driverDataKey = driver.saveKey,
					numLives = firstPlayLivesPerDriver
                };

                playerSettings.driverLives.Add(driverLives);
            }

            // These settings-menu defaults need UImanager.Instance to exist already while Awake
            // runs.
            UImanager.Instance.settingsMenu.controlsState = UISettingsMenu.inputType.tilt; //Default Steering
            AudioEnabled = true;
			playerSettings.gameServicesState = true;
            playerSettings.musicState = true;
            UImanager.Instance.settingsMenu.cloudSavingState = true;
            UImanager.Instance.settingsMenu.steeringSensitivity = 1f;

            playerSettings.Save();
		}
		else
		{
			// update some elements of player data structure
			// these are fail-safe measures that check to see if there is
			// data stored in the places where we're about to expand the arrays
			// this covers the following cases:
			// - a new update adds elements to the save data
			// - recovery after a fail state where an exception was thrown before saving
			
			int existingSize = playerSettings.roundData.Count;
			// Only appends and never removes or reorders. For example, 20 saved entries and 24
			// rounds in the database gives 4 new SaveData objects at indices 20 to 23; if the
			// database has fewer rounds than the save, the extra entries stay.
			int totalRounds = 0;
            foreach (RoundDatabase.RoundGroup roundGroup in RoundDatabase.Instance.roundGroups)
			{
				totalRounds += roundGroup.rounds.Count;
			}
			for (int i = existingSize; i < totalRounds; i++)
			{
				playerSettings.roundData.Add(new RoundDatabase.Round.SaveData());
			}

            int currentNumDrivers = ItemDatabase.Instance.drivers.Count;
            int existingNumberOfDrivers = playerSettings.driverLives.Count;
            // Appends lives for drivers added since the save was written. For example, 5 saved
            // entries and 7 drivers adds entries for drivers 5 and 6, each starting at
            // maxRegenLives; this branch does not call Save itself.
            for (int i = existingNumberOfDrivers; i < currentNumDrivers; i++)
			{
				DriverData driver = database.drivers[i];
                DriverLives driverLives = new DriverLives()
                {
                    driverDataKey = driver.saveKey,
                    numLives = driver.maxRegenLives
                };
				
				playerSettings.driverLives.Add(driverLives);
			}
	
		}
		
        //Keep me logged on
        if (playerSettings.gameServicesState)
        {
            // Logs in only when the stored game-services setting is on.
            GameServices.Login();
        }

		// This runs after both branches, so the roundData it marks hidden is already big enough
		// for every round.
		Tutorial.Instance.CleanUpTutorialRounds ();

        // init lives state
        UpdateDriverLivesRegeneration();

		// run menu
		AudioListener.volume = 0.0f;	
		// Volume is zeroed before the menu loads so the scene starts silent and Update fades it
		// back in.
		Application.LoadLevel(MENU_SCENE_NAME);

		UImanager.Instance.Init ();
    }

    private void Update()
    {
        // Runs every frame so the volume fade moves at real frame time.
        UpdateAudioFade(Time.deltaTime);
    }
	
	// Public methods
	
	public void TryPlayMusic(string trackName)
	{
		// Music plays only when the player's music setting is on; otherwise the request is
		// dropped.
		if (playerSettings.musicState)
			AudioController.PlayMusic(trackName);
	}
	
	public RoundDatabase.Round.SaveData GetRoundData(RoundDatabase.Round round)
	{
		// overallRoundNumber counts from 1, so round 1 reads roundData[0].
		return GetRoundData(round.overallRoundNumber - 1);
	}

	public RoundDatabase.Round.SaveData GetRoundData(int roundIndex)
	{
		return playerSettings.roundData[roundIndex];
	}

	public DriverLives GetDriverLives(DriverData driverData)
	{
		// A driver missing from the database list gives -1 here, and indexing with it throws.
		int index = ItemDatabase.Instance.drivers.IndexOf(driverData);

        return playerSettings.driverLives[index];
	}

    // A nicer-looking transition between audio silence and full volume
    public static void UpdateAudioFade(float dt)
    {
		// A paused listener forces the volume to zero. Otherwise the volume rises by dt each frame
		// up to 1, so a fade from zero lasts about one second: at 60 fps, dt is about 0.0167 and
		// it takes about 60 frames.
		if (AudioListener.pause)
			AudioListener.volume = 0.0f;
		else if (AudioListener.volume < 1.0f && Instance.AudioEnabled)
        {
            AudioListener.volume += dt;
            if (AudioListener.volume > 1.0f)
                AudioListener.volume = 1.0f;
        }
    }

    /// <summary>
    /// Regaining focus is handled the same as resuming from pause, so notifications are cancelled;
    /// losing focus does nothing here.
    /// </summary>
    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {
            OnApplicationPause(false);
        }
    }

	/// <summary>
	/// Notifications are scheduled when the app is paused and cancelled when it resumes.
	/// </summary>
	private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            LocalNotifications.ScheduleAll();
        }
        else
        {
            LocalNotifications.CancelAll();
        }
	}

    void OnLevelWasLoaded(int sceneID)
    {
		AudioListener.volume = 0.0f;
		
		// Only the menu and race scenes get extra setup; any other scene only gets its volume
		// zeroed.
		switch (Application.loadedLevelName)
		{
		case MENU_SCENE_NAME:
			state = State.Menu;
            UICurrencyDisplay.ignoreChanges = false;
            UImanager.Instance.common.socialSidebar.Reload();
            UImanager.Instance.modeMenu.singleplayerMenu.levelMap.portraits.RefreshFriendPortraits();
            UImanager.Instance.common.currencyDisplay.Refresh();
            UImanager.Instance.common.currencyDisplay.ActivatePlusBtn(true);

            GameServices.Submit();
				
			// reduce some more quality settings in the menu
			QualitySettings.shadowDistance = 6;
			
			//clean up
			Resources.UnloadUnusedAssets();
		
			// The order sets the priority. A tutorial singleplayer exit has both
			// postRaceSinglePlayer and postRaceTutorial set, so it opens the kart shop and
			// tutorial step 9 instead of the singleplayer results menu.
			if (postRaceTutorial && !postRaceMultiplayer)
			{
				UImanager.Instance.shopMenu.OpenAfterPreviewLoaded (UIShopMenu.MenuType.Karts);

                Tutorial.DoStep(9);
			}
			else if (postRaceMultiplayer)
			{
				UImanager.Instance.modeMenu.Open(UIModeMenu.State.multiplayerPostRace);
			}
			else if (postRaceSinglePlayer)
			{
				UImanager.Instance.modeMenu.Open(UIModeMenu.State.singleplayerPostRace);
			}
			
			// Cleared so that later menu loads do not reopen a post-race menu.
			postRaceMultiplayer = false;
			postRaceSinglePlayer = false;
			postRaceTutorial = false;
			
			break;
		case "Race":
			// for cleaner visuals, make shadows appear closer
			QualitySettings.shadowDistance = 40.0f;
			
			// These UI parts are checked for null before use in the race scene.
			if (UImanager.Instance.common != null)
                UImanager.Instance.common.currencyDisplay.ActivatePlusBtn(false);

            if (UImanager.Instance.racingHUD != null)
                UImanager.Instance.racingHUD.Open();

			break;
		}
	

    }

	/// <summary>
	/// Builds a single-player race from the current round, the player's chosen kart and driver, and
	/// the AI drivers, then loads the race scene.
	/// </summary>
	public void StartRace()
	{
		RaceManager.Instance.CreateSinglePlayerRaceController();
		state = State.SingleplayerRace;
		
		// make sure to close any other menus
		if (UImanager.Instance.modeMenu.gameObject.activeInHierarchy) 
		{
			UImanager.Instance.modeMenu.preRace.CloseWithoutTransition();
			UImanager.Instance.modeMenu.Close(false);
		}

        UImanager.Instance.common.socialSidebar.CloseInstantly();
		
		// offset driver position in array based on the placement the player is at
		// since we spawn from the back of the order forward
        RoundDatabase.Round round = playerSettings.currentRound;
		KartData chosenKart = playerSettings.Kart;
		DriverData chosenDriver = playerSettings.Driver;
        DriverData[] drivers = ItemDatabase.Instance.GetAllAIDrivers();

		// If the chosen kart is not allowed in this round, the best legal kart is used in its
		// place and activated.
		if (!chosenKart.isLegalForRound(round))
		{
			chosenKart = ItemDatabase.Instance.GetBestLegalKartForRound(round);
			chosenKart.Activate();
		}

        // The total vehicle count, player included, is capped by the quality setting. For example,
        // 7 opponents and a maximum of 6 vehicles gives 5 AI, and SetupPlayers receives 6; the
        // starting position counts from 1 and is passed counting from 0.
        int vehicleCount = Mathf.Min(round.numberOfOpponents, QualityManager.GetMaxVehicles() - 1);
        RaceManager.Instance.currentRoundInfo = round.Clone();
        RaceManager.Instance.SetupPlayers(1+vehicleCount, round.playerStartingPosition-1, chosenKart, chosenDriver, chosenKart, drivers);

		// The flag is set before the load so RaceManager builds the race once the scene is loaded.
		RaceManager.Instance.SetupRaceSceneOnLevelLoad = true;
		Application.LoadLevel(RaceManager.RaceSceneName);
	}

	public void StartRaceMultiplayer()
	{
		RaceManager.Instance.CreateMultiplayerRaceController();
		state = State.MultiplayerRace;
		
		// make sure to close any other menus
		if (UImanager.Instance.modeMenu.gameObject.activeInHierarchy) 
		{
			UImanager.Instance.modeMenu.preRace.CloseWithoutTransition();
			UImanager.Instance.modeMenu.Close(false);
		}

        UImanager.Instance.common.socialSidebar.CloseInstantly();


        RoundDatabase.Round round = playerSettings.currentRound;
        RaceManager.Instance.currentRoundInfo = round.Clone();

		List <PlayerInfo> playerInfo = new List<PlayerInfo> ();
		// One PlayerInfo per Photon player in the room, built from that player's custom
		// properties, local flag and ID.
		foreach(PhotonPlayer player in PhotonNetwork.playerList)
		{
			playerInfo.Add (new PlayerInfo(player.customProperties, player.isLocal, player.ID));
		}
	
		RaceManager.Instance.SetupPlayersMultiplayer (playerInfo.ToArray());
		
		RaceManager.Instance.SetupRaceSceneOnLevelLoad = true;

		// Stops Photon from dispatching incoming messages while the race scene loads; networking
		// stays paused until isMessageQueueRunning is set back to true.
		PhotonNetwork.isMessageQueueRunning = false;
        Application.LoadLevel(RaceManager.RaceSceneName);
	}
	
	/// <summary>
	/// Closes the HUD and the results screen for the race type, records how the race ended for
	/// OnLevelWasLoaded, leaves the lobby through RaceManager, and loads the menu.
	/// </summary>
	public void ExitRace()
	{
		UImanager.Instance.racingHUD.Close(false);

		if (RaceManager.Instance.IsMultiplayer)
		{
            UImanager.Instance.multiplayerRaceResults.Close(false);
			
			postRaceMultiplayer = true;
			postRaceSinglePlayer = false;
			postRaceTutorial = false;
		}
		else
		{
            UImanager.Instance.singleplayerRaceResults.Close(false);
			
			postRaceSinglePlayer = true;
			postRaceMultiplayer = false;
			// The tutorial flag is carried only for single-player exits, and only while the
			// tutorial is still active.
			postRaceTutorial = Tutorial.active;
		}

		RaceManager.Instance.GoToLobby();
        Application.LoadLevel(MENU_SCENE_NAME);
	}

    /// <summary>
    /// Returns true if any driver's regeneration call reported true. All drivers are processed even
    /// after one returns true, all against one UTC tick stamp (100 ns units).
    /// </summary>
    public bool UpdateDriverLivesRegeneration()
    {
        bool succeeded = false;

        long currentTimeStamp = DateTime.UtcNow.Ticks;

        foreach (DriverData driver in ItemDatabase.Instance.drivers)
        {
			if (driver.Lives.UpdateRegeneration(currentTimeStamp, driver.maxRegenLives, driver.LifeRegenSeconds))
                succeeded = true;
        }

        return succeeded;
    }

	/// <summary>
	/// Test action from the editor context menu: each driver uses Random.Range(2, maxRegenLives)
	/// lives, so 2 to 4 when maxRegenLives is 5; it stops early at zero lives, then the result is
	/// saved.
	/// </summary>
	[ContextMenu("Test Use Random Lives")]
	public void TestUseRandomDriverLives()
	{
		foreach (DriverData driver in ItemDatabase.Instance.drivers)
		{
            int numLivesToUse = UnityEngine.Random.Range(2, driver.maxRegenLives);

			for (int i=0; i<numLivesToUse; i++)
			{
				if (driver.Lives.numLives > 0)
					driver.Lives.UseLife();
			}
		}
		
		GameManager.Instance.playerSettings.Save();
	}

}
