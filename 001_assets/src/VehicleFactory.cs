/*
 * Builds kart GameObjects from prefabs in Unity's Resources folders. It can use one whole kart
 * model, or assemble a chassis, four wheels, an engine mesh and an engine behaviour prefab onto a
 * root object. When a setup name is given, the root is an instantiated setup prefab trimmed to
 * either the dynamics or the simple vehicle model; otherwise it is an empty GameObject. Each step
 * parents new objects under the root and feeds references into a VehicleAnimator added to it, and
 * CreateKartFromParts also measures wheel geometry into a VehicleProperties for the root's
 * VehicleBase. Drivers are built and re-textured separately, then parented onto a kart with
 * AttachDriverToVehicle, which needs the kart's VehicleAnimator to exist already to link the
 * driver animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrameRel.RaceTrack;
using UnityEngine;
using Object = UnityEngine.Object;


public class VehicleFactory
{
    /// <summary>
    /// Root Resources folder; the *Folder properties join it with one subfolder and a trailing
    /// slash, e.g. KartModelFolder yields "Vehicles/Karts/", so an asset name can be appended
    /// directly.
    /// </summary>
    private const string vehiclePrefabFolder = "Vehicles";

    private const string kartModelSubFolder = "Karts";
    private const string driverModelSubFolder = "Drivers";
    private const string engineSubFolder = "Engines";
    private const string setupSubFolder = "Setups";

    private const string factoryPartsFolder = "FactoryParts/";
    /// <summary>
    /// Part folders read by CreateKartFromParts and the GetAllFactory listings; each already ends
    /// in a slash.
    /// </summary>
    private const string factoryChassisFolder = "FactoryParts/Chassis/";
    private const string factoryWheelsFolder = "FactoryParts/Wheels/";
    private const string factoryEnginesFolder = "FactoryParts/Engines/";
    /// <summary>
    /// Public so callers outside the class can load setup prefabs by the same path, as the data
    /// adapter does for its sprint template.
    /// </summary>
    public const string factorySetupsFolder = "FactoryParts/Setups/";
    private const string factoryDriversFolder = "FactoryParts/Drivers/";

    /// <summary>
    /// Class names that CreateKart treats as removable child names: every entry except the
    /// requested class is stripped from the loaded kart model.
    /// </summary>
    public static string[] allClasses = new string[] {"Cadet", "Junior", "Senior"};
    public static string[] allGenerations = new string[] {"Vintage", "Sprint", "Super"};

    public static string KartModelFolder
    {
        get { return vehiclePrefabFolder + "/" + kartModelSubFolder + "/"; }
    }

    public static string DriverModelFolder
    {
        get { return vehiclePrefabFolder + "/" + driverModelSubFolder + "/"; }
    }

    public static string EngineFolder
    {
        get { return vehiclePrefabFolder + "/" + engineSubFolder + "/"; }
    }

    public static string SetupFolder
    {
        get { return vehiclePrefabFolder + "/" + setupSubFolder + "/"; }
    }

    /// <summary>
    /// Loads Vehicles/&lt;chassisName&gt; directly, not from the Karts subfolder, and instantiates
    /// it active under parent as Kart_&lt;chassisName&gt;; no setup, animator or engine is
    /// attached.
    /// </summary>
    public static GameObject CreateKartFromPrefab(string chassisName, Transform parent)
    {
        Debug.Log("VehicleFactory: Creating vehicle from prefab \"" + chassisName + "\"");

        var prefab = (GameObject)Resources.Load(vehiclePrefabFolder + "/" + chassisName);
        var myKart = GameObject.Instantiate(prefab);

        myKart.SetActive(true);
        myKart.transform.parent = parent;
        myKart.name = "Kart_" + chassisName;

        return myKart;
    }

    /// <summary>
    /// Builds a kart from one whole model under a root that is either the setup prefab plus
    /// TrackCollider and VehicleRaceLogic, or an empty object. Returns null when the named setup,
    /// model or engine is missing; after the root exists, a missing model or engine also destroys
    /// it.
    /// </summary>
    public static GameObject CreateKart(Transform parent, string chassisName, string className, string engineName, string setupName)
    {
        Debug.Log("VehicleFactory: Creating kart \"" + chassisName + "\"");

        GameObject myKart;

        //Create or load
        if (!string.IsNullOrEmpty(setupName))
        {
            //Instantiate setup prefab, it should contain dynamics and simple script, physics and AI
            var setupPrefab = Resources.Load(SetupFolder + setupName);
            if (setupPrefab == null)
            {
                Debug.LogWarning("Kart setup not found: \"" + SetupFolder + setupName + "\"");
                return null;
            }
            //Setup components
            myKart = GameObject.Instantiate(setupPrefab) as GameObject;
            myKart.AddComponent<TrackCollider>();
            myKart.AddComponent<VehicleRaceLogic>();
        }
        else
        {
            // Without a setup the root carries no physics or race components, only the model,
            // animator and optional engine added below.
            myKart = new GameObject();
        }

        myKart.transform.parent = parent;
        myKart.name = "Kart_" + chassisName;

        //Instantiate kart model (wheels, body and driver inside)
        var kartModelPrefab = Resources.Load(KartModelFolder + chassisName);
        if (kartModelPrefab == null)
        {
            Debug.LogWarning("Kart model not found: \"" + KartModelFolder + chassisName + "\"");
            GameObject.Destroy(myKart);
            return null;
        }
        var kartModel = (GameObject)GameObject.Instantiate(kartModelPrefab);
        kartModel.name = "kartModel";
        kartModel.transform.parent = myKart.transform;
        // Constant model offset inside the root; CreateKartFromParts uses the same offset as the
        // base for chassis placement.
        kartModel.transform.localPosition = new Vector3(0, -0.193f, 0.081f);

        //Destroy class-specific assets that are not required
        var classNamesToDestroy = new List<string>(allClasses);
        // Example: className "Junior" leaves {"Cadet","Senior"} to destroy. A className not in the
        // list removes nothing, so all three class subtrees are destroyed.
        classNamesToDestroy.Remove(className);

        DestroyNamedChildrenRecursive(kartModel.transform, classNamesToDestroy.ToArray());

        //Find Wheel Models
        var wheelModels = new List<Transform>();
        // Every transform in the model whose name contains "spin" (case-sensitive) is handed to
        // the animator as a wheel.
        FindAllChildrenRecursive("spin", kartModel.transform, wheelModels);

        //Set Animator references
        VehicleAnimator myVehicleAnimator = myKart.AddComponent<VehicleAnimator>();
        myVehicleAnimator.vehicle = kartModel.GetComponent<Animation>();
        myVehicleAnimator.SetWheelModels(wheelModels.ToArray());

        //Instantiate engine Sound if required
        if (!string.IsNullOrEmpty(engineName))
        {
            // The engine is optional, but when it is named and missing the whole kart is discarded
            // rather than returned without it.
            var enginePrefab = Resources.Load(EngineFolder + engineName);
            if (enginePrefab == null)
            {
                Debug.LogWarning("Kart engine not found: \"" + EngineFolder + engineName + "\"");
                GameObject.Destroy(myKart);
                return null;
            }
            var engine = GameObject.Instantiate(enginePrefab) as GameObject;
            engine.transform.parent = myKart.transform;
            engine.name = engineName;
        }

        myKart.SetActive(true);

        return myKart;
    }



    /// <summary>
    /// Assembles a kart from separate part prefabs in this order: root from setup, chassis, four
    /// wheels placed under the chassis' "spin" transforms, animator, engine mesh, engine behaviour
    /// prefab, then VehicleProperties and ride height. Only a missing setup or chassis returns
    /// null; missing wheels, engine mesh or engine setup are logged and skipped. It also copies the
    /// y scale into z on both wheel Part objects the caller passed.
    /// </summary>
    public static GameObject CreateKartFromParts(Transform parent, Part chassis, Part wheelFront, Part wheelRear, Part engine, string setupName, string engineSetupName, float enginePowerOverride, float wheelGripMultiplier, float chassisUpgradeValue, bool useDynamics, VehicleDynamics overrideDynamics, VehicleSimple overrideSimple)
    {
        GameObject myKart;
        VehicleProperties properties = new VehicleProperties();

        if (!string.IsNullOrEmpty(setupName))
        {
            // Failing here returns before anything exists, so nothing needs destroying.
            if (!TryInstantiateFromResource(factorySetupsFolder + setupName, out myKart))
                return null;

            //Destroy components that we don't need
            List<UnityEngine.Object> destroyObjects = new List<UnityEngine.Object>();
            // The setup prefab is expected to carry both vehicle models: useDynamics keeps
            // VehicleDynamics and drops VehicleSimple, otherwise VehicleSimple stays and
            // VehicleDynamics, BoxCollider and Rigidbody go.
            if (useDynamics)
            {
                destroyObjects.Add(myKart.GetComponent<VehicleSimple>());

                //Override settings if needed
                VehicleDynamics newVehicle = myKart.GetComponent<VehicleDynamics>();

                // Values are copied field by field from the template component, so the template
                // object can be destroyed once the kart is built.
                if (overrideDynamics != null)
                {
                    //Copy part override settings to new dynamics component
                    newVehicle.airDragCoefficient = overrideDynamics.airDragCoefficient;
                    newVehicle.rollingResistanceCoefficient = overrideDynamics.rollingResistanceCoefficient;
                    newVehicle.rollingResistanceForce = overrideDynamics.rollingResistanceForce;
                    newVehicle.maxBrakeTorque = overrideDynamics.maxBrakeTorque;
                    newVehicle.frontMaxLateralGripForce = overrideDynamics.frontMaxLateralGripForce;
                    newVehicle.rearMaxLateralGripForce = overrideDynamics.rearMaxLateralGripForce;
                    newVehicle.rearMaxLongitudinalGripForce = overrideDynamics.rearMaxLongitudinalGripForce;
                    newVehicle.frontLateralGrip = overrideDynamics.frontLateralGrip;
                    newVehicle.rearLateralGrip = overrideDynamics.rearLateralGrip;
                    newVehicle.rearLongitudinalGrip = overrideDynamics.rearLongitudinalGrip;
                    newVehicle.wheelGLoadingEffectScale = overrideDynamics.wheelGLoadingEffectScale;
                    newVehicle.magicSteeringForce = overrideDynamics.magicSteeringForce;
                    newVehicle.maxSpeedForSteer = overrideDynamics.maxSpeedForSteer;
                    newVehicle.speedToSteeringLock = overrideDynamics.speedToSteeringLock;
                    newVehicle.autoCounterSteer = overrideDynamics.autoCounterSteer;
                    newVehicle.antiSpinMax = overrideDynamics.antiSpinMax;
                    newVehicle.stickToGround = overrideDynamics.stickToGround;
                    newVehicle.showSteeringVector = overrideDynamics.showSteeringVector;
                }

                //Apply tyre upgrade effect
                if (wheelGripMultiplier > 1)
                {
                    // The multiplier value is added to both maximum lateral grip forces, e.g. 375
                    // with 2 gives 377; values of 1 or below leave them unchanged.
                    newVehicle.rearMaxLateralGripForce += wheelGripMultiplier;
                    newVehicle.frontMaxLateralGripForce += wheelGripMultiplier;
                }

                //Apply chassis upgrade effect
                if (chassisUpgradeValue > 0)
                    newVehicle.rollingResistanceCoefficient = chassisUpgradeValue;

                //Apply engine upgrade effect
                //handled by engine
            }
            else
            {
                destroyObjects.Add(myKart.GetComponent<VehicleDynamics>());
                destroyObjects.Add(myKart.GetComponent<BoxCollider>());
                destroyObjects.Add(myKart.GetComponent<Rigidbody>());

                if (overrideSimple != null)
                {
                    //Copy part override settings to new dynamics component
                    var newVehicle = myKart.GetComponent<VehicleSimple>();
                    newVehicle.airDragCoefficient = overrideSimple.airDragCoefficient;
                    newVehicle.brakesForce = overrideSimple.brakesForce;
                    newVehicle.driveForce = overrideSimple.driveForce;
                    newVehicle.maxSpeedForSteer = overrideSimple.maxSpeedForSteer;
                }
            }
            // DestroyImmediate removes the components at once rather than at end of frame, so
            // later lookups on myKart in this method no longer see them; null entries from
            // components the prefab lacked are skipped.
            foreach (var destroyObject in destroyObjects)
            {
                if (destroyObject != null)
                    GameObject.DestroyImmediate(destroyObject);
            }

            //Set up new components
            myKart.AddComponent<TrackCollider>();
            myKart.AddComponent<VehicleRaceLogic>();
        }
        else
        {
            //Create new empty kart
            myKart = new GameObject();
        }

        myKart.transform.parent = parent;
        // Places the root at the parent's origin; the ride-height lift near the end is added on
        // top of this.
        myKart.transform.localPosition = Vector3.zero;
        myKart.name = "Kart_" + chassis.name;


        // Create chassis

        GameObject chassisObj;
        // From here on a failure must destroy myKart, because it already exists and is parented.
        if (!TryInstantiateFromResource(factoryChassisFolder + chassis.name, out chassisObj))
        {
            //Rollback
            GameObject.Destroy(myKart);
            return null;
        }

        chassisObj.name = "chassis";
        chassisObj.transform.parent = myKart.transform;
        // Chassis position is the constant model offset plus the part's own position; its scale is
        // multiplied component-wise by the part scale.
        chassisObj.transform.localPosition = new Vector3(0, -0.193f, 0.081f) + chassis.position;
        chassisObj.transform.localScale = Vector3.Scale(chassisObj.transform.localScale, chassis.scale);


        // Create wheels and attach to chassis

        Transform empty = myKart.transform;
        List<Transform> wheelModels = new List<Transform>();
        // Slots are 0 front-left, 1 front-right, 2 rear-left, 3 rear-right; a slot with no
        // matching "spin" transform stays on the root transform.
        Transform[] wheelObjects = new Transform[] { empty, empty, empty, empty };

        FindAllChildrenRecursive("spin", chassisObj.transform, wheelModels);
        foreach (Transform wheelModel in wheelModels)
        {
            var relativePosition = myKart.transform.InverseTransformPoint(wheelModel.position);
            // The sign of local z picks front (0) or rear (2), the sign of x adds left (+0) or
            // right (+1); e.g. a wheel at local (-0.5, 0, 0.6) lands in slot 0. Two wheels in one
            // quadrant overwrite each other, and the later one wins.
            int index = (relativePosition.z > 0 ? 0 : 2) + (relativePosition.x < 0 ? 0 : 1);
            wheelObjects[index] = wheelModel;
        }

        GameObject wheelObj;

        float frontWheelOffset = 0;
        float rearWheelOffset = 0;
        // Baseline subtracted from half the tyre diameter when lifting each wheel pivot.
        float minHeight = 0.148f;

        //Fix odd mesh sizes
        wheelFront.scale.z = wheelFront.scale.y;
        wheelRear.scale.z = wheelRear.scale.y;


        // Create New Wheel Assets
        try
        {
            // The right wheel is built first because measuring its mesh fills frontTyreDiameter,
            // which the left wheel reuses; if the right prefab fails to load, the left wheel lifts
            // by the value new VehicleProperties() left there.
            if (TryInstantiateFromResource(factoryWheelsFolder + wheelFront.name, out wheelObj))
            {
                wheelObj.name = "wheelFR";
                wheelObj.transform.parent = wheelObjects[1];
                wheelObj.transform.localPosition = Vector3.zero;

                Vector3 wheelScale = Vector3.Scale(wheelObj.transform.localScale, wheelFront.scale);
                wheelObj.transform.localScale = wheelScale;
                VehicleWheelModel.CalculateWheelPropertiesFromMesh(wheelObj.transform, out properties.frontTyreDiameter, out properties.frontTyreWidth, out frontWheelOffset, false);

                // Lifts the pivot by half the diameter minus minHeight plus the part's y, e.g.
                // diameter 0.28 and y 0 give 0.14 - 0.148 = -0.008; the x offset moves the pivot
                // along its own right axis.
                wheelObjects[1].localPosition += Vector3.up * ((properties.frontTyreDiameter / 2) - minHeight + wheelFront.position.y);
                wheelObjects[1].localPosition += wheelObjects[1].right * wheelFront.position.x;
            }

            if (TryInstantiateFromResource(factoryWheelsFolder + wheelFront.name, out wheelObj))
            {
                wheelObj.name = "wheelFL";
                wheelObj.transform.parent = wheelObjects[0];
                wheelObj.transform.localPosition = Vector3.zero;

                Vector3 wheelScale = Vector3.Scale(wheelObj.transform.localScale, wheelFront.scale);
                // Negating x mirrors the mesh for the left side, and its x offset is subtracted,
                // so a positive part x moves both sides outward.
                wheelScale.x = -wheelScale.x;
                wheelObj.transform.localScale = wheelScale;
                wheelObjects[0].localPosition += Vector3.up * ((properties.frontTyreDiameter / 2) - minHeight + wheelFront.position.y);
                wheelObjects[0].localPosition -= wheelObjects[0].right * wheelFront.position.x;
            }


            if (TryInstantiateFromResource(factoryWheelsFolder + wheelRear.name, out wheelObj))
            {
                wheelObj.name = "wheelRR";
                wheelObj.transform.parent = wheelObjects[3];
                wheelObj.transform.localPosition = Vector3.zero;

                Vector3 wheelScale = Vector3.Scale(wheelObj.transform.localScale, wheelRear.scale);
                wheelObj.transform.localScale = wheelScale;
                VehicleWheelModel.CalculateWheelPropertiesFromMesh(wheelObj.transform, out properties.rearTyreDiameter, out properties.rearTyreWidth, out rearWheelOffset, false);

                wheelObjects[3].localPosition += Vector3.up * ((properties.rearTyreDiameter / 2) - minHeight + wheelRear.position.y);
                wheelObjects[3].localPosition += wheelObjects[3].right * wheelRear.position.x;

            }

            if (TryInstantiateFromResource(factoryWheelsFolder + wheelRear.name, out wheelObj))
            {
                wheelObj.name = "wheelRL";
                wheelObj.transform.parent = wheelObjects[2];
                wheelObj.transform.localPosition = Vector3.zero;

                Vector3 wheelScale = Vector3.Scale(wheelObj.transform.localScale, wheelRear.scale);
                wheelScale.x = -wheelScale.x;
                wheelObj.transform.localScale = wheelScale;
                wheelObjects[2].localPosition += Vector3.up * ((properties.rearTyreDiameter / 2) - minHeight + wheelRear.position.y);
                wheelObjects[2].localPosition -= wheelObjects[2].right * wheelRear.position.x;
            }

            // Measured between pivots after all offsets: wheelbase from front-left to rear-left,
            // each track from left to right plus twice that axle's mesh offset.
            properties.wheelbase = Vector3.Distance(wheelObjects[0].position, wheelObjects[2].position);
            properties.frontTrack = Vector3.Distance(wheelObjects[0].position, wheelObjects[1].position) + (frontWheelOffset * 2);
            properties.rearTrack = Vector3.Distance(wheelObjects[2].position, wheelObjects[3].position) + (rearWheelOffset * 2);
        }
        catch (Exception e)
        {
            // Any exception while building wheels is logged, and assembly continues with whatever
            // wheels and properties were already set.
            Debug.LogException(e);
        }

        //Reposition Kart on ground using new height
        properties.rideHeight = 0.2f - wheelRear.position.y;

        //Set Animator references
        VehicleAnimator myVehicleAnimator = myKart.AddComponent<VehicleAnimator>();
        myVehicleAnimator.vehicle = chassisObj.GetComponent<Animation>();
        // All four slots are passed, including any that fell back to the root, so the animator
        // always gets front-left, front-right, rear-left, rear-right order.
        myVehicleAnimator.SetWheelModels(wheelObjects);


        // Create Engine

        GameObject engineObj;
        // The engine mesh is optional: an empty name or missing prefab skips it without aborting.
        if (!string.IsNullOrEmpty(engine.name))
        {
            if (TryInstantiateFromResource(factoryEnginesFolder + engine.name, out engineObj))
            {
                List<Transform> foundItems = new List<Transform>();

                // The mount is the first transform whose name contains "Engine_Locator", falling
                // back to "_engine"; without either, the engine stays unparented at the scene root
                // but is still handed to the animator.
                FindAllChildrenRecursive("Engine_Locator", chassisObj.transform, foundItems);

                if (foundItems.Count == 0)
                {
                    FindAllChildrenRecursive("_engine", chassisObj.transform, foundItems);
                }

                if (foundItems.Count == 0)
                {
                    Debug.LogWarning("Engine mount not found on chassis \"" + chassis.name + "\"");
                }
                else
                {
                    engineObj.name = "engine";
                    engineObj.transform.parent = foundItems[0];
                    engineObj.transform.localPosition = new Vector3(0.05f, -0.25f, 0.3f) + engine.position;
                    engineObj.transform.localScale = Vector3.Scale(engineObj.transform.localScale, engine.scale);
                }
                myVehicleAnimator.engine = engineObj;
            }
        }

        // Create engine behaviour script

        GameObject engineSetupObj;
        if (!string.IsNullOrEmpty(engineSetupName))
        {
            if (TryInstantiateFromResource(EngineFolder + engineSetupName, out engineSetupObj))
            {
                // Old engine scripts are looked up before the new prefab is parented, so only the
                // ones from the setup are removed; DestroyImmediate lets the lookup below find the
                // new VehicleEngine rather than the old one.
                VehicleEngine oldEngineScript = myKart.GetComponentInChildren<VehicleEngine>();
                EngineSoundSystem oldEngineSoundScript = myKart.GetComponentInChildren<EngineSoundSystem>();

                if (oldEngineScript != null)
                    GameObject.DestroyImmediate(oldEngineScript);

                if (oldEngineSoundScript != null)
                    GameObject.DestroyImmediate(oldEngineSoundScript);

                engineSetupObj.transform.parent = myKart.transform;
                engineSetupObj.name = engineSetupName;
            }
        }

        //Allow particle setup
        var newEngineScript = myKart.GetComponentInChildren<VehicleEngine>();
        // In the simple model the engine script is removed; with dynamics, a positive override
        // replaces torqueMultiplier and the exhaust emitter is created.
        if (newEngineScript != null)
        {
            if (useDynamics)
            {
                //Change engine performance based on power override, if required
                if (enginePowerOverride > 0)
                    newEngineScript.torqueMultiplier = enginePowerOverride;

                //Setup particle emitter
                newEngineScript.CreateParticleEmitter("ExhaustStandard");
            }
            else
            {
                GameObject.DestroyImmediate(newEngineScript);
            }
        }

        var vehicleBase = myKart.GetComponent<VehicleBase>();
        // The measured properties reach the vehicle only through a VehicleBase on the root; a kart
        // built without a setup keeps them nowhere.
        if (vehicleBase != null)
            vehicleBase.properties = properties;


        //Raise kart if required
        myKart.transform.position += Vector3.up * properties.rideHeight;

        // The root has been lifted by rideHeight = 0.2 minus the rear part's y, e.g. y 0.05 lifts
        // it 0.15 above where it was placed.
        myKart.SetActive(true);

        return myKart;
    }

    #region Utility

    /// Instantiate prefab, return success
    public static bool TryInstantiateFromResource(string assetPath, out GameObject newObject)
    {
        // Resources.Load returns null for a missing path, which is reported as false with a
        // warning; the cast throws if the asset exists but is not a GameObject.
        var prefab = Resources.Load(assetPath);
        if (prefab == null)
        {
            Debug.LogWarning("[VehicleFactory] Resource not found: \"" + assetPath + "\"");
            newObject = null;
            return false;
        }
        newObject = (GameObject)GameObject.Instantiate(prefab);

        //Remove confusing name change
        newObject.name = newObject.name.Replace("(Clone)", string.Empty);
        return true;
    }

    /// <summary>
    /// Name and placement of one part prefab; in CreateKartFromParts position is added to the base
    /// offset and scale multiplies the prefab's own scale.
    /// </summary>
    public class Part
    {
        public string name;
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale = Vector3.one;

        public Part(string name)
        {
            this.name = name;
            position = Vector3.zero;
            rotation = Vector3.zero;
            scale = Vector3.one;
        }
    }


    /// <summary>
    /// Names of every asset Resources.LoadAll returns for the folder, in its order; the assets
    /// themselves are loaded to get them.
    /// </summary>
    public static string[] GetAllFactoryChassisNames()
    {
        return Resources.LoadAll(factoryChassisFolder).Select(i => i.name).ToArray();
    }

    public static string[] GetAllFactoryWheelNames()
    {
        return Resources.LoadAll(factoryWheelsFolder).Select(i => i.name).ToArray();
    }

    public static string[] GetAllFactoryEngineNames()
    {
        return Resources.LoadAll(factoryEnginesFolder).Select(i => i.name).ToArray();
    }

    #endregion

    #region Driver

    /// <summary>
    /// Shortcut with no parent, helmet or racing suit, so the driver keeps its prefab textures.
    /// </summary>
    public static GameObject CreateDriverFromPrefab(string driverName)
    {
        return CreateDriverFromPrefab(driverName, null, null, string.Empty, true);
    }

    /// <summary>
    /// Any exception thrown while reading driverData or building the driver is logged with the
    /// data's name, and null is returned.
    /// </summary>
    public static GameObject CreateDriverFromPrefab(DriverData driverData, Transform parent = null)
    {
        GameObject driver = null;
        try
        {
            driver = CreateDriverFromPrefab(driverData.driverName, parent, driverData.SelectedHelmet, driverData.SelectedRacingSuit.textureName, driverData.Available);
        }
        catch
        {
            Debug.LogError("Error Creating Driver " + driverData.name + "!");
        }
        return driver;
    }

    /// <summary>
    /// Returns null when the driver prefab is missing. Helmet and suit are applied only when their
    /// names are non-empty and their textures load.
    /// </summary>
    public static GameObject CreateDriverFromPrefab(string driverName, Transform parent, CosmeticData helmetData, string racingSuitName, bool available)
    {
        string helmetName = string.Empty;
        if (helmetData != null)
        {
            helmetName = helmetData.textureName;
        }

        var driverPrefab = (GameObject)Resources.Load(factoryDriversFolder + driverName);

        if (driverPrefab == null)
        {
            return null;
        }

        var driver = GameObject.Instantiate(driverPrefab);

        //Set active
        driver.SetActive(true);

        //Parent
        driver.transform.parent = parent;
        // With a null parent the driver sits at the world origin.
        driver.transform.localPosition = Vector3.zero;
        driver.name = "Driver_" + driverName;

        //Get resources
        if (!string.IsNullOrEmpty(helmetName))
        {
            //Get Textures
            Texture helmetTexture = Resources.Load<Texture>("Drivers/Helmets/" + helmetName);
            GameObject helmetExtras = null;
            if (helmetData != null && !string.IsNullOrEmpty(helmetData.prefabName))
            {
                helmetExtras = Resources.Load<GameObject>("Drivers/Helmets/" + helmetData.prefabName);
            }

            //Apply resources
            if (helmetTexture != null)
            {
                var renderers = driver.GetComponentsInChildren<MeshRenderer>();
                foreach (var renderer in renderers)
                {
                    //Helmet
                    if (renderer.name.ToLower().Contains("head"))
                    {
                        // Copying the material first confines the texture change to this renderer
                        // instead of every object sharing the prefab's material.
                        renderer.sharedMaterial = new Material(renderer.sharedMaterial);
                        renderer.sharedMaterial.mainTexture = helmetTexture;

                        //Apply extras
                        if (helmetExtras != null)
                        {
                            GameObject newHelmetExtras = GameObject.Instantiate(helmetExtras);
                            newHelmetExtras.transform.parent = renderer.transform;
                            newHelmetExtras.transform.localPosition = Vector3.zero;
                            newHelmetExtras.transform.localRotation = Quaternion.identity;

                            // Clearing the reference limits the helmet extras to the first
                            // renderer whose lowercase name contains "head".
                            helmetExtras = null;
                        }
                    }
                }
            }
        }

        if (!string.IsNullOrEmpty(racingSuitName))
        {
            //Get Textures
            Texture racingSuitTexture = Resources.Load<Texture>("Drivers/RacingSuits/" + racingSuitName);

            //Apply resources
            if (racingSuitTexture != null)
            {
                var renderers = driver.GetComponentsInChildren<SkinnedMeshRenderer>();
                foreach (var renderer in renderers)
                {
                    // The suit texture goes on every skinned renderer whose lowercase name
                    // contains "body", each with its own material copy.
                    if (renderer.name.ToLower().Contains("body"))
                    {
                        renderer.sharedMaterial = new Material(renderer.sharedMaterial);
                        renderer.sharedMaterial.mainTexture = racingSuitTexture;
                    }
                }
            }
        }

        return driver;
    }


    /// <summary>
    /// Seats the driver at a constant offset and, when both the kart's VehicleAnimator and the
    /// driver's Animation exist, links them so the animator can play the driver.
    /// </summary>
    public static void AttachDriverToVehicle(GameObject driver, GameObject vehicle)
    {
        driver.transform.parent = vehicle.transform;
        driver.transform.localPosition = new Vector3(0, -0.2f, 0.063f);

        var driverAnimation = driver.GetComponent<Animation>();
        var vehicleAnimator = vehicle.GetComponent<VehicleAnimator>();

        if (vehicleAnimator != null && driverAnimation != null)
        {
            vehicleAnimator.driver = driverAnimation;
        }
    }

    #endregion

    #region Recursive Search Functions

    /// <summary>
    /// A case-insensitive name match destroys that object and stops the descent there; otherwise
    /// every child is searched. GameObject.Destroy takes effect at end of frame.
    /// </summary>
    private static void DestroyNamedChildrenRecursive(Transform transform, string[] namesToDestroy)
    {
        bool destroy = false;
        for (int i = 0; i < namesToDestroy.Length; i++)
        {
            if (string.Equals(namesToDestroy[i], transform.name, StringComparison.OrdinalIgnoreCase))
            {
                destroy = true;
                break;
            }
        }

        if (destroy)
        {
            GameObject.Destroy(transform.gameObject);
        }
        else
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                DestroyNamedChildrenRecursive(transform.GetChild(i), namesToDestroy);
            }
        }

    }

    /// <summary>
    /// Depth-first, pre-order collection that includes the starting transform, using a
    /// case-sensitive substring match; results accumulate in the caller's list.
    /// </summary>
    private static void FindAllChildrenRecursive(string findText, Transform transform, List<Transform> foundItems)
    {
        if (transform.name.Contains(findText))
            foundItems.Add(transform);

        for (int i = 0; i < transform.childCount; i++)
            FindAllChildrenRecursive(findText, transform.GetChild(i), foundItems);
    }
    #endregion
}
