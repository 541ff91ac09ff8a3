/*
 * Plays engine sound for the local human runner's car: a base tone whose pitch rises as the pop
 * interval shortens, and two pop clips repeated on that interval. A car with no runner on its
 * grandparent, or one driven by AI, removes its sources and this component at start.
 */
using UnityEngine;

public class CarAudio : MonoBehaviour {
	
	public AudioSource baseSound;
	public AudioSource popPart1;
	public AudioSource popPart2;
	public float engineInterval = 0.3f;
	bool engineStarted = false;
	int maxSpeed = 250;
	float minEngineInterval = 0.05f, maxEngineInterval = 0.5f;
	int wins = 0;
	float lastTime;
	bool playedPop;
	float popVariation = 0.1f;
	TBChar runner;
	bool isLocalPlayer;

	// Use this for initialization
	void Start () {
		lastTime = Time.time;
		// Pitch is 3 − 5 × interval, e.g. 0.3 gives 1.5, 0.05 gives 2.75 and 0.5 gives 0.5.
		baseSound.pitch = 3 - engineInterval * 5;
		popPart1.volume = engineInterval * 2.5f - 0.1f;
		popPart2.volume = engineInterval * 2.5f;
		runner = transform.parent.parent.GetComponent<TBChar>();
		if(runner != null){
			isLocalPlayer = true;
		}else{
			isLocalPlayer = false;
			engineInterval = 0.4f + Random.Range(-0.2f, 0.2f);
		}
		if(runner == null || runner.ball.aiDriven){
			Destroy(this.baseSound);
			Destroy(this.popPart1);
			Destroy(this.popPart2);
			Destroy (this);
			return;
		}
	}
	
	public void StartEngine(){
		baseSound.Play ();
		engineStarted = true;
	}
	
	public void StopEngine(){
		baseSound.Stop ();
		engineStarted = false;
		wins++;
	}
	
	// Update is called once per frame
	void Update () {
		if(GameController.MyPlayer == null){
			return;
		}
		if(!GameController.MyPlayer.IsArchitect){
			if(GameController.RoundStarted && !engineStarted && !GameController.CurrentRound.RoundOver){
				StartEngine();
			}
			if(GameController.CurrentRound.RoundOver){
				StopEngine();
			}
			if(isLocalPlayer){
				if(GameController.MyPlayer.character.falling){
					engineInterval = minEngineInterval;
				}else{
					// The interval is 0.5 − 0.45 × (horizontal speed / maxSpeed). Lerp clamps its
					// factor, so the interval stays between 0.05 and 0.5, shortening as speed
					// rises toward 250.
					engineInterval = -Mathf.Lerp(-maxEngineInterval, -minEngineInterval, runner.ball.sc.horizSpeed / maxSpeed);
				}
			}else{
				if(GameController.MyPlayer != null && GameController.MyPlayer.character != null && GameController.MyPlayer.character.falling){
					engineInterval = 0.09f;
				}
			}
			baseSound.pitch = 3 - engineInterval * 5;
			float timeInPeriod = Time.time - lastTime;
			// popPart1 fires every half interval and restarts the period; popPart2 fires once per
			// period after a sixth of the interval.
			if(timeInPeriod >= engineInterval / 2 && engineStarted){
				popPart1.Play();
				lastTime = Time.time;
				playedPop = false;
			}else if(!playedPop && timeInPeriod >= engineInterval / 6 && engineStarted){
				// pop2 is played at an offset
				popPart2.pitch = 1 + Random.Range(-popVariation, popVariation);
				popPart2.Play();
				playedPop = true;
			}
		}
	}
}
