/*
 * Single driver-life icon: a helmet with a cross drawn over it once the life is used.
 * AnimateUseLife pops the cross up from zero scale with an elastic ease. AnimateReceiveLife hides
 * the cross and pulses the helmet with a short relative scale ping-pong.
 */
using UnityEngine;

public class UIDriverLiveItem : MonoBehaviour {

	public UI2DSprite helmetSprite;
	public UI2DSprite crossSprite;


	public void SetAvailable() {
		crossSprite.alpha = 0;
	}
	

	public void SetCrossed() {
		crossSprite.alpha = 1;
	}


	public void AnimateUseLife() {
		crossSprite.transform.localScale = Vector3.zero;
		crossSprite.alpha = 1;
		Go.to(crossSprite.transform, 1f, new GoTweenConfig().scale(1, true)
		          .setEaseType(GoEaseType.ElasticOut)
		);
	}

	public void AnimateReceiveLife() {
		crossSprite.alpha = 0f;
		Go.to(helmetSprite.transform, 0.1f, new GoTweenConfig().scale(0.2f, true)
                      .setEaseType(GoEaseType.QuadIn)
                      .setIterations(2, GoLoopType.PingPong));
	}
}
