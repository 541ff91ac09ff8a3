/*
 * Lobby screen that lists each connected player as an icon-and-name row, lets players pick
 * architect or runner, and lets the host start the game. TransitionIn subscribes to
 * MultiplayerController's player, level-load and disconnect events, resets the static row list and
 * builds rows for players already connected. The handlers then add, remove, shift and relabel rows
 * as players come, go or change. Rows stack downward from the template transforms, one
 * playerListingMargin apart, and the list keeps that visual order. Events are unsubscribed on
 * TransitionOut or when a level loads, and TransitionOut also destroys the row objects.
 */
using UnityEngine;
using System.Collections.Generic;
using BrassMonkey;

public class MM_Lobby : GUIScreen {

	#region Public Variables

    /// <summary>
    /// Set in Awake; the static HandlePlayerUpdated and UpdatePlayerRow reach this instance's
    /// textures and button renderers through it.
    /// </summary>
    public static MM_Lobby me;

    /// <summary>
    /// Template icon and name objects; each row clones them, and their positions mark where the
    /// first row sits.
    /// </summary>
    public Transform
        playerIcon,
        playerName;

    public Texture
        archiIcon,
        runnerIcon,
        archiButtonSelected,
        archiButtonUnselected,
        runnerButtonSelected,
        runnerButtonUnselected,
        goingTex;

    public Button
        goButton;

    public Transform
        waitingForHostText;

    public GameObject
        offlineModeText;

    public TextMesh portText;

    public Renderer
        archiButtonRend,
        runnerButtonRend,
        goRend;

    /// <summary>
    /// Vertical world-unit gap between consecutive rows, used both to place new rows and to close
    /// gaps when one is removed.
    /// </summary>
    public float playerListingMargin = 1f;

    #endregion

    #region Private Variables

    /// <summary>
    /// Pairs each listed player with its row in display order, so index n sits n margins below the
    /// templates; static because HandlePlayerUpdated is static, and recreated on every
    /// TransitionIn.
    /// </summary>
    private static List<KeyValuePair<Player, Row>> playerRows;

    private bool eventsAttached; // Check variable to make sure that we don't attach/detatch twice

    #endregion

    #region Unity Methods

    public override void Awake()
    {
	    base.Awake();
		me = this;
	}

	void Update()
	{
	    // Gamepad Start or A on player one counts as pressing go, but only while the go button is
	    // shown.
	    if (goButton.gameObject.activeSelf && (Input.GetButtonDown("Gamepad_Button_Start_P1") || Input.GetButtonDown("Gamepad_Button_A_P1")))
	    {
	        DoButtonUp(goButton); // as the go button: the host's alone, with its checks
	    }
	}

	#endregion

	#region Player Events
    
    void HandlePlayerConnected(object sender, PlayerEventArgs args)
    {
		// Rows are built only while the lobby is active in the hierarchy; otherwise TransitionIn
		// builds them later from connectedPlayers.
		if(gameObject.activeInHierarchy)
        	CreatePlayerRow(args.player);

        //Switch around claims if necessary
        if(MultiplayerController.MyPlayer != null && MultiplayerController.MyPlayer.isHost)
        {
            goButton.gameObject.SetActive(true);

            // In multiplayer the host takes the architect role, claiming it only if not already
            // held, and the runner button is locked so it cannot switch away.
            if(MultiplayerController.Multiplayer)
            {
                if(! MultiplayerController.MyPlayer.IsArchitect)
                    MultiplayerController.RPC_ClaimArchitect();

                SetButtonEnabled(runnerButtonRend, false);
            }

        }
        else
        {            
            // Clients get the waiting text instead of a go button.
            waitingForHostText.gameObject.SetActive(true);
        }
    }

