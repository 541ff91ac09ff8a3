/*
 * Extends the toggle so that turning on shows the onState texture and turning off shows offState
 * on this object's material.
 */
using UnityEngine;

public class TextureSwapToggle : ToggleButton {
	
	public Texture onState;
	public Texture offState;

	// Use this for initialization
	override public void Start () {
		base.Start ();
	}

	public override void TurnedOn ()
	{
		base.TurnedOn ();
		
		gameObject.renderer.material.mainTexture = onState;
	}
	
	public override void TurnedOff ()
	{
		base.TurnedOff ();
		
		gameObject.renderer.material.mainTexture = offState;
	}
}
