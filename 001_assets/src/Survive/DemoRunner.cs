/*
 * Builds a self-contained demo race under this object and runs one AI kart around it with its own
 * chase camera. Awake calls PreloadDemo, which makes the demo round current, parents the
 * environment, track and skid-mark system here, generates their meshes, then hides the object.
 * LoadDemo shows it again, replaces any previous kart and camera, and spawns a fresh AI racer. The
 * kart, camera and scene light all use this object's layer, so the demo renders apart from other
 * content. UnloadDemo destroys the children and clears the loaded flag so PreloadDemo can build
 * again.
 */
using UnityEngine;
using BrameRel;
using BrameRel.RaceTrack;
using BrameRel.Racing;

public class DemoRunner : MonoBehaviour
{
    // Inspector props
    public RoundDatabase.Round demoRound;
    public Material skidMarkMaterial;
    /// <summary>
    /// Kart override from the item database; it is used only when both kartGen and kartId are zero
    /// or more, otherwise the player's current kart is used.
    /// </summary>
    public int kartGen = -1;
    public int kartId = -1;
    /// <summary>
    /// Driver override from the item database; any negative value keeps the player's current
    /// driver.
    /// </summary>
    public int driverId = -1;
    /// <summary>
    /// Copied onto the kart's EngineSoundSystem when the racer is created, if it has one.
    /// </summary>
    public float engineVolume = 0.2f;

    // Private
    private GameObject vehicleGameObject;
    private GameObject cameraGameObject;
    /// <summary>
    /// Stops PreloadDemo from building the scene twice; while it is false, PauseDemo and UnloadDemo
    /// do nothing.
    /// </summary>
    private bool loaded = false;

    private void Awake()
    {
        loaded = false;
        PreloadDemo();
    }

    public void PreloadDemo()
    {
        // A second call is a no-op until UnloadDemo clears the flag.
        if(loaded)
        {
            return;
        }
        loaded = true;
        RaceManager.Instance.currentRoundInfo = demoRound;
        SetupRaceScene();
        // The built scene stays hidden until LoadDemo reactivates it.
        gameObject.SetActive(false);
    }

    public void LoadDemo()
    {
        gameObject.SetActive(true);
        // Calling LoadDemo again replaces the kart and camera rather than adding a second pair.
        if (vehicleGameObject != null)
        {
            DestroyExistingRacer();
        }
        CreateDemoRacer();
        CreateCamera();
    }

    public void PauseDemo()
    {
        if(!loaded)
        {
            return;
        }
        gameObject.SetActive(false);
    }

    public void UnloadDemo()
    {
        if(!loaded)
        {
            return;
        }
        loaded = false;
        // The loaded flag is cleared first, so the next PreloadDemo rebuilds from scratch.
        transform.DestroyAllChildrenImmediate();
    }

    void SetupRaceScene()
    {
        demoRound.environment.Parent = transform;

        // If we don't already have a skidmark system, create one
        SkidMarkSystem skidSys = FindObjectOfType<SkidMarkSystem>();
        // Only one skid-mark system is made; if one already exists anywhere in the scene it is
        // reused and keeps its own material.
        if (skidSys == null)
        {
            GameObject skidMarkSystemGameObject = new GameObject("SkidMarkSystem", typeof(SkidMarkSystem));
            skidMarkSystemGameObject.transform.SetParent(transform);
            skidMarkSystemGameObject.layer = gameObject.layer;
            SkidMarkSystem smSys = skidMarkSystemGameObject.GetComponent<SkidMarkSystem>();
            smSys.material = skidMarkMaterial;
        }

        // finally create the track
        GameObject trackGameObject = Instantiate(demoRound.track.gameObject);
        trackGameObject.name = "Demo Track";
        trackGameObject.transform.SetParent(transform);
        // Moved to this object's layer because the demo camera and light cull to that layer only.
        trackGameObject.SetLayer(gameObject.layer);
        RaceTrack raceTrack = trackGameObject.GetComponent<RaceTrack>();
        raceTrack.OverrideModelInfo = demoRound.trackModelInfo;
        TrackItemManager trackItemManager = trackGameObject.GetComponent<TrackItemManager>();
        trackItemManager.Round = demoRound;
        trackItemManager.trackItems.EnvironmentName = demoRound.environment.name;
            
        // Trigger track item generation
        trackGameObject.EnsureComponent<TrackEdgeSkirt>();
        // Every ITrackEditorUpdatable in the track, including the edge skirt ensured just above,
        // builds its mesh against the demo environment before the environment builds its own.
        var triggerables = trackGameObject.GetInterfacesInChildren<ITrackEditorUpdatable>();
        foreach (ITrackEditorUpdatable trigger in triggerables)
        {
            trigger.OnGenerateMesh(demoRound.environment);
        }
        demoRound.environment.OnGenerateMesh();

        // Once enviro meshes are generated, do required layer changes
        demoRound.renderOptions.Apply(transform);
        // A single-bit mask: layer 8, for example, gives 1 << 8 = 256, so the light reaches only
        // objects on this layer.
        demoRound.renderOptions.SceneLight.cullingMask = 1 << gameObject.layer;
    }