    void HandlePlayerDisconnected(object sender, PlayerEventArgs args)
    {
        // Finds the leaving player's row, destroys its objects and removes it, leaving index at
        // the first row that was below it; if the player has no row, index ends at Count and
        // nothing shifts.
        int index = 0;
        for(; index < playerRows.Count; index++)
        {
            if(playerRows[index].Key == args.player)
            {
                Destroy(playerRows[index].Value.transform.gameObject);
                playerRows.RemoveAt(index);
                break;
            }
        }

        // Each later row moves up one margin to fill the gap. Example: with rows 0 to 3 and row 1
        // removed, old rows 2 and 3 become indices 1 and 2 and each rises by playerListingMargin.
        for(int i = index; i < playerRows.Count; i++)
        {
            Transform rowTransform = playerRows[i].Value.transform;
            rowTransform.parent = playerIcon;
            rowTransform.position += Vector3.up * playerListingMargin; // one row up, into the gap
            rowTransform.parent = null;
        }

        //Reset to normal game or whatever
        if(Network.connections.Length - 1 == 0)
            SetButtonEnabled(runnerButtonRend);
    }

    /// <summary>
    /// Static so it can be subscribed without an instance; relabels the updated player's row if it
    /// has one, then recomputes the architect button state.
    /// </summary>
    public static void HandlePlayerUpdated(object sender, PlayerEventArgs args)
    {
		Player player = args.player;

        foreach(KeyValuePair<Player, Row> pair in playerRows)
        {
            if(pair.Key == player)
            {
                UpdatePlayerRow(player, pair.Value);
                break;
            }
        }
        
		// Update the GUI such that there is only one architect allowed at a time
		if(MultiplayerController.architectPlayer != null)
		{
			// With an architect present, anyone who is not it, including a client with no own
			// player yet, sees the architect button disabled, and the architect sees it selected;
			// with no architect it is enabled for everyone.
			if(MultiplayerController.MyPlayer == null || ! MultiplayerController.MyPlayer.IsArchitect)
				me.SetButtonEnabled(me.archiButtonRend, false);
			else
				me.archiButtonRend.material.mainTexture = me.archiButtonSelected;
		}
		else
		{
			me.SetButtonEnabled(me.archiButtonRend, true);
		}
    }

    #endregion

    #region ServerControl

    void HandleLevelLoaded(object sender, LevelEventArgs args)
    {
		// Once a level loads the lobby stops listening, so later player events no longer reach its
		// rows.
		DetatchEvents();
	}

    /// <summary>
    /// Updates the GUI to reflect the current game mode
    /// </summary>
    public void UpdateGameModeGUI()
    {
        // Snake modes make this player claim architect and lock the runner button, tunnel enables
        // the runner button again, and other modes change nothing.
        if(GameController.gameMode == GAME_MODE.SNAKE || GameController.gameMode == GAME_MODE.SNAKE_JAM)
        {
            MultiplayerController.RPC_ClaimArchitect();

			SetButtonEnabled(runnerButtonRend,false);
        }
        else if(GameController.gameMode == GAME_MODE.TUNNEL)
        {
			SetButtonEnabled(runnerButtonRend);
        }
    }

    void HandleDisconnectedFromServer()
    {
        // Returns to the main screen and shows the disconnect dialog, and if a UDP client exists
        // it is closed and started again.
        GUIController.SwitchScreen(MM_MainScreen.me,true);

        DialogOverlayScreen.ShowDialog(DialogMessages.disconnectedFromServer);

        if(UDPConnection.client != null)
        {
            UDPConnection.client.Close();
            UDPConnection.StartClient();
        }
    }	

    void DoGoButton()
    {
        // The go button shows the going texture before the game start coroutine runs.
        goRend.material.mainTexture = goingTex;
        StartCoroutine(UDPConnection.StartGame(true));
    }

	#endregion

	#region Class Methods
    
    void AttachEvents()
    {
        // The flag only triggers a warning; a repeated += adds each handler a second time, so
        // Attach and Detach calls must stay paired.
        if(eventsAttached)
            Debug.LogWarning("Trying to attach events when the bool says it's already been done");
        
        MultiplayerController.MP_OnPlayerConnected += HandlePlayerConnected;
        MultiplayerController.MP_OnPlayerDisconnected += HandlePlayerDisconnected;
        MultiplayerController.MP_OnPlayerUpdate += HandlePlayerUpdated;
        MultiplayerController.MP_OnLevelLoad += HandleLevelLoaded;
        MultiplayerController.MP_OnDisconnectedFromServer += HandleDisconnectedFromServer;
                
        eventsAttached = true;
    }
    
