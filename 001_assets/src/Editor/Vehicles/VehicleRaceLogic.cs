/*
 * Tracks a vehicle's place along the track's centre spline and racing line every frame. It uses
 * the spline parameter warmUpTime to detect wrong-way driving, lap completion, driving backwards
 * over the line and straying too far from the track. The local human's car is re-dropped onto the
 * track when these checks fail and picks up track items near its spline position. warmUpTime
 * starts at -1, which means not yet sampled, while maxLapProgression records the furthest point
 * reached in the current lap. Re-drops and lap completions made by the owning client are sent to
 * the other clients as Photon RPCs. The class also exposes look-ahead markers along both splines
 * and draws a debug race-info window.
 */
using UnityEngine;
using BrameRel;

public class VehicleRaceLogic : Photon.MonoBehaviour, BrameRel.RaceTrack.IDynamicTrackObject {

	#region public member vars
	public Racer racerInfo;

	/// <summary>
	/// -1 means not yet sampled; Update skips lap logic while either the previous or the current
	/// value is -1.
	/// </summary>
	public float warmUpTime = -1f; //time along spline to start from
	public float maxDistFromTrackForRedrop = 30f;


	/// <summary>
	/// Set each Update from the unwrapped spline parameter.
	/// </summary>
	public BrameRel.RaceTrack.TrackSpline.Transform TrackMarker {
		get; private set;
	}

	public float SplineTime {
		get { return warmUpTime; }
	}

	/// <summary>
	/// Passed by ref to the nearest-point search on each call, and reset to 0 by ReDropVehicle.
	/// </summary>
	public float lastDeltaSplineStep;

	public bool showInfoUI;
	public Rect windowRect = new Rect(380, 10, 380, 100);
	public Texture uiWrongWay;
	#endregion

	#region member vars
	private BrameRel.RaceTrack.RaceTrack track;

	private bool _wrongWay;

	//racing line coords
	public BrameRel.RaceTrack.TrackSpline.Transform RacingLineMarker {
		get; private set;
	}
	public float racingLineWarmUpTime = -1f; //time along spline to start from
	public float racingLineLastDeltaSplineStep;


	#region powerup stuff

	public PowerupBase carriedPowerup;

	#endregion
	#endregion



	#region Demo stuff

	public bool IsDemo { get; set ;}
	#endregion

	public bool wrongWay {
		get {
			return _wrongWay;
		}
		set {
			// Acts only on a change, so the HUD hears about each transition once, and only for the
			// local human when a UImanager exists.
			if (value != _wrongWay) {
				_wrongWay = value;
				if (UImanager.Instance != null && racerInfo.IsLocalHuman()) {
					UImanager.Instance.racingHUD.OnWrongWay(_wrongWay);
				}
			}
		}
	}

	#region Monobehaviour

	void Start() {
		track = BrameRel.RaceTrack.RaceTrack.Instance;
		if (racerInfo == null)
			racerInfo = new Racer() { Name = "testPlayer", State = Racer.RaceState.Racing };
		racerInfo.ResetLapData();

		//setup path stuff
		racingLineWarmUpTime = track.RacingLine.GetInitialWarmUpTimeAccurate(transform.position);
		// The first racing-line estimate and a 0.1 starting step seed the refining search below.
		racingLineLastDeltaSplineStep = 0.1f;
		// A NaN position is reset to the origin before the searches read it.
		if (float.IsNaN(transform.position.x))
			transform.position = Vector3.zero;


		// This call passes two extra limits, MaxT - 10 and positive infinity, which the per-frame
		// calls in Update leave out.
		track.RacingLine.GetNearestPointOnSpline(transform.position, ref racingLineWarmUpTime, ref racingLineLastDeltaSplineStep, track.RacingLine.MaxT - 10f, float.PositiveInfinity);
	}


