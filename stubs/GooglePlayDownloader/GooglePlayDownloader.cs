// Stand-in for the Google Play OBB Downloader's GooglePlayDownloader (see README).
using System.IO;
using UnityEngine;

// The expansion file is always present: nothing is ever fetched.
public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		string path = Application.persistentDataPath;
		Directory.CreateDirectory(path);
		return path;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return Path.Combine(expansionFilePath, "main.obb");
	}

	/// <summary>
	/// Empty, where the real plugin starts the download.
	/// </summary>
	public static void FetchOBB()
	{
	}
}
