/*
 * Changes a controller's on-screen layout in response to its button callbacks. Start subscribes to
 * layout creation and makes this component the message handler, so onJump and onAccel are called
 * with a state string. Each handler finds the calling device's layout through
 * MessageChannel.CurrentDevice, edits its named display objects and then sends the change with
 * UpdateControlScheme.
 */
using UnityEngine;
using BrassMonkey;
using BrassMonkey.IO;

public class ControlSchemeTest: MonoBehaviour {
	
	public Texture2D tex1;
	public Texture2D tex2;
	
	void Start () {
		// Simple example of connecting to event
		BMControlScheme.Instance.OnDeviceLayoutCreated += HandleBMControlSchemeInstanceOnDeviceLayoutCreated;
		
		//Set for consistent re-deleveries of javascript methods that are declared!
		BMConnection.getInstance().MessageHandler = this;
	}

	void HandleBMControlSchemeInstanceOnDeviceLayoutCreated (BMDevice device, BMControlLayout layout)
	{
		Debug.Log("Layout created for device");
	}
	
	public void onJump(string state)
	{
		BrassMonkey.BMDevice device = MessageChannel.CurrentDevice;
		BMControlLayout layout = BMControlScheme.Instance.GetLayoutForDevice(device);
		BMDisplayObject bg = layout.GetDisplayObject("bg");
		BMDisplayObject text = layout.GetDisplayObject("text");
		
		Debug.Log("got the fire button "+state);
		// Any state other than "up" shows tex2 and "down!".
		if(state=="up")
		{
			bg.UpImage = tex1;
			text.text = "up!";
		}
		else
		{
			bg.UpImage = tex2;
			text.text = "down!";
		}
		
		BMConnection.getInstance().UpdateControlScheme(device);
	}
	
	public void onAccel(string state)
	{
		BrassMonkey.BMDevice device = MessageChannel.CurrentDevice;
		BMControlLayout layout = BMControlScheme.Instance.GetLayoutForDevice(device);
		BMDisplayObject jump = layout.GetDisplayObject("Jump");
		
		Debug.Log("got the accel button "+state);
		if(state=="up")
		{
			// Toggles on each release and ignores presses, so an update is sent only when
			// visibility changes.
			jump.hidden = !jump.hidden;
			BMConnection.getInstance().UpdateControlScheme(device);
		}
		
	}
}
