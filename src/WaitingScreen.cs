/*
 * While it is the current screen, polls each frame and routes onward. It stays put during a
 * pending replay, goes to role select until setup is done, waits before the round until the server
 * sees everyone ready and moves to BeginScreen, and goes to the HUD once the round has started.
 */
using UnityEngine;
using System.Collections;

public class WaitingScreen : GUIScreen {

	public static WaitingScreen me;

	public override void Awake () {
		me = this;
		base.Awake ();
	}

	// Update is called once per frame
	public void Update () {
		if (GUIController.me.currentScreen == this) {
            if (GameController.replayID != null)
            {
                Debug.Log("Replay from waiting");
                // Do nothing, we are waiting for the replay to load assets
            }
            else if (!GameController.hasSetup) {
				GUIController.SwitchScreen(RoleSelectScreen.me, true);
			} else if (!GameController.RoundStarted) {
                if (Network.isServer && MultiplayerController.EverybodyReady)
					GUIController.SwitchScreen(BeginScreen.me, true);
			} else {
				GUIController.SwitchScreen(HUDScreen.me, true);
			}
		}
	}

	public override IEnumerator TransitionIn() {
		return base.TransitionIn ();
	}

	public override IEnumerator TransitionOut() {
		return base.TransitionOut();
	}

	public override void DoButtonUp (Button button, int buttonNum = 0, bool isTouch = false) {
		base.DoButtonUp (button, buttonNum, isTouch);
	}
}