	void Update() {
		// The previous frame's wrapped parameter, used to detect jumps across the start/finish
		// line.
		float oldPos = warmUpTime;

		track.centreSpline.GetNearestPointOnSpline(transform.position, ref warmUpTime, ref lastDeltaSplineStep);
		// The marker is taken from the parameter before wrapping; only the stored value is wrapped
		// afterwards.
		TrackMarker = track.centreSpline.Interpolate(warmUpTime);
		warmUpTime = track.centreSpline.WrapT(warmUpTime);

		track.RacingLine.GetNearestPointOnSpline(transform.position, ref racingLineWarmUpTime, ref racingLineLastDeltaSplineStep);
		RacingLineMarker = track.RacingLine.Interpolate(racingLineWarmUpTime);
		racingLineWarmUpTime = track.RacingLine.WrapT(racingLineWarmUpTime);

		//check if we are driving wrong way
		Vector3 dir = transform.forward;
		Vector3 trackDir = TrackMarker.at;
		// Heights are flattened, so slopes don't count; a dot product of 0 or less, meaning
		// sideways or backwards, counts as wrong way.
		dir.y = 0;
		trackDir.y = 0;
		wrongWay = Vector3.Dot(dir, trackDir) <= 0f;

		//track lapping
		if (racerInfo.State == Racer.RaceState.Racing) { 
			racerInfo.TotalRaceTime += RaceManager.DeltaTime;
			// Lap time only starts counting once CurrentLap is above 0.
			if (racerInfo.CurrentLap > 0)
				racerInfo.CurrentLapTime += RaceManager.DeltaTime;

			//Check we haven't fallen off track
			if (racerInfo.IsLocalHuman()) { 
				// Only the local human is re-dropped, at maxLapProgression, the furthest point
				// reached this lap.
				if (Vector3.Distance(transform.position, TrackMarker.pos) > maxDistFromTrackForRedrop) {
					Debug.Log("[VehicleRaceLogic] Vehicle off track! Re dropping...");
					ReDropVehicle(maxLapProgression);
				}
			}

			if (oldPos != -1f && warmUpTime != -1f) {
				racerInfo.CurrentLapProgression = warmUpTime;
				racerInfo.UpdateEncodedRaceProgress();

				// A jump from below 1 to above 2, for example 0.4 to near MaxT, means the car
				// crossed the line backwards.
				if (oldPos < 1f && warmUpTime > 2f) { //we have un-lapped, respawn
					if (racerInfo.IsLocalHuman()) { 
						Debug.Log("[VehicleRaceLogic] Vehicle un lapping! Re dropping...");
						ReDropVehicle(maxLapProgression);
					}
				} else { 
					// The forward wrap, for example 35.2 to 0.1, completes a lap and resets the
					// furthest point to the new value; demo cars don't log laps.
					maxLapProgression = Mathf.Max(maxLapProgression, warmUpTime);
					if (oldPos > 2f && warmUpTime < 1f && warmUpTime >= 0f) { //we've sampled momentarily over the start/finish line
						maxLapProgression = warmUpTime;
						if (!IsDemo)
							OnLapCompleted();
					} else if (warmUpTime < maxLapProgression - 0.25f) { //lets assume we are backtracking and redrop 
						if (racerInfo.IsLocalHuman()) { 
							Debug.Log("[VehicleRaceLogic] Vehicle back tracking! Re dropping...");
							ReDropVehicle(maxLapProgression);
						}
					}
				}
			}

			//See if we've hit any trackitems
			if (racerInfo.IsLocalHuman()) { 
				// Items are first picked by spline range, ±0.3 around the car's parameter clamped
				// to [0, MaxT], then by world distance against each item's collisionRadius; an
				// item is removed only when its collision handler returns true.
				float detectionRange = 0.3f;

				BrameRel.RaceTrack.TrackItemManager iManager = track.gameObject.GetComponent<BrameRel.RaceTrack.TrackItemManager>();
				BrameRel.RaceTrack.TrackItem[] itemsInRange = iManager.GetAllItemsInRange(Mathf.Max(0, warmUpTime - detectionRange), Mathf.Min(track.centreSpline.MaxT, warmUpTime + detectionRange),BrameRel.RaceTrack.TrackItemInfo.CollisionType.CollideWithPlayer);
				foreach (BrameRel.RaceTrack.TrackItem item in itemsInRange) {
					if (Vector3.Distance(item.transform.position, transform.position) < item.collisionRadius) {
						if (item.OnCollideWithVehicle(gameObject.GetInterface<BrameRel.RaceTrack.ITrackCollidable>())) {
							iManager.RemoveItem(item);
						}
					}
				}
			}
		}
	}
	#endregion

	#region interface implementation
	public BrameRel.RaceTrack.TrackSpline.Transform GetAdvancedTrackMarker(float advance) {
		// Advance is in spline units and wraps past the end.
		float t = track.centreSpline.WrapT(warmUpTime + advance);
		return track.centreSpline.Interpolate(t);
	}

	public BrameRel.RaceTrack.TrackSpline.Transform GetRacingLineMarker() {
		return RacingLineMarker;
	}

