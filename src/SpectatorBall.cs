/*
 * Moves a free camera with WASD along the forward and right axes and with Q/E along the up axis,
 * once per physics step, but only while a controller is assigned.
 */
using UnityEngine;

public class SpectatorBall : TBBall
{
	float initSpeed;
	public float speed = 1.0f;
	public float shiftSpeed = 2.0f;
	
	// Use this for initialization
	void Start ()
	{
		initSpeed = speed;
	}
	
	// Update is called once per frame
	void FixedUpdate ()
	{
		if(control)
		{

			if (Input.GetKey(KeyCode.W))
			{
				transform.Translate(Vector3.forward * speed);
			}
			if (Input.GetKey(KeyCode.S))
			{
				transform.Translate(Vector3.forward * -speed );
			}
			if (Input.GetKey(KeyCode.D))
			{
				transform.Translate(Vector3.right * speed);
			}
			if (Input.GetKey(KeyCode.A))
			{
				transform.Translate(Vector3.right * -speed);
			}
			if (Input.GetKey(KeyCode.Q))
			{
				transform.Translate(Vector3.up * speed);
			}
			if (Input.GetKey(KeyCode.E))
			{
				transform.Translate(Vector3.up * -speed);
			}
			// Shift affects the next step's movement, since it is checked after the translations;
			// releasing it restores the speed captured in Start.
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				speed = shiftSpeed;
			}
			else if (speed != initSpeed)
			{
				speed = initSpeed;
			}
		}
	}
}