    void DestroyExistingRacer()
    {
        // Vehicles are unregistered from the track before the objects are destroyed, so the track
        // holds no logic for a deleted kart.
        RaceTrack.Instance.RemoveAllVehicles();

        Destroy(vehicleGameObject);
        Destroy(cameraGameObject);
    }

    // Create an AI racer that drives around the demo track
    void CreateDemoRacer()
    {
        // Half of this value (1.1) is passed to SnapUnityTransform when the kart is placed on the
        // grid; heightOffset is passed unchanged.
        float frontOvershoot = 2.2f;
        float heightOffset = 0.205f;

        KartData data = GameManager.Instance.playerSettings.Kart;
        DriverData driver = GameManager.Instance.playerSettings.Driver;

        if(kartGen >= 0 && kartId >= 0)
        {
            data = ItemDatabase.Instance.kartGenerations[kartGen].karts[kartId];
        }

        if(driverId >= 0)
        {
            driver = ItemDatabase.Instance.drivers[driverId];
        }


        // The racer is AI-controlled, and the PlayerInputBot added below does the driving.
        Racer newRacer = new Racer
        {
            Name = "demo",
            KartData = data,
            DriverData = driver,
            controlType = Racer.ControlType.AI,
        };

        // Load our racer's model
        vehicleGameObject = VehicleFactoryDataAdapter.CreateKartFromData(RaceTrack.Instance.transform, 
            newRacer.KartData, true, true, false, newRacer.DriverData.raceNumber);
        vehicleGameObject.name = "Racer_" + newRacer.Name;

        GameObject driverGameObject = VehicleFactory.CreateDriverFromPrefab(newRacer.DriverData);
        VehicleFactory.AttachDriverToVehicle(driverGameObject, vehicleGameObject);

        EngineSoundSystem engineSoundSystem = vehicleGameObject.GetComponentInChildren<EngineSoundSystem>();
        if (engineSoundSystem != null)
        {
            engineSoundSystem.engineVolume = engineVolume;
            engineSoundSystem.doppler = 0.5f;
            engineSoundSystem.priority = 20;
        }

        PlayerInputBot input = vehicleGameObject.AddComponent<PlayerInputBot>();
        // Seed 0 is fixed, so every demo kart is given the same seed.
        input.RandomiseBehaviour(0);

        ShadowSettings.SetShadows(vehicleGameObject, true, true);
        
        newRacer.State = Racer.RaceState.Racing;
        // The racer is set to Racing so PlayerInputBot counts time spent stopped toward its stuck
        // check.
        newRacer.RacePosition = 1;
       // Get race logic
        newRacer.RaceLogic = vehicleGameObject.EnsureComponent<VehicleRaceLogic>();
        VehicleRaceLogic logic = newRacer.RaceLogic;
        // IsDemo is set on the race logic before the kart is registered with the track.
        logic.IsDemo = true;

        // Position the demo racer on the first starting grid slot
        TrackSpline.Transform startingMarker = RaceTrack.Instance.GetStartingGridPosition(1, 1);
        // The kart is placed on grid slot (1, 1); its marker is kept so its forward direction can
        // be used for the launch velocity.
        startingMarker.SnapUnityTransform(vehicleGameObject.transform, frontOvershoot / 2, heightOffset);

        // Register the vehicle with the track
        RaceTrack.Instance.AddVehicle(newRacer.RaceLogic);

        // Switch vehicle and children layers for rendering options
        vehicleGameObject.SetLayer(gameObject.layer);

        // Little jump start
        vehicleGameObject.GetComponent<Rigidbody>().velocity = startingMarker.at * 20;
    }

    // Create camera to follow the demo racer
    void CreateCamera()
    {
        // Create a racing camera from the resource
        var chaseCam = ChaseCam.CreateFromResource(vehicleGameObject.GetInterfaceInChildren<ICameraTarget>());

        var camera = chaseCam.GetComponent<Camera>();
        // Like the scene light, the camera renders only this object's layer.
        camera.cullingMask = 1 << gameObject.layer;
        camera.depth = 0;
        chaseCam.transform.SetParent(transform);

        CinematicCamera cinematicCamera = chaseCam.gameObject.EnsureComponent<CinematicCamera>();
        cinematicCamera.updateType = ChaseCam.UpdateType.Update;
        // The cinematic camera follows the same ICameraTarget that the chase camera found on the
        // kart.
        cinematicCamera.target = chaseCam.target;
        cinematicCamera.TransitionTo(cinematicCamera.DemoChase);

        // Stored so DestroyExistingRacer can remove it on the next LoadDemo.
        this.cameraGameObject = cinematicCamera.gameObject;

        // The listener follows the camera's transform, so demo audio is heard from the camera's
        // position.
        PassiveAudioListener listener = this.cameraGameObject.AddComponent<PassiveAudioListener>();
        listener.SetObserver(this.cameraGameObject.transform);
    }
}
