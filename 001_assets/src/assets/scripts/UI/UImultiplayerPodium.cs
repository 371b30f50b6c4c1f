/*
 * Podium menu whose race-again button calls game.ExitRace.
 */
using UnityEngine;

public class UImultiplayerPodium : UImenu {
	public override void Open() {
		base.Open();
	}

	public override void Close(bool transition) {
		base.Close(transition);
	}

	public void OnRaceAgainBtn() {
		game.ExitRace();
	}
}
