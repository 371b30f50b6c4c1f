// Stand-in for Photon PUN's PhotonView, PhotonTargets, ViewSynchronization, PunRPC, PhotonMessageInfo, PhotonStream and Photon.MonoBehaviour: an offline room on this machine (see README).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets
{
	All = 0, Others = 1, MasterClient = 2, AllViaServer = 5, AllBufferedViaServer = 6
}

public enum ViewSynchronization
{
	Off, ReliableDeltaCompressed
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

/// <summary>
/// Carries only a timestamp, game time here; PUN's PhotonMessageInfo also gives the sending player
/// and the view.
/// </summary>
public struct PhotonMessageInfo
{
	public readonly double timestamp;

	public PhotonMessageInfo(double timestamp)
	{
		this.timestamp = timestamp;
	}
}

public class PhotonStream
{
	public readonly bool isWriting;
	readonly List<object> data;
	int read;

	public PhotonStream(bool write, object[] incomingData)
	{
		isWriting = write;
		data = incomingData == null ? new List<object>() : new List<object>(incomingData);
	}

	public void Serialize<T>(ref T value)
	{
		if (isWriting) data.Add(value);
		else if (read < data.Count) value = (T)data[read++];
	}
}

public class PhotonView : MonoBehaviour
{
	public int viewID, ownerId;
	public ViewSynchronization synchronization;
	public List<Component> ObservedComponents;

	public bool isMine => ownerId == PhotonNetwork.player.ID || ownerId == 0 && PhotonNetwork.isMasterClient;

	// The local player is alone in the room and its master: All and MasterClient run here at once, the ViaServer
	// targets at the next frame (as the server's echo would), Others reach no one.
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (!PhotonNetwork.inRoom)
		{
			Debug.LogWarning("RPC " + methodName + " not sent: not in a room.");
			return;
		}
		// Nothing is kept for later joiners, where PUN's server buffers AllBufferedViaServer; here
		// it runs like AllViaServer.
		if (target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer)
		{
			PhotonHandler.Session.Later(() =>
			{
				if (this != null) Execute(methodName, parameters);
			});
		}
		else if (target != PhotonTargets.Others) Execute(methodName, parameters);
	}

	void Execute(string methodName, object[] args)
	{
		object info = new PhotonMessageInfo(PhotonNetwork.time);
		bool ran = false;
		foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
		{
			foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true)) continue;
				ParameterInfo[] ps = m.GetParameters();
				object[] a = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) ? [.. args, info] : args;
				if (!Fits(ps, a)) continue;
				m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, a, null);
				ran = true;
			}
		}
		if (!ran) Debug.LogError("PhotonView with ID " + viewID + " has no [PunRPC] method \"" + methodName + "\" matching " + args.Length + " argument(s).");
	}

	static bool Fits(ParameterInfo[] ps, object[] args)
	{
		if (ps.Length != args.Length) return false;
		for (int i = 0; i < ps.Length; i++)
		{
			if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
		}
		return true;
	}
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView => GetComponent<PhotonView>();
	}
}
