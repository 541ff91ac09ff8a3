using UnityEngine;
using System.Collections.Generic;
using CurveUtilityDuplicates;

[System.Serializable]
[ExecuteInEditMode]
public class AnimatedCurve : CurveObject
{
	//Animation Attributes
	//Note: Saving an array of Enums will save the Enum as integer values
	// so in the event of a reorder the coresponding attribute order must match
	public enum CurveAnimationAttributes
	{
		UNSET,
		spiral,
		spiralRadius,
		spiralOffset,
		spiralTaper,
		spiralTwist,
		reverseSpiral,
		tube,
		innerRadius,
		radius,
		edgeOffset,
		twist,
		taper,
		uRepeat,
		vRepeat,
		uSquish,
		vSquish,
		uOffset,
		vOffset,
		taperCurveKey,
		curvePointPos
	}

	private float startTime;
	
	public float startDelay; //keep here as a start delay amount

	public float StartTime
	{
		get{ return startTime+startDelay;} //add delay from start
		set{ startTime = value;}
	}

	public float endTime; //endtime of the animation
	public float currentTime; //the current time of the animator to deal with animation at runtime
	public float timeStep; //how much time should be added or subtrated based on a custom fps (somthing lower then the actual fps)
	
	public bool simulate; //fake running the simulatio adding time to current time every update at a steady frameStep amount
	public bool play; //play the animation or not
	public bool offsetStart = true; //should the curve object reflect the animation from the start

	//Handle the state of things that should and shouldn't be showing in editor
	private bool showCurveObjectOptions;
	private bool showAnimationUI;
	private bool showStartData;
	private bool showAnimationData;
	private bool showAddAnimationUI;
	public bool ShowCurveObjectOptions
	{
		get{return showCurveObjectOptions;}
		set{showCurveObjectOptions = value;}
	}
	public bool ShowAnimationUI
	{
		get{return showAnimationUI;}
		set{showAnimationUI = value;}
	}
	public bool ShowStartData
	{
		get{return showStartData;}
		set{showStartData = value;}
	}
	public bool ShowAnimationData
	{
		get{return showAnimationData;}
		set{showAnimationData = value;}
	}
	public bool ShowAddAnimationUI
	{
		get{return showAddAnimationUI;}
		set{showAddAnimationUI = value;}
	}
	#region Animation Data
	[SerializeField] public List<DataStore> startDataKeys = new List<DataStore>(); //the starting state data for each attribute we track
	
	//Curve Animation Storage
	//animAttrs is used to store and index attribute names
	//this allows us to not duplicate threads of animation attributes
	//when the animation data it's self is stored with the animAttrData
	//which is serialized per curve and used at runtime
	//it is possible to use a string to look up the animAttr and use that index to play 
	//the corisponding animation curve... This should save a lot of time
	// in updating all of the possible attributes that are involved in AnimatedCurve
	public List<string> animAttrs = new List<string>();
	[SerializeField] public List<CurveAnimData> animAttrData = new List<CurveAnimData>();
	
	private static Dictionary<string, int> lt;
	
	
	#endregion
	
	public AnimatedCurve ():base(){}

	//returns if the passed string is in the animAttr storage
	public bool HasIntAttr(int i, string str)
	{
		if(animAttrs.Contains(str))
		{
			for(int j = 0; j < animAttrs.Count; j++)
			{
				if(animAttrs[j] == str && animAttrData[j].i == i)
					return true;
			}
		}
 
		return false;
	}

