/*
 * Shows friends' portraits on the level map. The pool of up to maxFriendsShown portraits, plus a
 * separate local player portrait, is created lazily from the prefab. Friends are taken from the
 * game services player cache when their roundNum is positive, sorted, and reduced to one friend
 * per round value. The first maxFriendsShown of them fill the pool in order.
 * HideFriendPortraitOnRound then hides the portraits whose current round matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIlevelMapPlayerPortraits : MonoBehaviour {
	public GameObject prefab;
	public Texture2D defaultPortrait;
	public int maxFriendsShown;

	private List<UIplayerPortrait> _portraits;
	private List<UIplayerPortrait> portraits {
		get {
			// The pool is built on first access, with maxFriendsShown portraits. A value of zero
			// or less gives an empty pool.
			if (_portraits == null) {
				_portraits = new List<UIplayerPortrait>();
				for (int i = 0; i < maxFriendsShown; i++) {
					portraits.Add(SpawnPortrait());
				}
			}
			return _portraits;
		}
		set {
			_portraits = value;
		}
	}

	private UIplayerPortrait _localPlayerPortrait;
	public UIplayerPortrait localPlayerPortrait {
		get {
			if (_localPlayerPortrait == null) {
				_localPlayerPortrait = SpawnPortrait();
			}
			return _localPlayerPortrait;
		}
	}

	private UIplayerPortrait SpawnPortrait() {
		GameObject portraitObj = Instantiate(prefab);
		// Each portrait is parented under this object with unit scale and no rotation.
		portraitObj.transform.parent = this.gameObject.transform;
		portraitObj.transform.localScale = Vector3.one;
		portraitObj.transform.localRotation = Quaternion.identity;

		return portraitObj.GetComponent<UIplayerPortrait>();
	}

	public void RefreshFriendPortraits() {
		var players = ProcessFriends();

		int portraitIndex = 0;
		foreach (GameServices.PlayerData player in players) {
			// Friends beyond the pool size are skipped. Pool slots with no matching friend keep
			// whatever they showed before.
			if (portraitIndex < maxFriendsShown) {
				portraits[portraitIndex].Apply(player);
			}
			portraitIndex++;
		}
	}

	public void HideFriendPortraitOnRound (int roundNumber) {
		foreach (UIplayerPortrait portrait in portraits) {
			bool shoudHidePortrait = (portrait.currentRound == roundNumber);
			// Every other portrait is re-activated, including ones not refreshed in this pass.
			portrait.gameObject.SetActive(!shoudHidePortrait);
		}
	}

	private static List<GameServices.PlayerData> ProcessFriends() {
		var friendsList = new List<GameServices.PlayerData>();
		foreach (var player in GameServices.playerCache) {
			if (player.isFriend && player.roundNum > 0) friendsList.Add(player);
		}
		friendsList.SortDescending(x => x.roundNum);
		// Keeps only the first entry for each roundNum value. For example, rounds 5, 5 and 3
		// become 5 and 3. i only advances when nothing is removed, because removal shifts the next
		// entry into slot i.
		for (int i = 1; i < friendsList.Count;) {
			bool duplicate = false;
			for (int j = 0; j < i && !duplicate; j++)
				duplicate |= friendsList[i].roundNum == friendsList[j].roundNum;
			if (duplicate) friendsList.RemoveAt(i);
			else i++;
		}
		return friendsList;
	}
}
