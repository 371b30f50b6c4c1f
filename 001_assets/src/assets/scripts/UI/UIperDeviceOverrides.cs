/*
 * Applies a per-screen-type position and uniform scale to this object once, in Start. Wide iPhone
 * and iPhone screens have their own settings, and every other screen type falls back to the iPad
 * settings. The scaleWidth and scaleHeight flags can pin x or y scale to 1. Any position component
 * left at zero keeps the object's current local value.
 */
using UnityEngine;

public class UIperDeviceOverrides : MonoBehaviour 
{
    public Overrides iPhoneWide;
    public Overrides iPhone;
    public Overrides iPad;

    public bool scaleHeight = true;
    public bool scaleWidth = true;

    void Start() 
    {
        Vector3 position = new Vector3();
        Vector3 newScale = new Vector3();

        switch (Device.screenType) 
        {
            case ScreenType.iphoneWide:
                position = iPhoneWide.pos;
                newScale = Vector3.one * iPhoneWide.scale;
                break;

            case ScreenType.iphone:
                position = iPhone.pos;
                newScale = Vector3.one * iPhone.scale;
                break;

            default:
                position = iPad.pos;
                newScale = Vector3.one * iPad.scale;
                break;
        }

        // Only x and y can be pinned to 1; z always takes the chosen scale.
        if(scaleWidth == false)
        {
            newScale.x = 1f;
        }
        if(scaleHeight == false)
        {
            newScale.y = 1f;
        }
        transform.localScale = newScale;

        // A zero component means no override, so an override cannot move an axis to exactly 0. For
        // example, pos (0, 120, 0) keeps the current x and z and sets y to 120.
        float X=0;
        float Y=0;
        float Z=0;

        if(position.x == 0)
        {
            X = this.transform.localPosition.x;
        }
        else
        {
            X = position.x;
        }
        
        if(position.y == 0)
        {
            Y = this.transform.localPosition.y;
        }
        else
        {
            Y = position.y;
        }

        if(position.z == 0)
        {
            Z = this.transform.localPosition.z;
        }
        else
        {
            Z = position.z;
        }

        transform.localPosition = new Vector3(X,Y,Z);
    }

    [System.Serializable]
    public class Overrides 
    {
        public Vector3 pos = Vector3.zero;
        public float scale = 1.0f;
    }
}
