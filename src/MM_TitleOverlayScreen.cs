/*
 * Main-menu title overlay whose buttons switch to the settings or login screen, and whose "back"
 * button calls SwitchScreen with no target. Awake publishes the instance as me before the base
 * setup runs.
 */
using UnityEngine;

public class MM_TitleOverlayScreen : GUIScreen {

    public Collider titleBox;

    public static MM_TitleOverlayScreen me;
	
	public override void Awake () {

        me = this;

		base.Awake ();

        
	}
	
	public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false) {
        base.DoButtonUp(button, buttonNum, isTouch);

        switch (button.buttonNameString)
        {
            case "settings":
                GUIController.SwitchScreen(MM_SettingsScreen.me, true);
                break;
            case "login":

                GUIController.SwitchScreen(MM_LoginScreen.me, true);

                break;
            case "back":
                GUIController.SwitchScreen();
                break;
        }
		
	}
}
