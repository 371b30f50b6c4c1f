// Stand-in for Unity's renderers, Material, Shader, Light, RenderSettings, QualitySettings and ParticleSystem (engine stand-in; see README).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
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

		public bool isVisible { get { return true; } }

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
		public Transform[] bones = new Transform[0];

		protected override Mesh BoundsMesh { get { return sharedMesh; } }
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Vector2 mainTextureScale = Vector2.one;
		public int renderQueue = 2000;
		Dictionary<string, object> props = new Dictionary<string, object>();

		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public void CopyPropertiesFromMaterial(Material m)
		{
			shader = m.shader;
			color = m.color;
			mainTexture = m.mainTexture;
			mainTextureOffset = m.mainTextureOffset;
			mainTextureScale = m.mainTextureScale;
			renderQueue = m.renderQueue;
			props = new Dictionary<string, object>(m.props ?? new Dictionary<string, object>());
		}

		T Get<T>(string n)
		{
			object v;
			return props != null && props.TryGetValue(n, out v) && v is T t ? t : default(T);
		}

		void Set(string n, object v)
		{
			(props ??= new Dictionary<string, object>())[n] = v;
		}

		public bool HasProperty(string n) { return n == "_Color" || n == "_MainTex" || props != null && props.ContainsKey(n); }
		public Color GetColor(string n) { return n == "_Color" ? color : Get<Color>(n); }
		public void SetColor(string n, Color c) { if (n == "_Color") color = c; else Set(n, c); }
		public Texture GetTexture(string n) { return n == "_MainTex" ? mainTexture : Get<Texture>(n); }
		public void SetTexture(string n, Texture t) { if (n == "_MainTex") mainTexture = t; else Set(n, t); }
		public float GetFloat(string n) { return Get<float>(n); }
		public void SetFloat(string n, float f) { Set(n, f); }
		public Vector4 GetVector(string n) { return Get<Vector4>(n); }
		public void SetVector(string n, Vector4 v) { Set(n, v); }
	}

	public enum LightType { Spot, Directional, Point, Area }

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public int cullingMask = -1;
	}

	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

	public static class RenderSettings
	{
		public static Material skybox;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static bool fog;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static float fogDensity = 0.01f;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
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
