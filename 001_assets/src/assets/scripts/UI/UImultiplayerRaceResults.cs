/*
 * Shows the multiplayer race standings as rows cloned from a hidden template, one row per racer,
 * stacked downward in finishing order. Open and Close destroy any rows left from the previous
 * showing. RefreshResults can be called repeatedly to re-sort, reposition and re-fill the rows,
 * and it then enables the continue button. The first time the local human is seen as finished
 * after Open, a chain of coroutines zooms in and counts up that racer's coin award, then animates
 * it into the shared currency display. The continue button stops those animations and hands
 * control to the loading screen's race exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UImultiplayerRaceResults : UImenu {

    public UIButton continueButton;
    public UIRacerResult resultTemplate;
    public float resultVerticalSpacing = 160;

    public Color textColorPlayer = Color.yellow;
    public Color textColorOpponent = Color.white;
    public Color textColorRunning = Color.gray;

    /// <summary>
    /// Set once the award sequence has started, so later refreshes don't replay it; Open resets it.
    /// </summary>
    public bool hasPerformedWinningSequence;

    /// <summary>
    /// Holds the rows created so far; it is null until the first DisplayResult call, and
    /// ClearResults empties it.
    /// </summary>
    List<UIRacerResult> displayedResults;

    public override void Open() 
    {
        // The button stays disabled until RefreshResults has filled in the rows.
        continueButton.isEnabled = false;
        // The template is only the source for clones and the anchor for row positions, so it is
        // never shown itself.
        resultTemplate.gameObject.SetActive(false);

        hasPerformedWinningSequence = false;

        ClearResults();

        base.Open();
    }

    public override void Close(bool transition) 
    {
        ClearResults();

        base.Close(transition);
    }

    public void RefreshResults(List<Racer> racers, bool allHumansFinished)
    {
        // Sorting a copy leaves the caller's list in its original order; index 0 after the sort is
        // shown as position 1.
        var orderedRacers = new List<Racer>(racers);
        orderedRacers.Sort(Racer.RaceProgressComparison);

        for (int i = 0; i < orderedRacers.Count; i++)
        {
            var racer = orderedRacers[i];
            DisplayResult(racer, i + 1);
        }

        continueButton.isEnabled = true;
    }

    void ClearResults()
    {
        // A null list means nothing has been displayed yet, so there are no rows to destroy.
        if(displayedResults == null)
            return;

        foreach (var res in displayedResults)
        {
            DestroyImmediate(res.gameObject);
        }
        displayedResults.Clear();
    }

    void DisplayResult(Racer racer, int racePosition)
    {
        if(displayedResults == null)
        {
            displayedResults = new List<UIRacerResult>();
        }

        // Reuses a row whose hash code equals the racer's hash code; if none matches, a new row is
        // cloned from the template below.
        UIRacerResult resultButton = displayedResults.Find(r => r.GetHashCode() == racer.GetHashCode());
        if(resultButton == null)
        {
            GameObject resultGO = GameObject.Instantiate(resultTemplate.gameObject);
            resultButton = resultGO.GetComponent<UIRacerResult>();
            // Setting parent keeps the clone's world scale, so local scale is reset to one
            // afterwards.
            resultGO.transform.parent = this.transform;
            resultGO.transform.localScale = Vector3.one;
            displayedResults.Add(resultButton);
        }

        Vector3 resultPos = resultTemplate.transform.localPosition;
        // Each place sits one spacing step below the template: with a spacing of 160, third place
        // is 320 units below it.
        resultPos.y -= resultVerticalSpacing * (racePosition -1);
        resultButton.transform.localPosition = resultPos;

        int coins = RaceControllerMultiplayer.GetAwardAmount(racePosition);

        Color textColor = racer.IsLocalHuman() ? textColorPlayer : textColorOpponent;
        bool finished = racer.State == Racer.RaceState.Finished;
        string name =  Racer.GetSanitizedName(racer.Name, racer.IsLocalHuman());
        
        // Racers who are still running are greyed out and show zero coins, whatever their current
        // position would award.
        if(!finished) 
        {
            textColor = textColorRunning;
            coins = 0;
        }

        resultButton.Initialise(finished, racePosition, name, coins, textColor, racer.GetHashCode());

        // Only a finished local human starts the award sequence, and only once per Open; the
        // animation targets that racer's row award label.
        if (finished && !hasPerformedWinningSequence && racer.IsLocalHuman())
        {
            hasPerformedWinningSequence = true;
            StartCoroutine(WinAnimSequence(RaceControllerMultiplayer.GetAwardAmount(racePosition), resultButton.award));
        }
    }

    IEnumerator WinAnimSequence(int awardCoins, UILabel awardLabel) 
    {
        // When this position awards no coins, the label and the currency display are left
        // untouched.
        if(awardCoins > 0)
        {
            awardLabel.text = string.Empty; // initially clear award label
            yield return new WaitForSeconds(1f);
            // The count-up runs as a separate coroutine, so the currency animation below starts
            // 0.2 s into the count-up instead of after it.
            StartCoroutine(AwardCoinsCountUpAnim(awardCoins, awardLabel));

            yield return new WaitForSeconds(0.2f);
            // Turns currency display updates back on, then animates coins from the label's world
            // position into the display, starting at the amount currently shown.
            UICurrencyDisplay.ignoreChanges = false;

            int fromAmount = UI.common.currencyDisplay.coinsDisplayed;
            Vector3 pos = awardLabel.transform.position;
            UI.common.currencyDisplay.AddCurrencyAnim(fromAmount, pos, CurrencyType.coins); 
        }
    }

    IEnumerator AwardCoinsCountUpAnim(int awardCoins, UILabel awardLabel) 
    {
        //award zooming effect
        awardLabel.transform.localScale = Vector3.zero;
        Go.to(awardLabel.transform, 1f, new GoTweenConfig()
              .scale(1f, true)
              .setEaseType(GoEaseType.ElasticOut));
        awardLabel.alpha = 1f;

        // Counts up in about 80 steps of at least one coin each. An award of 400 gives 5 per step,
        // so 80 steps of 0.025 s take about 2 s. An award of 50 gives 0.625, which is raised to 1,
        // so it takes 50 steps.
        int coinsPerFrame = Mathf.RoundToInt( Mathf.Clamp( ((float)awardCoins/80), 1, Mathf.Infinity) );

        int add = 0;
        while (add < awardCoins) 
        {
            add += coinsPerFrame;
            // The clamp stops the last step from overshooting when the award is not a multiple of
            // the step size.
            add = Mathf.Clamp(add, 0, awardCoins);
            awardLabel.text = add.ToString();
            yield return new WaitForSeconds(0.025f);
        }

        awardLabel.text = awardCoins.ToString();
    }

    void Exit() 
    {
        UI.LoadingScreen.DoRaceExit();
    }

    public void OnContinueBtn()
    {
        // Stops the award coroutines so they don't keep running while the race exits.
        StopAllCoroutines();

        // Disabled so the button cannot start the exit a second time.
        continueButton.isEnabled = false;

        Exit();
    }
}
