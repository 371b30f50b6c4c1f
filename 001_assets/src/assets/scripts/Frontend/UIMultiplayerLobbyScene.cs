/*
 * Runs the 3D lobby scene, with one driver model per slot in driverPositions. Open activates the
 * content, clears slot data, enables the camera and, when asked, renders it into a temporary
 * screen-sized texture that Close releases. RefreshAllDrivers sorts players by NetworkID, fills
 * slots in that order, and respawns a slot's model only when that slot's PlayerInfo reference
 * changes. Spawned models get a lobby driver component with automatic emotes turned off.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIMultiplayerLobbyScene : MonoBehaviour {
	
	public Camera renderCamera;
	public GameObject content;
	public Transform[] driverPositions;
	public float Aspect { get; private set; }
	
	private PlayerInfo[] playerData;
	
	private RenderTexture tempRenderTexture;

	public RenderTexture Open(bool useRTT) {
		
		content.SetActive(true);

		// Allocated before DestroyAllDrivers, which clears each entry; the refresh and lookup
		// methods index this array, so Open must run first.
		playerData = new PlayerInfo[driverPositions.Length];
		DestroyAllDrivers();
		
		int width = Screen.width;
		int height = Screen.height;
		
		Debug.Log("Creating temp render texture of size " + width + ", " + height);
		renderCamera.enabled = true;
		
		if (useRTT)
		{
			tempRenderTexture = RenderTexture.GetTemporary(width, height, 16);
			tempRenderTexture.isPowerOfTwo = false;
			renderCamera.targetTexture = tempRenderTexture;
			
			Aspect = (float)width / (float)height;
		}
		
		// Null when useRTT is false and no texture is held.
		return tempRenderTexture;
	}
	
	public void Close() {
		
		renderCamera.enabled = false;
		content.SetActive(false);		
		DestroyAllDrivers();
		
		
		if (tempRenderTexture != null) {
			tempRenderTexture.DiscardContents();
			RenderTexture.ReleaseTemporary(tempRenderTexture);
			tempRenderTexture = null;
		}
	}
	
	public void RefreshAllDrivers(PlayerInfo[] players)
	{
		List<PlayerInfo> sortedPlayers = new List<PlayerInfo>(players);
		//sort players so that when we show them, they are in 'grid' order
		sortedPlayers.Sort( delegate(PlayerInfo a, PlayerInfo b)
		 {  return a.NetworkID.CompareTo(b.NetworkID);  }  );
		
		// Players beyond the slot count are not shown, and leftover slots get null, which clears
		// them; e.g. three players in four slots empties slot 3.
		for (int i = 0; i < driverPositions.Length; ++i)
		{
			PlayerInfo info = null;
			if (i < sortedPlayers.Count)
			{
				info = sortedPlayers[i];
			}
			RefreshDriver(info, i);
		}
	}
	
	private void DestroyAllDrivers()
	{
		for (int i = 0; i < driverPositions.Length; ++i)
		{
			DestroyDriver(i);
		}
	}
	
	private void DestroyDriver(int index)
	{
		Transform pos = driverPositions[index];
		foreach (Transform t in pos)
		{
			// Immediate destruction removes the old model at once, so a model spawned in the same
			// frame is the only child that GetDriver finds.
			DestroyImmediate (t.gameObject) ;
		}
		playerData[index] = null;
	}
	
	private void RefreshDriver(PlayerInfo player, int index)
	{
		// A reference comparison: the same PlayerInfo object keeps its existing model, and null
		// against null does nothing.
		if (playerData[index] == player)
		{
			return;
		}
		
		DestroyDriver(index);
		
		playerData[index] = player;
		
		if (player != null)
		{
			SpawnDriver(player.RemoteDriver, driverPositions[index]);
		}
	}
	
	private GameObject SpawnDriver(DriverData driver, Transform pos)
	{
		GameObject instance = VehicleFactory.CreateDriverFromPrefab(driver, pos);
		
		NGUITools.SetLayer(instance, pos.gameObject.layer);
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;
		UIMultiplayerLobbyDriver d = instance.AddComponent<UIMultiplayerLobbyDriver>();
		d.emoteOnSpawn = false;
		d.playRandomEmotes = false;
		return instance;
	}

	public int GetLocalDriverIndex() {
		
		// Scans the first four slots and returns -1 when none holds a local player.
		for (int i = 0; i < 4; ++i) {
			if (playerData[i] != null && playerData[i].IsLocal) {
				return i;
			}
		}
		
		return -1;
	}
	
	public UIMultiplayerLobbyDriver GetDriver(int index) {
		// Null when the slot has no spawned model.
		return driverPositions[index].GetComponentInChildren<UIMultiplayerLobbyDriver>();
	}
}
