/*
 * Records a prop's placement relative to a triangle of three track vertices and re-creates it on
 * other loops. The scene constructor stores the triangle frame, the prop's matrix and relative
 * rotation, and one PropVertRef per vertex. AddLoop is fed loops one by one, and once every
 * reference has a matching loop it calls Place to map the prop onto the new triangle. Reset must
 * run between passes.
 */
using UnityEngine;

[System.Serializable]
public class PropData
{
	const string propHolderName = "Prop Holder";

	public static GameObject propholder;
	public static GameObject PropHolder {
		get {
			if(!propholder)
			{
				propholder = GameObject.Find(propHolderName);
				if(!propholder)
				{
					propholder = new GameObject(propHolderName);
				}
			}
			return propholder;
		}
	}


	const string propNotFoundPath = "TrackResources/Props/notfound";

	public GameObject prefab;
	public string name;

	public string propPath;
	public Matrix4x4 triTransform;
	public Matrix4x4 propTransform;
	public Quaternion rotation;
	public Vector3 scaleFactor;

	public bool useLongIndex;

	public bool enabled = true;

	public int LODLevel;
	public int levelOffset;

	public PropVertRef[] vertRefs = new PropVertRef[3];
	/// <summary>
	/// One slot per vertex reference, filled by AddLoop; a slot stays null until a matching loop
	/// arrives.
	/// </summary>
	SLoop[] loops = new SLoop[3];
	
	public PropData(GameObject prop, GameObject prefab, bool useLong, int levelOffset, Motif motif, SVertex[] verts)
	{
		this.prefab = prefab;
        this.name = prefab.name;
		propTransform = prop.transform.localToWorldMatrix;
		this.levelOffset = levelOffset;
		useLongIndex = useLong;
		Quaternion oRotation;
		triTransform = Utility.TriMatrix(new Vector3[]{verts[0].transform.position, verts[1].transform.position, verts[2].transform.position}, out oRotation);
		LODLevel = verts[0].sRenderer.LODLevel;
		
		scaleFactor = new Vector3(1/verts[0].localScale.x, 1/verts[0].localScale.y, 1/verts[0].localScale.z);
		vertRefs[0] = new PropVertRef(verts[0], motif, levelOffset, useLongIndex);
		vertRefs[1] = new PropVertRef(verts[1], motif, levelOffset, useLongIndex);
		vertRefs[2] = new PropVertRef(verts[2], motif, levelOffset, useLongIndex);
		
		
		// Equals inverse(oRotation) * prop rotation, the rotation within the triangle frame; Place
		// puts the new frame's rotation in front of it to carry the rotation over.
		rotation = Quaternion.Inverse(Quaternion.Inverse(prop.transform.rotation) * oRotation );
	}
	
	/// <summary>
	/// propPath keeps the saved path, while the callback rewrites obj.str to a resource path before
	/// loading; if that fails, the not-found prefab is loaded and a warning is logged.
	/// </summary>
	public PropData(JSONObject data)
	{
		data.GetField(ref enabled, "enabled");
		data.GetField(ref propPath, "prop");
        data.GetField(ref name, "name");
		data.GetField("prop", (JSONObject obj) => {
			if(TrackData.PathToResourcePath(ref obj.str))
				prefab = (GameObject)Resources.Load(obj.str);
			else
			{
				prefab = (GameObject)Resources.Load(propNotFoundPath);
				Debug.LogWarning("Couldn't access resource " + obj.str);
			}
		});
		data.GetField("tt", (JSONObject obj) => {
			triTransform = JSONTemplates.ToMatrix4x4(obj);
		});
		data.GetField("pt", (JSONObject obj) => {
			propTransform = JSONTemplates.ToMatrix4x4(obj);
		});
		data.GetField("rotation", (JSONObject obj) => {
			rotation = JSONTemplates.ToQuaternion(obj);
		});
		data.GetField("scale", (JSONObject obj) => {
			scaleFactor = JSONTemplates.ToVector3(obj);
		});
		data.GetField(ref useLongIndex, "useLI");
		data.GetField(ref LODLevel, "LOD");
		data.GetField(ref levelOffset, "offset");
		data.GetField("vRefs", (JSONObject obj) => {
			for(int i=0; i<obj.list.Count; i++)
				vertRefs[i] = new PropVertRef(obj.list[i]);
		});
	}
	
