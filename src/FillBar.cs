/*
 * Bar that drives a second GUIBar as its fill. Each frame, when scaleFillBar is set, it stretches
 * the fill's first section to barPercent; UpdateFillBar instead toggles the fill's sections on and
 * off.
 */
using System.CodeDom;
using UnityEngine;

public class FillBar : GUIBar
{
	public GUIBar guiFillBar;
	public bool  scaleFillBar = true;

	public FillBar() {}
	public float barPercent = 1;

	public override void Start () {
		base.Start ();
		

		
	}

	void Update() {
		if(scaleFillBar) {
			UpdateFillBarScale(barPercent);
		}
		
	}

	public void UpdateFillBar(float percent) {
		guiFillBar.SetDisplay(percent);
	}
	public void UpdateFillBarScale(float percent) {
		guiFillBar.ScaleDisplay(percent);
	}

	
}
