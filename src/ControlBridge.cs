/**
 * ControlBridge provides a generalized way to retrive a value for a particular control function from multiple devices.
 */

using UnityEngine;

/// <summary>
/// Serves one control value from a chain of bridges. Each bridge holds one adapter and an optional
/// fallback. GetVal decides whether this bridge or some bridge further down the chain supplies the
/// value, and the active flag records that choice between calls.
/// </summary>
public class ControlBridge<DataType> {
    public string name;
    public bool dynamicMax;
    public bool clampMin;
    public bool clampMax;
    public DataType min;
    public DataType max;
    public DataType sensitivity;
    public DataType clampMinVal;
    public DataType clampMaxVal;
    public AxisAdapter<DataType> axis = null;
    // Tracks whether the most recent value came from this bridge or from a fallback
    public bool active = false;
    // Calls fallback method if this bridge's axis is flat or missing.
    public ControlBridge<DataType> fallback = null;

    // Takes the old value and returns a new one. Any changes should be done by modifying AxisAdapters within the ControlBridge object.
    public virtual DataType GetVal(DataType oldVal) {
        // When the own adapter is missing or idle, any valid bridge anywhere in the fallback chain
        // takes over and clears active. If nothing in the chain is valid but this bridge was
        // active, it keeps reading its own idle adapter. For example, if the mouse is still and
        // the gamepad stick moves, control passes to the gamepad.
        if (fallback != null) {
            if ((axis != null && !axis.Valid()) || axis == null) {
                if (fallback.Valid(true)) {
                    active = false;
                }

                if (!active) {
                    return fallback.GetVal(oldVal);
                }
            }
        }

        // This is reached with no adapter only when there is no fallback, or when active is still
        // set. The caller then gets the type's default value.
        if (axis == null) {
            return default(DataType);
        }
        if (!active && axis.Valid()) {
            active = true;
        }
        return ProcessInput(oldVal, axis);
    }

    /// <summary>
    /// The base version ignores oldVal and returns the adapter's value as is.
    /// </summary>
    protected virtual DataType ProcessInput(DataType oldVal, AxisAdapter<DataType> axis) {
        return axis.val;
    }

    /// <summary>
    /// Without recursive, only this bridge's own adapter counts. With it, the first valid bridge
    /// down the chain also makes this return true.
    /// </summary>
    public virtual bool Valid(bool recursive = false) {
        if (axis != null && axis.Valid()) {
            return true;
        }

        if (recursive && fallback != null) {
            return fallback.Valid(true);
        }

        return false;
    }
}



/// <summary>
/// The new axis field hides the base Quaternion adapter. Assignments made through a reference of
/// this type or a subclass set the Vector2 adapter, which subclasses read. horiz and vert hold the
/// latest yaw and pitch pieces.
/// </summary>
public class SplitQuaternionBridge : ControlBridge<Quaternion> {
    new public AxisAdapter<Vector2> axis = null;
    public Quaternion horiz = Quaternion.identity;
    public Quaternion vert = Quaternion.identity;
}



public class JoyStickRotation : ControlBridge<Quaternion> {
    new public AxisAdapter<Vector2> axis = null;

    /// <summary>
    /// Checks the Vector2 adapter instead of the hidden base one.
    /// </summary>
    public override bool Valid(bool recursive) {
        if (axis != null && axis.Valid()) {
            return true;
        }

        if (recursive && fallback != null) {
            return fallback.Valid(true);
        }

        return false;
    }
}

/// <summary>
/// Turns 2D input into a turning rate that persists. Each call adds a small rotation to the step
/// quaternions, and the whole step is applied every frame. The object therefore keeps turning at
/// the accumulated rate until opposite input reduces it.
/// </summary>
public class RatchetVector2QuaternionBridge : SplitQuaternionBridge {
    float maxTimeStep = .01f;


    /// <summary>
    /// Static, so every instance shares and accumulates into the same steps.
    /// </summary>
    private static Quaternion horizStep = Quaternion.identity;
    private static Quaternion vertStep = Quaternion.identity;

    public static float ConstantRotationX
    {
        get
        {
            // eulerAngles reports 0 to 360, so a small leftward step shows as a value near 360,
            // not as a negative one.
            return horizStep.eulerAngles.y;
        }
    }

    public static float ConstantRotationY
    {
        get
        {
            return vertStep.eulerAngles.x;
        }
    }

    public RatchetVector2QuaternionBridge() {
        // Constructing any instance zeroes the steps shared by all instances.
        horizStep = vertStep = Quaternion.identity;
    }

