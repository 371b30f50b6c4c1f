/*
 * Paints a track minimap into a texture on the CPU and moves one marker per racer over it.
 * GenerateFromTrack fits a padded rectangle around the centre spline's nodes and sizes a texture
 * at scale pixels per world unit. It paints a background, stamps discs along the spline and across
 * the start, optionally blurs, and shows the result on a UI sprite sized to the texture. Update
 * maps each racer's world x and z into that sprite with the same centre and scale, so markers line
 * up with the drawn track. Open must run before Update or Close, as it creates the marker
 * dictionary and builds the map.
 */
using BrameRel;
using BrameRel.RaceTrack;
using UnityEngine;
using System.Collections.Generic;

public class MiniMapHUD : MonoBehaviour
{
    /// <summary>
    /// Pixels per world unit, shared by the texture build and by marker placement in Update.
    /// </summary>
    public float scale = 2;
    /// <summary>
    /// World units added beyond the outermost spline nodes on every side.
    /// </summary>
    public float padding = 20;
    public Color lineColor = new Color(1, 1, 1, 0.5f);
    public Color startLineColor = new Color(1, 1, 1, 0.75f);
    public Color backgroundColor = new Color(0, 0, 0, 0.25f);

    public int blurRadius = 2;
    /// <summary>
    /// Disc radius in pixels for track samples; startLineThickness plays the same part for the
    /// start line.
    /// </summary>
    public int lineThickness = 6;
    public int startLineThickness = 5;
    public float markerScalePlayer = 0.6f;
    public float markerScaleOpponent = 0.45f;
    /// <summary>
    /// When set, markers follow the racer's track marker instead of the vehicle's own position.
    /// </summary>
    public bool snapToCentre = true;

    public Sprite overrideSpritePlayer;
    public Sprite overrideSpriteOpponent;

    public UI2DSprite targetUISprite;

    public int testRoundIndex;
    
    private Dictionary<Racer, UI2DSprite> racerSprites;

    /// <summary>
    /// Centre of the padded track rectangle, with world x and z stored as x and y.
    /// </summary>
    private Vector2 trackWorldCentre;
    private Vector2 trackWorldDimensions;

    public void Open()
    {
        racerSprites = new Dictionary<Racer, UI2DSprite>();

        var round = GameManager.Instance.playerSettings.currentRound;        
        GenerateFromTrack(round.track);
    }

    public void Close()
    {
        foreach(var ui in racerSprites.Values)
        {
            DestroyImmediate(ui.gameObject);
        }

        racerSprites.Clear();
    }

    void Update()
    {
        var raceMgr = RaceManager.Instance;

        var remaining = raceMgr.Racers.Count;
        foreach (var racer in raceMgr.Racers)
        {
            // A racer seen for the first time only gets its marker this frame. It is positioned
            // from the next frame on.
            if (!racerSprites.ContainsKey(racer))
            {
                var markerScale = 0f;
                if (racer.IsLocalHuman())
                    markerScale = markerScalePlayer;
                else
                    markerScale = markerScaleOpponent;

                var sprite = racer.IsLocalHuman() ? overrideSpritePlayer : overrideSpriteOpponent;
                // Falls back to the racer's selected helmet icon when no override is set for that
                // kind of racer.
                if (sprite == null)
                    sprite = racer.DriverData.SelectedHelmet.iconSprite;

                var obj = new GameObject("marker", typeof (UI2DSprite));
                obj.layer = 5;

                // Parenting to the map sprite makes the positions set below local to it.
                obj.transform.parent = targetUISprite.transform;
                
                var ui = obj.GetComponent<UI2DSprite>();
                ui.pivot = UIWidget.Pivot.Center;
                ui.transform.localScale = new Vector3(markerScale, markerScale, 1);
                ui.depth = targetUISprite.depth + 1;
                ui.sprite2D = sprite;
                racerSprites.Add(racer, ui);
            }
            else
            {
                var sprite = racerSprites[racer];

                var pos = racer.Vehicle.transform.position;
                if (snapToCentre)
                {
                    pos = racer.RaceLogic.TrackMarker.pos;
                }

                // World x maps to local x and world z to local y, each offset from the track
                // centre and multiplied by scale, matching the pixel mapping in GenerateFromTrack.
                sprite.transform.localPosition = new Vector3(
                    (targetUISprite.localCenter.x) + ((pos.x - trackWorldCentre.x) * scale),
                    (targetUISprite.localCenter.y) + ((pos.z - trackWorldCentre.y) * scale),
                    -1);

                // The local human draws above every opponent, and a lower position number draws
                // above those behind. Example: map depth 2 and 4 racers give position 1 depth 5,
                // position 3 depth 3 and the local human depth 7.
                if (racer.IsLocalHuman())
                {
                    sprite.depth = targetUISprite.depth + remaining + 1;
                }
                else
                {
                    sprite.depth = targetUISprite.depth + remaining - racer.RacePosition;
                }

                if (racer.UseErrorBot)
                {
                    sprite.color = Color.white;
                }
                else
                {
                    sprite.color = Color.white;
                }
            }
        }
    }

