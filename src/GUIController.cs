/*
 * Routes pointer input to HUD buttons and manages which GUIScreen is shown. Each frame Update
 * turns touches or mouse buttons into a TouchState per pointer id. ProcessTouches then raycasts
 * through the HUD cameras, collects the buttons under each pointer in touchedButtons, and calls
 * their down, move and up handlers. The static SwitchScreen changes screens and keeps a back
 * stack. The static me is set in Awake and must exist before SwitchScreen runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIController : MonoBehaviour {
	public GUIScreen currentScreen;
	
	/// <summary>
	/// World units per texture pixel when sizing nine-tile corners; a 32-pixel-wide tile becomes
	/// 1.28 units wide.
	/// </summary>
	public static float scale = 0.04f;
	
	/// <summary>
	/// Indices of the four corner tiles within each NineTileSet's tiles array.
	/// </summary>
	public static int[] corners = {0,2,6,8};
	
	public static GUIController me;
	
	public NineTileSet[] allNineTileSets;
	Transform nineTileParent;
	
	public Camera perspCam;
	public Camera orthoCam;
	public Camera VRLeftEye;
	public Camera VRRightEye;
	
	public TextMesh wrapTestText;
	
	List<GUIScreen> screens = new List<GUIScreen>();
	
	public static bool disabled;
	
	public static string focusedElement = null;
	
	private Ray ray;
	
	private IntVector2 lastResolution = new IntVector2();
	
	void Awake(){
		me = this;
		foreach(Camera cam in GetComponentsInChildren<Camera>()){
			// Cameras left unassigned in the inspector are found among the children by name.
			if(!perspCam && cam.name == "PerspCam"){
				perspCam = cam;
			}
			if(!orthoCam && cam.name == "OrthoCam"){
				orthoCam = cam;
			}
		}
		
		
		// Unity does not run Awake on inactive objects, so hidden screens are woken here to get
		// their layers and button positions set up.
		foreach (Transform child in transform){
			if(!child.gameObject.activeSelf){
				GUIScreen screen = child.GetComponent<GUIScreen>();
				if(screen){
					screen.Awake();
				}
			}
		}
	}
	
	
	
	void Start(){
		Screen.sleepTimeout = -1;
		InitNineTiles();
		// Only direct children with a GUIScreen join the screens list used for repositioning;
		// inactive ones also get their Start called here.
		foreach (Transform child in transform){
			GUIScreen screen = child.GetComponent<GUIScreen>();
			if(screen){
				screens.Add(screen);
				if(!child.gameObject.activeSelf)
					screen.Start();
			}
		}
	}
	
	// Make the slices of the 9Tiles
	public void InitNineTiles(){
		// Any earlier parts object is destroyed first so calling this again does not leave
		// duplicate planes.
		GameObject stack = GameObject.Find("9Tile parts");
		if(stack){
			Utility.OmniDestroy(stack);
		}
		
		nineTileParent = new GameObject("9Tile parts").transform;
		nineTileParent.parent = transform;
		foreach(int corner in corners){
			foreach(NineTileSet set in allNineTileSets){
				// Each plane stays hidden and only carries a size: the tile's pixel size times
				// scale, stored in cornerSizes under the corner index. Every set needs at least
				// nine tiles.
				GameObject cornerPlane = Instantiate(set.ULPivotPlane) as GameObject;
				cornerPlane.name = set.name + " corner " + corner;
				cornerPlane.renderer.enabled = false;
				cornerPlane.transform.localScale = new Vector3(set.tiles[corner].width * scale, set.tiles[corner].height * scale, 1);
				set.cornerSizes[corner] = cornerPlane.transform.localScale;
				cornerPlane.transform.parent = nineTileParent;
			}
		}
	}
	
	public virtual void Update () {
		// While any finger touches, the mouse is ignored; otherwise mouse buttons 0 to 4 are
		// polled, with the button number as pointer id.
		if(Input.touchCount > 0){
			foreach(Touch touch in Input.touches){
				ProcessTouches(touch.fingerId, touch.position, TouchToTouchState(touch), true);
			}
		} else {
	    	for(int button = 0; button < 5; button++){
				ProcessTouches(button, Input.mousePosition, CurrentMouseState(button), false);
			}
		}
		
		if(!TextField.CaptureInput){ // make sure there is no textfield
			if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)){
				if(Input.GetKeyDown(KeyCode.O)){
					VRController.VRMode = !VRController.VRMode;
					
				}
			}
		}
		
		// On desktop, a change from last frame's window size repositions every registered screen.
		if(!GameController.OnMobile){
			if((Screen.width != lastResolution.x)||(Screen.height != lastResolution.y)){
				RepositionAll();
			}
			lastResolution.x = Screen.width;
			lastResolution.y = Screen.height;
		}
	}
	
	private void RepositionAll(){
		foreach(GUIScreen screen in screens){
			screen.PositionElements();
		}
	}
	
	public static void RepositionAllPositionables(){
		if(me){
			me.RepositionAll();
		}
	}
	
	private TouchState CurrentMouseState(int button){
		// Down is checked first because GetMouseButton is also true on the frame the button goes
		// down.
		if(Input.GetMouseButtonDown(button)){
			return TouchState.DOWN;
		}
		if(Input.GetMouseButton(button)){
			return TouchState.ON;
		}
		if(Input.GetMouseButtonUp(button)){
			return TouchState.UP;
		}
    	return TouchState.NONE;
	}
	
	//converts TouchPhase to state
	public TouchState TouchToTouchState(Touch touch){
		switch(touch.phase) {
	    case TouchPhase.Began:
			return TouchState.DOWN;
	    case TouchPhase.Moved:
			return TouchState.ON;
	    case TouchPhase.Stationary:
			return TouchState.ON;
		case TouchPhase.Ended:
			return TouchState.UP;
		case TouchPhase.Canceled:
			return TouchState.UP;
		default:
			return TouchState.NONE;
		}
	}
	
	public void ProcessTouches(int id, Vector3 position, TouchState state, bool isTouch){
		if(!disabled){
			switch(state){
	
			// DOWN and ON both search again, so buttons slid onto while held join the set; removal
			// happens only on UP.
			case TouchState.DOWN:
				if(!VRController.VRMode){
					SearchForButtons(id, position); //hits buttons
				} else {
					SearchForVRButtons(id, position);
				}
				if(touchedButtons.ContainsKey(id)){
					foreach(Button b in touchedButtons[id]){
						b.OnButtonDown(id, isTouch);
					}
				}
				break;
			case TouchState.ON:{
				if(!VRController.VRMode){
					SearchForButtons(id, position); //hits buttons
				} else {
					SearchForVRButtons(id, position);
				}
				if(touchedButtons.ContainsKey(id)){
					foreach(Button b in touchedButtons[id]){
						b.OnButtonMove(position, id, isTouch);
					}
				}
				break;}
			case TouchState.UP:
				if(touchedButtons.ContainsKey(id)){
					// The set is copied because entries are removed inside the loop; each button
					// gets the release position before its up handler.
					HashSet<Button> buttons = new HashSet<Button>(touchedButtons[id]);
					foreach(Button b in buttons){
						b.clickPosition = position;
						b.OnButtonUp(id, isTouch);
						b.clickDown = false;
						touchedButtons[id].Remove(b);
					}
				}
				break;
			}
		}
	}
	
	public enum TouchState{
		NONE,
		DOWN,
		ON,
		UP
	}
	
	//search for buttons along the raycast specified by position and add them as touchedButtons
	Dictionary<int, HashSet<Button>> touchedButtons = new Dictionary<int, HashSet<Button>>();
	/// <summary>
	/// Casts a ray through each HUD camera, merges the hits and sorts them nearest first by
	/// distance to their own camera. A blocker-tagged collider ends the walk, hits without a Button
	/// are skipped, and a Button without passThrough stops it after being added. Example: a
	/// passThrough button at 2 and a normal one at 5 are both added; nothing beyond 5 is.
	/// </summary>
	private void SearchForButtons(int id, Vector3 position){
		RaycastHit[] orthoHit;
		RaycastHit[] perspHit;
		RaycastHit[] hits;
		
		Ray ray = orthoCam.ScreenPointToRay(position);
		Debug.DrawRay(ray.origin, ray.direction*orthoCam.farClipPlane);
		orthoHit = Physics.RaycastAll(ray, orthoCam.farClipPlane, (int)LayerNames.ORTHO_HUD_LAYER_MASK);
		
		ray = perspCam.ScreenPointToRay(position);
		Debug.DrawRay(ray.origin, ray.direction*perspCam.farClipPlane);
		perspHit = Physics.RaycastAll(ray, perspCam.farClipPlane, (int)LayerNames.PERSP_HUD_LAYER_MASK);
		
		hits = new RaycastHit[orthoHit.Length + perspHit.Length];
		System.Array.Copy(orthoHit, hits, orthoHit.Length);
		System.Array.Copy(perspHit, 0, hits, orthoHit.Length, perspHit.Length);
		
		float[] distances = new float[hits.Length];
		for(int i = 0; i < hits.Length; i++){
			if(i < orthoHit.Length){
				distances[i] = (hits[i].point - orthoCam.transform.position).magnitude;
			} else {
				distances[i] = (hits[i].point - perspCam.transform.position).magnitude;
			}
		}
		
		System.Array.Sort(distances, hits);
		
		foreach(RaycastHit hit in hits){
			if(hit.collider.tag == LayerNames.GUI_BLOCKER_TAG){
				break;
			}
			Button button = hit.collider.gameObject.GetComponent<Button>();
			if(button == null) continue;
			if(!touchedButtons.ContainsKey(id)){
				touchedButtons[id] = new HashSet<Button>();
			}
			if(button){
				touchedButtons[id].Add(button);
				button.clickPosition = position;
			}
			if(!button.passThrough){
				break;
			}
		}
	}
	
	
	//search for buttons along the raycast specified by position and add them as touchedButtons
	private void SearchForVRButtons(int id, Vector3 position){
		RaycastHit[] leftHit;
		RaycastHit[] rightHit;
		RaycastHit[] hits;
		
		leftHit = new RaycastHit[0];
		rightHit = new RaycastHit[0];
		// both HUD layers: a dialog on the other layer than the current screen's is clicked and blocks
		int mask = (int)LayerNames.PERSP_HUD_LAYER_MASK | (int)LayerNames.ORTHO_HUD_LAYER_MASK;
		
		// Only the eye whose screen half holds the pointer is cast through; on a 1920-pixel-wide
		// screen x = 800 uses the left eye.
		if(position.x < Screen.width / 2){
			Ray ray = VRLeftEye.ScreenPointToRay(position);
			Debug.DrawRay(ray.origin, ray.direction*VRLeftEye.farClipPlane, Color.white, 3.0f);
			leftHit = Physics.RaycastAll(ray, VRLeftEye.farClipPlane, mask);
		} else {
			Ray ray = VRRightEye.ScreenPointToRay(position);
			Debug.DrawRay(ray.origin, ray.direction*VRRightEye.farClipPlane, Color.white, 3.0f);
			rightHit = Physics.RaycastAll(ray, VRRightEye.farClipPlane, mask);
		}
		if(leftHit.Length > 0){
			hits = leftHit;
		} else {
			hits = rightHit;
		}
		
		float[] distances = new float[hits.Length];
		for(int i = 0; i < hits.Length; i++){
			if(i < leftHit.Length){
				distances[i] = (hits[i].point - VRLeftEye.transform.position).magnitude;
			} else {
				distances[i] = (hits[i].point - VRRightEye.transform.position).magnitude;
			}
		}
		
		System.Array.Sort(distances, hits);
		
		foreach(RaycastHit hit in hits){
			if(hit.collider.tag == LayerNames.GUI_BLOCKER_TAG){
				break;
			}
			Button button = hit.collider.gameObject.GetComponent<Button>();
			if(!touchedButtons.ContainsKey(id)){
				touchedButtons[id] = new HashSet<Button>();
			}
			if(button){
				touchedButtons[id].Add(button);
				button.clickPosition = position;
				if(!button.passThrough){
					break;
				}
			}
		}
	}
		
	//switches the screen and gives its predecessor a vote of confidence
	public static void SwitchScreen(GUIScreen screenToSwichTo, bool useHistory = true){
		// Switching to the current screen or to null does nothing. Coroutines start on the
		// controller, so hiding a screen does not stop them; StartCoroutine runs TransitionIn to
		// its first yield at once, which is how a switch inside it can change currentScreen.
		if(me.currentScreen == screenToSwichTo){
			return;
		}
		if(!screenToSwichTo){
			return;
		}
        me.switching = true;
		GUIScreen previous = me.currentScreen;
		if(me.currentScreen){
			// The outgoing screen is pushed so the parameterless SwitchScreen can return to it.
			if(useHistory)
				backStack.Push(me.currentScreen);
			me.StartCoroutine(me.currentScreen.TransitionOut());
		}
		me.StartCoroutine(screenToSwichTo.TransitionIn());
		if(me.currentScreen == previous)
			me.currentScreen = screenToSwichTo;
		else // a switch made inside its TransitionIn stands
			me.StartCoroutine(screenToSwichTo.TransitionOut());
		me.switching = false;
	}
	
	/// <summary>
	/// Returns to the most recently pushed screen, passing false so the screen being left is not
	/// pushed again; an empty stack does nothing.
	/// </summary>
	public static void SwitchScreen(){
		if(backStack.Count == 0){
			return;
		}
		SwitchScreen(backStack.Pop(), false);
	}
	
	private static Stack<GUIScreen> backStack = new Stack<GUIScreen>();
    public bool switching;
	
	/// <summary>
	/// Truncates, without rounding, to the given digits after the '.': "3.14159" with 2 gives
	/// "3.14", with 0 gives "3". "3.1" with 2, or no '.', is returned unchanged.
	/// </summary>
	public static string DecimalChop(string str, int decimalPlaces){
		if(decimalPlaces != 0){
			if(str.IndexOf(".") != -1 && str.Length >= str.IndexOf(".") + decimalPlaces + 1){
				return str.Substring(0, str.IndexOf(".") + decimalPlaces + 1);
			}
		} else {
			if(str.IndexOf(".") != -1){
				return str.Substring(0, str.IndexOf("."));
			}
		}
		return str;
	}
	
	public static string DecimalChop(string str){
		return DecimalChop(str, 2);
	}
	
	/// <summary>
	/// Only a '.' separator in the float's ToString output is recognised.
	/// </summary>
	public static string DecimalChop(float f){
		return DecimalChop(f.ToString(), 2);
	}
}


[System.Serializable]
public class NineTileSet {
	public string name;
	public GameObject ULPivotPlane;
	public Texture2D[] tiles;
	public Dictionary<int,Vector3> cornerSizes = new Dictionary<int, Vector3>();
}
