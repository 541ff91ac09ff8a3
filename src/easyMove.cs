/*
 * Tilts this object by the remote's accelerometer each frame and overlays a box and a text line
 * for every touch on the phone.
 */
using UnityEngine;
using System;
using BrassMonkey.Devices;


public class easyMove : MonoBehaviour
{

	public virtual void  Start()
	{
		BMConnection.getInstance().MessageHandler = this;
	}

	public virtual void  Update()
	{
		if (BMConnection.ControllerDevice != null)
		{
			Vector3 acc = BMConnection.ControllerDevice.acceleration;
			// Dropping z leaves only the x and y tilt; the vector is taken into local space and
			// scaled by 4 as Euler degrees per frame.
			acc.z = 0;
			transform.Rotate(transform.InverseTransformDirection(acc) * 4);
		}
	}

	public virtual void  OnGUI()
	{
		TouchDevice device = BMConnection.ControllerDevice;
		if (device != null && device.touches != null)
		{
			string str = "Touches: \n";
			for (int i = 0; i < device.touches.Length; ++i)
			{
				// Each box is 10 pixels square and labelled with the touch id.
				GUI.Box(new Rect((device.touches[i].NormalisedPosition.x * Screen.height), (device.touches[i].NormalisedPosition.y * Screen.height), 10, 10), Convert.ToString(device.touches[i].touchID));
				
				// Each line lists the touch phase and its normalised y position.
				str += device.touches[i].phase + " "+device.touches[i].NormalisedPosition.y +" \n";
			}
			
			GUI.Label(new Rect( 16, 16, 100, 100), str);
		}
	}

	public virtual void  onFire(string state)
	{
		Debug.Log("got the fire button " + state);
	}
}
