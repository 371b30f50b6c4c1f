// Stand-in for Photon PUN's PhotonNetwork, PhotonPlayer, Room, RoomOptions and TypedLobby: an offline room on this machine (see README).
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	static PhotonHandler S => PhotonHandler.Session;

	/// <summary>
	/// Local game time in seconds; PUN's time is the server's clock, shared by the clients in the
	/// room.
	/// </summary>
	public static double time => Time.time;
	public static PhotonPlayer player => S.player;
	public static Room room => S.room;
	public static bool inRoom => S.room != null;
	public static bool isMasterClient => inRoom;
	public static PhotonPlayer[] playerList => inRoom ? new[] { player } : new PhotonPlayer[0];
	public static bool autoJoinLobby { get => S.autoJoinLobby; set => S.autoJoinLobby = value; }
	public static string playerName { get => S.playerName; set => S.playerName = value; }
	public static bool isMessageQueueRunning { get => S.queueRunning; set => S.queueRunning = value; }

	public static void SetPlayerCustomProperties(Hashtable customProperties)
	{
		Hashtable own = player.customProperties;
		if (customProperties == null)
		{
			own.Clear();
			return;
		}
		foreach (System.Collections.DictionaryEntry e in customProperties)
		{
			if (e.Value == null) own.Remove(e.Key);
			else own[e.Key] = e.Value;
		}
	}

	/// <summary>
	/// gameVersion is ignored and no server is contacted; the callback comes from the handler's
	/// queue in a later frame.
	/// </summary>
	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (S.connected)
		{
			Debug.LogWarning("ConnectUsingSettings() failed: already connected.");
			return false;
		}
		S.connected = true;
		S.Later(autoJoinLobby ? "OnJoinedLobby" : "OnConnectedToMaster");
		return true;
	}

	public static bool JoinRandomRoom()
	{
		if (!Ready("JoinRandomRoom")) return false;
		// No other room exists here, so every call that passes Ready fails in a later frame; PUN
		// would join a matching open room.
		S.Later("OnPhotonRandomJoinFailed", (short)32760, "No match found");
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!Ready("CreateRoom")) return false;
		RoomOptions o = roomOptions ?? new RoomOptions();
		// roomName and typedLobby are ignored; PUN gives the room that name and lists it in that
		// lobby.
		S.room = new Room { open = o.isOpen, visible = o.isVisible, maxPlayers = o.maxPlayers };
		player.ID = 1;
		S.Later("OnCreatedRoom");
		S.Later("OnJoinedRoom");
		return true;
	}

	public static void Disconnect()
	{
		if (!S.connected) return;
		S.connected = false;
		S.room = null;
		player.ID = -1;
		S.pending.Clear();
		S.Later("OnDisconnectedFromPhoton");
	}

	static bool Ready(string operation)
	{
		if (S.connected && S.room == null) return true;
		Debug.LogError(operation + "() failed: the client is not connected, or is already in a room.");
		return false;
	}
}

public class PhotonPlayer
{
	public readonly bool isLocal;
	public int ID { get; internal set; } = -1;
	public Hashtable customProperties { get; } = new Hashtable();

	internal PhotonPlayer(bool isLocal)
	{
		this.isLocal = isLocal;
	}
}

public class Room
{
	public bool open, visible;
	public int maxPlayers;
}

public class RoomOptions
{
	public bool isOpen = true, isVisible = true;
	public int maxPlayers;
}

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();
}

// The hidden driver: holds the session (an engine reset destroys it, and with it the session), delivers callbacks and
// server-bound RPCs at a later frame while the message queue runs, and calls OnPhotonSerializeView on owned views.
sealed class PhotonHandler : MonoBehaviour
{
	static PhotonHandler live;
	internal readonly PhotonPlayer player = new PhotonPlayer(true);
	internal Room room;
	internal bool connected, autoJoinLobby = true, queueRunning = true;
	internal string playerName = "";
	internal int sendRate = 10;
	internal readonly Queue<(int frame, Action act)> pending = new Queue<(int, Action)>();
	float nextSerialize;

	internal static PhotonHandler Session
	{
		get
		{
			if (live == null)
			{
				GameObject go = new GameObject("PhotonMono");
				DontDestroyOnLoad(go);
				live = go.AddComponent<PhotonHandler>();
			}
			return live;
		}
	}

	internal void Later(Action act)
	{
		pending.Enqueue((Time.frameCount, act));
	}

	// PUN sends its callbacks by name to every game object with a MonoBehaviour: one argument as it is, several as object[].
	internal void Later(string message, params object[] args)
	{
		object value = args.Length == 0 ? null : args.Length == 1 ? args[0] : args;
		Later(() =>
		{
			HashSet<GameObject> reached = new HashSet<GameObject>();
			foreach (MonoBehaviour mb in FindObjectsOfType<MonoBehaviour>())
			{
				if (mb != null && reached.Add(mb.gameObject)) mb.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
			}
		});
	}

	void Update()
	{
		while (queueRunning && pending.Count > 0 && pending.Peek().frame < Time.frameCount) pending.Dequeue().act();
		if (!queueRunning || room == null || Time.time < nextSerialize) return;
		nextSerialize = Time.time + 1f / sendRate;
		object[] args = { null, new PhotonMessageInfo(PhotonNetwork.time) };
		Type[] signature = { typeof(PhotonStream), typeof(PhotonMessageInfo) };
		foreach (PhotonView view in FindObjectsOfType<PhotonView>())
		{
			if (view.synchronization == ViewSynchronization.Off || !view.isMine || view.ObservedComponents == null) continue;
			// What the views write goes nowhere; PUN sends it to the other clients in the room.
			args[0] = new PhotonStream(true, null);
			foreach (Component c in view.ObservedComponents)
			{
				if (c == null) continue;
				MethodInfo m = c.GetType().GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, signature, null);
				m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
		}
	}
}
