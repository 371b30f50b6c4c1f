// Stand-in for Audio Toolkit's AudioController (see README).
using System.Collections.Generic;

// Plays nothing; remembers which sounds and music were started and whether music is enabled.
public static class AudioController
{
	static readonly HashSet<string> playing = new HashSet<string>();
	static string music;
	static bool musicEnabled = true;

	public static void Play(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f)
	{
		playing.Add(audioID);
	}

	public static void Stop(string audioID, float fadeOutLength = 0f)
	{
		playing.Remove(audioID);
	}

	public static void PlayMusic(string audioID)
	{
		music = audioID;
	}

	public static void StopMusic(float fadeOut)
	{
		music = null;
	}

	public static void EnableMusic(bool b)
	{
		musicEnabled = b;
	}
}
