/*
 * Declares a screen rect, an averaging window size and running-average fields for a frame-rate
 * display.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour{
    
	public Rect position = new Rect(10,10,100,20);
	
	public int averageNum = 5;
	public int runningCount = 0;
	
	public float runningAve = 0;
	
	private float[] nums;
	private float current = 0;
	private float cur = 0;
	
	private int pointer = 0;
}
