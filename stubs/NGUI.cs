// Stand-ins for the NGUI UI library's widgets the game uses (UIProgressBar, UISlider, UIToggle and
// the EventDelegate they call), written from how the game calls them so it builds and runs
// headless on .NET. As in NGUI: a widget whose value changes sets its static `current` to itself,
// runs the callbacks in onChange (e.g. SettingsScreen.SetMouseSensitivity), then puts `current` back.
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
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool state;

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
