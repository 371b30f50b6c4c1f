/*
 * Qualifying HUD where the star objectives are time limits. Total race time is shown every 0.09 s,
 * and every 0.1 s each objective label stays bright while the racer is under its limit.
 */
using UnityEngine;
using BrameRel.RaceTrack;

public class UIHUDwidgetQualifyTime : UIHUDWidgetSet 
{
	[System.Serializable]
	public class Objective
	{
		private enum Mode {nullState, gold, grey}
		Mode mode;
		public UILabel label;
		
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
		
		float Alpha { set { label.alpha = value; } }
	}
	
	public UILabel lapsLabel;
	public UILabel timeLabel;
	public Objective[] objectives;
	
	public override void Open()
	{
		racer = RaceManager.Instance.LocalPlayer;
		round = RaceManager.Instance.currentRoundInfo;
		
		InvokeRepeating("LaptimeLoop", 0f, 0.09f);
		InvokeRepeating("ObjectivesLoop", 0f, 0.1f);
		
		RefreshLapText();
		RefreshObjectiveText();
		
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
		CancelInvoke("ObjectivesLoop");
	}
	
	public override void OnCompleteLap()
	{
		RefreshLapText();
	}
	
	void RefreshObjectiveText()
	{
		int i = 0;
		// Labels are filled in array order from starObjectives and formatted as times.
		foreach (var item in objectives) {
			item.label.text = round.starObjectives[i++].FormatTimeWithDecimals();
		}
	}
	
	void RefreshLapText()
	{
		int lapNumber = racer.CurrentLap;
		int maxLaps = round.numberOfLaps;
		lapNumber = Mathf.Clamp(lapNumber, 1, maxLaps);
		lapsLabel.text = "LAP " + lapNumber.ToString() + " OF " + maxLaps.ToString();
	}
	
	void LaptimeLoop()
	{
		timeLabel.text = racer.TotalRaceTime.FormatTimeWithDecimals();
	}

	void ObjectivesLoop()
	{
		for (int i = 0; i < objectives.Length; i++) 
		{
			// The comparison is strict: with a 60 s limit the label dims to 0.3 alpha at exactly
			// 60.0 s.
			if (racer.TotalRaceTime < round.starObjectives[i])
				objectives[i].SetGold();
			else
				objectives[i].SetGrey();
		}
	}
}