    /// <summary>
    /// Works like the base GetVal, but returns identity when there is no adapter. Because it passes
    /// the Vector2 field, the Vector2 overload of ProcessInput below is the one called.
    /// </summary>
    public override Quaternion GetVal(Quaternion oldVal) {
        if (fallback != null) {
            if ((axis != null && !axis.Valid()) || axis == null) {
                if (fallback.Valid(true)) {
                    active = false;
                }

                if (!active) {
                    return fallback.GetVal(oldVal);
                }
            }
        }

        if (axis == null) {
            return Quaternion.identity;
        }
        if (!active && axis.Valid()) {
            active = true;
        }
        return ProcessInput(oldVal, axis);
    }

    protected Quaternion ProcessInput(Quaternion oldVal, AxisAdapter<Vector2> axis) {

        {
            // Frame time is capped at maxTimeStep, which is 0.01 s. With y = 3 and a frame of
            // 0.016 s, the step changes by -0.03° (+0.03° when inverted).
            vertStep *= Quaternion.Euler((PlayerController.invertVerticalMovement ? -1 : 1)  * -axis.val.y * Mathf.Clamp(Time.deltaTime, 0, maxTimeStep), 0, 0);
            // The angle is read in the 0 to 360 range. Values between the limit and 180 are
            // positive overshoot, and values between 180 and 360 minus the limit are negative
            // overshoot. With a limit of 3.5, 4° becomes 3.5° and 355° becomes -3.5°.
            if (vertStep.eulerAngles.x > clampMaxVal.y && vertStep.eulerAngles.x < 180) {
                vertStep = Quaternion.Euler(clampMaxVal.y, 0, 0);
            }
            if (vertStep.eulerAngles.x < -clampMaxVal.y || (vertStep.eulerAngles.x < 360 - clampMaxVal.y && vertStep.eulerAngles.x > 180)) {
                vertStep = Quaternion.Euler(-clampMaxVal.y, 0, 0);
            }

            vert *= vertStep;

            horizStep *= Quaternion.Euler(0, axis.val.x * Mathf.Clamp(Time.deltaTime, 0, maxTimeStep), 0);
            if (horizStep.eulerAngles.y > clampMaxVal.x && horizStep.eulerAngles.y < 180) {
                horizStep = Quaternion.Euler(0, clampMaxVal.x, 0);
            }
            if (horizStep.eulerAngles.y < -clampMaxVal.x || (horizStep.eulerAngles.y < 360 - clampMaxVal.x && horizStep.eulerAngles.y > 180)) {
                horizStep = Quaternion.Euler(0, -clampMaxVal.x, 0);
            }

            horiz *= horizStep;

            return oldVal * vertStep * horizStep;
        }
    }

    public override bool Valid(bool recursive) {
        // Stays valid while active, even if the adapter is idle, because the stored step still
        // turns the object.
        if (axis != null && axis.Valid() || active) {
            return true;
        }

        if (recursive && fallback != null) {
            return fallback.Valid(true);
        }

        return false;
    }
}

public class TwoAxisRotation : SplitQuaternionBridge {
    /// <summary>
    /// Adds no ratchet state. The adapter value is converted directly into this frame's yaw and
    /// pitch.
    /// </summary>
    public override Quaternion GetVal(Quaternion oldVal) {
        if (fallback != null) {
            if ((axis != null && !axis.Valid()) || axis == null) {
                if (fallback.Valid(true)) {
                    active = false;
                }

                if (!active) {
                    return fallback.GetVal(oldVal);
                }
            }
        }

        if (axis == null) {
            return Quaternion.identity;
        }
        if (!active && axis.Valid()) {
            active = true;
        }
        return ProcessInput(oldVal, axis);
    }

    protected Quaternion ProcessInput(Quaternion oldVal, AxisAdapter<Vector2> axis) {
        // An all-zero quaternion (tested by IsZero) is replaced with identity before being
        // composed with anything.
        if (oldVal.IsZero()) {
            oldVal = Quaternion.identity;
        }
        horiz = Quaternion.Euler(0, axis.val.x, 0);
        // The y input is negated unless vertical movement is inverted. The rotation applies once
        // per call, so a stick held at x = 1 with sensitivity 5 turns 5° every frame.
        vert = Quaternion.Euler((PlayerController.invertVerticalMovement ? 1: -1) * axis.val.y, 0, 0);

        return oldVal * horiz * vert;
    }

    public override bool Valid(bool recursive) {
        if (axis != null && axis.Valid()) {
            return true;
        }

        if (recursive && fallback != null) {
            return fallback.Valid(true);
        }

        return false;
    }
}
