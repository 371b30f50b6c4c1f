/*
 * Slides a popup up from below to refill a driver's lives by ad reward or gem purchase, or shows
 * why it can't. It checks the max-lives state on opening and again after each purchase.
 */
using UnityEngine;



public class UILivesPopup : MonoBehaviour 
{
	private DriverData currentDriverData;
	private Vector3 offscreenPos = Vector3.down * 1500;
	private bool maxLives{
		get{
			if( currentDriverData == null ) {
				// With no driver set, the popup treats lives as full.
				return true;
			}
			return currentDriverData.Lives.numLives >= GameManager.Instance.maxLivesPerDriver;
		}
	}
	public UILabel headingLabel;
	public UIButton buyLivesBtn;

	public UIRewardView AdRewardController;

	public void Open(DriverData newDriver)
	{
		currentDriverData = newDriver;

		if( maxLives ) {
			SetMaxLives();
		} else {
			headingLabel.text = "GET MORE LIVES";
			AdRewardController.Open(Reward.Requirements.None);
			buyLivesBtn.isEnabled = true;
		}


		// This runs after the max-lives branch, so for an unpurchased driver its heading and
		// disabled button replace either earlier result.
		if(currentDriverData.Purchased== false){
			headingLabel.text = "PURCHASE DRIVER TO ADD LIVES!";
			AdRewardController.HideAll();

			buyLivesBtn.isEnabled = false;
		}
		this.gameObject.SetActive(true);
		this.transform.localPosition = offscreenPos;
		Go.to(this.transform, 0.7f,new GoTweenConfig().localPosition(Vector3.zero, false).setEaseType(GoEaseType.BackOut));
	}

	private void SetMaxLives()
	{
		headingLabel.text = "DRIVER HAS MAX LIVES!";
		AdRewardController.HideAll();
		buyLivesBtn.isEnabled = false;
	}

	public void Close()
	{
		// Activating first lets the slide-out tween run even if the popup was inactive. The
		// completion callback then deactivates it.
		this.gameObject.SetActive(true);
		Go.to(this.transform, 0.7f,new GoTweenConfig().localPosition(offscreenPos, false).setEaseType(GoEaseType.BackIn).onComplete((thisTween)=>{
			this.gameObject.SetActive(false);
		}));
	}
	
	public void OnBuyLivesBtn(){
		// The add-lives animation plays only when the purchase reports success. The max check
		// afterwards disables further buying once the cap is reached.
		if(currentDriverData.BuyLivesWithGems() == true){

			int livesGained = GameManager.Instance.buyLivesAmount;

			UImanager.Instance.common.driverLives.PlayAddLivesAnim(livesGained);
		}

		if (maxLives) {
			SetMaxLives();
		}
	}

	public void OnCloseBtn(){
		Close();
	}
}
