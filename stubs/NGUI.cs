// Stand-ins for the NGUI UI library's widgets the game uses (UIProgressBar, UISlider, UIToggle and
// the EventDelegate they call), written from how the game calls them so it builds and runs
// headless on .NET. As in NGUI: a widget whose value changes sets its static `current` to itself,
// runs the callbacks in onChange (e.g. SettingsScreen.SetMouseSensitivity), then puts `current` back.
// UICamera, on the widgets' camera, sends the mouse to the widget collider under it as NGUI's does
// (OnPress(true/false), OnDrag(delta), OnClick on a release over the pressed widget): a toggle flips
// on OnClick, a slider takes the mouse's place along its collider on OnPress and OnDrag.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public MonoBehaviour target;
    public string methodName;

    public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

    public void Execute()
    {
        if (target) target.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate del in list.ToArray()) if (del != null) del.Execute();
    }
}

public class UICamera : MonoBehaviour
{
    public static Camera currentCamera;
    public static Vector2 lastTouchPosition;

    GameObject pressed;

    void Update()
    {
        Vector2 mouse = Input.mousePosition;
        Vector2 delta = mouse - lastTouchPosition;
        currentCamera = camera;
        lastTouchPosition = mouse;
        RaycastHit hit;
        GameObject under = Physics.Raycast(camera.ScreenPointToRay(mouse), out hit, Mathf.Infinity, camera.cullingMask) ? hit.collider.gameObject : null;
        if (Input.GetMouseButtonDown(0))
        {
            pressed = under;
            if (pressed) pressed.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        }
        else if (pressed && Input.GetMouseButton(0) && delta != Vector2.zero)
            pressed.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
        if (pressed && Input.GetMouseButtonUp(0))
        {
            pressed.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            if (pressed == under) pressed.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            pressed = null;
        }
    }
}

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    float currentValue = 1f;

    // 0..1
    public float value
    {
        get { return currentValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (v == currentValue) return;
            currentValue = v;
            UIProgressBar before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }
}

public class UISlider : UIProgressBar
{
    void OnPress(bool pressed) { if (pressed) OnDrag(Vector2.zero); }

    void OnDrag(Vector2 delta)
    {
        Bounds box = collider.bounds;
        value = Mathf.InverseLerp(box.min.x, box.max.x, UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastTouchPosition).x);
    }
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool state;

    void OnClick() { value = !value; }

    public bool value
    {
        get { return state; }
        set
        {
            if (value == state) return;
            state = value;
            UIToggle before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }
}