	//recieve keyframes from editor for animations
	public void StoreDataKey (float time, DataStore data)
	{
		int keyNumber = 0; 
		
		if(!animAttrs.Contains(data.str) || (animAttrs.Contains(data.str) && !HasIntAttr(data.i, data.str)))
		{
			CurveAnimData newAnim = new CurveAnimData();
			
			for(int i = 0; i < startDataKeys.Count; i++)
			{
				if(startDataKeys[i].str == data.str && startDataKeys[i].i == data.i)
				{
					if(data.str == CurveAnimationAttributes.curvePointPos.ToString())
					{
						newAnim.i = data.i;
						newAnim.x = new AnimationCurve(new Keyframe(StartTime, startDataKeys[i].v3.x), new Keyframe(time, data.v3.x));
						newAnim.y = new AnimationCurve(new Keyframe(StartTime, startDataKeys[i].v3.y), new Keyframe(time, data.v3.y));
						newAnim.z = new AnimationCurve(new Keyframe(StartTime, startDataKeys[i].v3.z), new Keyframe(time, data.v3.z));
						
						Debug.Log(startDataKeys[i].v3.z + ", " + data.v3.z);
					}
					else if(data.str == CurveAnimationAttributes.taperCurveKey.ToString())
					{
						newAnim.i = data.i;
						newAnim.x = new AnimationCurve(new Keyframe(StartTime, startDataKeys[i].v3.x), new Keyframe(time, data.v3.x));
						newAnim.y = new AnimationCurve(new Keyframe(StartTime, startDataKeys[i].v3.y), new Keyframe(time, data.v3.y));
					}
					else if(
						data.str == CurveAnimationAttributes.tube.ToString() || 
						data.str == CurveAnimationAttributes.spiral.ToString() || 
						data.str == CurveAnimationAttributes.reverseSpiral.ToString()
						)
					{
						newAnim.n = new AnimationCurve(new Keyframe(StartTime, startDataKeys[i].b == true ? 1 : 0), new Keyframe(time, data.b == true ? 1 : 0));
					}
					else
					{
						newAnim.n = new AnimationCurve(new Keyframe(StartTime, startDataKeys[i].n), new Keyframe(time, data.n));
					}
					animAttrs.Add(data.str);
					animAttrData.Add(newAnim);
					
					return;	
				}
			}
			
		}
		else
		{	
			//do we have an animCurve for this attr
			//get that animation curve
			//add the new keyframe
			
			for(int i = 0; i < animAttrs.Count; i++)
			{
				if(animAttrs[i] == data.str && animAttrData[i].i == data.i)
				{
					keyNumber = i;
				}
			}
			
			//if curvePointPos do a Vector3 instead as with the tapercurve
			if(data.str == CurveAnimationAttributes.curvePointPos.ToString())
			{
				animAttrData[keyNumber].x.AddKey(new Keyframe(time, data.v3.x));
				animAttrData[keyNumber].y.AddKey(new Keyframe(time, data.v3.y));
				animAttrData[keyNumber].z.AddKey(new Keyframe(time, data.v3.z));
			}
			else if(data.str == CurveAnimationAttributes.taperCurveKey.ToString())
			{
				animAttrData[keyNumber].x.AddKey(new Keyframe(time, data.v3.x));
				animAttrData[keyNumber].y.AddKey(new Keyframe(time, data.v3.y));
			}
			else if(
				data.str == CurveAnimationAttributes.tube.ToString() || 
				data.str == CurveAnimationAttributes.spiral.ToString() || 
				data.str == CurveAnimationAttributes.reverseSpiral.ToString()
				)
			{
				animAttrData[keyNumber].n.AddKey(new Keyframe(time, (data.b == true ? 1 : 0)));
			}
			else
			{
			
				animAttrData[keyNumber].n.AddKey(new Keyframe(time, data.n));
			}
		}			
	}
	
	public void ChangeStartData(int index, DataStore data)
	{
		startDataKeys[index] = data;
	}
	
