using UnityEngine;

public static class VehicleWheelModel
{
    // Measures a wheel model from its mesh bounds at its current (lossy) scale: the diameter is the larger
    // of the y/z extents, the width the x extent, and sideOffset the sideways offset of the mesh centre from the pivot.
    public static void CalculateWheelPropertiesFromMesh(Transform wheel, out float diameter, out float width, out float sideOffset, bool logResult)
    {
        // All three outputs start at zero, so the early return below leaves them all at zero.
        diameter = 0f;
        width = 0f;
        sideOffset = 0f;

        MeshFilter meshFilter = wheel.GetComponentInChildren<MeshFilter>();
        if (meshFilter == null || meshFilter.sharedMesh == null)
        {
            Debug.LogWarning("[VehicleWheelModel] No wheel mesh on \"" + wheel.name + "\"");
            return;
        }

        Bounds bounds = meshFilter.sharedMesh.bounds;
        Vector3 scale = meshFilter.transform.lossyScale;
        Vector3 size = Vector3.Scale(bounds.size, scale);
        // The larger of y and z is the rolling size, whatever the wheel's rotation in the mesh.
        // For example, a size of (0.3, 0.7, 0.68) gives a diameter of 0.7 and a width of 0.3.
        diameter = Mathf.Max(Mathf.Abs(size.y), Mathf.Abs(size.z));
        width = Mathf.Abs(size.x);
        sideOffset = Vector3.Dot(meshFilter.transform.TransformPoint(bounds.center) - wheel.position, wheel.right);

        if (logResult)
        {
            Debug.Log("[VehicleWheelModel] " + wheel.name + ": diameter " + diameter + ", width " + width + ", offset " + sideOffset);
        }
    }
}
