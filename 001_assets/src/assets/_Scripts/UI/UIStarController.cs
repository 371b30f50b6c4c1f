/*
 * Shows up to stars.Length stars, either all at once or by popping in only the newly earned ones.
 */
using UnityEngine;

public class UIStarController : MonoBehaviour {
	
	public Transform[] stars;
	int numStars;
	
	public void Open(int newStarsNum, bool animated) {
		if (animated) RevealStars(newStarsNum);
		
		else {
			numStars = newStarsNum;
			foreach (Transform star in stars) star.localScale = Vector3.zero;
			// newStarsNum must not exceed stars.Length.
			for (int i = 0; i < numStars; ++i) stars[i].localScale = Vector3.one;
			
			gameObject.SetActive(true);
		}
	}
	
	void RevealStars(int newStarsNum) {
		// Reveals from the count last set without animation; going from 1 to 3 pops stars 1 and 2
		// with delays of 0.3 and 0.6 seconds.
		for (int i = numStars; i < newStarsNum; ++i) {
			RevealStar(stars[i], i * 0.3f);
		}
	}
	
	void RevealStar(Transform star, float delay) {
		star.localScale = Vector3.zero;

		Go.to(star, 1f, new GoTweenConfig().setDelay(delay).scale(1f, true).setEaseType(GoEaseType.ElasticOut));
	}
}
