using UnityEngine;

/**
* Collects data from DeviceInputAxes and makes it available to ControlBridge objects
*/
public class AxisAdapter<DataType>{
    /** The name that will be returned as a label in specialized calls to identify the source of this value. */
    public string name;
    /** The axis from which to collect raw values */
    public DeviceInputAxis<DataType> axis = null;

    /** Whether the resulting value should be given a negative sign */
    public bool invert = false;

    /** Whether the value should be scaled to the range of observed values */
    public bool dynamicMax = false;
    /** Clamps the output to min/max */
    public bool clampMin = false;
    public bool clampMax = false;
    public DataType min; // Minimum observed value
    public DataType max; // Maximum observed value
    public DataType sensitivity; // A multiplier applied to the output value. Set to one to leave unchanged.
    public DataType clampMinVal; // Lower cutoff for a clamped value.
    public DataType clampMaxVal; // Upper cutoff for a clamped value.

	public virtual bool Valid() {
		if (axis != null && !axis.idle) {
			return true;
		}
		return false;
	}

    public virtual DataType val {
        get {
            if (axis == null) {
                return default(DataType);
            }
            return axis.val;
        }
        set {
            if (axis != null) {
                axis.val = value;
            }
        }
    }
}

public class AxisAdapterVector2 : AxisAdapter<Vector2> {
    public bool invertX = false;
    public bool invertY = false;
    public override Vector2 val {
        get {
            Vector2 outputVal = Vector2.zero;
            if (axis != null) {
                outputVal = axis.val;
            }
            if (invert) {
                outputVal *= -1;
            }
            if (invertX) {
                outputVal.x *= -1;
            }
            if (invertY) {
                outputVal.y *= -1;
            }
            outputVal.x *= sensitivity.x;
            outputVal.y *= sensitivity.y;
            if (clampMin) {
                if (outputVal.x < clampMinVal.x) {
                    outputVal.x = clampMinVal.x;
                }
                if (outputVal.y < clampMinVal.y) {
                    outputVal.y = clampMinVal.y;
                }
            }
            if (clampMax) {
                if (outputVal.x > clampMaxVal.x) {
                    outputVal.x = clampMaxVal.x;
                }
                if (outputVal.y > clampMaxVal.y) {
                    outputVal.y = clampMaxVal.y;
                }
            }
            return outputVal;
        }
        set {
            axis.val = value;
        }
    }
}

// For mashing split float axes (euler angles, read from -180 to 180) into a vector2
public class AxisAdapterFloatToVector2 : AxisAdapter<Vector2> {
    public DeviceInputAxis<float> x = null;
    public DeviceInputAxis<float> y = null;

	public override bool Valid() {
		if ((x != null && !x.idle) || (y != null && !y.idle)) {
			return true;
		}
		return false;
	}

    public override Vector2 val {
        get {
            Vector2 outputVal = Vector2.zero;
            if (x != null) {
                outputVal.x = Mathf.DeltaAngle(0, x.val) * sensitivity.x;
            }
            if (y != null) {
                outputVal.y = Mathf.DeltaAngle(0, y.val) * sensitivity.y;
            }
            return outputVal;
        }
    }
}
