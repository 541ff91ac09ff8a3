/*
 * Boolean axis that registers a change whenever the pressed state flips.
 */
using UnityEngine;

public class ButtonAxis : DeviceInputAxis<bool>{
	public ButtonAxis(){
		idleTime = 3;
	}
	
	public override bool val{
		set{
			if (_val != value) RegisterChange();
			_val = value;
		}
		get{
			return _val;
		}
	}
}
