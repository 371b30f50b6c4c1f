// Stand-in for Unity's UnityEngine.LayerMask (engine stand-in; see README).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		// Only Unity's built-in layers exist here; any other name is unknown (-1), as in a project without it.
		public static int NameToLayer(string layerName) { return layerName == null ? -1 : Array.IndexOf(builtIn, layerName); }
	}
}
