/*
 * Publishes player one's gamepad state as axes. Each frame, Update copies both sticks from
 * PlayerController values and the A button from Unity's input. The D-pad, the other buttons, the
 * bumpers and the triggers are declared but not written here.
 */
using UnityEngine;

public class GamePadInput : DeviceInput {
	#region Fields
	public static GamePadInput me;
	
	public Vector2Axis leftStickAxis = new Vector2Axis(){name="Left Stick"};
	public Vector2Axis rightStickAxis = new Vector2Axis(){name="Right Stick"};
	public Vector2Axis dpadAxis = new Vector2Axis(){name="D-Pad"};
	
	public ButtonAxis aButton = new ButtonAxis(){name = "A Button"};
	public ButtonAxis bButton = new ButtonAxis(){name= "B Button"};
	public ButtonAxis xButton = new ButtonAxis(){name="X Button"};
	public ButtonAxis yButton = new ButtonAxis(){name="Y Button"};
	
	public FloatAxis combinedTriggers = new FloatAxis(){name="Combined Triggers Axis"};
	public ButtonAxis leftBumper = new ButtonAxis(){name="Left Bumper"};
	public ButtonAxis rightBumper = new ButtonAxis(){name="Right Bumper"};
	
	public ButtonAxis startButton = new ButtonAxis(){name="Start Button"};
	public ButtonAxis backButton = new ButtonAxis(){name="Back Button"};
	#endregion
	#region MonoBehvaior Functions
	/// <summary>
	/// me is assigned in Start, so code reading it during another object's Awake may see null or an
	/// earlier instance.
	/// </summary>
	void Start(){
		me = this;
	}
	void Update () {
		leftStickAxis.val = new Vector2(PlayerController.Gamepad_L_XAxis_P1, PlayerController.Gamepad_L_YAxis_P1);
		rightStickAxis.val = new Vector2(PlayerController.R_XAxis_P1, PlayerController.R_YAxis_P1);
		aButton.val = Input.GetButton("Gamepad_Button_A_P1");
	}
	#endregion
}
