/*
 * Holds the game's named audio sources on one persistent object and exposes them through static
 * accessors that find the instance lazily. Global mute is kept as the AudioListener volume, saved
 * to PlayerPrefs on quit and restored in Awake. It also stops every source under the object and
 * fades single sources in or out with coroutines run on the instance, timed in real time.
 */
using UnityEngine;
using System.Collections;

public class AudioContainer : MonoBehaviour {

	static AudioContainer _me;
	public AudioSource speedupPickupSound;
	public AudioSource slowdownPickupSound;
	public AudioSource shieldPickupSound;
	public AudioSource lifeupPickupSound;
	public AudioSource hitSound;
	public AudioSource boostBurst;
	public AudioSource boostLoop;
	public AudioSource boostSpent;
	public AudioSource noBoostJuice;
	public AudioSource jump;
	public AudioSource coinSound;
	public AudioSource getBarrelSound;
	public AudioSource hitObstacleAndLoseSound;
	public AudioSource selectUI;
	public AudioSource dialogUI;
	public AudioSource runnerTheme;
	public AudioSource runner6;
	public AudioSource runnerWesternTheme;
	public AudioSource mainMenuTheme;
	public AudioSource winTheme;
	public AudioSource loseTheme;
	public AudioSource mapTheme;
	public bool startMuted;

	/// <summary>
	/// Awake normally sets the instance. Before that, the object named AudioController is looked
	/// up; if it is absent, an error is logged and null is returned, and the static accessors below
	/// would then throw.
	/// </summary>
	public static AudioContainer me{
		get{
			if(_me == null){
				GameObject controller = GameObject.Find("AudioController");
				if(controller == null){
					Debug.LogError("A script wanted AudioController but it doesn't exist!");
				}else{
					_me = controller.GetComponent<AudioContainer>();
				}
			}
			return _me;
		}
	}
	public static AudioSource SpeedupPickupSound{ get{return me.speedupPickupSound;} }
	public static AudioSource SlowdownPickupSound{ get{return me.slowdownPickupSound;} }
	public static AudioSource ShieldPickupSound{ get{return me.shieldPickupSound;} }
	public static AudioSource LifeupPickupSound{ get{return me.lifeupPickupSound;} }
	public static AudioSource HitSound{ get{return me.hitSound;} }
	public static AudioSource BoostBurst{ get{return me.boostBurst;} }
	public static AudioSource BoostLoop{ get{return me.boostLoop;} }
	public static AudioSource BoostSpent{ get{return me.boostSpent;} }
	public static AudioSource NoBoostJuice{ get{return me.noBoostJuice;} }
	public static AudioSource Jump{ get{return me.jump;} }
	public static AudioSource CoinSound{ get{return me.coinSound;} }
	public static AudioSource GetBarrelSound{ get{return me.getBarrelSound;} }
	public static AudioSource HitObstacleAndLoseSound{ get{return me.hitObstacleAndLoseSound;} }
	public static AudioSource SelectUI{ get{return me.selectUI;} }
	public static AudioSource DialogUI{ get{return me.dialogUI;} }
	public static AudioSource RunnerTheme{ get{return me.runnerTheme;} }
	public static AudioSource Runner6{ get{return me.runner6;} }
	public static AudioSource RunnerWesternTheme{ get{return me.runnerWesternTheme;} }
	public static AudioSource MainMenuTheme{ get{return me.mainMenuTheme;} }
	public static AudioSource WinTheme{ get{return me.winTheme;} }
	public static AudioSource LoseTheme{ get{return me.loseTheme;} }
	public static AudioSource MapTheme{ get{return me.mapTheme;} }
	
	/// <summary>
	/// Muted means the global listener volume is exactly 0; unmuting always restores full volume 1,
	/// not an earlier level.
	/// </summary>
	public static bool Muted{
		get{
			return AudioListener.volume == 0;
		}
		set{
			if(value){
				AudioListener.volume = 0;
			}else{
				AudioListener.volume = 1;
			}
		}
	}
	public static void ToggleMute(){
		Muted = !Muted;
	}
	
	/// <summary>
	/// Stops the playing sources on the container itself, then walks its whole transform hierarchy,
	/// which includes the container again.
	/// </summary>
	public static void StopAllSounds(){
		foreach(AudioSource audio in me.GetComponents<AudioSource>()){
			if(audio.isPlaying){
				audio.Stop();
			}
		}
		StopAllSoundInChildren_R(me.transform);
	}
	
	/// <summary>
	/// Only the first AudioSource found on each transform is stopped; the recursion covers all
	/// descendants.
	/// </summary>
	static void StopAllSoundInChildren_R(Transform root){
		if(root.GetComponent<AudioSource>()){
			root.GetComponent<AudioSource>().Stop();
		}
		foreach(Transform child in root){
			StopAllSoundInChildren_R(child);
		}
	}
	
	/// <summary>
	/// Volume changes by 0.1 every delay seconds, so a full fade at the default 0.05 takes about
	/// ten steps, or half a second. A fade-out lowers the volume but does not stop the source.
	/// </summary>
	public static void FadeSound(AudioSource sound, bool fadeOut = true, float delay = 0.05f){
		me.StartCoroutine(DoFadeSound(sound, fadeOut, delay));
	}
	
	static IEnumerator DoFadeSound(AudioSource sound, bool fadeOut, float delay){
		if(fadeOut){
			while(sound.volume > 0){
				sound.volume -= 0.1f;
				yield return me.StartCoroutine(WaitRealtime(delay));
			}
		}else{
			// A source that is not yet playing is started silent so the fade-in begins from zero;
			// one already playing fades up from its current volume.
			if(!sound.isPlaying){
				sound.Play();
				sound.volume = 0;
			}
			while(sound.volume < 1){
				sound.volume += 0.1f;
				yield return me.StartCoroutine(WaitRealtime(delay));
			}
		}
	}
	
	// Waits in real time, so a fade also runs while the game is paused (timeScale 0).
	static IEnumerator WaitRealtime(float delay){
		float until = Time.realtimeSinceStartup + delay;
		while(Time.realtimeSinceStartup < until){
			yield return null;
		}
	}
	
	void Awake(){
		_me = this;
		if(PlayerPrefs.HasKey(PlayerPrefsKeys.audioMuted)){
			Muted = PlayerPrefs.GetInt(PlayerPrefsKeys.audioMuted) == 1;
		}
		// Keeps the container across scene loads, so the cached instance and its sources stay
		// valid.
		DontDestroyOnLoad(this);
	}
	
	void OnApplicationQuit(){
		PlayerPrefs.SetInt(PlayerPrefsKeys.audioMuted, Muted ? 1 : 0);
		PlayerPrefs.Save();
	}
	
}
