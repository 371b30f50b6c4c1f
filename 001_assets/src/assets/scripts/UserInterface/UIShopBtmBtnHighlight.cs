/*
 * Moves and resizes a highlight sprite onto the bottom-bar label of the selected shop menu type,
 * either instantly or with eased tweens. Targets are indexed by the MenuType value cast to int.
 */
using UnityEngine;


public class UIShopBtmBtnHighlight : MonoBehaviour
{
	public UnityEngine.AnimationCurve easeCurve;
	public float padding = 0.1f;
	public float time = 1f;
	public UILabel[] targets;
	UI2DSprite sprite;
	TweenPosition tweenPos;
	TweenWidth tweenWidth;
	
	
	void Awake()
	{
		sprite = GetComponent<UI2DSprite>();
		// Tween components are added disabled here. NGUI's Begin calls reuse them, so the ease
		// curves can be set on these cached references.
		tweenPos = gameObject.AddComponent<TweenPosition>();
		tweenPos.enabled = false;
		tweenWidth = gameObject.AddComponent<TweenWidth>();
		tweenWidth.enabled = false;
	}
	
	public void SwitchTo(UIShopMenu.MenuType mode, bool animated)
	{
		if (animated)
			AnimateTo(targets[(int)mode]);
		else
			JumpTo(targets[(int)mode]);
	}
	
	
	
	void JumpTo(UILabel target)
	{
		transform.position = target.transform.position;
		// Width is the label width plus a truncated padding fraction: a 200-wide label with
		// padding 0.1 gives 220.
		sprite.width = target.width + (int)(target.width * padding);
	}
	
	
	void AnimateTo(UILabel target)
	{
		Vector3 pos = target.cachedTransform.localPosition;
		TweenPosition.Begin(gameObject, time, pos);
		tweenPos.animationCurve = easeCurve;
		// The width tween takes 70% of the time, so the width settles before the slide finishes.
		TweenWidth.Begin(sprite, time - (time*.3f), target.width + (int)(target.width * padding));
		tweenWidth.animationCurve = easeCurve;
	}
}
