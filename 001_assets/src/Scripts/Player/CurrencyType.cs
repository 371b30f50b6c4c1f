/// <summary>
/// Names the two currencies a player holds and spends: coins and gems.
/// </summary>
public enum CurrencyType
{
    coins,
    gems
}
