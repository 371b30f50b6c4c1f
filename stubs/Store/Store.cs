// Stand-in for the app store's in-app purchase service (see README): answers unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Store
{
	// Answers come at the next frame, as a store's would: no prices known ("N/A"), every purchase cancelled
	// unless a test has set PayForTests, nothing to restore.
	public static class AppStore
	{
		public static bool PayForTests;
		static Courier courier;

		public static void RequestProducts(string[] productIds, Action<Dictionary<string, string>> callback)
		{
			Dictionary<string, string> prices = new Dictionary<string, string>();
			foreach (string id in productIds)
				prices[id] = "N/A";
			Later(() => callback(prices));
		}

		public static void Purchase(string productId, Action<bool> callback)
		{
			bool paid = PayForTests;
			Later(() => callback(paid));
		}

		public static void Restore(Action<string[]> callback)
		{
			Later(() => callback(new string[0]));
		}

		static void Later(Action answer)
		{
			if (courier == null)
			{
				GameObject go = new GameObject("AppStore");
				UnityEngine.Object.DontDestroyOnLoad(go);
				courier = go.AddComponent<Courier>();
			}
			courier.answers.Add(answer);
		}

		class Courier : MonoBehaviour
		{
			internal readonly List<Action> answers = new List<Action>();

			void Update()
			{
				Action[] due = answers.ToArray();
				answers.Clear();
				foreach (Action answer in due)
					answer();
			}
		}
	}
}
