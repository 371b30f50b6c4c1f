/*
 * Animates an expandable upgrade button with the tweens of one tween group, playing them forward
 * to expand and backward to collapse. Init must run first to collect the tweens. Counters track
 * the tweens still running, and the last one to finish fires OnOpened or OnClosed and sets the
 * state. Disabling the object snaps those tweens back to the start.
 */
using UnityEngine;
 
public class UIupgradeBtnController : MonoBehaviour
{
    public bool expanded = false;
 
    public UI2DSprite bgSprite;
    public UILabel creditsLabel;
    public UIButton btn;
 
    /// <summary>
    /// Write-only, passing the enabled flag straight to the wrapped button.
    /// </summary>
    public bool isEnabled { set { btn.isEnabled = value; } }

    public void Refresh(int amount)
    {
        creditsLabel.text = amount.ToString();
    }

    #region Transition
    // open transition
    public delegate void eventHandler();
 
    public event eventHandler OnOpened;
    public event eventHandler OnClosed;
 
        [System.Serializable]
    public class TransitionSettings
    {
        public TransitionState state;
        public int tweenGroup = 1; // Tweeners similar to the menu we want (group of 0 not compatible with this UI system)
    }
    public TransitionSettings transition;
    public enum TransitionState { nullState, deactivated, initialized, opening, open, closing, closed, }
 
    private int closingTweenCount;
    private int openingTweenCount;
 
    private UITweener[] tweens;
 
    void OnDisable()
    {
        ResetToBeggining();
    }

    public void Init()
    {
        tweens = gameObject.GetComponentsInChildren<UITweener>(true);
        ResetToBeggining();
        transition.state = TransitionState.initialized;
    }
    
    public void Expand()
    {
        expanded = true;
        transition.state = TransitionState.opening;
 
        // Each tween in the group adds one to the count, and its one-shot finish handler subtracts
        // one; removing the closing handler stops a collapse that is still running from firing
        // OnClosed.
        openingTweenCount = 0;
        foreach (UITweener u in tweens)
        {
            if (u.tweenGroup == transition.tweenGroup)
            {
                openingTweenCount++;
                EventDelegate.Remove(u.onFinished, OnTweenFinishedClosing);
                EventDelegate.Add(u.onFinished, OnTweenFinishedOpening, true);
                u.PlayForward();
            }
        }
    }
 
    public void Collapse(bool playTransition)
    {
        expanded = false;
 
        // An inactive object or a skipped transition snaps the tweens back at once and marks the
        // button closed without firing OnClosed.
        if (gameObject.activeInHierarchy && playTransition)
        {
            transition.state = TransitionState.closing;
            closingTweenCount = 0;
            foreach (UITweener u in tweens)
            {
                if (u.tweenGroup == transition.tweenGroup)
                {
                    closingTweenCount++;
                    EventDelegate.Add(u.onFinished, OnTweenFinishedClosing, true);
                    u.PlayReverse();
                }
            }
        }
        else
        {
            ResetToBeggining();
            transition.state = TransitionState.closed;
        }
    }
 
    private void OnTweenFinishedOpening()
    {
        // Fires only when the last tween of the group finishes: with three tweens, the third
        // callback brings the count from 1 to 0.
        if (--openingTweenCount == 0)
        {
            if (OnOpened != null) OnOpened();
            transition.state = TransitionState.open;
        }
    }
 
    private void OnTweenFinishedClosing()
    {
        if (--closingTweenCount == 0)
        {
            if (OnClosed != null) OnClosed();
            transition.state = TransitionState.closed;
        }
    }
 
    /// <summary>
    /// Moves each tween in the group to factor 0 and samples it, so the widgets show their start
    /// values; it does nothing before Init has collected the tweens.
    /// </summary>
    private void ResetToBeggining()
    {
        if (tweens != null)
        {
            // Go through and prepare all the tweeners
            foreach (UITweener u in tweens)
            {
                if (u.tweenGroup == transition.tweenGroup)
                {
                    u.tweenFactor = 0f;
                    u.Sample(u.tweenFactor, false);
                }
            }
        }
    }
    #endregion
}
