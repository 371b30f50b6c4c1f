/*
 * Modal popup that offers the coin doubler purchase. Open and Close each stop any running tweens
 * on the panel and backdrop first. The panel then slides between 1500 units below and the centre
 * while the backdrop fades between 0 and 0.7 alpha. After the close slide finishes, the object is
 * deactivated. The button shows "PURCHASED" once the player owns the doubler, and otherwise shows
 * the store price.
 */
using UnityEngine;

public class UIcoinDoublerPopup : MonoBehaviour {
	public Transform popup;
	public UI2DSprite background;
	public UILabel buttonLabel;

	public void Open() {
		// Stopping earlier tweens first lets a new open take over from a close that is still
		// running.
		Go.killAllTweensWithTarget(popup);
		Go.killAllTweensWithTarget(background);
		background.alpha = 0;
		popup.localPosition = Vector3.down * 1500;
		this.gameObject.SetActive(true);

		Go.to(background, 0.4f, new GoTweenConfig()
			.floatProp("alpha", 0.7f)
			.setEaseType(GoEaseType.QuadOut)
		);
		Go.to(popup, 0.7f, new GoTweenConfig()
			.localPosition(Vector3.zero)
			.setEaseType(GoEaseType.BackOut)
		);
	}

	public void Close() {
		Go.killAllTweensWithTarget(popup);
		Go.killAllTweensWithTarget(background);
		// The object is kept active so the slide-out stays visible. It is deactivated only in the
		// tween's completion callback.
		this.gameObject.SetActive(true);

		Go.to(background, 0.4f, new GoTweenConfig()
			.floatProp("alpha", 0)
			.setEaseType(GoEaseType.QuadIn)
		);
		Go.to(popup, 0.7f, new GoTweenConfig()
			.localPosition(Vector3.down * 1500)
			.setEaseType(GoEaseType.BackIn)
			.onComplete(delegate(AbstractGoTween thisTween) {
				this.gameObject.SetActive(false);
			})
		);
	}

	public void RefreshButtonText() {
		string buttonText = "PURCHASED";
		if (!GameManager.Instance.playerSettings.coinDoubler) {
			// The price comes from the purchase list entry whose goodsType is coinDoubler.
			PurchaseData coinDouble = ItemDatabase.Instance.purchases.Find(x => x.goodsType == PurchaseData.GoodsType.coinDoubler);
			buttonText = coinDouble.formattedPrice;
		}
		buttonLabel.text = buttonText;
	}

	public void OnCloseBtn() {
		Close();
	}

	public void OnBuyBtn() {
		PurchaseData coinDouble = ItemDatabase.Instance.purchases.Find(x => x.goodsType == PurchaseData.GoodsType.coinDoubler);
		PurchaseManager.RequestPurchase(coinDouble);
	}
}
