// Stand-in for the Oculus Rift (OVR) Unity integration: OVRDevice and OVRCameraController.
// There is no headset: orientation resets do nothing, and the camera rig only keeps the IPD
// it is given. The rig's eye cameras are plain Camera children named with "Left" / "Right", made
// by whoever builds the rig (the start program's prefab).
using UnityEngine;

public static class OVRDevice
{
	public static void ResetOrientation()
	{
	}
}

public class OVRCameraController : MonoBehaviour
{
	// Inter-pupillary distance in metres (the rig's usual default).
	float ipd = 0.064f;

	// The transform whose orientation the eye cameras follow.
	public Transform FollowOrientation
	{
		set { }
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
