/*
 * Shows or hides the button's object and, outside the tutorial, opens the common skip-round popup
 * for the skip-round booster.
 */
using UnityEngine;
 
public class UIskipRoundButton : MonoBehaviour
{
    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void OnClick()
    {
        if ( !Tutorial.active )
        {
            Booster skipRoundsBooster = ItemDatabase.Instance.boosters[(int)Booster.Type.skipRound];
            UImanager.Instance.common.skipRoundPopup.Open(skipRoundsBooster);
        }
    }
}
