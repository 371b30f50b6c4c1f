using UnityEngine;

/// <summary>
/// Sits on the renderer a marker points at and tells the marker when that renderer enters or leaves the camera's view.
/// </summary>
public class MarkerTarget : MonoBehaviour
{
	MarkerUI marker;
	Camera sceneCamera;
	Renderer targetRenderer;
	bool onScreen;

	public void Initialise(MarkerUI marker, Camera camera)
	{
		this.marker = marker;
		sceneCamera = camera;
		targetRenderer = GetComponent<Renderer>();
	}

	void LateUpdate()
	{
		if (marker == null || sceneCamera == null || targetRenderer == null)
		{
			return;
		}

		bool visible = targetRenderer.enabled && IsInFrustum(targetRenderer.bounds, MarkerManager.GetFrustumPlanes(sceneCamera));
		if (visible != onScreen)
		{
			onScreen = visible;
			if (visible)
			{
				marker.OnEnteredScreen();
			}
			else
			{
				marker.OnExitedScreen();
			}
		}
	}

	// The box is seen unless it lies wholly behind one of the planes (its corner farthest along the normal is outside).
	static bool IsInFrustum(Bounds bounds, Plane[] planes)
	{
		var c = bounds.center;
		var e = bounds.extents;
		foreach (var plane in planes)
		{
			var n = plane.normal;
			var corner = new Vector3(c.x + (n.x >= 0f ? e.x : -e.x), c.y + (n.y >= 0f ? e.y : -e.y), c.z + (n.z >= 0f ? e.z : -e.z));
			if (plane.GetDistanceToPoint(corner) < 0f)
			{
				return false;
			}
		}
		return true;
	}
}
