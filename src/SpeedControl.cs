/*
 * Each frame sets the target's speed to baseSpeed times the slider value.
 */
using UnityEngine;

public class SpeedControl : MonoBehaviour {
	
	public ArchitectBall target;
	public float baseSpeed;
	public FingerSlider slider;
	void Update () {
		target.speed = baseSpeed * slider.SliderValue;
		
	}
}
