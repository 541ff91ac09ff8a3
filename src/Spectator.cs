/*
 * Builds a steering chain at Start: the mouse ratchet first, then the Hydra left controller
 * rotation, then the gamepad left stick, then the Space Navigator angles. Each adapter is wired
 * only if its device singleton exists. Every frame, Update runs the transform's rotation through
 * that chain.
 */
using UnityEngine;

public class Spectator : ControlledObject {

	SplitQuaternionBridge steeringBridge;
	ControlBridge<Vector2> speedBridge;
	ControlBridge<bool> printBridge;

	public override void Start()
	{
		RatchetVector2QuaternionBridge mouseBridge = new RatchetVector2QuaternionBridge();

		// Caps the ratchet's stored step at 3.5° on each axis, applied per frame.
		mouseBridge.clampMaxVal.x =3.5f;
		mouseBridge.clampMaxVal.y = 3.5f;

		mouseBridge.name = "Mouse Bridge";
		mouseBridge.axis = new AxisAdapterVector2();
		if (MouseInput.me) {
			mouseBridge.axis.axis = MouseInput.me.raw;
		}

		mouseBridge.axis.sensitivity = new Vector2(3, 3);

		ControlBridge<Quaternion> hydraBridge = new ControlBridge<Quaternion>();

		hydraBridge.name = "Hydra Bridge";
		hydraBridge.axis = new AxisAdapter<Quaternion>();
		if (HydraInput.me) {
			hydraBridge.axis.axis = HydraInput.me.rotationLeft;
		}

		TwoAxisRotation spaceNavigatorBridge = new TwoAxisRotation();
		spaceNavigatorBridge.name = "Space Navigator Bridge";
		AxisAdapterFloatToVector2 spaceNavigatorAdapter = new AxisAdapterFloatToVector2();
		// Turns the wrapped angle into a tiny per-frame turn: a 90° reading gives 0.0009°. The
		// device's Y euler angle drives yaw and its X euler angle drives pitch.
		spaceNavigatorAdapter.sensitivity = new Vector2(.00001f, .00001f);
		spaceNavigatorAdapter.name = "Space Navigator Adapter";
		if (SpaceNavigatorInput.me) {
			spaceNavigatorAdapter.x = SpaceNavigatorInput.me.rotation.eulerY;
			spaceNavigatorAdapter.y = SpaceNavigatorInput.me.rotation.eulerX;
		}
		spaceNavigatorBridge.axis = spaceNavigatorAdapter;

		TwoAxisRotation gamepadBridge = new TwoAxisRotation();
		gamepadBridge.name = "Gamepad Left Stick Bridge";
		gamepadBridge.axis = new AxisAdapterVector2();
		if (GamePadInput.me) {
			gamepadBridge.axis.axis = GamePadInput.me.leftStickAxis;
		}
		// The negative y factor flips the stick's vertical direction.
		gamepadBridge.axis.sensitivity = new Vector2 (5, -5);

		ControlBridge<bool> aButtonBridge = new ControlBridge<bool>();
		aButtonBridge.name = "Gamepad A Button Bridge";
		aButtonBridge.axis = new AxisAdapter<bool>();
		if (GamePadInput.me) {
			aButtonBridge.axis.axis = GamePadInput.me.aButton;
		}

		// Fallback order is mouse, then Hydra, then gamepad, then Space Navigator.
		mouseBridge.fallback = hydraBridge;
		hydraBridge.fallback = gamepadBridge;
		gamepadBridge.fallback = spaceNavigatorBridge;

		steeringBridge = mouseBridge;
	}

	public override void Update()
	{
		// The current rotation goes in as oldVal, so each bridge composes its turn on top of it.
		transform.rotation = steeringBridge.GetVal(transform.rotation);
	}


}
