// Stand-in for the Oculus Rift (OVR) Unity integration: OVRDevice and OVRCameraController.
// There is no headset: orientation resets are counted, and the camera rig only keeps the values
// it is given. The rig's eye cameras are plain Camera children named with "Left" / "Right", made
// by whoever builds the rig (the start program's prefab).
using UnityEngine;

public static class OVRDevice
{
	// How often the head orientation was reset (for a run to check).
	public static int ResetOrientationCount { get; private set; }

	public static void ResetOrientation()
	{
		ResetOrientationCount++;
	}
}

public class OVRCameraController : MonoBehaviour
{
	// Inter-pupillary distance in metres (the rig's usual default).
	float ipd = 0.064f;
	Transform followOrientation;

	// The transform whose orientation the eye cameras follow.
	public Transform FollowOrientation
	{
		get { return followOrientation; }
		set { followOrientation = value; }
	}

	public void SetIPD(float value)
	{
		ipd = value;
	}

	public void GetIPD(ref float value)
	{
		value = ipd;
	}
}
