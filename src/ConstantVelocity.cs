/*
 * Moves the object in world space at constantVelocity units per second.
 */
using UnityEngine;

public class ConstantVelocity : MonoBehaviour
{
	public Vector3 constantVelocity = Vector3.zero;

	void FixedUpdate()
	{
	  transform.position += constantVelocity*Time.fixedDeltaTime;
	}
}
