/*
 * Reads controller rotations through the Sixense plugin, keeping one axis per hand. It merges them
 * into rotation, which follows the first non-idle hand in left, right, unknown order.
 */
using UnityEngine;

[RequireComponent(typeof(SixenseInput))]
public class HydraInput : DeviceInput
{
	public static HydraInput me;
	public QuaternionAxis rotation = new QuaternionAxis(){name = "Rotation (any hand)", idleThreshold=.5f};
	public QuaternionAxis rotationLeft = new QuaternionAxis(){name = "Rotation (left hand)"};
	public QuaternionAxis rotationRight = new QuaternionAxis(){name = "Rotation (right hand)"};
	public QuaternionAxis rotationUnknown = new QuaternionAxis(){name = "Rotation (unknown hand)"};
	
	private SixenseInput.Controller left;
	private SixenseInput.Controller right;
	private SixenseInput.Controller unknown;
	// Use this for initialization
	void Start () {
		me = this;
		SixensePlugin.sixenseInit();
	}

	// Update is called once per frame
	void Update () {
	    // Controllers are fetched lazily, so a hand's rotation is first read on the frame after
	    // its controller is obtained.
	    if (left == null) left = SixenseInput.GetController(SixenseHands.LEFT);
		else rotationLeft.val = left.Rotation;
		if (right == null) right = SixenseInput.GetController(SixenseHands.RIGHT);
		else rotationRight.val = right.Rotation;
		if (unknown == null) unknown = SixenseInput.GetController(SixenseHands.UNKNOWN);
		else rotationUnknown.val = unknown.Rotation;
		
		// When all three hands are idle, rotation keeps its previous value.
		if (!rotationLeft.idle) rotation.val = rotationLeft.val;
		else if (!rotationRight.idle) rotation.val = rotationRight.val;
		else if (!rotationUnknown.idle) rotation.val = rotationUnknown.val;
	}
}
