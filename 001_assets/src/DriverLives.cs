using System;

[Serializable]
public class DriverLives
{
    public int numLives;
    public long utcTicksAtLastUse;

    public string driverDataKey;

    protected long GetTicksPerLife(int lifeRegenSeconds)
    {
        return TimeSpan.FromSeconds(lifeRegenSeconds).Ticks;
    }
   
    /// <summary>
    /// Expects "driverDataKey:k;numLives:n;utcTicksAtLastUse:t". Unknown names are ignored. A part
    /// without ':' throws IndexOutOfRangeException. A non-numeric count throws FormatException.
    /// Keys containing ':' or ';' cannot round-trip.
    /// </summary>
    public static DriverLives CreateFromSerialized(string serialized)
    {
        var values = serialized.Split(';');
        var result = new DriverLives();

        foreach (var val in values)
        {
            var tuple = val.Split(':');
            switch (tuple[0])
            {
                case "driverDataKey":
                    result.driverDataKey = tuple[1];
                    break;
                case "numLives":
                    result.numLives = int.Parse(tuple[1]);
                    break;
                case "utcTicksAtLastUse":
                    result.utcTicksAtLastUse = long.Parse(tuple[1]);
                    break;
            }
        }

        return result;
    }
       
    public string GetSerialized()
    {
        return "driverDataKey:" + driverDataKey + ";numLives:" + numLives + ";utcTicksAtLastUse:" + utcTicksAtLastUse;
    }

    public void UseLife()
    {
        if (numLives > 0)
        {
            // The timestamp moves only when a life is actually spent.
            utcTicksAtLastUse = DateTime.UtcNow.Ticks;
            --numLives;
        }
    }

    /// <summary>
    /// Returns true if any life was added. Lives above the max are left as they are, never trimmed.
    /// </summary>
    public bool UpdateRegeneration(long utcTicksNow, int maxRegenLives, int lifeRegenSeconds)
    {
        // Can't have more than max lives
        if (numLives == maxRegenLives)
            return false;

        if(numLives > maxRegenLives)
        {
            // this can happen if the numLives was adjusted (e.g. at end race frenzy mode) - we don't wan to regenerate lives more than the max
            return false;
        }

        bool result = false;
        var ticksPerLife = GetTicksPerLife(lifeRegenSeconds);

        var ticksElapsed = utcTicksNow - utcTicksAtLastUse;
        while (ticksElapsed > ticksPerLife && numLives < maxRegenLives)
        {
            ++numLives;
            // Advances by exactly one interval rather than jumping to now, so partial progress
            // carries over. With 1000 s per life and 2500 s elapsed, two lives are added and 500 s
            // carry forward. An exactly full interval does not yet count.
            utcTicksAtLastUse += ticksPerLife;
            ticksElapsed = utcTicksNow - utcTicksAtLastUse;
            result = true;
        }

        return result;
    }
    public override bool Equals(object obj)
    {
        // If parameter is null return false.
        DriverLives comparer = obj as DriverLives;
        if (comparer == null)
        {
            return false;
        }

        // Return true if the fields match:
        return (this == comparer);
    }

    public override int GetHashCode()
    {
        return driverDataKey != null ? driverDataKey.GetHashCode() : 0;
    }

    public static bool operator ==(DriverLives a, DriverLives b)
    {
        // If both are null, or both are same instance, return true.
        if (System.Object.ReferenceEquals(a, b))
        {
            return true;
        }

        // If one is null, but not both, return false.
        if (((object)a == null) || ((object)b == null))
        {
            return false;
        }

        return a.driverDataKey == b.driverDataKey;
    }

    public static bool operator !=(DriverLives a, DriverLives b)
    {
        return !(a == b);
    }
}
