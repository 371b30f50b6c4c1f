/*
 * Beat-the-clock HUD: a dial whose needle sweeps one full clockwise turn over the round's
 * countdown time. Star markers sit around the face where the remaining time equals each star
 * target. Update moves the needle every frame and greys a star once the time left falls below its
 * target.
 */
using UnityEngine;
using BrameRel.RaceTrack;
using BrameRel;

public class UIHUDwidgetBeatTheClock : UIHUDWidgetSet 
{
    [System.Serializable]
    public class Star
    {
        public Transform RotObj;
        public Transform sprites;
		public UI2DSprite goldSprite;

		private enum Mode {nullState, gold, grey}
        Mode mode;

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
			Alpha = 0f;
		}

		float Alpha { set { goldSprite.alpha = value; } }
    }

    public Transform clock;
    public Transform needle;
    public Transform clockfaceOffset;
    public Star[] stars;

	float totalTimeToDegrees;

	public override void Open()
    {
        racer = RaceManager.Instance.LocalPlayer;
        round = RaceManager.Instance.currentRoundInfo;
        // Example: a 60 s countdown gives -6 degrees per second.
        totalTimeToDegrees = 360f / round.countDownTime * -1; // *-1 to make it CW

		// activate the right sprite
		foreach (var item in stars)
		{
			// gold
			item.goldSprite.alpha = 1;
		}

        for (int i = 0; i < stars.Length; i++)
        {
            // A 20 s target sits at (60 - 20) × -6 = -240 degrees, where the needle points when 20
            // s remain.
            stars[i].RotObj.localRotation = Quaternion.Euler(0, 0, (round.countDownTime - round.starObjectives[i]) * totalTimeToDegrees);
        }

        for (int i = 0; i < stars.Length; i++)
		{
            // Reparenting to this transform for a moment lets the sprite's world rotation be
            // reset, so it stays upright while its pivot keeps the marker's angle.
            stars[i].sprites.parent = transform; // parent to a free moving object
            stars[i].sprites.rotation = Quaternion.identity; // reset rotation to 0
            stars[i].sprites.parent = stars[i].RotObj; // parent back to the rotating object
		}


        clock.localScale = Vector3.one;
        base.Open();
    }

    public override void Close()
    {
        Stop();
        base.Close();
    }

    public override void Stop(){}

    public override void OnPickupItem(TrackItemInfo item)
    {
        if (item.templateName != "BeatTheClock") return;
        // A beat-the-clock pickup pulses the clock to 1.2 scale and back in two 0.1 s ping-pong
        // steps.
        Go.to( clock, 0.1f ,
              new GoTweenConfig()
              .scale(1.2f)
              .setEaseType(GoEaseType.CircOut)
              .setIterations(2,GoLoopType.PingPong)
              );
    }
    
    void Update()
    {
		float roundTime = Mathf.Clamp(racer.TotalRaceTime, 0, round.countDownTime);
        needle.localRotation = Quaternion.Euler(0, 0, roundTime * totalTimeToDegrees);
	
        float timeLeft = round.countDownTime - racer.TotalRaceTime;

        for (int i = 0; i < stars.Length; i++)
        {
            if (timeLeft < round.starObjectives[i])
                stars[i].SetGrey();
            else
                stars[i].SetGold();
        }
    }
}
