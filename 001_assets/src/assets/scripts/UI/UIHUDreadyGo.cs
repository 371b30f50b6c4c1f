/*
 * Start-of-race countdown label. SetToReady either runs its own timed 3-2-1 or waits for
 * SetCountdownTimeRemaining to drive the label. SetToGo then shows an animated "GO!" that fades
 * out and hides the whole object.
 */
using UnityEngine;
using BrameRel.RaceTrack;
using System.Collections;
using System.Collections.Generic;
using BrameRel;

public class UIHUDreadyGo : MonoBehaviour
{
	public UILabel mainLabel;
	public UILabel animatedGoLabel;

	private bool autoCountdown;

	public void Clear(){
		mainLabel.text = string.Empty;
		animatedGoLabel.gameObject.SetActive(false);
	}

	public void SetToReady(bool autoCountdown)
	{
		Clear();
		gameObject.SetActive(true);
		this.autoCountdown = autoCountdown;
		StopCoroutine("Countdown");
		
		if (autoCountdown)
			StartCoroutine("Countdown");
	}
	
	IEnumerator Countdown()
	{
		autoCountdown = true;
		yield return new WaitForSeconds(1f);
		mainLabel.text = "3";
		
		yield return new WaitForSeconds(0.8f);
		mainLabel.text = "2";
		
		yield return new WaitForSeconds(0.8f);
		mainLabel.text = "1";
	}
	
	public void SetCountdownTimeRemaining(float timeInSeconds)
	{
		// Calls are ignored during the automatic countdown. Each threshold rounds up, so 2.5 s
		// shows "3" and 0.4 s shows "1". Above 3 s the label is empty, and text is assigned only
		// when it changes.
		if (autoCountdown) return;
		
		if (timeInSeconds <= 1){
			if (mainLabel.text != "1") mainLabel.text = "1";
		}
		else if (timeInSeconds <= 2){
			if (mainLabel.text != "2") mainLabel.text = "2";
		}
		else if (timeInSeconds <= 3){
			if (mainLabel.text != "3") mainLabel.text = "3";
		}
		else if (mainLabel.text != string.Empty){
			mainLabel.text = string.Empty;
		}
	}
	
	public void SetToGo()
	{
		StopCoroutine("Countdown");
		mainLabel.text = "GO!";
		
		animatedGoLabel.text = mainLabel.text;
		Go.killAllTweensWithTarget(animatedGoLabel.transform);
		animatedGoLabel.transform.localScale = Vector3.one;
		animatedGoLabel.alpha = 1;
		animatedGoLabel.transform.localPosition = Vector3.zero;
		animatedGoLabel.gameObject.SetActive(true);

		// The fade ends after 0.5 s and hides this object, while the scale-up to 5 runs for 1 s.
		Go.to( animatedGoLabel , 0.5f , new GoTweenConfig()
		      .floatProp("alpha", 0.0f)
		      .setEaseType(GoEaseType.CircOut)
		      .onComplete((thisTween)=>{
				  gameObject.SetActive(false);
			  })
		      );
		
		Go.to( animatedGoLabel.transform , 1f , new GoTweenConfig()
		      .scale(5)
		      .setEaseType(GoEaseType.CircOut)
		      );
	}
}
