/*
 * Runs one snake-style flying level: the player steers a ball, collects apples along knots to
 * unlock later levels, and avoids floaters and terrain. Awake picks the level from static fields
 * that outlive scene reloads. LoadLevel then loads that scene additively, starts its music and
 * sets up the orbit camera. Update and FixedUpdate stay idle until finishedLevelLoad is true, then
 * steer through the chain of control bridges built in Start, drive the guide tubes that apples
 * spawn, and fade curves in and out. A floater or terrain hit either spends a shield or ends the
 * round, and EndRound scales the distance traveled by a per-conclusion multiplier, applies queued
 * unlocks, saves high scores and reports the session.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zlib;
using System.IO;
// For HTTP
public class SnakeJam : GameMode
{	
	/// <summary>
	/// Singleton assigned in Awake; every static property and static helper below reads instance
	/// state through it, so none of them work before an instance has run Awake.
	/// </summary>
	public static SnakeJam me;
	
	//Score Parameters
	private float score;
	private float scoreMultiplier;
	public float scoreTimeWeighting = 0.5f;
	public float scorePickupsWeighting = 1.0f;
	public float scoreMouseWeighting = 0.05f;
	
	/// <summary>
	/// These four multipliers scale the distance-based score in EndRound, one per Conclusion; for
	/// example a 1000-unit run that ends in Conclusion.Crashed scores 1000 * 0.75 = 750.
	/// </summary>
	public float scoreSuccessMult = 2.0f;
	public float scoreCrashedMult = 0.75f;
	public float scoreTimeUpMult = 1.0f;
	public float scoreGiveUpMult = 0.85f;
	
    //For fullSpeedMode
    private float initSpeed = 20f;    
    /// <summary>
    /// Update stretches the paver's z scale by this factor once the ball passes initSpeed: at speed
    /// 30 with initSpeed 20, z = 0.2 + 0.2 * ((30 - 20) / 20 * 5) = 0.7.
    /// </summary>
    private float speedScaleCoefficient = 5f;
    private float fullSpeed;
    private float speedSizer;
    
	//Game Time Container Variables
	public float gameLength = 60;
	private float highScore;
	/// <summary>
	/// Recomputed every Update of a running round from GameController.roundStartTime and floored at
	/// zero.
	/// </summary>
	private float timeRemaining;
	private float lastMovementTime;
	
	//Game Variables	
	public float twistDampingOverride = 0.01f;
	public float archiRotationMax = 3.5f;
	
	public float distanceDamper = 75;
	
	public float speed = 60;
	public float playerAcceleration = 0.01f;
	public float targetSpeed = 0.15f;
	public float pickupSpeedMultiplier = 1.2f;
	public float pickupAcceleration = 0.005f;
	public float slowdownDenominator = 2f;
	
	/// <summary>
	/// Brake reserve: every ApplyBrakes call removes brakeDec from it, floored at 0, and once it
	/// reaches 0 holding "s" no longer brakes. With 1 and 0.1 that gives ten fixed steps of
	/// keyboard braking.
	/// </summary>
	public float nBrake;
	public float distToNextTrailChunk = 1f;
	private float distanceSinceLastChunk;
	public float timeBetwixtPowerups = 10f;
	public float brakePowerInc = 1f;
	public float brakeDec = 0.1f;
	public float brakingPower = 0.01f;		//Player's braking effects
	
	public float rollPower = 2.5f;
	public float joystickRollPower = 2.5f;
	/// <summary>
	/// Seconds for the a/d roll to ramp between 0 and rollPower, used both after a key press and
	/// after its release.
	/// </summary>
	public float rollLerpTime = 1f;
	
	public float jitter = 0.2f;
	
	/// <summary>
	/// While above zero, each floater or terrain hit calls UseShieldOn, which destroys the obstacle
	/// and decrements this count instead of ending the round.
	/// </summary>
	public int nShields;
	
	//Knot Location Properties
	public GameObject reticle;
	public GameObject tailPiecePrefab;						//Tail Chunk Prefab
	public GameObject applePrefab;						//Apple Prefab
	public GameObject appleArrowPrefab;					// Arrow indicator for the apple
	public GameObject  shieldPickup;
	public GameObject appleGotEventPrefab;				// Prefab showing an apple getting collected
	public GameObject blockDestroyedEventPrefab;		// Event prefab showing something getting destroyed
	public GameObject tailDestroyedEventPrefab;			// Event prefab showing you hitting your own tail!
	public GameObject powerupGotEventPrefab;
	public GameObject shieldEventPrefab;				// Event prefab showing a shield get gotted
	public GameObject hexagonKnotIndicatorPrefab;
	public GameObject[] obstaclePrefabs;				// Potential hazards flying toward the payer.
	public GameObject[] powerupPrefabs;
	
	//Curve Trail Data
	public KnotCurveVars knotCurveVars;
	public PlayerTubeVars playerTubeVars;
	public Material knotCurveMatEasy;
	public Material knotCurveMatMedium;
	public Material knotCurveMatHard;
	
	public Vector3 paverOffset = new Vector3(0, 4.5738697f, 0);
	public Vector3 startingRotation = new Vector3(320, 45, 0);
	public Vector3 archiColliderOffset = new Vector3(0, 0.65f, -1.36f);
	public Vector3 archiColliderOffsetVR = new Vector3(0, 1.11f, -2.799f);
	public float archiColliderRadius = 0.06f;
	public float archiTerrainColliderRadius = 0.05f;
	public float closeLoopTriggerRadius = 5.0f;
	public float knotStartRadius = 7.66f;
	
	public float curveFadeTime = 0.05f;
	/// <summary>
	/// Scratch list so the fade pass in Update can collect finished curves and remove them from
	/// knotCurveMatFadeTargets after enumeration, because a Dictionary cannot be changed while it
	/// is being enumerated.
	/// </summary>
	private List<CurveObject> curvesToRemoveFromFadeTargets = new List<CurveObject>();
	public float barrelPitchIncrease = 0.03f;
	
	/// <summary>
	/// With the defaults this is 4 * 75 = 300.
	/// </summary>
	float FieldScale { get { return fieldDimension * scale; } }
	public int fieldDimension = 4, scale = 75;
	public float terrainRaycastDistance = 10f;
	
	/// <summary>
	/// gameEndingObstacle records the floater or terrain collider that ended the round by crash.
	/// </summary>
	public static Transform curApple, gameEndingObstacle;				//Information about apple and ending obstacle for the level ending.
		
	/// <summary>
	/// These static accessors forward to the singleton's fields, so they are only valid after Awake
	/// has set me.
	/// </summary>
	public static float CloseLoopTriggerRadius { get { return me.closeLoopTriggerRadius; } }
	public static float PickupSpeedMultiplier { get { return me.pickupSpeedMultiplier; } }
	public static float SlowdownDenominator { get { return me.slowdownDenominator; } }
	public static float TimeRemaining { get { return me.timeRemaining; } }
	public static int PickupsGot { get { return me.pickupsGot; } }
	public static int NShields { get { return me.nShields; } }
	
	//Transform Data
	public static Transform WorldCenter { get { return me.worldCenter; } }
	
	public static ControlBridge<Quaternion> SteeringBridge { get { return me.steeringBridge; } }
	
	public static float HighPickupsScore { get { return me.highPickupsScore; } }
	
	//The Level Data
	public static string curLevelName, firstLevelName, nextLevelToLoad = string.Empty;
	public static SnakeLevelData curLevelData, nextLevelToLoadData, firstLevelData;
	public SnakeLevelData firstLevel;
	/// <summary>
	/// When set, the next Awake clears it and restarts from firstLevel, overriding whatever level
	/// was queued.
	/// </summary>
	public static bool shouldReset;
	public SnakeLevelData testingFirstLevel;
	
	public static event Utility.EmptyVoid OnCollectedBarrel;
	public static event Utility.EmptyVoid OnLevelUnlocked;
	
	/// <summary>
	/// Filled during the round by UnlockLevel without duplicates; EndRound marks these levels
	/// unlocked only when the round ends in Conclusion.Success.
	/// </summary>
	List<SnakeLevelData> levelsToUnlock = new List<SnakeLevelData>();
	
	//Control/Status Variables
	[System.NonSerialized]public Transform eventObjectContainer;
	[System.NonSerialized]public Transform powerupContainer;
	private SnakeLevel curLevel;
    private ArchitectBall archiBall;
	[System.NonSerialized]
	public Conclusion conclusion;
	bool displayHelp;
	
	private int pickupsGot;
	private int nTailChunks;
	private int highPickupsScore;
	
	/// <summary>
	/// Reused by OnArchitectUpdate's terrain raycast.
	/// </summary>
	private RaycastHit hit;
	
	[System.NonSerialized]
	public PositionIndicator ptr;
	
	// Mouse controls
	Vector2 mouse, prevMouse;

	public Transform worldCenter;
    MouseOrbit archiOrbit;
	SnakeBeginScreen snakeBeginScreen;
	bool hasSetup;
	
	//Curve rendering tools
	bool finishedLevelLoad;
	/// <summary>
	/// The knot curve currently highlighted on the begin screen because the camera's center ray
	/// rests on its start apple.
	/// </summary>
	CurveObject litCurve;
	/// <summary>
	/// Maps each fading curve to its target alpha: 0 fades it out and any other value fades it in.
	/// Update steps the alpha by curveFadeTime per frame until it leaves 0..1, then drops the
	/// entry. It is recreated in Awake.
	/// </summary>
	static Dictionary<CurveObject, float> knotCurveMatFadeTargets;
	Dictionary<CurveObject, SnakeLevelDisplayRow> curveToLevelRow;
	/// <summary>
	/// One guide tube per knot, created when that knot's first node is collected and recreated by
	/// every LoadLevel.
	/// </summary>
	static Dictionary<SnakeKnot, PlayerTubeData> playerTubes;
	
	SplitQuaternionBridge steeringBridge;
	/// <summary>
	/// Kept static so the static UpdateMouseSensitivity can reach it without the singleton.
	/// </summary>
	static RatchetVector2QuaternionBridge mouseBridge;
	
	bool donePlayingIntroMusic;
	AudioSource music;
	float lastTouchTime;
	float angle;
	float startRollPosi;
	/// <summary>
	/// Times of the last a/d release. Mathf.Infinity means no release ramp is running. Their
	/// initial 0 makes the first round frames compute an already-finished ramp, which yields 0 once
	/// Time.time exceeds rollLerpTime and parks them at Infinity.
	/// </summary>
	float endRollPosi;
	float startRollNeg;
	float endRollNeg;
	
	/// <summary>
	/// Builds the steering input chain: mouse first, then Hydra, then gamepad left stick, then
	/// Space Navigator, each linked through fallback. steeringBridge is the head of this chain.
	/// Each adapter is wired to its device only when that device's singleton exists.
	/// </summary>
	void Start()
	{
		mouseBridge = new RatchetVector2QuaternionBridge();
		// The mouse bridge is clamped to archiRotationMax on both axes.
		mouseBridge.clampMaxVal.x = archiRotationMax;
		mouseBridge.clampMaxVal.y = archiRotationMax;
		mouseBridge.name = "Mouse Bridge";
		mouseBridge.axis = new AxisAdapterVector2();
		mouseBridge.axis.name = "Mouse Bridge Axis Adapter";
		if(MouseInput.me)
			mouseBridge.axis.axis = MouseInput.me.raw;
		
		// Must run after mouseBridge is assigned, because UpdateMouseSensitivity returns early
		// while it is null.
		UpdateMouseSensitivity();
		
		ControlBridge<Quaternion> hydraBridge = new ControlBridge<Quaternion>();
		hydraBridge.name = "Hydra Bridge";
		hydraBridge.axis = new AxisAdapter<Quaternion>();
		mouseBridge.axis.name = "Mouse Bridge Axis Adapter";
		if(HydraInput.me)
			hydraBridge.axis.axis = HydraInput.me.rotation;
	    
		TwoAxisRotation snBridge = new TwoAxisRotation();
	    snBridge.name = "Space Navigator Bridge";
	        AxisAdapterFloatToVector2 snAdapter = new AxisAdapterFloatToVector2();
	        // The Space Navigator's yaw feeds x and its pitch feeds y, each scaled down by
	        // 0.00001.
	        snAdapter.sensitivity = new Vector2(0.00001f, 0.00001f);
	        snAdapter.name = "Space Navigator Adapter";
	        if(SpaceNavigatorInput.me) {
		        snAdapter.x = SpaceNavigatorInput.me.rotation.eulerY;
		        snAdapter.y = SpaceNavigatorInput.me.rotation.eulerX;
	        }
	    snBridge.axis = snAdapter;
	    
	    TwoAxisRotation gpBridge = new TwoAxisRotation();
	    gpBridge.name = "Gamepad Left Stick Bridge";
	        AxisAdapterVector2 gpAxis = new AxisAdapterVector2();
	        if(GamePadInput.me)
	        	gpAxis.axis = GamePadInput.me.leftStickAxis;
	        // Opposite signs scale the stick's y axis with the inverse sense of its x axis.
	        gpAxis.sensitivity = new Vector2(1.5f, -1.5f);
	    gpBridge.axis = gpAxis;
	    
	    ControlBridge<bool> gpStopButton = new ControlBridge<bool>();
	    gpStopButton.name = "Gamepad A Button Bridge";
	        AxisAdapter<bool> gpSBAxis = new AxisAdapter<bool>();
	        if(GamePadInput.me) {
	        	gpSBAxis.axis = GamePadInput.me.aButton;
		    }
	    gpStopButton.axis = gpSBAxis;
	    
	    // GetVal on the head bridge works down this chain in this order; OnRoundStart activates
	    // the head only if its own axis is wired.
	    mouseBridge.fallback = hydraBridge;
	    hydraBridge.fallback = gpBridge;
	    gpBridge.fallback = snBridge;
	    steeringBridge = mouseBridge;
	}
	
	/// <summary>
	/// Sets up containers and the singleton, then resolves the level in this order: shouldReset
	/// forces firstLevel, an empty nextLevelToLoad falls back to firstLevel, firstLevelName is
	/// recorded only the first time, and finally the queued level becomes current.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		me = this;
		
		trackScale = new Vector3(0.2f, 0.2f, 0.2f);
		
		worldCenter = new GameObject("World Center").transform;
		
		powerupContainer = new GameObject("Powerup Container").transform;
		
		eventObjectContainer = new GameObject("Event Object Container").transform;
		// Destroyed-obstacle effects gather under this hidden container during play and only
		// become visible when EndRound activates it.
		eventObjectContainer.gameObject.SetActive(false);
		
		PlayerController.archiRotationMax = archiRotationMax;
		// Saved high scores are read only if their keys exist; otherwise both stay at 0.
		if (PlayerPrefs.HasKey(PlayerPrefsKeys.highScore))
			highScore = PlayerPrefs.GetFloat(PlayerPrefsKeys.highScore);
		if (PlayerPrefs.HasKey(PlayerPrefsKeys.highPickupsScore))
			highPickupsScore = PlayerPrefs.GetInt(PlayerPrefsKeys.highPickupsScore);
		ptr = ((GameObject)GameObject.Instantiate(appleArrowPrefab)).GetComponent<PositionIndicator>();
		if(shouldReset)
		{
			shouldReset = false;
			SetNextLevelToLoad(firstLevel);
		}
		if(string.IsNullOrEmpty(nextLevelToLoad))
		{
			nextLevelToLoad = firstLevel.levelName;
			nextLevelToLoadData = firstLevel;
		}
		if(string.IsNullOrEmpty(firstLevelName))
		{
			firstLevelName = nextLevelToLoad;
			firstLevelData = nextLevelToLoadData;
		}
		curLevelName = nextLevelToLoad;
		curLevelData = nextLevelToLoadData;
		
		knotCurveMatFadeTargets = new Dictionary<CurveObject, float>();
	}
	
	/// <summary>
	/// Does nothing until LoadLevel finishes or while a replay is playing. Otherwise it handles
	/// steering, roll, tube fading and the timer during a round, the reset key after a round, and
	/// knot-curve highlighting before a round. The alpha fade pass and the music hand-off run in
	/// every state.
	/// </summary>
	void Update()
	{
		if(!finishedLevelLoad || GameController.replayID != null)
			return;
		
		if(GameController.RoundOn)
		{
			// The trail widens in z only above initSpeed, so slower flight keeps the uniform 0.2
			// scale set in LoadLevel.
			if(GameController.MainPaver != null && archiBall.speed > initSpeed) {
	            GameController.MainPaver.trackScale = new Vector3(
					0.2f,
					0.2f,
					0.2f + 0.2f * ((archiBall.speed - initSpeed) / initSpeed * speedScaleCoefficient)
				);
            }
            
			// A timeScale of 0 or a held Ctrl key frees the cursor and stops applying steering, so
			// the player can use the UI.
			if(Time.timeScale != 0 && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl)) {
				Screen.showCursor = false;
				// The bridge takes the current rotation and returns the steered one, so input
				// accumulates onto the ball's rotation.
				archiBall.transform.rotation = steeringBridge.GetVal(archiBall.transform.rotation);
			}
			else
				Screen.showCursor = true;
			
			// Roll
			float roll = 0;
			
			if (Input.GetKeyDown("a")) 
			{
                startRollPosi = Time.time;
			}	
            else if(Input.GetKey("a")) {
              	roll = Mathf.Lerp(0, rollPower, (Time.time - startRollPosi)/rollLerpTime);
			}
			else if (Input.GetKeyUp("a"))
			{
				startRollPosi = 0;
				endRollPosi = Time.time;
			}
			
			// After release the roll ramps back down: 0.5 s after letting go of "a" it is 1.25,
			// and when it hits 0 the ramp is parked at Infinity. While this ramp runs it overrides
			// the held-key value.
			if(endRollPosi != Mathf.Infinity)
			{
				roll = Mathf.Lerp(rollPower, 0, (Time.time - endRollPosi)/rollLerpTime);
				if(roll <= 0)
				{
					roll = 0;
					endRollPosi = Mathf.Infinity;
				}
			}			
			
			
			if (Input.GetKeyDown("d")) 
			{
                startRollNeg = Time.time;
			}	
            else if(Input.GetKey("d")) {
              	roll = Mathf.Lerp(0, -rollPower, (Time.time - startRollNeg)/rollLerpTime);
			}
			else if (Input.GetKeyUp("d"))
			{
				startRollNeg = 0;
				endRollNeg = Time.time;
			}
			
			// The "d" checks run after the "a" checks, so whenever both produce a value, the "d"
			// value is the one kept.
			if(endRollNeg != Mathf.Infinity)
			{
				roll = Mathf.Lerp(-rollPower, 0, (Time.time - endRollNeg)/rollLerpTime);
				if(roll >= 0)
				{
					roll = 0;
					endRollNeg = Mathf.Infinity;
				}
			}
			
			// Gamepad trigger roll is added on top of the keyboard value, scaled by the same
			// rollPower.
			roll += PlayerController.TriggerAxis_P1 * rollPower;
			if(Time.timeScale != 0)
				archiBall.transform.rotation *= Quaternion.AngleAxis(roll, Vector3.forward);
			
			
			
			// Each active tube steers its path toward the knot's next node lights. After
			// deactivateTime without a node hit, it fades out once that node is off screen, or,
			// when the knot is finished, once the getaway orb is off screen.
			foreach(KeyValuePair<SnakeKnot, PlayerTubeData> kvp in playerTubes)
			{
				if(!kvp.Value.active)
					continue;
				
				CurveObject curve = kvp.Value.curve;
				SnakeKnotNodeGroup activeNode = kvp.Key.activeNode;
				Transform target = null;
				if(activeNode != null)
					target = activeNode.knotLights.transform;
				kvp.Value.path.target = target;
				
				if(Time.time - kvp.Value.LastNodeHitTime > playerTubeVars.deactivateTime)
				{
					if(activeNode != null)
					{
						Renderer nodeRenderer = activeNode.GetComponentInChildren<Renderer>();
						if(nodeRenderer != null)
						{
							if(!nodeRenderer.isVisible)
								FadeCurveOut(curve);
						}
						else
						{
							Debug.LogWarning("No renderers anywhere around the node?", activeNode);
							FadeCurveOut(curve);
						}
					}
					else if(curLevel.getawayOrb != null && !curLevel.getawayOrb.renderer.isVisible)
						FadeCurveOut(curve);
				}
			}
			
			// For example, gameLength 60, a round started at 10 s and now 40 s gives 30 s
			// remaining.
			timeRemaining = gameLength - Time.time + GameController.roundStartTime;
			if(timeRemaining < 0) timeRemaining = 0.0f;
			
			if (Powerup.powerupActive && Powerup.timeEnd - Time.time < 0){
			    XrayPowerup.EndPower();
			}
			
		
		}
		else if(GameController.RoundOver)
		{
			// After the round, Space or gamepad A resets into whatever level EndRound or the
			// post-game buttons queued.
			if(Input.GetKeyUp(KeyCode.Space) || Input.GetButtonDown("Gamepad_Button_A_P1"))
			{
				GameController.RPC_Reset(true);
			}
		}
		else if(!GameController.RoundStarted)
		{
			// Before the round, while the orbit camera is active, a ray from the screen center
			// against the knot-start layer picks the start apple being looked at, and its knot
			// curve is lit if the matching begin-screen row has not been clicked.
			if(archiOrbit != null && archiOrbit.enabled)
			{
				RaycastHit hit;
				if(Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, Mathf.Infinity, LayerNames.KNOT_START_LAYER_MASK))
				{
					if(SnakeLevel.knotStartAppleToCurve.ContainsKey(hit.collider.gameObject))
					{
						CurveObject curve = SnakeLevel.knotStartAppleToCurve[hit.collider.gameObject];
						if(curveToLevelRow != null && curveToLevelRow.ContainsKey(curve) && !curveToLevelRow[curve].clicked)
						{
							// When no curve is lit yet, this one fades in and is remembered in
							// litCurve.
							if(litCurve == null)
							{
								FadeCurveIn(curve);
								litCurve = curve;
							}
							else if(litCurve != curve)
								FadeCurveOut(litCurve);
						}
					}
					else
						Debug.LogError("Apple is in the 'KnotStart' layer, but is not in the SnakeLevel.knotStartAppleToCurve dictionary!",
										hit.collider.gameObject);
				}
				else if(litCurve != null)
				{
					FadeCurveOut(litCurve);
					litCurve = null;
				}
			}
			else if(litCurve != null)
			{
				FadeCurveOut(litCurve);
				litCurve = null;
			}
		}

		// Alpha moves by curveFadeTime each frame, so a full fade takes about 1 / curveFadeTime
		// frames (about 20 at the default). The range check reads the color from before this
		// frame's step, so the clamp to 0 or 1 happens one frame after alpha leaves the range.
		if(knotCurveMatFadeTargets.Count != 0)
		{
			foreach(KeyValuePair<CurveObject, float> kvp in knotCurveMatFadeTargets)
			{
				Color col = kvp.Key.renderer.material.color;
				kvp.Key.renderer.material.color =
						new Color(col.r, col.g, col.b, col.a + (kvp.Value == 0 ? -curveFadeTime : curveFadeTime));
				if(col.a > 1f || col.a < 0f)
				{
					curvesToRemoveFromFadeTargets.Add(kvp.Key);
					if(col.a > 1f)
						kvp.Key.renderer.material.color = new Color(col.r, col.g, col.b, 1f);
					else
						kvp.Key.renderer.material.color = new Color(col.r, col.g, col.b, 0f);
				}
			}
			// Removal happens after the enumeration above has finished, which the Dictionary
			// requires.
			if(curvesToRemoveFromFadeTargets.Count != 0)
			{
				foreach (CurveObject curveToRemove in curvesToRemoveFromFadeTargets)
				{
					knotCurveMatFadeTargets.Remove(curveToRemove);
					// A curve that has fully faded out also deactivates its player tube, so Update
					// stops steering it and EndRound skips hiding it.
					if(curveToRemove.renderer.material.color.a == 0f)
					{
						foreach(var knotData in playerTubes)
						{
							if(knotData.Value.curve == curveToRemove)
							{
								playerTubes[knotData.Key].active = false;
							}
						}
					}
				}
				curvesToRemoveFromFadeTargets.Clear();
			}
		}
		
		// Once a level's intro track stops, its loop track takes over and loops;
		// donePlayingIntroMusic makes this hand-off happen at most once, and EndRound sets it too
		// so no loop starts after the round.
		if(curLevel.musicIntro && !donePlayingIntroMusic && !curLevel.musicIntro.isPlaying)
		{
			donePlayingIntroMusic = true;
			if(curLevel.musicLoop)
			{
				music = curLevel.musicLoop;
				music.Play();
				curLevel.musicLoop.loop = true;
			}
			else
				Debug.LogError("Level " + curLevel.name + " has intro music but not loop music?! Wrong!");
		}
	}
	
	/// <summary>
	/// Physics-rate input. During a round it handles braking and the invert-Y toggle. Outside a
	/// round, Shift switches the orbit camera on and off and swaps the matching UI.
	/// </summary>
	void FixedUpdate()
	{
		if(!finishedLevelLoad || GameController.replayID != null)
			return;
		
		if(GameController.RoundOn)
		{
			// Handle speed and brake
			if(Input.GetKey("s")) 
			{
				// Holding "s" brakes only while reserve remains; with an empty reserve, or with
				// "s" not held, archiBall.updateSpeed is set back to true.
				if (nBrake > 0)
                {
					ApplyBrakes();       
				}
				else if(!archiBall.updateSpeed)
					archiBall.updateSpeed = true;
			}
			else if(Input.GetKeyUp("s"))
			{
				archiBall.updateSpeed = true;
			}
			else {
				if(!archiBall.updateSpeed)
					archiBall.updateSpeed = true;
			}
            
			if ( Input.GetButtonDown("Gamepad_Button_Back_P1") ) {
				PlayerController.ToggleInvertY();
			}
        
			// Trigger braking is checked separately from "s" and from the reserve, so holding both
			// brakes twice in the same step.
			if (PlayerController.TriggerAxis_P1 != 0) ApplyBrakes();
		}
		else if(!GameController.RoundStarted && !archiOrbit.DisableAfterInit)
		{
			if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				if(!archiOrbit.enabled)
				{
					archiOrbit.enabled = true;
					BeginScreen.me.goButton.SetActive(false);
					snakeBeginScreen.shiftDisplay.SetActive(false);
					snakeBeginScreen.centerDot.SetActive(true);
				}
			}
			if(!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
			{
				if(archiOrbit.enabled)
				{
					archiOrbit.enabled = false;
					BeginScreen.me.goButton.SetActive(true);
					snakeBeginScreen.centerDot.SetActive(false);
					if(!VRController.VRMode)
						snakeBeginScreen.shiftDisplay.SetActive(true);
				}
			}
        }
		else if(GameController.RoundOver)
		{
			if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				if(!archiOrbit.enabled)
				{
					if(VRController.VRMode)
						HUDScreen.me.gameObject.SetActive(false);
					archiOrbit.enabled = true;
				}
			}
			if(!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
			{
				if(archiOrbit.enabled)
				{
					if(VRController.VRMode)
						HUDScreen.me.gameObject.SetActive(true);
					archiOrbit.enabled = false;
				}
			}
		}
		
	}
	
	/// <summary>
	/// Sets both the next and the current level, so the choice holds whether it is read before or
	/// after Awake copies next into current.
	/// </summary>
	public static void SetNextLevelToLoad(SnakeLevelData levelData)
	{
		nextLevelToLoad = curLevelName = levelData.levelName;
		nextLevelToLoadData = curLevelData = levelData;
	}
    
    
	public override void LevelLoad()
	{
		StartCoroutine(LoadLevel());
	}
	
	/// <summary>
	/// Skipped during replays. For the architect it stops the ball, disables its pickup and coin
	/// spawners, and moves worldCenter onto the ball so the orbit camera pivots there.
	/// </summary>
	protected override void OnSetupScene()
	{
		if(GameController.replayID == null)
		{
			if(GameController.me.reverseCamButton)
				GameController.me.reverseCamButton.ReverseCameras();
			else
				Debug.LogWarning("Again, no reverseCamButton? Again, could be cam trouble.");
			GameController.me.frontCamera.depth = -1;
			if(GameController.MyPlayer.IsArchitect)
			{
				archiBall = GameController.MyPlayer.archiBall;
				archiBall.archiGameplay.pickupSpawner.enabled = false;
				archiBall.archiGameplay.coinSpawner.enabled = false;
				// The ball waits at zero speed until OnRoundStart moves this mode's speed into
				// targetSpeed.
				archiBall.speed = archiBall.targetSpeed = 0;
	            ((SphereCollider)GameController.TheArchitect.archiDummy.terrainCollider).radius = archiTerrainColliderRadius;
				worldCenter.position = archiBall.transform.position;
			}
			HUDScreen.me.positionBar.gameObject.SetActive(false);
			PlayerController.twistDamping = this.twistDampingOverride;
				
			// Marks the level traveled and selects it on the world map.
			curLevelData.traveled = true;
			WorldMap.SetSelectedLevel(curLevelData, null, true, true);
		}
	}
	
	/// <summary>
	/// Loads the level scene additively and waits for it. Setting finishedLevelLoad releases
	/// Update, FixedUpdate and a deferred OnBeginScreenInit. Music: a level without a loop track
	/// gets the looping default track, one with an intro plays the intro first, and otherwise the
	/// level's own loop plays.
	/// </summary>
	IEnumerator LoadLevel()
	{
		AsyncOperation loading = Application.LoadLevelAdditiveAsync(nextLevelToLoad);
		yield return loading;
		
		finishedLevelLoad = true;

		curLevel = SnakeLevel.curLevel;
		if(!curLevel.musicLoop)
		{
			music = AudioContainer.Runner6;
			music.loop = true;
		}
		else if(curLevel.musicIntro)
			music = curLevel.musicIntro;
		else
		{
			music = curLevel.musicLoop;
			music.loop = true;
		}
		music.Play();
		playerTubes = new Dictionary<SnakeKnot, PlayerTubeData>();
		
		// Only the local architect gets the orbit camera and an unbounded paver with no start
		// piece or dummy; the orbit starts at the level's configured distance and angles.
		if(GameController.replayID == null && GameController.MyPlayer.IsArchitect)
		{
			Transform archiRoot = archiBall.transform.parent.parent;
			archiOrbit = MouseOrbit.Setup(worldCenter, archiRoot.gameObject, false);
			archiOrbit.distance = curLevel.mouseOrbitDistance;
			archiOrbit.canChangeDistance = false;
			archiOrbit.x = curLevel.mouseOrbitStartingPosition.x;
			archiOrbit.y = curLevel.mouseOrbitStartingPosition.y;
			archiOrbit.DisableAfterInit = true;
			GameController.MainPaver.trackScale = trackScale;
			GameController.MainPaver.maxLength = float.PositiveInfinity;
			GameController.MainPaver.startType = Paver.START.NONE;
			GameController.MainPaver.createDummy = false;
		}
		else {
			// Replays and non-architects take this branch, which instantiates firstLevel and
			// re-reads SnakeLevel.curLevel.
			GameObject.Instantiate(firstLevel);
			curLevel = SnakeLevel.curLevel;
			maxLength = Mathf.Infinity;
			startType = Paver.START.NONE;
		}
		Utility.ClearAllPools();
	}
    
	/// <summary>
	/// Polls each frame until LoadLevel finishes, then runs the begin-screen setup that had to
	/// wait.
	/// </summary>
	IEnumerator DelayBeginScreenInitForLevelLoad()
	{
		while(!finishedLevelLoad)
			yield return null;
		OnBeginScreenInit();
	}

	/// <summary>
	/// If the level is not loaded yet, it defers itself through the coroutine above, because it
	/// reads curLevel.
	/// </summary>
	protected override void OnBeginScreenInit()
	{
		if(!finishedLevelLoad)
		{
			StartCoroutine(DelayBeginScreenInitForLevelLoad());
			return;
		}
		
		base.OnBeginScreenInit();
		if(!VRController.VRMode)
			Screen.showCursor = true;
		snakeBeginScreen = BeginScreen.me.snakeBeginScreen;
		// Returning here leaves curveToLevelRow unassigned, which Update's null check allows for.
		if(curLevel.hideInstructions)
			return;
		snakeBeginScreen.snakeInstructions.SetActive(true);
		Positionable shiftPos = snakeBeginScreen.shiftDisplay.GetComponent<Positionable>();
		if(shiftPos)
			shiftPos.Position(shiftPos.lastCam);
		if(curLevel.isLastLevel)
			snakeBeginScreen.knotsDisplay.SetActive(false);
		else
		{
			shiftPos = snakeBeginScreen.knotsDisplay.GetComponent<Positionable>();
			if(shiftPos)
				shiftPos.Position(shiftPos.lastCam);
		}
		curveToLevelRow = new Dictionary<CurveObject, SnakeLevelDisplayRow>();
		// One row per knot: the first reuses the template row and each later one is a clone raised
		// by nextLevelRowOffset * i, so with offset 0.5 the third row sits 1 unit above the
		// template. nextLevelPerKnot is indexed in step with knots, so it needs at least as many
		// entries.
		if(curLevel.knots.Length != 0 && !curLevel.isLastLevel)
		{
			for(int i = 0; i < curLevel.knots.Length; i++)
			{
				SnakeKnot knot = curLevel.knots[i];
				SnakeLevelDisplayRow levelRow;
				if(i == 0)
					levelRow = snakeBeginScreen.levelRow;
				else
				{
					levelRow = ((GameObject)
						Instantiate(snakeBeginScreen.levelRow.gameObject)).GetComponent<SnakeLevelDisplayRow>();
					levelRow.transform.parent = snakeBeginScreen.levelRow.transform.parent;
					levelRow.transform.position = snakeBeginScreen.levelRow.transform.position // Base
						+ Vector3.up * snakeBeginScreen.nextLevelRowOffset * i; //Next level row
				}
				levelRow.knotCurve = knot.knotCurve;
				if(knot.knotCurve != null)
					curveToLevelRow[knot.knotCurve] = levelRow;
				SnakeLevelData nextLevelData = curLevelData.nextLevelPerKnot[i];
				levelRow.GetComponent<TextMesh>().text = nextLevelData.levelName;
				// Difficulties outside these three cases keep the template's bullet material.
				switch(nextLevelData.difficulty)
				{
				case SnakeLevelData.LevelDifficulty.EASY:
					levelRow.bulletpointRenderer.material = snakeBeginScreen.bulletEasyMat;
					break;
				case SnakeLevelData.LevelDifficulty.MEDIUM:
					levelRow.bulletpointRenderer.material = snakeBeginScreen.bulletMediumMat;
					break;
				case SnakeLevelData.LevelDifficulty.HARD:
					levelRow.bulletpointRenderer.material = snakeBeginScreen.bulletHardMat;
					break;
				}
			}
		}
		else
		{
			snakeBeginScreen.knotsDisplay.SetActive(false);
		}
		
	}
	
	/// <summary>
	/// Turns off the orbit camera and hides the cursor every time it is called, but the rest runs
	/// only once because of the hasSetup guard.
	/// </summary>
	protected override void OnRoundStart()
	{
		archiOrbit.enabled = false;
		Screen.showCursor = false;
		if(hasSetup)
		{
			Debug.LogWarning("Already set up once.. this shouldn't be happening. This solution is a band-aid. Fix me.");
			return;
		}
		// The steering chain is activated only when the head bridge's own axis is wired to a
		// device.
		if(steeringBridge != null
			&& steeringBridge.axis != null && steeringBridge.axis.axis != null)
			steeringBridge.active = true;
		hasSetup = true;
		GameController.MainPaver.Reset(true); // the trail from the start line, not the orbit's moves to it
		// Moves the configured speed into the ball's target and zeroes this field, so a second
		// setup would not reapply it.
		archiBall.targetSpeed = speed;
		speed = 0;
		if(GameController.OnMobile)
			PlayerController.me.scheme = ControlScheme.TOUCHSTICK;
        ((SphereCollider)ArchitectGameplay.me.collider).center = archiColliderOffset;
        ((SphereCollider)ArchitectGameplay.me.collider).radius = archiColliderRadius;
		PlayerController.twist = archiBall.transform.parent.rotation;
		
		HUDScreen.SetRearViewActive(true);
		GameController.me.reverseCamera.transform.parent = GameController.me.frontCamera.transform.parent;
	}
	
	// Deal with things that the architect collides with.
	protected override void OnArchitectTriggerEnter(object sender, GameobjectTriggerEventArgs args)
	{
		// A pickup with a Powerup component is a powerup and any other pickup is an apple. A
		// floater spends a shield if one is left and otherwise ends the round as
		// Conclusion.Crashed.
		GameObject coll = args.gameObject;
		
		if(coll.layer == LayerNames.PICKUP_LAYER_NUM)
		{
			Powerup p = coll.GetComponent<Powerup>();
			if(p != null)
			{
				CollectPowerup(coll);
			}
			else
			{
				CollectApple(coll);
			}
		}
		else if(coll.layer == LayerNames.FLOATER_LAYER_NUM) // Did the player hit a floater?
		{
			if(nShields == 0)
			{
				gameEndingObstacle = coll.transform;
				EndRound(Conclusion.Crashed);
			}
			else
			{
				UseShieldOn(coll.transform);
			}
		}
	}
	
	/// <summary>
	/// Expects a tube to exist for node.knot; CollectApple creates it for node 0 before calling
	/// this. Later nodes re-fade the tube from zero as a visual pulse, and every hit refreshes the
	/// tube's last-hit time.
	/// </summary>
	static public void OnActiveKnotNodeInstHit(KnotNodeInst node)
	{
		if(node.num != 0)
		{
			FadeCurveIn(playerTubes[node.knot].curve, true);
		}
		playerTubes[node.knot].OnHitNode();
	}
	
	/// <summary>
	/// In VR the snake GUI is hidden each update. For the architect, terrain met by the camera's
	/// forward ray within terrainRaycastDistance counts as a collision: it spends a shield or ends
	/// the round as crashed.
	/// </summary>
	protected override void OnArchitectUpdate(object sender)
	{
        if(VRController.VRMode) {
            HUDScreen.me.snakeVars.snakeGUI.SetActive(false);
        }
        
		if(GameController.MyPlayer.IsArchitect && archiBall)
		{
			if(Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, terrainRaycastDistance))
			{
				if(hit.collider.gameObject.layer == LayerNames.TERRAIN_LAYER_NUM)
				{
					if(nShields == 0)
					{
						gameEndingObstacle = hit.collider.transform;
						EndRound(Conclusion.Crashed);
					}
					else
					{
						UseShieldOn(hit.transform);
					}
				}
			}
		}
	}

	/// <summary>
	/// Only counts during a round and only for the architect. The sound pitch uses the count before
	/// the increment, so the 10th apple plays at 1 + 9 * 0.03 = 1.27.
	/// </summary>
	void CollectApple(GameObject pickupCollected)
	{
		if(!GameController.RoundOn)
			return;
		if(GameController.MyPlayer.IsArchitect)
		{
			AudioContainer.GetBarrelSound.pitch = 1.0f + pickupsGot * barrelPitchIncrease;
			AudioContainer.GetBarrelSound.Play();
			pickupsGot++;
			SnakeKnotNodeGroup node = pickupCollected.GetComponent<SnakeKnotNodeGroup>();
			if(node)
			{
				if(SnakeLevel.appleToKnotLights.ContainsKey(node))
				{
					SnakeLevel.appleToKnotLights[node].SetCollected();
				}
				
				// One node group can belong to several knots, and each of them counts the apple.
				// Only when this knot's node is the active one does the search move on to the next
				// instance that has a group.
				foreach(KeyValuePair<SnakeKnot, KnotNodeInst> knotEntry in node.knotNodes)
				{
					KnotNodeInst knotNode = knotEntry.Value;
					SnakeKnot curSnakeKnot = knotEntry.Key;
					curSnakeKnot.nApplesCollected++;
					if(knotNode.active)
					{
						bool anyNodesAwayCollected = false;
						// The first later instance with a node group becomes the active node, and
						// the pointer (or the VR cockpit pointer) retargets to it.
						for(int i = knotNode.num + 1; i < curSnakeKnot.appleOrderNodeInstances.Count; i++)
						{
							if(curSnakeKnot.appleOrderNodeInstances[i].knotNodeGroup != null)
							{
								var nextNode = curSnakeKnot.appleOrderNodeInstances[i];
								anyNodesAwayCollected = true;
								nextNode.active = true;
								var nodeGroup = nextNode.knotNodeGroup;
								curSnakeKnot.activeNode = nodeGroup;
								nodeGroup.knotLights.SetReady();
								if(!VRController.VRMode) {
									me.ptr.target = nodeGroup.gameObject.GetComponentInChildren<Renderer>();
								}
								else
								{
									VRCockpitGUI.PointerTarget = nodeGroup.transform;
								}
								break;
							}
						}
						// If no later node exists, the knot is finished: it has no active node and
						// its level is queued for unlock.
						if(!anyNodesAwayCollected)
						{
							curSnakeKnot.activeNode = null;
							UnlockLevel(curSnakeKnot.levelToLoadData);
						}
						// The tube must be created before OnActiveKnotNodeInstHit, which looks it
						// up in playerTubes.
						if(knotNode.num == 0)
						{
							CreatePlayerTube(curSnakeKnot);
						}
						
						OnActiveKnotNodeInstHit(knotNode);
					}
				}
			}
			
			// Target speed compounds per apple: 60, then 72, then 86.4 with the 1.2 multiplier.
			archiBall.targetSpeed *= pickupSpeedMultiplier;
			
			FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.GOOD);
			
			if(OnCollectedBarrel != null)
				OnCollectedBarrel();
            
			if( score > highScore )
			{
				highScore = score;
			}
			
			if( pickupsGot > highPickupsScore )
			{
				highPickupsScore = pickupsGot;
			}
			
			Destroy(pickupCollected);
			if(VRController.VRMode)
			{
				VRCockpitGUI.SetPickupsCollectedDisplay(pickupsGot);
			}
			DataManager.me.LogEvent("Barrel Got!");
			// The default next level unlocks once at least half the apples are taken (5 of 10),
			// but only while no other level has been queued as next and this is not the last
			// level.
			if(nextLevelToLoad == curLevelName && pickupsGot >= curLevel.nApplesTotal / 2
				&& !curLevel.isLastLevel)
				UnlockLevel(curLevelData.defaultNextLevel);
		}
	}
    
	/// <summary>
	/// The VR shield display is updated after DoPower, so it shows the count including a shield
	/// just granted.
	/// </summary>
	void CollectPowerup(GameObject collected) {
		FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.POWERUP);
		
		collected.GetComponent<Powerup>().DoPower();
		if(collected.GetComponent<Powerup>().GetType() == typeof(ShieldPowerup) && VRController.VRMode)
		{
			VRCockpitGUI.SetShieldsCollectedDisplay(nShields);
		}
		DataManager.me.LogEvent("Got powerup " + collected.name);
		Destroy(collected);
	}
	
	/// <summary>
	/// Spawns a destroyed-obstacle effect at the obstacle under the hidden event container, so it
	/// shows at round end, points it at the main camera, destroys the obstacle and spends one
	/// shield.
	/// </summary>
	void UseShieldOn(Transform collided) {
        // Destroy whatever's in front of you.
		Transform destroyedEvent = (Instantiate(blockDestroyedEventPrefab, collided.transform.position, Quaternion.identity)as GameObject).transform;
		destroyedEvent.parent = eventObjectContainer;
		LookAtConstraint lac = destroyedEvent.GetComponent<LookAtConstraint>();
		if(lac)
			lac.targetCam = Camera.main;
		
		DataManager.me.LogEvent("Shielded! Destroyed a thing called " + collided.gameObject.name);
		Destroy(collided.gameObject);
		
		// Add some cool lighting effects.
		collided.parent = eventObjectContainer;
		FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.SHIELD);
		nShields--;
	}

	/// <summary>
	/// Each call removes brakeDec from the reserve, floored at 0. It lowers speed by brakingPower *
	/// 2 times the input strength, where "s" counts as full strength and otherwise the trigger
	/// value is used; with "s" and 0.01 that is 0.02 per step.
	/// </summary>
	void ApplyBrakes() {
		nBrake = Mathf.Clamp(nBrake - brakeDec, 0, nBrake - brakeDec);
		archiBall.speed = Mathf.Clamp(archiBall.speed, 0, archiBall.speed - brakingPower * (Input.GetKey("s") ? 1f : PlayerController.TriggerAxis_P1) * 2f);
	}
	
	/// <summary>
	/// Runs only while the round is on. It hides the tubes, shows the post-game GUI, computes the
	/// score, decides the next level, saves high scores and reports the session.
	/// </summary>
	public void EndRound(Conclusion ending)
	{
		if(GameController.RoundOn)
		{
			GameController.CurrentRound.RoundOver = true;
			HUDScreen.SetRearViewActive(false);
			archiBall.enabled = false;
			foreach(KeyValuePair<SnakeKnot, PlayerTubeData> kvp in playerTubes)
			{
				if(!kvp.Value.active)
					continue;
				CurveObject curve = kvp.Value.curve;
				curve.renderer.enabled = false;
			}
			
			if(VRController.VRMode)
			{
				HUDScreen.me.snakeVars.snakeGUI.SetActive(true);
				VRController.me.fakeCursor.SetActive(true);
				archiOrbit = MouseOrbit.Setup(worldCenter, null, true);
			}
			else
			{
				MouseOrbit.Setup(worldCenter, null, false);
				Screen.showCursor = true;
			}
			this.conclusion = ending;
			eventObjectContainer.gameObject.SetActive(true);
			FlashPlane.me.gameObject.SetActive(false);
			
			HUDScreen.me.snakeVars.postGameGUI.SetActive(true);
			Positionable scorebar = HUDScreen.me.snakeVars.postGameGUI.GetComponent<Positionable>();
			if(scorebar != null)
			{
				if(scorebar.lastCam != null)
					scorebar.Position(scorebar.lastCam);
				else
				{
					Debug.LogError("No lastCamera on postGameGUI");
				}
			}
			else
			{
				Debug.LogError("No Positionable on Snake postGameGUI");
			}
			HUDScreen.me.snakeVars.shareButtons.SetActive(true);
			Positionable sharebuttons = HUDScreen.me.snakeVars.shareButtons.GetComponent<Positionable>();
			if(sharebuttons != null)
			{
				if(sharebuttons.lastCam != null)
					sharebuttons.Position(sharebuttons.lastCam);
				else
				{
					Debug.LogError("No lastCamera on ShareButtons");
				}
			}
			else
			{
				Debug.LogError("No Positionable on Snake ShareButtons");
			}
			HUDScreen.me.snakeVars.ratchetedEmulatedJoystick.SetActive(false);
			if(GameController.MainPaver)
			{
				// The base score is the paver's total distance traveled; without a paver, score
				// keeps its previous value.
				score = GameController.MainPaver.totalDistanceTraveled;
			}
			switch(conclusion)
			{
			case Conclusion.Success:
				//Final score calculation
				score *= scoreSuccessMult;
				
				// Success applies every queued unlock, and nextLevelToLoad ends up as the last one
				// queued.
				foreach(var nextData in levelsToUnlock)
				{
					nextLevelToLoad = nextData.levelName;
					nextLevelToLoadData = nextData;
					nextData.unlocked = true;
					DataManager.me.LogEvent("Unlocked level " + nextData.levelName);
				}
				// Finishing the last level wraps back to the first level, with the dialog chosen
				// by the finished level's difficulty.
				if(curLevel.isLastLevel)
				{
					nextLevelToLoad = firstLevelName;
					nextLevelToLoadData = firstLevelData;
					if(curLevelData.difficulty == SnakeLevelData.LevelDifficulty.HARD)
						DialogOverlayScreen.ShowDialog(DialogMessages.finishedHard);
					else
						DialogOverlayScreen.ShowDialog(DialogMessages.finishedEasy);
				}
				else
				{
					HUDScreen.me.snakeVars.continueButton.SetActive(true);
					HUDScreen.me.snakeVars.continueButton.tag = LayerNames.UNTAGGED;
					if(scorebar != null)
					{
						if(scorebar.lastCam != null)
							scorebar.Position(scorebar.lastCam);
						else
						{
							Debug.LogError("No lastCamera on postGameGUI");
						}
					}
					else
					{
						Debug.LogError("No Positionable on Snake postGameGUI");
					}
				}
				
				// The apple high score is stored only on success, and only when it beats the
				// controller's record.
				if(pickupsGot > GameController.applesCollectedHighScore)
				{
					GameController.applesCollectedHighScore = pickupsGot;
					PlayerPrefs.SetInt(PlayerPrefsKeys.highPickupsScore, pickupsGot);
					PlayerPrefs.Save();
				}
				
				DataManager.me.LogEvent("Successfully finished level " + curLevelName);
				break;
			case Conclusion.Crashed:
				//Final score calculation
				score *= scoreCrashedMult;
                AudioContainer.HitObstacleAndLoseSound.Play();
				// A crash queues the same level again.
				ResetNextLevelToCurrent();
				
				DataManager.me.LogEvent("Crashed in level " + curLevelName);
				break;
			// TimeUp and GiveUp only scale the score and leave the queued next level unchanged.
			case Conclusion.TimeUp:
				//Final score calculation
				score *= scoreTimeUpMult;
				break;
			case Conclusion.GiveUp:
				//Final score calculation
				score *= scoreGiveUpMult;
				break;				
			}
			if(score > highScore)
				highScore = score;
			AudioContainer.FadeSound(music, true, 0.05f);
			donePlayingIntroMusic = true;
			// The win or lose theme starts half a second later, while the level music fades out.
			Utility.DelayFunction(0.5f, delegate() {
				if(conclusion == Conclusion.Success)
					AudioContainer.WinTheme.Play();
				else
					AudioContainer.LoseTheme.Play();
			});
			// In VR the ball is recentered and the orbit camera pulls back with a zoomable
			// distance and halved rotation speeds.
			if(VRController.VRMode)
			{
				VRController.me.fakeCursor.SetActive(true);
				archiOrbit.enabled = true;
				archiBall.transform.localPosition = Vector3.zero;
				archiBall.transform.localRotation = Quaternion.identity;
				archiOrbit.canChangeDistance = true;
				archiOrbit.distance = 342;
				archiOrbit.ySpeed *= 0.5f;
				archiOrbit.zSpeed *= 0.5f;
				GameController.MainPaver.enabled = false;
			}
			PlayerPrefs.SetFloat(PlayerPrefsKeys.highScore, highScore);
			PlayerPrefs.SetInt(PlayerPrefsKeys.highPickupsScore, highPickupsScore);
			PlayerPrefs.Save();
			// Reports the final score, pickup count and round time to the data manager.
			DataManager.me.EndGameSession(JSONObject.Create(delegate(JSONObject highScoreData) {
				highScoreData.AddField("score", score);
				highScoreData.AddField("pickupsScore", pickupsGot);
				highScoreData.AddField("roundTime", GameController.CurrentRound.RoundTime);
			}));
		}
	}
	
	/// <summary>
	/// Hides the GUI, waits for the end of the frame, saves a timestamped PNG under persistent
	/// data, then restores the GUI. With a data manager present, it then posts the file to the
	/// suite's screenshot controller and calls OnComplete once the request finishes.
	/// </summary>
	public IEnumerator TakeScreenShot(Utility.EmptyVoid OnComplete = null)
	{
		string shotsDirectory = Application.persistentDataPath + "/Screenshots";
		if(!Directory.Exists(shotsDirectory))
		{
			Directory.CreateDirectory(shotsDirectory);
		}
		
		var shotPath = string.Format("{0}/shot-{1}.png", shotsDirectory, System.DateTime.Now.ToString("ddMMyyhhmmss"));
		GUIController.me.gameObject.SetActive(false);
		yield return new WaitForEndOfFrame();
		Application.CaptureScreenshot(shotPath);
		GUIController.me.gameObject.SetActive(true);

		Positionable pos = HUDScreen.me.snakeVars.postGameGUI.GetComponent<Positionable>();
		if(pos != null)
		{
			if(pos.lastCam != null)
				pos.Position(pos.lastCam);
			else
			{
				Debug.LogError("No lastCamera on postGameGUI");
			}
		}
		else
		{
			Debug.LogError("No Positionable on Snake postGameGUI");
		}
		
		if(!DataManager.me)
			yield break;
		
		// Gives the captured file time to be written before it is read back.
		yield return new WaitForSeconds(1);
		
		WWWForm upload = new WWWForm();
		upload.AddField("action", "replay");
		upload.AddField("index", DataManager.me.ESIndex);
		upload.AddField("no_redirect", 1);
		try
		{
			// The upload field is named after the held game session, or "tmp" when none is held.
			string name = DataManager.me.gameSessionHold;
			if(string.IsNullOrEmpty(name))
				name = "tmp";
			upload.AddBinaryData(name, System.IO.File.ReadAllBytes(shotPath));
		}
		catch(System.IO.IOException e)
		{
			Debug.Log(e.Message);
		}
		
		HTTP.Request r = new HTTP.Request(DataManager.me.SuiteURL + "/controllers/screenshot.php", upload);
		r.Send();
	 	while(!r.isDone)
			yield return null;
		// Any non-empty response body is logged as a possible upload problem.
		if(!string.IsNullOrEmpty(r.response.Text))
			Debug.LogWarning("Possible issue with upload: " + r.response.Text);
		if(OnComplete != null)
			OnComplete();
	}
	
	/// <summary>
	/// Queues a level for unlock once. Null data or a null name is logged and not queued, yet the
	/// getaway orb is still activated and OnLevelUnlocked still fires for it on the first such
	/// call.
	/// </summary>
	public static void UnlockLevel(SnakeLevelData levelData)
	{
		if(!me.levelsToUnlock.Contains(levelData))
		{
			if(levelData != null)
			{
				if(levelData.levelName != null)
				{
					me.levelsToUnlock.Add(levelData);
				}
				else
					Debug.LogError("levelData.levelToLoad null in UnlockLevel!");
			}
			else
				Debug.LogError("levelData null in UnlockLevel!");
			SnakeLevel.ActivateGetawayOrb();
			if(OnLevelUnlocked != null)
				OnLevelUnlocked();
		}
	}
	
	/// <summary>
	/// Queues the current level again before resetting.
	/// </summary>
	public static void RetryLevel()
	{
		DataManager.me.LogEvent("Retrying level " + curLevelName);
		ResetNextLevelToCurrent();
		GameController.RPC_Reset(true);
	}
	
	/// <summary>
	/// Queues the current level, marks the replay as entered from the round end, forces a data
	/// sync, then resets.
	/// </summary>
	public static void ViewReplay() {
		DataManager.me.LogEvent("Viewing replay from post-level for " + curLevelName);
		ResetNextLevelToCurrent();
		PlayRecordingScreen.ingress = PlayRecordingScreen.REPLAYINGRESS.ENDROUND;
		DataManager.me.ForceSync();
		GameController.RPC_Reset(true);
	}
	
	/// <summary>
	/// Relies on EndRound having already set nextLevelToLoad.
	/// </summary>
	public static void ContinueToNextLevel()
	{
		DataManager.me.LogEvent(string.Format("Continuing from {0} to {1}.", curLevelName, nextLevelToLoad));
		GameController.RPC_Reset(true);
	}
	
	public static void ResetNextLevelToCurrent()
	{
		nextLevelToLoad = curLevelName;
		nextLevelToLoadData = curLevelData;
	}
	
	/// <summary>
	/// Only sets the target; Update performs the fade. fromZero makes the fade start from fully
	/// transparent.
	/// </summary>
	public static void FadeCurveIn(CurveObject curve, bool fromZero = false)
	{
		if(fromZero)
		{
			Utility.SetAlpha(curve.renderer.material, 0);
		}
		knotCurveMatFadeTargets[curve] = 1;
	}
	
	/// <summary>
	/// Only sets the target; Update performs the fade. fromOne makes the fade start from fully
	/// opaque.
	/// </summary>
	public static void FadeCurveOut(CurveObject curve, bool fromOne = false)
	{
		if(fromOne)
		{
			Utility.SetAlpha(curve.renderer.material, 1);
		}
		knotCurveMatFadeTargets[curve] = 0;
	}
	
	/// <summary>
	/// Builds a capped, UV-animated tube with 4 * numBarrelsToTube + 1 control points (13 for 3
	/// barrels) and fades it in from transparent. A CurvePathing component makes it follow the main
	/// camera. Dictionary.Add throws if this knot already has a tube.
	/// </summary>
	public static void CreatePlayerTube(SnakeKnot knot)
	{
		CurveObject curve = CurveObject.CreateCurve();
		for(int i = 0; i < 4 * me.playerTubeVars.numBarrelsToTube + 1; i++)
			curve.AddControlPoint(false);
		curve.meshDisplay = true;
		curve.tube = true;
		curve.cap = true;
		curve.innerRadius = me.playerTubeVars.innerRadius;
		curve.radius = me.playerTubeVars.radius;
		curve.widthDivisions = me.knotCurveVars.widthDivisions;
		curve.subdivisions = me.knotCurveVars.subdivisions;
		curve.vRepeat = me.knotCurveVars.vRepeat;
		curve.twist = me.knotCurveVars.twist;
		curve.gameObject.AddComponent<AnimateUVs>().speed = me.playerTubeVars.animateUVSpeed;
		curve.updateCurve = true;
		curve.UpdateCurve();
		
		// On the last level the tube takes the current level's difficulty; elsewhere it takes the
		// difficulty of the level this knot unlocks.
		switch(me.curLevel.isLastLevel ? curLevelData.difficulty : knot.levelToLoadData.difficulty)
		{
		case SnakeLevelData.LevelDifficulty.EASY:
			curve.renderer.material = me.knotCurveMatEasy;
			break;
		case SnakeLevelData.LevelDifficulty.MEDIUM:
			curve.renderer.material = me.knotCurveMatMedium;
			break;
		case SnakeLevelData.LevelDifficulty.HARD:
			curve.renderer.material = me.knotCurveMatHard;
			break;
		}
		FadeCurveIn(curve, true);
		
		CurvePathing pather = curve.gameObject.AddComponent<CurvePathing>();
		pather.player = Camera.main.transform;
		pather.playerForwardDistance = me.playerTubeVars.playerForwardDist;
		pather.targetForwardDistance = me.playerTubeVars.nodeForwardDist;
		pather.pathCurve = curve;
		playerTubes.Add(knot, new PlayerTubeData(curve) { path = pather });
	}
	
	/// <summary>
	/// Applies PlayerController.mouseSensitivity to both mouse axes; safe to call before Start,
	/// when it simply does nothing.
	/// </summary>
	public static void UpdateMouseSensitivity()
	{
		if (mouseBridge == null)
			return;
		mouseBridge.axis.sensitivity = new Vector2(
			PlayerController.mouseSensitivity,
			PlayerController.mouseSensitivity
		);
	}
	
	bool showCheats;
	bool cheatComboDown;
	void OnGUI()
	{
		if(Input.GetKey(KeyCode.T) && Input.GetKey(KeyCode.U) && Input.GetKey(KeyCode.I))
		{
			if(!cheatComboDown)
			{
				cheatComboDown = true;
				showCheats = !showCheats;
			}
		}
		else if(Input.GetKeyUp(KeyCode.T))
		{
			cheatComboDown = false;
		}
		if(showCheats)
		{
			GUILayout.BeginHorizontal();
			{
				GUILayout.Space(50);
				GUILayout.BeginVertical();
				{
					GUILayout.Label("Unlock levels:");
					if(curLevelData.defaultNextLevel != null && GUILayout.Button("Unlock default level: " + curLevelData.defaultNextLevel.levelName)) // none past the last level
					{
						UnlockLevel(curLevelData.defaultNextLevel);
					}
					foreach(SnakeLevelData nextData in curLevelData.nextLevelPerKnot)
					{
						if(GUILayout.Button("Unlock knot level " + nextData.levelName))
						{
							UnlockLevel(nextData);
						}
					}
					GUILayout.Space(5);
					if(GUILayout.Button("Unlock selected level"))
					{
						UnlockLevel(WorldMap.selectedLevel);
					}
				}
				GUILayout.EndVertical();
				GUILayout.Space(10);
				GUILayout.BeginVertical();
				{
					GUILayout.Label("Speed:");
					if(GUILayout.Button("+10 speed"))
					{
						archiBall.targetSpeed += 10;
					}
					if(GUILayout.Button("-10 speed"))
					{
						archiBall.targetSpeed -= 10;
					}
				}
				GUILayout.EndVertical();
			}
			GUILayout.EndHorizontal();
		}
	}
}
