/*
 * Fills one sidebar row from a player record: the local player gets their selected helmet icon,
 * and others get their profile photo texture, along with rank, round and a shortened name.
 */
using UnityEngine;
 
public class UIsocialSidebarItem : MonoBehaviour
{
    public UITexture profilePhotoTex;
    public UI2DSprite profilePhotoSprite;
    public UILabel rankLabel;
    public UILabel nameLabel;
    public UILabel roundLabel;
    public UISocialSidebar.PlayerData playerData;
 
    public void Refresh(UISocialSidebar.PlayerData data)
    {
        playerData = data;
        // Only one of the two image widgets is visible at a time, switched by alpha; if the helmet
        // has no icon, the sprite keeps its previous image.
        if (playerData.isLocal)
        {
            Sprite icon = GameManager.Instance.playerSettings.Driver.SelectedHelmet.iconSprite;
            if (icon != null)
                profilePhotoSprite.sprite2D = icon;
            profilePhotoTex.alpha = 0f;
            profilePhotoSprite.alpha = 1f;
        }
        else
        {
            profilePhotoTex.mainTexture = playerData.profilePhoto;
            profilePhotoTex.alpha = 1f;
            profilePhotoSprite.alpha = 0f;
        }
        rankLabel.text = playerData.rankAmongFriends.ToString() + ".";

        // Round numbers outside 1 to the maximum playable round are clamped, and the tutorial
        // always shows round 1.
        int roundNum = Mathf.Clamp(playerData.roundNum, 1, GameManager.Instance.maxRoundPlayable);
        if (Tutorial.active)
            roundNum = 1;

        roundLabel.text = GameManager.Instance.roundPrefix + " " + roundNum.ToString();

        string displayName = playerData.displayName.ToUpper();
        // Names are uppercased and cut to 14 characters, so a 20-character name keeps only its
        // first 14.
        if (displayName.Length > 14)
        {
            displayName = displayName.Substring(0, 14);
        }
        nameLabel.text = displayName;
    }
}
