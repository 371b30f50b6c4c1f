// Stand-in for Unity Ads' Advertisement, ShowOptions and ShowResult (see README).
using System;

namespace UnityEngine.Advertisements
{
	// Always ready; Show shows nothing and reports Finished through the callback at once.
	public static class Advertisement
	{
		public enum DebugLevel { None }

		public static DebugLevel debugLevel { get; set; }
		public static bool isSupported { get { return true; } }
		/// <summary>
		/// Empty; Unity Ads starts its service here.
		/// </summary>
		public static void Initialize(string appId, bool testMode = false)
		{
		}

		public static bool IsReady(string zoneId = null)
		{
			return true;
		}

		public static void Show(string zoneId = null, ShowOptions options = null)
		{
			if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
		}
	}

	public class ShowOptions
	{
		public bool pause { get; set; }
		public Action<ShowResult> resultCallback { get; set; }
	}

	public enum ShowResult { Finished = 2 }
}
