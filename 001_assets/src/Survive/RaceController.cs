using UnityEngine;
using System.Collections.Generic;
using BrameRel.RaceTrack;

// Abstract base class that handles all races
[RequireComponent(typeof(RaceManager))]
public abstract class RaceController : Photon.MonoBehaviour 
{
    // The start time of the race
    protected double raceStartTime;

    // Called when the racing scene has been set up and we generally want to start the race/ prepare the race
    public abstract void OnRaceSceneInitialized();

    // Indicates that the local player is ready to take control of their vehicle in this race
    public abstract void SetLocalPlayerReadyForStart();
    public abstract bool IsWaitingForOtherPlayers();
    public abstract float GetTimeUntilRaceStart();

	public abstract void OnLobbyEntered();

    // Make a sorted list of racers based on good racing line progression
    public abstract bool UpdateRacePositions(List<Racer> racers);

    // Apply catchup to the vehicles if necessary and based on rubberbanding settings etc
    public abstract void UpdateCatchupBoost(List<Racer> racers, bool allowCatchup);

    /// <summary>
    /// Maps a value in [0, 1] to a multiplier falling from 1.5 at 0 to 0.05 at 1, with slope -3
    /// leaving the first key and entering the last.
    /// </summary>
    public AnimationCurve normalisedCatchup = new AnimationCurve(
        new Keyframe(0.00f, 1.5f, 3.0f, -3.0f),
        new Keyframe(0.25f, 1.05f),
        new Keyframe(0.75f, 0.65f),
        new Keyframe(1.00f, 0.05f, -3.0f, 3.0f));
}
