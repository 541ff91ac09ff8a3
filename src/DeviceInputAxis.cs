using UnityEngine;

/*
 * All raw axis inputs derive from DeviceInputAxis
 */

/**
* Defines the class which all other specialized axes inherit from.
* Subclasses extend this definition to handle different types of data.
*/
public abstract class DeviceInputAxis<ValueType>{
    /** A name that is used to identify this control in specialized debug calls. */
    public string name;
    public float idleThreshold = 0;
    // The amount of time, in seconds, that an axis must remain unchanged for it to be considered idle
    public float idleTime = .05f;
    // The amount of time, in seconds, that the axis must change consistently before being considered "active"
    public float changeTime = .05f;
    // Records the system time the last time this axis changed.
    public float lastChangeTime;
    protected float changeStartTime;
    public bool changeStarted;
    protected bool consistentChange;

    // The most recently recorded value of this axis.
    protected ValueType _val = default(ValueType);
    public virtual ValueType val {
        get {
            return _val;
        }
        set {
            _val = value;
        }
    }
    // NO CHANGE
    // REGISTERCHANGE
    // CHANGE STARTS ,TIME STARTS
    // IDLE
    // NOCHANGE
    // REGISTERCHANGE
    // time check
    // CHANGE FINISHES
    //(changeStarted = false) IDLE
    // (callbackCheck val = true)
    public bool idle {
        get {
            if (!consistentChange) {
                return true;
            }

            if (Time.time - lastChangeTime > idleTime) {
                consistentChange = false;
                changeStarted = false;
                return true;
            }

            return false;
        }
    }

    protected void RegisterChange() {
        if (!changeStarted) {
            changeStarted = true;
            changeStartTime = Time.time;
        }

        if (Time.time - changeStartTime < changeTime) {
            consistentChange = true;
        }

        lastChangeTime = Time.time;
    }
}

/**
* QuaternionAxis concrete subclass of DeviceInputAxis. Stores and derives a Quaternion
*/

public class QuaternionAxis : DeviceInputAxis<Quaternion>{
    public FloatAxis eulerX;
    public FloatAxis eulerY;
    public FloatAxis eulerZ;
    public FloatAxis pitch;
    public FloatAxis roll;
    public FloatAxis yaw;

    public override Quaternion val {
        get {
            return _val;
        }
        set {
            if(value.IsZero()){
                // Unity doesn't seem to be able to handle some quaternion operations on 0
                return;
            }
            if(Quaternion.Angle(_val, value) > idleThreshold) {
                RegisterChange();
            }
            // calls the base method
            base.val = value;
            if(eulerX != null) {
                eulerX.val = value.eulerAngles.x;
            }
            if(eulerY != null) {
                eulerY.val = value.eulerAngles.y;
            }
            if(eulerZ != null) {
                eulerZ.val = value.eulerAngles.z;
            }
            if(pitch != null) {
                pitch.val = value.Pitch();
            }
            if(roll != null) {
                roll.val = value.Roll();
            }
            if(yaw != null) {
                yaw.val = value.Yaw();
            }

            _val = value;
        }
    }
}

/**
* Vector3Axis concrete subclass of DeviceInputAxis. Stores and derives a Vector3
*/
public class Vector3Axis : DeviceInputAxis<Vector3>{
    public FloatAxis x;
    public FloatAxis y;
    public FloatAxis z;

    public override Vector3 val {
        get {
            return base.val;
        }
        set {
            if (( _val - value ).magnitude > idleThreshold) {
                RegisterChange();
            }
            base.val = value;

            if(x != null) {
                x.val = value.x;
            }
            if(y != null) {
                y.val = value.y;
            }
            if(z != null) {
                z.val = value.z;
            }
        }
    }
}

/**
* Vector2Axis concrete subclass of DeviceInputAxis. Stores a Vector2, and provides FloatAxes that refer to the components of the same vector.
*/
public class Vector2Axis : DeviceInputAxis<Vector2>{
    public FloatAxis x = new FloatAxis();
    public FloatAxis y = new FloatAxis();
    public override Vector2 val {
        get {
            return _val;
        }
        set {
            if((_val - value).magnitude > idleThreshold) {
                RegisterChange();
            }
            _val = value;
            if (x != null) {
                x.val = value.x;
            }
            if (y != null) {
                y.val = value.y;
            }
        }
    }
}
