/*
 * Offers the player a reward that RewardDatabase chooses from the time since the last watched ad,
 * the view's location, the achievement passed to Open and whether a video is ready. The last ad
 * time is kept in PlayerPrefs as UTC ticks. Accepting either plays a video first or pays out at
 * once; the payout adds gems, coins or driver lives, records the ad time only for video rewards,
 * saves the player settings and hides the view.
 */
using UnityEngine;
using System;

public class UIRewardView : MonoBehaviour {

	/// <summary>
	/// PlayerPrefs key for the UTC tick count of the last completed video reward, stored as a
	/// string.
	/// </summary>
	const string lastViewTimeKey = "LastAdViewTimeTicksUTC";

	public Reward.Location location;
	public Color coinColor;
	public Color gemColor;
	public Color liveColor;
	public RewardDatabase database;
	public GameObject coinIcon;
	public GameObject gemIcon;
	public GameObject liveIcon;
	public UILabel offerText;
	public UIButton largeBtn;
	public UI2DSprite watchAdIcon;
	public UI2DSprite smallBtnSprite;
	public GameObject watchAdArrow;

	Reward currentReward;
	
	//DEBUG
	public double testMinutesSinceLastReward = -1;

	public void Open (Reward.Requirements achievement) {
	
		//Find time elapsed since last view
		double secondsSinceLastAdView = GetTimeSinceLastAdView().TotalSeconds;
		
		// set to test val if set;
		if (testMinutesSinceLastReward > 0)
		{
			// A positive debug value replaces the measured time, e.g. 30 minutes becomes 1800
			// seconds; the default -1 leaves the measured time alone.
			secondsSinceLastAdView = testMinutesSinceLastReward * 60;
		}
		
		Debug.Log ("Minutes since last reward: " + (secondsSinceLastAdView/60));

		// Is video ready?
		bool videoReady = VideoAds.isReady;
			
		//Get that reward.
		currentReward = database.FindBestReward(secondsSinceLastAdView, location, achievement, videoReady);
		
		// When no reward suits the current conditions, every part of the view is hidden.
		if (currentReward == null)
		{
			HideAll();
		} 
		else 
		{
			ShowCurrentReward();
		}		
	}

	/// <summary>
	/// Shows only the matching currency icon and tints the small and large buttons with its colour
	/// in every button state; a currency outside the three cases keeps the large button's default
	/// colour.
	/// </summary>
	void ShowCurrentReward () {
		HideAll();
	
		Color btnColor = largeBtn.defaultColor;

		switch (currentReward.currency)
		{
		case Reward.Currency.Gems:
			gemIcon.SetActive(true);
			btnColor = gemColor;
			break;
		case Reward.Currency.Coins:
			coinIcon.SetActive(true);
			btnColor = coinColor;
			break;
		case Reward.Currency.Lives:
			liveIcon.SetActive(true);
			btnColor = liveColor;
			break;
		}

		//Update button colors.
		smallBtnSprite.color  = btnColor;
		largeBtn.defaultColor = btnColor;
		largeBtn.hover        = btnColor;
		largeBtn.pressed      = btnColor;
		largeBtn.UpdateColor(false);
		
		// Video rewards show the ad icon, the small button and the arrow; other rewards show only
		// the large button.
		if (currentReward.type == Reward.Type.WatchVideoAd)
		{
			watchAdIcon.enabled = true;
			smallBtnSprite.enabled = true;
			largeBtn.gameObject.SetActive(true);
			watchAdArrow.SetActive(true);
		}
		else
		{
			watchAdIcon.enabled = false;
			smallBtnSprite.enabled = false;
			largeBtn.gameObject.SetActive(true);
			watchAdArrow.SetActive(false);
		}
		
		// Builds text such as "+5 COINS" or "+1 LIFE".
		offerText.text = "+" + currentReward.rewardAmount.ToString() + " " + GetCurrencyDescription(currentReward.currency, currentReward.rewardAmount);
		offerText.enabled = true;
	}

	/// <summary>
	/// Any amount other than 1 uses the enum name in upper case; an amount of exactly 1 uses a
	/// fixed singular word for the three known currencies, and any other case gives an empty
	/// string.
	/// </summary>
	string GetCurrencyDescription (Reward.Currency currencyType, int amount) {
	
		if (amount != 1)
		{
			return currencyType.ToString().ToUpper();
		}
		else
		{
			switch (currentReward.currency)
			{
			case Reward.Currency.Gems:
				return "GEM";
			case Reward.Currency.Coins:
				return "COIN";
			case Reward.Currency.Lives:
				return "LIFE";
			}
		}
		
		return string.Empty;
	}

