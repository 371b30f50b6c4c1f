using UnityEngine;

/// <summary>
/// Something the race cameras can follow.
/// </summary>
public interface ICameraTarget
{
	Transform Transform { get; }
	Vector3 Velocity { get; }
}
