/*
 * DeviceInput with a single rotation axis, which this class does not write.
 */
using UnityEngine;

public class LeapInput : DeviceInput {
	public QuaternionAxis rotation = new QuaternionAxis(){name = "Rotation (any hand)"};
}
