/*
 * Wraps Unity Ads. Init is called at startup, WatchVideo shows the default ad with the game paused
 * when an ad is ready, and the callback raises OnFinishedVideo only when the result is Finished.
 */
using UnityEngine;

using UnityEngine.Advertisements;

public static class VideoAds
{
    public delegate void eventHandler();

    // Events
    static public event eventHandler OnFinishedVideo;

    static public bool isReady
    {
        get 
		{
			return (Advertisement.IsReady()); 
        }
    }

    static public void Init()
    {
        Advertisement.debugLevel = Advertisement.DebugLevel.None;

        // On platforms without ad support no initialization happens, and only a log line records
        // it.
        if (Advertisement.isSupported)
        {
			string gameId = "YOUR_UNITY_ADS_GAME_ID";
			
            Advertisement.Initialize(gameId, false);
        }
        else
        {
            Debug.Log("Unity Ads not supported");
        }
    }

    static public void WatchVideo()
    {
        // If no ad is ready, nothing is shown and no callback or event follows.
        if (Advertisement.IsReady())
        {
            ShowOptions options = new ShowOptions();
            options.pause=true;
            options.resultCallback=Callback;
            // A null placement shows the default placement.
            Advertisement.Show(null, options);
        }

    }
    static void Callback(ShowResult result)
    {
        Debug.Log("video callback: "+result);
        // Skipped and failed results are only logged and do not raise the event.
        if (result == ShowResult.Finished)
        {
            if (OnFinishedVideo != null)
            {
                OnFinishedVideo();
            }
        }
    }
}
