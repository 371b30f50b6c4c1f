/*
 * Turns a KartData record into a kart GameObject. It derives chassis, tyre and engine resource
 * keys from the generation and the three upgrades, then hands them to
 * VehicleFactory.CreateKartFromParts. Flags choose the race components and engine setup, and
 * multiplayer mode swaps the upgrade values for remapped ones plus overrides from a temporary
 * sprint setup. Once the kart exists, VehiclePaintShop applies paint textures, tyre material and a
 * number plate through the VehicleAnimator the factory attached.
 */
using System;
using UnityEngine;


// Bridge class thats builds KartGen data into gameobject kart
public class VehicleFactoryDataAdapter
{

    /// <summary>
    /// Returns null if the factory fails. upgrades is indexed 0 engine, 1 tyres, 2 chassis and must
    /// hold at least three entries.
    /// </summary>
    public static GameObject CreateKartFromData(Transform parent, KartData kart, bool createRaceComponents, bool useDynamics, bool freshTyres, int raceNumber, bool useMultiplayerSettings = false)
    {
        string generationKey = kart.generation.ToString().ToLower();

        var chassisUpgrade = kart.upgrades[2];
        var tyreUpgrade = kart.upgrades[1];
        var engineUpgrade = kart.upgrades[0];

        // The {1,0:00} format zero-pads to two digits, e.g. generation Sprint with chassis meshId
        // 3 gives "sprint_chassis03", and engine meshId 3 gives "engine03".
        string chassisKey = string.Format("{0}_chassis{1,0:00}", generationKey, chassisUpgrade.meshId);
        string tyreKeyFl = string.Format("{0}_tires{1,0:00}_front", generationKey, tyreUpgrade.meshId);
        string tyreKeyRl = string.Format("{0}_tires{1,0:00}_rear", generationKey, tyreUpgrade.meshId);
        string engineKey = string.Format("engine{0,0:00}", engineUpgrade.meshId);

        //Apply input settings

        string defaultSetupName = string.Empty;
        string defaultEngineSetupName = string.Empty;
        // Without race components both names stay empty, so the factory builds a bare root without
        // physics or race logic; multiplayer mode below still sets the engine setup.
        if (createRaceComponents)
        {
            //AI
            defaultSetupName = kart.generation.ToString().ToLower();

            //Particles
            defaultEngineSetupName = string.Empty;
            if (kart.engineSize != KartData.EngineSizeType.UseVehicleSetup)
            {
                defaultEngineSetupName = kart.engineSize.ToString();
            }
        }

        var enginePower = engineUpgrade.Setting;
        var wheelGrip = tyreUpgrade.Setting;
        var chassisUpgradeVal = chassisUpgrade.Setting;

        GameObject setupObj = null;
        VehicleDynamics overrideDynamics = null;
        VehicleSimple overrideSimple = null;

        if (useMultiplayerSettings)
        {
            // Multiplayer forces the sprint engine setup and reads overrides from a sprint setup
            // instantiated only as a template, which is destroyed once the factory has copied its
            // values.
            GetUpgradesForMultiplayer(ref enginePower, ref wheelGrip, ref chassisUpgradeVal);
            defaultEngineSetupName = "sprint";

            if (VehicleFactory.TryInstantiateFromResource(VehicleFactory.factorySetupsFolder + "sprint", out setupObj))
            {
                overrideDynamics = setupObj.GetComponent<VehicleDynamics>();
                overrideSimple = setupObj.GetComponent<VehicleSimple>();
            }
        }

        var chassisPart = new VehicleFactory.Part(chassisKey) { position = chassisUpgrade.Position, rotation = chassisUpgrade.Rotation, scale = chassisUpgrade.Scale };
        var wheelFrontPart = new VehicleFactory.Part(tyreKeyFl) { position = tyreUpgrade.Position, rotation = tyreUpgrade.Rotation, scale = tyreUpgrade.Scale };
        var wheelRearPart = new VehicleFactory.Part(tyreKeyRl) { position = tyreUpgrade.Position, rotation = tyreUpgrade.Rotation, scale = tyreUpgrade.Scale };
        var enginePart = new VehicleFactory.Part(engineKey) { position = engineUpgrade.Position, rotation = engineUpgrade.Rotation, scale = engineUpgrade.Scale };
        // The same tyre upgrade feeds both axles; only the front or rear suffix in the key
        // differs.
        GameObject myKart = VehicleFactory.CreateKartFromParts(parent, chassisPart, wheelFrontPart, wheelRearPart, enginePart, defaultSetupName, defaultEngineSetupName, enginePower, wheelGrip, chassisUpgradeVal, useDynamics, overrideDynamics, overrideSimple);

        if (setupObj != null)
        {
            GameObject.DestroyImmediate(setupObj);
        }

        if (myKart == null)
        {
            return null;
        }

        //Paint Kart (re-colour textures and emblem)
        VehicleAnimator animator = myKart.GetComponent<VehicleAnimator>();

        //Get Texture Names

        //	Chassis
        CosmeticData chassisColor = kart.SelectedChassisColor;
        int chassis = 0; //default
        // A missing chassis colour falls back to index 0, giving "chassis00".
        if (chassisColor != null)
        {
            chassis = chassisColor.paintShopTextureIndex;
        }
        string chassisTextureName = string.Format("chassis{0,0:00}", chassis);

        // Tyre and engine textures use textureId rather than meshId, and the one tyre name is
        // passed for both front and rear.
        string tyreName = string.Format("tires{0,0:00}", kart.upgrades[1].textureId);

        // Engine
        string engineTextureName = string.Format("engine{0,0:00}", kart.upgrades[0].textureId);

        // Decals
        CosmeticData chassisDecals = kart.SelectedKartDecals;
        string chassisDecalsTextureName = string.Empty;
        if (chassisDecals != null)
        {
            chassisDecalsTextureName = string.Format("bodykit{0,0:00}", kart.SelectedKartDecals.paintShopTextureIndex);
        }

        //Get Material
        Material tyreMaterial = null;
        bool forceBlackOut = false;

        if (forceBlackOut && !kart.Available && !Tutorial.active && !createRaceComponents) //if multiplayer race - dont use incorrect blackout paint
        {
            chassisTextureName = "blackout";
            chassisDecalsTextureName = "blackout";
            tyreName = "blackout";
            engineTextureName = "blackout";
            tyreMaterial = null;
            forceBlackOut = true;
        }
        else if (freshTyres)
        {
            // Fresh tyres get the blueprint wheel material, others the standard one; a missing
            // material leaves tyreMaterial null with a warning.
            if (!VehiclePaintShop.TryLoadMaterialFromResource("PaintShop/Wheels/blueprint", out tyreMaterial))
            {
                Debug.LogWarning("Blueprint tyre material not found!");
            }
        }
        else
        {
            if (!VehiclePaintShop.TryLoadMaterialFromResource("PaintShop/Wheels/standard", out tyreMaterial))
            {
                Debug.LogWarning("standard tyre material not found!");
            }
        }

        //Apply textures
        VehiclePaintShop.ApplyTexturesToKart(animator, chassisTextureName, chassisDecalsTextureName, tyreName, tyreName, engineTextureName, tyreMaterial);

        //Raycing Number plate
        if (!forceBlackOut)
        {
            // The class index is clamped into 0..5 before the plate is generated, so out-of-range
            // classes use the nearest end.
            int classIndex = Mathf.Clamp((int)kart.Class, 0, 5);
            Material numberMaterial = NumberPlateGenerator.GenerateNumberPlateMaterial(raceNumber, classIndex);
            VehiclePaintShop.ApplyMaterialToPart(animator, numberMaterial, VehiclePaintShop.PartType.NumberPlate, null);
        }

        return myKart;
    }


