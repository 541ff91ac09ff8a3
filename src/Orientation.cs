using UnityEngine;
//Make sure to include the library for Brass Monkey
using BrassMonkey;
using BrassMonkey.Devices;

/// <summary>
/// If you would like to use the iPhone in your game as a simple spinner, you can use this
/// code as a starting point as it shows how to use the device gyrosssscope to preform 
/// 3D rotations in the game from the device.
/// </summary>
public class Orientation : MonoBehaviour {
	
	void Start () 
	{
		//Requesting the gyroscope data as its off by default, and we should only invoke it with it enabled!
		//We could have just called it here but this shows the capability callback.
		BMConnection.getInstance().CapabilitiesReceived += OnCaps;
	}
	
    /// <summary>
    /// Use this method to enable your orientation via Brass Monkey (most phones support this)
    /// </summary>
    /// <param name='device'>
    /// Device.
    /// </param>
    private void OnCaps(BMDevice device)
	{
        //Check to see if we can use the orientation, if so, then enable it for future use
		if(BMConnection.getInstance().HasCapability(device, BMCapability.ORIENTATION))
		{
			BMConnection.getInstance().EnableOrientation(device, true);
		}
	}

    /// <summary>
    /// Use this method to respond in game to the orientation events
    /// </summary>
    void Update()
    {
        //Obtain a handle to the device
        TouchDevice device = BMConnection.ControllerDevice;
        //Check if we have a device before obtaining its value
        if (device != null)
        {
            //Get the rotations of the phone
            Quaternion rot = device.Orientation;
            //We must further convert these values to go from a
            //right hand to a left hand coordinate system.
            rot.x *= -1;
            rot.z *= -1;
            //Apply to the object we are supposed to rotate
            transform.rotation = rot;
        }
    }
}
