/*
 * Turns player input into rotation for the TBController it extends, choosing the method per scheme
 * in FixedUpdate. Mouse and keyboard add Euler steps to rotation, gamepad and touch accumulate
 * into the static twist, and BOUNDSFLIP spins about up. AIDRIVEN and NETWORK leave rotation to
 * other code, and any other scheme follows rotationOverride or the device's tilt and compass.
 * Static properties wrap named axes and buttons so that menus and the orbit camera can read
 * gamepad and keyboard alike. FlipArchitect saves the scheme and FinishArchiFlip restores it, for
 * the architect only, and invert-Y is persisted through PlayerPrefs.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlayerController : TBController {
	
	// dealing with synonymous multiplatform inputs
	public const string Gamepad_Button_A_P1 			= "Gamepad_Button_A_P1";
	public const string Gamepad_Button_B_P1 			= "Gamepad_Button_B_P1";
	public const string Gamepad_Button_X_P1 			= "Gamepad_Button_X_P1";
	public const string Gamepad_Button_Y_P1 			= "Gamepad_Button_Y_P1";
	public const string Gamepad_Button_Back_P1 			= "Gamepad_Button_Back_P1";
	public const string Gamepad_Button_Start_P1 		= "Gamepad_Button_Start_P1";
	public const string Gamepad_L_Bumper_P1 			= "Gamepad_L_Bumper_P1";
	public const string Gamepad_R_Bumper_P1 			= "Gamepad_R_Bumper_P1";
	public const string Gamepad_L_Stick_ClickIn_P1 		= "Gamepad_L_Stick_ClickIn_P1";
	public const string Gamepad_R_Stick_ClickIn_P1 		= "Gamepad_R_Stick_ClickIn_P1";
	
	// Win Axes
	public static bool AnyProceedInputDown
	{
		get{
			// All of these are Down variants, so this is true only on the frame a key or button is
			// pressed.
			return	Input.GetButtonDown(Gamepad_Button_Start_P1) || 
					Input.GetButtonDown(Gamepad_Button_A_P1) ||
					Input.GetKeyDown(KeyCode.KeypadEnter) || 
					Input.GetKeyDown(KeyCode.Return) || 
					Input.GetKeyDown(KeyCode.Space);
		}
	}

	public static bool AnyCancelInputDown
	{
		get{
			return	Input.GetKeyDown(KeyCode.Escape) || 
					Input.GetButtonDown(Gamepad_Button_B_P1);
		}
	}
	
	public static float HorizontalAxis{
		get{
			return Input.GetAxis("Horizontal");
		}
	}
	
	public static float VerticalAxis{
		get{
			return Input.GetAxis("Vertical");
		}
	}
	
	public static float R_XAxis_P1{
		get{
			return Input.GetAxis("Gamepad_R_XAxis_P1");
		}
	}
	
	public static float R_YAxis_P1{
		get{
			return Input.GetAxis("Gamepad_R_YAxis_P1");
		}
	}
	
	public static float TriggerAxis_P1{
		get{
			return Input.GetAxis("Gamepad_Triggers_P1");
		}
	}
	
	public static float Gamepad_L_XAxis_P1{
		get{
			return Input.GetAxis("Gamepad_L_XAxis_P1");
		}
	}
	
	public static float Gamepad_L_YAxis_P1{
		get{
			return Input.GetAxis("Gamepad_L_YAxis_P1");
		}
	}
	
	public static float Gamepad_Dpad_XAxis_P1{
		get{
			return Input.GetAxis("Gamepad_Dpad_XAxis_P1");
		}
	}
	
	public static float Gamepad_Dpad_YAxis_P1{
		get{
			return Input.GetAxis("Gamepad_Dpad_YAxis_P1");
		}
	}
	
	
	
	public static PlayerController me;
	public ControlScheme scheme = ControlScheme.MOUSE;
	public float rotationDamping = .5f;
	/// <summary>
	/// In the tilt branch, a change between samples is applied only when it lies between
	/// lowerThreshold and this many degrees.
	/// </summary>
	public float angleThreshold = 26.96035f;
	public float lowerThreshold  =.1f;
	public float flatThreshold =.8f;
	public float rollPower = .7f;
	public float rollLerpTime = 1f;
	public float touchReleaseLerpTime = .5f;
	public float outOfBoundsTurnSpeed = 5f;
	Quaternion offset = Quaternion.AngleAxis(0, Vector3.forward);
	
	Vector3 keyLookSpeedV3 = Vector3.one * 10f;
	Vector3 geomagCurr = Vector3.right;
	Vector3 gravCurr;

	public bool tiltWarning = false;

	// Mouse mode
	public static float mouseSensitivity = 3f;
	
	// controller based movement
	public static float joystickSensitivity = .06f; // multiplier twist input
	/// <summary>
	/// This factor multiplies resting momentum every fixed step: 1.5 becomes 1.44 and then 1.38,
	/// shrinking as 0.96 to the power of n.
	/// </summary>
	public static float joystickDeceleration = .96f; // twist damping
	public static float joystickMaxTurningSpeed = 1.5f; 
	/// <summary>
	/// When the stick is pushed past ±0.3 against momentum above 0.3 the other way, that axis's
	/// momentum is zeroed instead of slowly reversing.
	/// </summary>
	public static float joystickReverseButter = .3f; 
	/// <summary>
	/// Static, so every instance accumulates into one shared twist.
	/// </summary>
	public static Quaternion twist = Quaternion.identity; // changed by input events and damped over time
	public static float twistDamping = .01f; // multiplier for touch screen input
	public static bool invertVerticalMovement = true;
	public static bool invertRoll = true;
	
	// options menu
	public static void ToggleInvertY(){
		
		
		SetInvertY(!invertVerticalMovement);
	}
	/// <summary>
	/// Writes the InvertY key as 1 or 0 and saves immediately, so the choice persists across
	/// sessions.
	/// </summary>
	public static void SetInvertY(bool value){
		
		invertVerticalMovement = value;
		PlayerPrefs.SetInt(PlayerPrefsKeys.invertY, invertVerticalMovement ?1:0);
		PlayerPrefs.Save();
	}
	public bool lastHoriz;
	Quaternion destRotation;
	Quaternion lastRotation;
	float angle;
	
	// controller based movement
	Vector2 touchBegin;
	Vector2 touchOffset;
	float lastTouchTime;
	public static Vector2 dampedMouseOffset;
	
	// archi ball video
	public static float archiRotationMax;
	
	float startRollPosi;
	float endRollPosi;
	float startRollNeg; 
	float endRollNeg;
	
	ControlScheme prevControlScheme;
	Vector3 inertialTurn;
	public Transform rotationOverride;
	
	void Awake(){
		me = this;
	}
	public static PlayerController Create(){
		return new GameObject(){name="Player Controller"}.AddComponent<PlayerController>();
	}
	
	public void FlipArchitect(){
	if(GameController.PlayerType == PLAYER_TYPE.ARCHITECT)
		if(scheme != ControlScheme.BOUNDSFLIP){
			prevControlScheme = scheme;
			scheme = ControlScheme.BOUNDSFLIP;
		}
	}
	
	public void FinishArchiFlip(){
		if(GameController.PlayerType == PLAYER_TYPE.ARCHITECT)
			scheme = prevControlScheme;
	}
	
	void FixedUpdate() {
		// While controls are off the whole switch is skipped, but the touch release decay below
		// still runs.
		if(isEnabled && !GameController.DisableControls){
			switch(scheme){
			case ControlScheme.NETWORK:
				break;
			case ControlScheme.MOUSE:
				
				if(!Input.GetKey(KeyCode.X)){//cheat for playing little silicon game
					if(isRunner){
						// Runners only roll, by raw mouse X times the sensitivity: a mouse X of 2
						// gives 6 degrees per fixed step.
						rotationSpeed = new Vector3(0f, 0f, Input.GetAxisRaw("Mouse X") *mouseSensitivity);
						rotation*= Quaternion.Euler(rotationSpeed);
					}
					else{
						if(Input.GetMouseButton(1) ) {//rightclick for mouselook
						}
						else {
							if (GameController.MyPlayer == null)
							{
								// This return also skips the touch decay at the end of
								// FixedUpdate.
								return;
							}
	                        else if (GameController.MyPlayer.IsArchitect)
	                        {
								// The mouse's move, eased by rotationDamping: the tunnel architect turns by it.
								mouseOffset = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * mouseSensitivity;
								dampedMouseOffset = Vector2.Lerp(dampedMouseOffset, mouseOffset, rotationDamping);
	                        }
						}

                        // For the architect, rotationSpeed is not set here, so whatever value it
                        // already holds is applied.
                        if (updateRotation)
						rotation*= Quaternion.Euler(rotationSpeed);
					}
				}

				break;
			case ControlScheme.CONTROLLER:
				if( GameController.RoundStarted && !GameController.GamePaused) {
					// Pitch comes from vertical, yaw from horizontal and roll from the right
					// stick. A full vertical input with invert on adds 0.06 per step and reaches
					// the 1.5 cap after 25 steps.
					inertialTurn+=  new Vector3( VerticalAxis * joystickSensitivity * (invertVerticalMovement ? 1 : -1), 
					                           HorizontalAxis * joystickSensitivity,
					                           R_XAxis_P1 * joystickSensitivity * (invertRoll ? -1 : 1));

					inertialTurn = new Vector3(Mathf.Clamp(inertialTurn.x, -joystickMaxTurningSpeed, joystickMaxTurningSpeed), 
					                           Mathf.Clamp(inertialTurn.y, -joystickMaxTurningSpeed, joystickMaxTurningSpeed), 
					                           Mathf.Clamp(inertialTurn.z, -joystickMaxTurningSpeed, joystickMaxTurningSpeed));




					// Pitch and yaw decay only when both left axes are exactly zero, while roll
					// decays on its own right stick.
					if( VerticalAxis == 0f && HorizontalAxis == 0f)
						inertialTurn = new Vector3( joystickDeceleration * inertialTurn.x, joystickDeceleration * inertialTurn.y, inertialTurn.z);
					if(R_XAxis_P1 == 0f)
						inertialTurn= new Vector3(inertialTurn.x, inertialTurn.y,  joystickDeceleration* inertialTurn.z);


					// The sign test flips with inversion because inversion flips which way
					// vertical input pushes x.
					if(invertVerticalMovement){
						if( (VerticalAxis >  joystickReverseButter && -joystickReverseButter> inertialTurn.x) ||
						   (VerticalAxis < -joystickReverseButter && joystickReverseButter < inertialTurn.x)){
							inertialTurn = new Vector3(0f, inertialTurn.y, inertialTurn.z);
						}
					}
					else{
						if( (VerticalAxis >  joystickReverseButter && joystickReverseButter< inertialTurn.x) ||
						   (VerticalAxis < -joystickReverseButter && -joystickReverseButter > inertialTurn.x))
							inertialTurn = new Vector3(0f, inertialTurn.y, inertialTurn.z);

					}

				// This check runs inside the round-started block; its indentation differs from the
				// code around it.
				if((HorizontalAxis < -joystickReverseButter && joystickReverseButter < inertialTurn.y) ||
				   (HorizontalAxis >  joystickReverseButter && -joystickReverseButter > inertialTurn.y))
				   inertialTurn = new Vector3(inertialTurn.x, 0f, inertialTurn.z);

					// inertialTurn is applied as a per-step increment, so twist keeps turning
					// while momentum remains.
					twist*= Quaternion.Euler(inertialTurn);
				}



				break;
				
			case ControlScheme.KEYBOARD:
				if(GameController.me && GameController.GracePeriodOver ) {
					if(isRunner){
						// A full horizontal axis rolls 10 degrees per fixed step.
						rotationSpeed = new Vector3(0f, 0f, Input.GetAxis("Horizontal") *keyLookSpeedV3.x);
						rotation*= Quaternion.Euler(rotationSpeed);
					}
					else{
						// For the architect, vertical drives pitch, horizontal drives yaw and
						// Twist drives roll, each at 10 degrees per step from keyLookSpeedV3.
						rotationSpeed = new Vector3(Input.GetAxis("Vertical") *keyLookSpeedV3.y, Input.GetAxis("Horizontal") *keyLookSpeedV3.x, Input.GetAxis("Twist") *keyLookSpeedV3.z);
						rotation*= Quaternion.Euler(rotationSpeed);
					}
				}
				break;
			case ControlScheme.BOUNDSFLIP:
				
				// for OOB, outofbounds,  and FinishArchiFlip

				// rotate about the up axis for a continuous, hard spin
				me.rotationSpeed = Vector3.up * outOfBoundsTurnSpeed; 
				
				// apply rotation
				rotation*= Quaternion.Euler(rotationSpeed);
				break;
			case ControlScheme.AIDRIVEN:
				
				// AI is in charge of setting rotationSpeed
				break;
			case ControlScheme.TOUCHSTICK:
				// if we have touches
				if (Input.touchCount > 0)
				{
					// determine if we just touched the screenx
					Touch touch = Input.touches[0];
					lastTouchTime = Time.time;
					
					switch (touch.phase)
					{
					// The offset is measured from where the finger went down. Stationary touches
					// hit default, so the last offset is kept.
					case TouchPhase.Began:
						touchBegin = touch.position;
						break;
					case TouchPhase.Moved: 
						// if we had touches and they have moved, get the stick offset scaled to the dimensions of the screen
						touchOffset = touch.position - touchBegin;
						break;
					default:
						break;
					}
				}
				
				// apply to this twist
				twist*= Quaternion.Euler(new Vector3(touchOffset.y*-twistDamping, touchOffset.x*twistDamping, 0));
				break;
			default:
				// The override copies the rotation and returns, skipping the touch decay.
				if(rotationOverride){
					rotation = rotationOverride.rotation;
					return;
				}
				else if(updateRotation){
					// lastHoriz keeps the last landscape orientation seen; face-up and portrait
					// readings leave it as it was.
					if(Input.deviceOrientation == DeviceOrientation.LandscapeLeft) // press home button at right
						lastHoriz = true;
					else if(Input.deviceOrientation == DeviceOrientation.LandscapeRight)
						lastHoriz = false;

					if(Input.compass.enabled)
						geomagCurr = Input.compass.rawVector;
					else{
						// Without a compass, the heading vector is turned about up by
						// acceleration.y degrees each step.
						geomagCurr = Quaternion.AngleAxis(Input.acceleration.y, Vector3.up)*geomagCurr;
					}
					
					if(lastHoriz)
						gravCurr = Input.acceleration;
					else{
						// For LandscapeRight, x and y of both vectors are negated, which is a half
						// turn about Z.
						gravCurr = new Vector3(-Input.acceleration.x, -Input.acceleration.y, Input.acceleration.z);
						geomagCurr = new Vector3(-geomagCurr.x, -geomagCurr.y, geomagCurr.z);
					}
						
					// This normalises gravity and makes the heading perpendicular to it, ready for
					// LookRotation.
					Vector3.OrthoNormalize(ref gravCurr, ref geomagCurr);
					

					destRotation = Quaternion.Inverse(Quaternion.LookRotation(geomagCurr.normalized, gravCurr.normalized)) * offset;
						
					angle = Quaternion.Angle(lastRotation, destRotation);
					
					// A 10 degree change is applied, while a 40 degree jump is ignored for that
					// step. lastRotation still updates, so the next step measures from the new
					// target.
					if(angle < angleThreshold && angle > lowerThreshold) {
						// With the gyro on, the lerp factor is the rotation rate magnitude in
						// radians per second, which Quaternion.Lerp clamps to 0..1.
						if(Input.gyro.enabled)
							rotation = Quaternion.Lerp(rotation, destRotation, Input.gyro.rotationRate.magnitude);
						else
							rotation = Quaternion.Lerp(rotation, destRotation, rotationDamping);
						rotationSpeed = destRotation.eulerAngles;
					}
					lastRotation = destRotation;
				}
				else
					return;

				break;
			}
		}
		
		// Just after release the elapsed time is small: 0.5/0.02 gives t = 25, which Lerp clamps
		// to 1, so touchOffset clears on the first step.
		if(GameController.OnMobile && Input.touchCount == 0 && touchOffset != Vector2.zero)
			touchOffset= Vector2.Lerp(touchOffset, Vector2.zero, touchReleaseLerpTime/(Time.time - lastTouchTime));
	}
}
