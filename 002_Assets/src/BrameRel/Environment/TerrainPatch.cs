using System.Collections.Generic;
using UnityEngine;

namespace BrameRel.Environment
{
	// Marks a generated terrain patch; lists the indices of its moved and untouched vertices.
	public class TerrainPatch : MonoBehaviour
	{
		/// <summary>
		/// These lists are public, so Unity serializes them with the patch.
		/// </summary>
		public List<int> moddedVerts;
		public List<int> existingVerts;
	}
}
