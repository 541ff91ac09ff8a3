/*
 * Runs the in-game heads-up display for runners and architects. Each frame it draws a position bar
 * of player icons once and then moves them, refreshes the runner's counters, speed dials and life
 * covers or the snake-mode readouts, shows the getaway countdown, and opens the game menu on
 * Escape. Awake sets the static instance and Start picks the countdown text for the local player's
 * role, and Update relies on both. DrawBar creates the icons through AddRep into playersReps, and
 * UpdateBar repositions those same icons afterwards. Button presses and releases are routed to the
 * runner, the architect ball, or the retry, replay and share actions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class HUDScreen : GUIScreen {

    private const float runnerIconRatio = 0.5889f; // simply icon height / width

    /// <summary>
    /// Single live instance, set in Awake and read by the static helpers and GenericText; a later
    /// Awake replaces it.
    /// </summary>
    public static HUDScreen me;

    /// <summary>
    /// Groups of scene references that only matter in one mode: the snake readouts for architects
    /// in snake modes, the tunnel architect panel, and the tunnel runner readouts.
    /// </summary>
    public HUDScreenSnakeVars snakeVars;
    public HUDScreenTunnelArchiVars tunnelArchiVars;
    public HUDScreenTunnelRunnerVars tunnelRunnerVars;

	public GameObject genericBillboard;
    public TextMesh genericText;
    public GameObject rearView;
    public GameObject firstButton;
    public Transform selectedIndicator;

    public float archiGetawayTextOffset = 1.5f;

    public GameObject runnerGUI, runnerGetawayTextContainer, archiGetawayTextContainer;
    public TextMesh runnerGetawayTimerText, archiGetawayTimerText;
    public Texture archiCenterTex;
    public Button centerButton, invertButton;

    public static TextMesh GenericText { get { return HUDScreen.me.genericText; } }

	#region billboards & position/speed bars/meters
    /// <summary>
    /// Bar length in game distance units, set in Start to 1500 plus dangerZone, which is 2500 with
    /// the default dangerZone of 1000. DrawBar uses it as the bar's maximum, and DrawBar and
    /// UpdateBar divide distances by it.
    /// </summary>
    private float totalRepresentedLength;
    public Material warningMarkerMaterial;
    /// <summary>
    /// False until Update has drawn the position bar once; after that Update only moves the icons.
    /// </summary>
    private bool setupBar;
    /// <summary>
    /// Countdown container and text chosen in Start by the local player's role; Update shows, fills
    /// and hides them.
    /// </summary>
    private GameObject holdGetawayContainer;
    private TextMesh holdGetawayText;
    /// <summary>
    /// Local runner's character, captured in Awake only when the local player is a runner at that
    /// point; UpdateRunnerHud and the Escape handling read it.
    /// </summary>
    private TBChar runnerChar;

    public Texture check, ex;
    public Texture catchUpTextGUI;

    public GUIStyle noneStyle;
    public GUISkin skin;

    /// <summary>
    /// Recreated empty on every Awake.
    /// </summary>
    static public Dictionary<DROP_TYPE, Vector3> dropButtonPositions;

    /// <summary>
    /// Keeps TransitionIn from adding the drop button indicators more than once across repeated
    /// transitions.
    /// </summary>
    private bool indicatorsAdded = false;

	public GameObject hazardMenu;
	public bool hazardMenuOpen;
	public GameObject LauncherMenu;
	public bool LauncherMenuOpen;
	public bool trackMenuOpen;
    public Transform archiDropsGUI;
    public Transform trackMenu;
    public Transform trackSelectionGUI;

    /// <summary>
    /// World-space gap between the center and invert buttons, and their inset from the screen's
    /// left edge, both used in TransitionIn.
    /// </summary>
    private float buttonBuffer = 5.0f;
    private float centerInvertLeftBuffer = 4.0f;

    public float widthDivision = 0.3f;
    public float archiDropsPos = 2.425f, archiTrackPos = 1.0f;

    public SelectDropButton[] dropButtons;

    public SlideBar positionBar;
    /// <summary>
    /// Icons on the position bar, appended by both AddRep overloads; DrawBar reads the last entry
    /// right after each AddRep to place and scale the new icon.
    /// </summary>
    public List<PlayerRepresentationButton> playersReps = new List<PlayerRepresentationButton>();

    public static int barNameLength = 6;

    public float barZ = -106.0f;

    /// <summary>
    /// Stretch of the bar, counted from its start, covered by the warning marker; it is also part
    /// of totalRepresentedLength.
    /// </summary>
    public int dangerZone = 1000;

    public Texture runnerTexture;
    public Texture architectTexture;
    public Texture trackTexture;

    public float runnerHUDPositionBarYOffset;
    public float architectHUDPositionBarYOffset;

    private Vector3 archiIconScale = Vector3.one * 3.0f;
    private Vector3 runnerIconScale = Vector3.one * 2.75f;

    /// <summary>
    /// Local z shift that UpdateBar adds to every icon position.
    /// </summary>
    private float zRepOffset = -0.5f;
    public Vector3 archiRepAdjust = new Vector3();

    private List<GameObject> labels = new List<GameObject>();

    /// <summary>
    /// Overwritten by UpdateRunnerHud on every call, so the inspector value has no effect once the
    /// runner HUD updates.
    /// </summary>
    public float dialOffset = -136f;
    public float speedBarScaleMin = 0.008f;
    public float speedBarScaleMax = 0.75f;
    /// <summary>
    /// Each digit step turns a dial 36 degrees, so ten digits make one full turn.
    /// </summary>
    private float dialDegreePerN = 36.0f;
    public GameObject speedUpOMeterGO, dial1GO, dial2GO, dial3GO, switch1GO, switch2GO, speedOMeterGO;
    public float speedometerYOffset;
    public float speedBarMax;
    public float speedBarsFilled;
    public TextMesh barsFilledText;
    public GameObject[] lifeCovers;
    
    public int lives;
    public float tmpLives = 3.0f;

    /// <summary>
    /// Last values written to the snake readouts. UpdateSnakeHud rewrites a TextMesh only when its
    /// value changes, and the -1 starting values force the first write.
    /// </summary>
    private int lastSpeed = 0, lastTargetSpeed = 0, wholeSpeed, lastPickups = -1, lastShields = -1;
    /// <summary>
    /// Starts at infinity so the first UpdateSnakeHud call always writes the time.
    /// </summary>
    public float lastTime = float.PositiveInfinity;
	#endregion

    #region methods

    #region Unity methods

    /// <summary>
    /// Sets the singleton and the drop position table before base.Awake runs. runnerChar stays null
    /// when the local player is not a runner, or when GameController or its player is not available
    /// yet.
    /// </summary>
    public override void Awake(){
		me = this;
		dropButtonPositions = new Dictionary<DROP_TYPE, Vector3>();
        if (GameController.me != null && GameController.MyPlayer != null && GameController.MyPlayer.IsRunner) {
            runnerChar = GameController.MyPlayer.character;
        }
        base.Awake();
	}

	public override void Start(){
        if (GameController.MyPlayer != null) {
            if (GameController.MyPlayer.IsArchitect) {
                holdGetawayContainer = archiGetawayTextContainer;
                holdGetawayText = archiGetawayTimerText;
            }
            else {
                holdGetawayContainer = runnerGetawayTextContainer;
                holdGetawayText = runnerGetawayTimerText;
            }
        }

		totalRepresentedLength = 1500f + dangerZone;

		base.Start();
	}

    /// <summary>
    /// The bar and role readouts run only while this is the current screen. The getaway countdown
    /// and the Escape handling run every frame regardless.
    /// </summary>
    public void Update() {

        // position/speed bars
        if (GUIController.me.currentScreen == this) {

            if (GameController.gameMode != GAME_MODE.SNAKE && GameController.gameMode != GAME_MODE.SNAKE_JAM)
            {
                // Snake modes have no position bar. The first pass places the bar below screen
                // center at 1.1 screen heights for architects or 1.9 for runners, then puts the
                // architect countdown text archiGetawayTextOffset below it.
                if (!setupBar) {
                    architectHUDPositionBarYOffset = -ScreenHeight * 1.1f;
                    runnerHUDPositionBarYOffset = -ScreenHeight * 1.9f;

                    DrawBar(positionBar, positionBar.transform.localPosition.z * Vector3.forward + Vector3.up * (GameController.MyPlayer.IsArchitect ? architectHUDPositionBarYOffset : runnerHUDPositionBarYOffset) + Vector3.right * centerScreenWorld.x);

                    archiGetawayTextContainer.transform.position = new Vector3(archiGetawayTextContainer.transform.position.x, positionBar.transform.position.y - archiGetawayTextOffset, archiGetawayTextContainer.transform.position.z);

                    setupBar = true;
                } else {
                    UpdateBar();
                }
            }

            // update player HUD elements
            switch (GameController.PlayerType) {
                case PLAYER_TYPE.RUNNER:
                    UpdateRunnerHud();
                    break;

                // Architects in tunnel modes get no per-frame readout here.
                case PLAYER_TYPE.ARCHITECT:
                    switch (GameController.gameMode) {
                        case GAME_MODE.SNAKE:
                        case GAME_MODE.SNAKE_JAM:
                            UpdateSnakeHud();
                            break;
                    }
                    break;
            }
        }

        // show countdown to GIBD
        if (GameController.archiGetawayStartTime != float.PositiveInfinity) {
            // PositiveInfinity in archiGetawayStartTime means no countdown is running. Otherwise
            // the container is switched on once and its text is refreshed every frame.
            if (!holdGetawayContainer.activeSelf)
                holdGetawayContainer.SetActive(true);
            // Counts down from 15 seconds after archiGetawayStartTime, rounded to the nearest
            // whole number by Convert.ToInt32: 4.3 seconds in gives 10.7, which shows as "11...".
            holdGetawayText.text = Convert.ToInt32(15f - (Time.time - GameController.archiGetawayStartTime)) + "...";
        }
        else if (holdGetawayContainer.activeSelf)
            holdGetawayContainer.SetActive(false);

        // Escape is ignored while a dialog overlay is up. For runners, an Escape press that
        // cancelled a jump through the hotkey only clears justUsedHotkey, so the next press opens
        // the menu.
        if (Input.GetKeyDown(KeyCode.Escape) && !DialogOverlayScreen.me.gameObject.activeSelf) {

            // don't trigger the menu when using the escape hotkey to cancel jump
            if (GameController.MyPlayer.IsRunner) {
                if (!runnerChar.justUsedHotkey)
                    GUIController.SwitchScreen(GameMenuScreen.me);

                runnerChar.justUsedHotkey = false;
            }
            else
                GUIController.SwitchScreen(GameMenuScreen.me);
        }
    }

    /// <summary>
    /// Contains no yield, so the whole layout runs at the moment of the call and only
    /// base.TransitionIn's enumerator is handed back. Runners get their GUI and bar, with the S and
    /// W letter hints hidden on mobile. Snake architects get the snake GUI, plus the emulated
    /// joystick if the saved preference is 1. Any other architect mode lays out the tunnel panel.
    /// </summary>
    public override IEnumerator TransitionIn() {
        switch (GameController.PlayerType) {
            case PLAYER_TYPE.RUNNER:
                runnerGUI.SetActive(true);
                positionBar.gameObject.SetActive(true);
                if (GameController.OnMobile) {
                    tunnelRunnerVars.letterS.SetActive(false);
                    tunnelRunnerVars.letterW.SetActive(false);
                }
                else {
                    tunnelRunnerVars.letterS.SetActive(true);
                    tunnelRunnerVars.letterW.SetActive(true);
                }
                break;

            case PLAYER_TYPE.ARCHITECT:
                switch (GameController.gameMode) {
                    case GAME_MODE.SNAKE:
                    case GAME_MODE.SNAKE_JAM:
                        snakeVars.snakeGUI.SetActive(true);
                        if (PlayerPrefs.HasKey(PlayerPrefsKeys.showMouseEmulatedJoystick) && PlayerPrefs.GetInt(PlayerPrefsKeys.showMouseEmulatedJoystick) == 1)
                            snakeVars.ratchetedEmulatedJoystick.SetActive(true);
                        break;

                    case GAME_MODE.TUNNEL_JAM: // its tracks switch by hand (TunnelJam.manualTrackSwitching)
                    case GAME_MODE.TUNNEL:
                    default: // fall through to the tunnel run, the default
                        tunnelArchiVars.archiGUI.SetActive(true);
                        positionBar.gameObject.SetActive(true);
                        // Bottom-left corner of the screen in world space. Both panels are lerped
                        // from it toward bottomRightWorld, so with widthDivision 0.3 the drops sit
                        // 0.7275 and the track box 0.3 of the way along the bottom edge.
                        Vector3 barPos = new Vector3(topLeftWorld.x, bottomRightWorld.y, 0);
                        archiDropsGUI.position = Vector3.Lerp(barPos, bottomRightWorld, widthDivision * archiDropsPos);
                        Vector3 boxPos = Vector3.Lerp(barPos, bottomRightWorld, widthDivision * archiTrackPos);
                        // The track box keeps the lerped x and y but takes BarZ + 3 as its z.
                        trackSelectionGUI.position = new Vector3(boxPos.x, boxPos.y, BarZ + 3);

                        // Runs only on the first transition that reaches this branch; later
                        // transitions skip it because of the flag.
                        if (!indicatorsAdded) {
                            foreach (SelectDropButton sdb in dropButtons) {
                                sdb.AddIndicatorPosition();
                            }
                            indicatorsAdded = true;
                        }

                        // The center button goes centerInvertLeftBuffer in from the left edge and
                        // half the combined collider height of both buttons above screen center.
                        // The invert button goes buttonBuffer below the center button's bottom.
                        if (centerButton != null && invertButton != null) {
                            float combinedHeight = (centerButton.transform.collider.bounds.extents.y * 2) + (invertButton.transform.collider.bounds.extents.y * 2);
                            float centerY = centerScreenWorld.y + combinedHeight / 2;
                            Vector3 newCenterPos = new Vector3(topLeftWorld.x + centerInvertLeftBuffer, centerY, barZ);
                            centerButton.transform.position = newCenterPos;
                            Vector3 newInvertPos = GetButtonBottom(centerButton) + Vector3.down * buttonBuffer;
                            invertButton.transform.position = newInvertPos;
                        }
                        else {
                            Debug.LogError("centerButton and/or invertButton not found!", this);
                        }
                        break;
                }
                break;
        }

        // Finds the center and invert buttons among the screen's buttons by name and overwrites
        // the inspector references with them.
        foreach (Button button in buttons) {
            switch (button.buttonName) {
                case ButtonName.CENTER:
                    centerButton = button;
                    break;
                case ButtonName.INVERT:
                    invertButton = button;
                    break;
            }
        }
        return base.TransitionIn();
    }

    public override IEnumerator TransitionOut() {
        // Destroys every label object created for the screen as it leaves.
        foreach (GameObject obj in labels)
            Destroy(obj);

        return base.TransitionOut();
    }

	/// <summary>
	/// Brakes are held from press to release: pressing RUNNERBREAK starts them here, and DoButtonUp
	/// releases them.
	/// </summary>
	public override void DoButtonDown (Button button, int buttonNum = 0, bool isTouch = false) {
		switch(button.buttonName){
			case ButtonName.RUNNERBREAK:
                GameController.MyPlayer.runnerBall.runner.UseBrakes();
			break;
		}

        base.DoButtonDown(button, buttonNum, isTouch);
	}

	/// <summary>
	/// Handles the enum-named buttons first and then the string-named post-game buttons. Both
	/// switches see every released button.
	/// </summary>
	public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false) {
		switch (button.buttonName) {
		case ButtonName.PAUSE:
                if (GameMenuScreen.me)
                    GUIController.SwitchScreen(GameMenuScreen.me);
                else
                    Debug.LogWarning("No menu screen?");
			break;
		case ButtonName.REVERSECAMERA:
                if (DeveloperOptions.me.LOG)
                    Debug.Log("REVERSE!");
                rearView.GetComponent<ReverseCameraButton>().OnButton();
			break;
		case ButtonName.RUNNERSPEEDUP:
			GameController.MyPlayer.runnerBall.runner.UseSpeed();
			break;
		case ButtonName.RUNNERBREAK:
            GameController.MyPlayer.runnerBall.runner.ReleaseBrakes();
			break;
		case ButtonName.CENTER:
			GameController.TheArchitect.archiBall.SetRotation();
			break;
		case ButtonName.INVERT:
			GameController.TheArchitect.archiBall.invertRelative = !GameController.TheArchitect.archiBall.invertRelative;
			break;
		}

        switch (button.buttonNameString) {
                case "again":
                    // A retry clears replayID. Snake Jam retries the level with the default world
                    // map ingress; other modes reset through GameController.RPC_Reset.
                    GameController.replayID = null;
                    if (GameController.gameMode == GAME_MODE.SNAKE_JAM) {
                        WorldMapScreen.ingress = WorldMapScreen.Ingress.Default;
                        SnakeJam.RetryLevel();
                    } else
                        GameController.RPC_Reset();
                    break;
                case "viewReplay":
                    // Stores the last replay ID and hands SnakeJam's next level to the recording
                    // screen before starting the replay.
                    GameController.replayID = DataManager.LastReplayID;
                    PlayRecordingScreen.nextLevelToLoad = SnakeJam.nextLevelToLoad;
                    SnakeJam.ViewReplay();
                    break;
                case "continue":
                    // Only Snake Jam supports continuing; elsewhere this logs an error and
                    // returns.
                    if (GameController.gameMode != GAME_MODE.SNAKE_JAM) {
                        Debug.LogError("Continue button out of Snake Jam?? Unhandled atm.");
                        return;
                    }
                    SnakeJam.ContinueToNextLevel();             
                    break;
                case "share_facebook":
                    if (DataManager.me != null && SnakeJam.me != null) {
                        // Takes a screenshot through a SnakeJam coroutine and opens the share page
                        // from its callback, so the browser opens only after the screenshot step
                        // completes. The replay URL is escaped into the query string.
                        SnakeJam.me.StartCoroutine(SnakeJam.me.TakeScreenShot(delegate {
                            Application.OpenURL(string.Format("https://www.facebook.com/sharer/sharer.php?u={0}", WWW.EscapeURL(DataManager.me.CurrentReplayURL)));
                        }));
                    }
                    break;
                case "share_twitter":
                    Application.OpenURL(string.Format("https://www.twitter.com/share?url={0}&text={1}", DataManager.me.CurrentReplayURL, WWW.EscapeURL("Just had an awesome run in #GimbalCop!")));
                    break;
                case "share_g+":
                    SnakeJam.me.StartCoroutine(SnakeJam.me.TakeScreenShot(delegate { 
                        Application.OpenURL(string.Format("https://plus.google.com/share?url={0}", WWW.EscapeURL(DataManager.me.CurrentReplayURL))); 
                    }));
                    break;
        }
	}
	#endregion

    /// <summary>
    /// Turns the reverse camera and its frame on or off together. On activation it repositions the
    /// frame and reapplies its nine-tile layout, detaching the frame from its parent while Do9Tile
    /// runs and restoring the same parent afterwards. Missing components only log warnings.
    /// </summary>
    public static void SetRearViewActive(bool active) {
        GameController.me.reverseCamera.enabled = active;
        me.rearView.SetActive(active);

        if (active) {
            Positionable p = me.rearView.GetComponent<Positionable>();
            if (p)
                p.Position();
            else
                Debug.LogWarning("Rearview lacking its Positionable");

            Transform parent = me.rearView.transform.parent;
            me.rearView.transform.parent = null;
            NineTile tile = me.rearView.GetComponent<NineTile>();
            if (tile)
                tile.Do9Tile();
            else
                Debug.LogWarning("Rearview lacking its NineTile");

            me.rearView.transform.parent = parent;
        }
    }

    public static float BarZ { get { return HUDScreen.me.barZ; } }

    /// <summary>
    /// Called once from Update. It sets the bar range from 0 to totalRepresentedLength and builds
    /// the warning marker, then creates the icons: one per connected player in multiplayer, or in
    /// single player a runner icon at the current distance and an architect icon at the bar's end,
    /// plus one icon for each AI runner.
    /// </summary>
    public void DrawBar(SlideBar positionBar, Vector3 barCenter) {
        if (positionBar != null) {
            // set the bar's bounding positions
            positionBar.minValue = 0;
            positionBar.maxValue = totalRepresentedLength;

            #region danger zone - red and yellow area at one end of the speed bar
            // Local x span from the bar start to the dangerZone value. The marker is scaled to
            // that width and centered on its midpoint, so it covers exactly that stretch, set
            // slightly back in z.
            Vector3 patternTestPos = positionBar.GetBarPositionFromValue(dangerZone) - (Vector3.forward/3.0f);
            float dangerLength = (patternTestPos.x - positionBar.minPosition.x);
            GameObject WarnMarker = (GameObject)Instantiate(genericBillboard);
            AddHudObject(WarnMarker);
            WarnMarker.transform.parent = positionBar.transform;
			
            WarnMarker.transform.localPosition = positionBar.minPosition + (Vector3.right*(dangerLength/2.0f)) - (Vector3.forward/3.0f); 
			
            WarnMarker.name = "WarningMarker";
			if(warningMarkerMaterial != null){
				WarnMarker.renderer.material = warningMarkerMaterial;
			}
			
			WarnMarker.layer = layerNum;
			
            // Tinted 80% of the way from yellow to red. This comes after any material swap, so the
            // tint lands on the material in use.
            WarnMarker.renderer.material.color = Color.Lerp(Color.yellow, Color.red, .8f);
            WarnMarker.transform.localScale = new Vector3(dangerLength,
                                               positionBar.barThickness * 1.2f,
                                               1);
			#endregion
			
			if (!MultiplayerController.SinglePlayer) {
				foreach (NetworkPlayer netPlayer in MultiplayerController.connectedPlayers.Keys) {
					Player player = MultiplayerController.connectedPlayers[netPlayer];

					AddRep(player, GameController.PlayerType == PLAYER_TYPE.RUNNER);
                    PlayerRepresentationButton rep = playersReps[playersReps.Count -1];
                    // Runner icons use scale 2.75 and architect icons scale 3.
                    rep.gameObject.transform.localScale = rep.isRunner ? runnerIconScale : archiIconScale;
				}
			}
            else {

                // Fraction of the bar for the current runner-to-architect distance: 500 out of
                // 2500 puts the icon 0.2 along.
                float currPosPercent = GameController.RunnerToArchitectDistance / totalRepresentedLength;
                Vector3 currentPositionOnBar = positionBar.GetPositionFromPercent(currPosPercent);

                if (GameController.PlayerType == PLAYER_TYPE.RUNNER) {
                    AddRep(GameController.MyPlayer, GameController.PlayerType == PLAYER_TYPE.RUNNER);
                    PlayerRepresentationButton rep = playersReps[playersReps.Count - 1];
                    rep.gameObject.transform.localPosition = currentPositionOnBar;
                    rep.gameObject.transform.localScale = rep.isRunner ? runnerIconScale : archiIconScale;
                }

                if (GameController.TheArchitect != null) {
                    AddRep(false, GameController.PlayerType == PLAYER_TYPE.RUNNER);
                    PlayerRepresentationButton rep = playersReps[playersReps.Count - 1];
                    // Only a starting spot; UpdateBar moves every icon from the next frame on.
                    rep.gameObject.transform.position = positionBar.maxPosition;
                    rep.gameObject.transform.localScale = rep.isRunner ? runnerIconScale : archiIconScale;
                }

            }
            
            // AI runners are renamed "AI" and appended after the human icons, each starting at the
            // bar's end.
            if (GameController.AIPlayers.Count > 0) {
                foreach (Player player in GameController.AIRunners.Values) {
                    if(player.type == PLAYER_TYPE.RUNNER) {
                        player.name = "AI";
                        AddRep(player, GameController.PlayerType == PLAYER_TYPE.RUNNER);
                        PlayerRepresentationButton rep = playersReps[playersReps.Count - 1];
                        rep.gameObject.transform.position = positionBar.maxPosition;
                        rep.gameObject.transform.localScale = runnerIconScale;
                    }
                }
            }
        }
    }

	/// <summary>
	/// Runner icons move to 1 minus their distance fraction along the bar: 500 out of 2500 gives
	/// 0.2, so the icon sits 0.8 along. Icons with a player use that player's AverageRunnerDist,
	/// and the others use the global runner-to-architect distance. Architect icons stay pinned at
	/// maxPosition plus archiRepAdjust.
	/// </summary>
	public void UpdateBar(){
		for(int i = 0; i < playersReps.Count; i++){
			PlayerRepresentationButton rep = playersReps[i];
			if(rep.isRunner){
				float distFromArchi = 0f;
				Vector3 pos = Vector3.zero;
                if (rep.player != null) {
                    distFromArchi = rep.player.AverageRunnerDist / totalRepresentedLength;
				} else {
                    distFromArchi = GameController.RunnerToArchitectDistance / totalRepresentedLength;
				}
				pos = positionBar.GetPositionFromPercent(1-distFromArchi);
				pos += Vector3.forward*zRepOffset;
				rep.transform.localPosition = pos;
			} else {
                rep.transform.localPosition = positionBar.maxPosition + (Vector3.forward * zRepOffset) + archiRepAdjust;
			}
		}		
	}
	
	/// <summary>
	/// Builds an icon from genericBillboard, textured by the player's type and parented under the
	/// bar, then appends it to playersReps. An architect icon also becomes the bar's maxCap.
	/// </summary>
	public void AddRep(Player p, bool runnerGUI = true){
        GameObject rep = (GameObject)Instantiate(genericBillboard);
		rep.layer = layerNum;
		rep.name = "PlayerRepresentation";
        PlayerRepresentationButton prepCS = null;
		
        switch (p.type) {
            case PLAYER_TYPE.ARCHITECT:
                positionBar.maxCap = rep;
                prepCS = PlayerRepresentationButton.CreateRep(rep, null, architectTexture, p, runnerGUI);
                break;
            // maybe their is no in-game GUI for representing other runners...
            case PLAYER_TYPE.RUNNER:
                prepCS = PlayerRepresentationButton.CreateRep(rep, null, runnerTexture, p, runnerGUI);
                break;
        }
		
        rep.transform.parent = positionBar.gameObject.transform;
        playersReps.Add(prepCS);
	}
	
    // hacking for only one architect
    public void AddRep(bool runner, bool runnerGUI = true) {
        // Works like the Player overload but chooses the texture from the flag, passes that flag
        // to CreateRep, and also adds a BoxCollider to the icon.
        GameObject rep = (GameObject)Instantiate(genericBillboard);
        rep.layer = layerNum;
        rep.AddComponent<BoxCollider>();
        rep.name = "PlayerRepresentation";
        PlayerRepresentationButton prepCS = null;

		if (runner) {
            prepCS = PlayerRepresentationButton.CreateRep(rep, null, runnerTexture, runner, runnerGUI);
        }
		else{
            positionBar.maxCap = rep;
			prepCS = PlayerRepresentationButton.CreateRep(rep, null, architectTexture, runner, runnerGUI);
		}

        rep.transform.parent = positionBar.transform;
        playersReps.Add(prepCS);
    }

	/// <summary>
	/// Names longer than barNameLength are cut to barNameLength - 1 characters, so with 6 an
	/// 8-letter name keeps its first 5. Shorter names are returned unchanged.
	/// </summary>
	public static string NameTruncate(string name){
		if(name.Length > barNameLength)
            return name.Substring(0,barNameLength-1);
        return name;
	}
	
    /// <summary>
    /// Marks every icon in the list as a runner first, then gives the passed icon the architect
    /// texture and isRunner false, so UpdateBar pins only that icon to the bar's end.
    /// </summary>
    public void ConvertToArchitect(PlayerRepresentationButton playerRep) {
        // hack-- reset all player reps to be runner followers
        foreach(PlayerRepresentationButton prepCS in playersReps) {
            if (!prepCS.isRunner) {
                prepCS.isRunner = true;
            }
        }

        playerRep.renderer.material.mainTexture = architectTexture;
        playerRep.isRunner = false;
    }
	#endregion

    #region outdated neon stuff
    #region neon 
    /// <summary>
    /// Builds a multi-line readout of track position, distance and pickup ratios. It returns empty
    /// when the local player has no mySC or no ground node.
    /// </summary>
    private string RunnerReadoutGUI() {
        string ret = string.Empty;

        // screen readout with runner info
        if (GameController.MyPlayer.mySC) {
            SVertex groundNode = GameController.MyPlayer.mySC.groundNode;
            if (groundNode != null) {
                ret += GameController.RunnerTrackPosition + " / " + GameController.MainPaver.coreSpline.length + "\n";
                ret += "d: " + GameController.RunnerToArchitectDistance + "\n";
                ret += "A.ratio: " + GUIController.DecimalChop(GameController.ArchitectPickupRatio) + "\n";
                ret += "R.ratio: " + GUIController.DecimalChop(GameController.RunnerPickupRatio);
            }
        }
        return ret;
    }
    #endregion
    #endregion

    #region speed and lifefx

    /// <summary>
    /// Refreshes the runner readouts each frame: coin, shield and coins-till-shield counts, the
    /// speedometer at top center, the speed-up meter and its multiplier text, three digit dials,
    /// and the life covers. It reads runnerChar, so it expects the local player to be a runner.
    /// </summary>
    public void UpdateRunnerHud() {
        tunnelRunnerVars.coinText.text = runnerChar.nCoinsCollected + string.Empty;
        tunnelRunnerVars.shieldText.text = runnerChar.shieldCount.ToString() + string.Empty;
        tunnelRunnerVars.coinsTillShieldText.text = runnerChar.CoinsTillShield + string.Empty;
        // circular speedometer
        dialOffset = dialDegreePerN * 7 - dialDegreePerN / 2;

        if (speedOMeterGO) {
            speedOMeterGO.transform.position = new Vector3(centerScreenWorld.x, topLeftWorld.y + speedometerYOffset, barZ + 10);
        }
        // current speed speedometer only!
        int truespeed = 0;
        float speedupSaved = 0f;
        if (GameController.MyPlayer != null) {
            if (GameController.MyPlayer.mySC != null) {
                truespeed = (int)GameController.MyPlayer.mySC.horizSpeed;
            }
            speedupSaved = runnerChar.speedupSaved;
        }
        // speedup bar speedometer level
        float speedupInBar = speedupSaved;
        int barsFilled = 0;
        // Splits saved speed-up into whole bars and a remainder. With speedBarMax 10 and 23 saved,
        // barsFilled is 2 and 3 remains, so the meter scales 30% of the way from speedBarScaleMin
        // to speedBarScaleMax. speedBarMax must be above zero for this loop to end.
        while (speedupInBar >= speedBarMax) {
            barsFilled++;
            speedupInBar -= speedBarMax;
        }
        speedBarsFilled = barsFilled;

        // The multiplier text is cloned from genericText on the first call and only written from
        // the next call on.
        if (barsFilledText == null) {
            if (genericText) {
                barsFilledText = (TextMesh)Instantiate(genericText);
            }
        }
        else {
            barsFilledText.text = "x" + speedBarsFilled;
        }

        speedUpOMeterGO.transform.localScale = new Vector3(speedUpOMeterGO.transform.localScale.x, Mathf.Lerp(speedBarScaleMin, speedBarScaleMax, speedupInBar / speedBarMax), speedUpOMeterGO.transform.localScale.z);

        // Each dial shows one decimal digit of the whole-number speed. Shorter numbers fill the
        // leading dials with the angle for 8, so speed 57 turns the three dials to 54, -54 and 18
        // degrees. From 1000 upward only the first three digits are shown.
        string speedDigits = truespeed + string.Empty;
        if (speedDigits.Length > 2) {
            float dialRotateAngleFirstD = dialDegreePerN * (speedDigits[0] - '0') - dialOffset;
            float dialRotateAngleSecondD = dialDegreePerN * (speedDigits[1] - '0') - dialOffset;
            float dialRotateAngleThirdD = dialDegreePerN * (speedDigits[2] - '0') - dialOffset;

            dial1GO.transform.localEulerAngles = Vector3.left * dialRotateAngleFirstD;
            dial2GO.transform.localEulerAngles = Vector3.left * dialRotateAngleSecondD;
            dial3GO.transform.localEulerAngles = Vector3.left * dialRotateAngleThirdD;
        }
        else if (speedDigits.Length > 1) {
            float dialRotateAngleFirstD = dialDegreePerN * 8 - dialOffset;
            float dialRotateAngleSecondD = dialDegreePerN * (speedDigits[0] - '0') - dialOffset;
            float dialRotateAngleThirdD = dialDegreePerN * (speedDigits[1] - '0') - dialOffset;

            dial1GO.transform.localEulerAngles = Vector3.left * dialRotateAngleFirstD;
            dial2GO.transform.localEulerAngles = Vector3.left * dialRotateAngleSecondD;
            dial3GO.transform.localEulerAngles = Vector3.left * dialRotateAngleThirdD;
        }
        else {
            float dialRotateAngleFirstD = dialDegreePerN * 8 - dialOffset;
            float dialRotateAngleSecondD = dialDegreePerN * 8 - dialOffset;
            float dialRotateAngleThirdD = dialDegreePerN * (speedDigits[0] - '0') - dialOffset;

            dial1GO.transform.localEulerAngles = Vector3.left * dialRotateAngleFirstD;
            dial2GO.transform.localEulerAngles = Vector3.left * dialRotateAngleSecondD;
            dial3GO.transform.localEulerAngles = Vector3.left * dialRotateAngleThirdD;
        }

        // lives counter
        int livesToUse = 0;
        if (GameController.MyPlayer != null && GameController.MyPlayer.character != null) {
            livesToUse = runnerChar.livesCount;
        }

        // Cover j is shown when fewer than j lives remain: with 2 lives and 3 covers, only the
        // third cover is shown.
        for (int j = 1; j <= lifeCovers.Length; j++) {
            if (livesToUse < j) {
                lifeCovers[j - 1].renderer.enabled = true;
            }
            else {
                lifeCovers[j - 1].renderer.enabled = false;
            }
        }
    }
#endregion

    /// <summary>
    /// Activates the HUD object first, because Unity cannot start a coroutine on an inactive
    /// object, then runs the Countdown component's DelayCountdown on this screen.
    /// </summary>
    public static void StartCountdown() {
        HUDScreen.me.gameObject.SetActive(true);
        if (HUDScreen.me.GetComponent<Countdown>()) {
            HUDScreen.me.StartCoroutine(HUDScreen.me.GetComponent<Countdown>().DelayCountdown());
        }
        else {
            Debug.LogError("No Countdown component found on HUDScreen! Drop that bitch on, and populate it's \"boards\" array.", me);
        }
    }

    /// <summary>
    /// Replaces the runner GUI with the fallen message.
    /// </summary>
    public static void DisplayFallenAndCantGetUp() {
        me.tunnelRunnerVars.runnerGUI.SetActive(false);
        me.tunnelRunnerVars.fallenAndCantGetUp.SetActive(true);
    }

    #region Snake stuff

    /// <summary>
    /// Writes each snake readout only when its value changes. Speeds are truncated to whole
    /// numbers. Time is shown to one decimal and rewritten once it drops more than 0.1 below the
    /// last rounded value, so 12.19 after a stored 12.3 triggers a write.
    /// </summary>
    private void UpdateSnakeHud()
    {
        wholeSpeed = (int)ArchitectBall.me.speed;
        if (wholeSpeed != lastSpeed) {
            snakeVars.speedText.text = wholeSpeed.ToString();
            lastSpeed = wholeSpeed;
        }
        wholeSpeed = (int)ArchitectBall.me.targetSpeed;
        if (wholeSpeed != lastTargetSpeed) {
            snakeVars.targetSpeedText.text = wholeSpeed.ToString();
            lastTargetSpeed = wholeSpeed;
        }
        if (lastTime - SnakeJam.TimeRemaining > 0.1f) {
            snakeVars.timeText.text = SnakeJam.TimeRemaining.ToString("f1");
            lastTime = (float)Math.Round(SnakeJam.TimeRemaining, 1);
        }
        if (lastPickups != SnakeJam.PickupsGot) {
            snakeVars.nApplesText.text = SnakeJam.PickupsGot.ToString();
            lastPickups = SnakeJam.PickupsGot;
        }
        if (lastShields != SnakeJam.NShields) {
            snakeVars.nShieldsText.text = SnakeJam.NShields.ToString();
            lastShields = SnakeJam.NShields;
        }
    }
    #endregion
}

// variables specific to certain screens
[Serializable]
public class HUDScreenSnakeVars {
    /// <summary>
    /// Read by TransitionIn and UpdateSnakeHud in the snake modes.
    /// </summary>
    public GameObject snakeGUI;
    public Transform pickupsGroup;
    public Transform speedGroup;
    public Transform timeGroup;
    public TextMesh speedText;
    public TextMesh targetSpeedText;
    public TextMesh timeText;
    public TextMesh nApplesText;
    public TextMesh nShieldsText;
    public GameObject shareButtons;
    public GameObject postGameGUI;
    public GameObject continueButton;
    public GameObject ratchetedEmulatedJoystick;
}

/// <summary>
/// Panel switched on by TransitionIn for architects outside the snake modes.
/// </summary>
[Serializable]
public class HUDScreenTunnelArchiVars {
    public GameObject archiGUI;
}

/// <summary>
/// Runner readouts filled by UpdateRunnerHud; the letter hints are toggled by platform in
/// TransitionIn.
/// </summary>
[Serializable]
public class HUDScreenTunnelRunnerVars {
    public GameObject runnerGUI;
    public GameObject letterS, letterW;
    public GameObject fallenAndCantGetUp;
    public TextMesh coinText;
    public TextMesh shieldText;
    public TextMesh coinsTillShieldText;
}
