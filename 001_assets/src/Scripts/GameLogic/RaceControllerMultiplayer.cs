/*
 * Runs a networked race over Photon: it starts the race only once every player is ready, keeps
 * race positions in sync, and sets a catch-up boost. Awake pins the view ID, pushes the start time
 * far ahead and starts a loop. In that loop the master client sends a numbered ping once a second,
 * and clients that have called SetLocalPlayerReadyForStart answer it. When the master has a reply
 * from every player within three seconds, it broadcasts a shared start time. During the race the
 * master blends each racer's progress to a common moment, sorts the racers and broadcasts
 * ID/position pairs; other clients apply these and report the change on their next
 * UpdateRacePositions call.
 */
using System.Collections.Generic;
using BrameRel;
using System;
using System.Linq;
using System.Collections;
using UnityEngine;

public class RaceControllerMultiplayer : RaceController
{
	private const string waitingForPlayersMessage = "Waiting for players...";

	private List<int> readyPlayers;
	private bool waitingForOtherPlayers;
	private bool localPlayerReady;
	private int pingCode;
	private IEnumerator pingRoutine;
	private bool racePositionsChanged;

	public static int[] CoinAwards = new int[] { 50, 40, 30, 20, 10, 10, 10, 10, 10, 10 };
	public static int GetAwardAmount( int racePosition )
	{
		// Positions are 1-based, so position 1 reads index 0 (50 coins); 0 or below also gives 50,
		// and 12 clamps to index 9 (10 coins).
		return CoinAwards[Mathf.Clamp(racePosition -1, 0, CoinAwards.Length - 1)];
	}

	void Awake()
	{
		var photonView = gameObject.EnsureComponent<PhotonView>();
		// A fixed view ID means every client gets the same ID, so the RPCs below reach this object
		// on each of them.
		photonView.viewID = 900;
		readyPlayers = new List<int>();

		// Keeps GetTimeUntilRaceStart large and positive until SetRaceStartTime replaces this
		// value.
		raceStartTime = PhotonNetwork.time + 99999;
		waitingForOtherPlayers = true;
		localPlayerReady = false;

		pingRoutine = PingForReadyPlayers();
		StartCoroutine(pingRoutine);
	}

	#region Game state control

	public override void OnRaceSceneInitialized()
	{
		// Resumes dispatch of incoming Photon messages, including any held while dispatch was off.
		PhotonNetwork.isMessageQueueRunning = true;
	}

	public override void SetLocalPlayerReadyForStart()
	{
		localPlayerReady = true;
		UpdateBannerMessage(waitingForPlayersMessage, 99);
    }

	public override bool IsWaitingForOtherPlayers()
	{
		return waitingForOtherPlayers;
	}

	public override float GetTimeUntilRaceStart()
	{
		return (float)(raceStartTime - PhotonNetwork.time);
	}

	public override void OnLobbyEntered()
	{
		if (UIMultiplayerMenu.Instance != null)
		{
			UIMultiplayerMenu.Instance.ShutDownMultiplayer();
		}
	}

	#region Startup PINGPONG code

	IEnumerator PingForReadyPlayers()
	{
		// With view ID 900 the codes start at 9000000, so the first ping sent is 9000001.
		this.pingCode = photonView.viewID * 10000;
		while (true)
		{
			yield return new WaitForSeconds(1f);

			//Master pings all players until they all respond.
			if (PhotonNetwork.isMasterClient)
			{
				this.pingCode++;

				Debug.Log("Master: pinging for ready players (ping code = " + pingCode +")");
				// Cleared before each new ping, so only replies carrying the current code are
				// counted.
				readyPlayers.Clear();
				photonView.RPC("PingReadyPlayer", PhotonTargets.AllViaServer, this.pingCode);

				double timeout = PhotonNetwork.time + 3;
				while (PhotonNetwork.time < timeout)
				{
					yield return new WaitForSeconds(0.2f);

					// Duplicate replies are filtered out in PingRespondReadyPlayer, so this count
					// equals the number of distinct ready players.
					if (readyPlayers.Count == PhotonNetwork.playerList.Length)
					{
						Debug.Log("Master: all racers ready, Starting race!");
						// The start time is on PhotonNetwork.time, the shared network clock, so
						// every client counts down to the same moment; AllViaServer also delivers
						// it to the master.
						photonView.RPC("SetRaceStartTime", PhotonTargets.AllViaServer, PhotonNetwork.time + 3.5);
						yield break;
					}
				}
			}
		}
	}

	[PunRPC]
	public void PingReadyPlayer(int pingCode)
	{
		Debug.Log("[PunRPC] PingReadyPlayer(" + pingCode + ") received");

		//Player pings master to let it know they're ready!
		if (localPlayerReady)
		{
			// The ping code is echoed back so the master can reject replies to an older ping.
			photonView.RPC("PingRespondReadyPlayer", PhotonTargets.MasterClient, PhotonNetwork.player.ID, pingCode);
		}
	}

	[PunRPC]
	public void PingRespondReadyPlayer(int playerNetworkID, int pingCode)
	{
		//Make sure everyone is on the same page here, by using pingcodes.
		if (this.pingCode == pingCode && !readyPlayers.Contains(playerNetworkID))
		{
			Debug.Log("[PunRPC] PingRespondReadyPlayer(" + playerNetworkID + ") received");
			readyPlayers.Add(playerNetworkID);
		}
	}

	[PunRPC]
	public void SetRaceStartTime(double time)
	{
		Debug.Log("[PunRPC] SetRaceStartTime(" + time + ") received at " + PhotonNetwork.time);
        waitingForOtherPlayers = false;
		raceStartTime = time;
		// Stops the ping loop on clients where it is still running.
		StopCoroutine(pingRoutine);
        UpdateBannerMessage(string.Empty, 99);
    }