	public BrameRel.RaceTrack.TrackSpline.Transform GetAdvancedTrackMarker(float t, float advanceInMetres) {
		// Steps t forward by 0.1 until the straight-line distance from the start point reaches
		// advanceInMetres; a value of 0 or less returns the marker at t. The distance is a chord,
		// not a path length.
		Vector3 pos = track.centreSpline.InterpolatePos(t);
		Vector3 newPos = pos;
		while (Vector3.Distance(newPos, pos) < advanceInMetres) {
			t = track.centreSpline.WrapT(t + 0.1f);
			pos = track.centreSpline.InterpolatePos(t);
		} 
		return track.centreSpline.Interpolate(t);
	}

	public BrameRel.RaceTrack.TrackSpline.Transform GetAdvancedRacingLineMarker(float t, float advanceInMetres) {
		Vector3 pos = track.RacingLine.InterpolatePos(t);
		Vector3 newPos = pos;
		while (Vector3.Distance(newPos, pos) < advanceInMetres) {
			// Unlike the centre-spline version, t is not wrapped here.
			t += 0.1f;
			pos = track.RacingLine.InterpolatePos(t);
		}
		return track.RacingLine.Interpolate(t); 
	}

	public BrameRel.RaceTrack.TrackSpline.Transform GetAdvancedRacingLineMarker(float advanceInMetres) {
		// Starts from the car's current racing-line parameter and marker.
		float t = racingLineWarmUpTime;
		Vector3 pos = RacingLineMarker.pos;
		Vector3 newPos = pos;
		while (Vector3.Distance(newPos, pos) < advanceInMetres) {
			t += 0.1f;
			pos = track.RacingLine.InterpolatePos(t);
		}
		return track.RacingLine.Interpolate(t); 
	}
	#endregion



	#region powerup stuff

	public void UseCurrentItem() {

		// The powerup is cleared only if the manager accepts its use; the HUD is told only when
		// this is the local player's vehicle.
		if (carriedPowerup != null && PowerupManager.Instance.OnVehicleUsedPowerup(GetComponent<VehicleBase>(), carriedPowerup)) {
			//tell ui
			if (UImanager.Instance != null && GetComponent<VehicleBase>() == RaceManager.Instance.LocalPlayer.Vehicle) {
				UImanager.Instance.racingHUD.OnLocalPlayerUsePowerUp(carriedPowerup);
			}

			carriedPowerup = null;
		}
	}
	#endregion

	#region debug draw

	protected void OnDrawGizmos() {
		// track is null until Start has run.
		if (track == null)
			return;
		
		Gizmos.color = Color.magenta;

		Gizmos.DrawSphere(TrackMarker.pos, 0.1f);


		Gizmos.color = Color.red;
		Gizmos.DrawLine(TrackMarker.pos, TrackMarker.pos + TrackMarker.up);
		Gizmos.DrawLine(TrackMarker.pos, TrackMarker.pos + TrackMarker.at);
	}
	#endregion

	#region race logic


	public void ReDropVehicle() {
		// Re-drops at the car's current spline position.
		ReDropVehicle(warmUpTime);
	}

	/// <summary>
	/// Marked PunRPC so remote copies run the same method; only the owner re-broadcasts, so
	/// receivers don't send it again.
	/// </summary>
	[PunRPC]
	public void ReDropVehicle(float splineTime) {
		BrameRel.RaceTrack.TrackSpline.Transform t = track.centreSpline.Interpolate(splineTime);

		if (GetComponent<VehicleBase>() != null) {
			// A random lateral offset of ±4 along the marker's right vector, with the car facing
			// along the track.
			float dropX = UnityEngine.Random.Range(-4f, 4f);
			GetComponent<VehicleBase>().ReDrop(t.pos + (t.right * dropX), t.at);
		}

		// Resetting the parameter and step makes the next search start from the drop point.
		warmUpTime = splineTime;
		lastDeltaSplineStep = 0f;

		if (photonView != null && photonView.isMine) { 
			photonView.RPC("ReDropVehicle", PhotonTargets.Others, splineTime);
		}
	}

	public bool IsControllable() {
		return racerInfo.State == Racer.RaceState.Racing;
	}


	#endregion

	#region debug UI

