/*
 * For duration seconds shows the see-through parts (XrayParts) of everything in the level; the
 * snake modes call EndPower once timeEnd has passed.
 */
using UnityEngine;

public class XrayPowerup : Powerup
{
	public float duration = 10f;

	public override void DoPower()
	{
		powerupActive = true;
		timeEnd = Time.time + duration;
		SetAllXrayParts(true);
	}

	public static void EndPower()
	{
		powerupActive = false;
		SetAllXrayParts(false);
	}

	static void SetAllXrayParts(bool on)
	{
		foreach (XrayParts parts in Object.FindObjectsOfType<XrayParts>())
			parts.SetXrayPartsEnabled(on);
	}
}
