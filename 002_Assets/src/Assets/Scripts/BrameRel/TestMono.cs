/*
 * A component that only exposes one public float, testValue.
 */
using UnityEngine;

namespace BrameRel {
	public class TestMono : MonoBehaviour {
		public float testValue;
	}

}
