using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace BrameRel {
	public static class TransformExtensions {
		/// <summary>
		/// Sets the world Y position of transform.
		/// </summary>
		/// <param name="transform">Transform.</param>
		/// <param name="y">The y coordinate.</param>
		public static void SetPositionY(this Transform transform, float y)
		{
			var pos = transform.position;
			pos.y = y;
			transform.position = pos;
		}

		/// <summary>
		/// Sets the world Z position of a transform.
		/// </summary>
		/// <param name="transform">Transform.</param>
		/// <param name="z">The z coordinate. </param>
		public static void SetPositionZ(this Transform transform, float z)
		{
			var pos = transform.position;
			pos.z = z;
			transform.position = pos;
		}

		/// <summary>
		/// Scans all children, including nested, of a transform for another transform by name.
		/// </summary>
		/// <returns>All children with the specified name</returns>
		/// <param name="transform">The transform who's children to search</param>
		/// <param name="name">The traget name to search for, case insensitive</param>
		public static Transform[] FindAllChildren(this Transform transform, string name) {
			// The match is a case-insensitive substring test, not an exact name.
			// GetComponentsInChildren also returns the transform itself and skips inactive
			// objects.
			string lower = name.ToLower();
			Transform[] children = transform.GetComponentsInChildren<Transform>();
			return children.Where(t => t.name.ToLower().Contains(lower)).ToArray();
		}

		/// <summary>
		/// Scans all children, including nested, of a transform for the first transform that matches the specified name.
		/// </summary>
		/// <returns>The first child with the specified name.</returns>
		/// <param name="transform">Transform.</param>
		/// <param name="name">Name.</param>
		public static Transform FindFirstChild(this Transform transform, string name) {
			string lower = name.ToLower();
			Transform[] children = transform.GetComponentsInChildren<Transform>();
			// This returns the first match in GetComponentsInChildren order, which can be the root
			// itself, or null if nothing matches.
			return children.Where(t => t.name.ToLower().Contains(lower)).FirstOrDefault();
		}
		
		/// <summary>
		/// Destroyes all children's gameObjects of the specified transform.
		/// </summary>
		/// <param name="transform">Transform.</param>
		public static void DestroyAllChildrenImmediate(this Transform transform) {
			// Children are copied first because destroying them while enumerating the transform
			// would change the list mid-loop.
			List<Transform> children = new List<Transform>();
			foreach(Transform child in transform){
				children.Add(child);
			}
			foreach(var child in children){
				UnityEngine.Object.DestroyImmediate(child.gameObject);
			}
		}

		/// <summary>
		/// Moves and rotates the transform so that it's forward aligned object is overlayed at the world position.
		/// </summary>
		/// <param name="trans">Transform to be modified.</param>
		/// <param name="worldPos">World position.</param>
		/// <param name="worldCam">World cam, camera we are overlaying ontop of.</param>
		/// <param name="myCam">My cam, camera we are using to overlay ourself.</param>
		public static void OverlayPosition(this Transform trans, Vector3 worldPos, Camera worldCam, Camera myCam) {
			if(myCam==null || worldCam==null)
				return;
			// The viewport point keeps its depth from worldCam in z, so myCam places it at that
			// same distance from itself.
			worldPos = worldCam.WorldToViewportPoint(worldPos);
			worldPos = myCam.ViewportToWorldPoint(worldPos);
			var parent = trans.parent;
			// Converted into the parent's space because localPosition is what gets assigned.
			trans.localPosition = parent==null? worldPos : parent.InverseTransformPoint(worldPos);
		}
		/// <summary>
		/// Note that this overload takes myCam before worldCam, the reverse of the base overload.
		/// </summary>
		public static void OverlayPosition(this Transform trans, Transform target, Vector3 offset3D, Camera myCam, Camera worldCam) {
			if(myCam==null || worldCam==null)
				return;
			OverlayPosition(trans, target.position + offset3D, worldCam, myCam);
		}
		public static void OverlayPosition(this Transform trans, Transform target, Vector3 targetPosition, Vector3 offset3D, Camera myCam, Camera worldCam) {
			if (myCam == null || worldCam == null)
				return;
			OverlayPosition(trans, targetPosition + offset3D, worldCam, myCam);
		}
		
		
		

	}

}
