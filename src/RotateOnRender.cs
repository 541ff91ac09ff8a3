/*
 * Spins its object about its own z axis while rotate is on, rotationSpeed degrees a second.
 */
using UnityEngine;

public class RotateOnRender : MonoBehaviour
{
	public bool rotate;
	public float rotationSpeed = 90f;

	void Update()
	{
		if (rotate)
			transform.Rotate(0f, 0f, rotationSpeed * Time.deltaTime);
	}
}
