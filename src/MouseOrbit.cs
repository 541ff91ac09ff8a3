/*
 * Moves a camera object in an orbit around a target. In each LateUpdate the mouse and the
 * Horizontal/Vertical axes change yaw x and pitch y, while the scroll wheel and the gamepad right
 * stick Y change the distance. The transform is then placed that far behind the target along the
 * resulting rotation. The static fields me and mouseOrbit hold the active instance and its host
 * object. Setup chooses the host: a given object, a VR object wired through VRController, or the
 * main camera. Setting DisableAfterInit runs one LateUpdate that places the camera without reading
 * input, and then switches the script off.
 */
using UnityEngine;

public class MouseOrbit : MonoBehaviour {

	public static MouseOrbit me;

	public Transform target;
	public float distance = 250f;
	public float xSpeed = .5f;
	public float ySpeed = 50f;
	public float zSpeed = 200f;

	public float yMinLimit = -180f;
	public float yMaxLimit = 180f;

	public float distanceMin = 1.5f;
	public float distanceMax = 500f;
	
	public bool DisableAfterInit{
		get{return disableAfterInit;}
		set{
			disableAfterInit = value;
			if(value){
				// Turning the script on here lets the next LateUpdate place the camera once; that
				// LateUpdate then clears the flag and disables itself.
				enabled = true;//enables for initing, then disables next update
			}
		}
	}
	bool disableAfterInit = false;
	
	[System.NonSerialized]
		public float x = 0.0f;
	[System.NonSerialized]
		public float y = 0.0f;

	public bool canChangeDistance= true;
	private Vector2 touchStart;

	public static GameObject mouseOrbit;

	void Awake(){
		me = this;
		
		Vector3 angles = transform.eulerAngles;
		// Yaw comes from the euler Y angle and pitch from the euler X angle, so the first frame
		// keeps the pose the object already had.
		x = angles.y;
		y = angles.x;
		
		// Make the rigid body not change rotation
		if (rigidbody)
			rigidbody.freezeRotation = true;
	}
	void LateUpdate () {
		if (target && !Input.GetKey(KeyCode.LeftAlt)) {
			//influenced by mouse if not disable after init
			if(!disableAfterInit){
				x += Input.GetAxis("Mouse X") * xSpeed * distance * 0.02f;
				y -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
				
				x-=Input.GetAxis("Horizontal")* xSpeed * distance * 0.02f;
				y+=Input.GetAxis("Vertical")* ySpeed * 0.02f;
			}
			
			Quaternion rotation = Quaternion.Euler(y, x, 0);
			
			if(canChangeDistance){
				// Scrolling up shortens the distance by zSpeed per unit, and the right stick
				// counts a tenth as strongly. For example, 250 - 0.1*200 gives 230, and the result
				// stays within distanceMin..distanceMax.
				distance = Mathf.Clamp(distance - Input.GetAxis("Mouse ScrollWheel") * zSpeed + PlayerController.R_YAxis_P1 * zSpeed * .1f, distanceMin, distanceMax);
			}
			// With identity rotation and distance 250, the camera sits 250 units along -Z from the
			// target and faces it.
			Vector3 position = rotation * (Vector3.back * distance) + target.position;
			
			transform.rotation = rotation;
			transform.position = position;
		}
		// disable script update if disabled after init
		if(disableAfterInit){
			enabled = false;
			disableAfterInit = false;
		}
	}

	/// <summary>
	/// Wraps the angle by one turn only when it lies past ±360, then clamps it: ClampAngle(-370,
	/// -180, 180) gives -10.
	/// </summary>
	public static float ClampAngle (float angle, float min, float max) {
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp (angle, min, max);
	}
	
	
	public static MouseOrbit Setup(Transform target, GameObject orbitGO = null, bool forceVR=false){
		if(orbitGO != null){
			mouseOrbit = orbitGO;
			me = mouseOrbit.GetComponent<MouseOrbit>() ?? mouseOrbit.AddComponent<MouseOrbit>();
			me.target = target;
			return me;
		}
		
		if(forceVR){
			//make mouse orbit gameobject
			if(mouseOrbit == null){
				mouseOrbit =  new GameObject("Mouse Orbit");
				me = mouseOrbit.GetComponent<MouseOrbit>() ?? mouseOrbit.AddComponent<MouseOrbit>();
				me.target = target;
			}
			
			if(mouseOrbit.activeSelf == false)
				mouseOrbit.SetActive(true);
			
			me = mouseOrbit.GetComponent<MouseOrbit>();
			me.target = target;
			
			// set gui univerally
			if(GUIController.me){
				GUIController.me.transform.rotation = Quaternion.identity;
				VRController.me.VRGUIPlacement(true);
			}

			VRController.me.VRMouseOrbitSetup(mouseOrbit.transform);
			OVRDevice.ResetOrientation();
			
			if(GameController.RoundOver)
				VRController.me.Cockpit.SetActive(false);
		}
		
		//old way, back when people had real cameras
		else{
			mouseOrbit = Camera.main.gameObject;
			me = mouseOrbit.GetComponent<MouseOrbit>() ?? mouseOrbit.AddComponent<MouseOrbit>();
			me.target = target;
		}

		return me;
	}
}
