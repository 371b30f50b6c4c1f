/*
 * Builds and animates the single-player results screen after a race, then handles its retry, skip,
 * share and exit buttons. The caller passes the coin total through PreloadPreRaceData, and the
 * previous best stars, earned coins and this attempt's stars through PreloadPostRaceData, before
 * calling Open. Open compares the round's stored stars with that best to pick the heading, start
 * the star and coin animation and choose how driver lives are shown. Retry, skip and exit first
 * show the round's post-race avatar popup when it is due, and run their action when it closes.
 */
using UnityEngine;
using System.Collections;
 
public class UIsingleplayerRaceResults : UImenu
{
    public UILabel headingLabel;
 
    public UIStarController StarController;
    public UIRewardView AdRewardController;
 
    public UILabel resultsLabel;
 
    public UILabel awardLabel;
 
    public GameObject skipStageBtn;
    public UILabel skipStagePriceLabel;
 
    public UIButton retryButton;
    public UIButton exitButton;
 
    private Racer racer;
    private RoundDatabase.Round round;
 
    int awardCoins = 0;
 
    int totalCoinsAvailable = 0;
 
    /// <summary>
    /// Best star count before this attempt; it stays 0 if PreloadPostRaceData never ran, so any
    /// starred result would then count as new stars.
    /// </summary>
    int previousStarCount = 0;
 
    /// <summary>
    /// Stops running currency animations, such as the coin fly-in from WinAnimSequence, and closes
    /// the sidebar at once before the base close runs.
    /// </summary>
    public override void Close(bool transition)
    {
        UI.common.currencyDisplay.CancelAnimations();
        UI.common.socialSidebar.CloseInstantly();
        base.Close(transition);
    }
 
    public void PreloadPreRaceData(int totalCoins)
    {
        totalCoinsAvailable = totalCoins;
    }

    public void PreloadPostRaceData(int bestStars, int _awardCoins, int starsThisAttempt)
    {
        previousStarCount = bestStars;
        awardCoins = _awardCoins;
 
        // Shows the old best with no animation; WinAnimSequence later animates up to the new
        // count.
        StarController.Open(previousStarCount,false);
        // This attempt's star count is cast to Reward.Requirements, so the ad reward view chooses
        // its requirement from that number.
        AdRewardController.Open((Reward.Requirements)starsThisAttempt);
    }
 
    public override void Open()
    {
        // Prepare the button
        exitButton.isEnabled = true;
 
        UI.common.ShowBackBtn(false);
 
        // Get info
        racer = RaceManager.Instance.LocalPlayer;
        round = RaceManager.Instance.currentRoundInfo;
 
        // Sidebar
        UI.common.socialSidebar.OpenRankings();
        UI.common.socialSidebar.OpenSocialButtons(0.5f);
 
        // Heading label
        headingLabel.text = GetHeadingText();
        awardLabel.alpha = 0;
 
        // Results
        resultsLabel.text = GetResultText();
 
        skipStageBtn.SetActive(false);
 
        gameObject.SetActive(true);
 
        bool gotNewStars = false;
        // New stars means the round's stored count is now higher than the best recorded before the
        // race: best 1 and stored 2 plays the win animation, while stored 1 does not.
        if (game.playerSettings.CurrentRoundData.stars > previousStarCount)
        {
            gotNewStars = true;
        }
 
        if (gotNewStars)
        {
            StartCoroutine("WinAnimSequence");
        }
 
        StartCoroutine("DelayedShowDriverLives", gotNewStars);
 
        if (Tutorial.active == false)
        {      
            // Retry button
            retryButton.isEnabled = true;
            // Outside the tutorial, the skip-stage offer appears only after a zero-star result and
            // only when the current round's first booster flag is set.
            if( game.playerSettings.CurrentRoundData.stars == 0 && game.playerSettings.currentRound.boosters[0])
                ShowSkipStageBtn();
        }
        else // Tutorial
        {
            retryButton.isEnabled = false;
        }  
        base.Open();
    }
 
    private IEnumerator DelayedShowDriverLives(bool gotNewStars)
    {
        yield return new WaitForSeconds(0.0f);
        if (!gameObject.activeInHierarchy)
            yield return null;
 
        if (gotNewStars)
            UI.common.driverLives.Open(false);
        else
            UI.common.driverLives.Open(true);
    }
 
