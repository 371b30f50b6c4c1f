/*
 * Holds the game's race rounds as a list of groups, each tied to a kart class, and is loaded once
 * from Resources through the static Instance property. AllRounds flattens the groups flagged
 * showOnMap into one cached list, and the overall-index, next-round and sub-group lookups all run
 * over that list. Round carries one race's setup plus a nested SaveData that packs progress into a
 * colon-separated string. Round equality compares overallRoundNumber, name, generation and mode
 * rather than references, so IndexOf and Contains match any Round with the same four values,
 * clones included.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using BrameRel.Environment;
using BrameRel.RaceTrack;
using System.Linq;

public class RoundDatabase : MonoBehaviour
{
    public const string resourcePath = "RoundDatabase";

    /// <summary>
    /// Serialized groups in display order; AllRounds, GetGroupIndex and GetBaseRoundIndexForGroup
    /// all depend on this order.
    /// </summary>
    public List<RoundGroup> roundGroups;
    /// <summary>
    /// Cache built on the first read of AllRounds and kept out of serialization; once built it does
    /// not follow later edits to roundGroups until it is set to null.
    /// </summary>
    [NonSerialized]
    private List<Round> _allRounds;

    [Serializable]
    public class RoundGroup
    {
        public KartClassType kartClass;
        public List<Round> rounds;
        /// <summary>
        /// Groups with this false are left out of AllRounds, so their rounds get -1 from
        /// GetOverallRoundIndex, though GetGroupIndex still finds them.
        /// </summary>
        public bool showOnMap = true;
    }

    /// <summary>
    /// Lazily flattens the shown groups in order; for example, shown groups of 3 and 4 rounds give
    /// a 7-round list in which the second group's first round sits at index 3.
    /// </summary>
    public List<Round> AllRounds
    {
        get
        {
            if (_allRounds == null)
            {
                _allRounds = new List<Round>();

                foreach (RoundGroup group in roundGroups)
                {
                    if (group.showOnMap)
                    {
                        _allRounds.AddRange(group.rounds);
                    }
                }
            }

            return _allRounds;
        }
        // Assigning null makes the next get rebuild the list from roundGroups.
        set { _allRounds = value; }
    }

    /// <summary>
    /// Serializable setup for one race: track, environment, opponents, laps, mode, star values and
    /// track items.
    /// </summary>
    [Serializable]
    public class Round : ITrackItemSetContainer
    {
        public enum State
        {
            hidden,
            locked,
            unlocked,
        }

        public enum Mode
        {
            [System.ComponentModel.Description("Conventional")]
            Conventional,
            [System.ComponentModel.Description("Qualify Time")]
            QualifyTime,
            [System.ComponentModel.Description("Coin Collection")]
            CollectCoins,
            [System.ComponentModel.Description("Beat The Clock")]
            BeatTheClock,
            [System.ComponentModel.Description("Obstacle Course")]
            ObstacleCourse,
            [System.ComponentModel.Description("Multiplayer Race")]
            Multiplayer,
        }

        public enum SkinType
        {
            [System.ComponentModel.Description("Yellow")]
            yellow,
            [System.ComponentModel.Description("Night")]
            night,
            [System.ComponentModel.Description("Blue")]
            blue,
        }

        public enum RaceAvatarMode     
        {
            none,
            preRace,
            postRace,
            both,
        }

        public string name;

        public string description;

        public int overallRoundNumber;

        public RaceTrack track;
        public BrameRel.Environment.Environment environment;
        public KartData.KartGenType generation;
        public int playerStartingPosition;
        public bool reverseTrackDirection;
        public int numberOfLaps;
        public int numberOfOpponents;
        public float opponentDifficulty;
        public float opponentDifficultySpread;
        public Round.SkinType nodeSkin;
        public Round.Mode mode;
        public float countDownTime;

        public TrackItemManager.TrackItemSet roundTrackItems;
        public RenderOptions renderOptions;
        public TrackModelInfo trackModelInfo;

        public RaceAvatarMode avatarPopups;
        public UIavatarController.Popup avatarInfoPreRace;
        public UIavatarController.Popup avatarInfoPostRace;

        /// <summary>
        /// Sized for three stars, the top of the 0 to 3 range that SaveData.stars allows.
        /// </summary>
        public float[] starObjectives = new float[3];

        public int[] starRewards = new int[3] { 10, 20, 30 };

        public bool[] boosters = new bool[3] { true, true, true };

        /// <summary>
        /// The three arrays and the track item, render and model info objects go through their own
        /// Clone calls, so editing the copy leaves them untouched in the original; track,
        /// environment and the avatar popup fields are assigned directly. The copy is equal to the
        /// original under ==, and its roundIndex cache starts again at -1.
        /// </summary>
        public Round Clone()
        {
            return new Round
            {
                name = this.name,
                description = this.description,
                overallRoundNumber = this.overallRoundNumber,
                track = this.track,
                environment = this.environment,
                generation = this.generation,
                numberOfLaps = this.numberOfLaps,
                playerStartingPosition = this.playerStartingPosition,
                reverseTrackDirection = this.reverseTrackDirection,
                numberOfOpponents = this.numberOfOpponents,
                opponentDifficulty = this.opponentDifficulty,
                opponentDifficultySpread = this.opponentDifficultySpread,
                nodeSkin = this.nodeSkin,
                mode = this.mode,
                starObjectives = (float[])this.starObjectives.Clone(),
                starRewards = (int[])this.starRewards.Clone(),
                boosters = (bool[])this.boosters.Clone(),
                countDownTime = this.countDownTime,
                roundTrackItems = this.roundTrackItems.Clone(),
                renderOptions = this.renderOptions.Clone(),
                trackModelInfo = this.trackModelInfo.Clone(),
                avatarPopups = this.avatarPopups,
                avatarInfoPreRace = this.avatarInfoPreRace,
                avatarInfoPostRace = this.avatarInfoPostRace,
            };
        }

        public override bool Equals (object obj)
        {
            // Check for null values and compare run-time types.
            Round round = obj as Round;
            if (round == null)
                return false;

            // Defers to the overloaded ==, so equality means matching overallRoundNumber, name,
            // generation and mode.
            return (this == round);
        }

        public override int GetHashCode ()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Counts items whose templateName is "Coin" in both the track's own item set and the
        /// RoundItems of the TrackItemManager on the currently loaded RaceTrack, so the result
        /// reflects the scene in play, not this round's roundTrackItems field.
        /// </summary>
        public int TotalCoins
        {
            get
            {
                int coins = 0;

                TrackItemManager trackItemManager = RaceTrack.Instance.gameObject.GetComponent<TrackItemManager>();

                foreach (TrackItemManager.ItemBucket itemBucket in trackItemManager.trackItems.trackItems)
                {
                    foreach (TrackItemInfo itemInfo in itemBucket.trackItems)
                    {
                        if (itemInfo.templateName == "Coin")
                        {
                            coins++;
                        }
                    }
                }

                foreach (TrackItemManager.ItemBucket itemBucket in trackItemManager.RoundItems.trackItems)
                {
                    foreach (TrackItemInfo itemInfo in itemBucket.trackItems)
                    {
                        if (itemInfo.templateName == "Coin")
                        {
                            coins++;
                        }
                    }
                }

                return coins;
            }
        }

        /// <summary>
        /// -1 marks the index as not yet looked up.
        /// </summary>
        [NonSerialized]
        int _roundIndex = -1;
        /// <summary>
        /// Position in AllRounds, looked up through the database once and then cached; a round
        /// missing from AllRounds yields -1 and is looked up again on every read.
        /// </summary>
        public int roundIndex
        {
            get
            {
                if (_roundIndex == -1)
                {
                    _roundIndex = RoundDatabase.Instance.GetOverallRoundIndex(this);
                }

                return _roundIndex;
            }
        }

        /// <summary>
        /// One-based form of roundIndex, e.g. index 0 gives round 1; a round outside AllRounds
        /// gives 0.
        /// </summary>
        public int roundNumber
        {
            get
            {
                return roundIndex + 1;
            }
        }

        /// <summary>
        /// True only when this round is at position 0 of the first group that contains it by value
        /// equality; the search stops at that group.
        /// </summary>
        public bool isFirstInGroup()
        {
            int groupIndex = 0;
            foreach (RoundDatabase.RoundGroup group in RoundDatabase.Instance.roundGroups) 
            {
                if (group.rounds.Contains(this))
                {
                    if (group.rounds.IndexOf(this) == 0)
                    {
                        return true;
                    }

                    break;
                }

                groupIndex++;
            }

            return false;
        }

        /// <summary>
        /// Per-round progress stored as five colon-separated fields: state, stars, coins collected,
        /// best race time, best lap time.
        /// </summary>
        public class SaveData
        {
            private int _stars;

            /// <summary>
            /// Parses the output of GetSerializedString; for example "2:3:45:61.25:20.5" gives
            /// state unlocked, 3 stars, 45 coins and times 61.25 and 20.5. Fewer than five fields
            /// or a non-numeric field throws, and numbers are read in the current culture's format.
            /// </summary>
            public SaveData (string serializedData)
            {
                string[] data = serializedData.Split(':');

                this.state = (State)(int.Parse(data[0]));
                this.stars = int.Parse(data[1]);
                this.coinsCollected = int.Parse(data[2]);
                this.bestRaceTime = float.Parse(data[3]);
                this.bestLapTime = float.Parse(data[4]);
            }

            /// <summary>
            /// Fresh progress: hidden, with no stars, coins or times.
            /// </summary>
            public SaveData ()
            {
                this.state = RoundDatabase.Round.State.hidden;
                this.stars = 0;
                this.coinsCollected = 0;
                this.bestRaceTime = 0;
                this.bestLapTime = 0;
            }

            /// <summary>
            /// Clamped on every write, constructor included, so 5 becomes 3 and -1 becomes 0.
            /// </summary>
            public int stars {
                get
                {
                    return _stars;
                }
                set
                {
                    _stars = Mathf.Clamp(value, 0, 3);
                }
            }
            public State state { get; set; }
            public int coinsCollected { get; set; }
            public float bestRaceTime { get; set; }
            public float bestLapTime { get; set; }

            /// <summary>
            /// Inverse of the parsing constructor; times keep at most four decimals, so 12.345678
            /// is written as "12.3457".
            /// </summary>
            public string GetSerializedString()
            {                
                string str = ((int)this.state).ToString();
                str += ":" + this.stars.ToString();
                str += ":" + this.coinsCollected.ToString();
                str += ":" + this.bestRaceTime.ToString("0.####");
                str += ":" + this.bestLapTime.ToString("0.####");
 
                return str;
            }
        }

        /// <summary>
        /// Starts a round with a placeholder name and an empty description; every other field keeps
        /// its declared default.
        /// </summary>
        public static Round Default()
        {
            return new Round
            {
                name = "New Round",
                description = string.Empty,
            };
        }

        /// <summary>
        /// Builds two upper-case lines: the generation's display name followed by " KARTING
        /// SERIES", then the description.
        /// </summary>
        public string GetDescriptionText()
        {
            string descriptionText = string.Empty;

            descriptionText += generation.GetDisplayName().ToUpper() + " KARTING SERIES";
            descriptionText += "\n" + description.ToUpper();

            return descriptionText;
        }

        public TrackItemManager.TrackItemSet TrackItems
        {
            get
            {
                return roundTrackItems;
            }
            set
            {
                roundTrackItems = value;
            }
        }

        #region Operator Overloading
        /// <summary>
        /// Same reference or both null counts as equal and exactly one null does not; otherwise
        /// overallRoundNumber, name, generation and mode must all match, which needs a.name to be
        /// non-null.
        /// </summary>
        public static bool operator ==(Round a, Round b)
        {
            if (System.Object.ReferenceEquals(a, b)) {
                return true;
            }
            
            if ((object)a == null || (object)b == null) {
                return false;
            }
                        
            return a.overallRoundNumber == b.overallRoundNumber && 
                   a.name.Equals(b.name) && a.generation == b.generation && a.mode == b.mode;
        }

        public static bool operator !=(Round a, Round b)
        {
            return !(a == b);
        }
        #endregion
    }

    private static RoundDatabase instance;

    /// <summary>
    /// Loads the asset named by resourcePath on first access and caches it; while the load returns
    /// null it is retried on each access.
    /// </summary>
    public static RoundDatabase Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load<RoundDatabase>(resourcePath);
            }
            return instance;
        }
    }

    /// <summary>
    /// Replaces roundGroups with one empty group per KartClassType value, in enum order; an already
    /// cached AllRounds list is left as it was.
    /// </summary>
    public void InitialiseDefaults ()
    {
        roundGroups = new List<RoundGroup>();

        foreach (var genValue in Enum.GetValues(typeof(KartClassType)))
        {
            roundGroups.Add (new RoundGroup {
                kartClass = (KartClassType)(int)genValue,
                rounds = new List<Round>(),
            });
        }
    }

    public Texture2D starUnfilled;

    public Texture2D starFilled;

    /// <summary>
    /// Editor context-menu action that raises every round's light intensity by 0.1, hidden groups
    /// included.
    /// </summary>
    [ContextMenu("Increase direction light intensity")]
    public void IncreaseLightIntensity()
    {
        foreach (RoundGroup roundGroup in roundGroups)
        {
            foreach (Round round in roundGroup.rounds)
            {
                round.renderOptions.lightIntensity += 0.1f;
            }
        }
    }

    /// <summary>
    /// Editor context-menu action that lowers every round's light intensity by 0.1, hidden groups
    /// included.
    /// </summary>
    [ContextMenu("Decrease direction light intensity")]
    public void DecreaseLightIntensity()
    {
        foreach (RoundGroup roundGroup in roundGroups)
        {
            foreach (Round round in roundGroup.rounds)
            {
                round.renderOptions.lightIntensity -= 0.1f;
            }
        }
    }

    /// <summary>
    /// Sums the rounds of all groups before groupIndex, shown or not; e.g. groups of 3, 4 and 5
    /// rounds with groupIndex 2 give 7. An index past the end stops at roundGroups.Count.
    /// </summary>
    public int GetBaseRoundIndexForGroup(int groupIndex)
    {
        int baseIndex = 0;
        for (int i=0; i < groupIndex && i < roundGroups.Count; i++)
        {
            baseIndex += roundGroups[i].rounds.Count;
        }

        return baseIndex;
    }

    public int GetOverallRoundIndex(Round round)
    {
        return AllRounds.IndexOf(round);
    }

    /// <summary>
    /// Last round in AllRounds order whose saved state is unlocked, or null when there is none.
    /// </summary>
    public Round GetHighestAvailableRound()
    {
        return AllRounds.FindLast(round => 
                    { var data = GameManager.Instance.GetRoundData(round); return data.state == Round.State.unlocked; });
    }

    /// <summary>
    /// The last round returns itself: with 10 rounds, index 9 + 1 = 10 is pulled back to 9. A round
    /// not in the list gives -1 + 1 = 0, the first round.
    /// </summary>
    public Round GetNextRound(Round round)
    {
        int index = AllRounds.IndexOf(round) + 1;
        if (index == AllRounds.Count)
            index--;

        return AllRounds[index];
    }

    /// <summary>
    /// Index of the first group, among all groups, that contains the round by value equality, or -1
    /// when none does.
    /// </summary>
    public int GetGroupIndex(Round round)
    {
        int group = 0;
        foreach (RoundGroup g in roundGroups)
        {
            if (g.rounds.Contains(round))
            {
                return group;
            }
            group++;
        }

        return -1;
    }

    /// <summary>
    /// Collects the given round and the rounds after it in AllRounds that share its generation and
    /// group, stopping at the first that differs; earlier rounds of the same run are not included.
    /// A round not in AllRounds gives index -1 and an empty list.
    /// </summary>
    public List<Round> GetSubGroupRounds(Round round)
    {
        int index = AllRounds.IndexOf(round);
        int count = AllRounds.Count;
        List<Round> subGroup = new List<Round>();
        for (int i = index; i >= 0 && i < count; i++)
        {
            if (AllRounds[i].generation != round.generation || GetGroupIndex(AllRounds[i]) != GetGroupIndex(round))
            {
                break;
            }

            subGroup.Add(AllRounds[i]);
        }

        return subGroup;
    }
}
