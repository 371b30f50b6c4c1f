// Stand-in for TrashMan's TrashMan (see README).
using System.Collections.Generic;
using UnityEngine;

// A plain pool: spawn reuses a despawned copy of the prefab if one is still alive, otherwise Instantiates; despawn deactivates.
public static class TrashMan
{
	static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();
	static readonly Dictionary<GameObject, Stack<GameObject>> bins = new Dictionary<GameObject, Stack<GameObject>>();

	public static GameObject spawn(GameObject go, Vector3 position, Quaternion rotation)
	{
		if (bins.TryGetValue(go, out Stack<GameObject> bin))
			while (bin.Count > 0)
			{
				GameObject reused = bin.Pop();
				if (reused == null) continue;
				reused.transform.position = position;
				reused.transform.rotation = rotation;
				reused.SetActive(true);
				return reused;
			}
		GameObject made = (GameObject)Object.Instantiate(go, position, rotation);
		prefabOf[made] = go;
		return made;
	}

	public static void despawn(GameObject go)
	{
		go.SetActive(false);
		if (!prefabOf.TryGetValue(go, out GameObject prefab)) return;
		if (!bins.TryGetValue(prefab, out Stack<GameObject> bin)) bins[prefab] = bin = new Stack<GameObject>();
		if (!bin.Contains(go)) bin.Push(go);
	}
}
