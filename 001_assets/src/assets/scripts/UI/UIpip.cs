/*
 * Drives a single indicator pip by swapping its sprite between the active and inactive images and
 * by setting its alpha. A separate glow sprite is faded on or off independently. The pip's own
 * UI2DSprite is looked up on first use and cached. Hide only zeroes alpha and keeps the current
 * sprite.
 */
using UnityEngine;

public class UIpip : MonoBehaviour 
{
    public Sprite activeSprite;
    public Sprite inactiveSprite;
    public UI2DSprite glowSprite;

    private UI2DSprite cachedSprite;

    UI2DSprite mySprite
    {
        get {

            if(cachedSprite == null)
            {
                cachedSprite = GetComponent<UI2DSprite>();
            }
            return cachedSprite; 
        }
    }

    public void Activate()
    {
        mySprite.alpha = 1;
        mySprite.sprite2D = activeSprite;
    }
    public void Glow()
    {
        glowSprite.alpha = 1;
    }
    public void stopGlowing()
    {
        glowSprite.alpha = 0;
    }

    public void Deactivate()
    {
        mySprite.alpha = 1;
        mySprite.sprite2D = inactiveSprite;
    }

    public void Hide()
    {
        mySprite.alpha = 0;
    }
}
