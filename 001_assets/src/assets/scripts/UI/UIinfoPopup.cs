/*
 * Slides this panel up from 1500 units below to the centre when opened, and back down when closed.
 * After sliding out, the object is deactivated.
 */
using UnityEngine;

public class UIinfoPopup : MonoBehaviour {
	public void Open() {
		Go.killAllTweensWithTarget(this.transform);
		this.transform.localPosition = Vector3.down * 1500;
		this.gameObject.SetActive(true);

		Go.to(this.transform, 0.7f, new GoTweenConfig()
			.localPosition(Vector3.zero)
			.setEaseType(GoEaseType.BackOut)
		);
	}

	public void Close() {
		Go.killAllTweensWithTarget(this.transform);
		// Kept active during the slide-out. The completion callback deactivates it.
		this.gameObject.SetActive(true);

		Go.to(this.transform, 0.7f, new GoTweenConfig()
			.localPosition(Vector3.down * 1500)
			.setEaseType(GoEaseType.BackIn)
			.onComplete(delegate(AbstractGoTween thisTween) {
				this.gameObject.SetActive(false);
			})
		);
	}

	public void OnCloseBtn() {
		Close();
	}
}