	public void SetStartKeys()
	{
		startDataKeys.Clear();
		 //SetUp the Start Attribute Data that we will change over time  These values will be updated before each use
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.spiral.ToString(), b = this.spiral});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.spiralRadius.ToString(), n = this.spiralRadius});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.spiralOffset.ToString(), n = this.spiralOffset});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.spiralTaper.ToString(), n = this.spiralTaper});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.spiralTwist.ToString(), n = this.spiralTwist});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.reverseSpiral.ToString(), b = this.reverseSpiral});
		
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.tube.ToString(), b = this.tube});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.innerRadius.ToString(), n = this.innerRadius});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.radius.ToString(), n = this.radius});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.edgeOffset.ToString(), n = this.edgeOffset});
		
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.twist.ToString(), n = this.twist});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.taper.ToString(), n = this.taper});
		
		//UV mods
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.uRepeat.ToString(), n = this.uRepeat});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.vRepeat.ToString(), n = this.vRepeat});
		
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.uSquish.ToString(), n = this.uSquish});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.vSquish.ToString(), n = this.vSquish});
		
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.uOffset.ToString(), n = this.uOffset});
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.vOffset.ToString(), n = this.vOffset});
		

		//CustomCurve - also loops through to get continuing custom curve points
		for(int i = 0; i < taperCurve.keys.Length; i++)
		{
			startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.taperCurveKey.ToString(), i = i, v3 = new Vector3(taperCurve.keys[i].time, taperCurve.keys[i].value, 0)});
		}
		
		//Control points / Control point positions
		for(int i = 0; i < curveControlPoints.Count; i++)
		{
		startDataKeys.Add(new DataStore{str = CurveAnimationAttributes.curvePointPos.ToString(), i=i, v3 = this.curveControlPoints[i].transform.localPosition});
		}
	}
	
	//go to the starting time and parse the attributes for that time
	public void SetToStart()
	{
		currentTime = StartTime;
		
		TimedIndexEval(StartTime);
	}
	
	//going to need to parse the incoming attributes that are tagged over to AnimatedCurve
	//then update the right datastore with the right data
	
	public void TimedIndexEval(float currentTime)
	{
		//step through the animAttrs and re eval their current position in the animdata
		//pack them back in to the datastore and call the normal function 
		//since only animated curves should have animation data stored in them 
		//the playing of the animation attributes detracts from the inefficitivness of the base classes
		//for statically driven animations
		
		//Also since most things are packed in curveanimdata as animationCurves only two datatypes will need to be stored in the 
		//dataStore the normal n float (b, for the switches, is read off it), as well as the vectors which will be reconstructed from pulling the x,y,and z curves out of curveanimdata
		
		for(int i = 0; i < animAttrs.Count; i++)
		{
			float n = animAttrData[i].n != null ? animAttrData[i].n.Evaluate(currentTime) : 0;
			DataStore newData = new DataStore{str = animAttrs[i], i=animAttrData[i].i, n = n, b = n > 0.5f, v3 = animAttrData[i].x == null ? Vector3.zero : new Vector3(animAttrData[i].x.Evaluate(currentTime), animAttrData[i].y.Evaluate(currentTime), animAttrData[i].z == null ? 0 : animAttrData[i].z.Evaluate(currentTime))};
			
			EvalData(newData);
		}
	}
	
	public void EvalData(DataStore data)
	{
		
		switch(data.str)
		{
			//CurveObject
			case "spiral": this.spiral = data.b;
			break;
			case "spiralRadius": this.spiralRadius = data.n;
			break;
			case "spiralOffset": this.spiralOffset = data.n;
			break;
			case "spiralTaper": this.spiralTaper = data.n;
			break;
			case "spiralTwist": this.spiralTwist = data.n;
			break;
			case "reverseSpiral": this.reverseSpiral = data.b;
			break;

			case "tube": this.tube = data.b;
			break;
			case "innerRadius": this.innerRadius = data.n;
			break;
			case "radius": this.radius = data.n;
			break;
			case "edgeOffset": this.edgeOffset = data.n;
			break;

			case "twist": this.twist = data.n;
			break;
			case "taper": this.taper = data.n;
			break;

			//UV mods
			case "uRepeat": this.uRepeat = data.n;
			break;
			case "vRepeat": this.vRepeat = data.n;
			break;

			case "uSquish": this.uSquish = data.n;
			break;
			case "vSquish": this.vSquish = data.n;
			break;

			case "uOffset": this.uOffset = data.n;
			break;
			case "vOffset": this.vOffset = data.n;
			break;

			//CustomCurve
			case "taperCurveKey": this.taperCurve.MoveKey(data.i, new Keyframe(data.v3.x, data.v3.y));
			break;

			//Control points / Control point positions
			case "curvePointPos" : this.curveControlPoints[data.i].transform.localPosition = data.v3;
			break;

			default: Debug.Log("Fell Through on: " + data.str);
			break;
		}
	}
	
	public override void Update()
	{
		if(play)
		{
			if(simulate)
			{
				currentTime += timeStep;
				if(currentTime > endTime)
				{
					currentTime = StartTime;
				}
				
				TimedIndexEval(offsetStart == true ? currentTime - StartTime : currentTime);
			}
			else
			{
				//use the real current time to eval the animation
				TimedIndexEval(offsetStart == true ? Time.time - StartTime : Time.time);
			}
		}
		
		
		base.Update();
	}
	
	//call the parent objects save method first
	//then add the animation data to the saved object
	public override JSONObject SaveCurve ()
	{
		JSONObject jsonObject = base.SaveCurve ();
		
		//create a new
		JSONObject animData = JSONObject.Create();
		
		//save the animating Attributes storage
		JSONObject attributeStorage = JSONObject.Create();
		
		for(int i = 0; i < this.animAttrs.Count; i++)
		{
			attributeStorage.Add(this.animAttrs[i]);
		}
		
		animData.AddField("animAttrs", attributeStorage);
		
		JSONObject animAttributes = JSONObject.Create();
		
		for(int i = 0; i < this.animAttrData.Count; i++)
		{
			animAttributes.Add (animAttrData[i].Save ());
		}
		
		animData.AddField("animAttrData", animAttributes);
		
		//add that to the parent
		jsonObject.AddField ("animationData", animData);
		
		return jsonObject;
	}
	
	//call the base class load and then handle and animation attributes
	public override void LoadCurve (JSONObject curveJSON, bool clearPointsFirst = true, bool loadPointsFromSave = true)
	{
		base.LoadCurve (curveJSON, clearPointsFirst, loadPointsFromSave);
		
		if(curveJSON.HasField("animationData"))
		{	
			curveJSON = curveJSON.GetField("animationData");
			
			if(curveJSON.HasField("animAttrs"))
			{
				JSONObject attrs = curveJSON.GetField("animAttrs");
			
				foreach(JSONObject attrString in attrs.list)
				{
					animAttrs.Add(attrString.str);
				}
			}
			
			if(curveJSON.HasField("animAttrData"))
			{
				JSONObject loadedAnimAttrData = curveJSON.GetField("animAttrData");
			
				for(int i = 0; i < loadedAnimAttrData.list.Count; i++)
				{
					animAttrData.Add (CurveAnimData.Create(loadedAnimAttrData.list[i]));
				}
			}
		}
	}
}

