/*
 * Loads a requested scene behind a loading screen: the static LoadLevel switches to this screen,
 * which starts loading once and raises a flag until it transitions out.
 */
using System.Collections;
using UnityEngine;

public class LoadingScreen : GUIScreen {
	public string levelToLoad;
	private bool indicate, loadStarted;
	public static LoadingScreen me;
	
	public override void Awake () {
		me = this;
		indicate = false;
		loadStarted = false;
		
		base.Awake();
	}

    public override IEnumerator TransitionIn() {
		// loadStarted blocks a second load on repeated transitions until TransitionOut clears it.
		if(!loadStarted){
			indicate = true;
			Application.LoadLevel(levelToLoad);
			loadStarted = true;
        }
		return base.TransitionIn();
    }

    public override IEnumerator TransitionOut() {
		indicate = false;
		loadStarted = false;

        return base.TransitionOut();
    }

	/// <summary>
	/// Yields every frame while indicate is set, ending after TransitionOut.
	/// </summary>
	public IEnumerator LoadingIndication(){
        while (indicate) {
            yield return null;
        }
	}

    public static void LoadLevel(string levelName){
		if(!me){
			Debug.LogWarning("no load screen available for your request...");
			return;
		}
		me.levelToLoad = levelName;
		
		GUIController.SwitchScreen(me, true);
	}
}
