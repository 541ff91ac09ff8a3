using UnityEngine;
using BrassMonkey;

/// <summary>
/// These are very simple classes that show how to make a GUI to handle handle focus,
/// select, and activate states.  There is no javascript or camera reference yet.
/// </summary>
public class SelectableElement
{
	protected string label;
	protected ButtonActivate activate;
	public DemoMenu form;
	public Rect rect;

	public bool isSelected {get;set;}
	
    /// <summary>
    /// The basic virtual implementation of Focus, this should be overridden
    /// when implementing your own SelectableElement class.
    /// </summary>
    public virtual void Focus()
	{
		isSelected = true;
		form.output = "Over "+label;
	}
	
    /// <summary>
    /// The basic virtual implementation of lose Focus, this should be overridden
    /// when implementing your own SelectableElement class.
    /// </summary>
    public virtual void LoseFocus()
	{
		isSelected = false;
	}
	
    /// <summary>
    /// The basic virtual implementation of Draw, this should be overridden
    /// when implementing your own SelectableElement class.
    /// </summary>
    public virtual void Draw()
	{
		if(object.ReferenceEquals(this, form.elements[form.selectedIndex]))
		{
			GUI.SetNextControlName("focus");
		}
	}
	
    /// <summary>
    /// The basic virtual implementation of Activate, this should be overridden
    /// when implementing your own SelectableElement class.
    /// </summary>
    public virtual void Activate()
	{
		if(activate != null)
		{
			activate();
		}
	}
}

/// <summary>
/// This is an example of rendering a slider that is selectable via
/// the methods defined on the SelectableElement base class in 
/// combination with the receiving Brass Monkey onNavigationString method
/// and your app handling movement select decisions
/// </summary>
public class BMSlider:SelectableElement
{
	public float percent = 0.5f;
	
	public BMSlider(DemoMenu form, string label, Rect sizing)
	{
		this.form = form;
		this.label = label;
		rect = sizing;
	}
	
    /// <summary>
    /// The implementation of Draw, renders the text of the lebel and the 
    /// slider.  Includes forwarding the call to the base class.
    /// </summary>
    public override void Draw()
	{
		base.Draw();
		
		GUI.Label(rect, label);
		rect.y+=16;
			percent = GUI.HorizontalSlider(rect, percent, 0f, 1f);
		rect.y-=16;
	}
	
    /// <summary>
    /// The specific BMSlider implementation of onNavigationString this method is invoked
    /// from the SelectDirection.RIGHT or SelectDirection.LEFT directions until focus is lost.
    /// </summary>
    /// <param name='navstring'>
    /// Navstring.
    /// </param>
    public void onNavigationString(string navstring)
	{
		switch(navstring)
		{
			case SelectDirection.RIGHT:
				percent+= 0.05f;
				break;
			case SelectDirection.LEFT:
				percent-= 0.05f;
				break;
			default:
				form.onNavigationString(navstring); 
				break;
		}
		
		//Keep it where it should be
		percent = Mathf.Clamp01(percent);
		
		//Tell the user the value
		form.output = "Slider Value: "+percent.ToString("F2");
	}
	
    /// <summary>
    /// Bridges into the base class, we redefine focus here because we want to indicate
    /// that we want to execute the onNavigationString method when we are in focus.
    /// </summary>
    public override void Focus()
	{
		base.Focus();
		BMConnection.ControllerDevice.Client = this;
	}
	
    /// <summary>
    /// In addition to bubbling into the base class, our focus changes the jscript
    /// invocation from our text field back into the form, since we don't care about the 
    /// input anymore.
    /// </summary>
    public override void LoseFocus()
	{
		base.LoseFocus();
		BMConnection.ControllerDevice.Client = form;
	}
}

/// <summary>
/// This class is displaying and managing using a text field.
/// It takes advantage of the core Brass Monkey Controller functions to
/// acquire a text field input from your phone.
/// </summary>
public class BMTextField:SelectableElement
{
	public BMTextField(DemoMenu form, string label, Rect sizing)
	{
		this.form = form;
		this.label = label;
		rect = sizing;
	}
	
	public override void Activate ()
	{
		//Tell the brass monkey app that we want a text field
		BMConnection.getInstance().SetControlMode(BMConnection.ControllerDevice, ControlMode.TEXT, label);
		//set ourselves as the manager of the server side javascript invocation for key presses
		BMConnection.ControllerDevice.Client = this;
		form.output = "Editing Player Name";
	}
	
    /// <summary>
    /// The BMTextField implementation of draw, just draws the current
    /// text value we are displaying.
    /// </summary>
    public override void Draw ()
	{
		base.Draw();
		label = GUI.TextField(rect, label);
	}

    /// <summary>
    /// Responds to the server side javascript for key presses that we registerd
    /// to be handled by in the Activate method.  It removes redeclared backspaces,
    /// stops editing when a new line is entered and passes the string back to the form.
    /// </summary>
    /// <param name='key'>
    /// Key.
    /// </param>
    public void onKeyString(string key)
	{
		if(string.IsNullOrEmpty(key))
		{
			if(label.Length > 0)
			{
				label = label.Substring(0, label.Length -1);
			}
		}
         //We are using this specific string as our cue to release
		//focus since thats what the Brass Monkey App does, triggering type
		//goes back to empty and returns focus to the form.
		else if(key == "\n")
		{
			BMConnection.ControllerDevice.Client = form;
			BMConnection.getInstance().SetControlMode(BMConnection.ControllerDevice,
				ControlMode.MENU, string.Empty);
		}
		else
		{
			label += key;
		}
	}
}

/// <summary>
/// A simple button that uses the callback mechanism of SelectableElement to delegate its action
/// </summary>
public class BMButton:SelectableElement
{
	public BMButton(DemoMenu form, string label, Rect sizing, ButtonActivate activate)
	{
		this.activate = activate;
		this.form = form;
		rect = sizing;
		this.label = label;
	}
	
    /// <summary>
    /// Draws a button GUI element and handles click events.  In modern terms this would be considered a UI controler.
    /// </summary>
    public override void Draw ()
	{
		base.Draw();
		if(GUI.Button(rect, label))
		{
			Activate();
		}
	}
}
