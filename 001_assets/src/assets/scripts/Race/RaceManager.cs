/*
 * Runs one kart race from the lobby to the results screen. A state machine, stepped every frame
 * from Update, moves through loading, waiting for players, the countdown grid, racing, pausing, a
 * multiplayer post-race parade and a finished state, and each state has its own enter, update and
 * exit handlers. Before vehicles spawn, SetupPlayers or SetupPlayersMultiplayer fills Racers and
 * SetupRaceScene builds the track for currentRoundInfo. CreateVehicles then spawns and places one
 * kart per racer. Mode-specific work such as positions, catch-up boost and readiness goes to the
 * RaceController component, which must exist before the race states run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using BrameRel;
using BrameRel.Racing;
using CodeStage.AntiCheat.ObscuredTypes;
using RaceTrack = BrameRel.RaceTrack;

public class RaceManager : MonoBehaviour {

	/// <summary>
	/// Cached singleton reference, filled lazily by the Instance getter.
	/// </summary>
	static RaceManager instance;
	/// <summary>
	/// Returns the cached instance, or else the first RaceManager found in the loaded scenes. Only
	/// when neither exists does it create a new GameObject with the component and mark it
	/// DontDestroyOnLoad, so the created manager survives scene changes.
	/// </summary>
	public static RaceManager Instance
	{
		get {
			if(instance == null)
			{
				instance = GameObject.FindObjectOfType<RaceManager>();
				if(instance == null)
				{
					instance = new GameObject("RaceManager", typeof(RaceManager)).GetComponent<RaceManager>();
					DontDestroyOnLoad(instance.gameObject);
				}
			}
			return instance;
		}
	}

	public static string RaceSceneName
	{
		get {
			return "Race";
		}
	}

	/// <summary>
	/// Built from RaceSceneName, so it gives "Assets/Scenes/Race.scene".
	/// </summary>
	public static string RaceScenePath
	{
		get {
			return "Assets/Scenes/" + RaceSceneName + ".scene";
		}
	}

	/// <summary>
	/// Round being raced, assigned in SetupRaceScene. Grid difficulty, lap and finish checks, the
	/// countdown and star scoring all read it.
	/// </summary>
	public RoundDatabase.Round currentRoundInfo;

	//Racer data
	public Racer LocalPlayer { get; private set; }
	/// <summary>
	/// List order matters: CreateVehicles gives the racer at index i lane i+1 and starting
	/// RacePosition i+1.
	/// </summary>
	public List<Racer> Racers {get; set; }
	
	/// <summary>
	/// Scaled frame time, so it is zero while Time.timeScale is zero.
	/// </summary>
	public static float DeltaTime {
		get {
			return Time.deltaTime;
		}
	}

	public static float FixedDeltaTime {
		get
		{
			return Time.fixedDeltaTime;
		}
	}

	// Race logic state machine
	FastStateMachine stateMachine;

	/// <summary>
	/// The state objects are built in Awake, and their handler methods are declared further down in
	/// this class.
	/// </summary>
	FastStateMachine.State Lobby; // Player in race menu
	FastStateMachine.State LoadingRace ;  // Scene is loading
	FastStateMachine.State WaitingForPlayers; // Race scene is loaded, waiting for other players (MP)
	FastStateMachine.State StartingGrid; // Players on grid, waiting for countdown (both SP and MP)
	FastStateMachine.State PausedStartingGrid; // As above, but Unity timeScale is zero (SP)
	FastStateMachine.State BeginRacing; // The race has begun - now time to cycle to state "Racing". 
	FastStateMachine.State Racing; // The local player is sill racing - may have finished but user remains in post race camera mode. 
	FastStateMachine.State PausedRace; // Race has begun, but race timeScale is zero (SP)
	FastStateMachine.State PostRaceParade; // Local player has finished, multiple post-race states for vehicles. 
	FastStateMachine.State Finished; // Local player has finished, back to lobby soon. 

	public string currentState { get { return stateMachine.CurrentState.Name; } }

	/// <summary>
	/// Set by whichever controller-creation or player-setup method ran last.
	/// </summary>
	public bool IsMultiplayer { get; private set; }

	// This controller handles mode-specific functionality
	public RaceController RaceController { get; set;}

	/// <summary>
	/// DestroyImmediate removes the old controller within the same frame, so the AddComponent that
	/// follows leaves a single RaceController on this object.
	/// </summary>
	private void DestroyRaceController()
	{
		if(GetComponent<RaceController>() != null)
		{
			DestroyImmediate(GetComponent<RaceController>());
		}
		RaceController = null;
	}

	/// <summary>
	/// Swaps in a single-player controller and marks the race as single-player. The multiplayer
	/// variant below does the same with the multiplayer controller.
	/// </summary>
	public RaceControllerSinglePlayer CreateSinglePlayerRaceController()
	{
		DestroyRaceController();
		RaceController = gameObject.AddComponent<RaceControllerSinglePlayer>();
		IsMultiplayer = false;
		return RaceController as RaceControllerSinglePlayer;
	}

	public RaceControllerMultiplayer CreateMultiplayerRaceController()
	{
		DestroyRaceController();
		RaceController = gameObject.AddComponent<RaceControllerMultiplayer>();
		IsMultiplayer = true;
		return RaceController as RaceControllerMultiplayer;
	}

	/// <summary>
	/// Opening the race scene directly in the editor has no GameManager, so a single-player
	/// controller is made here to let the race states run.
	/// </summary>
	void Awake()
	{
		// If loaded directly into the race scene, start at the beginning. 
		if(Application.isEditor && GameManager.Instance == null)
		{
			CreateSinglePlayerRaceController();
		}

		Lobby = new FastStateMachine.State("Lobby", OnLobbyStateEnter, OnLobbyStateUpdate, OnLobbyStateExit);
		LoadingRace = new FastStateMachine.State("LoadingRace", OnLoadingRaceStateEnter, OnLoadingRaceStateUpdate, OnLoadingRaceStateExit);
		WaitingForPlayers = new FastStateMachine.State("WaitingForPlayers", OnWaitingForPlayersStateEnter, OnWaitingForPlayersStateUpdate, OnWaitingForPlayersStateExit);
		StartingGrid = new FastStateMachine.State("StartingGrid", OnStartingGridStateEnter, OnStartingGridStateUpdate, OnStartingGridStateExit);
		PausedStartingGrid = new FastStateMachine.State("PausedStartingGrid", OnPausedStartingGridStateEnter, OnPausedStartingGridStateUpdate, OnPausedStartingGridStateExit);
		BeginRacing = new FastStateMachine.State("BeginRacing", OnBeginRacingStateEnter, OnBeginRacingStateUpdate, OnBeginRacingStateExit);
		Racing = new FastStateMachine.State("Racing", OnRacingStateEnter, OnRacingStateUpdate, OnRacingStateExit);
		PausedRace = new FastStateMachine.State("PausedRace", OnPausedRaceStateEnter, OnPausedRaceStateUpdate, OnPausedRaceStateExit);
		PostRaceParade = new FastStateMachine.State("PostRaceParade", OnPostRaceParadeStateEnter, OnPostRaceParadeStateUpdate, OnPostRaceParadeStateExit);
		Finished = new FastStateMachine.State("Finished", OnFinishedStateEnter, OnFinishedStateUpdate, OnFinishedStateExit);

		// With startRaceOnAwake set, the machine starts in LoadingRace and skips waiting in Lobby
		// for BeginStartingGridSequence.
		FastStateMachine.State initialState = startRaceOnAwake ? LoadingRace : Lobby;
		stateMachine = new FastStateMachine(initialState);
	}

	void Update()
	{
		// Every state update receives the scaled delta, so update logic that uses deltaTime stalls
		// while timeScale is zero.
		stateMachine.Update(DeltaTime);
	}

	// Once the Race scene is loaded
	void OnLevelWasLoaded(int level)
	{
		// The flag is cleared before setup, so a failing setup or a later scene load does not run
		// it again. Exceptions are logged and then swallowed. BeginStartingGridSequence only moves
		// on if the machine is still in Lobby.
		if(SetupRaceSceneOnLevelLoad)
		{
			try
			{
				SetupRaceSceneOnLevelLoad = false;

				// Set up race and wait for players. 
				SetupRaceScene(currentRoundInfo);
				BeginStartingGridSequence();
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}

	public bool startRaceOnAwake;

	/// <summary>
	/// Builds the single-player field: one human at the clamped start index and AI everywhere else.
	/// For example, with numVehicles 4, playerStartIndex 7 clamps to 3, and the bots at indices 0
	/// to 2 take aiDrivers 0, 1 and 2.
	/// </summary>
	public void SetupPlayers(
		int numVehicles,
		int playerStartIndex,
		KartData playerKart,
		DriverData playerDriver,
		KartData aiKart,
		DriverData[] aiDrivers)
	{
		IsMultiplayer = false;

		List<Racer> cars = new List<Racer>();
		int aiDriverIndex = 0;

		playerStartIndex = Mathf.Clamp(playerStartIndex, 0, numVehicles - 1);
		for (int i = 0; i < numVehicles; i++)
		{
			if (i == playerStartIndex)
			{
				cars.Add(
					new Racer
					{
						Name = "player",
						KartData = playerKart,
						DriverData = playerDriver,
					});
			}
			else
			{
				// aiDriverIndex wraps back to zero below, so a short driver list is reused. With 2
				// drivers and 3 bot slots, the drivers are 0, 1, 0.
				var ai = aiDrivers[aiDriverIndex];
				var k = aiKart.Clone();

				// Cosmetics are looked up by name in the item database. An empty name skips the
				// lookup, and a name with no match leaves the kart as cloned.
				if (!string.IsNullOrEmpty(ai.aiChassisColorName))
				{
					var c = ItemDatabase.Instance.cosmetics[(int)CosmeticData.CosmeticType.ChassisColor].items.Find(c1=>c1.name==ai.aiChassisColorName);
					if(c != null)
					{
						k.ApplyCosmetic(c);
					}
				}

				if (!string.IsNullOrEmpty(ai.aiKartDecalsName))
				{
					var c = ItemDatabase.Instance.cosmetics[(int)CosmeticData.CosmeticType.KartDecals].items.Find(c1=>c1.name==ai.aiKartDecalsName);
					if(c != null)
					{
						k.ApplyCosmetic(c);
					}
				}

				cars.Add(
					new Racer
					{
						Name = "bot",
						KartData = k,
						DriverData = ai,
						controlType = Racer.ControlType.AI,
					});
				aiDriverIndex++;
				if (aiDriverIndex >= aiDrivers.Length)
					aiDriverIndex = 0;
			}
		}
		// Replaces any previous racer list.
		this.Racers = cars;
	}

	/// <summary>
	/// Each local player becomes a HumanSender and every other player becomes Remote. The players
	/// array is stored as given in the Playerinfo of each racer.
	/// </summary>
	public void SetupPlayersMultiplayer(
		PlayerInfo[] players
		)
	{
		IsMultiplayer = true;

		this.Racers = new List<Racer>();
		foreach(var p in players)
		{
			Racers.Add(
				new Racer
				{
					Name = p.name,
					KartData = p.RemoteKart,
					DriverData = p.RemoteDriver,
					controlType = p.IsLocal ? Racer.ControlType.HumanSender : Racer.ControlType.Remote,
					NetworkID = p.NetworkID,
					Playerinfo = p
				});
		}

		// Order racers by network ID, now racer numbers, lanes and positions are assigned by ID. 
		Racers.Sort((Racer a, Racer b)=>a.NetworkID.CompareTo(b.NetworkID));
	}

	public void CreateVehicles()
	{
		// The kart is snapped to its grid spot using half this radius (1.1) and this spawn height.
		const float simulationRadius = 2.2f;
		const float spawnHeight = 0.205f;

		// Create some single-player drivers if no players are already set up
		if (Racers == null || Racers.Count == 0)
		{
			// Fallback used when no players were set up. It makes one human plus oppCnt bots, all
			// driving the best legal kart for the round. oppCnt is capped so the total stays
			// within QualityManager's maximum: 7 opponents with a maximum of 6 vehicles gives 5
			// bots. playerStartingPosition is 1-based, hence the minus one.
			var defaultKart = ItemDatabase.Instance.GetBestLegalKartForRound(currentRoundInfo);
			var defaultDriver = ItemDatabase.Instance.drivers[0];
			var defaultAIDrivers = ItemDatabase.Instance.GetAllAIDrivers();
			var oppCnt = Mathf.Min(currentRoundInfo.numberOfOpponents, QualityManager.GetMaxVehicles() - 1);
			SetupPlayers(1 + oppCnt, currentRoundInfo.playerStartingPosition - 1, defaultKart, defaultDriver, defaultKart, defaultAIDrivers);
		}
		
		int numRacers = Racers.Count;
		// lane is both the grid slot and the initial race position, starting at 1. ai counts only
		// AI racers and feeds their seeds, difficulty and sound priority.
		int lane = 1;
		int ai = 0;
		int gridIndex = numRacers - 1;
        // Difficulty lost per AI grid step. For example, a spread of 30 over 4 racers gives
        // gridIndex 3 and 10 per bot.
        float differenceRatio = currentRoundInfo.opponentDifficultySpread / gridIndex;

		foreach (Racer racer in Racers)
		{
			bool isLocal = racer.IsLocalHuman();
			bool enableFootOff = isLocal;
			bool hasRocketTiresBooster = false;

			// The rocket-tyre booster is only checked for the local human in single-player with a
			// GameManager present.
			if (!IsMultiplayer && isLocal && GameManager.Instance != null)
			{
				foreach (var b in GameManager.Instance.playerSettings.boosters)
				{
					if (b.isActive() && b.type == Booster.Type.newTires)
					{
						hasRocketTiresBooster = true;
						break;
					}
				}
			}

			// Every kart is parented under the track instance and named after its racer.
			var go = VehicleFactoryDataAdapter.CreateKartFromData(RaceTrack.RaceTrack.Instance.transform, racer.KartData, true, enableFootOff, hasRocketTiresBooster, racer.DriverData.raceNumber, IsMultiplayer);
			go.name = "Racer_" + racer.Name;

			var driver = VehicleFactory.CreateDriverFromPrefab(racer.DriverData, null);
			VehicleFactory.AttachDriverToVehicle(driver, go);

			// EnsureComponent guarantees a VehicleRaceLogic on the kart. Grid placement, lap logic
			// and track registration below all use it.
			racer.RaceLogic = go.EnsureComponent<VehicleRaceLogic>();

			var vehicle = go.GetComponentInChildren<VehicleBase>();

			if (isLocal)
			{
				LocalPlayer = racer;
				// A HumanSender also gets drafting and a PhotonView whose view ID is 10 plus its
				// NetworkID and which observes the sender input. The Remote branch uses the same
				// formula, so the view IDs line up for matching network IDs.
				if (racer.controlType == Racer.ControlType.Human)
				{
					go.AddComponent<PlayerInputLocal>();
				}
				else if (racer.controlType == Racer.ControlType.HumanSender)
				{
					var inp = go.AddComponent<PlayerInputLocalSender>();
					vehicle.EnableDrafting = true;

					var pv = go.AddComponent<PhotonView>();
					pv.viewID = 10 + racer.NetworkID;
					pv.ownerId = racer.NetworkID;
					pv.synchronization = ViewSynchronization.ReliableDeltaCompressed;
					pv.ObservedComponents = new List<UnityEngine.Component>{inp};
				}
				else
				{
					Debug.LogError("Unknown racer control type");
				}

				// The chase camera follows the kart's ICameraTarget. A rear-view camera is added
				// only when the lower-cased helmet display name contains the given text.
				ChaseCam.CreateFromResource(go.GetInterfaceInChildren<ICameraTarget>());
				if ( racer.DriverData.SelectedHelmet.displayName.ToLower().Contains("reevu") )
				{
					RearViewCamera.CreateFromResource( go.transform );
				}

				var controller = racer.RaceLogic;
				// The local racer's own info UI is turned off.
				controller.showInfoUI = false;

				var sound = go.GetComponentInChildren<EngineSoundSystem>();
				if (sound != null)
				{
					sound.engineVolume = 0.55f;
					sound.doppler = 0f;
					sound.priority = 20;
				}

				// Apply booster for player
				if (!IsMultiplayer && GameManager.Instance != null)
				{
					// Every active booster stacks additively. For example, two active boosters
					// with engineHPIncrease 0.1 and 0.2 raise torqueMultiplier by 0.3 in total,
					// and grip increases accumulate the same way on the front and rear lateral
					// limits.
					VehicleEngine playerEngine = go.GetComponentInChildren<VehicleEngine>();
					VehicleDynamics playerDynamics = go.GetComponentInChildren<VehicleDynamics>();
					foreach (var b in GameManager.Instance.playerSettings.boosters)
					{
						if (b.isActive())
						{
							if (b.engineHPIncrease > 0)
							{
								playerEngine.torqueMultiplier += b.engineHPIncrease;
								if (b.type == Booster.Type.PenriteOil)
									playerEngine.CreateParticleEmitter("ExhaustBlueprint");
							}

							if (b.tyreGripIncrease > 0)
							{
								float currentFrontLateralGripForce = playerDynamics.frontMaxLateralGripForce;
								float currentRearLateralGripForce = playerDynamics.rearMaxLateralGripForce;
								playerDynamics.frontMaxLateralGripForce += b.tyreGripIncrease;
								playerDynamics.rearMaxLateralGripForce += b.tyreGripIncrease;
								Debug.Log("[PLAYER] Applying Booster \"" + b.type.ToString() + "\", tyre grip increased from (F=" + currentFrontLateralGripForce + ", R=" + currentRearLateralGripForce + ") to (F=" + playerDynamics.frontMaxLateralGripForce + ", R=" + playerDynamics.rearMaxLateralGripForce + ")");
							}

							if (b.tyreGripIncreaseLong > 0)
							{
								float currentRearLongitudinalGripForce = playerDynamics.rearMaxLongitudinalGripForce;
								playerDynamics.rearMaxLongitudinalGripForce += b.tyreGripIncreaseLong;
								Debug.Log("[PLAYER] Applying Booster \"" + b.type.ToString() + "\", longitudinal tyre grip increased from " + currentRearLongitudinalGripForce + " to " + playerDynamics.rearMaxLongitudinalGripForce);
							}
						}
					}
				}

			}
			else if (racer.controlType == Racer.ControlType.AI)
			{
				PlayerInputBot r = go.AddComponent<PlayerInputBot>();
                // Deterministic per round and bot order. Round 2, third bot (ai 2) gives seed 62.
                int seed = currentRoundInfo.roundIndex*30+ai;
				r.RandomiseBehaviour(seed);
				var vsimple = go.GetComponent<VehicleSimple>();

				// the player kart becomes weaker as you progress through the championship,
				// so we need the bots to become stronger to keep up.
                // opponentDifficulty refers to a percentile power within a range of difficulty,
                // which spreads out across the grid from maximum at first place towards minimum at back.
                float opponentDifficulty = Mathf.Max(currentRoundInfo.opponentDifficulty - (differenceRatio * ai), 1f);

                // Worked case: opponentDifficulty 90, differenceRatio 10 and ai 2 give 70 (never
                // below 1). That yields driveForce × (0.6 + 0.4 × 0.7) = 0.88 of the base.
                vsimple.driveForce = GetDriveForceFromAIDifficulty(opponentDifficulty, vsimple.driveForce);

                var sound = go.GetComponentInChildren<EngineSoundSystem>();
				if (sound != null)
				{
					sound.SwitchToLowQualitySim();
					sound.engineVolume = 0.4f;
					sound.doppler = 0.8f;
					// Each bot gets a distinct priority offset by its AI index.
					sound.priority = 150 + ai;
				}

				ShadowSettings.SetShadows(go, true);
				// Incremented only in this branch, so human and remote racers don't shift bot
				// seeds or difficulty.
				ai++;
			}
			else if (racer.controlType == Racer.ControlType.Remote)
			{
				// Remote karts get a PhotonView mirroring the sender's ID scheme, and their input
				// is fed from the network.
				PlayerInputRemote inp = go.AddComponent<PlayerInputRemote>();
				PhotonView pv = go.AddComponent<PhotonView>();
				pv.viewID = 10 + racer.NetworkID;
				pv.ownerId = racer.NetworkID;
				pv.synchronization = ViewSynchronization.ReliableDeltaCompressed;
				pv.ObservedComponents = new List<UnityEngine.Component>{inp};

				var sound = go.GetComponentInChildren<EngineSoundSystem>();
				if (sound != null)
				{
					sound.SwitchToLowQualitySim();
					sound.engineVolume = 0.35f;
					sound.doppler = 1f;
					sound.priority = 150 + ai;
				}

				ShadowSettings.SetShadows(go, true);
				go.EnsureComponent<DraftingEffect>();
			}

			// Every racer starts on the grid with RacePosition equal to its lane. The grid spot
			// depends on both the lane and the total racer count, and its t value becomes the
			// racer's warmUpTime.
			racer.State = Racer.RaceState.StartingGrid;
			racer.RacePosition = lane;

			var gp = RaceTrack.RaceTrack.Instance.GetStartingGridPosition(lane, numRacers);
			gp.SnapUnityTransform(go.transform, simulationRadius / 2.0f, spawnHeight);
			racer.RaceLogic.warmUpTime = gp.t;
			RaceTrack.RaceTrack.Instance.AddVehicle(racer.RaceLogic);

			++lane;
		}

		// The HUD is told only after every kart exists and is registered with the track.
		if (UImanager.Instance != null && UImanager.Instance.racingHUD != null)
		{
			UImanager.Instance.racingHUD.OnVehiclesCreated();
		}
	}

	/// <summary>
	/// Maps difficulty 0 to 100 linearly onto 60% to 100% of the base force: 100 gives the base, 50
	/// gives 0.8×, 0 gives 0.6×.
	/// </summary>
	public static float GetDriveForceFromAIDifficulty(float opponentDifficulty, float baseDriveForce)
    {
        return baseDriveForce * (0.6f + 0.4f * (opponentDifficulty / 100.0f));
    }

    /// <summary>
    /// Inverse of GetDriveForceFromAIDifficulty. A force of 0.8× the base maps back to 50.
    /// </summary>
    public static float GetAIDifficultyFromDriveForce(float opponentDriveForce, float baseDriveForce)
    {
        return (opponentDriveForce / baseDriveForce - 0.6f) / 0.4f * 100.0f;
    }

	/// <summary>
	/// When set, the next OnLevelWasLoaded builds the scene for currentRoundInfo and then clears
	/// the flag.
	/// </summary>
	public bool SetupRaceSceneOnLevelLoad { get; set; }

	// When the race level is loaded by Unity we need to set up the track and other misc stuff. 
	public void SetupRaceScene(RoundDatabase.Round round, GameObject trackObject = null)
	{
		// A SkidMarkSystem is created only if none exists in the scene. The track prefab is
		// instantiated only when no track object is passed in, and it is renamed so it keeps the
		// prefab name rather than Unity's clone suffix.
		currentRoundInfo = round;
		var skidSystem = GameObject.FindObjectOfType<SkidMarkSystem>();
		if (skidSystem == null)
		{
			new GameObject("SkidMarkSystem", typeof(SkidMarkSystem));
		}

		// Generate the track. 
		if(trackObject == null)
		{
			trackObject = GameObject.Instantiate(round.track.gameObject);
			trackObject.name = round.track.gameObject.name;
		}
		RaceTrack.RaceTrack track = trackObject.GetComponent<RaceTrack.RaceTrack>();
		// SP and MP can have custom building size values. 
		if (round.trackModelInfo != null)
		{
			track.OverrideModelInfo = round.trackModelInfo;
		}

		// Setup scene.
		RaceTrack.TrackItemManager tiManager = trackObject.GetComponent<RaceTrack.TrackItemManager>();
		tiManager.Round = round;
		tiManager.trackItems.EnvironmentName = round.environment.name;
		// Reversal happens only in play mode. The item manager is reversed after the track, using
		// the centre spline's MaxT.
		if (round.reverseTrackDirection && Application.isPlaying)
		{
			track.ReverseTrack();
			tiManager.ReverseTrack(track.centreSpline.MaxT);
		}

		// Generate the track edges for show. 
		trackObject.EnsureComponent<RaceTrack.TrackEdgeSkirt>();
		// Each ITrackEditorUpdatable under the track rebuilds its mesh for this environment. After
		// that, the environment builds its own mesh and the round's render options are applied.
		foreach (var et in trackObject.GetComponentsInChildren<RaceTrack.ITrackEditorUpdatable>())
		{
			et.OnGenerateMesh(round.environment);
		}
		round.environment.OnGenerateMesh();
		round.renderOptions.Apply();
			
	}

	// Updates position information for racers.
	bool UpdateRacePositions()
	{
		// The parade state refreshes the multiplayer results only when this returns true.
		return RaceController.UpdateRacePositions(Racers);
	}

	void UpdateCatchupBoost(bool allowCatchup)
	{
		// Racing passes true and the post-race parade passes false.
		RaceController.UpdateCatchupBoost(Racers, allowCatchup);
	}

	void SetAllRacerStates(Racer.RaceState state)
	{
		foreach(var r in Racers)
		{
			r.State = state;
		}
	}

	/// <summary>
	/// Ignored unless the machine is in Lobby, so repeated calls don't restart loading.
	/// </summary>
	public void BeginStartingGridSequence()
	{
		if(stateMachine.CurrentState == Lobby)
		{
			ChangeState(LoadingRace);
		}
	}

	public void GoToLobby()
	{
		if(stateMachine.CurrentState != Lobby)
		{
			ChangeState(Lobby);
		}
	}

	/// <summary>
	/// The local HUD hears of every completed lap. Because CurrentLap is compared with
	/// numberOfLaps, for 3 laps the final-lap notice fires when CurrentLap reaches 3 and the finish
	/// happens at 4.
	/// </summary>
	public void OnRacerCompletedLap(Racer racer)
	{
		if(racer.IsLocalHuman() && UImanager.Instance != null)
		{
			UImanager.Instance.racingHUD.OnLocalPlayerCompleteLap();

			// Next lap is the last lap?
			if(currentRoundInfo.numberOfLaps > 1 && racer.CurrentLap == currentRoundInfo.numberOfLaps)
			{
				UImanager.Instance.racingHUD.OnLocalPlayerBeginFinalLap();
			}
		}

		// Check finish race defaults to zero laps, so must be the last thing to return from. 
		if(HasCrossedFinishLine(racer.CurrentLap))
		{
			OnRacerFinishedRace(racer);
		}
	}

	/// <summary>
	/// For a 3-lap round, this is true once currentLap is 4 or more.
	/// </summary>
	public bool HasCrossedFinishLine(int currentLap)
	{
		return currentLap > currentRoundInfo.numberOfLaps;
	}

	/// <summary>
	/// Stars are computed for any finishing racer. Only the local human finishing while Racing
	/// changes state: multiplayer goes to the parade and single-player goes to Finished. During the
	/// parade, each later finisher refreshes the results, which lock once all humans have finished.
	/// </summary>
	void OnRacerFinishedRace(Racer racer)
	{
		int stars = GetAwardedStars(currentRoundInfo, racer);
		racer.OnRaceCompleted(stars);

		if (UImanager.Instance != null)
		{
			UImanager.Instance.racingHUD.OnRacerFinishedRace();
		}

		if (stateMachine.CurrentState == Racing)
		{
			// Local player crossed the line, show delayed race results? Text on screen etc. 
			if (racer.IsLocalHuman())
			{
				if (IsMultiplayer)
				{
					ChangeState(PostRaceParade);
				}
				else
				{
					ChangeState(Finished);
				}
			}
		}
		else if (stateMachine.CurrentState == PostRaceParade)
		{
			bool resultsLocked = AreAllHumansFinished();
			UImanager.Instance.RefreshMultiplayerResults(Racers, resultsLocked);
		}
	}

	/// <summary>
	/// AI racers are ignored. With no humans at all, this returns true.
	/// </summary>
	bool AreAllHumansFinished()
	{
		foreach(var r in Racers)
		{
			if(r.IsHuman() && r.State != Racer.RaceState.Finished)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Clamped at zero. For example, a countDownTime of 60 and a TotalRaceTime of 65 give 0.
	/// </summary>
	public float GetCountdownTimeRemaining(Racer racer)
	{
		float countDownRemaining = currentRoundInfo.countDownTime - racer.TotalRaceTime;
		return Mathf.Max(countDownRemaining, 0.0f);
	}

    /// <summary>
    /// Checks the three objectives in order, and each one met sets stars to its index plus one, so
    /// the last one met wins. Position objectives [3, 2, 1] with a finish in 2nd give 2 stars.
    /// Positions compare with &lt;=, coins with &gt;=, times with &lt;= and BeatTheClock remaining
    /// time with &gt;=. Any other mode gives 0.
    /// </summary>
    private static int GetAwardedStars(RoundDatabase.Round round, Racer player)
	{
		int stars = 0;

		switch (round.mode)
		{
		case RoundDatabase.Round.Mode.Conventional:
		case RoundDatabase.Round.Mode.Multiplayer:
		{
			int race_position = player.RacePosition;
			for (int s = 0; s < 3; ++s)
			{
				if (race_position <= (int)round.starObjectives[s])
				{
					stars = s + 1;
				}
			}
			break;
		}

		case RoundDatabase.Round.Mode.CollectCoins:
		{
			int num_coins_collected = player.NumCoinsCollected;
			for (int s = 0; s < 3; ++s)
			{
				if (num_coins_collected >= (int)round.starObjectives[s])
				{
					stars = s + 1;
				}
			}
			break;
		}

		case RoundDatabase.Round.Mode.QualifyTime:
		case RoundDatabase.Round.Mode.ObstacleCourse:
		{
			float total_time = player.TotalRaceTime;
				Debug.Log("totalTime = " + total_time);
				// Rounding to hundredths lets a time such as 30.004 meet an objective of 30.00.
				total_time = (float)Math.Round(total_time, 2);
				Debug.Log("after proc totalTime = " + total_time);
			for (int s = 0; s < 3; ++s)
			{
				if (total_time <= round.starObjectives[s])
				{
					stars = s + 1;
				}
			}
			break;
		}
		case RoundDatabase.Round.Mode.BeatTheClock:
			float remaining_time = round.countDownTime - player.TotalRaceTime;
				Debug.Log("totalTime = " + remaining_time);
				remaining_time = (float)Math.Round(remaining_time, 2);
				Debug.Log("after proc totalTime = " + remaining_time);
			for (int s = 0; s < 3; ++s)
			{
				if (remaining_time >= round.starObjectives[s])
				{
					stars = s + 1;
				}
			}

				break;
		}

		return stars;
	}
	
	/// <summary>
	/// Pays the rewards for each newly earned star level, from existingStars up to newStars minus
	/// one. Rewards [10, 20, 30] with existing 1 and new 3 pay 20 + 30 = 50. Nothing is paid when
	/// existingStars is already 3 or newStars does not exceed it.
	/// </summary>
	public static int GetAwardCoins(int[] rewards, int existingStars, int newStars)
	{	
		int awarded_coins = 0;
		if (existingStars < 3)
		{
			for (int s = existingStars; s < newStars; ++s)
			{
				awarded_coins += rewards[s];
			}
		}
		return awarded_coins;
	}

	/// <summary>
	/// Goes to Finished from whatever state the machine is in.
	/// </summary>
	public void OverrideFinishRace()
	{
		ChangeState(Finished);
	}

	/// <summary>
	/// Position is set before the state change, so Finished's enter handler scores the win and
	/// stars from this standing.
	/// </summary>
	public void OverrideFinishRace(int standing)
	{
		LocalPlayer.RacePosition = standing;
		ChangeState(Finished);
	}

	public void SimulateLostConnection()
	{
		// Only acts while GameManager is in its multiplayer race state.
		if (GameManager.Instance.state == GameManager.State.MultiplayerRace)
		{
			UImanager.Instance.OnLostConnection();
		}
	}

	/// <summary>
	/// Only Racing and StartingGrid can pause. Calls in any other state do nothing, and Unpause
	/// mirrors this.
	/// </summary>
	public void Pause()
	{
		if(stateMachine.CurrentState == Racing)
		{
			ChangeState(PausedRace);
		}
		else if(stateMachine.CurrentState == StartingGrid)
		{
			ChangeState(PausedStartingGrid);
		}
	}

	public void Unpause()
	{
		if(stateMachine.CurrentState == PausedRace)
		{
			ChangeState(Racing);
		}
		else if (stateMachine.CurrentState == PausedStartingGrid)
		{
			ChangeState(StartingGrid);
		}
	}
	void ChangeState(FastStateMachine.State newState)
	{
		stateMachine.ChangeState(newState);
	}

	// Entering the lobby
	void OnLobbyStateEnter()
	{
		// The controller may not exist yet, since Awake can start in Lobby before one is created.
		if(RaceController != null)
		{
			RaceController.OnLobbyEntered();
		}
	}

	// Lobby waiting for player to press start race...
	void OnLobbyStateUpdate(float deltaTime)
	{
	}

	void OnLobbyStateExit()
	{
	}

	// Silence audio while the race is being set up.
	void OnLoadingRaceStateEnter()
	{
		AudioListener.volume = 0f;
	}

	/// <summary>
	/// LoadingRace lasts one update and then moves on.
	/// </summary>
	void OnLoadingRaceStateUpdate(float deltaTime)
	{
		// Begin the race sequence and decide what to do next  
		stateMachine.ChangeState(WaitingForPlayers);
	}

	void OnLoadingRaceStateExit()
	{
	}

	// Multiplayer host/client waiting for other players to finish loading the race scene. 
	void OnWaitingForPlayersStateEnter()
	{
		// Time scale is restored before spawning. Vehicles must exist before the controller is
		// told the scene is ready and before all racers are put on the grid and the local player
		// is marked ready.
		Time.timeScale = 1;
		// Either of SP/MP can type Racers here, this method handles both.
		CreateVehicles();

		RaceController.OnRaceSceneInitialized();
		SetAllRacerStates(Racer.RaceState.StartingGrid);
		RaceController.SetLocalPlayerReadyForStart();

		if(IsMultiplayer)
		{
			UImanager.Instance.racingHUD.SetupMarkers(Racers);
		}

		var ci = Camera.main.EnsureComponent<CinematicCamera>();
		ci.TransitionTo(ci.RaceIntro);
	}

	void OnWaitingForPlayersStateUpdate(float deltaTime)
	{
		// Stays here until the controller reports nobody is still loading.
		if(!RaceController.IsWaitingForOtherPlayers())
		{
			stateMachine.ChangeState(StartingGrid);
		}
	}

	void OnWaitingForPlayersStateExit()
	{
	}

	/// <summary>
	/// The countdown comes from the controller. At zero the race begins, and a paused multiplayer
	/// player drops straight into PausedRace after BeginRacing's enter has run.
	/// </summary>
	void UpdateRaceCountdown(bool isPausedMultiplayer)
	{
		float remainingTime = RaceController.GetTimeUntilRaceStart();

		if (remainingTime <= 0.0f)
		{
			ChangeState(BeginRacing);
			if(isPausedMultiplayer)
			{
				// Server will have frozen vehicles by now, so pause immediately. 
				ChangeState(PausedRace);
			}
		}
		else if(UImanager.Instance != null)
		{
			UImanager.Instance.racingHUD.SetCountdownTimeRemaining(remainingTime);
		}
	}

	#region Logic all modes

	void OnStartingGridStateEnter()
	{
		if(UImanager.Instance != null)
		{
			UImanager.Instance.racingHUD.ShowMarkers();

			// The round's coin total is handed to the single-player results screen before the race
			// starts.
			int coins = currentRoundInfo.TotalCoins;
			if(UImanager.Instance.singleplayerRaceResults != null)
			{
				UImanager.Instance.singleplayerRaceResults.PreloadPreRaceData(coins);
			}
			UImanager.Instance.racingHUD.OnCountdownBegin(!IsMultiplayer);
		}
	}

	void OnStartingGridStateUpdate(float deltaTime)
	{
		UpdateRaceCountdown(false);
	}

	void OnStartingGridStateExit()
	{
	}

	// SP should support pausing during the race start grid sequence. 
	void OnPausedStartingGridStateEnter()
	{
		// Only single-player freezes time and audio, because a multiplayer race continues for the
		// others. Markers are hidden in both cases.
		if(!IsMultiplayer)
		{
			Time.timeScale = 0f;
			AudioListener.pause = true;
		}
		
		UImanager.Instance.racingHUD.HideMarkers();
	}

	void OnPausedStartingGridStateUpdate(float deltaTime)
	{
		// In multiplayer the countdown keeps running while paused, so the race can still begin.
		if(IsMultiplayer) // Host timeScale still runs during countdown. 
		{
			UpdateRaceCountdown(true);
		}
	}

	void OnPausedStartingGridStateExit()
	{
		// Leaving the paused grid always restores the time scale and audio, including in
		// multiplayer.
		Time.timeScale = 1f;
		AudioListener.pause = false;
	}

	// GO! Countdown is over, notify the race controller of the race start
	void OnBeginRacingStateEnter()
	{
		// Every racer is told the race has begun, and the race count for the mode is incremented.
		// In single-player every booster has Use() called at the start of each race.
		Time.timeScale = 1;
		foreach(var r in Racers)
		{
			r.OnRaceBegin();
		}

		if(GameManager.Instance != null)
		{
			if(IsMultiplayer)
			{
				GameManager.Instance.playerSettings.multiplayerRaceCount++;
			}
			else
			{
				GameManager.Instance.playerSettings.singleplayerRaceCount++;
				foreach(var b in GameManager.Instance.playerSettings.boosters)
				{
					b.Use();
				}
			}
		}

		if(UImanager.Instance != null)
		{
			UImanager.Instance.racingHUD.OnLocalPlayerStartRace();
		}
	}

	void OnBeginRacingStateUpdate(float deltaTime)
	{
		// BeginRacing lasts one update, so its enter work runs once before Racing takes over.
		ChangeState(Racing);
	}

	void OnBeginRacingStateExit()
	{
	}
	#endregion

	// GO!
	void OnRacingStateEnter()
	{
		if(UImanager.Instance != null)
		{
			UImanager.Instance.racingHUD.ShowMarkers();
		}
		Time.timeScale = 1;
	}

	// Update the player's race positions. 
	void OnRacingStateUpdate(float deltaTime)
	{
		// Race controller just updates the positions.
		UpdateRacePositions();

		// Apply auto-balance system to alleviate 'yo-yo' gaps appearing in timed races
		UpdateCatchupBoost(true);

		// CollectCoins ends on timeout or on reaching 3 stars, and BeatTheClock ends on timeout.
		// Other modes end through lap completion in OnRacerCompletedLap.
		switch(currentRoundInfo.mode)
		{
		case RoundDatabase.Round.Mode.CollectCoins:
			if(GetCountdownTimeRemaining(LocalPlayer) <= 0.0f || GetAwardedStars(currentRoundInfo, LocalPlayer) == 3)
			{
				OnRacerFinishedRace(LocalPlayer);
			}
			break;
		case RoundDatabase.Round.Mode.BeatTheClock:
			if(GetCountdownTimeRemaining(LocalPlayer) <= 0.0f)
			{
				OnRacerFinishedRace(LocalPlayer);
			}
			break;
		}
	}

	void OnRacingStateExit()
	{
	}

	// Race is paused
	void OnPausedRaceStateEnter()
	{
		// As on the grid, only single-player freezes time and audio.
		if (!IsMultiplayer){
			Time.timeScale = 0f;
			AudioListener.pause = true;
		}
		UImanager.Instance.racingHUD.HideMarkers();
	}

	void OnPausedRaceStateUpdate(float deltaTime) 
	{
	}

	void OnPausedRaceStateExit()
	{
		Time.timeScale = 1;
		AudioListener.pause = false;
	}

	// Shows the parade of multiplayer cars passing the finish line
	void OnPostRaceParadeStateEnter()
	{
		// The post-race UI is shown only when a GameManager exists. Coins are awarded by finishing
		// position and saved immediately, with the currency display told to ignore the change.
		UImanager.Instance.racingHUD.HideMarkers();
		if (GameManager.Instance != null  )
		{
			UImanager.Instance.OnPostRace();
			UImanager.Instance.OnPlayerCrossedFinishline ();
			UImanager.Instance.RefreshMultiplayerResults(Racers,AreAllHumansFinished());
		}

		int awarded_coins = RaceControllerMultiplayer.GetAwardAmount(LocalPlayer.RacePosition);
		UICurrencyDisplay.ignoreChanges = true;
		GameManager.Instance.playerSettings.AddCoins(awarded_coins);
		GameManager.Instance.playerSettings.Save();

		// A win counts toward the multiplayer win total and the hat-trick counter, and any other
		// finish resets the hat-trick counter to zero.
		if(LocalPlayer.RacePosition == 1)
		{
			AudioController.Play ("win_race");
			// @achievements
			GameManager.Instance.playerSettings.multiplayerWinsCount++;

			// @achievements
			GameManager.Instance.playerSettings.hattrickCounter++;
		}
		else
		{
			AudioController.Play ("finish_race");
			GameManager.Instance.playerSettings.hattrickCounter = 0;
		}

		var ci = Camera.main.EnsureComponent<CinematicCamera>();
		ci.TransitionTo(ci.RaceComplete);
	}

	void OnPostRaceParadeStateUpdate(float deltaTime)
	{
		// Results are refreshed only when positions changed, and catch-up boost is turned off
		// during the parade.
		bool racePositionsUpdated = UpdateRacePositions();
		if(racePositionsUpdated)
		{
			UImanager.Instance.RefreshMultiplayerResults(Racers, AreAllHumansFinished());
		}
		UpdateCatchupBoost(false);
	}

	void OnPostRaceParadeStateExit()
	{
	}

	// Local player has finished the race, but others haven't for single or multiplayer mode. 
	void OnFinishedStateEnter()
	{
		UImanager.Instance.racingHUD.HideMarkers();

		if (GameManager.Instance != null )
		{

				// First-place count rises only for a win against at least one opponent outside the
				// tutorial.
				bool is_win = LocalPlayer.RacePosition == 1;
				bool hasOpponents = currentRoundInfo.numberOfOpponents > 0;

				if (is_win && hasOpponents) {
					if (Tutorial.active == false ) {
						GameManager.Instance.playerSettings.singleplayer1stPlaceCount ++;
					}

				}

			int awarded_coins = 0;
			int old_stars = 0;

				// Only an improvement on the saved star count pays coins for the new stars and
				// stores them. In that case, the win sound plays and a life is returned to the
				// player.
				var savedRoundData = GameManager.Instance.GetRoundData (currentRoundInfo);
				old_stars = savedRoundData.stars;

				int stars = GetAwardedStars(currentRoundInfo, LocalPlayer);
				if (stars > old_stars)
				{
					awarded_coins += RaceManager.GetAwardCoins(currentRoundInfo.starRewards, old_stars, stars);
					savedRoundData.stars = stars;
					AudioController.Play ("win_race");
					GameManager.Instance.playerSettings.Driver.ReturnLifeToPLayer();
				}

			// The display ignores this coin change. The coins, old and new stars are then passed
			// to the results screen.
			UICurrencyDisplay.ignoreChanges = true;
			GameManager.Instance.playerSettings.AddCoins(awarded_coins);
			GameManager.Instance.playerSettings.Save();
			UImanager.Instance.singleplayerRaceResults.PreloadPostRaceData(old_stars, awarded_coins,stars );
			UImanager.Instance.OnPlayerCrossedFinishline ();
		}

		var ci = Camera.main.EnsureComponent<CinematicCamera>();
		ci.TransitionTo(ci.RaceComplete);
	}
	
	void OnFinishedStateUpdate(float deltaTime)
	{
		// Once the state machine reports more than 2.0 in this state, the post-race UI is shown
		// (with a GameManager) and the machine returns to Lobby.
		if(stateMachine.CurrentStateTime > 2.0f)
		{
			if (GameManager.Instance != null)
			{
				UImanager.Instance.OnPostRace();
			}
			GoToLobby();
		}
	}

	void OnFinishedStateExit()
	{
	}
}
