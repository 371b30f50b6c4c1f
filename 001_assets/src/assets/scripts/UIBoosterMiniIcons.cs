/*
 * Shows one mini icon per booster held in the player settings and hides the whole strip during a
 * multiplayer race.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBoosterMiniIcons : MonoBehaviour {
	
	public List<UI2DSprite> iconSprites;
	
        /// <summary>
        /// All sprites are hidden first, then filled in booster order, so iconSprites needs at
        /// least as many entries as there are boosters.
        /// </summary>
        public void Refresh()
        {
            foreach(UI2DSprite sprite in iconSprites)
            {
                sprite.alpha = 0;
            }

            int i = 0;
            foreach(Booster booster in GameManager.Instance.playerSettings.boosters)
            {
                iconSprites[i].sprite2D = booster.iconSprite;
                iconSprites[i].alpha = 1;
                i++;
            }

            if (RaceManager.Instance != null && RaceManager.Instance.IsMultiplayer)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
            }
        }
	
}
