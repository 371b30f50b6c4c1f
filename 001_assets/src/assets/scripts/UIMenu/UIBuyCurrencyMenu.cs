/*
 * Gem shop popup that lists one purchasable item for each purchase in the item database. The list
 * is built lazily on the first Open, or rebuilt whenever the product list arrives. Each built item
 * is linked back to its purchase record so Refresh can update it. Open and Close slide the popup
 * between 1500 units below and its rest position while fading the background between 0 and 0.5.
 * GiftGems and GiftCoins credit the player and leave the visual count-up to the currency display.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
	
public class UIBuyCurrencyMenu : MonoBehaviour {
		/// <summary>
		/// Serialized start state of the free gems entry; BuildMenu applies it and
		/// FreeGemsSetActive changes it.
		/// </summary>
		[SerializeField] bool freeGems = false;
		
		public Transform popup;
		public UI2DSprite background;
		public float itemSpacing;
		public GameObject itemPrefab;
		
		public UIGrid itemsContainer;
		public UIPanel scrollingPanel;
		public GameObject freeGemsItem;

		/// <summary>
		/// Set by BuildMenu; Open builds the list only while this is false.
		/// </summary>
		private bool buildCompleted = false;
	
		/// <summary>
		/// Puts the popup into the hidden start state that ShowMenu animates from.
		/// </summary>
		public void Init() {
			gameObject.SetActive(false);
			popup.localPosition = Vector3.down * 1500;
			background.alpha = 0;
		}

		public void Open() {
			if (buildCompleted == false) {
				BuildMenu(()=>{
					ShowMenu();
				});
			}
			else {
				ShowMenu();
			}
		}


		private void ShowMenu() {
			AudioController.Play("open door 1");
			AudioController.Play("treasure coin 1", 0.3f, 0.35f, 0f);

			gameObject.SetActive(true);
			Go.to(popup, 0.4f, new GoTweenConfig().localPosition(Vector3.zero)
			          .setEaseType(GoEaseType.QuadOut)
				);
	
			Go.to(background, 0.4f, new GoTweenConfig().floatProp("alpha", 0.5f)
			          .setEaseType(GoEaseType.QuadOut)
				);
		}
	
		public void Close() {
			AudioController.Play("close door 1");
			
			Go.to(popup, 0.4f, new GoTweenConfig().localPosition(Vector3.down * 1500)
			          .setEaseType(GoEaseType.QuadIn)
				.onComplete((thisTween) => {
					gameObject.SetActive(false);
				})
			);
			
			Go.to(background, 0.4f, new GoTweenConfig().floatProp("alpha", 0f)
			          .setEaseType(GoEaseType.QuadIn)
			);
		}
	
		public void Refresh() {
			foreach (PurchaseData purchase in ItemDatabase.Instance.purchases) {
				// A purchase gets a menu item only once the list is built, so entries without one
				// are skipped.
				if (purchase.menuItem != null) {
					purchase.menuItem.Refresh();
				}
			}
		}
		public void FreeGemsSetActive(bool state) {
			freeGems = state;
			freeGemsItem.SetActive(freeGems);
			// Makes the grid lay its items out again, with or without the free gems entry.
			itemsContainer.repositionNow = true;
		}

		/// <summary>
		/// Scrolls the panel so the item sits at its centre. Corners 0 and 2 are opposite corners
		/// of the panel, so their midpoint is the centre. The item's offset from that centre,
		/// measured in the panel's local space, is then subtracted from the panel position.
		/// </summary>
		public void JumpToItem(UIiapItem item) {
			//scrolling
			Vector3[] corners = scrollingPanel.worldCorners;
			Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;
			
			Transform t = scrollingPanel.transform;
			Vector3 offset = t.InverseTransformPoint(item.transform.position) - t.InverseTransformPoint(panelCenter);
			Vector3 before = t.localPosition;
			Vector3 after = before - offset;

			//set left limit
			after.x = Mathf.Clamp(after.x, float.NegativeInfinity, 0);

			SpringPanel.Begin(scrollingPanel.gameObject, after, 13f);
			item.Highlight();
		}

		public void OnProductListReceived() {
			UImanager.Instance.popups.coinDoubler.RefreshButtonText();
			//rebuild teh menu
			if (buildCompleted) {
				foreach (PurchaseData purchase in ItemDatabase.Instance.purchases) {
					Destroy(purchase.menuItem.gameObject);
				}
				
			}
			BuildMenu(null);
			
		}

		private void BuildMenu(System.Action OnComplete) {
			Debug.Log("Building purchase-menu...");
			freeGemsItem.SetActive(freeGems);
			
			foreach (PurchaseData purchase in ItemDatabase.Instance.purchases) {
				GameObject go = Instantiate(itemPrefab);
				go.transform.parent = itemsContainer.transform;
				go.transform.localScale = Vector3.one;
				go.transform.localRotation = Quaternion.identity;

				// Each new child flags the grid to reposition.
				itemsContainer.repositionNow = true;
				
				UIiapItem item = go.GetComponent<UIiapItem>();
				item.Init(purchase);
				
				purchase.menuItem = item;
			}
			buildCompleted = true;
			
			if (OnComplete != null) OnComplete();
		}

		public void GiftGems(int amount, Vector3 fromPos) {
			// The displayed amount is read before the balance changes, so the display can count up
			// from it to the new total.
			int fromAmount = UImanager.Instance.common.currencyDisplay.gemsDisplayed;
			GameManager.Instance.playerSettings.gems += amount;
			
			UImanager.Instance.common.currencyDisplay.AddCurrencyAnim(fromAmount, fromPos, CurrencyType.gems);
		}
		
		public void GiftCoins(int amount, Vector3 fromPos) {
			int from = UImanager.Instance.common.currencyDisplay.coinsDisplayed;
			GameManager.Instance.playerSettings.AddCoins(amount, true);
			
			UImanager.Instance.common.currencyDisplay.AddCurrencyAnim(from, fromPos, CurrencyType.coins);
		}

		public void OnCloseBtn() {
			Close();
		}
		
		public void OnFreeGemsBtn() {
			Debug.Log("opening Free Gems popup...");
		}
	}
