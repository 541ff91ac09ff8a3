/*
 * Moves the architect forward every physics step and turns it from its controller. On mobile with
 * a non-AI controller, or when a multiplayer control view is assigned, the parent follows the
 * controller's own rotation. Otherwise rotation comes from the controller's rotationSpeed, handled
 * per game mode. Whenever a controller is set, each step raises OnArchitectUpdate. Every step also
 * advances the parent along this transform's forward axis and eases speed toward targetSpeed.
 */
using System;
using UnityEngine;

public class ArchitectBall : TBBall {
	
	public static ArchitectBall me;
	
	public Transform floater; // Floater that the architect stands on
	public Transform floaterPopulatorParent;
	public float speed = 100;
	public float speedMultiplier = 0.02f;
	public float rotationDamping = 0.3f;
	public float rotationClamp = 3f;
	public float acceleration = 0.01f;
	public float deceleration = 0.01f;
	public float terrainHitDelay = 3f;
	public bool updateSpeed = true;
	public PickupSpawner builder;
	public ArchitectGameplay archiGameplay;
	[NonSerialized]
	public float totalDistanceTraveled;
	public ArchitectParts parts;
	[NonSerialized]
	public Vector3 delta;
	[NonSerialized]
	public float targetSpeed;
	
	[NonSerialized] public Quaternion targetRot = Quaternion.identity;
	[NonSerialized] public Quaternion parentTarget = Quaternion.identity;
	public Quaternion startingRotation = Quaternion.identity;
	public Vector3 accelControlCoefficients = new Vector3(1f, 1.5f, 2f);
	public float accelControlZOffset = 0.62f;
	public Vector2 accelControlDeadZoneY = new Vector2(-0.3f, 0.3f);
	public Vector2 accelControlDeadZoneZ = new Vector2(-0.15f, 0.15f);
	public float rotationDamp = 0.05f;
	public bool relative = true;
	public float clampAngle = 3f;
	public float minAngle = 0.03f;
	public float handRotationScale = 0.5f;
	private Vector2 lastCompass;

	void Awake () {
		targetSpeed = speed;
		me = this;
	}

	bool srSet = false;
	
	/// <summary>
	/// Records the controller's current rotation as the reference that relative mode measures tilt
	/// from; calling it again recalibrates.
	/// </summary>
	public void SetRotation(){
		startingRotation = control.rotation;
		srSet = true;
	}
	public Quaternion diff;
	public bool invertRelative = false;
	
	void FixedUpdate () {
		if(control){
			// By operator precedence this reads (controller is not AI and on mobile) or a control
			// view is assigned.
			if((control.GetType() != typeof(AIController)) && GameController.OnMobile || MultiplayerController.controlViewID != NetworkViewID.unassigned){
				if(relative){
					if(startingRotation == Quaternion.identity){
						startingRotation = control.rotation;
					}
					if(!srSet){
						SetRotation();
					}
					// diff is the controller's rotation since the reference. Applying it every
					// step makes it a turn rate, so a held tilt keeps turning the parent, eased by
					// rotationDamp (0.05 moves 5% of the way per step).
					diff = Quaternion.Inverse(startingRotation) * control.rotation;
					if(invertRelative){
						diff = Quaternion.Inverse(diff);
					}
					transform.parent.rotation = Quaternion.Lerp(transform.parent.rotation, transform.parent.rotation * diff, rotationDamp);
				}else{
					transform.parent.rotation = Quaternion.Lerp(transform.parent.rotation,  control.rotation,  rotationDamp);
				}
			}else if(control.updateRotation){
				switch(GameController.gameMode){
				case GAME_MODE.TUNNEL:
					transform.parent.Rotate(Vector3.forward * Mathf.Clamp(-control.rotationSpeed.z, -TunnelJam.me.archiRotationMax, TunnelJam.me.archiRotationMax));
					break;
				case GAME_MODE.TUNNEL_JAM:
					transform.parent.Rotate(Vector3.forward, TunnelJam.me.ArchiTurnAngle);
					break;
				case GAME_MODE.SNAKE:
				case GAME_MODE.SNAKE_JAM:
					break;
				default:
					transform.parent.rotation = Quaternion.Lerp(transform.parent.rotation,  parentTarget,  rotationDamping);
					transform.localRotation = Quaternion.Lerp(transform.localRotation,  targetRot,  rotationDamping);
					break;	
				}
			}

			if(OnArchitectUpdate != null){
				OnArchitectUpdate(this);
			}
		}
		
		if(GameController.GracePeriodOver && control){
			if(!GameController.OnMobile || (control.GetType() == typeof(AIController))){
				// Clamping the magnitude keeps the direction: (3, 4, 0) with a clamp of 3 becomes
				// (1.8, 2.4, 0). x and y accumulate into the parent's target, z into the local
				// roll target.
				Vector3 _clamped = Vector3.ClampMagnitude(control.rotationSpeed, rotationClamp);
				parentTarget *= Quaternion.Euler(_clamped.x, _clamped.y, 0);
				targetRot *= Quaternion.Euler(0, 0, _clamped.z);
			}
		}
		
		// With the defaults this moves 100 × 0.02 = 2 units per physics step, whether or not a
		// controller is present.
		delta = transform.TransformDirection(Vector3.forward * (speed * speedMultiplier));
		transform.parent.position += delta;
		totalDistanceTraveled += delta.magnitude;
		
		if(updateSpeed){
			// Steps toward targetSpeed by the acceleration or deceleration amount, clamped so it
			// never overshoots.
			if(speed < targetSpeed){
				speed = Mathf.Clamp(speed + acceleration, 0, targetSpeed);
			}else if(speed > targetSpeed){
				speed = Mathf.Clamp(speed - deceleration, targetSpeed, float.PositiveInfinity);
			}
		}
	}
	
	public delegate void ArchitectUpdateHandler(object sender);
	public static event ArchitectUpdateHandler OnArchitectUpdate;
}
