using System.Linq;
using BrameRel;
using UnityEngine;

// Re-colours a factory-built kart with the paint shop's textures and materials.
public static class VehiclePaintShop
{
	public enum PartType
	{
		Chassis,
		Decals,
		FrontWheels,
		RearWheels,
		Engine,
		NumberPlate
	}

	private const string chassisFolder = "PaintShop/Chassis/";
	private const string wheelFolder = "PaintShop/Wheels/";
	private const string engineFolder = "PaintShop/Engines/";
	private const string instanceSuffix = " (Instance)";
	private static readonly string[] wheelNames = { "wheelFL", "wheelFR", "wheelRL", "wheelRR" };

	public static bool TryLoadMaterialFromResource(string name, out Material material)
	{
		material = Resources.Load<Material>(name);
		return material != null;
	}

	// Texture names (chassisNN, bodykitNN, tiresNN, engineNN or blackout); an empty name leaves that part as it is,
	// except the decals, which are hidden when none are chosen. A tyre material replaces the wheels' materials.
	public static void ApplyTexturesToKart(VehicleAnimator animator, string chassis, string decals, string tyreFront, string tyreRear, string engine, Material tyreMaterial)
	{
		if (animator == null)
		{
			return;
		}

		Paint(GetRenderers(animator, PartType.Chassis), LoadTexture(chassisFolder, chassis), null);

		Renderer[] decalRenderers = GetRenderers(animator, PartType.Decals);
		foreach (Renderer renderer in decalRenderers)
		{
			renderer.enabled = !string.IsNullOrEmpty(decals);
		}
		Paint(decalRenderers, LoadTexture(chassisFolder, decals), null);

		Paint(GetRenderers(animator, PartType.FrontWheels), LoadTexture(wheelFolder, tyreFront), tyreMaterial);
		Paint(GetRenderers(animator, PartType.RearWheels), LoadTexture(wheelFolder, tyreRear), tyreMaterial);
		Paint(GetRenderers(animator, PartType.Engine), LoadTexture(engineFolder, engine), null);
	}

	// Gives every renderer of the part its own copy of the material, optionally showing another texture.
	public static void ApplyMaterialToPart(VehicleAnimator animator, Material material, PartType part, Texture texture = null)
	{
		if (animator != null && material != null)
		{
			Paint(GetRenderers(animator, part), texture, material);
		}
	}

	// Destroys the per-renderer material copies (never shared assets) of the object and its children.
	public static void UnloadMaterialsForGameObject(GameObject go)
	{
		if (go == null)
		{
			return;
		}

		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
		{
			DestroyInstances(renderer);
		}
	}

	public static string[] GetAllPaintShopChassisMaterialNames()
	{
		return GetTextureNames(chassisFolder);
	}

	public static string[] GetAllPaintShopWheelMaterialNames()
	{
		return GetTextureNames(wheelFolder);
	}

	public static string[] GetAllPaintShopEngineMaterialNames()
	{
		return GetTextureNames(engineFolder);
	}

	private static string[] GetTextureNames(string folder)
	{
		return Resources.LoadAll<Texture>(folder).Select(t => t.name).ToArray();
	}

	private static Texture LoadTexture(string folder, string textureName)
	{
		if (string.IsNullOrEmpty(textureName))
		{
			return null;
		}

		Texture texture = Resources.Load<Texture>(folder + textureName);
		if (texture == null)
		{
			Debug.LogWarning("[VehiclePaintShop] Texture not found: \"" + folder + textureName + "\"");
		}
		return texture;
	}

	private static void Paint(Renderer[] renderers, Texture texture, Material template)
	{
		if (texture == null && template == null)
		{
			return;
		}

		foreach (Renderer renderer in renderers)
		{
			Material[] materials;
			if (template != null)
			{
				DestroyInstances(renderer);
				materials = new Material[Mathf.Max(1, renderer.sharedMaterials.Length)];
				for (int i = 0; i < materials.Length; i++)
				{
					materials[i] = Instance(template);
				}
			}
			else
			{
				materials = renderer.materials;
			}

			foreach (Material material in materials)
			{
				if (material != null && texture != null)
				{
					material.mainTexture = texture;
				}
			}
			renderer.materials = materials;
		}
	}

	private static Material Instance(Material template)
	{
		Material material = new Material(template);
		material.name = template.name + instanceSuffix;
		return material;
	}

	private static void DestroyInstances(Renderer renderer)
	{
		foreach (Material material in renderer.sharedMaterials)
		{
			if (material != null && material.name.EndsWith(instanceSuffix))
			{
				Object.Destroy(material);
			}
		}
	}

	private static Renderer[] GetRenderers(VehicleAnimator animator, PartType part)
	{
		Transform root = animator.transform;
		switch (part)
		{
		case PartType.FrontWheels:
			return GetRenderersUnder(root, wheelNames[0], wheelNames[1]);
		case PartType.RearWheels:
			return GetRenderersUnder(root, wheelNames[2], wheelNames[3]);
		case PartType.Engine:
			return animator.engine != null ? animator.engine.GetComponentsInChildren<Renderer>(true) : new Renderer[0];
		}

		// The chassis holds the wheels and the engine on its locators: keep only its own renderers of this part.
		Transform chassis = root.Find("chassis");
		if (chassis == null && animator.vehicle != null)
		{
			chassis = animator.vehicle.transform;
		}
		if (chassis == null)
		{
			return new Renderer[0];
		}
		return chassis.GetComponentsInChildren<Renderer>(true).Where(r => GetChassisPart(r.transform, chassis, animator.engine) == part).ToArray();
	}

	// Decals are the renderers named "bodykit" or "decal", the number plate the one named "number"; null if under a wheel or the engine.
	private static PartType? GetChassisPart(Transform t, Transform chassis, GameObject engine)
	{
		PartType part = PartType.Chassis;
		for (; t != null && t != chassis; t = t.parent)
		{
			if (wheelNames.Contains(t.name) || (engine != null && t == engine.transform))
			{
				return null;
			}

			string name = t.name.ToLowerInvariant();
			if (name.Contains("number"))
			{
				part = PartType.NumberPlate;
			}
			else if (part == PartType.Chassis && (name.Contains("bodykit") || name.Contains("decal")))
			{
				part = PartType.Decals;
			}
		}
		return part;
	}

	private static Renderer[] GetRenderersUnder(Transform root, params string[] names)
	{
		return names.Select(n => root.FindFirstChild(n)).Where(t => t != null).SelectMany(t => t.GetComponentsInChildren<Renderer>(true)).ToArray();
	}
}