	void OnGUI() {
		if (showInfoUI) { 
			// Fixed window ID 6.
			windowRect = GUI.Window(6, windowRect, DrawRaceInfoWindow, "Race Info");

			if (carriedPowerup != null) {
				Rect boxRect = new Rect(128, 18, 100,100);

				GUI.DrawTexture(boxRect, carriedPowerup.icon.texture);
			}

			if (wrongWay) {
				if (uiWrongWay == null)
					uiWrongWay = Resources.Load("UI/wrongway") as Texture;
				Rect boxRect = new Rect(Screen.width / 2 - 50,100,100,100);
				
				GUI.DrawTexture(boxRect, uiWrongWay);
			}
		
		}
	}

	#endregion

	#region logic and driving etc.

	/// <summary>
	/// The furthest spline parameter reached this lap; used as the re-drop point.
	/// </summary>
	private float maxLapProgression = 0;

	private void OnLapCompleted() {

		// Remote racers are not logged here; they receive their laps through ReceiveLapCompleted.
		if (!racerInfo.IsRemote()) { 
			
			racerInfo.OnLapCompleted();	//Log lap for human owned cars 

			// Only an owned HumanSender racer sends the lap to others.
			if (racerInfo.controlType == Racer.ControlType.HumanSender && photonView != null && photonView.isMine)
				photonView.RPC("ReceiveLapCompleted", PhotonTargets.Others);
		}
	}

	[PunRPC]
	private void ReceiveLapCompleted() {
		racerInfo.OnLapCompleted();
	}

	public void OnRaceBegin(float startingBoost) {
		GetComponent<VehicleBase>().OnRaceBegin(startingBoost);
	}

	public void OnRaceCompleted(int numStars) {
		GetComponent<VehicleBase>().OnRaceCompleted(numStars);
	}


	private void DrawRaceInfoWindow(int windowID) {
		float labelHeight = 19f;

		// Computed for every mode but shown only in CollectCoins and BeatTheClock.
		float time = RaceManager.Instance.GetCountdownTimeRemaining(racerInfo);

		GUILayout.Label(RaceManager.Instance.currentRoundInfo.mode.ToString());

		switch(RaceManager.Instance.currentRoundInfo.mode) { 
		case RoundDatabase.Round.Mode.Conventional:
		case RoundDatabase.Round.Mode.Multiplayer:
		// default shares the lap-info branch, so modes not listed show lap, position and lap
		// times.
		default:
			GUILayout.BeginHorizontal();
			GUILayout.Label(racerInfo.State.ToString(), GUILayout.Width(96), GUILayout.Height(labelHeight));
			GUILayout.Label("Lap: " + racerInfo.CurrentLap.ToString("00"), GUILayout.Height(labelHeight));
			GUILayout.Label("Pos: " + racerInfo.RacePosition.ToString("00"), GUILayout.Height(labelHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Lap Time: " + racerInfo.CurrentLapTime.ToString("00.00"), GUILayout.Height(labelHeight));
			GUILayout.Label("Previous: " + racerInfo.PreviousLapTime.ToString("00.00"), GUILayout.Height(labelHeight));
			GUILayout.Label("Best Lap: " + (racerInfo.BestLapTime.ToString("00.00")), GUILayout.Height(labelHeight));
			GUILayout.EndHorizontal();
			break;

		case RoundDatabase.Round.Mode.QualifyTime:
		case RoundDatabase.Round.Mode.ObstacleCourse:
			GUILayout.BeginHorizontal();
			GUILayout.Label("Time: " + racerInfo.TotalRaceTime.ToString("00.00"), GUILayout.Height(labelHeight));
			GUILayout.EndHorizontal();
			break;
		case RoundDatabase.Round.Mode.CollectCoins:
			GUILayout.BeginHorizontal();
			GUILayout.Label(racerInfo.State.ToString(), GUILayout.Width(96), GUILayout.Height(labelHeight));
			GUILayout.Label("Coins Collected: " + racerInfo.NumCoinsCollected.ToString("00"), GUILayout.Height(labelHeight));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Remaining Time: " + time.ToString("00.00"), GUILayout.Height(labelHeight));
			GUILayout.EndHorizontal();
			break;
		case RoundDatabase.Round.Mode.BeatTheClock:
			GUILayout.BeginHorizontal();
			GUILayout.Label("Remaining Time: " + time.ToString("00.00"), GUILayout.Height(labelHeight));
			GUILayout.EndHorizontal();
			break;
		}
	}
	#endregion

	#region BrameRel.RaceTrack.IDynamicTrackObject
	public Vector3 Position {
		get {
			return transform.position;
		}
	}

	public Transform Transform {
		get {
			return this.transform;
		}
	}

	#endregion
}
