/*
 * Forwards press and drag events from this object to a UILevelMapPan, either the one assigned in
 * the inspector or the nearest one among its parents. On enable, an old draggablePanel value is
 * moved into scrollView, and the search runs first in Start. mAutoFind marks a view taken from the
 * parents, and such a view is looked up again after each release so it follows reparenting.
 */
using UnityEngine;

public class UIPanDraggable : MonoBehaviour
{
	public UILevelMapPan scrollView;

	[HideInInspector][SerializeField] private UILevelMapPan draggablePanel;

	Transform mTrans;
	UILevelMapPan mScroll;
	bool mAutoFind = false;
	bool mStarted = false;

	void OnEnable ()
	{
        mTrans = transform;

        if (scrollView == null && draggablePanel != null)
        {
            scrollView = draggablePanel;
            draggablePanel = null;
        }

        // Skipped before Start has run, since Start does the first search.
        if (mStarted && (mAutoFind || mScroll == null))
        {
            FindScrollView();
        }
	}

	void Start ()
	{
        mStarted = true;
        FindScrollView();
	}

	void FindScrollView ()
	{
        // Common case -- the scroll view is directly above the collider
        var newScrollView = NGUITools.FindInParents<UILevelMapPan>(mTrans);

        // Is there a new scroll view?
        if (scrollView == null || (mAutoFind && newScrollView != scrollView))
        {
            scrollView = newScrollView;
            mAutoFind = true;
        }
        else if (scrollView == newScrollView)
        {
            mAutoFind = true;
        }

        mScroll = scrollView;
    }

	void OnPress (bool pressed)
	{
		if (mAutoFind && mScroll != scrollView)
		{
			mScroll = scrollView;
			mAutoFind = false;
		}

		if (scrollView && enabled && NGUITools.GetActive(gameObject))
		{
			scrollView.OnPress(pressed);
			if (!pressed && mAutoFind)
			{
				scrollView = NGUITools.FindInParents<UILevelMapPan>(mTrans);
				mScroll = scrollView;
			}
		}
	}

	void OnDrag (Vector2 delta)
	{
		if (scrollView != null && NGUITools.GetActive(this))
            scrollView.OnDrag();
    }
    
}
