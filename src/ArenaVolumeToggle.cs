/*
 * Toggle button that shows or hides the ArenaVolume singleton's object, and tints its own material
 * green when on and red when off.
 */
using UnityEngine;

public class ArenaVolumeToggle : ToggleButton
{
	public override void Start()
	{
		base.Start();
		// Assigned after base.Start() runs, so this value replaces any set there.
		buttonName = ButtonName.ARENABOUNDSTOGGLE;
	}
	
	public override void TurnedOn()
	{
		base.TurnedOn();
		ArenaVolume.me.gameObject.SetActive(true);
		gameObject.renderer.material.color = Color.green;
	}
	public override void TurnedOff()
	{
		base.TurnedOff();
		ArenaVolume.me.gameObject.SetActive(false);
		gameObject.renderer.material.color = Color.red;
		
	}
	public override string ToString()
	{
		return "[ArenaVolumeToggle]";
	}
}
