/*
 * Runs a sidebar that lists the player's rank among friends by round reached, using three slots
 * spawned once in Init. Reload builds the player list from cached friends plus a local "ME" entry,
 * and Refresh sorts that list and fills the slots in order. Slots rest off screen at offScreenX
 * and slide in or out with staggered tweens. Every tween goes through TweenItem, which first
 * cancels any tween on the same transform. Init must run before the other methods, since it
 * creates the slot and player lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UISocialSidebar : MonoBehaviour {
	/// <summary>
	/// Local x position used for hidden slots and for the hidden social button.
	/// </summary>
	private const float offScreenX = -550;
	
	public GameObject prefab;
	public float spacing;
	public Texture2D defaultProfilePhoto;
	public GameObject facebookBtn;
	public GameObject rankingsContainer;
		
	List<UIsocialSidebarItem> items;
	List<PlayerData> players;
	
	public class PlayerData {
		public string displayName;
		public int roundNum;
		public Texture2D profilePhoto;
		public int rankAmongFriends;
		public bool isLocal;
	}
	
	public void Init() {
		facebookBtn.SetActive(false);
		rankingsContainer.SetActive(false);
		gameObject.SetActive(true);
		players = new List<PlayerData>();
		
		items = new List<UIsocialSidebarItem>();
		
		// Creates three slots, each placed one spacing lower than the last.
		for (int i = 0; i < 3; ++i) {
			items.Add(SpawnItem(i));
		}
	}
	
	public void OpenSocialButtons(float delay) {
	}
	public void CloseSocialButtons() {
		Go.killAllTweensWithTarget(facebookBtn.transform);
		facebookBtn.transform.localPosition = new Vector3(0, facebookBtn.transform.localPosition.y, 0);
		Vector3 target = new Vector3(offScreenX, facebookBtn.transform.localPosition.y, 0);

		// Snaps the button to x 0 so the slide always starts from the same place, then deactivates
		// it once it is off screen.
		TweenItem(facebookBtn.transform, target, 0f, delegate { facebookBtn.SetActive(false); });
	}
	
	public void OpenRankings() {

        rankingsContainer.SetActive(true);
		// All slots jump off screen before the slide-in, so the animation starts from the same
		// place each time.
		foreach(UIsocialSidebarItem item in items) {
			Go.killAllTweensWithTarget(item.transform);
			if (item.playerData == null) {
				item.transform.localPosition = new Vector3(offScreenX, item.transform.localPosition.y, 0);
			}
			else {
				item.transform.localPosition = new Vector3(offScreenX, item.transform.localPosition.y, 0);
			}
		}
		
		int delayer = 0;
		foreach(UIsocialSidebarItem item in items) {
			if (item.playerData != null) {
				Vector3 target = new Vector3(0, item.transform.localPosition.y, 0);

				// Only slots with player data slide in, each 0.1 seconds after the previous one;
				// three filled slots get delays of 0, 0.1 and 0.2.
				TweenItem(item.transform, target, delayer++ * 0.1f, null);
			}
		}
	}
	
	public void CloseRankings() {
		foreach(UIsocialSidebarItem item in items) {
			Go.killAllTweensWithTarget(item.transform);
            
			if (item.playerData == null) {
				item.transform.localPosition = new Vector3(offScreenX, item.transform.localPosition.y, 0);
			}
			else {
				item.transform.localPosition = new Vector3(offScreenX, item.transform.localPosition.y, 0);
				
			}
		}
		Go.killAllTweensWithTarget(facebookBtn.transform);
		facebookBtn.transform.localPosition = new Vector3(0, facebookBtn.transform.localPosition.y, 0);
		
		int delayer = 0;
		foreach(UIsocialSidebarItem item in items) {
			Action onComplete = null;
			if (item.playerData != null) {
				// The last filled slot to slide out carries the callback that hides the container
				// and unloads unused assets, so both run when the last-started slide ends.
				if (delayer == items.FindAll(x => x.playerData != null).Count-1) {
					onComplete = delegate {
						rankingsContainer.SetActive(false);
						
						Resources.UnloadUnusedAssets();
					};
				}
				Vector3 target = new Vector3(offScreenX, item.transform.localPosition.y, 0);

				TweenItem(item.transform, target, delayer++ * 0.1f, onComplete);
			}
		}
	}
	
	public void CloseInstantly() {
		CloseRankingsInstantly();
		facebookBtn.SetActive(false);
		facebookBtn.transform.localPosition = new Vector3(offScreenX, facebookBtn.transform.localPosition.y, 0);
	}
	
	public void CloseRankingsInstantly() {
		rankingsContainer.SetActive(false);
		foreach(UIsocialSidebarItem item in items) {
			Go.killAllTweensWithTarget(item.transform);
			item.transform.localPosition = new Vector3(offScreenX, item.transform.localPosition.y, 0);
		}
		Resources.UnloadUnusedAssets();
	}
	
	private int localPlayerRound {
		get {
			int highestRound = RoundDatabase.Instance.GetHighestAvailableRound().roundNumber;
			// Keeps the local round between 1 and 300.
			highestRound = Mathf.Clamp(highestRound, 1, 300);
			return highestRound;
		}
	}
	
	public void Reload() {
		players = new List<PlayerData>();
		
		foreach (GameServices.PlayerData player in GameServices.playerCache) {
			// Only friends with a round above 0 are listed; friends without a photo get the
			// default one.
			if (player.isFriend && player.roundNum > 0) {
				PlayerData newPlayer = new PlayerData { displayName = player.alias, roundNum = player.roundNum };
				newPlayer.profilePhoto = player.hasProfilePhoto? player.profilePhoto : defaultProfilePhoto;
				players.Add(newPlayer);
			}
		}
		
		// The local entry is added on every reload and marked isLocal so that
		// RefreshLocalPlayerScoreOnly can find it.
		players.Add(new PlayerData { displayName = "ME", roundNum = localPlayerRound, isLocal = true } );
			
		Refresh();
	}

	private void Refresh() {
		// Highest round comes first. A player's rank is their position after sorting, and only as
		// many players as there are slots are shown.
		players.SortDescending(x => x.roundNum);
		
		for (int i = 0; i < players.Count && i < items.Count; ++i) {
			UIsocialSidebarItem item = items[i];

			players[i].rankAmongFriends = i+1;
			
			item.Refresh(players[i]);
            // check Container status to avoid having them displayed at position 0,yPos
            if (rankingsContainer.activeInHierarchy) {
                // Slots still off screen (negative x) slide in only while the container is
                // visible, so hidden slots are not moved to x 0.
                if (item.transform.localPosition.x < 0) {
                    Vector3 target = new Vector3(0, item.transform.localPosition.y, 0);
                    TweenItem(item.transform, target, 0, null);
                }
            }
		}
	}
	
	public void RefreshLocalPlayerScoreOnly() {
		// Updates only the first local entry's round, then re-sorts so the ranks reflect the new
		// round.
		foreach (PlayerData _player in players) {
			if (_player.isLocal == true) {
				_player.roundNum = localPlayerRound;
				break;
			}
		}
		
		Refresh();
	}

	void TweenItem(Transform item, Vector3 target, float delay, Action OnComplete) {
		// Cancelling first stops two tweens from moving the same transform.
		Go.killAllTweensWithTarget(item);
		Go.to(item, 0.4f, new GoTweenConfig().setDelay(delay).localPosition(target, false).setEaseType(GoEaseType.QuadOut).onComplete(thisTween => { if(OnComplete != null) OnComplete(); }));
	}
	

	private UIsocialSidebarItem SpawnItem(int i) {
		GameObject go = Instantiate(prefab);
		// Scale and rotation are reset after parenting so the spawned slot matches the sidebar.
		go.transform.parent = gameObject.transform;
		go.transform.localScale = Vector3.one;
		go.transform.localRotation = Quaternion.identity;
		
		// For example, with a spacing of 80, slot 2 sits at y -160.
		float yPos = -i * spacing;
		go.transform.localPosition = new Vector3 (offScreenX, yPos, 0);
	
		return go.GetComponent<UIsocialSidebarItem>();
	}

	public void OnFacebookBtn() {
	}
}
