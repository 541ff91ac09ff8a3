/*
 * Moves the object by velocity every physics step, so its speed depends on the fixed timestep.
 */
using UnityEngine;

public class Translate : MonoBehaviour {

	public Vector3 velocity;

	void FixedUpdate () {
		transform.position += velocity;
	}
}
