/*
 * Collects debug strings through the static DebugLog and, from OnGUI, shows either a small C
 * button or a window listing every collected string, with Clear and Hide Console buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConsoleGUI : MonoBehaviour {

	public static ConsoleGUI me; //instance of itself
	
	private bool showConsole = false; //turns console GUI on/off
	public Rect debugWindowRect = new Rect (0,150,400,400); //displays debugWindow GUI 
	private List<string> debugList = new List<string>(); //list of debug strings
	private int debugWinID = 1011; //debug window ID in GUI window system
	
	void Awake () {
		me = this;
	}
	
	void OnGUI () {
		if (showConsole) {
			debugWindowRect = GUILayout.Window (debugWinID, debugWindowRect, DebugConsoleWindow, "Debug Console");
		} else {
			// GUI.Button returns true only on a click, so a click opens the window; the button
			// sits at the window's stored corner.
			showConsole = GUI.Button (new Rect (debugWindowRect.x, debugWindowRect.y, 30, 30), "C");
		}
	}
	
	/// <summary>
	/// Relies on me, which Awake sets.
	/// </summary>
	public static void DebugLog (string message) {
		me.debugList.Add (message);
	}
	
	void DebugConsoleWindow (int winID) {
	
		GUILayout.BeginHorizontal (GUILayout.Height(50));
		if (GUILayout.Button("Clear", GUILayout.ExpandHeight(true))) {
			debugList.Clear();
		}
		
		if (GUILayout.Button("Hide Console", GUILayout.ExpandHeight(true))) {
			showConsole = false;
		}
		GUILayout.EndHorizontal();
		
		foreach (string msg in debugList) {
			GUILayout.Label(msg);
		}
		
	}
}
