/*
 * Builds a track minimap out of real geometry. GenerateFromTrack clears any earlier output, lofts
 * a flat ribbon mesh along the track's centre spline and places a start-line quad at the spline
 * start. It then rescales and recentres this object so the map spans a chosen share of a camera's
 * view. When renderToTexture is set, RenderToTexture draws the object once through its own
 * orthographic camera on layer 30 into a temporary render texture, which a UI texture then shows.
 * The camera and texture stay in fields until DestroyRenderCam and DestroyTextures are called, and
 * DestroyMeshes removes the geometry.
 */
using BrameRel;
using BrameRel.RaceTrack;
using UnityEngine;
using System.Collections.Generic;

public class MiniMap : MonoBehaviour
{
    /// <summary>
    /// Multiplies spline positions only. trackWidth is added after scaling, so the ribbon width
    /// stays in mesh units.
    /// </summary>
    public float scale = 0.5f;
    public float trackWidth = 10;
    public Material trackMaterial;
    public Material startLineMaterial;
    public int sortingOrder = 1;
    /// <summary>
    /// The track uses this queue and the start line uses this plus one, so the start line draws
    /// after the track.
    /// </summary>
    public int renderQueue = 3000;
    /// <summary>
    /// Share of the camera's half visible width that the map's width is fitted to in
    /// GenerateFromTrack.
    /// </summary>
    public float screenWidth = 1;

    public int testRoundIndex;

    public bool renderToTexture;
    public UITexture targetUISprite;
    private Camera renderCam;
    private RenderTexture tempRenderTexture;

    [ContextMenu("Test Generate")]
    public void TestGenerate()
    {
        var round = RoundDatabase.Instance.roundGroups[0].rounds[testRoundIndex];

        // When several orthographic cameras exist, the last one in the returned array wins. It is
        // only used if renderToTexture is set.
        var allCams = GameObject.FindObjectsOfType<Camera>();
        Camera ortho = null;
        foreach (var cam in allCams)
            if (cam.orthographic)
                ortho = cam;

        GenerateFromTrack(round.track, Camera.main, ortho);
    }

    public void GenerateFromTrack(BrameRel.RaceTrack.RaceTrack track, Camera cam, Camera existingUICamera)
    {
        // Removes the earlier mesh, renderer and start child first, so regenerating never stacks
        // start markers or keeps old meshes.
        DestroyMeshes();

        var meshFilter = gameObject.EnsureComponent<MeshFilter>();
        var meshRenderer = gameObject.EnsureComponent<MeshRenderer>();

        trackMaterial.renderQueue = renderQueue;
        meshRenderer.material = trackMaterial;
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = false;
        meshRenderer.sortingLayerID = 0;
        meshRenderer.sortingOrder = sortingOrder+1;

        meshFilter.sharedMesh = GenerateMeshLofted(0.05f, track.centreSpline, scale, trackWidth);

        var sprite = new GameObject("start", typeof(MeshRenderer), typeof(MeshFilter)).transform;
        sprite.localScale = new Vector3(1, 1, 1);
        var spriteMesh = sprite.gameObject.EnsureComponent<MeshFilter>();
        var spriteRenderer = sprite.gameObject.EnsureComponent<MeshRenderer>();
        
        startLineMaterial.renderQueue = renderQueue + 1;
        spriteRenderer.material = startLineMaterial;
        spriteRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        spriteRenderer.receiveShadows = false;
        spriteRenderer.sortingLayerID = 0;
        spriteRenderer.sortingOrder = sortingOrder + 1;

        spriteMesh.sharedMesh = MeshUtils.CreateQuadMesh(250, 250);

        // The spline at t = 0 gives the start marker's direction and position: 15 units above the
        // scaled start point, converted through this transform.
        var node = track.centreSpline.Interpolate(0);
        sprite.up = transform.up;
        sprite.forward = transform.TransformDirection(node.at);
        sprite.localPosition = transform.TransformPoint((node.pos * scale) + Vector3.up * 15);
        sprite.parent = transform;
        sprite.localScale = new Vector3(1, 1, 1);

        // remove x and z axis in local euler angles
        var eulers = sprite.localEulerAngles;
        eulers.x = 0;
        eulers.z = 0;
        sprite.localEulerAngles = eulers;

        // Keeps the start marker under the same camera culling as the track. RenderToTexture later
        // moves both to layer 30.
        sprite.gameObject.layer = gameObject.layer;

        // bounds are in world space, so mapWidth includes the current scale. uiOrthoSize is half
        // the visible width times screenWidth: orthographicSize 5, aspect 1.6 and screenWidth 1
        // give 8, so a 400-wide map is scaled by 0.02.
        var mapWidth = meshRenderer.bounds.size.x;
        var uiOrthoSize = cam.orthographicSize * cam.aspect * screenWidth;

        transform.localScale = transform.localScale * (uiOrthoSize / mapWidth);

        meshFilter.sharedMesh.RecalculateBounds();
        // Subtracting the world bounds centre from the position moves that centre onto the world
        // origin.
        transform.position -= meshRenderer.bounds.center;

        if (renderToTexture)
        {
            RenderToTexture(existingUICamera);
        }
    }

