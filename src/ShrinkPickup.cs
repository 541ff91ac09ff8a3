/*
 * Shrinks a TunnelJam pickup away and destroys it. After the configured delay, a coroutine scales
 * it from its starting size down to zero over the configured duration while blending its rotation,
 * then removes the object.
 */
using UnityEngine;
using System.Collections;

public class ShrinkPickup : MonoBehaviour 
{
	void Awake()
	{
		if (GameController.gameMode != GAME_MODE.TUNNEL_JAM)
		{
			Debug.LogError ("ShrinkPickup made for tunnel jam... how did you get here?!");
			return;
		}
		StartCoroutine(Shrink());
	}
	
	IEnumerator Shrink()
	{
		yield return new WaitForSeconds(TunnelJam.me.archiPickupVars.pickupShrinkDelay);
		float startTime = Time.time;
		Vector3 originalScale = transform.localScale;
		Quaternion originalRotation = transform.rotation;
		float amount = 0;
		while (amount < 1)
		{
			// amount is elapsed time over duration. With a duration of 2, one second in gives 0.5
			// and half the scale. The loop ends once amount reaches 1.
			amount = (Time.time - startTime) / TunnelJam.me.archiPickupVars.pickupShrinkDuration;
			transform.localScale = Vector3.Lerp(originalScale, Vector3.zero, amount);
			transform.rotation = Quaternion.Lerp(originalRotation, originalRotation * Quaternion.Euler(Vector3.forward * 360), amount);
			// Yielding a plain value resumes the loop on the next frame.
			yield return false;
		}
		
		Destroy (gameObject);
	}
}
