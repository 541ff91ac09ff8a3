using UnityEngine;
using System;
using BrassMonkey;
using BrassMonkey.IO;


/// <summary>
/// This example is a copy of the ControlSchemeTest.cs but includes using a bunch of button objects.
/// an event to update the buttons when the device layout is complete, and a method to shuffle the cards.
/// </summary>
public class CardGame : MonoBehaviour {
	public Texture2D tex1;
	public Texture2D tex2;
	public Texture2D[] textures;
	
	
	void Start () {
		// Simple example of connecting to event
		BMControlScheme.Instance.OnDeviceLayoutCreated += HandleBMControlSchemeInstanceOnDeviceLayoutCreated;
		
		//Set for consistent re-deleveries of javascript methods that are declared!
		BMConnection.getInstance().MessageHandler = this;
	}

    /// <summary>
    /// Once the control scheme has been loaded, update your display objects however you need to using appropriately
    /// named display objects as per the BMControlScheme.xml file in the devs game on the control server
    /// </summary>
    /// <param name="device"></param>
    /// <param name="layout"></param>
	void HandleBMControlSchemeInstanceOnDeviceLayoutCreated (BMDevice device, BMControlLayout layout)
	{
		Debug.Log("Layout created for device");
		ShuffleLayout(layout);
	}
	
    /// <summary>
    /// This method is an example of shuffling the images on all the display objects for the device component in some way
    /// </summary>
    /// <param name="layout"></param>
    private void ShuffleLayout(BMControlLayout layout)
    {
        System.Random rand = new System.Random();
        for (int i = 1; i <= 5; i++)
        {
            BMDisplayObject card = layout.GetDisplayObject("Card" + i);
            card.UpImage = textures[rand.Next(textures.Length)];
        }
    }
	
	public void onShuffle(string state)
	{
		
		BMDevice device = MessageChannel.CurrentDevice;
		BMControlLayout layout = BMControlScheme.Instance.GetLayoutForDevice(device);
		
		Debug.Log("got the fire button "+state);
		if(state=="up")
		{
			ShuffleLayout(layout);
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
			jump.hidden = !jump.hidden;
			BMConnection.getInstance().UpdateControlScheme(device);
		}
		
	}
}
