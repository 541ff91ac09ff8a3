/*
 * Sits on the architect and puts pickups on the track it has laid: while the round is on (and,
 * unless ignoreGracePeriod, after the grace period) it spawns a random one of pickupPrefabs every
 * minTimeBetwixtSpawns seconds, at a random distance between minPickupDistance and
 * maxPickupDistance back from the track's end, which is the stretch ahead of the runners.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickupSpawner : MonoBehaviour
{
	public static bool ignoreGracePeriod;

	public List<GameObject> pickupPrefabs = new List<GameObject>();
	public float minTimeBetwixtSpawns = 1f;
	public float minPickupDistance = 270f;
	public float maxPickupDistance = 470f;

	float lastSpawnTime = float.NegativeInfinity;

	void Update()
	{
		if (!GameController.RoundOn || (!ignoreGracePeriod && !GameController.GracePeriodOver))
			return;
		if (pickupPrefabs.Count == 0 || GameController.MainPaver == null || GameController.MainPaver.coreSpline == null)
			return;
		if (Time.time - lastSpawnTime < minTimeBetwixtSpawns)
			return;

		SVertex node = NodeBackFromEnd(GameController.MainPaver.coreSpline, Random.Range(minPickupDistance, maxPickupDistance));
		if (node == null)
			return;

		lastSpawnTime = Time.time;
		GameObject prefab = pickupPrefabs[Random.Range(0, pickupPrefabs.Count)];
		if (prefab != null)
			Instantiate(prefab, node.position, node.refRotation);
	}

	/// <summary>
	/// The vertex the given distance back from the spline's end; null while the track is shorter.
	/// </summary>
	static SVertex NodeBackFromEnd(SLoop spline, float distance)
	{
		SVertex node = spline.end;
		float travelled = 0f;
		while (node != null && node.previous != null)
		{
			travelled += (node.position - node.previous.position).magnitude;
			node = node.previous;
			if (travelled >= distance)
				return node;
		}
		return null;
	}
}