//Container Class for the AnimationCurves used by AnimatedCurve as shown by the stored attributes
[System.Serializable]
public class CurveAnimData
{
	//indexor - used as for Array styled elements like tapercurve or points but not for attributes that are stored and 
	//evaled as a whole chunk
	public int i;
	
	//single number curve
	public AnimationCurve n;
	//vector 3 curves
	public AnimationCurve x;
	public AnimationCurve y;
	public AnimationCurve z;
	
	public CurveAnimData(){}
	
	public override string ToString ()
	{
		string curveString = string.Empty;
		
		if(n.keys.Length > 0)
		{
			for(int i =0 ; i < n.keys.Length; i++)
			{
				curveString+= KeyframeToString(n.keys[i]);
				curveString+="\n";
			}
		}
		
		if(x.keys.Length > 0)
		{
			for(int i =0 ; i < x.keys.Length; i++)
			{
				curveString+= KeyframeToString(x.keys[i]);
				curveString+="\n";
			}
		}
		
		if(y.keys.Length > 0)
		{
			for(int i =0 ; i < y.keys.Length; i++)
			{
				curveString+= KeyframeToString(y.keys[i]);
				curveString+="\n";
			}
		}
		
		if(z.keys.Length > 0)
		{
			for(int i =0 ; i < z.keys.Length; i++)
			{
				curveString+= KeyframeToString(z.keys[i]);
				curveString+="\n";
			}
		}
		
		return curveString;
	}
	
	public static string KeyframeToString(Keyframe k)
	{
		return "time: " + k.time + ", Value" + k.value;
	}
	
	public JSONObject Save()
	{
		JSONObject jsonObject = JSONObject.Create();
		
		//the index of the key data
		jsonObject.AddField("i", this.i);
		
		//save n + any x / y / z curves
		if(this.n != null)
		{
			if(this.n.keys.Length > 0)
			{
				jsonObject.AddField("n", JSONTemplates.FromAnimationCurve(this.n));
			}
		}
		
		if(this.x != null)
		{
			if(this.x.keys.Length > 0)
			{
				jsonObject.AddField("x", JSONTemplates.FromAnimationCurve(this.x));
			}
		}
		
		if(this.y != null)
		{
			if(this.y.keys.Length > 0)
			{
				jsonObject.AddField("y", JSONTemplates.FromAnimationCurve(this.y));
			}
		}
		
		if(this.z != null)
		{
			if(this.z.keys.Length > 0)
			{
				jsonObject.AddField("z", JSONTemplates.FromAnimationCurve(this.z));
			}
		}
		return jsonObject;
	}
	
