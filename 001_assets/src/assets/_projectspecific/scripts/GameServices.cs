/*
 * Wraps Unity's Social API for sign-in, reporting the highest unlocked round to a leaderboard, and
 * loading friends and their scores. Every profile seen is merged into playerCache by id through
 * CachePlayer, so repeated loads update one entry instead of adding duplicates. Friend data
 * arrives in two chained callbacks, friends first and then leaderboard scores, after which the
 * social sidebar and the level-map portraits are refreshed.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;

public static class GameServices
{
	// score = the player's highest unlocked round number (what the friends' portraits and the sidebar rank by)
	private const string LEADERBOARD_ID = "highest_round";

	public class PlayerData
	{
		public string playerId;
		public string displayName;
		public bool isFriend;
		public int roundNum;
		public Texture2D profilePhoto;

		public string alias { get { return displayName; } }
		public bool hasProfilePhoto { get { return profilePhoto != null; } }
	}

	public static List<PlayerData> playerCache = new List<PlayerData>();

	public static void Init()
	{
		// Replaces the list rather than clearing it, so a reference held to the old list stops
		// seeing updates.
		playerCache = new List<PlayerData>();
	}

	public static void Login()
	{
		Social.localUser.Authenticate(success =>
		{
			if (success)
				CachePlayer(Social.localUser);
			else
				Debug.Log("GameServices: sign-in failed");
		});
	}

	public static bool IsAuthenticated()
	{
		return Social.localUser.authenticated;
	}

	public static string localPlayerId()
	{
		return IsAuthenticated() ? Social.localUser.id : null;
	}

	public static string LocalPlayerName()
	{
		return IsAuthenticated() ? Social.localUser.userName : null;
	}

	public static void Submit()
	{
		if (!IsAuthenticated())
			return;
		RoundDatabase.Round highestRound = RoundDatabase.Instance.GetHighestAvailableRound();
		if (highestRound == null)
			return;
		int roundNum = highestRound.roundNumber;
		// roundNum is captured before the asynchronous call, so the cache records the score that
		// was actually reported.
		Social.ReportScore(roundNum, LEADERBOARD_ID, success =>
		{
			if (success)
				CachePlayer(Social.localUser).roundNum = roundNum;
		});
	}

	public static void ShowNativePopup()
	{
		if (IsAuthenticated())
			Social.ShowLeaderboardUI();
		else
			Login();
	}

	public static void RequestFriendsData()
	{
		if (!IsAuthenticated())
			return;
		Social.localUser.LoadFriends(success =>
		{
			if (!success)
				return;
			// Friends are cached before the scores load so the lookup below can find them; scores
			// of players not in the cache are dropped.
			foreach (IUserProfile friend in Social.localUser.friends)
				CachePlayer(friend).isFriend = true;
			Social.LoadScores(LEADERBOARD_ID, scores =>
			{
				foreach (IScore score in scores)
				{
					PlayerData player = playerCache.Find(x => x.playerId == score.userID);
					if (player != null)
						player.roundNum = (int)score.value;
				}
				UImanager.Instance.common.socialSidebar.Reload();
				UImanager.Instance.modeMenu.singleplayerMenu.levelMap.portraits.RefreshFriendPortraits();
			});
		});
	}

	public static void RequestPlayerData(string id)
	{
		Social.LoadUsers(new string[] { id }, users =>
		{
			foreach (IUserProfile user in users)
				CachePlayer(user);
		});
	}

	private static PlayerData CachePlayer(IUserProfile user)
	{
		// Matches on id; name and photo are refreshed on every call, while isFriend and roundNum
		// keep their values.
		PlayerData player = playerCache.Find(x => x.playerId == user.id);
		if (player == null)
		{
			player = new PlayerData { playerId = user.id };
			playerCache.Add(player);
		}
		player.displayName = user.userName;
		player.profilePhoto = user.image;
		return player;
	}
}
