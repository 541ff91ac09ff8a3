/*
 * In-game settings screen for VR mode, invert roll, invert Y, mouse sensitivity and showing the
 * mouse as a joystick. Start loads saved preferences into PlayerController and the NGUI controls.
 * SetInvertY, SetShowMouseAsJoystick and SetMouseSensitivity read UIToggle.current or
 * UIProgressBar.current, so they only work inside an NGUI change callback. TransitionIn shows the
 * NGUI root, and TransitionOut hides it, unpauses single-player games unless heading to VR
 * settings, and saves sensitivity if it changed.
 */
using UnityEngine;
using System.Collections;

public class SettingsScreen : GUIScreen
{
    public static SettingsScreen me;

    public Button VRModeButton;
    public Transform background;
    public ControllerSettings controllerSettings;
    public string invertYTextBase = "Invert Y: ";
    public string invertRollTextBase = "Invert roll: ";

    public float mouseSensitivityMin = 1;
    public float mouseSensitivityMax = 7;
    bool changedMouseSensitivity;
    bool toVRSettings;

    private bool UsingController { get { return PlayerController.me.scheme == ControlScheme.CONTROLLER; } }

    public GameObject nguiUIRoot;
    public UISlider mouseSensitivitySlider;
    public UIToggle invertYToggle;
    public UIToggle showMouseAsJoystickToggle;

    /// <summary>
    /// Maps the slider's 0..1 onto min..max: with 1 and 7, a value of 0.5 gives 1 + 6 * 0.5 = 4.
    /// </summary>
    float SliderPercentToActualMouseSensitivity
    {
        get
        {
            return (mouseSensitivityMin + (mouseSensitivityMax - mouseSensitivityMin) * UIProgressBar.current.value);
        }
    }

    /// <summary>
    /// Inverse of the above: a sensitivity of 4 gives (4 - 1) / 6 = 0.5.
    /// </summary>
    float ActualMouseSensitivityToSliderPercent
    {
        get
        {
            return (PlayerController.mouseSensitivity - mouseSensitivityMin) / (mouseSensitivityMax - mouseSensitivityMin);
        }
    }

    public override void Start()
    {
        base.Start();
        me = this;

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.mouseSensitivity))
        {
            PlayerController.mouseSensitivity = PlayerPrefs.GetFloat(PlayerPrefsKeys.mouseSensitivity);
        }
        // Set even without a saved value, so the slider matches whatever sensitivity
        // PlayerController already has.
        mouseSensitivitySlider.value = ActualMouseSensitivityToSliderPercent;

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.showMouseEmulatedJoystick))
        {
            showMouseAsJoystickToggle.value = PlayerPrefs.GetInt(PlayerPrefsKeys.showMouseEmulatedJoystick) == 1;
        }

        if (PlayerPrefs.HasKey(PlayerPrefsKeys.invertRoll))
        {
            SetInvertRoll(PlayerPrefs.GetInt(PlayerPrefsKeys.invertRoll) == 1);
        }
    }

    public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false)
    {


        switch (button.buttonNameString)
        {
            // These two cases skip the base handler. The label shows the new state as True or
            // False.
            case "VRMode":
                button.buttonText.text = "VR Mode: " + !VRController.VRMode;
                VRController.VRMode = !VRController.VRMode;
                break;
            case "VRSettings":
                // toVRSettings is true only during this SwitchScreen call, and TransitionOut
                // checks it.
                toVRSettings = true; // the round stays paused
                GUIController.SwitchScreen(VRSettingsScreen.me, true);
                toVRSettings = false;
                break;
            case "invertRoll":
                SetInvertRoll(!PlayerController.invertRoll);
                base.DoButtonUp(button, buttonNum, isTouch);
                break;
            default:
            	base.DoButtonUp(button, buttonNum, isTouch);
            	break;
        }
    }

    public override IEnumerator TransitionIn()
    {
        nguiUIRoot.SetActive(true);
        if (VRModeButton != null && VRModeButton.buttonText != null)
        {
            VRModeButton.buttonText.text = "VR Mode: " + VRController.VRMode;
        }

        if (background)
        {
            // The background sits 4 units beyond the screen center and is stretched to the screen
            // size.
            background.position = centerScreenWorld + Vector3.forward * 4;
            background.localScale = new Vector3(ScreenWidth, ScreenHeight, 1);
        }

        invertYToggle.value = PlayerController.invertVerticalMovement;

        return base.TransitionIn();
    }

    public override IEnumerator TransitionOut()
    {
        nguiUIRoot.SetActive(false);
        if (MultiplayerController.SinglePlayer && !toVRSettings)
        {
            GameController.RPC_UnPause();
        }

        // Sensitivity is written to PlayerPrefs only when the slider moved, and then Snake Jam is
        // told to read it again.
        if (changedMouseSensitivity)
        {
            PlayerPrefs.SetFloat(PlayerPrefsKeys.mouseSensitivity, PlayerController.mouseSensitivity);
            PlayerPrefs.Save();
            SnakeJam.UpdateMouseSensitivity();
        }

        return base.TransitionOut();
    }

    public void SetInvertY()
    {
        PlayerController.SetInvertY(UIToggle.current.value);
    }

    void SetInvertRoll(bool invert)
    {
        PlayerController.invertRoll = invert;
        controllerSettings.invertRollText.text = invertRollTextBase + (invert ? "On" : "Off");
        // Saved at once as 1 or 0, which matches the == 1 test in Start.
        PlayerPrefs.SetInt(PlayerPrefsKeys.invertRoll, PlayerController.invertRoll ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void SetShowMouseAsJoystick()
    {
        PlayerPrefs.SetInt(PlayerPrefsKeys.showMouseEmulatedJoystick, UIToggle.current.value ? 1 : 0);
        PlayerPrefs.Save();
        HUDScreen.me.snakeVars.ratchetedEmulatedJoystick.SetActive(UIToggle.current.value);
    }

    public void SetMouseSensitivity()
    {
        PlayerController.mouseSensitivity = SliderPercentToActualMouseSensitivity;
        changedMouseSensitivity = true;
    }
}

[System.Serializable]
public class ControllerSettings
{
    public GameObject invertOptionsContainer;
    public TextMesh invertYText;
    public TextMesh invertRollText;
}
