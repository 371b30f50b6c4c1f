/*
 * Holds the nine shared popups: Init hides every popup before activating the container, and
 * IsAnyOpen reports whether any of them is showing.
 */
using UnityEngine;

public class UIPopupsContainer : MonoBehaviour
{
    public UIavatarController avatarController;
    public UIhighlightPopupController highlightPopup;
    public UIprocessingPurchasePopup processingPurchasePopup;
    public UIopenFacebookPagePopup openFacebookPage;
    public UIopenElviDexWebsite openElviDexWebsite;
    public UIinfoPopup infoPopup;
    public UIcoinDoublerPopup coinDoubler;
    public UILivesPopup LivesPopup;
    public UIAndroidQuitPopup quitPopup;

    public void Init()
    {
        avatarController.gameObject.SetActive(false);
        highlightPopup.gameObject.SetActive(false);
        processingPurchasePopup.gameObject.SetActive(false);
        openFacebookPage.gameObject.SetActive(false);
        openElviDexWebsite.gameObject.SetActive(false);
        infoPopup.gameObject.SetActive(false);
        coinDoubler.gameObject.SetActive(false);
        LivesPopup.gameObject.SetActive(false);
        quitPopup.gameObject.SetActive(false);

        // Activated only after its popups are hidden, so none of them appears when the container
        // turns on.
        gameObject.SetActive(true);
    }

    public bool IsAnyOpen()
    {
        // activeInHierarchy also depends on this container, so while the container is inactive
        // every popup counts as closed, even one whose own object is active.
        if (avatarController.gameObject.activeInHierarchy ||
            highlightPopup.gameObject.activeInHierarchy ||
            processingPurchasePopup.gameObject.activeInHierarchy ||
            openFacebookPage.gameObject.activeInHierarchy ||
            openElviDexWebsite.gameObject.activeInHierarchy ||
            infoPopup.gameObject.activeInHierarchy ||
            coinDoubler.gameObject.activeInHierarchy ||
            LivesPopup.gameObject.activeInHierarchy ||
            quitPopup.gameObject.activeInHierarchy)
            return true;
        else return false;
    }
}
