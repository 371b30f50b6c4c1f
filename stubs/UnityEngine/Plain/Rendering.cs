// Stand-in for Unity's renderers, Material, Shader, Light, RenderSettings, QualitySettings and ParticleSystem (engine stand-in; see README).
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	/// <summary>
	/// Keeps render settings as plain fields; reading materials first swaps the shared ones for
	/// named copies, and bounds come from transforming a mesh's eight corners.
	/// </summary>
	public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
	public class Renderer : Behaviour
	{
		public Material[] sharedMaterials = new Material[0];
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public bool receiveShadows = true;
		public int sortingLayerID;
		public int sortingOrder;
		bool instanced;

		public Material sharedMaterial
		{
			get { return sharedMaterials != null && sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { sharedMaterials = new[] { value }; instanced = false; }
		}

		public Material material
		{
			get { var m = materials; return m.Length > 0 ? m[0] : null; }
			set { sharedMaterial = value; instanced = true; }
		}

		public Material[] materials
		{
			get
			{
				if (!instanced)
				{
					sharedMaterials = System.Array.ConvertAll(sharedMaterials ?? new Material[0], m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
					instanced = true;
				}
				return (Material[])sharedMaterials.Clone();
			}
			set { sharedMaterials = value; instanced = true; }
		}

		protected virtual Mesh BoundsMesh { get { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }

		public Bounds bounds
		{
			get
			{
				var m = BoundsMesh;
				return m == null ? new Bounds(transform.position, Vector3.zero) : WorldBounds(transform, m.bounds.center, m.bounds.size);
			}
		}

		internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 min = Vector3.zero, max = Vector3.zero;
			for (int i = 0; i < 8; i++)
			{
				var c = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
				var p = t.TransformPoint(center + Vector3.Scale(c, size));
				min = i == 0 ? p : Vector3.Min(min, p);
				max = i == 0 ? p : Vector3.Max(max, p);
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;

		protected override Mesh BoundsMesh { get { return sharedMesh; } }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Always returns a new shader with the given name, where Unity returns null for a name it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Vector2 mainTextureScale = Vector2.one;
		public int renderQueue = 2000;

		public Material()
		{
		}

		public Material(Shader shader)
		{
		}

		public Material(Material source)
		{
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public void CopyPropertiesFromMaterial(Material m)
		{
			color = m.color;
			mainTexture = m.mainTexture;
			mainTextureOffset = m.mainTextureOffset;
			mainTextureScale = m.mainTextureScale;
			renderQueue = m.renderQueue;
		}

		/// <summary>
		/// Only "_MainTex" has an effect in this stub; Unity sets whichever texture property is
		/// named.
		/// </summary>
		public void SetTexture(string n, Texture t) { if (n == "_MainTex") mainTexture = t; }
	}

	public enum LightType { Directional = 1, Point }

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public int cullingMask = -1;
	}

	public static class RenderSettings
	{
		public static Material skybox;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public static class QualitySettings
	{
		public static float shadowDistance = 150f;
	}

	public class ParticleSystem : Component
	{
		public bool playOnAwake = true;
		bool? playing;

		public bool isPlaying { get { return playing ?? playOnAwake; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