    public static Mesh GenerateMeshLofted(float step, TrackSpline trackSpline, float scale, float width)
    {
        var vertices = new List<Vector3>();
        var uvs = new List<Vector2>();
        var triangles = new List<int>();

        var baseIndex = 0;
        var segments = 2;
        var last = 0f;
        var max = trackSpline.MaxT;

        // i is clamped to MaxT, so the last sample lands exactly on the spline end and the break
        // below fires after it is added. Example: MaxT 0.12 and step 0.05 sample 0, 0.05, 0.1 and
        // 0.12, giving 8 vertices and 3 quads.
        for (var i = 0f; ; i = Mathf.Min(i + step, max))
        {
            var t = trackSpline.Interpolate(i);
            vertices.Add((t.pos * scale) + t.right * (-width / 2));
            vertices.Add((t.pos * scale) + t.right * (width / 2));

            uvs.Add(new Vector2(0.5f, 0));
            uvs.Add(new Vector2(0.5f, 1));

            // baseIndex counts the vertices added so far, so the pair just added sits at
            // baseIndex-2 (left) and baseIndex-1 (right).
            baseIndex += segments;

            // The first sample has no earlier pair to join, so it only adds vertices.
            if (i == last)
                continue;

            // With two vertices per sample this runs once and joins the previous pair to the
            // current one. Example: baseIndex 4 gives triangles 1,0,3 and 3,0,2 over previous left
            // 0, right 1 and current left 2, right 3.
            for (var seg = 0; seg < segments - 1; seg++)
            {
                triangles.Add(-seg + baseIndex - segments - 1);
                triangles.Add(-seg + baseIndex - segments - 2);
                triangles.Add(-seg + baseIndex - 1);

                triangles.Add(-seg + baseIndex - 1);
                triangles.Add(-seg + baseIndex - segments - 2);
                triangles.Add(-seg + baseIndex - 2);
            }

            if (i >= max) break;
        }

        var mesh = new Mesh();
        mesh.Clear();
        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
        return mesh;
    }

    [ContextMenu("Destroy Meshes")]
    public void DestroyMeshes()
    {
        var meshFilter = gameObject.GetComponent<MeshFilter>();
        var meshRenderer= gameObject.GetComponent<MeshRenderer>();

        if(meshFilter != null)
        {
            // The generated mesh is destroyed along with the filter that held it, so regenerating
            // does not keep old mesh objects.
            DestroyImmediate(meshFilter.sharedMesh);
            DestroyImmediate(meshFilter);
        }

        if (meshRenderer != null)
        {
            DestroyImmediate(meshRenderer);
        }

        // Finds, by name, the direct child made by GenerateFromTrack and destroys its quad mesh
        // too.
        var start = transform.FindChild("start");
        if(start != null)
        {
            DestroyImmediate(start.GetComponent<MeshFilter>().sharedMesh);
            DestroyImmediate(start.gameObject);
        }
    }
    
    public void RenderToTexture(Camera existingUICamera)
    {
        var renderLayer = 30;

        gameObject.EnsureComponent<MeshFilter>();
        gameObject.EnsureComponent<MeshRenderer>();

        renderCam = new GameObject("MinimapRTT Camera", typeof(Camera)).GetComponent<Camera>();
        // The camera survives scene loads and is only removed by DestroyRenderCam.
        GameObject.DontDestroyOnLoad(renderCam.gameObject);

        renderCam.transform.position = existingUICamera.transform.position;
        renderCam.transform.forward = existingUICamera.transform.forward;
        renderCam.orthographic = true;
        renderCam.clearFlags = CameraClearFlags.SolidColor;
        renderCam.backgroundColor = new Color(0, 0, 0, 0);
        renderCam.orthographicSize = existingUICamera.orthographicSize;
        renderCam.nearClipPlane = existingUICamera.nearClipPlane;
        renderCam.farClipPlane = existingUICamera.farClipPlane;
        // Copying the UI camera's pose and projection gives the same framing. The mask limits
        // drawing to layer 30, and the zero-alpha clear colour leaves everything else transparent.
        renderCam.cullingMask = 1 << renderLayer;

        // The camera has no target yet, so its pixel size is that of its full-screen viewport, and
        // the texture matches it.
        tempRenderTexture = RenderTexture.GetTemporary(Mathf.RoundToInt(renderCam.pixelWidth), Mathf.RoundToInt(renderCam.pixelHeight));
        renderCam.targetTexture = tempRenderTexture;

        // Only this object and its direct children move to layer 30; deeper descendants keep their
        // layers and are not drawn.
        gameObject.layer = renderLayer;
        foreach (Transform child in transform)
        {
            child.gameObject.layer = renderLayer;
        }

        // Renders a single frame, so later changes to the map do not reach the texture until this
        // runs again.
        renderCam.Render();

        var sprite = targetUISprite;
        sprite.mainTexture = renderCam.targetTexture;
        sprite.depth = 2;

        // Sizing the UI texture to the render texture shows it at one texture pixel per widget
        // unit.
        sprite.width = renderCam.targetTexture.width;
        sprite.height = renderCam.targetTexture.height;

        sprite.gameObject.SetActive(true);
    }

    public void DestroyTextures()
    {
        // Only acts while a texture is held. It also hides the UI texture so it never shows a
        // released texture.
        if (tempRenderTexture != null)
        {
            tempRenderTexture.DiscardContents();
            RenderTexture.ReleaseTemporary(tempRenderTexture);
            tempRenderTexture = null;

            targetUISprite.mainTexture = null;
            targetUISprite.gameObject.SetActive(false);
        }
    }

    public void DestroyRenderCam()
    {
        if (renderCam != null)
        {
            DestroyImmediate(renderCam.gameObject);
        }
    }
}
