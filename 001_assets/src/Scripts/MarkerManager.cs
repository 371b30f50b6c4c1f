using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared state of the name-tag markers.
/// </summary>
public static class MarkerManager
{
	public static List<MarkerUI> AllMarkers = new List<MarkerUI>();
	public static Transform LocalPlayer;

	public static Plane[] GetFrustumPlanes()
	{
		return GetFrustumPlanes(Camera.main);
	}

	// The camera's six frustum planes (left, right, bottom, top, near, far), normals pointing inward.
	public static Plane[] GetFrustumPlanes(Camera camera)
	{
		var t = camera.transform;
		var rotation = t.rotation;
		var position = t.position;
		var forward = rotation * Vector3.forward;
		var planes = new Plane[6];
		if (camera.orthographic)
		{
			float h = camera.orthographicSize, w = h * camera.aspect;
			planes[0] = new Plane(rotation * Vector3.right, position - rotation * Vector3.right * w);
			planes[1] = new Plane(rotation * Vector3.left, position + rotation * Vector3.right * w);
			planes[2] = new Plane(rotation * Vector3.up, position - rotation * Vector3.up * h);
			planes[3] = new Plane(rotation * Vector3.down, position + rotation * Vector3.up * h);
		}
		else
		{
			// Side planes pass through the eye; tan of the half angles gives their slope
			float v = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), h = v * camera.aspect;
			planes[0] = new Plane(rotation * new Vector3(1f, 0f, h), position);
			planes[1] = new Plane(rotation * new Vector3(-1f, 0f, h), position);
			planes[2] = new Plane(rotation * new Vector3(0f, 1f, v), position);
			planes[3] = new Plane(rotation * new Vector3(0f, -1f, v), position);
		}
		planes[4] = new Plane(forward, position + forward * camera.nearClipPlane);
		planes[5] = new Plane(-forward, position + forward * camera.farClipPlane);
		return planes;
	}
}