	public void OnAcceptOfferButtonPressed () {
	
		Debug.Log ("Accept offer Pressed");
		if (currentReward == null)
			return;
	
		// Removing the handler before adding it keeps a single subscription even when the button
		// is pressed again before the video ends.
		if (currentReward.type == Reward.Type.WatchVideoAd)
		{
			VideoAds.OnFinishedVideo -= OnFinishedVideo;
			VideoAds.OnFinishedVideo += OnFinishedVideo;
			VideoAds.WatchVideo();
		} 
		else 
		{
			OnFinishedVideo();
		}
	}
	
	void OnFinishedVideo () {
	
		// Unsubscribes first, so one video pays out only once.
		VideoAds.OnFinishedVideo -= OnFinishedVideo;
	
		switch (currentReward.currency)
		{
			case Reward.Currency.Gems:
				int displayedGems = UImanager.Instance.common.currencyDisplay.gemsDisplayed;
				GameManager.Instance.playerSettings.gems += currentReward.rewardAmount;
				UImanager.Instance.common.currencyDisplay.AddCurrencyAnim(displayedGems, transform.position, CurrencyType.gems);

                // store total ad gems collected for reference
                GameManager.Instance.playerSettings.adGemsCollected += currentReward.rewardAmount;

				break;
			case Reward.Currency.Coins:

				int displayedCoins = UImanager.Instance.common.currencyDisplay.coinsDisplayed;
				GameManager.Instance.playerSettings.AddCoins(currentReward.rewardAmount, true);
				UImanager.Instance.common.currencyDisplay.AddCurrencyAnim(displayedCoins, transform.position, CurrencyType.coins);

				break;
			case Reward.Currency.Lives:
			
				// Add life to current driver.
				DriverData driver = GameManager.Instance.playerSettings.Driver;
			
				AudioController.Play("get lives");
				// Lives are capped: e.g. 4 lives plus a reward of 3 with a maximum of 5 ends at 5.
				driver.Lives.numLives += currentReward.rewardAmount;

				int maxLivesPerDriver = GameManager.Instance.maxLivesPerDriver;
				driver.Lives.numLives = Mathf.Clamp(driver.Lives.numLives, 0, maxLivesPerDriver);
			
				// If in playmode. Update lives if displayed currently.
				UImanager.Instance.common.driverLives.Refresh(driver);
				
				break;
		}
		
		// Only watched videos restart the ad timer, so free rewards leave the elapsed time passed
		// to FindBestReward unchanged.
		if (currentReward.type == Reward.Type.WatchVideoAd)
		{
			SetTimeAtLastAdViewToNow();				
		}
				
		GameManager.Instance.playerSettings.SaveToFile();
		HideAll();
	}

	/// <summary>
	/// Returns the time elapsed since the stored tick count; with no key yet, it stores the current
	/// time and returns zero, so the first check starts the clock. A non-numeric stored value makes
	/// long.Parse throw.
	/// </summary>
	public TimeSpan GetTimeSinceLastAdView () {
		if (PlayerPrefs.HasKey(lastViewTimeKey))
		{
			long lastViewTicks = long.Parse (PlayerPrefs.GetString (lastViewTimeKey));
			return TimeSpan.FromTicks(System.DateTime.UtcNow.Ticks - lastViewTicks);
		}
		else
		{
			SetTimeAtLastAdViewToNow();
			return new TimeSpan(0,0,0);
		}	
	}

	/// <summary>
	/// PlayerPrefs has no 64-bit integer setter, so the tick count is written as a string.
	/// </summary>
	public void SetTimeAtLastAdViewToNow () {
		Debug.Log("Setting last ad view time!");
		System.DateTime time = System.DateTime.UtcNow;
		PlayerPrefs.SetString(lastViewTimeKey, time.Ticks.ToString());
	}

	/// <summary>
	/// Hides every part of the offer, the large button included, so there is nothing left to
	/// accept.
	/// </summary>
	public void HideAll () {
		coinIcon.SetActive(false);
		gemIcon.SetActive(false);
		liveIcon.SetActive(false);
		offerText.enabled = false;
		watchAdIcon.enabled = false;
		smallBtnSprite.enabled = false;
		largeBtn.gameObject.SetActive(false);
		watchAdArrow.SetActive(false);
	}
}
