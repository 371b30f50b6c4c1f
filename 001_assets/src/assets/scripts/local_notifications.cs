/*
 * Static hooks: GameManager calls ScheduleAll on pause and CancelAll on resume.
 */
using UnityEngine;

public static class LocalNotifications
{

    public static void CancelAll()
    {
    }

    public static void Init()
    {
	}

    public static void ScheduleAll()
    {
    }
}
