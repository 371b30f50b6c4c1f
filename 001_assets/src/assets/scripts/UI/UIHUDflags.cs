/*
 * Race flag overlay: Open shows one flag sprite when Active is set, hides the others, and closes
 * the overlay three seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIHUDflags : MonoBehaviour
{
    public bool Active;
    public List<UI2DSprite> sprites;

    public enum FlagType { green, white, checkered };

    /// <summary>
    /// Hardcoded for 3 seconds
    /// </summary>
    public void Open(FlagType flag)
    {
        if (Active)
            ShowFlag((int)flag);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    IEnumerator DelayedClose(float delay)
    {
        yield return new WaitForSeconds(delay);
        Close();
    }

    void ShowFlag(int Id)
    {
        int i = 0;
        foreach (var item in sprites)
        {
            // The sprite whose list index equals the enum value is shown, so sprites must be
            // ordered green, white, checkered.
            if (Id == i++) item.gameObject.SetActive(true);
            else item.gameObject.SetActive(false);
        }
        // Stopping the coroutine first restarts the timer when flags are shown back to back.
        StopCoroutine("DelayedClose");
        gameObject.SetActive(true);
        StartCoroutine("DelayedClose", 3); // hardcoded for 3 seconds
    }
}
