/*
 * Serializable set of tuning numbers for pickup regrowth, bullet hit speed loss and collect
 * speedup, editable in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class GameplayVars
{
	public float pickupRegrowDelay = 1f;
	public float pickupRegrowDuration = .5f;
	public float runnerBulletHitRunnerWithShieldSpeedLoss = 20f;
	public float runnerBulletHitRunnerWithoutShieldSpeedLoss = 60f;
	public float runnerSpeedupIncreaseOnCollect = 10f;
}
