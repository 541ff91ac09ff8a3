using UnityEngine;
using System;
using System.Collections.Generic;
using BrassMonkey;
using BrassMonkey.IO;

/// <summary>
/// This example shows how to set up your own custom in game menu handling
/// using Brass Monkey.  By default your game menu receives callbacks just like
/// your in game code does.  There are flags that you can pass to Brass Monkey
/// when you connect that allow you to not use it for your game but instead use
/// your own.
/// </summary>
public class DemoMenu : MonoBehaviour
{
    //A list of things you can select via your touch device
	public List<SelectableElement> elements;
	
    //The index of the selected element in our selectable list
	public int selectedIndex = 0;
	
    //A test GUI style
	public GUISkin skin;
	
    //A string that displays things about what is going on
	public string output = string.Empty;

	void Awake(){
		
		//Require Brass Monkey Controller Server versions 1.0.0
		SettingsManager.SetRequiredVersion(new Version(1, 0, 0));
	}

	void Start ()
	{
        //Create a list off possible selection options
		elements = new List<SelectableElement>();
		
        //Each menu item is linked to a method that will be called
        //when you click it with your touch device
		elements.Add(new BMButton (this, "About Brass Monkey", new Rect (10, 10, 200, 20), ButtonPressOne));
		elements.Add(new BMButton (this, "About this App", new Rect (10, 40, 200, 20), ButtonPressTwo));
		elements.Add(new BMButton (this, "Get Brass Monkey", new Rect (10, 70, 200, 20), ButtonPressThree));
		elements.Add(new BMTextField (this, "Player Name", new Rect (10, 100, 200, 20)));
		elements.Add(new BMSlider (this, "Sensitivity", new Rect (10, 130, 200, 40)));
		
		//Instead of our script getting all of our callbacks, we will have
		//the BMConnection class get out callbacks so we can do dynamic assignments
		BMConnection.getInstance().MessageHandler = this;
		
		//Get messages from the connection about control mode when new devices connect
		BMConnection.getInstance().DeviceStateChange += OnDeviceStateChange;
	 }
	 
	 void ButtonPressOne()
	 {
		output = "Brass Monkey is great!";
	 }
	 
	 void ButtonPressTwo()
	 {
		output = "This app shows how to make your own menu!";
	 }
	 
	 void ButtonPressThree()
	 {
		output = "http://www.phonepad.example";
	 }
	 
	 public void OnDeviceStateChange(INetConnection connection, BrassMonkey.BMDevice device, ConnectionState fromState, ConnectionState toState)
	 {
		switch(toState)
		{
			case ConnectionState.CONNECTED:
				//This tells the BMConnection class that we are not going to handle all our own javascript related
				//callbacks and instead want the Brass Monkey system to handle invoke.
				BMConnection.getInstance().SetControlMode(device, ControlMode.MENU, string.Empty);
				break;
		}
	 }
	 
	 public void SelectNext()
	 {
        //Remove focus from our current item
		elements[selectedIndex].LoseFocus();
		
        //Move to the next item, unless its the end of the list
		selectedIndex++;
		if(selectedIndex >= elements.Count)
		{
            //Loop around to the starting index
			selectedIndex = 0;
		}
		
        //Set our new item to focus
		elements[selectedIndex].Focus();
	}
	
	 public void SelectPrevious()
	 {
        //Remove focus from our current item
		elements[selectedIndex].LoseFocus();
		
		//Move to the next previous
		selectedIndex--;
		if(selectedIndex < 0)
		{
            //Loop around to the end of the list
			selectedIndex = elements.Count-1;
		}
		
        //Set our new item to focus
		elements[selectedIndex].Focus();
	}
	 
	public void onNavigationString(string navstring)
	{
		switch(navstring)
		{
			case SelectDirection.ACTIVATE:
				elements[selectedIndex].Activate();
			break;
			
			case SelectDirection.RIGHT:
			case SelectDirection.DOWN:
				SelectNext();
			break;
			
			case SelectDirection.LEFT:
			case SelectDirection.UP:
				SelectPrevious();
			break;
		}
	}
	
    public void SelectItem(SelectableElement element)
    {
        selectedIndex = elements.IndexOf(element);
    }
	
	void OnGUI()
	 {
		GUI.skin = skin;
		GUILayout.Space (20);
		GUILayout.BeginHorizontal ();
		GUILayout.Space (10);
		if (BMConnection.ControllerDevice == null) {
			GUILayout.Label ("Waiting for device to connect");
		} else {
			GUILayout.Label(BMConnection.ControllerDevice.GetDeviceName ());
		}
		GUILayout.EndHorizontal ();
		GUILayout.BeginArea (new Rect (0, 40, 300, 400));
		foreach (SelectableElement current in elements) {
			current.Draw ();
		}
		GUI.FocusControl("focus");
		GUILayout.EndArea ();
	
	    GUI.Label(new Rect(300,20,500,30), output);
	 }
}