    void DetatchEvents()
    {
       // Removing a handler that is not attached does nothing, so an unmatched call here only
       // costs the warning.
       if(! eventsAttached)
            Debug.LogWarning("Trying to detatch events when the bool says it's already been done");
        
        MultiplayerController.MP_OnPlayerConnected -= HandlePlayerConnected;
        MultiplayerController.MP_OnPlayerDisconnected -= HandlePlayerDisconnected;
        MultiplayerController.MP_OnPlayerUpdate -= HandlePlayerUpdated;
        MultiplayerController.MP_OnLevelLoad -= HandleLevelLoaded;
        MultiplayerController.MP_OnDisconnectedFromServer -= HandleDisconnectedFromServer;
        
        eventsAttached = false;
    }
    
    void CreatePlayerRow(Player p)
    {
        // New rows go below existing ones: row n is placed n * playerListingMargin under its
        // template. Example: with margin 1 and two rows listed, the third goes 2 units down.
        GameObject icon = Instantiate(playerIcon.gameObject, playerIcon.position +(Vector3.up * -playerListingMargin * playerRows.Count), Quaternion.identity) as GameObject;
        GameObject name = Instantiate(playerName.gameObject, playerName.position + (Vector3.up * -playerListingMargin * playerRows.Count), Quaternion.identity) as GameObject;

        Transform iconTrans = icon.transform;
        Transform nameTrans = name.transform;

        // Reading renderer.material gives this clone its own material instance, so setting one
        // row's icon texture leaves the others unchanged.
        Material iconmat = icon.renderer.material;

        // An empty parent groups icon and name so a row can be moved or destroyed as one object.
        Transform rowParent = new GameObject().transform;
        iconTrans.parent = rowParent;
        nameTrans.parent = rowParent;

        icon.SetActive(true);
        name.SetActive(true);
        Row row = new Row(rowParent, nameTrans.GetComponent<TextMesh>(), iconmat);

        playerRows.Add(new KeyValuePair<Player, Row>(p, row));
        UpdatePlayerRow(p, row);
    }

    static void UpdatePlayerRow(Player p, Row row)
    {
        // The label is the name, then (You) for the local player, then (Host); a local host reads
        // "Name (You) (Host)".
        string hostSuffix = p.isHost ? " (Host)" : string.Empty; 
        string youSuffix = p.networkPlayer == Network.player ? " (You)" : string.Empty;
        row.textMesh.text = p.name + youSuffix + hostSuffix; 
        row.transform.name = "PlayerRow {" + p.name + "}";
        
        row.characterIcon.mainTexture = p.IsArchitect ? me.archiIcon : me.runnerIcon;

        // Only the local player's row also sets the role buttons, drawing the held role selected
        // and the other unselected; a player with neither role leaves them unchanged.
        if(p == MultiplayerController.MyPlayer)
        {
            if(MultiplayerController.MyPlayer.IsRunner)
            {
                me.archiButtonRend.material.mainTexture = me.archiButtonUnselected;
                me.runnerButtonRend.material.mainTexture = me.runnerButtonSelected;
            }
            else if(MultiplayerController.MyPlayer.IsArchitect)
            {
                me.archiButtonRend.material.mainTexture = me.archiButtonSelected;
                me.runnerButtonRend.material.mainTexture = me.runnerButtonUnselected;
            }
        }

    }

    /// <summary>
    /// A disabled button is drawn at half alpha with its collider switched off so it can't be hit;
    /// enabling restores full alpha and the collider, and enabling is the default.
    /// </summary>
    void SetButtonEnabled(Renderer buttonRenderer, bool enabled = true)
    {
        // Color button in an enabled or disabled way
		Collider buttonCollider = buttonRenderer.collider;
        if(enabled)
        {
            buttonRenderer.material.SetColor("_Color",new Color(1f,1f,1f,1f));
            buttonCollider.enabled = true;
        }
        else
        {
            buttonRenderer.material.SetColor("_Color",new Color(1f,1f,1f,0.5f));
            buttonCollider.enabled = false;
        }

    }

