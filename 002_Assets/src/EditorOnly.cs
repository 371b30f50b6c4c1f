/*
 * Deactivates its game object on wake in any build outside the editor.
 */
using UnityEngine;

public class EditorOnly : MonoBehaviour
{
    void Awake()
    {
        if(!Application.isEditor)
            gameObject.SetActive(false);
    }
}
