/*
 * Serializable reward definition: where it is offered, how it is claimed, what and how much it
 * pays, how often it may repeat and which star result unlocks it. Clone copies every field into a
 * new instance.
 */
using System;

[Serializable]
public class Reward
{
    public string name;
    public Location location;
    public Type type;
    public Currency currency;
    public int rewardAmount;
    public Frequency frequency;
    public Requirements requirements;

    public enum Location
    {
        Startup,
        PreRace,
        PostRace,
        BuyLivesPopup,
    }

    public enum Type
    {
        FreeGift,
        WatchVideoAd,
    }

    public enum Currency
    {
        Gems,
        Coins,
        Lives,
    }

    /// <summary>
    /// RewardDatabase compares these with &lt;=, so the declared order from Always to Never
    /// matters. Reordering changes which rewards match.
    /// </summary>
    public enum Frequency
    {
        Always,
        FiveMinutes,
        FifteenMinutes,
        HalfHourly,
        Hourly,
        Daily,
        Weekly,
        Never,
    }

    /// <summary>
    /// the achievement required to unlock this reward
    /// </summary>
    public enum Requirements
    {
        None,
        OneStar,
        TwoStars,
        ThreeStars,        
    }

    public Reward Clone()
    {
        return new Reward
        {
            name = name,
            location = location,
            type = type,
            currency = currency,
            rewardAmount = rewardAmount,
            frequency = frequency,
            requirements = requirements,
        };
    }
}
