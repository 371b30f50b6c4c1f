using UnityEngine;

// Picks a quality level for the device once at start-up; the level limits how many karts race.
public static class QualityManager
{
	private enum Quality
	{
		Low,
		Medium,
		High
	}

	// Total racers, player included, for each quality level.
	private static readonly int[] maxVehicles = { 4, 5, 6 };

	private static Quality quality = Quality.High;

	public static void Init()
	{
		// Older, slower devices have the smaller screens.
		int longSide = Mathf.Max(Screen.width, Screen.height);
		quality = longSide >= 1136 ? Quality.High : longSide >= 960 ? Quality.Medium : Quality.Low;
	}

	public static int GetMaxVehicles()
	{
		return maxVehicles[(int)quality];
	}
}
