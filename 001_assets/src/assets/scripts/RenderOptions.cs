using System.Linq;
using UnityEngine;

// A round's lighting: the scene's directional light.
[System.Serializable]
public class RenderOptions
{
	private const string sceneLightName = "SceneLight";

	public float lightIntensity = 1f;
	public Color lightColor = Color.white;

	public Light SceneLight { get; private set; }

	public RenderOptions Clone()
	{
		RenderOptions clone = (RenderOptions)MemberwiseClone();
		clone.SceneLight = null;
		return clone;
	}

	public void Apply()
	{
		Apply(null);
	}

	// Uses the directional light under parent (or anywhere in the scene when parent is null), creating one if there is none.
	public void Apply(Transform parent)
	{
		if (SceneLight == null)
		{
			Light[] lights = parent != null ? parent.GetComponentsInChildren<Light>(true) : Object.FindObjectsOfType<Light>();
			SceneLight = lights.Where(l => l.type == LightType.Directional).OrderBy(l => l.name != sceneLightName).FirstOrDefault();
		}

		if (SceneLight == null)
		{
			GameObject lightObject = new GameObject(sceneLightName);
			lightObject.transform.parent = parent;
			lightObject.transform.localRotation = Quaternion.Euler(50f, -30f, 0f);
			SceneLight = lightObject.AddComponent<Light>();
			SceneLight.type = LightType.Directional;
		}

		SceneLight.intensity = lightIntensity;
		SceneLight.color = lightColor;
	}
}