	public void Place(SLoop lastLoop, Vector3[] points, Vector3 scale, int layer = 0, bool distortionScale = false)
	{
		if(!enabled)
			return;

		if(prefab == null)
		{
			Debug.Log("Prop missing prefab");
			return;
		}
		
		Quaternion oRotation;
		Matrix4x4 newTriMatrix = Utility.TriMatrix(points, out oRotation);
		
		// newMat works out to newFrame * inverse(triTransform) * propTransform, which takes the
		// prop into the saved triangle's frame and out through the new one; its translation gives
		// the position.
		newTriMatrix = triTransform * newTriMatrix.inverse;
		Matrix4x4 newMat = newTriMatrix.inverse * propTransform;
		GameObject go = (GameObject)GameObject.Instantiate(prefab);
		SetLayerRecursively(go, layer);
		go.transform.parent = SComponent.MiscContainer.transform;
		go.transform.rotation = oRotation * rotation;
		go.transform.position = newMat.MultiplyPoint(Vector3.zero);
		
		// Here scale follows the new triangle's stretch, taken from the mapped origin minus the
		// mapped (1,1,1); otherwise the prefab scale is multiplied by scale and by the stored
		// inverse vertex scale.
		if(distortionScale)
		{
			Vector3 tp = newMat.MultiplyPoint(Vector3.one);
			go.transform.localScale = go.transform.position - tp;
		}
		else
		{
			go.transform.localScale = Vector3.Scale(Vector3.Scale(go.transform.localScale, scale), scaleFactor);
		}
		
		lastLoop.props.Add(go);
		lastLoop.propFabs.Add(prefab);

		// This is set after SetLayerRecursively, so only the root gets this layer.
		if(!Application.isPlaying) //editor only
		{
			go.layer = LayerNames.PROP_LAYER_NUM;
		}
		
		go.transform.parent = PropHolder.transform;
	}

	/// <summary>
	/// Matches the loop by its index entry at currentLevel minus levelOffset, clamped to the index
	/// range; for example, offset 2 at level 1 gives -1, which is clamped to 0. PropVertRef used
	/// the same offset and useLongIndex choice when it stored loopIndex.
	/// </summary>
	public void AddLoop(SLoop loop, int currentLevel, int layer, Vector3 scale)
	{
		currentLevel -= levelOffset;
		if(currentLevel < 0)
			currentLevel = 0;
		
		if(currentLevel >= loop.indices.Count)
			currentLevel = loop.indices.Count - 1;

		

		for(int i=0; i<3;i++)
		{
			if(useLongIndex)
			{
				if(vertRefs[i].loopIndex == loop.indices[currentLevel].longIndex)
				{
					loops[i] = loop;
				}
			}
			else
			{
				if(vertRefs[i].loopIndex == loop.indices[currentLevel].repeatIndex)
				{
					loops[i] = loop;
				}
			}
		}
		
		// The set is complete only when every slot has a loop that holds the referenced vertex
		// index.
		bool allSet = true;
		for(int i=0; i<loops.Length; i++)
		{
			if(loops[i] == null)
			{
				allSet = false;
				continue;
			}
				
			if(loops[i].vertices.Count <= vertRefs[i].vertIndex)
			{
				allSet = false;
			}
		}
		
		if(allSet)
		{		
			Vector3[] points = new Vector3[3]{loops[0].vertices[vertRefs[0].vertIndex].position, loops[1].vertices[vertRefs[1].vertIndex].position, loops[2].vertices[vertRefs[2].vertIndex].position, };
			// The prop is recorded on the loop that completed the set, and clearing the slots then
			// starts a fresh set.
			Place(loop, points, scale, layer, false);
			loops = new SLoop[3];
		}
	}
	
	public static void SetLayerRecursively(GameObject g, int layer)
	{
		g.layer = layer;
		foreach( Transform o in g.transform )
		{
			if( o.gameObject != g )
				SetLayerRecursively(o.gameObject, layer);
		}
	}
	
	/// <summary>
	/// Drops partly gathered loops so they cannot complete a set in a later pass.
	/// </summary>
	public void Reset()
	{
		loops = new SLoop[3];
	}

	public JSONObject JSON()
	{
		JSONObject data = JSONObject.Create();
		data.AddField("enabled", enabled);
		data.AddField("name", name);
		data.AddField("prop", propPath);
		data.AddField("tt", JSONTemplates.FromMatrix4x4(triTransform));
		data.AddField("pt", JSONTemplates.FromMatrix4x4(propTransform));
		data.AddField("rotation", JSONTemplates.FromQuaternion(rotation));
		data.AddField("scale", JSONTemplates.FromVector3(scaleFactor));
		data.AddField("useLI", useLongIndex);
		data.AddField("LOD", LODLevel);
		data.AddField("offset", levelOffset);
		data.AddField("vRefs", delegate (JSONObject vRefs) {
			foreach(PropVertRef vRef in vertRefs)
			{
				vRefs.Add(vRef.JSON());
			}
		});
		return data;
	}
}