    #endregion

    #region GUIScreen Overrides

    override public System.Collections.IEnumerator TransitionIn()
    {
        // TransitionIn has no yield, so all of this setup runs as soon as it is called, before the
        // base transition enumerator is returned.
        AttachEvents();

        // A fresh list for each visit; the previous visit's row objects were destroyed in
        // TransitionOut.
        playerRows = new List<KeyValuePair<Player, Row>>();

        MM_TitleOverlayScreen.me.gameObject.SetActive(false);
        // The waiting text is placed 2 units above and 1 unit left of the go button, then stays
        // hidden until a client needs it.
        waitingForHostText.position = goButton.transform.position + (Vector3.up * 2) + (Vector3.left * 1);

        // With no own player yet, go is hidden; a host shows it and claims architect, and in
        // single player the architect button is enabled.
        if(MultiplayerController.MyPlayer == null)
        {
            goButton.gameObject.SetActive(false);
        }
        else if(MultiplayerController.MyPlayer.isHost)
        {
            goButton.gameObject.SetActive(true);
            MultiplayerController.RPC_ClaimArchitect();

            if(MultiplayerController.SinglePlayer)
                SetButtonEnabled(archiButtonRend);
        }

        waitingForHostText.gameObject.SetActive(false);

        // Add all the players that are currently connected
        foreach(KeyValuePair<NetworkPlayer, Player> pair in MultiplayerController.connectedPlayers)
        {
            // Skips players that already have a row, logging a warning with that row as context.
            bool alreadyExists = false;
            foreach(KeyValuePair<Player, Row> row in playerRows)
            {
                if(row.Key == pair.Value)
                {
                    alreadyExists = true;
                    Debug.LogWarning("Players exist before transin",row.Value.transform);
                }
            }
            
            if(! alreadyExists)
            {
                CreatePlayerRow(pair.Value);
            }
        }

        // Display info about being in offline mode
        if(MultiplayerController.me.offline)
        {
            offlineModeText.SetActive(true);
            portText.gameObject.SetActive(false);
        }

        // The port label is filled in every time, even when offline mode hides it.
        portText.text = "Port: " + UDPConnection.port;
        
        return base.TransitionIn();
    }

    override public System.Collections.IEnumerator TransitionOut()
    {
        DetatchEvents();
        // Only the row objects are destroyed here; the list itself is replaced on the next
        // TransitionIn.
        foreach(KeyValuePair<Player, Row> row in playerRows)
        {
            Destroy(row.Value.transform.gameObject);
        }

        return base.TransitionOut();
    }

    public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false)
    {
        base.DoButtonUp(button, buttonNum, isTouch);
        switch(button.buttonNameString)
        {
            // These only send the claim or unclaim RPC; rows and buttons are redrawn by
            // HandlePlayerUpdated, not here.
            case "architect":
                MultiplayerController.RPC_ClaimArchitect();
                break;
            case "runner":
                MultiplayerController.RPC_UnclaimArchitect();
                break;

            case "exitLobby":
                // Disconnects with I_LEFT before returning to the main screen.
                UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
                GUIController.SwitchScreen(MM_MainScreen.me,true);
                break;

            case "go":
                // Snake modes allow only one connected player; with more, a dialog is shown and
                // the game does not start.
                if(GameController.gameMode == GAME_MODE.SNAKE || GameController.gameMode == GAME_MODE.SNAKE_JAM)
                {
                    if(MultiplayerController.connectedPlayers.Count > 1)
                    {
                        DialogOverlayScreen.ShowDialog(DialogMessages.tooManyPlayersForSnake);
                        return;
                    }
                }

		        DoGoButton();
                break;
        }
    }

	#endregion

}

/// <summary>
/// Objects for one lobby listing: the group parent, the name text and the icon's own material.
/// </summary>
class Row
{
    public Transform transform;
    public TextMesh textMesh;
    public Material characterIcon;
    
    public Row(Transform transform, TextMesh textMesh, Material characterIcon)
    {
        this.transform = transform;
        this.textMesh = textMesh;
        this.characterIcon = characterIcon;
    }
}
