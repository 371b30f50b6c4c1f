/*
 * Before each render, points this object's forward along the rendering camera's forward.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour 
{
    protected void OnWillRenderObject()
    {
        transform.forward = Camera.current.transform.forward;
    }
}
