/*
 * Extensions over Unity's component lookup: get-or-add for a component, lookups by interface type,
 * and setting a layer on an object and all of its descendants recursively.
 */
using UnityEngine;

namespace BrameRel
{
	public static class GameObjectExtensions
	{
		public static T EnsureComponent<T>(this GameObject gameObject) where T : Component
		{
			T component = gameObject.GetComponent<T>();
			// Unity's overloaded != treats a destroyed component as null, so a new one is added
			// then.
			return component != null ? component : gameObject.AddComponent<T>();
		}

		public static T EnsureComponent<T>(this Component component) where T : Component
		{
			return component.gameObject.EnsureComponent<T>();
		}

		/// <summary>
		/// The class constraint lets T be an interface, which the Component constraint above would
		/// not allow.
		/// </summary>
		public static T GetInterface<T>(this GameObject gameObject) where T : class
		{
			return gameObject.GetComponent<T>();
		}

		public static T GetInterfaceInChildren<T>(this GameObject gameObject) where T : class
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public static T[] GetInterfacesInChildren<T>(this GameObject gameObject) where T : class
		{
			return gameObject.GetComponentsInChildren<T>();
		}

		public static void SetLayer(this GameObject gameObject, int layer)
		{
			gameObject.layer = layer;
			foreach (Transform child in gameObject.transform)
			{
				child.gameObject.SetLayer(layer);
			}
		}
	}
}
