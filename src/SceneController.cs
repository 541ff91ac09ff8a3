/*
 * Keeps a static registry of scene objects and stores snapshots of their recordings as a JSON
 * array under one PlayerPrefs key. Awake resets the registry and the array, then Start, a frame
 * later, appends a first snapshot. Each snapshot maps an object's saveName to its recording. Loading
 * walks those keys, feeds registered objects with a matching name, and asks SceneCreator to build
 * any object that is missing, taking its type from the name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime;
using System;
using System.Xml.Serialization;

public class SceneController : MonoBehaviour
{
	public static SceneController				me;
	public static JSONObject					localSaves;
	
	public static List<SceneObject>				sceneObjects = new List<SceneObject>();
	
	/// <summary>
	/// Counts snapshots appended onto a non-empty array; UpdateSave overwrites the entry at index
	/// nLocalSaves-1.
	/// </summary>
	private int									nLocalSaves;
	
	public float								totalLength;
	public float								savePeriod = 60.0f;
	
	protected Paver								thePaver;
	
	/// <summary>
	/// PlayerPrefs key under which the whole snapshot array is stored.
	/// </summary>
	public string theSave
	{
		get { return "theSave"; }
	}
	
	public Paver ThePaver
	{
		get{ return thePaver; }
		set{ thePaver = value; }
	}
	
	private void Awake()
	{
		me				= this;
		localSaves		= JSONObject.arr;
		sceneObjects	= new List<SceneObject>();
	}

	// Use this for initialization
	// One frame late, once the scene's objects have registered.
	IEnumerator Start () 
	{
		yield return null;
		SaveLocal();
	}

	// Update is called once per frame
	void Update ()
	{
		
	}
	
	/// <summary>
	/// Returns the longest total run time among registered objects, or 0 when none are registered.
	/// </summary>
	public static float GetTotalRunTime()
	{
		float rt = 0.0f;
		if(sceneObjects.Count > 0)
		{
			foreach(SceneObject so in sceneObjects)
			{
				if(rt < so.myORecord.GetTotalRunTime())
				{
					rt = so.myORecord.GetTotalRunTime();
				}
			}
		}
		return rt;
	}
	
	public void DeleteLocalSaves()
	{
		localSaves			= JSONObject.Create();
		PlayerPrefs.SetString(theSave, localSaves.Print(false));
		nLocalSaves			= 0;
	}

	private void SaveLocal()
	{
		// A fresh snapshot is appended, then the whole array is written back as compact JSON.
		if(localSaves.list != null)
		{
			JSONObject so = SaveObjectRecordings();
			if(so == null) return;
			if(localSaves == null || localSaves.list.Count < 1)
			{
				localSaves		= JSONObject.Create();
				localSaves.Add(so);
			}
			else
			{
				localSaves.Add(so);
				nLocalSaves		+= 1;
			}
			PlayerPrefs.SetString(theSave, localSaves.Print(false));
		}
		else
		{
			Debug.LogWarning("SceneController.localSaves.list == null in SaveLocal().");
		}
	}

	private void UpdateSave()
	{
		if(localSaves != null && localSaves.list != null)
		{
			// Replaces the latest counted snapshot in place; with nothing to replace it falls back
			// to appending.
			if(localSaves.list.Count > 0 && nLocalSaves-1 >= 0)
			{
				JSONObject so 						= SaveObjectRecordings();
				if(so == null) return;
				localSaves.list[nLocalSaves-1]		= SaveObjectRecordings();
				PlayerPrefs.SetString(theSave, localSaves.Print(false));
			}
			else
			{
				SaveLocal();
			}
		}
	}

	/// <summary>
	/// Builds one object keyed by saveName from each object's myORecord recording, or returns null
	/// if no object produced one.
	/// </summary>
	public JSONObject SaveChunks()
	{
		JSONObject						json		= JSONObject.Create();
		bool							effectivo	= false;

		foreach(SceneObject o in sceneObjects)
		{
			if(o == null || o.myORecord == null){}else
			{
				JSONObject o_json						= o.myORecord.SaveRecording();
				if(o_json != null)
				{
					effectivo						= true;
					json.AddField(o.saveName, o_json);
				}
			}
		}
		if(effectivo == false) return null;
		return json;
	}

	public void ClearChunks()
	{
		foreach(SceneObject o in sceneObjects)
		{
			if(o == null || o.myORecord == null){}else
			{
				o.myORecord.ClearRecording();
			}
		}
	}

	private void VerifyLocalSaveData()
	{
		if(PlayerPrefs.HasKey(theSave))
		{
			// The stored string replaces the empty array Awake set.
			localSaves			= JSONObject.Create(PlayerPrefs.GetString(theSave), -2, false, false);
		}
		
		JSONObject js			= JSONObject.Create();

		if(localSaves.list != null)
		{
			for(int i = 0; i < localSaves.list.Count; i ++)
			{
				// Drops any snapshot whose printed JSON contains the text null, then persists the
				// filtered array.
				if(localSaves.list[i].Print(false).Contains("null") == true) continue;
				js.Add(localSaves.list[i]);
			}
			localSaves			= js;
			PlayerPrefs.SetString(theSave, js.Print(false));
		}
		else
		{
			Debug.LogWarning("SceneController.localSaves.list == null in VerifyLocalSaveData().");
		}
	}

	private List<string>	usedNames = new List<string>();
	/// <summary>
	/// Returns type if it is free, otherwise type followed by the first unused counter. With runner
	/// and runner0 taken: runner0 is taken, so the result is runner1. Names are remembered even
	/// after their objects leave the registry.
	/// </summary>
	public string GetUsableName(string type)
	{
		if(sceneObjects.Count > 0)
		{
			foreach(SceneObject O in sceneObjects)
			{
				if(!usedNames.Contains(O.saveName))
				{
					usedNames.Add(O.saveName);
				}
			}
		}
		string rstr				= type;
		int s_index				= 0;
		while(usedNames.Contains(rstr))
		{
			rstr				= type+s_index;
			s_index++;
		}
		usedNames.Add(rstr);
		return rstr;
	}

	/// <summary>
	/// Save relevant object recordings: ORecord type objects, runners.
	/// </summary>
	public JSONObject SaveObjectRecordings()
	{
		JSONObject			json			= JSONObject.Create();
		JSONObject			deps			= JSONObject.Create();
		// Skips objects with no recording.
		foreach(SceneObject o in sceneObjects)
		{
			if(o == null || o.myORecord == null || o.myORecord.SaveRecording() == null){}else
			{
				json.AddField(o.saveName, o.myORecord.SaveRecording());
				if(o.sceneDependancies == false)
				{
				    deps.AddField(o.saveName, o.saveType);
				}
			}
		}
		// deps gains a field only for objects whose sceneDependancies is false; if none did, no
		// snapshot is returned.
		if(deps.type == JSONObject.Type.NULL) return null;
		return json;
	}

	public void LoadObjectRecordings(string saveData, bool clearScene = false)
	{
		LoadObjectRecordingJSON(JSONObject.Create(saveData, -2, false, false), clearScene);
	}

	public void LoadObjectRecordingJSON(JSONObject loadedJSON, bool clearScene = false)
	{
		// Destruction walks this copy, so clearing sceneObjects afterwards does not disturb the
		// loop.
		List<SceneObject>			new_SceneObjs		= new List<SceneObject>(sceneObjects);
		
		if(loadedJSON.ToDictionary() != null && clearScene)
		{
			for(int i = 0; i < new_SceneObjs.Count; i ++)
			{
				if(new_SceneObjs[i] != null && new_SceneObjs[i].gameObject != null)
				{
					DestroyImmediate(new_SceneObjs[i].gameObject);
				}
			}
			sceneObjects.Clear();
		}
		
		foreach(string key in loadedJSON.keys)
		{
			bool															found			= false;
			
			for(int i = 0; i < sceneObjects.Count; i ++)
			{
				SceneObject													O				= sceneObjects[i];
				if(O == null || O.saveName != key){}else
				{
					O.myORecord.LoadRecording( loadedJSON.GetField(key));
					// The architect's paver restarts so the loaded track is rebuilt.
					if(key == "architect")
					{
						Paver pvr			= O.gameObject.GetComponentInChildren<Paver>();
						if(pvr)
						{
							pvr.BeginPaving();
						}
					}
					found														= true;
				}
			}
			
			if(!found)
			{
				// Trailing digits are stripped to get the type: runner12 becomes runner, while
				// architect stays architect. Start is called directly so that the recorder exists
				// before the data is loaded.
				SceneObject new_SO = SceneCreator.me.CreateSceneObject(key, (Regex.IsMatch(key, "[0-9]$") ? Regex.Replace(key, "[0-9]+$", string.Empty) : key) );
				if(new_SO == null) continue; // a type SceneCreator has no prefab for
				new_SO.Start();
				if(new_SO.myORecord != null)
				{
				new_SO.myORecord.LoadRecording( loadedJSON.GetField(key));
				}
				else
				{
					Debug.LogWarning("newSO.myORecord is null");
				}
			}
		}
	}

}
