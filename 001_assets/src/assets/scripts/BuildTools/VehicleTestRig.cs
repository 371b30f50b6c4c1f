/*
 * Builds a preview vehicle from factory data and drives its animations from on-screen IMGUI
 * controls. Awake caches the available part and material names. Each OnGUI draws a draggable
 * window whose kart-data editor destroys and rebuilds the vehicle whenever one of its controls
 * changes. Once a vehicle exists, animation sliders and buttons are drawn below the editor. The
 * rig passes itself to every vehicle it builds as the IVehicleAnimatable, so the animator reads
 * steering, throttle and wheel speed straight from this component's fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// MonoBehaviour to spawn in a vehicle and switch between available vehicle setups
/// for previewing its animations.
/// </summary>
public class VehicleTestRig : MonoBehaviour, IVehicleAnimatable
{
    // Test steering and throttle variables can be hooked up to screen controls trivially
    [Range(-1.0f, 1.0f)]
    public float testSteer;

    [Range(-1.0f, 1.0f)]
    public float testThrottle;

    [Range(-1.0f, 10.0f)]
    public float testWheelRotationSpeed;

    public float testRotation;

    // default model and driver names
    public string kartModelName = "Vintage";
    public string driverModelName = "Driver 2014-10-14";
    public string className = "Cadet";

    /// <summary>
    /// Starting position and size of the window. OnGUI stores GUILayout.Window's result back here,
    /// so a drag persists between frames.
    /// </summary>
    private Rect testWindow = new Rect(0.0f, 0.0f, 320.0f, 400.0f);

    public VehicleTestRig()
    { }

    /// <summary>
    /// Clears the driving inputs and caches the name lists once, so the selectors need not query
    /// the factory or paint shop every GUI frame.
    /// </summary>
    void Awake()
    {
        // default driving inputs
        testThrottle = 0.0f;
        testSteer = 0.0f;
        testRotation = 0.0f;
        testWheelRotationSpeed = 0.0f;

        // load in all the available vehicle parts for editing menu
        allChassisNames = VehicleFactory.GetAllFactoryChassisNames();
        // Wheels are split by a case-insensitive substring match, so a name with neither word
        // appears in neither list and a name with both appears in both.
        allWheelNamesFront = VehicleFactory.GetAllFactoryWheelNames().Where(n => n.ToLower().Contains("front")).ToArray();
        allWheelNamesRear = VehicleFactory.GetAllFactoryWheelNames().Where(n => n.ToLower().Contains("rear")).ToArray();
        allEngineNames = VehicleFactory.GetAllFactoryEngineNames();

        // load in all the vehicle texture variations
        allChassisMaterialNames = VehiclePaintShop.GetAllPaintShopChassisMaterialNames();
        allWheelMaterialNames = VehiclePaintShop.GetAllPaintShopWheelMaterialNames();
        allEngineMaterialNames = VehiclePaintShop.GetAllPaintShopEngineMaterialNames();
    }

    /// <summary>
    /// Returns null if the factory yields nothing. An empty driver name skips driver attachment.
    /// Setting animatable hands control inputs to the caller, normally this rig.
    /// </summary>
    static VehicleAnimator CreateTestVehicleFromFactory(string chassisName, string driverName, string className, IVehicleAnimatable animatable)
    {
        // create from the factory
        GameObject newVehicle = VehicleFactory.CreateKart(null, chassisName, className, string.Empty, string.Empty);
        if (newVehicle == null)
        {
            return null;
        }

        // attach driver separately
        if (!string.IsNullOrEmpty(driverName))
        {
            GameObject newDriver = VehicleFactory.CreateDriverFromPrefab(driverName);
            VehicleFactory.AttachDriverToVehicle(newDriver, newVehicle);
        }

        var animator = newVehicle.GetComponent<VehicleAnimator>();
        animator.animatable = animatable;

        return animator;
    }

    /// <summary>
    /// Builds the kart part by part, attaches the driver if one is named, and then applies
    /// materials to the result. The chassis material name fills both of the first two texture
    /// arguments.
    /// </summary>
    static VehicleAnimator CreateTestVehicleFromFactoryParts(
        string driverName,
        string chassisName,
        string wheelFrontName,
        string wheelRearName,
        string engineName,
        string chassisMaterialName,
        string wheelFrontMaterialName,
        string wheelRearMaterialName,
        string engineMaterialName,
        IVehicleAnimatable animatable)
    {
        // create from the factory
        GameObject newVehicle = VehicleFactory.CreateKartFromParts(null, 
            new VehicleFactory.Part(chassisName), 
            new VehicleFactory.Part(wheelFrontName), 
            new VehicleFactory.Part(wheelRearName), 
            new VehicleFactory.Part(engineName), 
            string.Empty, string.Empty, 0.0f, 0.0f, 0.0f, false, null, null);
        if (newVehicle == null)
        {
            return null;
        }

        // attach driver separately
        if (!string.IsNullOrEmpty(driverName))
        {
            GameObject newDriver = VehicleFactory.CreateDriverFromPrefab(driverName);
            VehicleFactory.AttachDriverToVehicle(newDriver, newVehicle);
        }

        var animator = newVehicle.GetComponent<VehicleAnimator>();
        animator.animatable = animatable;

        // apply the selected materials
        VehiclePaintShop.ApplyTexturesToKart(animator,
            chassisMaterialName,
            chassisMaterialName,
            wheelFrontMaterialName,
            wheelRearMaterialName,
            engineMaterialName,
            null);

        return animator;
    }

    /// <summary>
    /// Same flow as the other builders, but the kart comes from KartData, including its generation
    /// and the upgrade list edited in the window.
    /// </summary>
    static VehicleAnimator CreateTestVehicleFromKartData(string driverName, KartData kartData, IVehicleAnimatable animatable)
    {
        // create from the factory
        GameObject newVehicle = VehicleFactoryDataAdapter.CreateKartFromData(null, kartData, false, false, false, 0, false);
        if (newVehicle == null)
        {
            return null;
        }

        // attach driver separately
        if (!string.IsNullOrEmpty(driverName))
        {
            GameObject newDriver = VehicleFactory.CreateDriverFromPrefab(driverName);
            VehicleFactory.AttachDriverToVehicle(newDriver, newVehicle);
        }

        var animator = newVehicle.GetComponent<VehicleAnimator>();
        animator.animatable = animatable;

        return animator;
    }

    /// <summary>
    /// The three inputs below are the IVehicleAnimatable members the animator polls. They return
    /// the raw test values with no scaling.
    /// </summary>
    public float GetNormalisedSteeringAngle()
    {
        return testSteer;
    }

    public float GetNormalisedThrottlePosition()
    {
        return testThrottle;
    }

    public float GetWheelRotationSpeed()
    {
        return testWheelRotationSpeed;
    }

    string[] allChassisNames;
    string[] allWheelNamesFront;
    string[] allWheelNamesRear;
    string[] allEngineNames;
    /// <summary>
    /// Selection indices default to 0, so each selector starts on its first option.
    /// </summary>
    int selectedChassis;
    int selectedWheelFront;
    int selectedWheelRear;
    int selectedEngine;

    public string chassisName;
    public string wheelFrontName;
    public string wheelRearName;
    public string engineName;

    public string chassisMaterialName;
    public string wheelFrontMaterialName;
    public string wheelRearMaterialName;
    public string engineMaterialName;

    string[] allChassisMaterialNames;
    string[] allWheelMaterialNames;
    string[] allEngineMaterialNames;
    int selectedChassisMaterial;
    int selectedWheelFrontMaterial;
    int selectedWheelRearMaterial;
    int selectedEngineMaterial;

    public KartData kartData;

    /// <summary>
    /// One expand flag for each of the three upgrade slots, matching indices 0 to 2 of
    /// kartData.upgrades.
    /// </summary>
    public bool[] upgradeExpanded = new bool[3];
    public bool createDriver = true;

    void OnGUI()
    {
        // The fixed window id 123 identifies this window to IMGUI across frames.
        testWindow = GUILayout.Window(123, testWindow, OnWindow, "Vehicle Animation Test");
    }

    void OnWindow(int id)
    {
        // The 10000-wide, 15-high drag strip covers the title bar at any window width.
        GUI.DragWindow(new Rect(0.0f, 0.0f, 10000.0f, 15.0f));

        // === KART DATA (UPGRADE GENERATION) MODEL MENUS ===
        DrawCreateVehicleFromKartDataGUI();

        // === ANIMATION PARAMETER MENUS ===

        if (testAnimator == null)
        {
            GUILayout.Label("No vehicle loaded");
            return;
        }

        DrawAnimationTestGUI();
    }

    /// <summary>
    /// The selection is returned by ref so the caller's index persists across frames. allOptions
    /// must be non-empty, because the name lookup indexes it directly.
    /// </summary>
    static string DrawVerticalPartSelector(string title, ref int selection, string[] allOptions)
    {
        GUILayout.BeginVertical();
        GUILayout.Label(title);
        selection = GUILayout.SelectionGrid(selection, allOptions, 1);
        string selectedName = allOptions[selection];
        GUILayout.EndVertical();
        return selectedName;
    }

    /// <summary>
    /// The round trip through object unboxes as int. This only works for int-backed enums whose
    /// values run 0, 1, 2 in declaration order. For example, with A=0, B=1, C=2, clicking the third
    /// row yields 2, which maps back to C.
    /// </summary>
    static void DrawVerticalEnumSelector<T>(string title, ref T selection) where T : struct, System.IConvertible
    {
        GUILayout.BeginVertical(GUILayout.MinWidth(128.0f));
        GUILayout.Label(title);
        var allValues = System.Enum.GetNames(typeof(T));
        int valueIndex = (int)(object)selection;
        valueIndex = GUILayout.SelectionGrid(valueIndex, allValues, 1);
        GUILayout.EndVertical();
        selection = (T)(object)valueIndex;
    }

    void DrawCreateVehicleFromPartsGUI()
    {
        // Clearing the flag first means only edits made in this section trigger the rebuild below.
        GUI.changed = false;

        GUILayout.Label("Model Selection:");
        GUILayout.BeginHorizontal();
        chassisName = DrawVerticalPartSelector("Chassis", ref selectedChassis, allChassisNames);
        wheelFrontName = DrawVerticalPartSelector("WheelF", ref selectedWheelFront, allWheelNamesFront);
        wheelRearName = DrawVerticalPartSelector("WheelR", ref selectedWheelRear, allWheelNamesRear);
        engineName = DrawVerticalPartSelector("Engine", ref selectedEngine, allEngineNames);
        GUILayout.EndHorizontal();

        GUILayout.Label("Material Selection:");
        GUILayout.BeginHorizontal();
        chassisMaterialName = DrawVerticalPartSelector("Chassis", ref selectedChassisMaterial, allChassisMaterialNames);
        wheelFrontMaterialName = DrawVerticalPartSelector("WheelF", ref selectedWheelFrontMaterial, allWheelMaterialNames);
        wheelRearMaterialName = DrawVerticalPartSelector("WheelR", ref selectedWheelRearMaterial, allWheelMaterialNames);
        engineMaterialName = DrawVerticalPartSelector("Engine", ref selectedEngineMaterial, allEngineMaterialNames);
        GUILayout.EndHorizontal();

        createDriver = GUILayout.Toggle(createDriver, "Create Driver");

        // Any change, including each slider or toggle step, destroys the current vehicle and
        // builds a new one from all current selections.
        if (GUI.changed)
        {
            if (testAnimator != null)
            {
                GameObject.Destroy(testAnimator.gameObject);
            }

            // if don't want driver, prepare an empty name to skip attachment
            string driverToProvide = createDriver ? driverModelName : string.Empty;
            testAnimator = CreateTestVehicleFromFactoryParts(
                driverToProvide,
                chassisName,
                wheelFrontName,
                wheelRearName,
                engineName,
                chassisMaterialName,
                wheelFrontMaterialName,
                wheelRearMaterialName,
                engineMaterialName,
                this);
        }
    }

    /// <summary>
    /// The label shows the value to two decimals, so 1.5 reads "1.50". The returned value is
    /// confined to min to max by the slider.
    /// </summary>
    static float DrawUpgradeFieldSlider(string title, float value, float min, float max)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(title + ": " + value.ToString("0.00"), GUILayout.Width(140.0f));
        float newValue = GUILayout.HorizontalSlider(value, min, max);
        GUILayout.EndHorizontal();
        return newValue;
    }

    /// <summary>
    /// Clamping happens only on a click. For example, with value 14 and max 14, "+" gives Min(15,
    /// 14) = 14. The label pads to two digits, so 3 shows as "03".
    /// </summary>
    static int DrawUpgradeNumberSelector(string title, int value, int min, int max)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(title, GUILayout.Width(140.0f));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("-", GUILayout.Width(32f)))
        {
            value = Mathf.Max(value - 1, min);
        }
        GUILayout.Label(value.ToString("00"), GUILayout.Width(32.0f));
        if (GUILayout.Button("+", GUILayout.Width(32f)))
        {
            value = Mathf.Min(value + 1, max);
        }
        GUILayout.EndHorizontal();
        return value;
    }

    /// <summary>
    /// Gives one pip entry at unit scale. The editing GUI reads perPipOffsets[0], so at least one
    /// entry must exist.
    /// </summary>
    static KartData.KartUpgrade GetDefaultKartUpgade()
    {
        return new KartData.KartUpgrade()
        {
            perPipOffsets = new List<Upgrade.PipSetting>()
            {
                new Upgrade.PipSetting()
                {
                    scale = Vector3.one,
                }
            }
        };
    }

    /// <summary>
    /// Reset swaps in a fresh default. The caller stores the returned upgrade back into the list,
    /// which is how that swap reaches kartData. The expand flag is changed through ref so it
    /// survives between frames.
    /// </summary>
    static KartData.KartUpgrade DrawUpgradeEditingGUI(KartData.KartUpgrade upgrade, string upgradeName, ref bool upgradeExpanded)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(upgradeName);
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("Reset", GUILayout.Width(64.0f)))
        {
            upgrade = GetDefaultKartUpgade();
        }
        if (upgradeExpanded)
        {
            if (GUILayout.Button("-", GUILayout.Width(28.0f)))
            {
                upgradeExpanded = false;
            }
        }
        else
        {
            if (GUILayout.Button("+", GUILayout.Width(28.0f)))
            {
                upgradeExpanded = true;
            }
        }
        GUILayout.EndHorizontal();
        if (upgradeExpanded)
        {
            // Mesh and texture ids are limited to 0 to 14 by the number selector.
            upgrade.meshId = DrawUpgradeNumberSelector(upgradeName + " Mesh ID", upgrade.meshId, 0, 14);
            upgrade.textureId = DrawUpgradeNumberSelector(upgradeName + " Tex ID", upgrade.textureId, 0, 14);
            upgrade.perPipOffsets[0].scale.x = DrawUpgradeFieldSlider(upgradeName + " Scale X", upgrade.perPipOffsets[0].scale.x, 0.1f, 3.0f);
            upgrade.perPipOffsets[0].scale.y = DrawUpgradeFieldSlider(upgradeName + " Scale Y", upgrade.perPipOffsets[0].scale.y, 0.1f, 3.0f);
            upgrade.perPipOffsets[0].scale.z = DrawUpgradeFieldSlider(upgradeName + " Scale Z", upgrade.perPipOffsets[0].scale.z, 0.1f, 3.0f);
            upgrade.perPipOffsets[0].position.x = DrawUpgradeFieldSlider(upgradeName + " Pos X", upgrade.perPipOffsets[0].position.x, -1.0f, 1.0f);
            upgrade.perPipOffsets[0].position.y = DrawUpgradeFieldSlider(upgradeName + " Pos Y", upgrade.perPipOffsets[0].position.y, -1.0f, 1.0f);
            upgrade.perPipOffsets[0].position.z = DrawUpgradeFieldSlider(upgradeName + " Pos Z", upgrade.perPipOffsets[0].position.z, -1.0f, 1.0f);
        }

        return upgrade;
    }

    void DrawCreateVehicleFromKartDataGUI()
    {
        // As in the parts editor, the flag is cleared so that only this section's controls decide
        // whether to rebuild.
        GUI.changed = false;

        GUILayout.BeginHorizontal();
        DrawVerticalEnumSelector("Generation", ref kartData.generation);
        GUILayout.EndHorizontal();

        // hack in defaults
        if (kartData.upgrades == null || kartData.upgrades.Count == 0)
        {
            kartData.upgrades = new List<KartData.KartUpgrade>
            {
                GetDefaultKartUpgade(),
                GetDefaultKartUpgade(),
                GetDefaultKartUpgade()
            };
        }

        GUILayout.Label("Upgrades");
        kartData.upgrades[0] = DrawUpgradeEditingGUI(kartData.upgrades[0], "Engine", ref upgradeExpanded[0]);
        kartData.upgrades[1] = DrawUpgradeEditingGUI(kartData.upgrades[1], "Wheel", ref upgradeExpanded[1]);
        kartData.upgrades[2] = DrawUpgradeEditingGUI(kartData.upgrades[2], "Chassis", ref upgradeExpanded[2]);

        createDriver = GUILayout.Toggle(createDriver, "Create Driver");

        // Reload sets the flag by hand, forcing a rebuild even when nothing was edited.
        if (GUILayout.Button("Reload", GUILayout.Width(64.0f)))
        {
            GUI.changed = true;
        }

        // A new vehicle replaces the old one here. The flag stays true afterwards, so the rotation
        // step at the end of DrawAnimationTestGUI also applies to the fresh vehicle.
        if (GUI.changed)
        {
            if (testAnimator != null)
            {
                GameObject.Destroy(testAnimator.gameObject);
            }

            // if don't want driver, prepare an empty name to skip attachment
            string driverToProvide = createDriver ? driverModelName : string.Empty;
            testAnimator = CreateTestVehicleFromKartData(driverToProvide, kartData, this);
        }
    }

    void DrawAnimationTestGUI()
    {
        // These names come from the parts-selector fields, not from kartData.
        GUILayout.Label("Current Vehicle: " + chassisName + ", " + wheelFrontName + ", " + wheelRearName + ", " + engineName);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Rotation", GUILayout.Width(96.0f));
        // The angle is in degrees about world up. For example, 90 turns the vehicle a quarter
        // turn, applied below only on frames where something changed.
        testRotation = GUILayout.HorizontalSlider(testRotation, 0.0f, 360.0f);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Throttle", GUILayout.Width(96.0f));
        // Throttle, steer and speed are not pushed anywhere. The animator picks them up through
        // the interface getters on its own.
        testThrottle = GUILayout.HorizontalSlider(testThrottle, -1.0f, 1.0f);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Steer", GUILayout.Width(96.0f));
        testSteer = GUILayout.HorizontalSlider(testSteer, -1.0f, 1.0f);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Speed", GUILayout.Width(96.0f));
        testWheelRotationSpeed = GUILayout.HorizontalSlider(testWheelRotationSpeed, 0.0f, 15.0f);
        GUILayout.EndHorizontal();

        if (GUILayout.Button("Bump!"))
        {
            testAnimator.PlayBumpEvent();
        }

        // The loop index doubles as the emote id, so buttons follow the order of GetAnimNames.
        for (var i = 0; i < VehicleAnimator.GetAnimNames().Length; ++i)
        {
            if (GUILayout.Button("Anim: " + VehicleAnimator.GetAnimNames()[i]))
            {
                testAnimator.PlayEmote(i);
            }
        }

        // if something changed that requires an update
        if (GUI.changed)
        {
            testAnimator.transform.rotation = Quaternion.AngleAxis(testRotation, Vector3.up);
        }
    }

    /// <summary>
    /// The one vehicle on show. Every rebuild destroys its GameObject before replacing it, and it
    /// stays null when a build fails.
    /// </summary>
    private VehicleAnimator testAnimator;

    /// <summary>
    /// Both steering-angle getters report a constant 0 whatever the slider positions are.
    /// </summary>
    public float GetSteeringAngleLeft()
    {
        return 0.0f;
    }

    public float GetSteeringAngleRight()
    {
        return 0.0f;
    }
}
