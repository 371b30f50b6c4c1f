using UnityEngine;
using UnityEngine.Rendering;

public static class ShadowSettings
{
	// Turns shadow casting on or off for every renderer of the object and its children.
	public static void SetShadows(GameObject go, bool castShadows)
	{
		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
		{
			renderer.shadowCastingMode = castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
		}
	}

	// As above, and also whether the renderers receive shadows.
	public static void SetShadows(GameObject go, bool castShadows, bool receiveShadows)
	{
		SetShadows(go, castShadows);
		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
		{
			renderer.receiveShadows = receiveShadows;
		}
	}
}
