/*
 * Sets the shop's heading and subheading for the current mode, and enables the kart-generation
 * arrow buttons in every mode except the drivers view. Drivers show only the driver name. Karts
 * show the generation followed by " CLASS" above the class and kart name, all uppercased.
 * Customize shows the cosmetic type and its name. For an unmatched mode, both labels are set to
 * empty.
 */
using UnityEngine;

public class UIshopTopPanel : UIsingletonAccess
{

    public UILabel headingLabel;
    public UILabel subheadingLabel;

    public UIButton prevKartGenBtn;
    public UIButton nextKartGenBtn;

    public UIShopMenu shop;

    public void Refresh(UIShopMenu.MenuType mode)
    {
        string heading = string.Empty;
        string subheading = string.Empty;

        switch(mode)
        {
            case UIShopMenu.MenuType.Drivers:
                nextKartGenBtn.isEnabled = false;
                prevKartGenBtn.isEnabled = false;

                heading = shop.DisplayedDriver.displayName;
                subheading = string.Empty;
            break;

            case UIShopMenu.MenuType.Karts:
                nextKartGenBtn.isEnabled = true;
                prevKartGenBtn.isEnabled = true;

                string genDisplayName = shop.DisplayedKart.generation.GetDisplayName();
                string className = shop.DisplayedKart.Class.GetDisplayName();
                string name = shop.DisplayedKart.displayName;

                // For generation "Pro", class "Sport" and kart "Bolt", the heading is "PRO CLASS"
                // and the subheading is "SPORT BOLT".
                heading = genDisplayName.ToUpper() + " CLASS";
                subheading = className.ToUpper() + " " + name.ToUpper();
            break;

            case UIShopMenu.MenuType.Customize:
                nextKartGenBtn.isEnabled = true;
                prevKartGenBtn.isEnabled = true;

                heading = shop.DisplayedCosmetic.cosmeticType.GetDisplayName();
                subheading = shop.DisplayedCosmetic.displayName;
            break;
        }

        headingLabel.text = heading;
        subheadingLabel.text = subheading;
    }
}
