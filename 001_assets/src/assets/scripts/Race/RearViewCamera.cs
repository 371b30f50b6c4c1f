using UnityEngine;

/// <summary>
/// A camera riding on the kart and looking back (the "reevu" helmet's rear view), rendering into its texture.
/// </summary>
public class RearViewCamera : MonoBehaviour
{
	public static RearViewCamera CreateFromResource(Transform kart)
	{
		var rearView = Instantiate(Resources.Load<RearViewCamera>("Cameras/RearViewCamera"));
		rearView.name = "RearViewCamera";
		// The prefab's own position and rotation become the mounting on the kart
		rearView.transform.SetParent(kart, false);
		return rearView;
	}
}
