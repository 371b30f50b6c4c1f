/*
 * Runs the multiplayer lobby menu. It slides between fullscreen, half-screen and minimised
 * layouts, connects to Photon, joins or creates a four-player room, and shows the lobby drivers,
 * name markers and emotes. Open(fullscreen) sets up the lobby scene, then a deferred
 * InitMultiplayer starts the ConnectToPhotonNetwork coroutine, which polls flags set by the PUN
 * callbacks until it reaches the Lobby state. In Lobby, Update moves a shared auto-start deadline
 * earlier as players arrive, and the master client sends the OnStartRace RPC when the deadline
 * passes. Joins and leaves rebuild drivers, markers and the round choice through
 * UpdateOpponentList, and Close or an application pause end the session through
 * ShutDownMultiplayer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrameRel;
using UnityEngine;


public class UIMultiplayerMenu : Photon.MonoBehaviour
{
    public static UIMultiplayerMenu Instance { get; private set; }

    /// <summary>
    /// Layouts accepted by Open; with nullState, Open still runs its shared reset of labels,
    /// bubbles, markers and emote menu, but the switch only logs.
    /// </summary>
    public enum State
    {
        nullState = -1,
        fullscreen,
        halfScreen,
        minimised
    }
    public State uiState;
    public TweenPosition myTween;
    public UI2DSprite background;
    
    public UITexture lobbyTexture;

    public GameObject commonGroup;

    public GameObject halfScreenGroup;
    public TweenAlpha heading;
    public UIButton FindRaceBtn;
    public TweenAlpha halfScreenGraphic;

    public GameObject fullScreenGroup;
    public GameObject debugStartRaceBtn;
    public TweenAlpha fullscreenGraphic;

    public Transform markersGroup;

    public UIMultiplayerHUDMessage multiplayerMessage;
    public UIMultiplayerHUDMessage debugMultiplayerMessage;

    public bool useRTT;
    public int roundIndex = 215;
    public bool showDebugMessages = true;

    public UIMultiplayerLobbyEmoteMenu emoteMenu;

    public bool enableEmoteMenu = true;
    public float lonelyPayoutFrequency = 10f;
    /// <summary>
    /// Seconds ConnectToPhotonNetwork waits for the master-server connection, and then separately
    /// for a room join, before it shows No Connection and gives up.
    /// </summary>
    public float connectionTimeoutSeconds = 10f;
    public float joinRoomTimeoutSeconds = 5f;

    public bool showOpenLabels;

    public UILabel[] playerLabels;
    public UIMultiplayerLobbySpeechBubble[] speechBubbles;
    public UILabel raceCountdownLabel;

    /// <summary>
    /// Photon network time at which the lobby race starts by itself; Double.MaxValue means no
    /// countdown. Every client sets it through the buffered SetAutoStartRaceTime RPC.
    /// </summary>
    protected double autoStartRaceTime;

    /// <summary>
    /// Longest wait before the race starts, indexed by the number of players in the room; Update
    /// only reads it for two or more players, so three players allow at most 20 seconds and four
    /// allow 10.
    /// </summary>
    double[] maxTimeForOpponents = new double[] {
        Double.MaxValue,
        30,
        30,
        20,
        10,
        10,
        10
    };

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Index into the multiplayer round group, picked at random by UpdateLevelSelection and sent as
    /// the round argument of OnStartRace by whichever client issues that RPC.
    /// </summary>
    int selectedRoundIndex;

    /// <summary>
    /// Resets to the half-screen layout with the fullscreen group hidden and no markers or emote
    /// menu.
    /// </summary>
    public void Init()
    {
        commonGroup.SetActive(true);
        halfScreenGroup.SetActive(true);
        fullScreenGroup.SetActive(false);

        ClearAllMarkers();
        emoteMenu.Hide();
    }

    public void Open(State newState)
    {
        // Keeps the device screen awake while the menu is open; Close restores the system setting.
        UnityEngine.Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Clears any pending resume-from-pause flag so a stale one cannot send a freshly opened
        // menu back to the start menu.
        wasInMultiplayerBeforePause = false;
        gameObject.SetActive(true);

        raceCountdownLabel.gameObject.SetActive(false);

        uiState = newState;

        lonelyPayoutTime = lonelyPayoutFrequency / 2;

        // Assumes playerLabels holds at least four entries, one per room slot.
        for (int i = 0; i < 4; i++)
        {
            playerLabels[i].text = string.Empty;
        }

        for (int i = 0; i < speechBubbles.Length; i++)
        {
            speechBubbles[i].gameObject.SetActive(false);
        }

        ClearAllMarkers();
        emoteMenu.Hide();
        
        // A fresh four-slot array is made after ClearAllMarkers, which skips nulling slots when
        // the array does not exist yet on the first Open.
        playerMarkers = new MarkerUI[4];
        
        switch (newState)
        {
            case State.nullState:
                Debug.Log("ignoring request to mp.SwitchTo() since it was undefined!");
                break;

            case State.fullscreen:
                halfScreenGroup.SetActive(false);
                fullScreenGroup.SetActive(true);

                UImanager.Instance.common.driverLives.Close();

                FindRaceBtn.isEnabled = false;

                // The tween slides the panel to x 1375; halfScreen plays it back to its start
                // position, and minimised retargets it to -1375.
                myTween.to = new Vector3(1375, 0, 0);
                myTween.PlayForward();

                halfScreenGraphic.PlayForward();
                heading.PlayForward();

                if (fullscreenGraphic != null)
                {
                    fullscreenGraphic.PlayReverse();
                }

                SetDebugStartRaceButtonActive(true);

                // Invoke with zero delay runs InitMultiplayer later rather than inside this call,
                // so SetupLobbyScene below assigns lobbyScene before the connection coroutine and
                // its UpdateOpponentList use it.
                Invoke("InitMultiplayer", 0f);

                SetupLobbyScene();
                break;

            case State.halfScreen:
                halfScreenGroup.SetActive(true);
                fullScreenGroup.SetActive(false);

                UImanager.Instance.common.driverLives.Open(false);

                FindRaceBtn.isEnabled = true;

                myTween.PlayReverse();

                halfScreenGraphic.PlayReverse();
                heading.PlayReverse();

                if (fullscreenGraphic != null)
                {
                    fullscreenGraphic.PlayForward();
                }

                debugStartRaceBtn.SetActive(false);
                break;
            case State.minimised:
                FindRaceBtn.isEnabled = false;
                myTween.to = new Vector3(-1375, 0, 0);
                myTween.PlayForward();
                break;
        }
    }

    public void Close()
    {
        // Restores the sleep setting that Open overrode.
        UnityEngine.Screen.sleepTimeout = SleepTimeout.SystemSetting;

        gameObject.SetActive(false);

        CloseLobbyScene();

        ClearAllMarkers();

        // Inactive means there is no session to disconnect.
        if (state != MultiplayerState.Inactive)
        {
            ShutDownMultiplayer();
        }
    }

    /// <summary>
    /// Network session stages; ChangeState moves between them and Update only acts in Lobby.
    /// </summary>
    public enum MultiplayerState
    {
        Inactive,
        Connecting,
        Lobby,
        StartingNewGame,
        PlayingGame,
        PostRace,
        ShuttingDown,
    }

    private MultiplayerState state = MultiplayerState.Inactive;

    private void Update()
    {
        if (state == MultiplayerState.Lobby)
        {
            int numPlayers = PhotonNetwork.playerList.Length;

            // master client extends autostart race time when enough players are in the lobby
            if (PhotonNetwork.isMasterClient && 
                numPlayers > 1 &&
                autoStartRaceTime > PhotonNetwork.time + maxTimeForOpponents[numPlayers])
            {
                // Worked case: at network time 100 with three players and no deadline, 100 + 20 =
                // 120 replaces Double.MaxValue; a fourth player joining at 105 gives 105 + 10 =
                // 115, earlier than 120, so it replaces it. The test only moves the deadline
                // earlier, and once set it is not resent each frame.
                double newAutoStartRaceTime = PhotonNetwork.time + maxTimeForOpponents[numPlayers];
                // AllBufferedViaServer routes the call through the server to every client, the
                // master included, and buffers it so players who join later also get the current
                // deadline.
                photonView.RPC("SetAutoStartRaceTime", PhotonTargets.AllBufferedViaServer, newAutoStartRaceTime);
            }

            if (numPlayers <= 1)
            {
                raceCountdownLabel.gameObject.SetActive(false);
                // Dropping back to one player cancels the countdown, so the next second player
                // starts a fresh deadline through the master branch above.
                autoStartRaceTime = Double.MaxValue;
            }
            else
            {
                // With no deadline this difference is huge, so the label stays hidden; it shows
                // only in the last 100 seconds.
                double raceStartCountdown = autoStartRaceTime - PhotonNetwork.time;
                if (raceStartCountdown < 100.0)
                {
                    int raceStartCountdownInteger = Mathf.RoundToInt((float)raceStartCountdown);
                    // Rounding then clamping keeps the label at 1 or more: 7.4 shows 7, and -0.1
                    // rounds to 0 and shows 1.
                    raceStartCountdownInteger = Mathf.Clamp(raceStartCountdownInteger, 1, Int32.MaxValue);

                    raceCountdownLabel.text = "RACE STARTS IN " + raceStartCountdownInteger;
                    raceCountdownLabel.gameObject.SetActive(true);

                    // race start time has been reached, will now start the race
                    if (raceStartCountdown < 0.25 && PhotonNetwork.isMasterClient)
                    {
                        // Sent every frame while the master is still in Lobby; OnStartRace ignores
                        // calls once ChangeState has left Lobby, so repeats have no further
                        // effect.
                        photonView.RPC("OnStartRace", PhotonTargets.All, selectedRoundIndex);
                    }
                }
            }
        }
    }

    private void SetDebugStartRaceButtonActive(bool active)
    {
        active = false;

        if (PhotonNetwork.isMasterClient == false)
        {
            active = false;
        }

        debugStartRaceBtn.SetActive(active);
    }

    [PunRPC]
    public void SetAutoStartRaceTime(double startTime)
    {
        // Applied on every client, the sender included, so all countdowns read the same
        // Photon-time deadline.
        autoStartRaceTime = startTime;
    }

    public void InitMultiplayer()
    {
        // The coroutine below runs on this MonoBehaviour, so its object must be active.
        gameObject.SetActive(true);

        ChangeState(MultiplayerState.Connecting);
        // Started by name so ShutDownMultiplayer can stop it with StopCoroutine using the same
        // string.
        StartCoroutine("ConnectToPhotonNetwork");
    }

    public void ShutDownMultiplayer()
    {
        // Stops a connection attempt in progress so it cannot keep waiting on flags or issue a
        // room join after the disconnect.
        StopCoroutine("ConnectToPhotonNetwork");

        ChangeState(MultiplayerState.ShuttingDown);
        // Any exception from Disconnect is only logged, so the state always ends at Inactive.
        try
        {
            PhotonNetwork.Disconnect();
        }
        catch (Exception ex)
        {
            Debug.LogWarning(ex);
        }
        ChangeState(MultiplayerState.Inactive);
    }

    private void ChangeState(MultiplayerState newState)
    {
        // Requests for the current state are ignored, so the log and the per-state actions below
        // run only on a real change.
        if (state == newState)
        {
            return;
        }

        Debug.Log("[Multiplayer] Changing state from " + state + " to " + newState.ToString());

        state = newState;
        switch (newState)
        {
            case MultiplayerState.Connecting:
                SetDebugStartRaceButtonActive(false);
                break;
            case MultiplayerState.Lobby:
                // A new lobby starts with no deadline, so a value left from an earlier session
                // cannot start a race.
                autoStartRaceTime = Double.MaxValue;
                break;
        }
    }

    /// <summary>
    /// Set when a pause shut down an active session; on resume it sends the player back to the
    /// start menu.
    /// </summary>
    private bool wasInMultiplayerBeforePause = false;

    void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {
            // Regaining focus is handled like resuming from pause; the flag is cleared after use,
            // so a focus event after a resume does nothing more.
            OnApplicationPause(false);
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (state != MultiplayerState.Inactive)
            {
                // The session is torn down as soon as the app pauses, and the flag records that
                // for the resume path.
                ShutDownMultiplayer();
                wasInMultiplayerBeforePause = true;
            }
            else
            {
                wasInMultiplayerBeforePause = false;
            }
        }
        else
        {
            if (wasInMultiplayerBeforePause)
            {
                // State is already Inactive here because ShutDownMultiplayer ran on pause, so
                // Close only hides the menu and clears the lobby view.
                Close();
                UImanager.Instance.modeMenu.Close(false);
                UImanager.Instance.OpenMenu(UImanager.State.startMenu);
                wasInMultiplayerBeforePause = false;
            }
        }
    }
    
    private UIMultiplayerLobbyScene lobbyScene;

    private void SetupLobbyScene()
    {
        // If no lobby scene is loaded, lobbyScene stays null and the lobby texture is left as it
        // was.
        lobbyScene = Component.FindObjectOfType<UIMultiplayerLobbyScene>();

        if (lobbyScene != null)
        {
            RenderTexture sharedRenderTexture = lobbyScene.Open(useRTT);

            // Height follows the scene's aspect ratio: a 1024-wide texture with Aspect 2 gets
            // height 512.
            lobbyTexture.height = Mathf.RoundToInt(lobbyTexture.width / lobbyScene.Aspect);
            lobbyTexture.mainTexture = sharedRenderTexture;
        }
    }

    private void CloseLobbyScene()
    {
        if (lobbyScene != null)
        {
            lobbyScene.Close();
        }
        // The texture reference is dropped even when there is no lobby scene.
        lobbyTexture.mainTexture = null;
    }

    public void OnStartRaceButtonPressed()
    {
        // Presses while connecting or racing do nothing.
        if (state != MultiplayerState.Lobby)
        {
            return;
        }

        // Sends this client's own selectedRoundIndex, which may differ from other clients' because
        // each one picks its round at random.
        photonView.RPC("OnStartRace", PhotonTargets.All, selectedRoundIndex);
    }

    [PunRPC]
    public void OnStartRace(int round)
    {
        if (state != MultiplayerState.Lobby)
        {
            return;
        }

        // Group 7 of the round database holds the multiplayer rounds; the index is checked because
        // it arrives over the network.
        var multiplayerRounds = RoundDatabase.Instance.roundGroups[7].rounds;
        if (round < 0 || round >= multiplayerRounds.Count)
        {
            Debug.LogWarning("Ignoring start race request with invalid round " + round);
            return;
        }
        
        if (PhotonNetwork.isMasterClient)
        {
            // The master closes the room so no new player can join once the race starts.
            PhotonNetwork.room.open = false;
        }
        
        GameManager.Instance.playerSettings.currentRound = multiplayerRounds[round];

        multiplayerMessage.ShowMessage(string.Empty, 4);
        raceCountdownLabel.gameObject.SetActive(false);

        ShowDebugMessage("Starting Race", 3.0f);
        
        GameManager.Instance.state = GameManager.State.MultiplayerRace;
        
        // Leaving Lobby makes further OnStartRace calls and Update's countdown do nothing.
        ChangeState(MultiplayerState.StartingNewGame);

        // Lobby view, markers and debug button are cleaned up in the loading screen's callback, so
        // the lobby stays visible until the loading screen calls back.
        UImanager.Instance.RaceLoadingScreen.Open(true, delegate {
            CloseLobbyScene();
            ClearAllMarkers();
            SetDebugStartRaceButtonActive(false);
        });
    }

    private void SetupEmoteMenu(int numDrivers)
    {
        int localDriverIndex = lobbyScene.GetLocalDriverIndex();
        Transform localPlayerPosition = lobbyScene.GetDriver(localDriverIndex).transform;

        Camera uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        Camera overlayCamera = NGUITools.FindCameraForLayer(localPlayerPosition.gameObject.layer);

        // Projects the local driver's position from its camera into UI space, then restores the
        // menu's original y and z so only x follows the driver.
        Vector3 emoteMenuPosition = emoteMenu.transform.position;
        emoteMenu.transform.OverlayPosition(localPlayerPosition.transform, new Vector3(0, 0, 0), uiCamera, overlayCamera);
        emoteMenu.transform.SetPositionY(emoteMenuPosition.y);
        emoteMenu.transform.SetPositionZ(emoteMenuPosition.z);
        
        emoteMenu.Show(localDriverIndex, numDrivers);
    }
    
    /// <summary>
    /// Plays a random emote from the group on the local driver and, only if one played, tells the
    /// other clients the chosen emote name with no speech text.
    /// </summary>
    public void OnLocalEmote(UIMultiplayerLobbyEmoteInput.EmoteGroup emoteGroup)
    {
        Debug.Log("Local emote: " + emoteGroup);

        string emoteName;

        int localDriverIndex = lobbyScene.GetLocalDriverIndex();
        bool played = lobbyScene.GetDriver(localDriverIndex).PlayRandomEmote(emoteGroup, out emoteName);

        if (played)
        {
            photonView.RPC("OnRemoteEmote", PhotonTargets.Others, localDriverIndex, emoteName, string.Empty);
        }
    }
    
    public bool OnLocalEmote(string emoteName, string emoteSpeechMessage)
    {
        Debug.Log("Local emote: " + emoteName);

        int localDriverIndex = lobbyScene.GetLocalDriverIndex();

        float emoteTime = 2.0f;
        
        // A message with no emote name is sent as speech only, and emoteTime keeps its default of
        // 2 seconds.
        bool speechOnly = string.IsNullOrEmpty(emoteName) && !string.IsNullOrEmpty(emoteSpeechMessage);
        
        // For a named emote, PlayEmote reports whether it played and how long it lasts, which
        // times EnableOptions on the menu. If it fails, nothing is sent and false is returned.
        if (speechOnly || lobbyScene.GetDriver(localDriverIndex).PlayEmote(emoteName, out emoteTime))
        {
            emoteMenu.Invoke("EnableOptions", emoteTime);
            photonView.RPC("OnRemoteEmote", PhotonTargets.Others, localDriverIndex, emoteName, emoteSpeechMessage);

            if (string.IsNullOrEmpty(emoteSpeechMessage) == false)
            {
                speechBubbles[localDriverIndex].ShowMessage(emoteSpeechMessage);
            }
            
            return true;
        }
        
        return false;
    }

    [PunRPC]
    public void OnRemoteEmote(int driverIndex, string emoteName, string emoteSpeechMessage)
    {
        Debug.Log("Remote emote: " + driverIndex + ", " + emoteName);
        // Checked because the index comes from another client; the bound is speechBubbles.Length,
        // the array indexed below.
        if (lobbyScene == null || driverIndex < 0 || driverIndex >= speechBubbles.Length)
        {
            Debug.LogWarning("Ignoring remote emote with invalid driver index " + driverIndex);
            return;
        }
        lobbyScene.GetDriver(driverIndex).PlayEmote(emoteName);
        
        if (string.IsNullOrEmpty(emoteSpeechMessage) == false)
        {
            speechBubbles[driverIndex].ShowMessage(emoteSpeechMessage);
        }
    }
    
    public IEnumerator ConnectToPhotonNetwork()
    {
        // Cleared before connecting; OnConnectedToMaster sets it and the loop below polls it.
        connectedToNetwork = false;

        multiplayerMessage.ShowMessage("Connecting...", 11);
        ShowDebugMessage("Connecting to network", 99f);

        // Connect to GameCenter to get the users name and game center ID

        localPlayerInfo = GameManager.Instance.playerSettings;
        localPlayerInfo.driverRaceNumber = localPlayerInfo.Driver.raceNumber;
        localPlayerInfo.gameCenterID = GameServices.localPlayerId();
        Debug.Log("Local Player GameCenterID = " + localPlayerInfo.gameCenterID);

        // Uses the game-services display name when one exists, otherwise the selected driver's
        // display name.
        string displayName = GameServices.LocalPlayerName();
        if (!string.IsNullOrEmpty(displayName))
        {
            Debug.Log("Setting player name to GameCenter name: \"" + displayName + "\"");
            localPlayerInfo.name = displayName;
        }
        else
        {
            localPlayerInfo.name = localPlayerInfo.Driver.displayName;
        }

        // With automatic lobby joining off, the client stays on the master server, where
        // JoinRandomRoom can be called once OnConnectedToMaster fires.
        PhotonNetwork.autoJoinLobby = false;
        PhotonNetwork.playerName = localPlayerInfo.name;

        // Published before connecting so other clients can rebuild this player's info in
        // UpdateOpponentList.
        PhotonNetwork.SetPlayerCustomProperties(localPlayerInfo.GetHashTable());

        // A false return means the connect request could not be started, so the attempt ends
        // without waiting.
        if (PhotonNetwork.ConnectUsingSettings("v1.6.2") == false)
        {
            multiplayerMessage.ShowMessage("No Connection...", 5);
            ShowDebugMessage("Connection failed!", 3f);
            yield break;
        }
        
        float timeAtConnectRequest = Time.time;
        // Polls once per frame; with the default 10 seconds, a request made at Time.time 3 gives
        // up once Time.time passes 13.
        while (!connectedToNetwork)
        {
            if (Time.time - timeAtConnectRequest > connectionTimeoutSeconds)
            {
                multiplayerMessage.ShowMessage("No Connection...", 5);
                ShowDebugMessage("Connection timed out!", 3f);
                yield break;
            }
            
            yield return null;
        }

        joinedRoom = false;
        joinGameFailed = false;

        ShowDebugMessage("Joining room", 99f);
        // If no room is free, OnPhotonRandomJoinFailed creates one, and joining it fires
        // OnJoinedRoom, which ends the wait below.
        PhotonNetwork.JoinRandomRoom();


        float timeAtJoinRequest = Time.time;
        while (!joinedRoom)
        {
            // A join failure from OnPhotonJoinRoomFailed ends the wait early instead of running
            // out the timeout.
            if (Time.time - timeAtJoinRequest > joinRoomTimeoutSeconds || joinGameFailed)
            {
                multiplayerMessage.ShowMessage("No Connection...", 5);
                ShowDebugMessage("Join room timed out!", 3f);
                yield break;
            }

            yield return null;
        }

        Debug.Log("Successfully joined room!");
        multiplayerMessage.ShowMessage("Waiting for drivers...", 9999);
        ShowDebugMessage("Waiting for players", 9999f);

        // Entering Lobby resets the auto-start deadline before the first opponent list refresh.
        ChangeState(MultiplayerState.Lobby);

        UpdateOpponentList();
    }

    /// <summary>
    /// Called by PUN when the master-server connection is ready; ends the first wait in
    /// ConnectToPhotonNetwork.
    /// </summary>
    public void OnConnectedToMaster()
    {
        Debug.Log("OnConnectedToMaster()");
        connectedToNetwork = true;
    }

    public void OnJoinedLobby()
    {
        joinedLobby = true;
    }

    public void OnJoinedRoom()
    {
        Debug.Log("OnJoinedRoom");
        joinedRoom = true;
        joinedGame = true;
    }

    public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Debug.Log("OnPhotonJoinRoomFailed()");
        joinGameFailed = true;
    }

    public void OnPhotonRandomJoinFailed()
    {
        ShowDebugMessage("No open rooms found, creating a room...", 3f);

        // A null room name lets the server choose one; the room holds four players and is open and
        // visible to random joins.
        RoomOptions options = new RoomOptions();
        
        options.maxPlayers = 4;
        options.isOpen = true;
        options.isVisible = true;
        PhotonNetwork.CreateRoom(null, options, TypedLobby.Default);
    }

    public void OnLeftRoom()
    {
        leftRoom = true;
    }

    /// <summary>
    /// Joins and leaves both rebuild the lobby from the current player list.
    /// </summary>
    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        UpdateOpponentList();
    }

    public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        UpdateOpponentList();
    }

    private PlayerInfo localPlayerInfo;

    /// <summary>
    /// Set by the PUN callbacks; connectedToNetwork, joinedRoom and joinGameFailed drive the waits
    /// in ConnectToPhotonNetwork.
    /// </summary>
    private bool connectedToNetwork;
    private bool connectionTimedOut;
    private bool joinedRoom;
    private bool joinedGame;

    private bool joinGameFailed;
    private bool leftRoom;
    private bool joinedLobby;

    private void UpdateOpponentList()
    {
        // Outside a room there is no player list, so nothing changes.
        if (!PhotonNetwork.inRoom)
        {
            return;
        }

        PhotonPlayer[] playerList = PhotonNetwork.playerList;
        
        PlayerInfo[] playerInfoList = new PlayerInfo[playerList.Length];

        string outputMessage = "Waiting for players!\n" + playerList.Length + " connected";

        for (int i = 0; i < playerList.Length; i++)
        {
            PhotonPlayer player = playerList[i];
            // Each player's info is rebuilt from the custom properties they published in
            // ConnectToPhotonNetwork.
            PlayerInfo playerInfo = new PlayerInfo(player.customProperties, player.isLocal, player.ID);

            playerInfoList[i] = playerInfo;

            outputMessage += "\n" + player.ID + ". " + playerInfo.name +
                      ", " + playerInfo.Driver.displayName +
                      ", " + playerInfo.Kart.displayName;

            var loadedDriverCosmetics = ItemDatabase.Instance.GetCosmeticsFromSerialised(playerInfo.driverCosmetics);

            foreach (CosmeticData loadedCosmetic in loadedDriverCosmetics)
            {
                outputMessage += "/" + loadedCosmetic.displayName;
            }

            var loadedKartCosmetics = ItemDatabase.Instance.GetCosmeticsFromSerialised(playerInfo.kartCosmetics);

            foreach (CosmeticData loadedCosmetic in loadedKartCosmetics)
            {
                outputMessage += "/" + loadedCosmetic.displayName;
            }
        }

        ShowDebugMessage(outputMessage, 999f);

        lobbyScene.RefreshAllDrivers(playerInfoList);

        List<PlayerInfo> sortedPlayerInfoList = new List<PlayerInfo>(playerInfoList);
        // Sorting by network ID gives markers the same slot order on every client, with the lowest
        // ID in slot 0.
        sortedPlayerInfoList.Sort(delegate(PlayerInfo a, PlayerInfo b) { return a.NetworkID.CompareTo(b.NetworkID); });

        for (int i = 0; i < 4; i++)
        {
            // remove existing markers
            if (playerMarkers[i] != null)
            {
                // DestroyImmediate does not null the slot, but Unity's null test reports a
                // destroyed object as null, so the check below still creates a replacement for
                // each occupied slot.
                DestroyImmediate(playerMarkers[i].gameObject);
            }
            
            // add new markers
            if (i < sortedPlayerInfoList.Count)
            {
                playerLabels[i].text = string.Empty;

                if (playerMarkers[i] == null)
                {
                    Transform markerParentTransform = lobbyScene.driverPositions[i].FindFirstChild("Head01");

                    // The marker arrives through a callback; if the menu was closed meanwhile it
                    // is not stored, otherwise it fills its slot at that slot's label position.
                    MarkerUI.CreateMarkerFromGameCenter(sortedPlayerInfoList[i], i, markerParentTransform, markersGroup, lobbyScene.renderCamera, (marker, index) =>
                    {
                        if (!gameObject.activeInHierarchy)
                        {
                            return;
                        }
                        
                        playerMarkers[index] = marker;
                        playerMarkers[index].transform.localPosition = playerLabels[index].transform.localPosition;
                        marker.OnEnteredScreen();
                    });
                }
            }
            else if (showOpenLabels)
            {
                // Without showOpenLabels, empty slots keep the empty text set by Open.
                playerLabels[i].text = "Open...";
            }
        }

        SetDebugStartRaceButtonActive(playerList.Length > 0 && state == MultiplayerState.Lobby);

        UpdateLevelSelection(playerInfoList);

        if (enableEmoteMenu)
        {
            SetupEmoteMenu(playerInfoList.Length);
        }
    }

    private void ClearAllMarkers()
    {
        // Passing true includes inactive markers, so hidden ones are destroyed too; the slots are
        // then nulled so later checks start empty.
        MarkerUI[] markers = markersGroup.GetComponentsInChildren<MarkerUI>(true);
        foreach (MarkerUI marker in markers)
        {
            DestroyImmediate(marker.gameObject);
        }

        if (playerMarkers != null)
        {
            for (int i = 0; i < 4; i++)
            {
                playerMarkers[i] = null;
            }
        }
    }

    private void ShowDebugMessage(string message, float timeout)
    {
        if (showDebugMessages)
        {
            debugMultiplayerMessage.ShowMessage(message, timeout);
        }
    }

    private void UpdateLevelSelection(PlayerInfo[] players)
    {
        var multiplayerRounds = RoundDatabase.Instance.roundGroups[7].rounds;
        int roundCount = multiplayerRounds.Count;
        
        // The integer Random.Range excludes the upper bound, so 5 rounds give 0 to 4; with no
        // rounds it returns 0, which OnStartRace rejects.
        selectedRoundIndex = UnityEngine.Random.Range(0, roundCount);
        
        Debug.Log("Selecting Random Track! Round = " + selectedRoundIndex + "Count = " + roundCount);
    }

    private MarkerUI[] playerMarkers;

    private float lonelyPayoutTime;


}
