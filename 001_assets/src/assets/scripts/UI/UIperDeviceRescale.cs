/*
 * Sets a uniform local scale once, in Start, chosen by screen type: the wide iPhone scale, the
 * iPhone scale, or the iPad scale for any other type. Clearing scaleWidth or scaleHeight pins x or
 * y to 1, while z always takes the chosen scale.
 */
using UnityEngine;

public class UIperDeviceRescale : MonoBehaviour {

    public bool scaleHeight = true;
    public bool scaleWidth = true;

    public float iPhoneWideScale = 1.0f;
    public float iPhoneScale = 0.9f;
    public float iPadScale = 0.8f;

    void Start() {

        Vector3 newScale;
        if (Device.screenType == ScreenType.iphoneWide)
        {
            newScale = Vector3.one * iPhoneWideScale;
        }
        else if (Device.screenType == ScreenType.iphone)
        {
            newScale = Vector3.one * iPhoneScale;
        }
        else
        {
            newScale = Vector3.one * iPadScale;
        }

        if(scaleWidth == false)
        {
            newScale.x = 1f;
        }
        if(scaleHeight == false)
        {
            newScale.y = 1f;
        }
        transform.localScale = newScale;
    }

}
