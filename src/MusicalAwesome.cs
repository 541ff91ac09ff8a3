/*
 * Drives visuals and pacing from music. Each frame the spectrum of archSource stretches this
 * object along X and sets the controller's roll speed. Once the grace period ends, realSource
 * starts playing, and from then on sc's horizSpeed is nudged every frame according to whether the
 * player's archiBall is nearer to sc than it was when the music began.
 */
using UnityEngine;

public class MusicalAwesome : MonoBehaviour {
	public static MusicalAwesome me;
	public TBController controller;
	/// <summary>
	/// source providing data
	/// </summary>
	public AudioSource archSource;
	/// <summary>
	/// source 
	/// </summary>
	public AudioSource realSource;
	public SLoopController sc;
	float distance;
	public float scDelta = 1f;
	public float coeff = 5f;
	public float fftcoeff = 1f;
	public float[] samples;
	public float[] FFTBands;
	
	bool musicStarted;
	
	void Start () {
		me = this;
	}
	
	void Update () {
		//from spectrum data to gameobject scale
		archSource.GetSpectrumData(samples, 0, FFTWindow.Triangle);
		// GetSpectrumData fills samples, whose length Unity requires to be a power of two from 64
		// to 8192. Only the first band is used here.
		transform.localScale = Vector3.one + Vector3.right*Mathf.Abs(samples[0])*coeff;
		
		
		// make architect ball spin with music
		if(controller){
			// Roll equals fftcoeff/16 minus the scaled first band: with fftcoeff 1 and a band
			// value of 0.05, z = 0.0625 - 0.05 = 0.0125.
			controller.rotationSpeed = new Vector3(controller.rotationSpeed.x,controller.rotationSpeed.y, fftcoeff/16f-samples[0]*fftcoeff);
			Debug.Log(controller.rotationSpeed);
		}
		
		if(!musicStarted && GameController.GracePeriodOver){
			// The start distance is captured once; every later frame compares against it.
			distance = (sc.transform.position - GameController.MyPlayer.archiBall.transform.position).magnitude;
			musicStarted =true;
			realSource.Play();
		}
		
		if(musicStarted){
			if(distance > (sc.transform.position - GameController.MyPlayer.archiBall.transform.position).magnitude){
				sc.horizSpeed-=scDelta;
			}
			else{
				sc.horizSpeed+=scDelta;
			}
		}
	}
}
