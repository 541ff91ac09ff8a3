using UnityEngine;
using System.Collections.Generic;
using System.IO;
using CurveUtilityDuplicates;

// This class will allow for synchronization amongst a group of curves
// For instance, if you want all curve universal rotations to be the same or
// have all of the curves look like they are in the same scene (just displaying
// the first handfull of control points)
// It can also save each individual curve into a file, and load all of the curves
// from a directory

[ExecuteInEditMode]
public class CurveCollection : MonoBehaviour {
	// Features in this script:
	// - Cascade some values to the rest of the curve objects in the group
	// - Get the curve from a file and store to file
	
	public GameObject follower = null;
	public List<CurveObject> curveList = new List<CurveObject>();

	string curveFileExtension = ".txt";
	
	void Update()
	{
		// Move the follower to the current point on the curve
		if(follower == null)
			follower = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		else
			follower.transform.position = GetCurveCollectionLerp(0, 20, Time.time);
	}
	
	// Take a group of curves and put them in order alongside 
	// each other in a single curve, then interp along that
	Vector3 _result = Vector3.zero;
	public Vector3 GetCurveCollectionLerp(float timeStart, float timeEnd, float currentTime)
	{
		if(curveList.Count <= 0)
			return Vector3.zero;
		
		float percentage = (currentTime - timeStart) / (timeEnd - timeStart);
		int curveIndex = Mathf.FloorToInt(curveList.Count * percentage);
		int curveIndexPlus = curveIndex + 1;
		
		if(curveList.Count <= curveIndex || curveIndex < 0)
		{
			// If we're past the end of the curve of the list (or before its start), just return zero 
			// (alternatively, could have it loop and go back to the front. Wahoo.)
			return Vector3.zero;
		}
		else
		{
			// Compute the timeStart and timeEnd for this curveIndex
			float totalTime = timeEnd - timeStart;
			float timePerCurve = totalTime / curveList.Count;
			
			float thisCurveTimeStart	= curveIndex * timePerCurve + timeStart;
			float thisCurveTimeEnd		= curveIndexPlus * timePerCurve + timeStart;
			
			return curveList[curveIndex].GetCurveLerp(thisCurveTimeStart, thisCurveTimeEnd, currentTime);
		}
		
	}
	
	delegate void CurveGroupDelegate(CurveObject co, bool b = false, string str = "", int i = 0, float n = 0);
	void DoThingToCurves(CurveGroupDelegate curveGroupDelegate, bool b = false, string str = "", int i = 0, float n = 0)
	{
		foreach(CurveObject co in curveList)
		{
			curveGroupDelegate(co, b, str, i, n);
		}
	}
	
	void SetCPVisibility(CurveObject co, bool b = false, string str = "", int i = 0, float n = 0)
	{
		co.ToggleControlPointVisibility(b);
	}
	
	void SetCPCVisibility(CurveObject co, bool b = false, string str = "", int i = 0, float n = 0)
	{
		co.DisplayControlPointConnections = b;
	}
	
	void SaveCurve(CurveObject co, bool b = false, string str = "", int i = 0, float n = 0)
	{
		co.SaveToFile(str + co.name + curveFileExtension);
	}
	
	void SetCurveSubdivisionDel(CurveObject co, bool b = false, string str = "", int i = 0, float n = 0)
	{
		co.subdivisions = i;
	}
	
	void SetCurveMeshDisplay(CurveObject co, bool b = false, string str = "", int i = 0, float n = 0)
	{
		co.meshDisplay = b;
	}
	
	void SetCurveUpdate(CurveObject co, bool b = false, string str = "", int i = 0, float n = 0)
	{
		co.updateCurve = b;
		if(b)
			co.UpdateCurve();
	}
	
	public void SetCollectionUpdate(bool update)
	{
		DoThingToCurves(SetCurveUpdate, update);
	}
	
	public void SetCollectionMeshDisplay(bool display)
	{
		DoThingToCurves(SetCurveMeshDisplay, display);
	}
	
	public void SetCPVis(bool display)
	{
		DoThingToCurves(SetCPVisibility, display);
	}
	
	public void SetCPCVis(bool display)
	{
		DoThingToCurves(SetCPCVisibility, display);
	}
	
	public void SaveAllCurves(string path)
	{
		if(!path.EndsWith("\\") && !path.EndsWith("/"))
			path += "/";
		Debug.Log(path);
		DoThingToCurves(SaveCurve, false, path);
	}
	
	public void SetCurveSubdivision(int subd)
	{
		DoThingToCurves(SetCurveSubdivisionDel, false, string.Empty, subd);
	}
	
	public void RenameToGeneric(){
		for(int i = 1; i <= curveList.Count; i++)
		{
			curveList[i-1].name = "Curve" + i;
		}
	}
	
	public CurveObject CreateCurve()
	{
		CurveObject newCurve = CurveObject.CreateCurve();
		newCurve.name = "Curve" + (curveList.Count + 1);
		newCurve.transform.parent = transform;
		curveList.Add(newCurve);
		
		return newCurve;
	}
	
	public CurveObject CreatePhysicsCurve()
	{
		PhysicsCurve newCurve = PhysicsCurve.CreateCurve();
		newCurve.name = "Curve" + (curveList.Count + 1);
		newCurve.transform.parent = transform;
		curveList.Add(newCurve);
		
		return newCurve;
	}
	
	// Make sure the curveCollection jsonObject we intend to load from 
	// actually has some amount of objects
	public void LoadCurveCollection(JSONObject curveCollection)
	{
		if(curveCollection.list.Count > 0)
		{
			for(int i = 0; i < curveCollection.list.Count; i++)
			{
				CurveObject newCurve = CreateCurve();
				newCurve.LoadCurve(curveCollection.list[i], true, true);
			}
		}
	}
	
	// For each file in the given directory, we'll
	// A) create a new CurveObject
	// B) get the string data  from the file
	// C) parse that into a JSONObject
	// D) send the JSONObject to the newly made CurveObject to Create
	public void LoadFromDirectory(string path)
	{
		// Make sure the directory exists
		if(Directory.Exists(path))
		{
			// Clear our current Curve Collection
			ClearCurves();
			
			// Load up the new stuff
			foreach(string fileName in Directory.GetFiles(path))
			{
				// We want to make sure we're only looking at 'curve' files
				if(fileName.EndsWith(curveFileExtension))
				{
					// A) Create a new Curve object to recieve the configuration
					CurveObject newCurveObject = CreateCurve();
					// B) This is the current method I'm using to load text from a file, may need to 
					// be updated
					string data = File.ReadAllText(fileName);
					Debug.Log(data);
					// C) same as the collection version, make the string into JSON
					newCurveObject.LoadCurve(JSONObject.Create(data), true, true);
				}
			}
		}
	}
	
	public void ClearCurves()
	{
		foreach(CurveObject co in curveList){
			DestroyImmediate(co.gameObject);
		}
		curveList.Clear();
	}
}
