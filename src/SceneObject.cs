/*
 * Registers a scene object with the time-record and scene controllers on its first Start, giving
 * it an orientation recorder and a unique save name when none is set. The object is saved as its
 * name plus its recorder's JSON, and it can list and switch its animation clips and sounds.
 */
using System; using System.Collections.Generic; using System.Reflection; using System.Linq;
using System.Text; using System.Collections; using UnityEngine;
using System.Xml.Serialization;
using BrassMonkey;

public class SceneObject : MonoBehaviour {
	public string saveName = string.Empty;
	public string saveType = "thing";
	private bool hasSetup = false;
	public bool sceneDependancies = false;
	public OrientationRecorder myRecorder;
	public bool lerpKeyframes = false;

	public OrientationRecorder myORecord;

	public void Start(){
		// hasSetup keeps a second Start from registering the object or adding a recorder again.
		if(!hasSetup){
			if(TimeRecordController.me != null){
				myORecord = TimeRecordController.AddOrientationRecorder(this.gameObject);
			}else{
				Debug.Log("oh no mr time record controller no home!");
			}
			if(SceneController.me != null){
				SceneController.sceneObjects.Add(this);
			}else{
				Debug.Log("NO SCENE CONTROLLER");
			}
			if(string.IsNullOrEmpty(saveName)){
				// Only unnamed objects ask the scene controller for a name based on saveType.
				saveName = SceneController.me.GetUsableName(saveType);
			}
			hasSetup = true;
		}
	}
	
	/// <summary>
	/// Needs myORecord, which Start sets only when a TimeRecordController exists.
	/// </summary>
	public void Save(out string destSaveName, out JSONObject destSaveData){
		destSaveName = saveName;
		destSaveData = myORecord.SaveRecording();
	}
	
	public void SetSound(string soundName){
		// Searches every clip, so with duplicate names the last match wins; with no match the
		// current clip is kept.
		foreach(AudioClip ac in sounds){
			if(ac.name == soundName){
				this.audio.clip = ac;
			}
		}
	}
	
	public AudioClip[] sounds;
	
	/// <summary>
	/// Returns clip names from the legacy Animation component, or an empty array when there is
	/// none, plus the names of all entries in sounds.
	/// </summary>
	public void GetLists(out string[] animations, out string[] soundStrs){
		string[] nAnimations = new string[0];
		if(animation){
			nAnimations = new string[animation.GetClipCount()];
			int index = 0;
			foreach(AnimationState anim in animation){
				nAnimations[index] = anim.clip.name;
				index++;
			}
		}
		string[] nSoundStrs = new string[sounds.Length];
		int sindex = 0;
		foreach(AudioClip sound in sounds){
			nSoundStrs[sindex] = sound.name;
			sindex++;	
		}
		animations = nAnimations;
		soundStrs = nSoundStrs;
	}
}
