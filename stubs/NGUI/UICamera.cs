// Stand-in for the NGUI library's UICamera, NGUITools, NGUIMath and RealTime (see README).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification { Always = 1, BasedOnDelta }

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 totalDelta;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	/// <summary>
	/// NGUI clears currentTouch once it has handled an event; here it is never null and keeps the
	/// last host touch until a press or click replaces it.
	/// </summary>
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static Camera currentCamera;
	public static Vector3 lastWorldPosition;

	static void Touch(GameObject go)
	{
		currentCamera = NGUITools.FindCameraForLayer(go.layer);
		lastWorldPosition = go.transform.position;
		Vector3 s = currentCamera != null ? currentCamera.WorldToScreenPoint(lastWorldPosition) : Vector3.zero;
		currentTouch = new MouseOrTouch { pos = float.IsNaN(s.x + s.y) ? Vector2.zero : new Vector2(s.x, s.y) };
	}

	static void Notify(GameObject go, string message, object arg)
	{
		if (NGUITools.GetActive(go)) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
	}

	// a touch reaches an object through its collider, which a disabled button has switched off
	static bool Hit(GameObject go)
	{
		UIButton button = go.GetComponent<UIButton>();
		return button == null || button.isEnabled;
	}

	public static void HostClick(GameObject go)
	{
		if (!Hit(go)) return;
		Touch(go);
		Notify(go, "OnClick", null);
	}

	public static void HostPress(GameObject go, bool pressed)
	{
		if (!Hit(go)) return;
		if (pressed) Touch(go);
		Notify(go, "OnPress", pressed);
	}

	public static void HostDrag(GameObject go, Vector2 delta)
	{
		if (!Hit(go)) return;
		currentTouch.pos += delta;
		currentTouch.totalDelta += delta;
		Notify(go, "OnDrag", delta);
	}
}

public static class NGUITools
{
	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static T FindInParents<T>(Transform t) where T : Component
	{
		for (; t != null; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}

	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		foreach (UICamera ui in Object.FindObjectsOfType<UICamera>())
		{
			Camera c = ui.GetComponent<Camera>();
			if (c != null && c.enabled && (c.cullingMask & mask) != 0) return c;
		}
		Camera main = Camera.main;
		if (main != null && (main.cullingMask & mask) != 0) return main;
		foreach (Camera c in Object.FindObjectsOfType<Camera>())
			if (c.enabled && (c.cullingMask & mask) != 0) return c;
		return null;
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		for (int i = 0; i < go.transform.childCount; i++) SetLayer(go.transform.GetChild(i).gameObject, layer);
	}
}

public static class NGUIMath
{
	internal static float SpringFactor(float strength, float deltaTime)
	{
		return 1f - Mathf.Pow(Mathf.Clamp01(1f - strength * 0.001f), Mathf.Min(deltaTime, 1f) * 1000f);
	}

	public static float SpringLerp(float from, float to, float strength, float deltaTime)
	{
		return from + (to - from) * SpringFactor(strength, deltaTime);
	}

	public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
	{
		// As in NGUI, except that ms isn't rounded and keep is clamped, so strength 0 gives a
		// finite result where NGUI divides zero by Log(1) = 0.
		float keep = Mathf.Clamp(1f - strength * 0.001f, 0.0001f, 0.9999f);
		float total = Mathf.Pow(keep, Mathf.Min(deltaTime, 1f) * 1000f);
		Vector3 moved = velocity * ((total - 1f) / Mathf.Log(keep) * 0.06f);
		velocity *= total;
		return moved;
	}
}

public static class RealTime
{
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