	public static CurveAnimData Create(JSONObject data)
	{
		CurveAnimData newCurveAnimData = new CurveAnimData();
		
		newCurveAnimData.i = (int)data.GetField("i").n;
		if(data.HasField("n"))
		{
			newCurveAnimData.n = JSONTemplates.ToAnimationCurve(data.GetField("n"));
		}
		
		if(data.HasField("x"))
		{
			newCurveAnimData.x = JSONTemplates.ToAnimationCurve(data.GetField("x"));
		}
		
		if(data.HasField("y"))
		{
			newCurveAnimData.y = JSONTemplates.ToAnimationCurve(data.GetField("y"));
		}
		
		if(data.HasField("z"))
		{
			newCurveAnimData.z = JSONTemplates.ToAnimationCurve(data.GetField("z"));
		}
		
		return newCurveAnimData;
	}
	
	//to loads data intially to chekc and make sure that we add instead of replace if it already has data in it so that the animation
	//versus the default data are not overwritten by keeping default initially in most cases
	public void Load(JSONObject data)
	{
		if(data.HasField("i"))
		{
			this.i = (int)data.GetField("i").n;
		}
		
		//test if there's any existing  native data
		if(data.HasField("n"))
		{
			if(this.n != null)
			{
				if(this.n.keys.Length > 1)
				{
					AnimationCurve loadedCurve = JSONTemplates.ToAnimationCurve(data.GetField("n"));
					
					//go through pull of keys
					for(int j = 0; j < loadedCurve.keys.Length; j++)
					{
						this.n.AddKey(loadedCurve.keys[j]);
					}
				}
				else
				{
					this.n = JSONTemplates.ToAnimationCurve(data.GetField("n"));
				}
			}
			else
			{
				this.n = JSONTemplates.ToAnimationCurve(data.GetField("n"));
			}

		}
		
		if(data.HasField("x"))
		{
			if(this.x != null)
			{
				if(this.x.keys.Length > 1)
				{
					AnimationCurve loadedCurve = JSONTemplates.ToAnimationCurve(data.GetField("x"));
					
					//go through pull of keys
					for(int j = 0; j < loadedCurve.keys.Length; j++)
					{
						this.x.AddKey(loadedCurve.keys[j]);
					}
				}
				else
				{
					this.x = JSONTemplates.ToAnimationCurve(data.GetField("x"));
				}
			}
			else
			{
				this.x = JSONTemplates.ToAnimationCurve(data.GetField("x"));
			}

		}
		
		if(data.HasField("y"))
		{
			if(this.y != null)
			{
				if(this.y.keys.Length > 1)
				{
					AnimationCurve loadedCurve = JSONTemplates.ToAnimationCurve(data.GetField("y"));
					
					//go through pull of keys
					for(int j = 0; j < loadedCurve.keys.Length; j++)
					{
						this.y.AddKey(loadedCurve.keys[j]);
					}
				}
				else
				{
					this.y = JSONTemplates.ToAnimationCurve(data.GetField("y"));
				}
			}
			else
			{
				this.y = JSONTemplates.ToAnimationCurve(data.GetField("y"));
			}

		}
		
		if(data.HasField("z"))
		{
			if(this.z != null)
			{
				if(this.z.keys.Length > 1)
				{
					AnimationCurve loadedCurve = JSONTemplates.ToAnimationCurve(data.GetField("z"));
					
					//go through pull of keys
					for(int j = 0; j < loadedCurve.keys.Length; j++)
					{
						this.z.AddKey(loadedCurve.keys[j]);
					}
				}
				else
				{
					this.z = JSONTemplates.ToAnimationCurve(data.GetField("z"));
				}
			}
			else
			{
				this.z = JSONTemplates.ToAnimationCurve(data.GetField("z"));
			}

		}
	}
}
