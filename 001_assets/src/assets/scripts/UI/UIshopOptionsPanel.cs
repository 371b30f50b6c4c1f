/*
 * Runs the shop's options panel. It shows the submenu for the current shop mode, fills four
 * upgrade slots with costs and pip ratings, and handles taps. Slots 0 to 2 map to the displayed
 * kart's upgrades and slot 3 to the displayed driver's first upgrade, and upgradeBtns and
 * pipGroups share these indexes. An upgrade button takes two taps: the first expands it and
 * collapses the others, and the second buys the upgrade, after which the panel and shop models
 * refresh. The race number and nationality buttons edit the displayed driver directly.
 */
using UnityEngine;


public class UIshopOptionsPanel : UIsingletonAccess
{

    public UIShopMenu shop;

    public GameObject kartSubmenu;
    public GameObject driverSubmenu;
    public GameObject customizeSubmenu;
    public GameObject background;

    public UIpipController[] pipGroups;

    public UIupgradeBtnController[] upgradeBtns;

    public UILabel nationalityLabel;
    public UILabel racingNumLabel;

    public GameObject driverFitnessHelpPopup;

    /// <summary>
    /// Race numbers wrap within 0 to 99 inclusive.
    /// </summary>
    private int raceNumberMin = 0;
    private int raceNumberMax = 99;

    public void Init()
    {
        foreach (var item in upgradeBtns )
        {
            item.Init();
        }
    }

    public void Open() 
    {
        driverFitnessHelpPopup.SetActive(false);
        // The panel opens with every upgrade button collapsed without animation and no pip
        // glowing.
        CollapseAll(false);
    }

    // ---------------- Refresh Calls ------------------
    public void Refresh()
    {
        switch(shop.mode)
        {
            case UIShopMenu.MenuType.Drivers:
                driverSubmenu.SetActive(true);
                kartSubmenu.SetActive(false);
                customizeSubmenu.SetActive(false);
                background.SetActive(true);

                RefreshRaceNum();
                RefreshNationality();
            break;

            case UIShopMenu.MenuType.Karts:
                kartSubmenu.SetActive(true);
                driverSubmenu.SetActive(false);
                customizeSubmenu.SetActive(false);
                background.SetActive(true);
            break;

            case UIShopMenu.MenuType.Customize:
                customizeSubmenu.SetActive(false);
                driverSubmenu.SetActive(false);
                kartSubmenu.SetActive(false);
                background.SetActive(false);
            break;
        }

        // Kart upgrades fill the slots from index 0 in list order; slot 3 is then overwritten
        // below with the driver's upgrade.
        bool activeKart = shop.DisplayedKart.Purchased;
        int i = 0;
        foreach(Upgrade upgrade in shop.DisplayedKart.upgrades) 
        {
            upgradeBtns[i].Refresh(upgrade.Cost);
            pipGroups[i].Set(upgrade.maxPips, upgrade.Pips);

            // A slot is enabled only when its upgrade is not Maxed and the kart is Purchased.
            if(!upgrade.Maxed() && activeKart)
            {
                upgradeBtns[i].isEnabled = true;
            }
            else
            {
                upgradeBtns[i].isEnabled = false;
            }
            i++;
        }

        bool activeDriver = shop.DisplayedDriver.Purchased;
        // The driver contributes only its first upgrade, which is shown in the fourth slot.
        Upgrade upgradeDriverTechnique = shop.DisplayedDriver.upgrades[0];

        upgradeBtns[3].Refresh(upgradeDriverTechnique.Cost) ;
        pipGroups[3].Set(upgradeDriverTechnique.maxPips, upgradeDriverTechnique.Pips);
        
        if(!upgradeDriverTechnique.Maxed() && activeDriver)
        {
            upgradeBtns[3].isEnabled = true;
        }
        else
        {
            upgradeBtns[3].isEnabled = false;
        }
    }

    void RefreshRaceNum() 
    {
        racingNumLabel.text = shop.DisplayedDriver.raceNumber.ToString();
    }

    void RefreshNationality() 
    {
        nationalityLabel.text = shop.DisplayedDriver.nationality.ToString();
    }

    public void ResetUpgradeBtns() 
    {
        CollapseAll(false);
    }

    void CollapseAll(bool animated) 
    {
        for(int i=0; i<upgradeBtns.Length; i++) 
        {
            Collapse(i, animated);
        }
    }

