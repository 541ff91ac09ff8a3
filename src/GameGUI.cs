/*
 * Keeps a static instance so SetReadyMat can swap the ready material's texture between two images.
 */
using UnityEngine;

public class GameGUI : MonoBehaviour {
	
	public static GameGUI me;
	
	public Material readyMat;
	public Texture2D readyTex;
	public Texture2D notReadyTex;
	
	public string notReadyMsg = "Ready up!";
	public string readyMsg = "Waiting on Host!";
	

	void Awake(){
		me = this;
	}
	
	/// <summary>
	/// Requires Awake to have set me.
	/// </summary>
	public static void SetReadyMat(bool ready){
		me.readyMat.mainTexture = ready ? me.readyTex : me.notReadyTex;
	}
	
}
