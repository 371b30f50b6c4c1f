/*
 * Holds a racer's name, chosen kart and driver, cosmetics, race number and game-center ID, and
 * converts them to and from a Photon Hashtable with two-letter keys for sending over the network.
 * GetHashTable reads cosmetics from the item database's applied state, while SetFromHashTable
 * keeps the received cosmetics as raw strings. RemoteKart and RemoteDriver then clone the database
 * entries and apply those strings, so a remote player's look is built on a copy. Equality compares
 * the seven data fields by value and ignores IsLocal and NetworkID.
 */
using ExitGames.Client.Photon;
using System;

[Serializable]
public class PlayerInfo
{
    public string name = "Player";

    public string selectedKartKey;

    public string selectedDriverKey;

    public string kartCosmetics;

    public string driverCosmetics;

    public int driverRaceNumber;

    public string gameCenterID;

    /// <summary>
    /// Kart and Driver return the database lookup as is, without the clone-and-apply step of
    /// RemoteKart and RemoteDriver.
    /// </summary>
    public KartData Kart => ItemDatabase.GetKartFromKey(selectedKartKey);

    public DriverData Driver => ItemDatabase.GetDriverFromKey(selectedDriverKey);

    public bool IsLocal { get; private set; }

    public int NetworkID { get; set; }

    public KartData RemoteKart
    {
        get
        {
            // The received cosmetics string is applied to a clone, not to the entry Kart returns;
            // clearExisting drops whatever cosmetics the clone carried first.
            KartData kartData = ItemDatabase.GetKartFromKey(selectedKartKey).Clone();
            kartData.ApplySerialisedCosmetics(kartCosmetics, clearExisting: true);
            return kartData;
        }
    }

    public DriverData RemoteDriver
    {
        get
        {
            DriverData driverData = ItemDatabase.GetDriverFromKey(selectedDriverKey).Clone();
            driverData.ApplySerialisedCosmetics(driverCosmetics, clearExisting: true);
            // The race number comes from the synced field, not from the database driver.
            driverData.raceNumber = driverRaceNumber;
            return driverData;
        }
    }

    public PlayerInfo()
    {
    }

    /// <summary>
    /// IsLocal has a private setter, so this constructor is the only place in this class that sets
    /// it.
    /// </summary>
    public PlayerInfo(Hashtable hashtable, bool isLocal, int networkId)
    {
        SetFromHashTable(hashtable);
        IsLocal = isLocal;
        NetworkID = networkId;
    }

    /// <summary>
    /// The keys must match the cases in SetFromHashTable. KC and DC come from the applied cosmetics
    /// of Kart and Driver, not from the kartCosmetics and driverCosmetics fields.
    /// </summary>
    public Hashtable GetHashTable()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("PN", name);
        hashtable.Add("SC", selectedKartKey);
        hashtable.Add("SD", selectedDriverKey);
        hashtable.Add("KC", Kart.GetSerialisedAppliedCosmetics());
        hashtable.Add("DC", Driver.GetSerialisedAppliedCosmetics());
        hashtable.Add("RN", driverRaceNumber);
        hashtable.Add("GC", gameCenterID);
        return hashtable;
    }

    public void SetFromHashTable(Hashtable hashtable)
    {
        // Non-string keys and unknown keys are skipped. Keys missing from the table leave their
        // fields unchanged, and a value of the wrong type becomes null through 'as'.
        foreach (System.Collections.DictionaryEntry item in hashtable)
        {
            if (!(item.Key is string))
            {
                continue;
            }

            switch (item.Key as string)
            {
                case "PN":
                    name = item.Value as string;
                    break;
                case "SC":
                    selectedKartKey = item.Value as string;
                    break;
                case "SD":
                    selectedDriverKey = item.Value as string;
                    break;
                case "KC":
                    kartCosmetics = item.Value as string;
                    break;
                case "DC":
                    driverCosmetics = item.Value as string;
                    break;
                case "RN":
                    // This is an unboxing cast, so an RN value that is not a boxed int throws
                    // InvalidCastException.
                    driverRaceNumber = (int)item.Value;
                    break;
                case "GC":
                    gameCenterID = item.Value as string;
                    break;
            }
        }
    }

    public override bool Equals(object obj)
    {
        PlayerInfo playerInfo = obj as PlayerInfo;
        if ((object)playerInfo == null)
        {
            return false;
        }
        // Uses the overloaded == below, so equality is by field values.
        return this == playerInfo;
    }

    public override int GetHashCode()
    {
        // Equal objects concatenate to the same string, so the hash agrees with ==. Different
        // objects can still collide: name "ab" with kart "c" and name "a" with kart "bc" give the
        // same text.
        return (name + selectedKartKey + selectedDriverKey + driverCosmetics + kartCosmetics + driverRaceNumber + gameCenterID).GetHashCode();
    }

    public static bool operator ==(PlayerInfo a, PlayerInfo b)
    {
        // Also returns true when both are null.
        if (object.ReferenceEquals(a, b))
        {
            return true;
        }
        // The casts to object stop these null checks from calling this operator again.
        if ((object)a == null || (object)b == null)
        {
            return false;
        }
        return a.name == b.name && a.selectedKartKey == b.selectedKartKey && a.selectedDriverKey == b.selectedDriverKey && a.driverCosmetics == b.driverCosmetics
            && a.kartCosmetics == b.kartCosmetics && a.driverRaceNumber == b.driverRaceNumber && a.gameCenterID == b.gameCenterID;
    }

    public static bool operator !=(PlayerInfo a, PlayerInfo b)
    {
        return !(a == b);
    }
}
