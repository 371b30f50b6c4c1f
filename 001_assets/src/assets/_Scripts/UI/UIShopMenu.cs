/*
 * Runs the shop screen, where the player browses drivers, karts grouped into generations, and
 * cosmetics grouped into categories, then buys or activates the item on show. Plain index fields
 * choose what is displayed. The Displayed* properties turn those indexes into item data from
 * itemDB and back, and currentItemId and totalItems route to the index that matches the current
 * mode. Changing mode runs SwitchTo, which resets the preview rotation and gestures, brings the
 * view back to the player's saved driver and kart, and ends in Refresh, which updates the three
 * panels and rebuilds the preview models.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIShopMenu : UImenu {
	public enum MenuType {Drivers, Karts, Customize}
	
	public UIshopTopPanel topPanel;
	public UIshopOptionsPanel optionsPanel;
	public UIShopSelectionPanel selectionPanel;
	public UIShopBtmBtnHighlight modeSelector;
	
	private ShopPreview _shopPreview;
	private List<DriverData> _playableDrivers;
	
	// currently display (selection dependant) variables
	public int driverId = 0;
	public int cosmeticId = 0;
	public int kartGenId = 0;
	/// <summary>
	/// Each kart generation keeps its own displayed index, so moving between generations returns to
	/// the kart last shown in each one; kartId reads and writes the index that matches kartGenId.
	/// </summary>
	public int vintageKartId = 0, sprintKartId = 0, superKartId = 0;	// displayed karts in each gereration
	private int _cosmeticCatagoryId = 0;
	
	private MenuType cachedMode = MenuType.Karts;
	private int cachedDriverCount = 0;
	
	
	/// <summary>
	/// Setting the mode always switches with animation; OpenAs sets it before Open, and Open then
	/// runs SwitchTo again without animation.
	/// </summary>
	public MenuType mode {
		set {
			cachedMode = value;
			SwitchTo(value, true);
		}
		get {
			return cachedMode;
		}
	}
		
	/// <summary>
	/// Looks the preview up in the scene on first use and caches it; while none exists, every read
	/// searches again and returns null.
	/// </summary>
	private ShopPreview shopPreview {
		get {
			if (_shopPreview == null) {
				_shopPreview = FindObjectOfType<ShopPreview>();
			}
			return _shopPreview;
		}
	}

	/// <summary>
	/// Built once from itemDB.drivers, keeping only Player-type drivers, so later changes to itemDB
	/// are not picked up.
	/// </summary>
	public List<DriverData> playableDrivers {
		get {
			if (_playableDrivers == null) {
				_playableDrivers = new List<DriverData>();
				
				foreach (DriverData driver in itemDB.drivers) {
					if(driver.driverType == DriverData.DriverType.Player) _playableDrivers.Add(driver);
				}
			}
			
			return _playableDrivers;
		}
	}
	
	/// <summary>
	/// Changing the category resets the item index to 0, since the old index may not exist in the
	/// new category's list.
	/// </summary>
	public int cosmeticCatagoryId {
		set {
			cosmeticId = 0;
			_cosmeticCatagoryId = value;
		}
		get { 
			return _cosmeticCatagoryId; 
		}
	}
	
	public DriverData DisplayedDriver {
		get {
			return playableDrivers[driverId];
		}
		// List.IndexOf gives -1 when the driver is not among the playable ones.
		set {
			driverId = playableDrivers.IndexOf(value);
		}
	}
	public KartData DisplayedKart {
		get {
			return itemDB.kartGenerations[kartGenId].karts[kartId];
		}
		// The generation enum value is used directly as the index into kartGenerations, and kartId
		// then stores the kart's position within that generation.
		set {
			kartGenId = (int)value.generation;
			kartId = itemDB.kartGenerations[kartGenId].karts.IndexOf(value);
		}
	}
	public CosmeticData DisplayedCosmetic {
		get {
			return itemDB.cosmetics[cosmeticCatagoryId].items[cosmeticId];
		}
		// Searches the categories in order and takes the first one containing the cosmetic. If
		// none does, the category stays unchanged and IndexOf yields -1. On a match, the
		// cosmeticCatagoryId setter resets cosmeticId before this line sets it.
		set {
			for (int i = 0; i < itemDB.cosmetics.Count; ++i) {
				if( itemDB.cosmetics[i].items.Contains(value) ) {
					cosmeticCatagoryId = i;
					break;
				}
			}
			cosmeticId = itemDB.cosmetics[cosmeticCatagoryId].items.IndexOf(value);
		}
	}
	public int kartId {
		set {
			// Only generations 0 to 2 have a stored index; for any other kartGenId the setter
			// drops the value and the getter returns 0.
			switch (kartGenId) {
			case 0:
				vintageKartId = value;
				break;
			case 1:
				sprintKartId = value;
				break;
			case 2:
				superKartId = value;
				break;
			}
		}
		get {
			int id = 0;
			
			switch (kartGenId) {
				case 0:
					id = vintageKartId;
					break;
				case 1:
					id = sprintKartId;
					break;
				case 2:
					id =superKartId;
					break;
			}
			
			return id;
		}
	}
	
	public int currentItemId {
		get {
			int id = 0;
			switch (mode) {
			case MenuType.Drivers:
				id = driverId;
				break;
			
			case MenuType.Karts:
				id = kartId;
				break;
			
			case MenuType.Customize:
				id = cosmeticId;
				break;
			}
			return id;
		}
		// Wraps by one step at either end. For example, with 5 items, 5 becomes 0 and -1 becomes
		// 4; the next and previous buttons rely on this. Values further out of range are not
		// folded back.
		set {
			switch (mode) {
			case MenuType.Drivers:
				driverId = value;
				if(driverId >= totalItems) driverId = 0;
				else if(driverId < 0) driverId = totalItems-1;
				break;
			
			case MenuType.Karts:
				kartId = value;
				if(kartId >= totalItems) kartId = 0;
				else if(kartId < 0) kartId = totalItems-1;
				break;
			
			case MenuType.Customize:				
				cosmeticId = value;
				if(cosmeticId >= totalItems) cosmeticId = 0;
				else if(cosmeticId < 0) cosmeticId = totalItems-1;
				break;
			}
		}
	}
	public int totalItems {
		get {
			int totalItems = 0;
			switch (mode) {
			case MenuType.Drivers:
				// The driver count is cached on the first read in Drivers mode and is recomputed
				// only while it is 0.
				if (cachedDriverCount == 0) cachedDriverCount = playableDrivers.Count;
				totalItems = cachedDriverCount;
				break;
			
			case MenuType.Karts:
				totalItems = itemDB.kartGenerations[kartGenId].karts.Count;
				break;
			
			case MenuType.Customize:
				totalItems = itemDB.cosmetics[cosmeticCatagoryId].items.Count;
				break;
			}
			return totalItems;
		}
	}
	
	
	public override void Init() {
		optionsPanel.Init();
		base.Init();	
	}
	
	public void Close() {
		game.playerSettings.Save();
		Close(true);
	}
	
	public void CloseWithoutTransition() {
		game.playerSettings.Save();
		Close(false);
	}
	
	public void OpenAfterPreviewLoaded(MenuType _mode) {
		gameObject.SetActive(true);
		// The coroutine is started by name, so this string must match the method name below.
		StartCoroutine("openAfterPreviewLoaded", _mode);
	}

	IEnumerator openAfterPreviewLoaded(MenuType _mode) {
		// Polls once per frame until a ShopPreview exists in the scene, then opens in the
		// requested mode.
		while (shopPreview == null) {
			Debug.Log("waiting for Shop-Preview to load...");
			yield return null;
		}
		OpenAs(_mode);
	}
	
	public void OpenAs(MenuType _mode) {
		mode = _mode;
		Open();
	}
			
	public override void  Open() {
		GameManager.Instance.TryPlayMusic("craziness loop 4");
		AudioController.Play("shop ambient 01", 0.6f, 0, 0 );
		
		base.Open();
		
		shopPreview.Open();
		
		// V2 UI changes
		UI.common.socialSidebar.CloseRankingsInstantly();
		UI.common.socialSidebar.OpenSocialButtons(0);
		optionsPanel.Open();
		UI.common.SetBackBtnText("BACK");
		UI.common.ShowBackBtn(true);
				
		// ~V2 UI changes
		
		SwitchTo(mode, false);
		Refresh();
	}

	public override void  Close(bool transition) {
		// Clears the kart spin gesture so it cannot act while the shop is closed.
		TouchKit.removeAllGestureRecognizers();
		
		AudioController.Stop("shop ambient 01", 3f);
		
		shopPreview.Close();

		
		base.Close(transition);
		// Settings are saved after the base close has run.
		game.playerSettings.Save();
	}

	void TryActiveSpinKartGesture() {
		// The spin gesture is added from a tween callback, which can fire after the shop has been
		// deactivated; this check stops a recognizer from being added at that point.
		if (!gameObject.activeInHierarchy) {
			Debug.Log("Ignoring request to activate spinning kart becuase the shop is not active!");
			return;
		}
		
		// kart spin test
		var oneFingerRotation = new TKOneFingerRotationRecognizer();
			
		// get position of kart container on screen
		float xPos = shopPreview.shopCam.GetComponent<Camera>().WorldToScreenPoint(shopPreview.kartContainer.position).x;
		
		// Only the x screen position of the kart container is passed; y is 0.
		oneFingerRotation.targetPosition = new Vector2(xPos, 0);
		oneFingerRotation.gestureRecognizedEvent += (r) => {
			// Each recognized rotation spins the kart container about the vertical axis by the
			// gesture's rotation delta.
			shopPreview.kartContainer.Rotate(Vector3.down, oneFingerRotation.deltaRotation);
		};
		
		TouchKit.addGestureRecognizer(oneFingerRotation);
	}
	
	public void SwitchTo(MenuType mode, bool animated) {
		// Removing every recognizer first keeps at most one spin gesture alive, since Karts and
		// Customize modes add a new one on each switch.
		TouchKit.removeAllGestureRecognizers();
		
		if (mode == MenuType.Karts || mode == MenuType.Customize) {
			// Turns the kart back to its default rotation over 0.5 seconds; in Karts and Customize
			// modes the spin gesture is added once that tween finishes.
			Go.to(shopPreview.kartContainer, 0.5f, new GoTweenConfig().setEaseType(GoEaseType.SineInOut).localRotation(Quaternion.identity, false).onComplete(thisTween => {
				TryActiveSpinKartGesture();
			}));
		}	
		else {
			Go.to(shopPreview.kartContainer, 0.5f, new GoTweenConfig().setEaseType(GoEaseType.SineInOut).localRotation(Quaternion.identity, false));
		}
		
		// The view is brought back to the driver and kart saved in player settings, so browsing
		// without choosing does not carry across mode switches.
		if (DisplayedDriver != game.playerSettings.Driver) DisplayedDriver = game.playerSettings.Driver;
		if (DisplayedKart != game.playerSettings.Kart) DisplayedKart = game.playerSettings.Kart;
		
		// move to cosmetic for driver selected helmet if in customize mode
		if (mode == MenuType.Customize) DisplayedCosmetic = DisplayedDriver.SelectedHelmet;
		
		shopPreview.SwitchTo(mode, animated);
		modeSelector.SwitchTo(mode, animated);
		optionsPanel.ResetUpgradeBtns();
		
		Refresh();
	}
	
	public void Refresh() {		
		topPanel.Refresh(mode);
		optionsPanel.Refresh();
		selectionPanel.Refresh();
		RefreshModels();
		
		UI.common.driverLives.Refresh(DisplayedDriver);
	}
	
	public void RefreshModels() {
		// Previewed cosmetics are applied to the clones rather than to the displayed items.
		// Helmets, racing suits and any unlisted type go onto the driver; chassis colour and
		// decals go onto the kart.
		KartData kartToDisplay = DisplayedKart.Clone();
		DriverData driverToDisplay = DisplayedDriver.Clone();
		
		if (mode == MenuType.Customize && DisplayedCosmetic != null) {
			switch (DisplayedCosmetic.cosmeticType) {
			
				case CosmeticData.CosmeticType.Helmet:
				case CosmeticData.CosmeticType.RacingSuit:
				default:
					driverToDisplay.ApplyCosmetic(DisplayedCosmetic);
					break;
				
				case CosmeticData.CosmeticType.ChassisColor:
				case CosmeticData.CosmeticType.KartDecals:
					kartToDisplay.ApplyCosmetic(DisplayedCosmetic);
					break;	
			}
		}
		
		
		// spawn preview kart and driver
		shopPreview.ShowPreviewKart(kartToDisplay, driverToDisplay.raceNumber);
		// The driver's cosmetic focus is shown only in Drivers mode.
		bool showCosmeticFocus = mode == MenuType.Drivers;
		shopPreview.ShowPreviewDriver(driverToDisplay, showCosmeticFocus);
	}
	
	public void SelectionUnavailable() {
		Debug.Log("DISPLAY POPUP: saying you need better license to drive this kart");
	}
	
	public void ActivateSelection() {
		switch (mode) {
		case MenuType.Drivers:
			DisplayedDriver.Activate();
			break;
		
		case MenuType.Karts:
			DisplayedKart.Activate();
			break;
		
		case MenuType.Customize:
			DisplayedCosmetic.Activate(DisplayedDriver, DisplayedKart);
			break;
		}
		
		Refresh();
	}
	public void DeactivateSelection() {
		Refresh();
	}
	
	public void BuySelection() {
		switch (mode) {
		case MenuType.Drivers:
			// Activation follows only when Buy returns true; a failed purchase still refreshes the
			// panels.
			if (DisplayedDriver.Buy()) {
				AudioController.Play("buy_driver");
				DisplayedDriver.Activate();
			}
			break;
		
		case MenuType.Karts:
			if (DisplayedKart.Buy()) {
				AudioController.Play("buy_kart");
				DisplayedKart.Activate();
			}
			break;
		
		case MenuType.Customize:
			if (DisplayedCosmetic.Buy()) {
				AudioController.Play("buy_cosmetic");
				DisplayedCosmetic.Activate(DisplayedDriver, DisplayedKart);
			}
			break;
		}
		
		Refresh();
	}
	
	public void OnNextClass() {
		switch (mode) {
			
			case MenuType.Drivers:
				break;
					
			case MenuType.Karts:
				// Kart generations wrap around; for example, with 3 generations, index 2 goes to
				// 0.
				kartGenId++;
				
				// loop karts
				if(kartGenId >= itemDB.kartGenerations.Count) kartGenId = 0;
				break;
				
			case MenuType.Customize:
				// The category setter resets cosmeticId to 0. While kartGenId is 0, category index
				// 3 is stepped over, so 2 goes to 4; stepping past the last category wraps to 0.
				cosmeticCatagoryId++;
				if (kartGenId == 0 && cosmeticCatagoryId == 3) cosmeticCatagoryId++;
				if(cosmeticCatagoryId >= itemDB.cosmetics.Count) cosmeticCatagoryId = 0;
				break;
		}
		
		Refresh();
	}
	
	public void OnPrevClass() {
		switch (mode) {
			
			case MenuType.Drivers:
				break;
					
			case MenuType.Karts:
				kartGenId--;
				
				// loop karts
				if(kartGenId < 0) kartGenId = itemDB.kartGenerations.Count-1;
				break;
				
			case MenuType.Customize:
				cosmeticCatagoryId--;
				// While kartGenId is 0, stepping back from category 0 lands on 2 instead of the
				// last category.
				if (kartGenId == 0 && cosmeticCatagoryId < 0) cosmeticCatagoryId = 2;
				if(cosmeticCatagoryId < 0) cosmeticCatagoryId = itemDB.cosmetics.Count-1;
				break;
		}
		
		Refresh();
	}
	
	public void OnDriversBtn() {
		mode = MenuType.Drivers;
	}
	public void OnKartsBtn() {
		mode = MenuType.Karts;
	}
	public void OnCustomizeBtn() {
		mode = MenuType.Customize;
	}
	
	public void OnBackButton() {
		// Opens the mode menu before closing the shop with a transition.
		UI.OpenMenu(UImanager.State.modeMenu);
		Close(true);
	}
}
