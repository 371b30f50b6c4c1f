/*
 * HUD for coin-collection rounds: a countdown label refreshed every 0.09 s, a progress meter and
 * star markers that turn gold as coin targets are met. The meter and stars change only on coin
 * pickups.
 */
using UnityEngine;
using BrameRel.RaceTrack;
using BrameRel;

public class UIHUDwidgetCoinCollection : UIHUDWidgetSet 
{
	[System.Serializable]
	public class Objective
	{
		/// <summary>
		/// Mode starts at nullState, so the first SetGold or SetGrey call always applies, and
		/// repeats of the same call skip the sprite write.
		/// </summary>
		private enum Mode {nullState, gold, grey}
		Mode mode;
		public Transform trans;
		public UILabel label;
		public UI2DSprite goldStarSprite;
		
		public void SetGold()
		{
			if (mode == Mode.gold) return;
			mode = Mode.gold;
			goldStarSprite.alpha = 1f;
		}
		public void SetGrey()
		{
			if (mode == Mode.grey) return;
			mode = Mode.grey;
			goldStarSprite.alpha = 0f;
		}

	}

	public UIProgressBar meter;
	public UILabel timeLabel;
	public Objective[] objectives;
	
	public override void Open()
	{
		racer = RaceManager.Instance.LocalPlayer;
		round = RaceManager.Instance.currentRoundInfo;
		
		InvokeRepeating("LaptimeLoop", 0f, 0.09f);
		RefreshObjectiveText();
		Init();
		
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
	}

	public override void OnPickupItem(TrackItemInfo item)
	{
		if (item.templateName != "Coin") return;
		RefreshStars();
		RefreshMeter();
	}
	
	private void Init()
	{
		meter.value = 0;
		foreach (var item in objectives) {
			item.SetGrey();}
		
		for (int i = 0; i < objectives.Length; i++) 
		{				
			// Each marker sits at its target's meter height: for a third target of 100, the 100
			// marker gets 0.91, so y = -161 + 0.91 × 580 ≈ 367.
			float value = GetMeterValue(round.starObjectives[i]);
			float y = Mathf.Lerp(-161, 419, value);
			objectives[i].trans.localPosition = Vector3.up * y;
		}
	}

	void RefreshObjectiveText()
	{
		for (int i = 0; i < objectives.Length; i++) {
			objectives[i].label.text = round.starObjectives[i].ToString();
			if (i == 2) objectives[i].label.text += "+";
		}
	}
	
	void RefreshStars()
	{
		for (int i = 0; i < objectives.Length; i++)
		{
			if (racer.NumCoinsCollected >= round.starObjectives[i])
				objectives[i].SetGold();
			else
				objectives[i].SetGrey();
		}
	}
	
	void RefreshMeter()
	{
		meter.value = GetMeterValue(racer.NumCoinsCollected);
	}
	
	/// <summary>
	/// Coins are scaled by 0.91 against the third target and clamped to 0–1, so with a target of
	/// 100 the meter fills only at about 110 coins.
	/// </summary>
	float GetMeterValue(float coinsValue)
	{
		coinsValue *= 0.91f;
		float max = round.starObjectives[2];
		
		return Mathf.InverseLerp(0f, max, coinsValue);
		
	}

	void LaptimeLoop()
	{
		float timeLeft = round.countDownTime - racer.TotalRaceTime;
		if (timeLeft < 0) timeLeft = 0;
		timeLabel.text = timeLeft.FormatTimeWithDecimals();
	}
}
