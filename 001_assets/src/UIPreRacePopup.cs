/*
 * Shows the pre-race popup for the current round. Open sets the back and next buttons, heading,
 * stars, ad reward view, the objective for the round's mode and the boosters, then plays an entry
 * animation. Close plays the exit animation and deactivates the object when it ends, while
 * CloseWithoutTransition hides it at once. Both transitions first kill tweens on their targets, so
 * a new transition replaces one still running.
 */
using UnityEngine;

public class UIPreRacePopup : MonoBehaviour
{
    public UILabel headingLabel;
    public UIStarController StarController;
    public UIRewardView AdRewardController;
    public UIBoostersController boosters;
    public Objective[] objectives;

    /// <summary>
    /// One entry per round mode, stored at the index of the mode's numeric value, pairing the
    /// container to show with the label for its text.
    /// </summary>
    [System.Serializable]
    public class Objective
    {
        public GameObject container;
        public UILabel label;
    }

    public UI2DSprite backgroundSprite;
    public Transform centreBlock;
    public Transform[] boosterTransforms;

    public void Init()
    {
        gameObject.SetActive(false);
        boosters.Init();
    }

    public void Open()
    {
        UImanager.Instance.common.SetBackBtnText("BACK");
        UImanager.Instance.common.ShowBackBtn(true);
        UImanager.Instance.common.ShowNextBtn(true);
        
        var round = GameManager.Instance.playerSettings.currentRound;

        this.headingLabel.text = GameManager.Instance.roundPrefix + " " + round.roundNumber;
        
        StarController.Open(GameManager.Instance.playerSettings.CurrentRoundData.stars, false);

        AdRewardController.Open(Reward.Requirements.None);

        RefreshObjectives(objectives, round);

        boosters.Refresh(round);

        OpeningTransition();
    }

    public void Close()
    {
        ClosingTransition();
    }

    public void CloseWithoutTransition()
    {
        gameObject.SetActive(false);
    }

    public void RefreshObjectives(Objective[] _objectives, RoundDatabase.Round round)
    {
        foreach (Objective objective in _objectives)
        {
            if (objective != null && objective.container != null)
                objective.container.SetActive(false);
        }

        // Every objective is hidden, then only the entry at the round's mode index is filled and
        // shown; that entry needs a label and container, unlike the null-checked loop above.
        _objectives[(int) round.mode].label.text = GetObjectiveText(round);
        _objectives[(int) round.mode].container.SetActive(true);
    }

    /// <summary>
    /// Like RefreshObjectives, but always shows the Multiplayer entry with fixed text, so it needs
    /// no round.
    /// </summary>
    public void RefreshObjectivesMultiplayer(Objective[] _objectives)
    {
        foreach (Objective objective in _objectives)
        {
            if (objective != null && objective.container != null)
                objective.container.SetActive(false);
        }


        _objectives[(int) RoundDatabase.Round.Mode.Multiplayer].label.text = "1st!";
        _objectives[(int) RoundDatabase.Round.Mode.Multiplayer].container.SetActive(true);
    }

    private string GetObjectiveText(RoundDatabase.Round round)
    {
        string text = string.Empty;

        switch (round.mode)
        {
            case RoundDatabase.Round.Mode.Conventional:
            case RoundDatabase.Round.Mode.Multiplayer:
                // Lists the star thresholds in index order 2, 1, 0, each truncated to an integer
                // and followed by its ToSuffix text, separated by commas.
                text += ((int)round.starObjectives[2]).ToString() + ((int)round.starObjectives[2]).ToSuffix() + ",";
                text += ((int)round.starObjectives[1]).ToString() + ((int)round.starObjectives[1]).ToSuffix() + ",";
                text += ((int)round.starObjectives[0]).ToString() + ((int)round.starObjectives[0]).ToSuffix();
                break;

            case RoundDatabase.Round.Mode.QualifyTime:
            case RoundDatabase.Round.Mode.ObstacleCourse:
                // Time-based modes show only the first threshold, as a formatted time.
                text += round.starObjectives[0].FormatTimeWithDecimals();
                break;

            case RoundDatabase.Round.Mode.CollectCoins:
                text += ((int)round.starObjectives[0]).ToString();
                break;

            case RoundDatabase.Round.Mode.BeatTheClock:
                text += round.countDownTime + " SEC";
                break;
        }

        // Modes not handled above give an empty string.
        return text;
    }

    private void OpeningTransition()
    {
        Go.killAllTweensWithTarget(backgroundSprite.gameObject);
        // Start values are set before the object is activated: background transparent, centre
        // block 1900 units up and boosters at zero scale, so the tweens below animate from there.
        backgroundSprite.alpha = 0f;

        Go.killAllTweensWithTarget(centreBlock.gameObject);
        centreBlock.localPosition = new Vector3(0, 1900, 0);

        foreach (Transform boosterTransform in boosterTransforms)
        {
            Go.killAllTweensWithTarget(boosterTransform.gameObject);
            boosterTransform.localScale = Vector3.zero;
        }

        gameObject.SetActive(true);

        Go.to(backgroundSprite, 0.2f, new GoTweenConfig()
            .floatProp("alpha", 1f, false)
            .setEaseType(GoEaseType.QuadOut));

        Go.to(centreBlock, 0.2f, new GoTweenConfig()
            .localPosition(Vector3.zero, false)
            .setEaseType(GoEaseType.BackOut));

        for (var i = 0; i < boosterTransforms.Length; i++)
        {
            // Boosters pop in one after another: the first waits 0.1 seconds, the second 0.2 and
            // so on, each scaling up over 0.5 seconds.
            Go.to(boosterTransforms[i], 0.5f, new GoTweenConfig()
                .scale(1, false)
                .setDelay((i + 1) * 0.1f)
                .setEaseType(GoEaseType.BackOut));
        }
    }

    private void ClosingTransition()
    {
        Go.killAllTweensWithTarget(backgroundSprite.gameObject);

        Go.killAllTweensWithTarget(centreBlock.gameObject);

        foreach (Transform boosterTransform in boosterTransforms)
        {
            Go.killAllTweensWithTarget(boosterTransform.gameObject);

        }

        Go.to(backgroundSprite, 0.1f, new GoTweenConfig()
            .floatProp("alpha", 0f, false)
            .setEaseType(GoEaseType.QuadOut));

        // The object stays active until this 0.2 second slide back up ends; the 0.1 second fade
        // finishes first.
        Go.to(centreBlock, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0, 1900, 0), false)
            .setEaseType(GoEaseType.BackOut)
            .onComplete(thisTween => { gameObject.SetActive(false); }));
    }
}
