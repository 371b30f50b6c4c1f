using UnityEngine;

// Bobs the object up and down on a sine wave; refVal offsets the phase so neighbouring items don't move together.
public class SinBob : MonoBehaviour
{
	public float amplitude = 0.1f;
	public float speed = 3f;
	public float refVal;

	private Vector3 restPosition;

	void Start()
	{
		restPosition = transform.localPosition;
	}

	void Update()
	{
		transform.localPosition = restPosition + Vector3.up * (Mathf.Sin(Time.time * speed + refVal) * amplitude);
	}
}
