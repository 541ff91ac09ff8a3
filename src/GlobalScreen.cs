/*
 * Holds an exit button, hidden at Awake, whose release quits the application.
 */
using UnityEngine;

public class GlobalScreen : GUIScreen
{
	public static GlobalScreen me;
    public GameObject exitButton;

	public GlobalScreen ()
	{		
	}

    public override void Awake()
    {
        me = this;
        base.Awake();
        exitButton.SetActive(false);
    }

	public override void DoButtonUp (Button button, int buttonNum = 0, bool isTouch = false)
	{
		base.DoButtonUp (button, buttonNum, isTouch);
		
		if(button.buttonName == ButtonName.EXIT)
		{
			// Quits only the built player; in the editor, Application.Quit has no effect.
			Application.Quit();
		}		
	}	
}
