// Stand-in for Unity's UnityEngine.Social sign-in service (see README): one local player, signed in, no friends.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
	/// <summary>
	/// Signs in one local player whenever asked, and keeps reported scores in a dictionary keyed by
	/// board, only while that player is signed in.
	/// </summary>
	public static class Social
	{
		static readonly LocalUser local = new LocalUser();
		static readonly Dictionary<string, long> scores = new Dictionary<string, long>();

		public static ILocalUser localUser { get { return local; } }

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (local.authenticated)
				scores[board] = score;
			callback?.Invoke(local.authenticated);
		}

		public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			long value;
			callback(local.authenticated && scores.TryGetValue(leaderboardID, out value) ? new IScore[] { new Score { userID = local.id, value = value } } : new IScore[0]);
		}

		public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			callback(Array.IndexOf(userIDs, local.id) >= 0 ? new IUserProfile[] { local } : new IUserProfile[0]);
		}

		public static void ShowLeaderboardUI() { }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		IUserProfile[] friends { get; }
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
	}

	public interface IScore
	{
		string userID { get; }
		long value { get; }
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	public class LocalUser : ILocalUser
	{
		public string userName { get { return "Player"; } }
		public string id { get { return "local"; } }
		public Texture2D image { get { return null; } }
		public bool authenticated { get; private set; }
		public IUserProfile[] friends { get; } = new IUserProfile[0];

		/// <summary>
		/// Always succeeds here, unlike Unity, where sign-in depends on the platform and can fail.
		/// </summary>
		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			callback?.Invoke(true);
		}

		public void LoadFriends(Action<bool> callback)
		{
			callback?.Invoke(authenticated);
		}
	}

	public class Score : IScore
	{
		public string userID { get; set; }
		public long value { get; set; }
	}
}
