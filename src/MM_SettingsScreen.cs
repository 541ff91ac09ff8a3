/*
 * Runs the main-menu settings screen. On Awake it finds the current display size in
 * Screen.GetResolution, and button presses then edit the listen port, username, fullscreen state,
 * chosen resolution and VR mode. Port and resolution changes are held on the screen and applied
 * only when "ok" is pressed, which also pushes the username to the ES server through
 * UpdateUsername and returns to the main screen. TransitionIn must run before the port buttons,
 * since it reads the current port into prevPort and port. currentResolution is the index into
 * resolutions that CycleResolution moves and SetResolution finds again.
 */
using UnityEngine;

public class MM_SettingsScreen : GUIScreen, IListDelegate {

    /// <summary>
    /// Index into resolutions of the chosen size. -1 means the current size is not in the list, and
    /// "ok" then leaves the resolution alone.
    /// </summary>
    private int currentResolution = -1;
	public static MM_SettingsScreen me;

    public TextMesh portText;
    public GameObject vrModeGUI;
    public TextField userName;
    public TextMesh resolution;
    public TextMesh fullscreen;

    //private variable store and compare;
    private string prevPort;
    /// <summary>
    /// Working copy of the port edited by next/prev. On "ok" it is compared as a string with
    /// prevPort.
    /// </summary>
    private int port;

    public Resolution[] resolutions;
	
	public override void Awake() {
		base.Awake ();
		me = this;

        if (GameController.OnMobile)
        {
            vrModeGUI.SetActive(false);
        }

        resolutions = Screen.GetResolution;
        // There is no break, so if several entries match the screen size the last one wins. With
        // no match currentResolution stays -1.
        for (int i = 0; i < resolutions.Length; i++)
        {
            if (Screen.height == resolutions[i].height && Screen.width == resolutions[i].width)
            {
                currentResolution = i;
            }
        }
	}

    private bool ResolutionSupported(float width, float height)
    {
        foreach(Resolution res in resolutions)
        {
            if (res.width == width && res.height == height)
                return true;
        }

        return false;
    }
	
	public override void DoButtonUp (Button button, int buttonNum = 0, bool isTouch = false) {
		base.DoButtonUp (button, buttonNum, isTouch);

		DialogMessage msg;

		switch (button.buttonNameString) {
            
			case "VRMode": 
               
                // The label is written before the toggle, so it shows "Off" when VR is on now,
                // which is the state after the flip.
                if (button.buttonText)
                    button.buttonText.text = "VR Mode: " + (VRController.VRMode ? "Off" : "On");
				VRController.VRMode = !VRController.VRMode;
				break;

            case "VRSettings":

                GUIController.SwitchScreen(VRSettingsScreen.me, true);

                break;

            case "fullscreen":
                DataManager.me.LogEvent("fullscreen_toggle");
                // Entering fullscreen uses the last entry of resolutions. Leaving it keeps the
                // current width and height.
                if (!Screen.fullScreen)
                    SetResolution(resolutions[resolutions.Length - 1].width, resolutions[resolutions.Length - 1].height, !Screen.fullScreen);
                else
                    SetResolution(Screen.width, Screen.height, !Screen.fullScreen);

                if (fullscreen)
                    fullscreen.text = Screen.fullScreen ? "Windowed" : "Fullscreen";
                
                break;

            case "resolution":

                if (currentResolution > 0 && currentResolution < resolutions.Length)
                {
                    resolution.text = ResToString(resolutions[currentResolution]);
                }

                // A click or touch steps forward through the list and a scroll step goes backward.
                // Other button numbers change nothing.
                switch (buttonNum)
                {
                    case 0: // mouse_click or touch
                        CycleResolution(true);
                        break;
                    case 1: // mouse_scroll
                        CycleResolution(false); 
                        break;
                }

                break;

            case "next":
                port++;

                portText.text = port + "";
                break;

            case "prev":
                port--;
				
                portText.text = port + "";
                break;

            case "ok":
			
                // The listen port is restarted only if the edited value differs from the one read
                // in TransitionIn.
                if (prevPort != port.ToString()) {
                    UDPConnection.port = port.ToString() ;
                    UDPConnection.ChangeListenPort();
                }

                // Text still equal to the field's default is treated as no entry and keeps the old
                // username.
                if (userName && userName.Text != userName.defaultText)
                    UserInfo.username = userName.Text;
                   
                if (DataManager.PulledUsername)
                    UpdateUsername(UserInfo.username);

                if (currentResolution > -1 &&
                    currentResolution < resolutions.Length)
                {
                    // Only a size different from the current screen is applied and logged, e.g.
                    // 1280x720 chosen while the screen is 1920x1080.
                    if (resolutions[currentResolution].width != Screen.width ||
                        resolutions[currentResolution].height != Screen.height)
                    {
                        SetResolution(resolutions[currentResolution].width, resolutions[currentResolution].height, Screen.fullScreen);

                        DataManager.me.LogEvent("resolution_change", new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "resolution", ResToString(resolutions[currentResolution]) }
                        });
                    }
                }

                

