using UnityEngine;

namespace BrameRel
{
	public static class MeshUtils
	{
		// a quad in the XZ plane centred on the origin, facing up: length along z, width along x
		public static Mesh CreateQuadMesh(float length, float width)
		{
			float x = width / 2f;
			float z = length / 2f;
			Mesh mesh = new Mesh();
			mesh.vertices = new Vector3[] { new Vector3(-x, 0f, -z), new Vector3(-x, 0f, z), new Vector3(x, 0f, z), new Vector3(x, 0f, -z) };
			mesh.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
			mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
			mesh.RecalculateNormals();
			return mesh;
		}
	}
}
