/*
 * HUD for standard races: a lap counter, a lap timer every 0.09 s, race position every 0.2 s, and
 * finishing-position star objectives. Each finish reported through OnRacerFinishedRace greys the
 * objectives that can no longer be reached.
 */
using UnityEngine;
using BrameRel.RaceTrack;

public class UIHUDwidgetConventional : UIHUDWidgetSet {

	[System.Serializable]
	public class Objective
	{
		private enum Mode {nullState, gold, grey}
		Mode mode;
		public UILabel label;
		public UIWidget container;
		
		public void SetGold()
		{
			if (mode == Mode.gold) return;
			mode = Mode.gold;
			Alpha = 1f;
		}
		public void SetGrey()
		{
			if (mode == Mode.grey) return;
			mode = Mode.grey;
			Alpha = 0.3f;
		}
		
		float Alpha { set { container.alpha = value; } }
	}

	public UILabel lapsLabel;
	public UILabel timeLabel;
	
	public UILabel posLabel;
	public UILabel posSuffixLabel;

	public Objective[] objectives;

	/// <summary>
	/// Counts finish reports since Open, where it is reset to zero.
	/// </summary>
	int racersFinished;

	public override void Open()
	{
		racer = RaceManager.Instance.LocalPlayer;
		round = RaceManager.Instance.currentRoundInfo;
		
		InvokeRepeating("LaptimeLoop", 0f, 0.09f);
		InvokeRepeating("posLoop", 0f, 0.2f); // bit slower since little is going on here
		
		RefreshLapText();
		
		racersFinished=	0;
		RefreshObjectives();
		
		base.Open();
	}
	public override void Close()
	{
		Stop();
		base.Close();
	}
	public override void Stop()
	{
		CancelInvoke("LaptimeLoop");
		CancelInvoke("posLoop");
	}
	
	public override void OnCompleteLap()
	{
		RefreshLapText();
	}
	
	public override void OnRacerFinishedRace()  // used for star objectives on this round
	{
		racersFinished++;
		RefreshObjectives();
	}
	
	void RefreshObjectives()
	{
		for (int i = 0; i < objectives.Length; i++) 
		{
			int position = (int)round.starObjectives[i];
			objectives[i].label.text = position.ToString() + position.ToSuffix();
		}
		
		for (int i = 0; i < objectives.Length; i++)
		{
			if (racersFinished < (int)round.starObjectives[i])
				objectives[i].SetGold();
			else
				objectives[i].SetGrey();
		}
	}
	
	void RefreshLapText()
	{
		int lapNumber = racer.CurrentLap;
		int maxLaps = round.numberOfLaps;
		// Clamping keeps the label in range before the start and after the last lap; lap 4 of 3
		// shows "LAP 3 OF 3".
		lapNumber = Mathf.Clamp(lapNumber, 1, maxLaps);
		lapsLabel.text = "LAP " + lapNumber.ToString() + " OF " + maxLaps.ToString();
	}
	
	void LaptimeLoop()
	{
		timeLabel.text = racer.CurrentLapTime.FormatTimeWithDecimals();
	}

	void posLoop()
	{
		posLabel.text = racer.RacePosition.ToString();
		posSuffixLabel.text = racer.RacePosition.ToSuffix();
	}
}
