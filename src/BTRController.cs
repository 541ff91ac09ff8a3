/*
 * Runs a rigidbody character to the right at speed units per second and makes it jump on a click.
 * The secondary runner answers clicks on the left half of the screen, the primary on the right
 * half.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class BTRController : MonoBehaviour {

	public bool secondary = false;
	private bool go = false;
	public float speed = 5;
	public float jumpSpeed = 5;
	public float delay = 5.0f;

	// Use this for initialization
	void Start () {
		// The secondary runner floats without gravity until delay seconds pass, then starts moving
		// and falling.
		if(secondary) {
			rigidbody.useGravity = false;
			Utility.DelayFunction(delay, delegate {
				this.go = true;
				this.rigidbody.useGravity = true;
			});
		} else {
			this.go = true;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(go && Input.GetMouseButtonDown(0)) {
			if(secondary) {
				if(Input.mousePosition.x < Screen.width / 2) {
					rigidbody.velocity = Vector3.up * jumpSpeed;
				}
			}
			if(!secondary) {
				if(Input.mousePosition.x > Screen.width / 2) {
					rigidbody.velocity = Vector3.up * jumpSpeed;
				}
			}
		}
	}

	void FixedUpdate ()
	{
		if(this.go) {
			transform.position += Vector3.right * speed * Time.fixedDeltaTime;
		}
	}
}
