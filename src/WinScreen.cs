/*
 * Runs the end-of-round result screen. TransitionIn starts OutcomeScroll, which slides a win or
 * lose billboard across the screen and then calls DisplayStats. DisplayStats writes text for the
 * current game mode and, in tunnel modes and the default case, calls DrawBar to place player icons
 * on a distance bar. The host and the other players see different controls. TransitionIn
 * subscribes to the player-update and scene-reset events, and DetatchEvents removes them on
 * transition out, restart, exit, scene reset, or when a level other than the game level loads.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Collections;
public class WinScreen : GUIScreen
{
	private const float textScale = .5f;
	private const float runnerIconRatio = 0.5889F ;

	/// <summary>
	/// Set in Awake; BarZ reads it, so BarZ fails before any WinScreen has woken.
	/// </summary>
	public static WinScreen me;

	public string endGameStr = "End Game";
	public string leaveGameStr = "Leave Game";
	public float victoryDefeatOffsetY = 3.0f;
	public WinScreenSnakeVars snakeVars;
	public WinScreenTunnelVars tunnelVars;
	public TextMesh winText;
    public TextMesh countdownText;
	public TextMesh readyMsgText;
	public TextMesh roundTimeText;
	public TextMesh trackLengthText;
	public Texture winScrollTexture,loseScrollTexture;
	public Texture winImage,loseImage;
	public GameObject	powerUpDisplayGO;
	public GameObject	statsDisplayGO;

	public GameObject hostGUI;
	public GameObject readyGUI;
	public GameObject anotherButton;
	public GameObject waitingLabel;
	public GameObject conclusionLabel;
	public TextMesh endText;

    private TextMesh[] playerScoreText;
	public GameObject CommonStats;

	private float scrollStart;
	private float scrollSpeed = 60.0f;
    /// <summary>
    /// Divides texture pixel size into world scale, so a 900x450 scroll texture becomes a 200x100
    /// billboard.
    /// </summary>
    private float scrollScale = 4.5f;
	private Vector3 scrollStartPos;

	public SlideBar positionBar;
	public List<PlayerRepresentationButton> playersReps = new List<PlayerRepresentationButton>();
	public float barZ = -106f;
	/// <summary>
	/// Set once in Awake, so later edits to dangerZone do not change the bar's range.
	/// </summary>
	float totalRepresentedLength;
	public float dangerZone = 200f;
	/// <summary>
	/// Added along the z axis to every icon position in DrawBar's final loop.
	/// </summary>
	float zRepOffset = -0.5f;

	public Vector3 archiRepAdjust = new Vector3();
	Vector3 archiIconScale = Vector3.one*3f;
	Vector3 runnerIconScale = Vector3.one*2.75f;


    public override void Awake()
    {
		me = this;
		base.Awake();
		// Removing a handler that was never added does nothing, so this is harmless on first wake.
		DetatchEvents();

		// With the default dangerZone of 200 this gives 1700 world units for the full bar.
		totalRepresentedLength = 1500f + dangerZone;
	}
	
    public override IEnumerator TransitionIn()
    {
		Screen.showCursor = true;
        gameObject.SetActive(true);
		// In VR mode the screen is only activated: no scroll, no stats, no buttons and no event
		// subscriptions.
		if(VRController.VRMode)
		{
			Debug.LogWarning("Hackily disablying WinScreen's TransitionIn in VRMode.");
			yield break;
		}

        if(ReverseCameraButton.me != null && ReverseCameraButton.me.reverseCamera != null && ReverseCameraButton.me.mainCamera != null)
        {
        }
        else
        {
            Debug.LogWarning("no reverse camera button");
        }
		if(statsDisplayGO != null)
		{
			statsDisplayGO.SetActive(false);
		}
		// OutcomeScroll runs alongside this coroutine, so TransitionIn finishes at once and the
		// stats appear only after the scroll has left the screen.
		if(GameController.IWin)
		{
			StartCoroutine(OutcomeScroll(true));
		}
		else
		{
			StartCoroutine(OutcomeScroll(false));
		}
		// The host gets the End Game label and host controls. Others report that they are on the
		// result screen and get the ready controls.
		if(MultiplayerController.MyPlayer.isHost)
		{
			endText.text = endGameStr;
			hostGUI.SetActive(true);
		}
		else
		{
            MultiplayerController.SetStatus(PLAYER_STATUS.IN_RESULT_SCREEN);
			endText.text = leaveGameStr;
			readyGUI.SetActive(true);
		}
		// Runs the handler once for the local player so the ready material, text and buttons start
		// correct before any update event arrives.
		HandlePlayerUpdated(null, new PlayerEventArgs(MultiplayerController.MyPlayer));
		MultiplayerController.MP_OnPlayerUpdate += new MultiplayerController.PlayerUpdateEventHandler(HandlePlayerUpdated);
		GameController.OnResetScene += new GameController.SceneResetHandler(OnResetScene);

        yield break;
    }
	
	public override IEnumerator TransitionOut()
	{
		DetatchEvents();
		return base.TransitionOut();
	}

	public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false)
	{
		base.DoButtonUp(button, buttonNum, isTouch);

		switch(button.buttonName)
		{
		case ButtonName.RESTART:
			// Handlers are removed before the reset so they do not fire during it.
			DetatchEvents();
			GameController.RPC_Reset(true);
			break;
		case ButtonName.EXIT:
			UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
			DetatchEvents();
            Mode.RemoveAllModes();
            Application.LoadLevel(LevelNames.mainMenu);
			break;
		case ButtonName.READY:
			// Toggles readiness: a ready player drops back to IN_RESULT_SCREEN, anyone else
			// becomes READY.
			MultiplayerController.SetStatus(MultiplayerController.MeReady ? PLAYER_STATUS.IN_RESULT_SCREEN : PLAYER_STATUS.READY);
			break;
		}
	}

	/// <summary>
	/// Refreshes the ready display only when the update concerns the local player. The button and
	/// label are then recomputed on every update. A multiplayer host sees the button only once
	/// everyone is ready, a non-host's button and label are left as they are, and single player
	/// always shows the button.
	/// </summary>
	void HandlePlayerUpdated(object sender, PlayerEventArgs args)
	{
		Player player = args.player;
		if(MultiplayerController.MyPlayer == player)
		{
			GameGUI.SetReadyMat(MultiplayerController.MeReady);
			readyMsgText.text = MultiplayerController.MeReady ? GameGUI.me.readyMsg : GameGUI.me.notReadyMsg;
		}
		if(!MultiplayerController.SinglePlayer)
		{
			if(MultiplayerController.MyPlayer.isHost)
			{
				if(MultiplayerController.EverybodyReady) 
				{
					anotherButton.SetActive(true);
					waitingLabel.SetActive(false);
				} 
				else 
				{
					anotherButton.SetActive(false);
					waitingLabel.SetActive(true);
				}
			}
		}
		else // Singleplayer
		{
			anotherButton.SetActive(true);
			waitingLabel.SetActive(false);
		}
	}
	
	void OnResetScene()
	{
		DetatchEvents();
	}
	
	/// <summary>
	/// Fills in the result panel after the scroll finishes. The track length and round time lines
	/// at the end run for every mode.
	/// </summary>
	public void DisplayStats()
	{
	Conclusion conc;
	switch(GameController.gameMode)
	{
	case GAME_MODE.TUNNEL:
	case GAME_MODE.TUNNEL_JAM:
		if(GameController.MyPlayer.IsRunner)
		{
			tunnelVars.runnerGUI.SetActive(true);
			tunnelVars.coinsText.text = GameController.MyPlayer.character.nCoinsCollected + "";
		}
		else if(GameController.MyPlayer.IsArchitect)
		{
            if (CommonStats)
                CommonStats.transform.position += Vector3.up * 2f;
		}

		Player roundWinner = GameController.CurrentRound.winner;

		// Example: a runner named P wins while architect A plays in multiplayer; another player
		// sees "P HATH TRUMPED A".
		if(roundWinner.IsArchitect)
			{
			winText.text = GameController.IWin ? 
				"You Got Away!".ToUpper() :
				(roundWinner.name + " Got Away!!").ToUpper() ;
			}
			else
			{
			winText.text = 
				((GameController.IWin ?
				  "You" 
				  : roundWinner.name)
				 + " hath trumped "+(MultiplayerController.SinglePlayer? 
				"the Architect":
				MultiplayerController.architectPlayer.name)).ToUpper() ;
			}
		DrawBar();
		break;

	case GAME_MODE.SNAKE:
		snakeVars.snakeGUI.SetActive(true);
		conc = SnakeMode.me.conclusion;
		if(conc == Conclusion.Crashed)
			winText.text = "You Crashed!".ToUpper();
		else
			winText.text = ("This is the reason you lost!!");

                    snakeVars.applesText.text = SnakeMode.me.pickupsGot+"";
		break;
	default:
		if(positionBar != null)
		{
			DrawBar();
		}
		if(powerUpDisplayGO)
		{
			powerUpDisplayGO.gameObject.SetActive(true);
		}
		break;
	}
		// Two decimals, so 123.456 becomes "123.46 m".
		trackLengthText.text = (string.Format("{0:f2}", GameController.MainPaver.totalDistanceTraveled)) + " m";
		roundTimeText.text = (string.Format("{0:f2}", GameController.RoundTime)) + " sec";
	}
	
	/// <summary>
	/// Clones the HUD's billboard prefab and parents it to this screen. When the matching texture
	/// is missing, the clone keeps the prefab's scale and material.
	/// </summary>
	public IEnumerator OutcomeScroll(bool won) // preferable win screen : loads smoothly
	{
		GameObject newScroll = (GameObject)GameObject.Instantiate(
			HUDScreen.me.genericBillboard);
		newScroll.name = "OUTCOMESCROLL";
		newScroll.layer = layerNum;
		Transform scrollXform = newScroll.transform;
		scrollXform.parent = transform;
        if (won)
        {
            if (winScrollTexture != null)
            {
                scrollXform.localScale = new Vector3((winScrollTexture.width / scrollScale), winScrollTexture.height / scrollScale, 1f);
                newScroll.renderer.material.mainTexture = winScrollTexture;
            }
        }
		else
        {
            if (loseScrollTexture != null)
            {
                scrollXform.localScale = new Vector3((loseScrollTexture.width / scrollScale), loseScrollTexture.height / scrollScale, 1f);
                newScroll.renderer.material.mainTexture = loseScrollTexture;
            }
        }

		// The collider is used only for its bounds: max.x minus center.x is the scroll's
		// half-width in world units.
		BoxCollider bc = newScroll.AddComponent<BoxCollider>();
		// Centring the scroll one half-width past the bottom-right x puts its left edge on the
		// right screen edge, so it starts just off screen.
		scrollXform.position = new Vector3(((bottomRightWorld.x + (bc.bounds.max.x - bc.bounds.center.x))), centerScreenWorld.y, 0.0f);
		AddHudObject(newScroll);
		scrollStart = Time.time;
		scrollStartPos = scrollXform.position;
			
		// Moves by elapsed time rather than per frame, so speed stays 60 units per second at any
		// frame rate. It stops once the right edge passes the top-left x, meaning the scroll has
		// fully left on the left.
		while(scrollXform.position.x + (bc.bounds.max.x - bc.bounds.center.x) > topLeftWorld.x)
		{
			scrollXform.position = scrollStartPos + Vector3.left * scrollSpeed * (Time.time - scrollStart);
			yield return null;
		}

		if(statsDisplayGO != null)
		{
			statsDisplayGO.SetActive(true);
		}
		DisplayStats();
		yield break;
	}

	public static float BarZ
	{
		get{ return me.barZ; }
	}
	/// <summary>
	/// Builds icon reps on positionBar. Reps gather in playersReps across calls, and the final loop
	/// repositions every one of them, overriding positions set earlier in this method.
	/// </summary>
	public void DrawBar()
	{
		if(positionBar != null)
		{
			positionBar.Setup();
		}

		if(positionBar)
		{
			// maxValue is 0 and minValue is the full represented length, so the bar's max end
			// stands for zero distance.
			positionBar.maxValue = 0;
			positionBar.minValue = totalRepresentedLength;
		}
		if(!MultiplayerController.SinglePlayer)
		{
			foreach(NetworkPlayer n in MultiplayerController.connectedPlayers.Keys)
			{
				Player player = MultiplayerController.connectedPlayers[n];
				// The label flag follows the local player's type, so every label tilts the same
				// way for one viewer.
				AddRep(player, GameController.PlayerType == PLAYER_TYPE.RUNNER);

				var rep = playersReps[playersReps.Count-1];
               
                if (!rep.isRunner)
                    rep.gameObject.transform.localScale = archiIconScale;
                else
                    rep.gameObject.transform.localScale = runnerIconScale;
			}					
		}
		else
		{
			// Example: a distance of 425 gives 425 / 1700 = 0.25 of the bar.
			float percentDist = (GameController.RunnerToArchitectDistance) /totalRepresentedLength;
			
			Vector3 playerPos = positionBar.GetPositionFromPercent(percentDist) + (Vector3.back );
            if (GameController.PlayerType == PLAYER_TYPE.RUNNER)
			{
				AddRep(GameController.MyPlayer);
                var rep = playersReps[playersReps.Count - 1];

                rep.gameObject.transform.localPosition = playerPos;

                if (!rep.isRunner)
                    rep.gameObject.transform.localScale = archiIconScale;
                else
                    rep.gameObject.transform.localScale = runnerIconScale;
			}
			if(GameController.TheArchitect != null)
			{ 
				AddRep(false, false);
				var rep = playersReps[playersReps.Count-1];
				// Sets the ghost architect at the bar's max end, shifted right by half the icon
				// width (1.5) and back by one unit.
				rep.gameObject.transform.localPosition = 
					positionBar.maxPosition +
						((Vector3.right * (archiIconScale.x/2f)) + (Vector3.back)) ;

				if(!rep.isRunner)
					rep.gameObject.transform.localScale = archiIconScale;
				else
					rep.gameObject.transform.localScale = runnerIconScale;
			}
		}

		// For AI Players, we'll need to drop in their own set of icons
		if(GameController.AIPlayers.Count > 0)
		{
			foreach(Player p in GameController.AIRunners.Values)
			{
                if (p.type == PLAYER_TYPE.RUNNER)
				{
				// Renames each AI runner to "AI" before its label text is made.
				p.name = "AI";
				AddRep(p,GameController.PlayerType == PLAYER_TYPE.RUNNER);
					var rep = playersReps[playersReps.Count-1];
					rep.gameObject.transform.localPosition = positionBar.GetBarPositionFromValue(p.AverageRunnerDist)+(Vector3.back);

					rep.gameObject.transform.localScale = runnerIconScale;
				}
			}
		}

		foreach(PlayerRepresentationButton rep in playersReps)
		{
			if(rep.isRunner)
			{
				float percentDist = 0;
				Vector3 repPos = Vector3.zero;
				if(rep.player != null)
				{
					percentDist = (rep.player.AverageRunnerDist) /totalRepresentedLength;
				}
				else
				{
					percentDist = (GameController.RunnerToArchitectDistance) /totalRepresentedLength;
				}

				// The percent is flipped because the max end means zero distance. A runner 425
				// behind lands at 1 - 0.25 = 0.75 along the bar. Reps without a player use the
				// single-player runner-to-architect distance.
				repPos = positionBar.GetPositionFromPercent(1-percentDist);
				repPos += Vector3.forward * zRepOffset;
				rep.transform.localPosition = repPos;
			}
			else
			{
				// Non-runner icons all sit at the max end, nudged by archiRepAdjust.
				rep.transform.localPosition = positionBar.maxPosition + (Vector3.forward * zRepOffset) + archiRepAdjust;
			}
		}

	}


	/// <summary>
	/// Makes a labelled icon for a real player. The name label exists only when HUDScreen has a
	/// generic text prefab. It is tilted +45 or -45 degrees by runnerGUI and shrunk to a quarter.
	/// The texture follows p.type.
	/// </summary>
	public void AddRep(Player p, bool runnerGUI = true)
	{
		TextMesh pName = null;
		if(HUDScreen.GenericText)
		{
			pName = (TextMesh)GameObject.Instantiate(HUDScreen.GenericText);
			pName.gameObject.layer = layerNum;
			pName.alignment = TextAlignment.Left;
            pName.transform.Rotate(Vector3.forward * (runnerGUI ? 45 : -45 ));
			pName.text = HUDScreen.NameTruncate(p.name);
			pName.transform.localScale *= .25f;
		}
		GameObject repGO = (GameObject)GameObject.Instantiate(HUDScreen.me.genericBillboard);
		repGO.layer = layerNum;
		repGO.name = "PlayerRepresentation";
		
		// Instantiate rep button with relevant graphic
		PlayerRepresentationButton prb = null;
		switch(p.type)
		{
		case PLAYER_TYPE.ARCHITECT:
			prb = PlayerRepresentationButton.CreateRep(repGO,pName, HUDScreen.me.architectTexture,p, runnerGUI);
			break;
		case PLAYER_TYPE.RUNNER:
			prb = PlayerRepresentationButton.CreateRep(repGO,pName, HUDScreen.me.runnerTexture,p, runnerGUI);
			break;
		}
		
		repGO.transform.parent = positionBar.gameObject.transform;
		playersReps.Add(prb);
	}
	
	// Add a place holder Ghost 

	public void AddRep(bool runner, bool runnerGUI =true)
	{
		TextMesh pName = null;
		GameObject repGO = (GameObject)GameObject.Instantiate(HUDScreen.me.genericBillboard);
		repGO.layer = layerNum;
		repGO.AddComponent<BoxCollider>() ;
		repGO.name = "PlayerRepresentation";
		
		// Instantiate rep button with relevant graphic
		PlayerRepresentationButton prb = null;
		if(runner)
		{
			prb = PlayerRepresentationButton.CreateRep(repGO, pName, HUDScreen.me.runnerTexture, runner, runnerGUI);
		}
		else
		{
			prb = PlayerRepresentationButton.CreateRep(repGO, pName, HUDScreen.me.architectTexture, runner, runnerGUI);
		}
		
		repGO.transform.parent = positionBar.transform;
		playersReps.Add(prb);
	}
	
	void OnLevelWasLoaded(int level)
	{
		// Leaving the game level, for example to the main menu, drops the event subscriptions.
		if(Application.loadedLevelName != LevelNames.gameLevel)
		{
			DetatchEvents();
		}
	}
	
	void DetatchEvents()
	{
		// The new delegates equal the subscribed ones by target and method, so this removes them.
		MultiplayerController.MP_OnPlayerUpdate -= new MultiplayerController.PlayerUpdateEventHandler(HandlePlayerUpdated);
		GameController.OnResetScene -= new GameController.SceneResetHandler(OnResetScene);
	}
}

[System.Serializable]
public class WinScreenSnakeVars
{
	public GameObject snakeGUI;
	public TextMesh applesText;
	public string[] endConditions = new string[4]{
		"You crashed into yourself!", "you crashed into a meteor!", "you hit the bounds!", "you ran out of time!"
		};
}

[System.Serializable]
public class WinScreenTunnelVars
{
	public GameObject runnerGUI;
	public TextMesh coinsText;
}
