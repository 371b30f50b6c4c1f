/*
 * Fades its panel in, exits the race once it is opaque, then restores normal time scale and fades
 * back out after a 0.25 second delay before deactivating.
 */
using UnityEngine;

public class UILoadingScreen : MonoBehaviour
{
	public void DoRaceExit(){
		UIPanel pan = GetComponent<UIPanel>();
		pan.alpha = 0f;
		this.gameObject.SetActive(true);

		Go.to(pan, 0.5f, new GoTweenConfig().floatProp("alpha", 1f).onComplete((thisTween)=>{
			GameManager.Instance.ExitRace();
			Close();
		}));
	}

	private void Close(){
		Time.timeScale = 1f;
		Go.to(this.GetComponent<UIPanel>(), 0.5f, new GoTweenConfig().setDelay(0.25f).floatProp("alpha", 0f).onComplete((thisTween)=>{
			this.gameObject.SetActive(false);
		}));
	}
}
