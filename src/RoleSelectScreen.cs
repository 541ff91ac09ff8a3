/*
 * Lets the player pick the runner or architect role. Either choice tells GameController which role
 * to use, marks setup done and moves to BeginScreen.
 */
using UnityEngine;
using System.Collections;

public class RoleSelectScreen : GUIScreen {

	public static RoleSelectScreen me;
    public Vector2 runnerButtonPos = new Vector2();
    public Vector2 architectButtonPos = new Vector2();

	

    public override void Awake() {

        me = this;

        base.Awake();
    }
	
	public override IEnumerator TransitionIn () {
		return base.TransitionIn ();
	}
	
	public override IEnumerator TransitionOut () {

		return base.TransitionOut ();
	}

	public override void DoButtonUp (Button button, int buttonNum = 0, bool isTouch = false) {
		
		base.DoButtonUp (button, buttonNum, isTouch);
		
		switch (button.buttonName) {
		case ButtonName.RUNNER:
			pickRunner();	
			break;
		case ButtonName.ARCHITECT:			
			pickArchitect();
			break;
		default:
			break;
		}
		
	}
		
	private void pickArchitect() {
        GameController.me.DEV_SelectArchitect();
		// WaitingScreen reads hasSetup and stops sending the player back to this screen once it is
		// true.
		GameController.hasSetup = true;
		GUIController.SwitchScreen(BeginScreen.me, true);
	}
	
	private void pickRunner() {
        GameController.me.DEV_SelectRunner();
		GameController.hasSetup = true;
        GUIController.SwitchScreen(BeginScreen.me, true);
	}
}
