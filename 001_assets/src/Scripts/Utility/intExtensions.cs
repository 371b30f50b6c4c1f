/// <summary>
/// Checks whether the player's balance in a currency covers an amount.
/// </summary>
public static class intExtensions
{
	public static bool isAffordable(this int amount, CurrencyType currency)
	{
		return GameManager.Instance.playerSettings.GetCurrencyAmount(currency) >= amount;
	}
}