    void Collapse(int Id, bool animated) 
    {
        upgradeBtns[Id].Collapse(animated);
        // Collapse expects pipGroups to have at least as many entries as upgradeBtns.
        pipGroups[Id].stopGlowing();
    }

    void GlowNextPip(int upgradeId){

        int pipId = 0;

        // Ids 0 to 2 are kart upgrades; any other Id reads the driver's first upgrade.
        if(upgradeId < 3)
        {
            pipId = shop.DisplayedKart.upgrades[upgradeId].Pips;
        }
        else
        {
            pipId = shop.DisplayedDriver.upgrades[0].Pips;
        }

        // The pip that glows is the next one to fill: with 2 pips bought, index 2 glows. Once the
        // count reaches the pip array length, no new pip glows.
        if(pipId < pipGroups[upgradeId].pips.Length){
            pipGroups[upgradeId].Glow(pipId);
        }


        // Every other group stops glowing, so only the chosen group can keep a glow.
        for(int i = 0; i<pipGroups.Length; i++)
        {
            if(i != upgradeId){
                pipGroups[i].stopGlowing();
            }
        }

    }

    // ---------------- Btn Events ------------------

    void OnUpgradeBtn(int Id) 
    {

    //glow the pip you're upgrading
        GlowNextPip(Id);

        // A tap on an already expanded button buys the upgrade; a tap on a collapsed one only
        // expands it.
        if(upgradeBtns[Id].expanded)
        {
            BuyUpgrade(Id);
        }
        else 
        {
            ExpandBtn(Id);
        }
    }

    void BuyUpgrade(int Id) 
    {
        bool buyUpgrade = false;

        if(Id < 3){
            buyUpgrade = shop.DisplayedKart.upgrades[Id].Buy();
        }
        else{
            buyUpgrade = shop.DisplayedDriver.upgrades[0].Buy();
        }

        // On success, the panel and shop models refresh and the next pip glows. If Buy returns
        // false, the buy-currency menu opens instead.
        if(buyUpgrade) 
        {
            AudioController.Play("buy_upgrade");

            Refresh();
            shop.RefreshModels();
            GlowNextPip(Id);
        }
        else 
        {
            UImanager.Instance.buyCurrencyMenu.Open();
        }
    }

    void ExpandBtn(int Id) 
    {
        AudioController.Play("upgradeBtn_expand");

        upgradeBtns[Id].Expand();

        for(int i= 0; i< upgradeBtns.Length; i++) 
        {
            if(i!=Id)
            {
                Collapse(i, true);
            }
        }
    }

    public void OnNextNationality()
    {
        // Steps the enum with its Next extension, then refreshes the label and the shop's models
        // so the change shows at once.
        shop.DisplayedDriver.nationality = shop.DisplayedDriver.nationality.Next<DriverData.Nationality>();
        RefreshNationality();
        shop.RefreshModels();
    }

    public void OnPrevNationality()
    {
        shop.DisplayedDriver.nationality = shop.DisplayedDriver.nationality.Previous<DriverData.Nationality>();
        RefreshNationality();
        shop.RefreshModels();
    }

    public void OnNextRaceNum()
    {
        int i = shop.DisplayedDriver.raceNumber;
        i++;
        // Wraps past the top, so 99 goes to 0.
        if( i > raceNumberMax) { i = raceNumberMin; }

        shop.DisplayedDriver.raceNumber = i;
        RefreshRaceNum();
        shop.RefreshModels();
    }

    public void OnPrevRaceNum()
    {
        int i = shop.DisplayedDriver.raceNumber;
        i--;
        // Wraps past the bottom, so 0 goes to 99.
        if( i < raceNumberMin) { i = raceNumberMax; }

        shop.DisplayedDriver.raceNumber = i;
        RefreshRaceNum();
        shop.RefreshModels();
    }

    /// <summary>
    /// The handlers map to slots as follows: engine 0, tires 1, chassis 2, driving technique 3.
    /// </summary>
    public void OnEngineUpgrade() 
    {
        OnUpgradeBtn(0);
    }

    public void OnTiresUpgrade() 
    {
        OnUpgradeBtn(1);
    }

    public void OnChassisUpgrade() 
    {
        OnUpgradeBtn(2);
    }

    public void OnPlusDrivingTechnique() 
    {
        OnUpgradeBtn(3);
    }

    public void OnDriverFitnessHelpBtn()
    {
        driverFitnessHelpPopup.SetActive(true);
    }

    public void OnDriverFitnessHelpPopupBtn()
    {
        driverFitnessHelpPopup.SetActive(false);
    }

}
