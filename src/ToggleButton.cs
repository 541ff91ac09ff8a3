using UnityEngine;

/*
 * Intermediary class for toggle buttons. If your button is a toggle switch use this. It will persist
 * its state.
 */
public class ToggleButton : Button {
	
	public string prefName = string.Empty;
	public bool startState;
	public bool resetToDefault;
	private bool _state;
	public bool state
	{
		get
		{
			return _state;
		}
		set
		{
			if (_state != value) _state = Toggle();
		}
	}
	
	// Use this for initialization
	override public void Start () 
	{
		base.Start();
		
		TurnedOff();
	}

	public override bool OnButtonDown(int buttonNum=0, bool isTouch=false) 
	{
		if (base.OnButtonDown(buttonNum, isTouch)) 
		{
			state = !state;
			return true;
		}
		return false;
	}
	
	public virtual bool Toggle ()
	{
		//Toggle indeterminate stuff
		if (state) TurnedOff();
		else TurnedOn();
		
		
		
	    return !state; //Return OPPOSITE of state since we are returning the new state
	}

	//Toggle indeterminate stuff
	public virtual void TurnedOn ()
	{
	}

	//Toggle indeterminate stuff
	public virtual void TurnedOff ()
	{
		
	}
	
	public override string ToString () {
		return "[ToggleButton]";
	}
}
