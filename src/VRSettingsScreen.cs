/*
 * Lets VR users tune GUI depth and eye separation (IPD) with slide bars, preview the change live
 * and store it in PlayerPrefs. TransitionIn finds the OVR camera controller, loads saved or
 * current values into the sliders and applies them. While a knob is held, LateUpdate applies them
 * each frame, and after a depth change it places the VR GUI once. "save" writes both values and
 * "restore" reloads them.
 */
using UnityEngine;
using System.Collections;

public class VRSettingsScreen : GUIScreen
{
    public static VRSettingsScreen me;

    /// <summary>
    /// Stays null until TransitionIn finds a camera, and the IPD steps skip it while it is null.
    /// </summary>
    private OVRCameraController ovrCam;

    public SlideBar height;
    public SlideBar guiDepth;
    public SlideBar ipd;
    public SlideBar distortionX;
    public SlideBar distortionY;

    private bool applyCamSettings = false;


    public override void Awake()
    {
        base.Awake();
        me = this;        
    }

    public override IEnumerator TransitionIn()
    {
        if (VRController.me.ovrCamera != null)
        {
            ovrCam = VRController.me.ovrCamera.gameObject.GetComponent<OVRCameraController>();
        }

        LoadVRSettings();
		SetCameraSettings();

        return base.TransitionIn();
    }
    public override IEnumerator TransitionOut()
    {
        return base.TransitionOut();
    }

    void LateUpdate() // after the knob has moved this frame
    {
        //set camera position live if sliding the slider
        if (guiDepth != null)
        {
            if (guiDepth.sliderButton.held)
            {
                SetCameraSettings();
            }
            else if (applyCamSettings)
            {
                // Runs once after the depth knob is released or after a load, then clears the
                // flag.
                VRController.me.VRGUIPlacement(GameController.me.prefabExists);
                applyCamSettings = false;
            }
        }

		if (ipd != null && ipd.sliderButton.held) 
		{
			SetCameraSettings();
		}
    }

    public override void DoButtonDown(Button button, int buttonNum = 0, bool isTouch = false)
    {
        switch (button.buttonNameString)
        {

            case "save":
                SaveVRSettings();
                break;

            case "restore":
                LoadVRSettings();
                SetCameraSettings();
                break;
        }
        base.DoButtonDown(button, buttonNum, isTouch);
    }

    public void SaveVRSettings()
	{
        if (guiDepth != null)
        {
            VRController.me.VRCameraDepth = guiDepth.GetAbstractValue();
            PlayerPrefs.SetFloat("VRguiDepth", guiDepth.GetAbstractValue());
        }

		if (ipd != null && ovrCam)
		{
			Debug.Log ("saving IPD");
			ovrCam.SetIPD( ipd.GetAbstractValue () );
			PlayerPrefs.SetFloat("VRipd", ipd.GetAbstractValue());
		}
	}

    public void LoadVRSettings()
    {
        if (guiDepth != null)
        {
            guiDepth.SetSliderAbstractValue(VRController.me.VRCameraDepth);

            // The saved depth overrides the camera's current depth when a key exists.
            if (PlayerPrefs.HasKey("VRguiDepth"))
            {
                guiDepth.SetSliderAbstractValue(PlayerPrefs.GetFloat("VRguiDepth"));
            }
            VRController.me.VRCameraDepth = guiDepth.GetAbstractValue();
            applyCamSettings = true;
        }

		if (ipd != null)
		{
			Debug.Log ("loading IPD");
			// A saved IPD wins. Otherwise the slider starts at the camera's current IPD.
			if (PlayerPrefs.HasKey("VRipd"))
			{
				ipd.SetSliderAbstractValue(PlayerPrefs.GetFloat("VRipd") );

			}
			else if (ovrCam)
			{
				float current = 0;
				ovrCam.GetIPD(ref current);
				ipd.SetSliderAbstractValue(current);
			}
		}

    }

    /// <summary>
    /// Depth is taken from the slider only while its knob is held. IPD is pushed whenever the
    /// camera is known.
    /// </summary>
    public void SetCameraSettings()
    {
        //depth changed
        if (guiDepth != null && guiDepth.sliderButton.held)
        {
            VRController.me.VRCameraDepth = guiDepth.GetAbstractValue();
            applyCamSettings = true;
        }

        //IPD changed
        if (ipd != null && ovrCam)
        {
			float current = 0;
            ovrCam.GetIPD(ref current);
			Debug.Log(current);
            // Zero or negative slider values are not sent to the camera.
            if(ipd.GetAbstractValue() > 0)
            {
                ovrCam.SetIPD(ipd.GetAbstractValue());
            }


			ovrCam.GetIPD(ref current);
			Debug.Log(current);
        }
    }
	
	public override string ToString ()
	{
		return "[VRSettingsScreen]";
	}
}
