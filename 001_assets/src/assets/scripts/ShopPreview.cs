/*
 * Spawns and replaces the kart and driver models shown in the shop preview, activating the preview
 * content and closing the start-menu background when the content is inactive. Each new model
 * destroys the previous one after its materials are unloaded through VehiclePaintShop. A static
 * counter, shared by all instances and reset on each level load, triggers
 * Resources.UnloadUnusedAssets after every 51 model spawns. Close hides both models, deactivates
 * the content and resets the kart container's rotation.
 */
using UnityEngine;

public class ShopPreview : MonoBehaviour
{
	/// <summary>
	/// Spawn count that must be exceeded before unused assets are unloaded.
	/// </summary>
	private const int numRefreshesForUnload = 50;

	public Transform[] DriverTargets;

	public UIshopCamController shopCam;
	public Transform kartContainer;
	public Transform driverContainer;
	public GameObject content;
	public UIstartMenuBackground startMenuBG;

	private GameObject kartModel;
	private GameObject driverModel;

	private static int refreshCounter = 0;
	
	void OnLevelWasLoaded(int level)
	{
		refreshCounter = 0;
	}

	public void ShowPreviewKart (KartData kart, int raceNumber)
	{
		if (!content.activeInHierarchy)
		{
			Debug.Log ("content.SetActive (true);");
			content.SetActive (true);
			startMenuBG.Close();
		}
		
		if (kartModel != null)
		{
			VehiclePaintShop.UnloadMaterialsForGameObject(kartModel);
			Destroy(kartModel);
		}

		kartModel = VehicleFactoryDataAdapter.CreateKartFromData(kartContainer, kart, false, false, false, raceNumber, false);
		kartModel.transform.localRotation = Quaternion.identity;

		// Count refreshes and do unload
		refreshCounter++;
		// The counter climbs from 1 to 51; the 51st spawn resets it to 0 and unloads assets
		// nothing references any more.
		if (refreshCounter > numRefreshesForUnload)
		{
			refreshCounter = 0;
			Resources.UnloadUnusedAssets();
		}

	}
	
	public void HidePreviewKart ()
	{
		if (kartModel != null)
		{
			VehiclePaintShop.UnloadMaterialsForGameObject(kartModel);
			Destroy(kartModel);
		}
	}
	
	public void ShowPreviewDriver (DriverData driver, bool emoteOnSpawn)
	{
		if (!content.activeInHierarchy)
		{
			Debug.Log ("content.SetActive (true);");
			content.SetActive (true);
			startMenuBG.Close();
		}
		
		if (driverModel != null)
		{
			VehiclePaintShop.UnloadMaterialsForGameObject(driverModel);
			Destroy(driverModel);
		}
		

		startMenuBG.Close();


		
		// May return null; the positioning and emote setup below run only when a model was
		// spawned.
		driverModel = VehicleFactory.CreateDriverFromPrefab (driver, driverContainer);
		
		if (driverModel != null)
		{
			driverModel.transform.localPosition = Vector3.zero;

			driverModel.transform.localRotation = Quaternion.identity;
			

			// Drives the preview driver's emotes: emoteOnSpawn comes from the caller and random
			// emotes are always on.
			UIMultiplayerLobbyDriver lobbyDriver = driverModel.AddComponent<UIMultiplayerLobbyDriver>();
			
			lobbyDriver.emoteOnSpawn = emoteOnSpawn;
			lobbyDriver.playRandomEmotes = true;
		}
			
		// Count refreshes and do unload
		refreshCounter++;
		if (refreshCounter > numRefreshesForUnload)
		{
			refreshCounter = 0;
			Resources.UnloadUnusedAssets();
		}
	}
	
	public void HidePreviewDriver ()
	{
		if (driverModel != null)
		{
			VehiclePaintShop.UnloadMaterialsForGameObject(driverModel);
			Destroy (driverModel);
		}
	}
	
	public void HideAll ()
	{		
		HidePreviewKart ();
		HidePreviewDriver ();
	}

	public void SwitchTo (UIShopMenu.MenuType mode, bool animated)
	{
		shopCam.SwitchTo(mode, animated);	
	}
	
	public void Open ()
	{
		content.SetActive (true);
	}
	
	public void Close ()
	{
		HideAll();
        content.SetActive(false);
        kartContainer.localRotation = Quaternion.identity;
    }
}
