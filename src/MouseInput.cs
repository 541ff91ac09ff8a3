/*
 * Polls the mouse every frame into position, raw delta, scroll and five button axes, and persists
 * across scene loads.
 */
using UnityEngine;

public class MouseInput : DeviceInput {
	#region Fields
	private const int numButtonsTracked = 5;
	public static MouseInput me;
	public Vector2Axis position = new Vector2Axis(){name = "Mouse Position"};
	public Vector2Axis raw = new Vector2Axis(){name = "Mouse Raw", idleThreshold = 2.5f};
	public FloatAxis scrollWheel = new FloatAxis(){name = "Mouse Scroll Wheel"};
	public ButtonAxis[] buttons = new ButtonAxis[numButtonsTracked];
	#endregion
	#region MonoBehvaior Functions
	public void Start(){
		me = this;
		GameObject.DontDestroyOnLoad(gameObject);
		// Entries stay null until Start fills them; buttons 3 and 4 are left unnamed.
		for (int i=0; i<buttons.Length; i++) buttons[i] = new ButtonAxis();
		buttons[0].name = "Left Mouse Button";
		buttons[1].name = "Right Mouse Button";
		buttons[2].name = "Middle Mouse Button";
	}
	
	public void Update(){
		position.val = Input.mousePosition;
		raw.val = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		scrollWheel.val = Input.GetAxis("Mouse ScrollWheel");
		// Index i follows Unity's mouse button numbering: 0 left, 1 right, 2 middle.
		for (int i=0; i<buttons.Length; i++) buttons[i].val = Input.GetMouseButton(i);
	}
	#endregion
}
