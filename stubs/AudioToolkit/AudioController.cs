// Stand-in for Audio Toolkit's AudioController (see README).

// Plays nothing.
public static class AudioController
{
	public static void Play(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f)
	{
	}

	public static void Stop(string audioID, float fadeOutLength = 0f)
	{
	}

	public static void PlayMusic(string audioID)
	{
	}

	public static void StopMusic(float fadeOut)
	{
	}

	public static void EnableMusic(bool b)
	{
	}
}
