/*
 * Pauses the race when the popup is enabled. Either button stores the chosen control type,
 * refreshes the HUD and the local vehicle's input, saves the settings, hides the popup and
 * advances the tutorial.
 */
using UnityEngine;

public class UItutorialInputSelectPopup : MonoBehaviour
{
    public void OnEnable()
    {
        RaceManager.Instance.Pause();
    }

    public void OnTiltButton()
    {
        SetControls(UISettingsMenu.inputType.tilt);
    }

    public void OnTouchButton()
    {
        SetControls(UISettingsMenu.inputType.touch);
    }

    private void SetControls(UISettingsMenu.inputType controleType)
    {
        UImanager.Instance.settingsMenu.controlsState = controleType;
        UImanager.Instance.racingHUD.RefreshControls();
        RaceManager.Instance.LocalPlayer.Vehicle.GetComponent<PlayerInputLocal>().RefreshInputControls();
        GameManager.Instance.playerSettings.Save();
        gameObject.SetActive(false);
        Tutorial.DoStep(3);
    }
}