    [ContextMenu("Test Generate")]
    public void TestGenerate()
    {
        var round = RoundDatabase.Instance.roundGroups[0].rounds[testRoundIndex];

        GenerateFromTrack(round.track);
    }

    public void GenerateFromTrack(BrameRel.RaceTrack.RaceTrack track)
    {
        // Falls back to a UI2DSprite on this object. Without either, it logs an error and builds
        // nothing.
        if (targetUISprite == null)
        {
            targetUISprite = GetComponent<UI2DSprite>();

            if(targetUISprite == null)
            {
                Debug.LogError("[MiniMapHUD] No target UI sprite set!");
                return;
            }
        }

        // find world positions of the edge of the track
        float minX = 99999;
        float maxX = -99999;

        float minY = 99999;
        float maxY = -99999;

        // Only the spline's nodes, not interpolated points between them, set the rectangle.
        foreach(var node in track.centreSpline.nodes)
        {
            minX = Mathf.Min(minX, node.pos.x - padding);
            maxX = Mathf.Max(maxX, node.pos.x + padding);
            minY = Mathf.Min(minY, node.pos.z - padding);
            maxY = Mathf.Max(maxY, node.pos.z + padding);
        }

        // we now have the world rectangle of the track + padding
        // lets create a texture that will fit this rectangle, with a scaled resolution

        trackWorldCentre = new Vector2((maxX + minX) / 2, (maxY + minY) / 2);
        trackWorldDimensions = new Vector2(maxX - minX, maxY - minY);

        // Example: nodes spanning x -100 to 300 and z 0 to 200 with padding 20 give a 440 by 240
        // rectangle centred on (100, 100). Scale 2 then makes an 880 by 480 texture.
        var width = Mathf.RoundToInt(trackWorldDimensions.x * scale);
        var height = Mathf.RoundToInt(trackWorldDimensions.y * scale);

        var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);

        // fill with the background colour
        for(var y=0; y<texture.height; y++)
        {
            for (var x = 0; x < texture.width; x++)
            {
                texture.SetPixel(x, y, backgroundColor);
            }
        }

        // walk the track and draw pixels based on positions in the minimap rectangle

        var trackWalkStep = 0.01f;
        var trackWalkPos = 0f;

        // Samples every 0.01 of the spline parameter, up to but not including MaxT. The texture
        // centre stands for trackWorldCentre, so each sample lands at half size plus its scaled
        // offset.
        while (trackWalkPos < track.centreSpline.MaxT)
        {
            var node = track.centreSpline.Interpolate(trackWalkPos);

            var pX = Mathf.RoundToInt((texture.width / 2f) + ((node.pos.x - trackWorldCentre.x) * scale));
            var pY = Mathf.RoundToInt((texture.height / 2f) + ((node.pos.z - trackWorldCentre.y) *  scale));

            RenderFatPixel(pX, pY, lineThickness, lineColor, texture);

            trackWalkPos += trackWalkStep;
        }

        // calculate a start/finish line, 20 units wide centered on the spline
        var startNode = track.centreSpline.Interpolate(0);

        // The two ends lie 10 units either side of the start point along its right vector.
        var startR = startNode.pos - startNode.right * 10;
        var startL = startNode.pos + startNode.right * 10;

        var startW = startR;
        // Walks one world unit at a time from startR toward startL, so 20 discs are stamped, at
        // distances 0 to 19.
        while (Vector3.Distance(startW, startR) < 20)
        {
            var pX = Mathf.RoundToInt((texture.width / 2f) + ((startW.x - trackWorldCentre.x) * scale));
            var pY = Mathf.RoundToInt((texture.height / 2f) + ((startW.z - trackWorldCentre.y) * scale));

            RenderFatPixel(pX, pY, startLineThickness, startLineColor, texture);

            startW += (startL - startR).normalized;
        }        

        // blur texture
        if(blurRadius > 0)
            GaussianBlur.BlurTextureRGBA(texture, blurRadius);

        // commit texture changes
        texture.Apply();

        // assign the texture to the UI element
        targetUISprite.sprite2D = Sprite.Create(texture, new Rect(0, 0, width, height), Vector2.zero);
        targetUISprite.depth = 2;
        // Sizing the widget to the texture keeps one pixel per widget unit, which the marker
        // positions in Update rely on.
        targetUISprite.width = width;
        targetUISprite.height = height;
        targetUISprite.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets each pixel within pRad of (px, py) inside a square clipped to the texture. The upper
    /// loop bounds are exclusive: for pRad 6 at px 10, x runs from 4 to 15.
    /// </summary>
    static void RenderFatPixel(int px, int py, int pRad, Color color, Texture2D tex)
    {
        var origin = new Vector2(px, py);

        for (var y = Mathf.Max(0, py - pRad); y < Mathf.Min(tex.height, py + pRad); y++)
        {
            for (var x = Mathf.Max(0, px - pRad); x < Mathf.Min(tex.width, px + pRad); x++)
            {
                if (Vector2.Distance(new Vector2(x, y), origin) <= pRad)
                {
                    tex.SetPixel(x, y, color);
                }
            }
        }
    }
   
}
