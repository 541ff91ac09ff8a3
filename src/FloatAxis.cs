/*
 * Float axis that registers a change when a step exceeds idleThreshold.
 */
using UnityEngine;

public class FloatAxis : DeviceInputAxis<float>{
	public override float val{
		set{
			if (Mathf.Abs(_val - value) > idleThreshold) RegisterChange();
			_val = value;
		}
		get{
			return _val;
		}
	}
}
