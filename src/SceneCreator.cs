/*
 * Builds a scene object from the prefab that matches a type name and tags it with its save name
 * and type. For the track builder it also hands the paver to SceneController and copies the track
 * settings from the active game mode.
 */
using UnityEngine;

public class SceneCreator : MonoBehaviour
{
	public GameObject		runnerModel;
	public GameObject		architectPrefab;
	public GameObject		camPrefab;

	public static SceneCreator		me;
	
	private void Awake()
	{
		me = this;
	}
	
	/// <summary>
	/// Creates the scene object + extra components to help with saving/loading.
	/// </summary>
	/// <returns>The scene object.</returns>
	/// <param name="name">Name.</param>
	/// <param name="objectType">Object type.</param>
	public virtual SceneObject CreateSceneObject(string name, string objectType)
	{
		SceneObject				O					= null;
		GameObject				go					= null;
		
		// An empty type makes the name serve as the type, through one recursive call.
		switch(objectType)
		{
			case "camera":
				go							= (GameObject)Instantiate(camPrefab);
				O							= go.AddComponent<SceneObject>();
				
				break;
			case "runner":
				go							= (GameObject)Instantiate(runnerModel);
				O							= go.AddComponent<SceneObject>();
				
				break;
			case "architect":
				go							= (GameObject)Instantiate(architectPrefab);
				O							= go.AddComponent<SceneObject>();

				// Needs SceneController.me to be set already, so SceneController must have run
				// Awake first.
				SceneController.me.ThePaver			= go.GetComponent<ArchitectParts>().paver;
				if(GameMode.TheOneMe != null)
				{
					SceneController.me.ThePaver.trackScale	= GameMode.TheOneMe.trackScale;
					SceneController.me.ThePaver.maxLength	= GameMode.TheOneMe.maxLength;
					SceneController.me.ThePaver.startType	= GameMode.TheOneMe.startType;
				}
				else
				{
					Debug.Log("no one gameMode");
				}

				break;
			case "":
				if(!string.IsNullOrEmpty(name))
				{
					O					= CreateSceneObject(name, name);
				}
				break;
		}
		
		if(O == null) return null; // no prefab for this type
		// These fields are the keys LoadObjectRecordingJSON and SaveObjectRecordings match on.
		O.saveName				= name;
		O.saveType				= objectType;
		return O;
	}
}
