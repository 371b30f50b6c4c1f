/*
 * Shows a purchase-in-progress popup with an animated "CONNECTING" label. It can switch to a
 * cancelled message, which also enables the close button. The dot animation and the delayed cancel
 * are coroutines started by name, so StopCoroutine with the same name can stop them. Deactivating
 * the object in Close also stops any of its running coroutines.
 */
using UnityEngine;
using System.Collections;

public class UIprocessingPurchasePopup : MonoBehaviour
{
    public UILabel connectingLabel;
    public UILabel failedLabel;
    public UILabel messageLabel;

    public UIButton closeBtn;

    public void Open()
    {
        gameObject.SetActive( true );
        SetAsConnecting();
    }
    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void SetAsConnecting()
    {
        connectingLabel.alpha = 1f;
        failedLabel.alpha = 0f;

        messageLabel.text = string.Empty;

        closeBtn.isEnabled = false;

        // Coroutines cannot start on an inactive object, so the animation only starts while the
        // popup is shown. Stopping it first keeps two dot loops from running at once.
        if(gameObject.activeInHierarchy)
        {
            StopCoroutine("DotDotDot");
            StartCoroutine("DotDotDot");
        }
    }

    public void SetAsCancelled()
    {
        StopCoroutine("DotDotDot");

        connectingLabel.alpha = 0f;
        failedLabel.alpha = 1f;

        messageLabel.text = "YOUR PAYMENT WAS CANCELLED BEFORE IT WAS COMPLETED.";

        closeBtn.isEnabled = true;
    }

    public void SetAsCancelled(float delay)
    {
        gameObject.SetActive(true);
        SetAsConnecting();

        // The popup shows as connecting for delay seconds, then switches to cancelled if it is
        // still active.
        StartCoroutine("delayedCancel", delay);
    }
    
    IEnumerator delayedCancel(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (gameObject.activeInHierarchy)
        {
            SetAsCancelled();
        }
    }
    
    IEnumerator DotDotDot()
    {
        float interval = 0.4f;

        // Loops until stopped, changing the text every 0.4 s for a 1.6 s cycle. The first change
        // comes 0.4 s after the start, so the label keeps its previous text until then.
        while ( true ) 
        {
            yield return new WaitForSeconds(interval);
            connectingLabel.text = "CONNECTING";
            yield return new WaitForSeconds(interval);
            connectingLabel.text = "CONNECTING.";
            yield return new WaitForSeconds(interval);
            connectingLabel.text = "CONNECTING..";
            yield return new WaitForSeconds(interval);
            connectingLabel.text = "CONNECTING...";
        }
    }

    public void OnCloseBtn()
    {
        Close();
    }
}