                GUIController.SwitchScreen(MM_MainScreen.me, true);

            break;

            case "clearlocal":
                msg = DialogMessages.confirmClearLocal;
                msg.okButtonDelegate = delegate
                {
                    DataManager.me.StartCoroutine(DataManager.ClearLocalData()); // goes on when this screen closes
                };
                DialogOverlayScreen.ShowDialog(msg);
                break;
          
		}
	}

    /// <summary>
    /// Sends a partial update whose body is {"doc":{"username":...}} for this device's document.
    /// The reply is ignored and no error handler is given.
    /// </summary>
    public static void UpdateUsername(string username)
    {
        // Update the username field on the ES server for this device
        DataManager.me.DoRequest(
            DataManager.me.ESURL + "/device/" + SystemInfo.deviceUniqueIdentifier + "/_update",
            JSONObject.Create(delegate(JSONObject request)
            {
                request.AddField("doc", delegate(JSONObject doc)
                {
                    doc.AddField("username", username);
                });
            }).ToString(),
            delegate(string data)
            {
            },
            null,
            "POST");

    }

    void SetResolution(int width, int height, bool fullScreen)
    {
        Screen.SetResolution(width, height, fullScreen);
        // FindIndex gives -1 when the new size is not in the list, so a later "ok" skips the
        // resolution step.
        currentResolution = System.Array.FindIndex(resolutions, r => r.width == width && r.height == height);
        if (resolution)
            resolution.text = width + "x" + height;
        GUIController.RepositionAllPositionables();
    }

    static string ResToString(Resolution resolution)
    {
        return resolution.width + "x" + resolution.height;
    }

    void CycleResolution(bool up)
    {
        // Wraps around at both ends: with four entries, up from 3 goes to 0 and down from 0 goes
        // to 3. From -1, up gives 0.
        currentResolution += up ? 1 : -1;

        if (currentResolution >= resolutions.Length)
        {
            currentResolution = 0;
        }
        else if (currentResolution < 0)
        {
            currentResolution = resolutions.Length - 1;
        }

        if(resolution)
            resolution.text = ResToString(resolutions[currentResolution]);
    }
    
	public override System.Collections.IEnumerator TransitionIn() {
		prevPort = UDPConnection.port;
        portText.text = prevPort;
		// Convert.ToInt32 throws unless UDPConnection.port holds an integer string.
		port = System.Convert.ToInt32(prevPort);

        if (resolution)
            resolution.text = Screen.width + "x" + Screen.height;

        if (fullscreen)
            fullscreen.text = Screen.fullScreen ? "Fullscreen" : "Windowed";

        if (vrModeGUI.GetComponent<TextMesh>())
            vrModeGUI.GetComponent<TextMesh>().text = "VR Mode: " + (VRController.VRMode ? "On" : "Off");

        if (userName)
        {
            // This parses as (PulledUsername && empty) || equals "username". So the name
            // "username" is always replaced by a generated one, whether or not the name was
            // pulled.
            if (DataManager.PulledUsername && string.IsNullOrEmpty(UserInfo.username) || UserInfo.username == "username")
            {
                UserInfo.username = RandomNameGenerator.GenerateNameLong();
            }
            if (!string.IsNullOrEmpty(UserInfo.username))
                userName.Text = UserInfo.username;
        }
        else
            Debug.LogWarning("Warn, userName text field not set, can't set its text");
		
		return base.TransitionIn ();
	}
	
    #region IListDelegate implementation

    public bool CellForRow(int row, Button cell, ListView list)
    {
        return false;
    }

    public void OnToucheCell(Button cell, ListView list)
    {
    }

    public int NumItems()
    {
        return 0;
    }

    #endregion
}
