/*
 * Holds an inspector array of pip controllers for the kart options view.
 */
using UnityEngine;

public class UIshopKartOptions : MonoBehaviour
{
    public UIpipController[] pips;

    public void Set()
    {
    }
}
