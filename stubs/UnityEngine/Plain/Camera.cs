// Stand-in for Unity's UnityEngine.Camera: plain settings, a real pinhole projection on the fixed screen (engine stand-in; see README).
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor, Depth }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;

		public static Camera main
		{
			get { return Array.Find(allCameras, c => c.gameObject.tag == "MainCamera"); }
		}

		/// <summary>
		/// This is always null here; in Unity it is the camera being rendered during rendering
		/// callbacks, and null otherwise.
		/// </summary>
		public static Camera current { get { return null; } }

		public static Camera[] allCameras
		{
			get { return Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled && c.gameObject.activeInHierarchy); }
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect { get { var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

		Vector2 HalfExtent(float distance)
		{
			float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			var e = HalfExtent(orthographic ? 1f : p.z);
			return new Vector3(p.x / e.x * 0.5f + 0.5f, p.y / e.y * 0.5f + 0.5f, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var e = HalfExtent(position.z);
			var p = new Vector3((position.x * 2f - 1f) * e.x, (position.y * 2f - 1f) * e.y, position.z);
			return transform.position + transform.rotation * p;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var v = WorldToViewportPoint(position);
			var r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var r = pixelRect;
			return ViewportToWorldPoint(new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			position.z = nearClipPlane;
			var origin = ScreenToWorldPoint(position);
			return new Ray(origin, orthographic ? transform.forward : (origin - transform.position).normalized);
		}

		/// <summary>
		/// Draws nothing; Unity renders the camera's view at once, into targetTexture when one is
		/// set.
		/// </summary>
		public void Render()
		{
		}
	}
}
