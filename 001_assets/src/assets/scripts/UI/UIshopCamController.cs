/*
 * Moves the shop camera to a preset transform chosen by screen type and shop mode. The move is
 * either a one-second QuadOut tween of position and rotation or an instant jump.
 */
using UnityEngine;

public class UIshopCamController : MonoBehaviour
{
    public CamPosGroup[] positions;

    public void SwitchTo(UIShopMenu.MenuType mode, bool animated) 
    {
        ScreenType screenType = Device.screenType;
        int index = (int)screenType;
        // Both indexes are enum values, so positions needs one group per ScreenType value in enum
        // order, and each group needs one transform per MenuType value in that order.
        Transform camPos = positions[index].positions[(int)mode];

        if(animated) 
        {
            AnimateTo(camPos);
            return;
        }

        JumpTo(camPos);
    }

    void AnimateTo(Transform pos) 
    {
        // Killing any running tweens lets a new switch replace one that is still in flight.
        Go.killAllTweensWithTarget(GetComponent<Camera>().transform);

        Go.to(GetComponent<Camera>().transform, 1f, new GoTweenConfig()
            .position(pos.position)
            .rotation(pos.rotation)
            .setEaseType(GoEaseType.QuadOut));
    }

    void JumpTo(Transform pos) 
    {
        GetComponent<Camera>().transform.position = pos.position;
        GetComponent<Camera>().transform.rotation = pos.rotation;
    }

    [System.Serializable]
    public class CamPosGroup 
    {
        [HideInInspector]
        public string name;

        public Transform[] positions;
    }
}
