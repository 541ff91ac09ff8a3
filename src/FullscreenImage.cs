/*
 * Draws the image cropped to fill the whole screen unless VR mode is on.
 */
using UnityEngine;

public class FullscreenImage : MonoBehaviour {

	public Texture image;

	void OnGUI(){
		if(!VRController.me || (VRController.me && !VRController.VRMode)){
			GUI.DrawTexture(new Rect (0,0,Screen.width,Screen.height), this.image, ScaleMode.ScaleAndCrop);
		}
	}
}
