/*
 * Drives a panel's open and close transitions with the tweens of one tween group, and turns the
 * panel's GameObject on and off around them. Init must run first: it hides the object and collects
 * the tweens only when transitions are enabled. Open plays the tweens forward and Close plays them
 * backward, and the last tween to finish sets the state and fires OnOpened or OnClosed. With no
 * tweens or transitions disabled, the state changes at once.
 */
using UnityEngine;
 
[RequireComponent(typeof(UIPanel))]
public class UItransition : UIsingletonAccess
{
    public delegate void eventHandler();
    public event eventHandler OnOpened;
    public event eventHandler OnClosed;
 
    [System.Serializable]
    public class TransitionSettings
    {
        public bool enabled;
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

    /// <summary>
    /// Hides the object as it starts, so the panel stays hidden until Open is called.
    /// </summary>
    public virtual void Init()
    {
        gameObject.SetActive(false);

        if (transition.enabled)
        {
            tweens = gameObject.GetComponentsInChildren<UITweener>(true);
            ResetToBeggining();
            transition.state = TransitionState.initialized;
        }
        else
        {
            transition.state = TransitionState.deactivated;
        }               
    }

    /// <summary>
    /// Tweens the panel's alpha to 0 after the delay with the Go tween library, then calls
    /// OnComplete; it does not change the transition state.
    /// </summary>
    public void FadeOut(float duration, float delay, System.Action<AbstractGoTween> OnComplete) 
    {
        Go.to(GetComponent<UIPanel>(), duration, new GoTweenConfig().setDelay(delay).floatProp("alpha", 0f).onComplete(OnComplete));
    }
    
    public virtual void Open()
    {
        transition.state = TransitionState.opening;
        gameObject.SetActive(true);
        
        // The object is activated before the tweens play, because the tweens need an active object
        // to run.
        if (tweens != null && transition.enabled)
        {
            openingTweenCount = 0;
            foreach (UITweener u in tweens)
            {
                if (u.tweenGroup == transition.tweenGroup)
                {
                    openingTweenCount++;
                    // Removing the closing handler stops a close that is still running from hiding
                    // the panel after it has reopened.
                    EventDelegate.Remove(u.onFinished, OnTweenFinishedClosing);
                    EventDelegate.Add(u.onFinished, OnTweenFinishedOpening, true);
                    u.PlayForward();
                }
            }
        }
        else
        {
            transition.state = TransitionState.open;    
        }
    }
 
    public virtual void Close(bool playTransition)
    {
        // Closing an inactive panel only records the closed state, and no event fires.
        if (gameObject.activeInHierarchy)
        {
            if (tweens == null || !transition.enabled)
            {
                gameObject.SetActive(false);
                transition.state = TransitionState.closed;              
            }
            else if (playTransition)
            {
                transition.state = TransitionState.closing;
                closingTweenCount = 0;
                foreach (UITweener u in tweens)
                {
                    if (u.tweenGroup == transition.tweenGroup)
                    {
                        closingTweenCount++;
                        // The handler is one-shot and is added once for each tween;
                        // OnTweenFinishedClosing deactivates the object only after the count
                        // reaches 0.
                        EventDelegate.Add(u.onFinished, OnTweenFinishedClosing, true);
                        u.PlayReverse();
                    }
                }
            }
            else
            {
                gameObject.SetActive(false);
                ResetToBeggining();
                transition.state = TransitionState.closed;
            }
        }
        else
        {
            transition.state = TransitionState.closed;            
        }
    }
 
    private void OnTweenFinishedOpening()
    {
        if (--openingTweenCount == 0)
        {
            if (OnOpened != null) OnOpened();
            transition.state = TransitionState.open;
        }
    }
 
    /// <summary>
    /// Fires OnClosed before deactivating, so handlers still see the panel active.
    /// </summary>
    private void OnTweenFinishedClosing()
    {
        if (--closingTweenCount == 0)
        {
            if (OnClosed != null) OnClosed();
            gameObject.SetActive(false);
            transition.state = TransitionState.closed;
        }
    }
 
    /// <summary>
    /// Sets each tween in the group to factor 0 and samples it, so the next open starts from the
    /// start pose; it does nothing until Init has collected the tweens.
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
}
