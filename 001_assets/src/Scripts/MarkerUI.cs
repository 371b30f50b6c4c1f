/*
 * Shows a screen-space marker, made of a name label and either a portrait texture or a helmet
 * sprite, that follows a scene object. Create instantiates the "Marker Template" resource,
 * attaches a MarkerTarget to the target's renderer object and registers the marker in
 * MarkerManager.AllMarkers. While the target is on screen, Update overlays the marker on it. While
 * it is off screen but within offScreenRange of the local player, Update pins the marker to the
 * nearest view-frustum plane in the target's direction. UpdateVisibility then shows, scales and
 * fades the marker by Depth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrameRel;

public class MarkerUI : MonoBehaviour
{
	// Public properties

	public float yOffsetScreen;
	/// <summary>
	/// yOffsetWorld raises the anchor point above the target in world units, and yOffsetScreen is
	/// added to the overlaid position afterwards.
	/// </summary>
	public float yOffsetWorld;

	public UILabel nameLabel;
	public UITexture portraitTex;
	public UI2DSprite portraitSprite;
	public UIPanel panel;

	/// <summary>
	/// Depth thresholds: markers shrink beyond scaleMinDist, fade beyond alphaMinDist, lose the
	/// label beyond maxDistForLabel and hide at maxDist.
	/// </summary>
	public float maxDist = 50;
	public float scaleMinDist = 15;
	public float alphaMinDist = 20;
	public float scaleAtMaxDist = 0.5f;
	public float maxDistForLabel = 10;
	public bool useWorldDistances = true;

	public bool showOffScreen = true;
	public float offScreenRange = 50;

	

	
	// Properties

	public MarkerTarget Target { get; private set; }

	public bool Hidden { get; set; }

	/// <summary>
	/// OnScreen is set only by OnEnteredScreen and OnExitedScreen. OnBorder is set in Update and
	/// cleared at the end of every UpdateVisibility, so it lasts one frame.
	/// </summary>
	private bool OnScreen { get; set; }
	private bool OnBorder { get; set; }

	private Camera SceneCamera { get; set; }

	/// <summary>
	/// Depth is the distance to the local player when useWorldDistances is on, and the overlay z
	/// otherwise. Off-screen markers get a mapped value instead.
	/// </summary>
	public float Depth { get; private set; }

	// Static methods

	public static MarkerUI Create(Transform target, Transform parent, string name, Sprite helmetIcon, Texture2D portraitTexture, Camera sceneCamera)
	{
		// Returns null when the template resource cannot be loaded, and callers receive that null.
		var markerTemplate = Resources.Load("Marker Template") as GameObject;
		if (markerTemplate == null)
		{
			Debug.LogError("Marker template not found!");
			return null;
		}

		var marker = GameObject.Instantiate(markerTemplate);
		var markerUI = marker.GetComponent<MarkerUI>();
		
		marker.transform.parent = parent;
		marker.transform.localScale = Vector3.one;
		marker.transform.localPosition = Vector3.zero;
		markerUI.Initialise(name, helmetIcon, portraitTexture, sceneCamera);
		
		if (target != null)
		{
			// The MarkerTarget is added to the object of the first Renderer found under the
			// target, not to the target itself.
			var go = target.GetComponentInChildren<Renderer>().gameObject;
			var targetComp = go.AddComponent<MarkerTarget>();
			targetComp.Initialise(markerUI, sceneCamera);
			markerUI.Target = targetComp;
		}

		MarkerManager.AllMarkers.Add(markerUI);

		return markerUI;
	}

	public static void CreateMarkerFromGameCenter(PlayerInfo player, int labelIndex, Transform target, Transform parent, Camera sceneCamera, Action<MarkerUI, int> OnComplete)
	{
		// The coroutine runs on GameManager, because the marker it creates does not exist yet.
		GameManager.Instance.StartCoroutine(CreateMarkerWhenProfileInfoAvailable(player, labelIndex, target, parent, sceneCamera, OnComplete));
        
	}

	/// <summary>
	/// The player data is checked up to maxRetries + 1 = 11 times, 0.5 seconds apart. The marker is
	/// created at the latest on the final check, with or without a photo.
	/// </summary>
	static IEnumerator CreateMarkerWhenProfileInfoAvailable(PlayerInfo player, int labelIndex, Transform target, Transform parent, Camera sceneCamera, Action<MarkerUI, int> OnComplete)
	{
		var retry = 0;
		var maxRetries = 10;
        
        while (retry <= maxRetries)
        {
            var gameCenterId = player.gameCenterID;

			Texture2D profilePhoto = null;
			string playerDisplayName = null;
			bool hasProfilePhoto = false;

			if (!string.IsNullOrEmpty(gameCenterId))
			{
				var playerData = GameServices.playerCache.Find(x => x.playerId == gameCenterId);
				if (playerData != null)
				{
					Debug.Log("Cached player found for \"" + gameCenterId + "\"");
					if (playerData.hasProfilePhoto)
					{
						Debug.Log("Cached player has profile photo!");
						profilePhoto = playerData.profilePhoto;
						playerDisplayName = playerData.alias;
						hasProfilePhoto = true;
					}
					else
					{
						Debug.Log("Cached player does not have profile photo!");
						profilePhoto = null;
						playerDisplayName = null;
						hasProfilePhoto = false;
					}
				}
				else if (GameServices.IsAuthenticated())
				{
					Debug.Log("No cached player found, requesting...");
					GameServices.RequestPlayerData(gameCenterId);
					// Setting hasProfilePhoto while profilePhoto is still null keeps the loop
					// waiting for the requested data to reach the cache.
					hasProfilePhoto = true; // retry below until the requested data is cached
				}
				else
				{
					Debug.Log("No cached player found, no gamecenter, returning null...");
					profilePhoto = null;
					playerDisplayName = null;
					hasProfilePhoto = false;
				}

				if(!string.IsNullOrEmpty(playerDisplayName))
				{
					player.name = playerDisplayName;
				}
			}
			else
			{
				Debug.Log("GameCenter ID is empty!");
			}
			
			// Creation proceeds when no photo is expected, when a photo has arrived, or on the
			// last retry.
			if (!hasProfilePhoto || profilePhoto != null || retry == maxRetries)
			{
				// labelIndex is passed through unchanged to OnComplete.
				var playerName = Racer.GetSanitizedName(player.name, player.IsLocal);
				var marker = Create(target, parent, playerName, player.RemoteDriver.SelectedHelmet.iconSprite, profilePhoto, sceneCamera);
                OnComplete(marker, labelIndex);
                yield break;
            }

            yield return new WaitForSeconds(0.5f);
            retry++;
        }
    }

    // Public methods

    public void Initialise(string name, Sprite icon, Texture2D tex, Camera sceneCamera)
	{
		nameLabel.text = name;
		SceneCamera = sceneCamera;

		// A texture takes precedence over the icon. If both are null, the portrait alphas are left
		// as they are.
		if (tex != null)
		{
			portraitTex.mainTexture = tex;
			portraitSprite.alpha = 0;
			portraitTex.alpha = 1;
		}
		else if (icon != null)
		{
			portraitSprite.sprite2D = icon;
			portraitSprite.alpha = 1;
			portraitTex.alpha = 0;

		}
	}

	/// <summary>
	/// Entering the screen clears OnBorder, so the on-screen path takes over at once.
	/// </summary>
	public void OnEnteredScreen()
	{
		OnScreen = true;
		OnBorder = false;

		UpdateVisibility();
	}

	public void OnExitedScreen()
	{
		OnScreen = false;

		UpdateVisibility();
	}

	public void Hide()
	{
		Hidden = true;

		UpdateVisibility();
	}

	public void Show()
	{
		Hidden = false;

		UpdateVisibility();
	}

	// Update

	private void Update()
	{
		if (Target != null && (Hidden == false))
		{
            var uiCam = NGUITools.FindCameraForLayer(gameObject.layer);
            var sceneCam = SceneCamera;

			if (OnScreen)
			{
				// The marker keeps its own z. The overlay z is used only as the Depth fallback.
				var originalZ = transform.position.z;
				transform.OverlayPosition(Target.transform, new Vector3(0, yOffsetWorld, 0), uiCam, sceneCam);

			    var pos = transform.position;
			    pos.y += yOffsetScreen;

				if (useWorldDistances && MarkerManager.LocalPlayer != null)
				{
					Depth = Vector3.Distance(Target.transform.position, MarkerManager.LocalPlayer.position);
				}
				else
				{
					Depth = pos.z;
				}

				pos.z = originalZ;

				transform.position = pos;
			}
			else if (showOffScreen && MarkerManager.LocalPlayer != null)
			{
				var distance = Vector3.Distance(Target.transform.position, MarkerManager.LocalPlayer.position);
				if (distance < offScreenRange)
				{
					// A ray is cast from the local player toward the target against each frustum
					// plane, and the nearest hit sets the border position.
					var frustrumPlanes = MarkerManager.GetFrustumPlanes();
					var ray = new Ray(MarkerManager.LocalPlayer.position, (Target.transform.position - MarkerManager.LocalPlayer.position).normalized);
					var resultPlane = frustrumPlanes[0];
					// The search starts at 9999 so that any closer hit replaces it. Hits farther
					// than that are ignored.
					var resultDistance = 9999f;
					var resultFound = false;
					foreach (var plane in frustrumPlanes)
					{
						float rayDistance;
						if (plane.Raycast(ray, out rayDistance) && rayDistance < resultDistance)
						{
							resultDistance = rayDistance;
							resultPlane = plane;
							resultFound = true;
						}
					}

					if (resultFound)
					{
						OnBorder = true;

						// The point is nudged 0.01 along the plane normal, off the plane itself.
						var borderPos = ray.origin + ray.direction * resultDistance + resultPlane.normal * 0.01f;
						var originalZ = transform.position.z;
						transform.OverlayPosition(Target.transform, borderPos, Vector3.zero, uiCam, sceneCam);
						var pos = transform.position;
						// Distance is mapped into the depth range. For example, distance 25 with
						// offScreenRange 50 and maxDist 50 gives Depth 25. The result is clamped
						// to [0.01, maxDist - 0.1] so it stays inside the visible window.
						Depth = Mathf.Clamp(distance / offScreenRange * maxDist, 0.01f, maxDist-0.1f);
						pos.z = originalZ;
						transform.position = pos;
					}
				}
			}
		}

		// UpdateVisibility also runs for hidden or targetless markers, so they stay hidden.
		UpdateVisibility();
	}

	private void UpdateVisibility()
	{
		// A marker is visible only when it is on screen or on the border, not hidden, and 0 <
		// Depth < maxDist. The label additionally needs the marker to be on screen and closer than
		// maxDistForLabel.
		if ((OnScreen || OnBorder) && !Hidden && Depth > 0 && Depth < maxDist)
		{
			SetElementVisibility(true, OnScreen && Depth < maxDistForLabel);
			if (Depth > scaleMinDist)
			{
				// With scaleMinDist 15, maxDist 50 and scaleAtMaxDist 0.5, Depth 32.5 gives t =
				// 0.5 and a scale of 0.75.
				var scale = Mathf.Lerp(1, scaleAtMaxDist, (Depth - scaleMinDist) / (maxDist - scaleMinDist));
				transform.localScale = new Vector3(scale, scale, 1);
			}
			else
			{
				transform.localScale = new Vector3(1, 1, 1);
			}
			if (Depth > alphaMinDist)
			{
				// With alphaMinDist 20 and maxDist 50, Depth 35 gives alpha 1 - 15/30 = 0.5.
				panel.alpha = Mathf.Lerp(1, 0, (Depth - alphaMinDist) / (maxDist - alphaMinDist));
			}
			else
			{
				panel.alpha = 1;
			}
			
		}
		else
		{
			SetElementVisibility(false, false);
		}

		OnBorder = false;
	}

	private void SetElementVisibility(bool visible, bool labelVisible)
	{
		// Only direct children are toggled. The name label child follows labelVisible while the
		// marker is visible.
		foreach (Transform t in transform)
		{
			if(visible && t == nameLabel.transform)
			{
				t.gameObject.SetActive(labelVisible);
			}
			else
			{
				t.gameObject.SetActive(visible);
			}
		}
	}

	private void OnDestroy()
	{
		if (Target != null)
		{
			// Target is the MarkerTarget component added in Create, so only that component is
			// destroyed, not the target's object.
			DestroyImmediate(Target);
		}
	}

}