	#endregion

	#endregion Game state control


	#region Race Position Code

	public override bool UpdateRacePositions(List<Racer> racers)
	{
		// On non-masters this only reports, once, whether SetRacePositions applied new positions
		// since the last call.
		if (!PhotonNetwork.isMasterClient)
		{
			bool ret = racePositionsChanged;
			racePositionsChanged = false;
			return ret;
		}

		//Determine a cutoff time from where to start comparing new race progress to older progress.
		double timeMin = double.MaxValue;
		foreach (var racer in racers)
		{
			// Every racer needs at least two samples to blend between; otherwise this update is
			// skipped.
			if (racer.progressMap.Count < 2)
			{
				return false;
			}
			// timeMin is the earliest of the racers' newest sample times, the latest moment for
			// which every racer has data.
			timeMin = timeMin.Min(racer.progressMap.Last.Value.time);
		}

		//For each racer, traverse progressMap until we hit timeMin
		foreach (var racer in racers)
		{
			var progressOld = racer.progressMap.First.Value;
			var progressNew = racer.progressMap.Last.Value;
			// Finds the latest sample before timeMin and the earliest sample at or after it.
			foreach (var progress in racer.progressMap)
			{
				if (progress.time < timeMin && progress.time > progressOld.time)
				{
					progressOld = progress;
				}
				else if (progress.time >= timeMin && progress.time < progressNew.time)
				{
					progressNew = progress;
				}
			}

			//Blend between progressNew and progressOld based on timeMin.
			float t = (float)((timeMin - progressOld.time) / (progressNew.time - progressOld.time));
			// lapProgress can't be blended across a lap boundary. Returning here leaves later
			// racers unchanged and sends no positions.
			if (progressOld.lap != progressNew.lap)
			{
				return false;
			}

			float blendedLapProgress = Mathf.Lerp(progressOld.lapProgress, progressNew.lapProgress, t);
			racer.SetEncodedRaceProgress(progressOld.lap, blendedLapProgress);
		}

		//After we've updated all the current progress, calculate race positions.
		var encodedRaceInfo = new byte[racers.Count * 2];
		int bInfo = 0;
		bool changed = false;
		int remotePosition = 1;
		var sortedRacers = racers;
		// Sort works in place, so the caller's list is reordered.
		sortedRacers.Sort(Racer.RaceProgressComparison);

		foreach (var racer in sortedRacers)
		{
			// The master compares against its own positions, which change only when the broadcast
			// RPC comes back to it.
			if (racer.RacePosition != remotePosition)
			{
				changed = true;
			}

			// Each racer takes two bytes, ID then position, so both values must fit in 0–255.
			encodedRaceInfo[bInfo++] = (byte)racer.NetworkID;
			encodedRaceInfo[bInfo++] = (byte)remotePosition;
			remotePosition++;
		}

		if (changed)
		{
			photonView.RPC("SetRacePositions", PhotonTargets.AllViaServer, encodedRaceInfo);
			return true;
		}
		else
		{
			return false;
		}
	}

	[PunRPC]
	public void SetRacePositions(byte[] encodedRaceInfo)
	{
		if (encodedRaceInfo == null)
		{
			return;
		}

		racePositionsChanged = true;
		// The i + 1 bound skips a trailing odd byte.
		for (int i = 0; i + 1 < encodedRaceInfo.Length; i+= 2)
		{
			int networkID = encodedRaceInfo[i];
			int RacePosition = encodedRaceInfo[i + 1];
            // Pairs whose ID matches no known racer are skipped.
            Racer racer = RaceManager.Instance.Racers.Find(r => r.NetworkID == networkID);
            if (racer != null)
            {
                racer.RacePosition = RacePosition;
            }
		}
	}

	#endregion

	// Unity Multiplayer hotfix:
	// Manually disconnecting from the server seems to fix the infinite loading screen issue nicely.
	void OnApplicationFocus( bool focusStatus )
	{
		if (focusStatus)
		{
			OnApplicationPause(false);
		}
	}

	void OnApplicationPause( bool pause )
	{
		if (pause)
		{
			try
			{
				PhotonNetwork.Disconnect();
			}
			catch (Exception ex)
			{
				Debug.LogWarning(ex);
			}
		}
	}

	private void UpdateBannerMessage(string message, float timeout)
	{
        var widget = UImanager.Instance.racingHUD.widgetSet as UIHUDwidgetMultiplayer;
        UIMultiplayerHUDMessage banner = widget.bannerMessage;
        if (banner != null)
        {
            // An empty message hides the banner, as SetRaceStartTime does when the race starts.
            if (!string.IsNullOrEmpty(message))
            {
                banner.ShowMessage(message, timeout);
            }
            else
            {
                banner.Hide();
            }
        }
	}

    public override void UpdateCatchupBoost(List<Racer> racers, bool allowCatchup)
    {
        float numRacers = racers.Count;
        foreach (Racer racer in racers)
        {
            float boost = 1;
            if (allowCatchup)
            {
                float position = 0;
                if (numRacers > 1)
                {
                    // With 4 racers, third place gives (3-1)/3 ≈ 0.67; the leader gets 0 and the
                    // last racer 1.
                    position = (racer.RacePosition - 1) / (numRacers - 1);
                }
                boost = this.normalisedCatchup.Evaluate(position);
            }
            // Without catch-up every racer gets a neutral multiplier of 1.
            racer.Vehicle.airResistanceMultiplierCatchup = boost;
        }
    }
}
