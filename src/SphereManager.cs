using UnityEngine;
using BrassMonkey;
using BrassMonkey.IO;
using BrassMonkey.Devices;

/// <summary>
/// The SphereManager controls a couple of things, and is where you should put
/// code that applies to both of the spheres.  Each sphere can have one controller
/// attached, only one manager managing both.
/// </summary>
public class SphereManager : MonoBehaviour {
	
    //Cached references to our sphere scripts
	static protected SphereControl left, right;
	protected bool isPaused = false;
	
	void Start () 
	{
        //Caching the sphere scripts so we don't constantly need to grab them
		SphereControl[] search = FindObjectsOfType(typeof(SphereControl)) as SphereControl[];
		foreach(SphereControl current in search)
		{
			if(current.gameObject.name == "Player 1")
			{
				left = current;
			}
			else
			{
				right = current;
			}
		}
	    
        //Set up a callback so that we know when the primary (first connected device) has swapped
	    //this is so that you can manage hardware pausing via a gyroscope
	    BMConnection.getInstance().BMStatusChange += OnStatusChange;
		
        //Set up a callback for new devices connecting to update the internal fields of our sphere
		//script which make use of the touch device so we don't have to check for it dynamically
		BMConnection.getInstance().DeviceStateChange += OnDeviceStateChange;
	}
	
	/// <summary>
	/// Demo of translating Brass Monkey Controller status into Unity managed methods
	/// </summary>
	/// <param name="status"></param>
	/// <param name="device"></param>
	public void OnStatusChange(BMStatusEvent status, TouchDevice device)
	{
		switch(status)
		{
			case BMStatusEvent.PRIMARY_SWAPPED:
				if(left.device == device)
				{
					device.MessageHandler.Client = left;
				}
				else if(right.device == device)
				{
					device.MessageHandler.Client = right;
				}
				break;
			
			//These lines pause your application.  You would need to use
			//timeScale to gracefully pause animations as well
			case BMStatusEvent.PAUSED:
				isPaused = true;
				Time.timeScale = 0;
				break;
			
			//These lines resume your application.
			case BMStatusEvent.RESUMED:
				isPaused = false;
				Time.timeScale = 1;
				break;
		}
	}

    /// <summary>
    /// Update this instance.
    /// </summary>
	public void Update()
	{
		if(Input.GetKeyUp(KeyCode.L))
		{
			BMConnection.getInstance().showLog = !BMConnection.getInstance().showLog;
		}
		
		//Demo of how to invoke a Javascript method on the phone
		if(Input.GetKeyUp(KeyCode.T) && left.device != null)
        {
			left.device.MessageHandler.Call(left.device, "setReliabilityForTouch", new object[]{1,1});
		}
		
		//Hide the host app while V is held down
		if(Input.GetKeyDown(KeyCode.V))
		{
			
			BMConnection.getInstance().SetHostVisible(false);
		}
		else if(Input.GetKeyUp (KeyCode.V))
		{
			
			BMConnection.getInstance().SetHostVisible(true);
		}
	}
	
	public void OnGUI()
	{
	}
	
    /// <summary>
    /// Assigns a device to each sphere, setting the Client property of the
    /// MessageHandler we use to communicate with the Brass Monkey Controller
    /// app to our handlers in each sphere.
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="device"></param>
    /// <param name="fromState"></param>
    /// <param name="toState"></param>
	public void OnDeviceStateChange(INetConnection connection, BMDevice device, ConnectionState fromState, ConnectionState toState)
	{
		switch(toState)
		{
			//Not Implemented connection states
			case ConnectionState.FORCE_DISCONNECTED:
			case ConnectionState.CONNECTING:
			case ConnectionState.INITIALIZED:
				break;
			//The only non-default action state in this code is the connected state which
			//we use to assign out touch devices to spheres.
			case ConnectionState.CONNECTED:
				Debug.Log("GOT THE DEVICE STATE AS CONNECTED"+device);
				if(left.device == null)
				{
					left.device = device as TouchDevice;
					Debug.Log ("SET LEFT AS DEVICE: "+left.device);
				}
				else if(right.device == null)
				{
					right.device = device as TouchDevice;
				}
				break;
			//We just set the spheres to null for disconnected devices
			case ConnectionState.DISCONNECTED:
				if(left.device == device)
				{
					left.device = null;
				}
				else if(right.device == device)
				{
					right.device = null;
				}
				break;
		}
	}
}