    private IEnumerator WinAnimSequence()
    {
        while (transition.state != UItransition.TransitionState.open) yield return null;
        yield return new WaitForSeconds(0.5f);
 
        StarController.Open(game.playerSettings.CurrentRoundData.stars, true);
 
        if (awardCoins > 0)
        {
            yield return new WaitForSeconds(1f);
            // Started as its own coroutine so the label count-up and the currency fly-in below run
            // at the same time.
            StartCoroutine("AwardCoinsCountUpAnim");
            yield return new WaitForSeconds(0.2f);
 
            // Lets the currency display react again, then animates coins from the amount it
            // currently shows, starting at the award label's position.
            UICurrencyDisplay.ignoreChanges = false;
            int fromAmount = UI.common.currencyDisplay.coinsDisplayed;
            Vector3 pos = awardLabel.transform.position;
            UI.common.currencyDisplay.AddCurrencyAnim(fromAmount, pos, CurrencyType.coins);
        }
    }
 
    private IEnumerator AwardCoinsCountUpAnim()
    {
        // Init anim
        Transform t = awardLabel.transform;
        t.localScale = Vector3.zero;
        Go.to(t, 1f, new GoTweenConfig().scale(1f,true).setEaseType(GoEaseType.ElasticOut));
        awardLabel.alpha = 1f;
 
        // Iterate
        int coinsPerFrame = Mathf.RoundToInt( Mathf.Clamp((float)awardCoins / 80f, 1, float.PositiveInfinity) );
        int i = 0;
        while (i < awardCoins)
        {
            i += coinsPerFrame;
            // The clamp stops the last step from overshooting: with 403 coins the step is 5, so
            // the final 405 becomes 403.
            i = Mathf.Clamp(i, 0, awardCoins);
            awardLabel.text = i.ToString();
            yield return new WaitForSeconds(0.025f);
        }
        awardLabel.text = awardCoins.ToString();
    }
 
    void ShowSkipStageBtn()
    {
        skipStagePriceLabel.text = ItemDatabase.Instance.boosters[(int)Booster.Type.skipRound].price.ToString("N0");
		skipStageBtn.SetActive(true);
	}
 
    private string GetHeadingText()
    {
        if (Tutorial.active)
        {
            return "CLEARED!";
        }
 
        string roundPrefix = GameManager.Instance.roundPrefix;
 
        string text = roundPrefix + " " + round.overallRoundNumber.ToString();
 
 
        // Zero stars reads FAILED and beating the previous best reads CLEARED; matching the best
        // leaves only the round prefix and number.
        if (game.playerSettings.CurrentRoundData.stars == 0)
        {
            text += " FAILED!";
        }
        else if (game.playerSettings.CurrentRoundData.stars > previousStarCount)
        {
            text += " CLEARED!";
        }
        else
        {
            text += string.Empty;
        }
 
        return text;
    }
 
    private string GetResultText()
    {
        string text = string.Empty;
        switch (round.mode)
        {
        case RoundDatabase.Round.Mode.BeatTheClock:
            // Beat-the-clock shows the remaining countdown, or OUT OF TIME when nothing is left.
            if (RaceManager.Instance.GetCountdownTimeRemaining(racer) <= 0f)
            {
                text += "OUT OF TIME!";
            }
            else
            {
                text += "TIME LEFT: ";
                text += RaceManager.Instance.GetCountdownTimeRemaining(racer).FormatTimeWithDecimals();
            }
            break;
 
        case RoundDatabase.Round.Mode.CollectCoins:
            text += "COLLECTED " + racer.NumCoinsCollected.ToString();
            text += " / " + totalCoinsAvailable.ToString();
            break;
 
        case RoundDatabase.Round.Mode.Conventional:
        case RoundDatabase.Round.Mode.Multiplayer:
            text += "FINISHED " + racer.RacePosition.ToString();
            text += racer.RacePosition.ToSuffix();
            break;
 
        case RoundDatabase.Round.Mode.QualifyTime:
        case RoundDatabase.Round.Mode.ObstacleCourse:
            text += "TIME: " + racer.TotalRaceTime.FormatTimeWithDecimals();
            break;
        }
        return text.ToUpper();
    }
 
 
 
