/*
 * The one record/playback clock of the game scene. Every OrientationRecorder reads globalTime in
 * its FixedUpdate. In live play the clock runs with game time, so the recorders record. Once
 * ReplayRecordings has been called the recorders play back instead, and the clock advances by
 * fixedDeltaTime times timeScale while go is set and it is not paused.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeRecordController : MonoBehaviour {
	public static TimeRecordController me;

	public float globalTime;
	public float timeScale = 1f;
	public bool go;
	private bool _paused;
	private bool replaying;
	private List<OrientationRecorder> recorders = new List<OrientationRecorder>();

	public bool paused {
		get { return _paused; }
		set { _paused = value; }
	}

	void Awake(){
		me = this;
	}

	void OnDestroy(){
		if(me == this)
			me = null;
	}

	/// <summary>
	/// Adds an OrientationRecorder to the object (or takes the one it has) and keeps it on the clock.
	/// </summary>
	public static OrientationRecorder AddOrientationRecorder(GameObject go){
		OrientationRecorder recorder = go.GetComponent<OrientationRecorder>();
		if(recorder == null)
			recorder = go.AddComponent<OrientationRecorder>();
		if(me != null && !me.recorders.Contains(recorder)){
			me.recorders.Add(recorder);
			if(me.replaying){
				recorder.record = false;
				recorder.play = true;
			}
		}
		return recorder;
	}

	void FixedUpdate(){
		if(!replaying){
			globalTime += Time.fixedDeltaTime;
		}else if(go && !_paused){
			globalTime += Time.fixedDeltaTime * timeScale;
		}
	}

	public void TimeSeek(float time){
		globalTime = time;
	}

	/// <summary>
	/// true: every recorder plays from time 0 and the clock runs; false: back to time 0, clock stopped.
	/// </summary>
	public void ReplayRecordings(bool start){
		replaying = true;
		recorders.RemoveAll(r => r == null);
		foreach(OrientationRecorder recorder in recorders){
			recorder.record = false;
			recorder.play = true;
		}
		globalTime = 0f;
		go = start;
	}

	public void Play(){
		_paused = false;
	}

	public void UnPlay(){
		_paused = true;
	}
}
