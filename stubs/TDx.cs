// Stand-in for the 3Dconnexion TDx input library and its SpaceNavigator wrapper.
// No device is attached: the rotation is the identity unless the start program or a test sets
// TDx.TDxInput.Sensor.Rotation.
using UnityEngine;

namespace TDx.TDxInput
{
	public static class Sensor
	{
		public static Quaternion Rotation = Quaternion.identity;
	}
}

public static class SpaceNavigator
{
	public static Quaternion Rotation
	{
		get { return TDx.TDxInput.Sensor.Rotation; }
	}
}
