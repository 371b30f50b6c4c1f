/*
 * Each enable resets the widget to full opacity and restarts its alpha tween from the beginning.
 */
using UnityEngine;

public class UIBlinkInit : MonoBehaviour {
	
	UIWidget widget;
	TweenAlpha tween;
	
	void Awake () {
		widget = GetComponent<UIWidget>();
		tween = GetComponent<TweenAlpha>();
	}
				
	void OnEnable () {
		widget.alpha = 1;
		tween.ResetToBeginning();
	}
}
