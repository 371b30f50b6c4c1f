/*
 * Places a player's portrait and name on the single-player level map, at the node for that
 * player's round. Other players get a profile photo texture, or the map's default portrait, and a
 * shortened uppercase name. The local player gets the selected helmet sprite and "ME", placed at
 * the current round clamped to the playable range. A static helper renders a helmet model into a
 * new sprite using a temporary camera and render texture.
 */
using UnityEngine;

public class UIplayerPortrait : MonoBehaviour
{
    public UITexture portraitTex;
    public UI2DSprite portraitSprite;

    public UILabel nameLabel;

    /// <summary>
    /// Not serialized, so at runtime it only holds the round stored by the last Apply.
    /// </summary>
    [System.NonSerialized]
    public int currentRound;

    public void Apply(GameServices.PlayerData player) 
    {
        Texture2D defaultPortrait = UImanager.Instance.modeMenu.singleplayerMenu.levelMap.portraits.defaultPortrait;
        // Uses the level map's default portrait when the player has no profile photo.
        Texture2D img = player.profilePhoto ?? defaultPortrait;

        portraitTex.mainTexture = img;
        portraitTex.alpha = 1f;
        portraitSprite.alpha = 0f;

        string playerNameSantized = player.displayName;
        // Names longer than 20 characters are cut to their first 20 characters before being
        // uppercased.
        if (playerNameSantized.Length > 20)
            playerNameSantized = playerNameSantized.Substring (0, 20);
        
        nameLabel.text = playerNameSantized.ToUpper ();

        var levelMapNodes = UImanager.Instance.modeMenu.singleplayerMenu.levelMap.nodes;
        // The node list is zero-based and round numbers start at 1, so round 1 uses node 0.
        UILevelMapNode node = levelMapNodes [player.roundNum - 1].GetComponent<UILevelMapNode>();

        transform.position = node.portraitAnchor.position;
        transform.localScale = Vector3.one * 0.8f;
        currentRound = player.roundNum;
    }

    public void RefreshAsLocalPlayer()
    {
        // Any exception while reading settings or map nodes is logged, not rethrown, and whatever
        // was already set before it stays in place.
        try
        {
            var sprite = GameManager.Instance.playerSettings.Driver.SelectedHelmet.iconSprite;
            
            // If no helmet icon is available, the previous sprite stays in place.
            if(sprite != null) {
                portraitSprite.sprite2D = sprite;
            }
            
            portraitTex.alpha = 0f;
            portraitSprite.alpha = 1f;

            nameLabel.text = "ME";

            var levelMapNodes = UImanager.Instance.modeMenu.singleplayerMenu.levelMap.nodes;

            int currentRound = GameManager.Instance.playerSettings.currentRound.roundNumber;
            int maxRoundPlayableRN = Mathf.Min(GameManager.Instance.maxRoundPlayable, RoundDatabase.Instance.GetHighestAvailableRound().roundNumber);
            // Clamps to the range from 1 to the lower of the game's maximum playable round and the
            // highest available round; round 9 with a limit of 6 is shown at round 6.
            currentRound = Mathf.Clamp(currentRound, 1, maxRoundPlayableRN);

            // During the tutorial, the portrait is always placed on the first node.
            if(Tutorial.active) currentRound = 1;

            // If the clamp's upper limit is below 1, the round can come out as 0 or less; Max
            // keeps the index at 0.
            UILevelMapNode node = levelMapNodes[Mathf.Max(0, currentRound - 1)].GetComponent<UILevelMapNode>();
            
            transform.position = node.portraitAnchor.position;
            transform.localScale = Vector3.one * 0.8f;
        }
        catch(System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    // must be on the helmet object
    public static Sprite GenerateDriverHelmetSprite(GameObject helmetGameObject) 
    {
        // The helmet is moved to layer 30 so that a culling mask holding only that layer renders
        // nothing else. Its original layer is saved and restored at the end.
        int HELMET_TEMP_LAYER = 30;
        int HELMET_INITIAL_LAYER = helmetGameObject.layer;

        helmetGameObject.layer = HELMET_TEMP_LAYER;

        GameObject newCameraGO = new GameObject("DriverHeadRTT Camera", new System.Type[]{typeof(Camera)});
        Camera helmetCam = newCameraGO.GetComponent<Camera>();
        helmetCam.transform.parent = helmetGameObject.transform;
        helmetCam.transform.localPosition = new Vector3(0, 0, -3);
        // Forward becomes the negated offset direction: (0,0,-3) normalized and negated is
        // (0,0,1), and it is applied as a world-space direction.
        helmetCam.transform.forward = -helmetCam.transform.localPosition.normalized;

        helmetCam.orthographic = false; // projection, not orthographic
        helmetCam.clearFlags = CameraClearFlags.SolidColor;
        helmetCam.backgroundColor = new Color(0,0,0,0); // transparent black background
        helmetCam.nearClipPlane = 0.1f;
        helmetCam.farClipPlane = 6f;
        helmetCam.cullingMask = 1 << HELMET_TEMP_LAYER; // only render stuff on the same layer the helmet is on


        // The size is read before a target texture is assigned, so it is the camera's screen-sized
        // viewport.
        int w = helmetCam.pixelWidth;
        int h = helmetCam.pixelHeight;

        // A temporary render texture comes from a pool and must be returned with ReleaseTemporary,
        // which happens below once the pixels are read.
        RenderTexture targetTexture = RenderTexture.GetTemporary(w, h);
        helmetCam.targetTexture = targetTexture;

        int[] childLayers = new int[helmetGameObject.transform.childCount];
        int childIndex = 0;
        // Iterating the transform visits direct children only; each child's layer is saved by
        // index so the restore loop can put it back.
        foreach(Transform child in helmetGameObject.transform) 
        {
            childLayers[childIndex++] = child.gameObject.layer;
            child.gameObject.layer = HELMET_TEMP_LAYER;
        }
        
        helmetCam.Render();
        // ReadPixels copies from the active render texture, so the target is made active straight
        // after the render.
        RenderTexture.active = targetTexture;

        Texture2D toTexture = new Texture2D(w, h);
        toTexture.ReadPixels(new Rect(0,0,w,h), 0, 0);// read pixels from the camera render in the fully blank rendertexture
        toTexture.Apply();

        targetTexture.DiscardContents();
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(targetTexture);
        targetTexture = null;

        // A zero pivot puts the sprite's origin at its bottom-left corner.
        Sprite newHelmetSprite = Sprite.Create(toTexture, new Rect(0,0,w,h), Vector2.zero);

        childIndex = 0;
        foreach(Transform child in helmetGameObject.transform) 
        {
            child.gameObject.layer = childLayers[childIndex++];
        }

        // The temporary camera is removed at once, after its single render.
        DestroyImmediate(helmetCam.gameObject);
        
        helmetGameObject.layer = HELMET_INITIAL_LAYER; // restore proper layering

        return newHelmetSprite;
    }
}
