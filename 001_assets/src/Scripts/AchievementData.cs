/*
 * Holds, in serializable form, the number of an achievement's completed steps.
 */
using System;

[Serializable]
public class AchievementData
{
	public int completedSteps;
}
