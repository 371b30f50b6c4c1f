/*
 * Holds one racer's race state: control type, lap count and times, finish time, race position and
 * a single comparable progress value. OnLapCompleted, OnRaceBegin and OnRaceCompleted advance that
 * state and pass it on to the racer's VehicleRaceLogic. RegisterRaceProgress keeps a short timed
 * history of progress samples. ResetLapData must run first, since it creates the lap time list and
 * progress history that the other methods append to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Racer
{
    public float BestLapTime { get; set; }
    public float PreviousLapTime { get; set; }

    public LinkedList<RaceProgressKeyValue> progressMap;

    public ControlType controlType;

    /// <summary>
    /// Once either racer has finished, they are ordered by finish time, with ties broken by
    /// position. Unfinished racers keep Double.MaxValue from ResetLapData, so finished ones come
    /// first. Otherwise the higher EncodedRaceProgress comes first.
    /// </summary>
    public static Comparison<Racer> RaceProgressComparison = (a, b) =>
    {
        if (a.State == RaceState.Finished || b.State == RaceState.Finished)
        {
            if (a.RaceFinishTime == b.RaceFinishTime)
                return a.RacePosition.CompareTo(b.RacePosition);

            return a.RaceFinishTime.CompareTo(b.RaceFinishTime);
        }
        else
        {
            return b.EncodedRaceProgress.CompareTo(a.EncodedRaceProgress);
        }
    };

    private VehicleRaceLogic raceLogic;
    public VehicleRaceLogic RaceLogic
    {
        get
        {
            return raceLogic;
        }
        // Also points the logic back at this racer.
        set
        {
            raceLogic = value;
            raceLogic.racerInfo = this;
        }
    }
    public VehicleBase Vehicle
    {
        // Looks the component up on every access.
        get { return RaceLogic.GetComponent<VehicleBase>(); }
    }

    private int racePosition;
    public int RacePosition
    {
        get
        {
            return racePosition;
        }

        // Writes are ignored outside StartingGrid and Racing, so a finished racer's position stays
        // fixed.
        set
        {
            if (this.State == RaceState.StartingGrid ||
                this.State == RaceState.Racing)
            {
                this.racePosition = value;
            }
        }
    }

    public override int GetHashCode()
    {
        // Built from Name and NetworkID, so both must stay unchanged while the racer is a
        // dictionary key, as in MiniMapHUD. Name must not be null.
        return this.Name.GetHashCode() ^ this.NetworkID;
    }

    public int CurrentLap { get; set; }
    public RaceState State { get; set; }

    public float CurrentLapProgression { get; set; }

    public int NumCoinsCollected { get; set; }

    public List<float> LapTimes { get; set; }

    public float CurrentLapTime { get; set; }    
    public float TotalRaceTime { get; set; }
    public double RaceFinishTime { get; set; }

    public int NetworkID { get; set; }
    public KartData KartData { get; set; }
    public DriverData DriverData { get; set; }

    public string Name { get; set; }
    public PlayerInfo Playerinfo { get; set; }

    public bool UseErrorBot { get; set; }

    public void ResetLapData()
    {
        progressMap = new LinkedList<RaceProgressKeyValue>();
        LapTimes = new List<float>();
        // Infinity makes the first recorded lap a best lap. Double.MaxValue marks the racer as not
        // finished.
        BestLapTime = float.PositiveInfinity;
        RaceFinishTime = Double.MaxValue;
        CurrentLap = 0;
        CurrentLapTime = 0;
        TotalRaceTime = 0;
        PreviousLapTime = 0;
    }

    public bool OnLapCompleted()
    {
        float lapTime = CurrentLapTime;
        bool newBestLap = false;

        // The first call moves from lap 0 to 1 without recording a time; each later call records
        // CurrentLapTime. A tie with the best still counts as a new best.
        if (CurrentLap > 0)
        {
            LapTimes.Add(lapTime);
            PreviousLapTime = lapTime;
            if (lapTime <= BestLapTime)
            {
                BestLapTime = lapTime;
                newBestLap = true;
            }
        }

        CurrentLap++;
        CurrentLapTime = 0;

        CurrentLapProgression = 0;

        // RaceManager sees the incremented lap before the encoded progress is refreshed.
        RaceManager.Instance.OnRacerCompletedLap(this);

        UpdateEncodedRaceProgress();

        return newBestLap;
    }

    public void OnRaceBegin()
    {
        State = RaceState.Racing;
        UseErrorBot = false;
        raceLogic.OnRaceBegin(DriverData.StartingBoost * 1000f);
    }

    public void OnRaceCompleted(int numStars)
    {
        State = RaceState.Finished;
        // HumanSender and Remote racers keep their earlier RaceFinishTime; for remote ones it
        // comes from RegisterRaceProgress.
        if (controlType == ControlType.AI || controlType == ControlType.Human)
        {
            RaceFinishTime = Time.time;
        }
        raceLogic.OnRaceCompleted(numStars);
    }

    public bool IsLocalHuman()
    {
        return controlType == ControlType.Human || controlType == ControlType.HumanSender;
    }

    public bool IsHuman()
    {
        // Remote racers count as human here, though not as local.
        return IsLocalHuman() || controlType == ControlType.Remote;
    }

    public bool IsRemote()
    {
        return controlType == ControlType.Remote;
    }

    /** Represents any racer as a single float, combining lap number and progress along track.
     *  This is not updated for a remote controlled racer.
     */
    public float EncodedRaceProgress { get; private set; }

    public void UpdateEncodedRaceProgress()
    {
        // For remote racers the value is left as set from outside, unless they are driven by the
        // error bot.
        if (!IsRemote() || UseErrorBot)
        {
            SetEncodedRaceProgress(CurrentLap, CurrentLapProgression);
        }
    }

    /// <summary>
    /// Dividing progress by 200 adds at most 0.005, so the lap number always decides first.
    /// Example: lap 2 at progress 0.5 gives 2.0025.
    /// </summary>
    public void SetEncodedRaceProgress(int currentLap, float currentLapProgression)
    {
        //** CurrentLap is 0-based, and current lap progression, 0 - 1
        EncodedRaceProgress = currentLap + currentLapProgression / 200f;
    }


    /// <summary>
    /// On a lap RaceManager counts as past the finish line, the earliest reported time becomes
    /// RaceFinishTime.
    /// </summary>
    public void RegisterRaceProgress(double time, int currentLap, float lapProgress)
    {
        // Keep track of the race finish times in order to have the race position right for
        // remote controlled players.
        if (RaceManager.Instance.HasCrossedFinishLine(currentLap) && 
            RaceFinishTime > time)
        {
            RaceFinishTime = time;
        }

        progressMap.AddLast(new RaceProgressKeyValue()
        {
            time = time,
            lap = currentLap,
            lapProgress = lapProgress
        });

        int count = progressMap.Count;
        // Drops samples more than 3 time units older than the newest, but never goes below 3
        // samples. Example: samples at 0, 1, 2, 5 and 6 with time 6 lose 0 and 1 and keep 2.
        while (count > 3 && (progressMap.First.Value.time < time - 3))
        {
            progressMap.RemoveFirst();
            count--;
        }
    }

    public enum ControlType
    {
        Human,
        AI,
        HumanSender,
        Remote,
    }

    public enum RaceState
    {
        Lobby,
        StartingGrid,
        Racing,
        Finished,
    }

    public struct RaceProgressKeyValue
    {
        public double time;
        public int lap;
        public float lapProgress;
    }

    /// <summary>
    /// Ascending, so position 1 sorts first.
    /// </summary>
    public static Comparison<Racer> RacePositionComparison = (a, b) =>
    {
        return a.RacePosition.CompareTo(b.RacePosition);        
    };

    public static string GetSanitizedName(string playerName, bool isLocal)
    {
        // Only a non-local name equal to ME, ignoring case, is replaced; every other name passes
        // through.
        if (!isLocal && string.Equals(playerName, "ME", StringComparison.OrdinalIgnoreCase))
        {
            playerName = "Opponent";
        }
        return playerName;
    }
}
