/*
 * Boot screen that makes sure the Android expansion (OBB) file is present, downloading it if
 * needed, before loading the Main scene. The object survives the scene load so it can fade itself
 * out once Main is loaded. In the editor the check is skipped. While a download runs, a repeating
 * invoke checks every 0.3 s until the main OBB path appears, then starts the same load coroutine.
 */
using UnityEngine;
using System.Collections;

public class UIGameLoader : MonoBehaviour {
	public GameObject minicadesSplash;
	public GameObject loadingWidget;
	public UILabel messageLabel;
	
	const string MAIN_SCENE_NAME = "Main";

	void Awake() {
		DontDestroyOnLoad(gameObject);
		
		messageLabel.text = string.Empty;
		loadingWidget.SetActive(true);
		minicadesSplash.SetActive(true);
		gameObject.SetActive(true);

		CheckForObbFile();
	}

	IEnumerator RunGame() {
		// Three end-of-frame waits, so the scene load starts a few frames after it is requested.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		Application.LoadLevel(MAIN_SCENE_NAME);
	}

	private void OnLevelWasLoaded(int sceneId) {
		// This runs for every scene load, but only Main closes the loader.
		if (Application.loadedLevelName == MAIN_SCENE_NAME) {
			Close();
		}
	}

	private void Close() {
		UIPanel panel = GetComponent<UIPanel>();
		
		// The loader stays fully visible for 2 s, then fades out over 0.3 s.
		Go.to(panel, 0.3f, new GoTweenConfig().setDelay(2f).floatProp("alpha", 0f)
		          .setEaseType(GoEaseType.QuadOut)
		          .onComplete((thisTween) => {
			//disable for good, is called again to reload data
			gameObject.SetActive(false);
		}));
	}

	
	private void CheckForObbFile() {
		if (Application.isEditor) {
			Debug.Log("ignoring Android OBB downloader because running in editior");
			StartCoroutine(RunGame());
			return;
		}
		
		string path = GooglePlayDownloader.GetExpansionFilePath();
		// Without an expansion file path a message is shown and the loader goes no further.
		if (path == null) {
			messageLabel.text = "Unable to download\nPlease ensure you have an SD Card or external storage";
			return;
		}
		
		string mainExpansionFilePath = GooglePlayDownloader.GetMainOBBPath(path);
		
		if (mainExpansionFilePath == null) {
			Debug.Log("Downloading Update...");
			
			messageLabel.text = "Loading...";
			GooglePlayDownloader.FetchOBB();
			
			// poll for download update
			InvokeRepeating("CheckForDownloadCompleted", 0f, 0.3f);
		}
		else {
			Debug.Log("Obb file found. Running game...");
			StartCoroutine(RunGame());
		}
	}


	private void CheckForDownloadCompleted() {
		Debug.Log("Checking for download completed...");
		string path = GooglePlayDownloader.GetExpansionFilePath();
		string mainExpansionFilePath = GooglePlayDownloader.GetMainOBBPath(path);
		if (mainExpansionFilePath != null) {
			Debug.Log("download completed. Running game...");
			// Stops the polling so the game is loaded only once.
			CancelInvoke("CheckForDownloadCompleted");
			StartCoroutine(RunGame());
		}
	}
}
