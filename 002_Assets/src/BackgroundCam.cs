/*
 * Keeps this camera's field of view and clip planes matched to the ChaseCam camera on a parent
 * object. It syncs once at start, then in the update loop chosen by the ChaseCam's updateType.
 */
using UnityEngine;

public class BackgroundCam : MonoBehaviour
{
    private ChaseCam chaseCam;
    private Camera sourceCam;
    private Camera backgroundCam;
    
    void Start()
    {
        chaseCam = GetComponentInParent<ChaseCam>();
        sourceCam = chaseCam.GetComponent<Camera>();
        backgroundCam = GetComponent<Camera>();

        // Zeroing the local offset puts this camera at its parent's position.
        transform.localPosition = Vector3.zero;
        UpdateCamera(0.016666668f);
    }

    void LateUpdate()
    {
        if (chaseCam.updateType == ChaseCam.UpdateType.Late)
            UpdateCamera(Time.deltaTime);
    }

    void FixedUpdate()
    {
        if (chaseCam.updateType == ChaseCam.UpdateType.Fixed)
            UpdateCamera(Time.fixedDeltaTime);
    }

    void UpdateCamera(float dt)
    {
        backgroundCam.fieldOfView = sourceCam.fieldOfView;
        backgroundCam.nearClipPlane = sourceCam.nearClipPlane;
        backgroundCam.farClipPlane = sourceCam.farClipPlane;
    }
}
