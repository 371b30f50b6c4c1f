/*
 * Picks a reward for a location from a list whose order decides priority. Each reward is gated by
 * the time since the last reward, the stars achieved and whether video ads are allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RewardDatabase : ScriptableObject
{
    public List<Reward> rewards;

    /// <summary>
    /// timeSinceLastReward is in seconds. A reward qualifies when its frequency is no higher than
    /// the elapsed-time category and its requirement no higher than the achievement. The first
    /// qualifying entry wins, and null is returned when none does. Example: 7200 seconds gives
    /// Hourly, so Always through Hourly qualify.
    /// </summary>
    public Reward FindBestReward(double timeSinceLastReward, Reward.Location location, Reward.Requirements achievement, bool allowVideoAds)
    {
        var timeCategory = GetTimeCategory(timeSinceLastReward);

        // find a reward that is the time category or lower and is at the specified location
        // rewards are checked in list order (by design)

        return rewards.Where(
                r => r.location == location && 
                     r.requirements <= achievement && 
                     r.frequency <= timeCategory && 
                     (allowVideoAds || r.type != Reward.Type.WatchVideoAd)).FirstOrDefault();
    }

    /// <summary>
    /// Thresholds are strict and checked from the longest down, so exactly 3600 seconds gives
    /// HalfHourly. Never is only the starting value and is never returned, so Never rewards never
    /// qualify.
    /// </summary>
    private static Reward.Frequency GetTimeCategory(double timeSinceLastReward)
    {
        var cat = Reward.Frequency.Never;

        if (timeSinceLastReward > TimeSpan.FromDays(6).TotalSeconds)
        {
            cat = Reward.Frequency.Weekly;
        }
        else if (timeSinceLastReward > TimeSpan.FromHours(14).TotalSeconds)
        {
            cat = Reward.Frequency.Daily;
        }
        else if (timeSinceLastReward > TimeSpan.FromHours(1).TotalSeconds)
        {
            cat = Reward.Frequency.Hourly;
        }
        else if (timeSinceLastReward > TimeSpan.FromMinutes(30).TotalSeconds)
        {
            cat = Reward.Frequency.HalfHourly;
        }
        else if (timeSinceLastReward > TimeSpan.FromMinutes(15).TotalSeconds)
        {
            cat = Reward.Frequency.FifteenMinutes;
        }
        else if (timeSinceLastReward > TimeSpan.FromMinutes(5).TotalSeconds)
        {
            cat = Reward.Frequency.FiveMinutes;
        }
        else
        {
            cat = Reward.Frequency.Always;
        }

        Debug.Log("cat = " + cat.ToString());
        return cat;
    }    
}
