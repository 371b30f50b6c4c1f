/*
 * Shows a randomly chosen ad offer and grants its reward once the video finishes. Open picks the
 * offer and shows its panel; the accept button subscribes to VideoAds.OnFinishedVideo and starts
 * the video. The handler unsubscribes itself, pays out according to the offer chosen in Open,
 * saves the player settings and hides every panel.
 */
using UnityEngine;

public class UIAdBonusController : MonoBehaviour {
	
	public GameObject dailyOffer;
	public GameObject frequentOffer;
	public GameObject finishWithStarsOffer;
	public GameObject finishWithNoStarsOffer;

	public enum Mode
	{
		PreRace,
		PostRace,
	}

	public enum Offer
	{
		None,
		Daily,
		Frequent,
		FinishWithStars,
		FinishNoStars,
	}

	Mode mode;
	Offer offerType;

	public void Open (Mode mode) {
	
		this.mode = mode;
		
		// Integer Random.Range excludes the upper bound, so the roll is 0 to 3: one chance in four
		// each for Daily and Frequent, and two in four for no offer.
		switch (Random.Range(0,4))
		{
			case 0:
				offerType = Offer.Daily;
				break;
			case 1:
				offerType = Offer.Frequent;
				break;			
			default:
				offerType = Offer.None;
				break;			
		}
		
		switch (offerType)
		{
			case Offer.Daily:
				ShowDailyOffer();
				break;			
			case Offer.Frequent:
				ShowFrequentOffer();
				break;			
			default:
				HideAllOffers();
				break;			
		}
	}

	public void OnAcceptOfferButtonPressed () {
	
		Debug.Log ("Watch Ad Pressed");
		VideoAds.OnFinishedVideo += OnFinishedVideo;
		VideoAds.WatchVideo();
	}
	
	/// <summary>
	/// Reads offerType as set by the latest Open, so Open must have run before the video ends.
	/// </summary>
	void OnFinishedVideo () {
	
		VideoAds.OnFinishedVideo -= OnFinishedVideo;
		
		switch (offerType)
		{
			case Offer.Daily:
				// The gem count on display before the change is captured first and passed to the
				// animation.
				int displayedGems = UImanager.Instance.common.currencyDisplay.gemsDisplayed;
				GameManager.Instance.playerSettings.gems += 1;
				UImanager.Instance.common.currencyDisplay.AddCurrencyAnim(displayedGems, transform.position, CurrencyType.gems);
				break;
			case Offer.Frequent:
				int displayedCoins = UImanager.Instance.common.currencyDisplay.coinsDisplayed;
				GameManager.Instance.playerSettings.AddCoins(100, true);
				UImanager.Instance.common.currencyDisplay.AddCurrencyAnim(displayedCoins, transform.position, CurrencyType.coins);
				break;
			case Offer.FinishNoStars:
				
				// Add life to current driver.
				DriverData driver = null;
			
				AudioController.Play("get lives");
				driver.Lives.numLives += 1;

				int maxLivesPerDriver = GameManager.Instance.maxLivesPerDriver;
				driver.Lives.numLives = Mathf.Clamp(driver.Lives.numLives, 0, maxLivesPerDriver);
			
				// If in playmode. Update lives if displayed currently.
				UImanager.Instance.common.driverLives.Refresh(driver);

				break;
		}
		
		GameManager.Instance.playerSettings.SaveToFile();
		
		HideAllOffers();
	}

	[ContextMenu("Show Daily")]
	void ShowDailyOffer () {
		HideAllOffers();
		dailyOffer.SetActive(true);
	}

	[ContextMenu("Show Frequent")]
	void ShowFrequentOffer () {
		HideAllOffers();
		frequentOffer.SetActive(true);
	}
	
	[ContextMenu("Hide All")]
	void HideAllOffers () {
		if (dailyOffer != null)
			dailyOffer.SetActive (false);
		if (frequentOffer != null)
			frequentOffer.SetActive (false);
		if (finishWithStarsOffer != null)
			finishWithStarsOffer.SetActive (false);
		if (finishWithNoStarsOffer != null)
			finishWithNoStarsOffer.SetActive (false);
	}
}
