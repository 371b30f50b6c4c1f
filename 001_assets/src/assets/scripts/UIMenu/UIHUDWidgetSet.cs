/*
 * Base class for a set of race HUD widgets. Open and Close toggle the object, and the race event
 * hooks do nothing until a subclass overrides them. The racer and round fields are left for
 * subclasses to set.
 */
using UnityEngine;

public class UIHUDWidgetSet : MonoBehaviour {

	protected Racer racer;
	protected RoundDatabase.Round round;

	public virtual void Open() {
		gameObject.SetActive(true);
	}

	public virtual void Close() {
		gameObject.SetActive(false);
	}

	public virtual void Stop() {

	}
	
	public virtual void OnCompleteLap() {

	}

	public virtual void OnPickupItem(BrameRel.RaceTrack.TrackItemInfo item) {

	}

	public virtual void OnRacerFinishedRace() {

	}
}
