/*
 * Drives this object with the remote's d-pad and lets on-screen sliders and a toggle reshape that
 * pad. Start subscribes to layout creation. Any change rewrites the "Dpad" and "Status" elements
 * of the device layout and sends the scheme back to the phone, while Update reads the pad state
 * every frame.
 */
using UnityEngine;
using System;
using BrassMonkey;
using BrassMonkey.Devices;


public class dpadTest : MonoBehaviour
{

  public float deadZone = 0.25f;
  public int dpadSize = 180;
  public bool useCustomArt;

  public virtual void  Start()
  {
    BMConnection.getInstance().MessageHandler = this;
    BMControlScheme.Instance.OnDeviceLayoutCreated += this.OnLayout;
  }

  public virtual void OnLayout(object device, object layout)
  {
    this.UpdateLayout((BMControlLayout)layout);
  }

  public virtual void Update()
  {

    if (BMConnection.ControllerDevice != null)
    {

      DPadState dpad = BMConnection.ControllerDevice.DPad;

      float movement = 2 * Time.deltaTime;
      // Moves at 2 units per second on each axis; the pad's vertical value is negated before use.
      this.transform.Translate(dpad.horizontal * movement, -dpad.vertical * movement, 0);
    }
  }

  public virtual void UpdateLayout(BMControlLayout layout)
  {
    // The layout must contain elements named "Dpad" and "Status" for these settings to apply.
    BMDisplayObject dpadDisplayObject = layout.GetDisplayObject("Dpad");
    dpadDisplayObject.deadZone = deadZone;
    dpadDisplayObject.useCustomDpadImages = useCustomArt;
    // The size is divided by 480 for width and 320 for height, so 180 gives 0.375 by 0.5625.
    dpadDisplayObject.width = dpadSize / 480.0f;
    dpadDisplayObject.height = dpadSize / 320.0f;
    BMDisplayObject statusDisplayObject = layout.GetDisplayObject("Status");
    statusDisplayObject.text = String.Format("DeadZone Radius: {0} Size: {1}", deadZone, dpadSize);
  }

  public virtual void TryUpdateLayout()
  {
    TouchDevice device = BMConnection.ControllerDevice;
    // Without a connected device or a built layout nothing is sent; OnLayout applies the settings
    // once the layout appears.
    if (device != null && BMControlScheme.Instance.HasLayoutForDevice(device))
    {
      BMControlLayout layout = BMControlScheme.Instance.GetLayoutForDevice(device);
      UpdateLayout(layout);
      BMConnection.getInstance().UpdateControlScheme(device);
    }

  }

  public virtual void OnGUI()
  {
    GUI.Label(new Rect(25, 25, 200, 30), "Dead Zone Radius");
    deadZone = GUI.HorizontalSlider(new Rect(25, 50, 100, 30), deadZone, 0.0f, 1.0f);
    GUI.Label(new Rect(25, 75, 200, 30), "Dpad Size");
    // Slider values are truncated to whole numbers between 140 and 180.
    dpadSize = (int)GUI.HorizontalSlider(new Rect(25, 100, 100, 30), dpadSize, 140, 180);
    // GUI.changed is true only when a control moved during this pass, so the phone is updated only
    // on edits.
    if (GUI.changed)
      TryUpdateLayout();
  }

  public virtual void ToggleCustomArt(object state)
  {
    // Only the "up" state toggles, so one press flips the art once.
    if (object.Equals(state, "up"))
    {
      useCustomArt = !useCustomArt;
      TryUpdateLayout();
    }

  }

}
