/*
 * Runs an offline race on the local clock. Readiness starts a three-second countdown on Time.time,
 * nothing waits on other players, and positions come straight from sorting the racers by progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RaceControllerSinglePlayer : RaceController
{
	public override void OnRaceSceneInitialized()
	{
	}

	public override void SetLocalPlayerReadyForStart()
	{
		raceStartTime = Time.time + 3;
	}

	public override bool IsWaitingForOtherPlayers()
	{
		return false;
	}

	public override float GetTimeUntilRaceStart()
	{
		return (float)(raceStartTime - Time.time);
	}
	
	public override void OnLobbyEntered()
	{
	}

	public override bool UpdateRacePositions(List<Racer> racers)
	{
		int racerPosition = 1;
		var sortedRacers = racers ;
		bool changed = false;
		
		// Sorts the caller's list in place and numbers the racers from 1. The result is true if
		// any racer's position changed.
		sortedRacers.Sort(Racer.RaceProgressComparison);
		foreach (var r in sortedRacers)
		{
			if (r.RacePosition != racerPosition)
			{
				changed = true;
			}
			r.RacePosition = racerPosition++;
		}

        return changed;
	}

    public override void UpdateCatchupBoost(List<Racer> racers, bool allowCatchup)
    {
        // Not used
    }
}
