/*
 * Builds the start menu's backdrop in one of two modes: posed drivers with the player's kart, or a
 * running demo track. Open rebuilds the chosen scene and closes the shop preview, while Close
 * hides it, destroying the spawned models or pausing the demo. Start calls Open when the start
 * menu is already active.
 */
using UnityEngine;

public class UIstartMenuBackground : MonoBehaviour
{
    public enum BackgroundScene { DriversPosing, DemoTrack };

    public GameObject content;
    public DemoRunner demoScene;
    public ShopPreview shopPreview;
    public Transform[] driverPositions;
    public Transform kartPosition;
    public BackgroundScene backgroundScene;

    private GameObject driverA;
    private GameObject driverB;
    private GameObject driverC;
    private GameObject kart;

    public void Start()
    {
        // UIstartMenu is enabled when the start menu is reopened
        // detect this and refresh this UI object when we get the chance
        if (UImanager.Instance.startMenu.gameObject.activeInHierarchy == true)
            Open();
    }

    public void Open()
    {
        if (backgroundScene == BackgroundScene.DriversPosing)
        {
            content.SetActive(true);
            demoScene.gameObject.SetActive(false);

            // Models from an earlier Open are destroyed first, so reopening does not stack
            // duplicates at the same anchors.
            if (driverA != null)
                Destroy(driverA);
            if (driverB != null)
                Destroy(driverB);
            if (driverC != null)
                Destroy(driverC);
            if (kart != null)
                Destroy(kart);

            // The player's driver and two fixed database drivers start their idle loop at 0, 0.3
            // and 0.7 of the clip, so the three poses stay out of step.
            driverA = SpawnDriver(GameManager.Instance.playerSettings.Driver, driverPositions[0], 1f, 0f);
            driverB = SpawnDriver(ItemDatabase.Instance.drivers[5], driverPositions[1], 1f, 0.3f);
            driverC = SpawnDriver(ItemDatabase.Instance.drivers[6], driverPositions[2], 1f, 0.7f);
            kart = SpawnKart();
        }
        else if (backgroundScene == BackgroundScene.DemoTrack)
        {
            content.SetActive(false);
            demoScene.gameObject.SetActive(true);
            demoScene.LoadDemo();
        }

        // The shop preview is closed in both modes.
        shopPreview.Close();
    }

    public void Close()
    {
        content.SetActive(false);

        if (backgroundScene == BackgroundScene.DriversPosing)
        {
            if (driverA != null)
                Destroy(driverA);
            if (driverB != null)
                Destroy(driverB);
            if (driverC != null)
                Destroy(driverC);
            if (kart != null)
                Destroy(kart);
        }
        else if (backgroundScene == BackgroundScene.DemoTrack)
        {
            demoScene.PauseDemo();
        }
    }

    /// <summary>
    /// Builds the player's current kart with their driver's race number under the kart anchor and
    /// resets it to the anchor's origin and rotation.
    /// </summary>
    private GameObject SpawnKart()
    {
        KartData kartData = GameManager.Instance.playerSettings.Kart;
        DriverData driverData = GameManager.Instance.playerSettings.Driver;
        GameObject go = VehicleFactoryDataAdapter.CreateKartFromData(kartPosition, kartData, false, false, false, driverData.raceNumber, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }

    private GameObject SpawnDriver(DriverData driver, Transform pos, float animSpeed, float startTime)
    {
        GameObject go = VehicleFactory.CreateDriverFromPrefab(driver, pos);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;

        // loop the idle animation
        Animation anim = go.GetComponentInChildren<Animation>();
        anim.Play("Idle");
        // Sets where in the Idle clip playback starts, given as a fraction from 0 to 1; the speed
        // loop then applies to every clip on the model.
        anim["Idle"].normalizedTime = startTime;
        foreach (AnimationState animState in anim)
        {
            animState.speed = animSpeed;
        }
        return go;
    }
}
