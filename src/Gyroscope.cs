using UnityEngine;
//Make sure to include the library for Brass Monkey
using BrassMonkey;
using BrassMonkey.Devices;

/// <summary>
/// If your game uses continuous gyroscope data from the iPhone, you should use this example as a good
/// starting point for how to control your game with the Gyroscope.
/// </summary>
public class Gyroscope : MonoBehaviour {
	
	void Start () 
	{
		//Requesting the gyroscope data as its off by default, and we should only invoke it with it enabled!
		//We could have just called it here but this shows the capability callback.
		BMConnection.getInstance().CapabilitiesReceived += OnCaps;
	}
	
    /// <summary>
    /// Use this method to enable your gyroscope via Brass Monkey (most phones support this)
    /// </summary>
    /// <param name='device'>
    /// Device.
    /// </param>
    private void OnCaps(BMDevice device)
	{
        //Check to see if we can use the gyroscope, if so, then enable it for future use
		if(BMConnection.getInstance().HasCapability(device, BMCapability.GYRO))
		{
			BMConnection.getInstance().EnableGyro(device, true);
		}
	}

    /// <summary>
    /// Use this method to respond in game to the gyroscope events
    /// </summary>
	void Update()
	{ 
		TouchDevice device = BMConnection.ControllerDevice;
		//Check if the device is connected before we get its values
		if(device != null)
		{
			//Move the cube around relative to its position
			Vector3 pos = transform.position;
			//If the model shows the device standing on its bottom,
			//then assume this is how the device is stood in the room on a flat surface
			Vector3 gyro = device.Gyro;
			pos.x-=(10 * Time.deltaTime * gyro.z);
			pos.y+=(10 * Time.deltaTime * gyro.x);
			transform.position = pos * (1 - Time.deltaTime);
		}
	}
}