    /// <summary>
    /// Returns the post-race avatar popup only when the round's popup mode is both or postRace, the
    /// popup has not been shown yet, and the round has at least one star; otherwise it returns null
    /// and callers act at once.
    /// </summary>
    private UIavatarController.Popup GetAvatarPopup()
    {
        int starsThisAttempt = game.playerSettings.CurrentRoundData.stars;
 
        RoundDatabase.Round.RaceAvatarMode mode = game.playerSettings.currentRound.avatarPopups;
        if (mode == RoundDatabase.Round.RaceAvatarMode.both ||
            mode == RoundDatabase.Round.RaceAvatarMode.postRace)
        {
            if (!round.avatarInfoPostRace.shown && starsThisAttempt > 0)
            {
                return round.avatarInfoPostRace;
            }
        }
 
        return null;
    }
 
    private void Exit()
    {
        UI.LoadingScreen.DoRaceExit();
    }
 
    private void TryAgain()
    {
        DriverData d = game.playerSettings.Driver;
        // Spends a life and reloads the race when UseLife succeeds; otherwise it opens the lives
        // popup for that driver.
        if (d.UseLife())
        {
            UI.RaceLoadingScreen.Open(false, null);
        }
        else
        {
            UI.popups.LivesPopup.Open(d);
        }
    }

    void skipStage()
    {
        // Acts only on a zero-star result. When the gem price is affordable, it is taken from the
        // player's gems, the race exits, and the level map is told to skip the round the next time
        // it is enabled; otherwise the currency shop opens.
        if( game.playerSettings.CurrentRoundData.stars == 0 )
        {
            Booster skipStageBooster = ItemDatabase.Instance.boosters[(int)Booster.Type.skipRound];
            bool affordable = skipStageBooster.price.isAffordable(CurrencyType.gems);
            if (affordable)
            {
                PlayerSettings settings = GameManager.Instance.playerSettings;
                settings.gems -= skipStageBooster.price;
 
                UImanager.Instance.LoadingScreen.DoRaceExit();
                UImanager.Instance.modeMenu.singleplayerMenu.levelMap.SkipRoundOnEnable();
            }
            else
            {
                UImanager.Instance.buyCurrencyMenu.Open();
            }
        }
    }
 
    public void OnSkipStageBtn()
    {
        UIavatarController.Popup popup = GetAvatarPopup();
 
        if (popup == null)
        {
            skipStage();
        }
        else // avatar popup not shown, show it first then skip on close
        {
            UI.popups.avatarController.ShowPopup(popup, delegate()
            {
                skipStage();
            });
        }
    }
 
    public void OnTryAgainBtn()
    {
        UIavatarController.Popup popup = GetAvatarPopup();
 
        if (popup == null)
        {
            TryAgain();
        }
        else // avatar popup not shown, show it first then try again on close
        {
            UI.popups.avatarController.ShowPopup(popup, delegate()
            {
                TryAgain();
            });
        }
    }
 
    public void OnShareBtn()
    {
        UImanager.Instance.common.socialSidebar.OnFacebookBtn();
    }
 
    public void OnExitBtn()
    {
        // Disabled first so that further taps are ignored while the tutorial step, popup or exit
        // runs; Open enables it again.
        exitButton.isEnabled = false;
 
        // if we are doing the tutorial, perform specific task
        if (Tutorial.active == true)
        {
            // The tutorial step taken depends on whether the current round is the first round of
            // one particular round group.
            bool roundOne = GameManager.Instance.playerSettings.currentRound == RoundDatabase.Instance.roundGroups[6].rounds[0];
            if (roundOne)
                Tutorial.DoStep(6);
            else
                Tutorial.DoStep(8);
            return;
        }
 
        UIavatarController.Popup popup = GetAvatarPopup();
 
        if (popup == null)
        {
            Exit();
        }
        else // avatar popup not shown, show it first then exit on close
        {
            UI.popups.avatarController.ShowPopup(popup, delegate()
            {
                Exit();
            });
        }
    }
}
