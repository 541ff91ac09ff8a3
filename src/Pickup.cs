/*
 * A runner pickup on the track. Its name picks what taking it does to the runner (speed saved,
 * a shield, a life or a slowdown; a bullet is handled by the tunnel game), its effect type says
 * whether that is good or bad. Once taken it shrinks away and, after the gameplay's regrow delay,
 * grows back over the regrow duration and can be taken again.
 */
using UnityEngine;
using System.Collections;

public class Pickup : MonoBehaviour
{
	public enum Name
	{
		SPEED,
		SHIELD,
		LIFE,
		SLOWDOWN,
		BULLET,
	}

	public enum EffectType
	{
		GOOD,
		BAD,
	}

	public Name pickupName;
	public EffectType effectType;
	public bool collected;
	/// <summary>
	/// The name as text ("Bullet" for the tunnel game's bullets); taken from pickupName when left empty.
	/// </summary>
	public string pickupNameStr;

	void Awake()
	{
		if (string.IsNullOrEmpty(pickupNameStr))
		{
			string upper = pickupName.ToString();
			pickupNameStr = upper.Substring(0, 1) + upper.Substring(1).ToLower();
		}
	}

	public void OnPickupPickedUp(TBChar runner)
	{
		switch (pickupName)
		{
		case Name.SPEED:
			runner.CollectSpeed();
			break;
		case Name.SHIELD:
			runner.CollectShield();
			break;
		case Name.LIFE:
			runner.CollectLife();
			break;
		case Name.SLOWDOWN:
			runner.SlowDown();
			break;
		}
	}

	public IEnumerator RegrowPickup()
	{
		Vector3 fullScale = transform.localScale;
		transform.localScale = Vector3.zero;

		yield return new WaitForSeconds(GameController.me.gameplayVars.pickupRegrowDelay);

		float duration = GameController.me.gameplayVars.pickupRegrowDuration;
		float startTime = Time.time;
		float amount = 0f;
		while (amount < 1f)
		{
			if (!this)
				yield break;
			amount = duration > 0f ? (Time.time - startTime) / duration : 1f;
			transform.localScale = Vector3.Lerp(Vector3.zero, fullScale, amount);
			yield return null;
		}
		collected = false;
	}
}
