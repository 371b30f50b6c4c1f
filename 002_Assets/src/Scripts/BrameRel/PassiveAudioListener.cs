using UnityEngine;

/// <summary>
/// Passive audio listener.
/// Stays in-line with a target (the observer), and makes sure the audio listener is on that position.
/// The normal audio listen stays at the first last placed audio listener in the scene. (The first one is created by
/// default via the main camera)
/// </summary>
public class PassiveAudioListener : MonoBehaviour
{

	private Transform observer;
	private AudioListener audioListener;

	public void SetObserver(Transform observer)
	{
		this.observer = observer;
		// The observer's own listener is removed so that FindObjectOfType locates the remaining
		// one.
		Object.Destroy(observer.GetComponent<AudioListener>());
	}

	void FixedUpdate()
	{
		if (audioListener == null)
		{
			// The search repeats whenever the listener is gone. SetObserver must be called before
			// a listener exists, since observer is dereferenced below.
			audioListener = FindObjectOfType<AudioListener>();
		}
		if (audioListener != null)
		{
			audioListener.transform.position = observer.position;
			audioListener.transform.forward = observer.forward;
		}
	}
}
