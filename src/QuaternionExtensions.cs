/*
 * Helpers for device rotations: a zero test (a default(Quaternion) is no rotation at all and must
 * not reach Unity's quaternion maths) and signed pitch, roll and yaw in degrees.
 */
using UnityEngine;

public static class QuaternionExtensions
{
	public static bool IsZero(this Quaternion q)
	{
		return q.x == 0 && q.y == 0 && q.z == 0 && q.w == 0;
	}

	// Turn about the X axis, -90..90 degrees.
	public static float Pitch(this Quaternion q)
	{
		return Mathf.Asin(Mathf.Clamp(2 * (q.w * q.x - q.y * q.z), -1f, 1f)) * Mathf.Rad2Deg;
	}

	// Turn about the Z axis, -180..180 degrees.
	public static float Roll(this Quaternion q)
	{
		return Mathf.Atan2(2 * (q.w * q.z + q.x * q.y), 1 - 2 * (q.x * q.x + q.z * q.z)) * Mathf.Rad2Deg;
	}

	// Turn about the Y axis, -180..180 degrees.
	public static float Yaw(this Quaternion q)
	{
		return Mathf.Atan2(2 * (q.w * q.y + q.x * q.z), 1 - 2 * (q.x * q.x + q.y * q.y)) * Mathf.Rad2Deg;
	}
}
