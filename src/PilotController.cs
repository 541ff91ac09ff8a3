/*
 * Poses a pilot avatar's hands from Sixense hydra controllers. Each frame, the controller position
 * divided by 100, minus baseGO's position, places the hand objects that the two IK limbs target.
 * Trigger, bumper, Space and W set the Animator's GrabWheel and Point flags. Holding button ONE on
 * the left controller ratchets baseGO by the left controller's Y and Z offset from where the press
 * began. If either controller cannot be obtained, the gamepad object is shown, both hands snap to
 * their default transforms and the wheel stays grabbed. basePositionalOffset and ratchetStart are
 * static, so every instance shares them.
 */
using UnityEngine;

public class PilotController : MonoBehaviour {
	private Animator anim;
	public GameObject baseGO;
	public static Vector3 basePositionalOffset;
	public static Vector3 ratchetStart;	
	public BoxCollider HandBounds;		
	private bool baseRatchet;
	
	public GameObject leftHydraGO;
	public GameObject rightHydraGO;
	public IKLimb_BrunoFerreira lIK;
	public IKLimb_BrunoFerreira rIK;
	
	SixenseInput.Controller leftController;
	SixenseInput.Controller rightController;
	
	public GameObject gamePadGO;			
	public Transform leftHandDefault;
	public Transform rightHandDefault;
	
	private Quaternion leftStartOrientation;
	private Quaternion rightStartOrientation;		
	
	public Vector3 torsoOffset;
	
	/// <summary>
	/// Gives a hundredth of the raw controller position, or zero while the controller has not been
	/// fetched yet.
	/// </summary>
	private Vector3 leftControllerPos {
		get{
			if(leftController!=null)
				return leftController.Position / 100f;
			else
				return Vector3.zero;
		}
	}
	private Vector3 rightControllerPos {
		get{
			if(rightController!=null)
				return rightController.Position / 100f;
			else
				return Vector3.zero;
		}
	}
	
	void Start () {
		anim = GetComponent<Animator>();
	}
	void Update () {		
		if(VRController.me && VRController.VRMode && VRController.me.ovrCamera != null){
			Debug.Log(VRController.me.ovrCamera.rotation);
			
			if(Mathf.Abs(VRController.me.ovrCamera.rotation.eulerAngles.y) > 90f)
				Debug.Log((VRController.me.ovrCamera.rotation * Quaternion.Inverse(transform.rotation)).eulerAngles);
		}
		
		// This is read before the ratchet moves baseGO, so this frame's hands are placed against
		// the position from before the move.
		basePositionalOffset = baseGO.transform.position;
		
		if(baseRatchet){
			if(leftController != null){
				// The offset from ratchetStart is divided by 100 again and added every frame while
				// the button is held. A raw move of 100 on Y gives an offset of 1, which moves the
				// base 0.01 per frame for as long as the hand stays there. X is ignored.
				baseGO.transform.position += new Vector3(0f, (leftControllerPos.y - ratchetStart.y), (leftControllerPos.z - ratchetStart.z)) / 100f;

				if(leftController.GetButtonUp(SixenseButtons.ONE)){
					baseRatchet = false;
					baseGO.renderer.enabled = false;
				}
			}
		}
		else{
			if(leftController != null){
				if(leftController.GetButtonDown(SixenseButtons.ONE)){
					baseRatchet = true;
					baseGO.renderer.enabled = true;
					ratchetStart = leftControllerPos;
				}
			}
		}
		
		// ---------------- Position Hydra GO locations
		bool useGamepad = false;

		if(leftHydraGO) {
			// Controllers are fetched lazily. The frame that first finds one only stores it, and
			// hand placement begins on the next frame.
			if(leftController == null) {
				// Use this in the case the left controller isn't active
				leftController = SixenseInput.GetController(SixenseHands.LEFT);
				if(leftController == null){
					useGamepad = true;								
				}
			}
			else {
				leftHydraGO.transform.position = leftControllerPos - basePositionalOffset;
				// The quarter turn about up is mirrored between the hands, +90 for the left and
				// -90 for the right.
				leftHydraGO.transform.rotation = leftController.Rotation * Quaternion.AngleAxis(90f, Vector3.up);
		        lIK.target = leftHydraGO.transform;								
			}
		}
		
		if(rightHydraGO) {
			if(rightController == null) {
				// Use this in the case the right controller isn't active
				rightController = SixenseInput.GetController(SixenseHands.RIGHT);
				if(rightController == null){
					useGamepad = true;
				}
			}
			else {
				rightHydraGO.transform.position = rightControllerPos - basePositionalOffset;
				rightHydraGO.transform.rotation = rightController.Rotation * Quaternion.AngleAxis(-90f, Vector3.up);
				rIK.target = rightHydraGO.transform;				
			}
		}
		
		// Else, set the default, and use gamepad input.
		if(useGamepad) {	
			gamePadGO.SetActive(true);					
			rightHydraGO.transform.position = rightHandDefault.position;
			rightHydraGO.transform.rotation = rightHandDefault.rotation;
			leftHydraGO.transform.position = leftHandDefault.position;
			leftHydraGO.transform.rotation = leftHandDefault.rotation;
			
			rIK.target = rightHydraGO.transform;				
			lIK.target = leftHydraGO.transform;
			anim.SetBool("GrabWheel",true);
		}			
		else {
			// Animate this dude doodad
			if(Input.GetKey(KeyCode.Space) || (rightController!=null && rightController.GetButton(SixenseButtons.TRIGGER))) {
				anim.SetBool("GrabWheel", true);
			}
			else {
				anim.SetBool("GrabWheel", false);					
			}
			
			if(Input.GetKey(KeyCode.W) || (rightController!=null && rightController.GetButton(SixenseButtons.BUMPER))) {
				anim.SetBool("Point", true);
			}
			else {
				anim.SetBool("Point", false);
			}
		}
	}
}