    /// <summary>
    /// Maps each upgrade setting onto a multiplayer range by normalising it between the first kart
    /// of the first generation (pip 0) and the last kart of the last generation (pip 3). Needs at
    /// least one generation, karts in the first and last, and four pip offsets per upgrade.
    /// </summary>
    private static void GetUpgradesForMultiplayer(ref float engine, ref float grip, ref float chassis)
    {
        var generations = ItemDatabase.Instance.kartGenerations;
        int generationCount = generations.Count;
        var lastGeneration = generations[generationCount - 1];
        int lastKartIndex = lastGeneration.karts.Count - 1;
        KartData startKart = generations[0].karts[0];
        KartData perfectKart = lastGeneration.karts[lastKartIndex];

        float startEngineValue = startKart.upgrades[0].perPipOffsets[0].setting;
        float endEngineValue = perfectKart.upgrades[0].perPipOffsets[3].setting;
        float startGripValue = startKart.upgrades[1].perPipOffsets[0].setting;
        float endGripValue = perfectKart.upgrades[1].perPipOffsets[3].setting;
        float startChassisValue = startKart.upgrades[2].perPipOffsets[0].setting;
        float endChassisValue = perfectKart.upgrades[2].perPipOffsets[3].setting;

        //Multiplayer max power/grip/drag
        float maxEnginePower = 40f;
        float maxGripPower = 375f;
        float gripPowerRange = 20;
        float enginePowerRange = 3;

        float maxDrag = 6f;
        float maxDragRange = 2f;

        //convert upgrade level to power effect
        //	engine
        float enginePowerLevel = (engine - startEngineValue) / (endEngineValue - startEngineValue);
        // Example: start 10, end 20 and engine 15 give level 0.5 and power 40 + 0.5 * 3 = 41.5;
        // grip is mapped the same way onto 375 plus level times 20.
        engine = maxEnginePower + (enginePowerLevel * enginePowerRange);

        //	wheel grip
        float gripPowerLevel = (grip - startGripValue) / (endGripValue - startGripValue);
        grip = maxGripPower + (gripPowerLevel * gripPowerRange);

        //	chassis drag
        float dragLevel = (chassis - startChassisValue) / (startChassisValue - endChassisValue);
        // The drag level divides by start minus end, e.g. start 8, end 4 and chassis 6 give -0.5
        // and drag 6 - 1 = 5.
        chassis = maxDrag + (dragLevel * maxDragRange);
    }

    private static void SetupKartForMultiplayer(GameObject vehicleGameObject)
    {
        VehicleDynamics dynamics = vehicleGameObject.GetComponent<VehicleDynamics>();

        if (dynamics == null)
            return;

    }
}
