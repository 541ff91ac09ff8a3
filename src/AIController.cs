/*
 * Drives an AI-controlled rotation. After the grace period it periodically picks a new random
 * target rotation speed per axis, then eases the inherited rotationSpeed toward that target every
 * physics step. In tunnel mode only the z axis gets a new target.
 */
using UnityEngine;
using System;

public class AIController : TBController {

	public Vector3 maxRotationSpeed = new Vector3(1.8f, 3, 3);
	public Vector3 minRotationSpeed = new Vector3(0.5f, 0.5f, 0.5f);
	public Vector3 maxSpeedChange = new Vector3(1, 1, 1);
	public GameObject proto;
	public Vector3 targetRotationSpeed;
	public float minChangePeriod = 1f;
	public float maxChangePeriod = 1.5f;
	public float speedDamper = 0.5f;
	float lastChangeTime;
	float changeDuration;
	
	int RandomFlip{
		get{
			return UnityEngine.Random.value > 0.5f ? -1 : 1;
		}
	}

	public static AIController Create(){
		return (UnityEngine.Object.Instantiate(GameController.me.AIPrototype) as GameObject).GetComponent<AIController>();
	}
	
	void FixedUpdate () {
		if(isEnabled){
			// A new target is picked once the time since the last pick exceeds changeDuration.
			// Both start at zero, so the first pick happens on the first step after the grace
			// period.
			if(GameController.GracePeriodOver && (Time.time - changeDuration > lastChangeTime)){
				lastChangeTime = Time.time;
				changeDuration = UnityEngine.Random.Range(minChangePeriod, maxChangePeriod);
				if(GameController.gameMode != GAME_MODE.TUNNEL){
					// maxSpeedChange is reused as scratch space: each pick overwrites it with a
					// magnitude between the min and max speed for that axis, and RandomFlip then
					// gives it a sign.
					maxSpeedChange.x = UnityEngine.Random.Range(minRotationSpeed.x, maxRotationSpeed.x);
					maxSpeedChange.y = UnityEngine.Random.Range(minRotationSpeed.y, maxRotationSpeed.y);
					targetRotationSpeed.x = RandomFlip * maxSpeedChange.x;
					targetRotationSpeed.y = RandomFlip * maxSpeedChange.y;
				}
				maxSpeedChange.z = UnityEngine.Random.Range(minRotationSpeed.z, maxRotationSpeed.z);
				targetRotationSpeed.z = RandomFlip * maxSpeedChange.z;
				
			}
			// Each step closes speedDamper × fixedDeltaTime of the remaining gap, e.g. 0.5 × 0.02
			// = 1%.
			rotationSpeed = Vector3.Lerp(rotationSpeed, targetRotationSpeed, speedDamper * Time.fixedDeltaTime);
		}
	}
}
