/*
 * Main menu screen that shows discovered servers one at a time and starts or joins games. It
 * listens to UDPConnection.OnServerListChanged from Awake until a level loads or the object is
 * destroyed, and also attaches on TransitionIn and detaches on TransitionOut; eventsAttached keeps
 * the Awake and TransitionIn paths from subscribing twice. Each list change clamps the selected
 * index and rebuilds the join button. Delay9TileReset then replaces the button's collider a moment
 * later, so the collider and the arrow buttons fit the new label. The start, join, tunnel, replay
 * and feedback buttons each hand off to the networking or screen controllers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MM_MainScreen : GUIScreen {
    public static MM_MainScreen me;

    public GameObject
        joinServerButton,
        nextServerButton,
        prevServerButton;

    /// <summary>
    /// Extra size added to the join button's rebuilt collider.
    /// </summary>
    public Vector3 nineTilePad;

    /// <summary>
    /// Index into serverList's enumeration order; it is not reset between visits but is clamped on
    /// every display update.
    /// </summary>
    int selectedServer = 0;

    Vector3 arrowButtonPos; //Position to reset arrow buttons to whenever necessary

    bool eventsAttached;

    public override void Awake()
    {
        base.Awake();

        me = this;
        arrowButtonPos = prevServerButton.transform.position;

        if(!eventsAttached)
            AttachEvents();
    }

    void OnLevelWasLoaded(int level)
    {
        DetatchEvents();
    }

    void OnDestroy()
    {
        DetatchEvents();
    }

    /// <summary>
    /// Any proceed input starts a snake jam game, but not while a dialog is shown; StartGameButton
    /// opens a dialog on both success and failure, so repeated presses don't start it again.
    /// </summary>
    void Update()
    {
        // Check to see if we press any buttons
        if (PlayerController.AnyProceedInputDown && !DialogOverlayScreen.me.gameObject.activeSelf)
        {
            StartGameButton();
        }
    }
    
    public void OnServerListChanged(ServerEventArgs args)
    {
        Debug.Log("Server " + args.serverEvent + ": " + args.data);

        // With no servers, the join button and both arrows are hidden.
        if(UDPConnection.serverList.Count > 0)
            UpdateServerDisplay();
        else
        {
            joinServerButton.SetActive(false);
            nextServerButton.SetActive(false);
            prevServerButton.SetActive(false);
        }
    }

	#region Class Methods

    void AttachEvents()
    {
        UDPConnection.OnServerListChanged += OnServerListChanged;
        eventsAttached = true;
    }
    
    void DetatchEvents()
    {
        UDPConnection.OnServerListChanged -= OnServerListChanged;
        eventsAttached = false;
    }

    void UpdateServerDisplay()
    {
        // Clamping keeps the index valid when the list shrinks or next/prev overshoot. Example:
        // with 3 servers an index of 5 becomes 2, so next hides and prev shows.
        selectedServer = Mathf.Clamp(selectedServer,0,UDPConnection.serverList.Count - 1);

        if(selectedServer < UDPConnection.serverList.Count - 1)
            nextServerButton.SetActive(true);
        else
            nextServerButton.SetActive(false);

        if(selectedServer > 0)
            prevServerButton.SetActive(true);
        else
            prevServerButton.SetActive(false);

        ServerData server = null;

        int i = 0;
        // A dictionary has no index, so the list is walked, counting entries until the selected
        // one.
        foreach(KeyValuePair<string, ServerData> pair in UDPConnection.serverList)
            if(i++ == selectedServer)
                server = pair.Value;

        if(server != null)
        {
            // The button is hidden while its label changes and its old collider is destroyed;
            // Unity removes it at the end of the frame, so the new one is added in the delayed
            // coroutine.
            joinServerButton.SetActive(false);
            joinServerButton.GetComponent<Button>().args = server.ip;
            joinServerButton.GetComponent<TextMesh>().text = "Join " + server.hostName;
           
            //Destroy box collider to be remade
            if(joinServerButton.GetComponent<BoxCollider>())
                Destroy(joinServerButton.GetComponent<BoxCollider>());
                
            StartCoroutine(Delay9TileReset());
        }
        else
        {
            Debug.LogError("Server == null?!");
        }
    }

    void StartGameButton()
    {
        DataManager.me.LogEvent("StartGame");
        GameController.gameMode = GAME_MODE.SNAKE_JAM;
        // A false result shows the port dialog and nothing else happens.
        if (!UDPConnection.StartServer())
        {
            DialogOverlayScreen.ShowDialog(DialogMessages.portLocked);
        }
        else
        {
            AudioContainer.FadeSound(AudioContainer.MainMenuTheme, true, 0.01f);

            SnakeJam.shouldReset = true;

            DialogOverlayScreen.ShowDialog(DialogMessages.loading);

            MultiplayerController.RPC_ClaimArchitect();

            StartCoroutine(UDPConnection.StartGame(false));
        }
    }

    IEnumerator Delay9TileReset()
    {
        // Even the smallest wait defers to a later frame, after the old collider is gone.
        yield return new WaitForSeconds(float.Epsilon);

        joinServerButton.SetActive(true);

        // A newly added BoxCollider sizes itself to the object's current bounds, so it fits the
        // new label before nineTilePad is added.
        BoxCollider box = joinServerButton.AddComponent<BoxCollider>();
        box.center = Vector3.forward;

        box.size = box.size + nineTilePad;
        joinServerButton.GetComponent<NineTile>().Reset(false);

        //Positions arrows based on size of server box
        prevServerButton.transform.position = new Vector3(box.bounds.min.x - prevServerButton.collider.bounds.size.x ,arrowButtonPos.y, arrowButtonPos.z);
        nextServerButton.transform.position = new Vector3(box.bounds.max.x + nextServerButton.collider.bounds.size.x ,arrowButtonPos.y, arrowButtonPos.z);
    }

	#endregion

	#region GUIScreen Overrides

    override public void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false)
    {
        base.DoButtonUp(button, buttonNum, isTouch);
        switch(button.buttonNameString)
        {
            case "startGame":

                StartGameButton();
                break;

            case "joinServer":
                DataManager.me.LogEvent("JoinServer");
                // button.args holds the server ip set by UpdateServerDisplay; only a NoError
                // connect moves to the lobby, and other errors are just logged.
                NetworkConnectionError error = UDPConnection.ConnectToServer(button.args);
                
                if(error == NetworkConnectionError.NoError)
                {
                    GUIController.SwitchScreen(MM_Lobby.me,true);
                }
                else
                {
                    Debug.LogError("Connection Error: " + error.ToString());
                }
                break;

            case "next":
                // next and prev only move the index; UpdateServerDisplay clamps it back into
                // range.
                selectedServer++;
                UpdateServerDisplay();
                break;

            case "prev":
                selectedServer--;
                UpdateServerDisplay();
                break;

            case "go":
                GameController.gameMode = GAME_MODE.TUNNEL;
                // On failure StartServer has shown the port dialog and this screen stays; on
                // success it has already switched to the lobby.
                if (!MM_SelectGameModeScreen.StartServer())
                    break;
                MultiplayerController.RPC_ClaimArchitect();
                // Hosted on GUIController.me, so the coroutine does not depend on this screen
                // object.
                GUIController.me.StartCoroutine(UDPConnection.StartGame(true));
                break;
            
            case "replay":
                if (SelectRecordingScreen.me != null)
				{
					GUIController.SwitchScreen(SelectRecordingScreen.me, true);
				}
                break;

			case "giveFeedback":

				// In VR mode a confirmation dialog is shown instead of opening the browser
				// directly.
				if(VRController.VRMode)
				{
					DialogOverlayScreen.ShowDialog(DialogMessages.confirmOpenWebpage);
				}
				else
				{
					Application.OpenURL("http://www.feedback-site.example/feedback/");
				}

				break;
        }
    }
    
	override public IEnumerator TransitionIn()
    {
        Utility.ClearAllPools();
        //login and settings will only show up if we're the "main menu" main menu screen
        MainMenuGUI.ShowSettings = MainMenuGUI.ShowLogin = true;
        MM_TitleOverlayScreen.me.gameObject.SetActive(true);

        // The join button stays hidden until a server-list change brings in a server.
        joinServerButton.SetActive(false);

        // clear out out dated servers
        UDPConnection.serverList.Clear();

        if(!eventsAttached)
            AttachEvents();

        return base.TransitionIn();
    }

    override public IEnumerator TransitionOut()
    {
        // Settings and login are hidden again on leaving.
        MainMenuGUI.ShowSettings = MainMenuGUI.ShowLogin = false;

        if(eventsAttached)
            DetatchEvents();

        return base.TransitionOut();
    }

	#endregion
}
