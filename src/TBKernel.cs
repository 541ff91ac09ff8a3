/*
 * Turns a kernel mesh into an ordered chain of cross-section loops. SetUp builds an SMesh
 * template, starts from the vertex with the largest local z, and walks neighbour links to collect
 * each next loop from vertices not yet assigned. It then orders each loop's vertices, flags links
 * that point forward, centres each loop on its mean z, and records the gaps between loops and each
 * loop's width. Loading and saving use JSON with the same keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TBKernel : Nullable {
	/// <summary>
	/// Shared counter that gives each loop built by any kernel a distinct LoopID.
	/// </summary>
	static int nextLoopID;
	public string name;

    public SLoop lastLoop;

    public Mesh geom;
    public string geomPath;
    public SMesh template;

	public bool reverseNormals, reverseLoops, reverseUV, bullshitUVs, spout;

	public Material trackMaterial;
	public string materialPath;

	public static int MAX_SPLINE_LENGTH = 200;
	/// <summary>
	/// One gap per loop, holding the distance to the next loop; the last entry is 0.
	/// </summary>
	public List<float> sectionGaps = new List<float>();
	/// <summary>
	/// loopWidths are kept across SetUp calls and only extended, while loopWidthRefs receive the
	/// measured width on every pass.
	/// </summary>
	public List<float> loopWidths = new List<float>();
	public List<float> loopWidthRefs = new List<float>();
	public List<SLoop> loops {
		get {
			if(template != null)
			{
				return template.loops;
			}
			Debug.LogWarning("NO TEMPLATE ON: " + name);
			return null;
		}		
	}

	public TBKernel(){}

	public TBKernel(JSONObject data)
	{
		// A kernel without geom throws ArgumentException; LoadFail logs each other field that is
		// missing.
		if(data["geom"])
		{
			geom = TrackData.GetMesh(data["geom"].str);
			geomPath = data["geom"].str;
			data.GetField("name", (JSONObject obj) => {
				name = obj.str;
			}, LoadFail);
			data.GetField(ref bullshitUVs, "BSUV", LoadFail);
			data.GetField(ref reverseUV, "revUV", LoadFail);
			data.GetField(ref reverseLoops, "loops", LoadFail);
			data.GetField(ref reverseNormals, "normals", LoadFail);
			data.GetField(ref spout, "spout", LoadFail);
			
			data.GetField(ref materialPath, "material");
			data.GetField("material", (JSONObject obj) => {
				if(TrackData.PathToResourcePath(ref obj.str))
				{
					trackMaterial = Resources.Load(obj.str) as Material;
				}
			}, LoadFail);
		}
		else
		{
			throw new ArgumentException();
		}
	}

	public void LoadFail(string fieldName)
	{
		Debug.LogWarning("Problem loading TBKernel, " + fieldName + " not set");
	}

	public void Reset () {
		sectionGaps.Clear();
		loopWidthRefs.Clear();
	}
	
	public void SetUp(bool objectsForChildren = false)
	{
		if(geom)
		{
            SLoop loop;
			
			template = new SMesh();
			template.SetUp(geom, objectsForChildren, objectsForChildren, trackMaterial);

			if(template.gameObject)
			   template.gameObject.name = name + " template";

            // Loop 0 holds only this start vertex, which is linked to itself.
            SVertex vert = template.vertices[FindStart(template)];
			vert.next = vert.previous = vert;

            loop = vert.loop = SLoop.Create();
			loop.SetUp(false, objectsForChildren, objectsForChildren);
			loop.bullshitUVS = bullshitUVs;
			loop.reverseUV = reverseUV;	
			if(loop.gameObject)
				loop.gameObject.name = name + " Loop 0";
			
            loop.mesh = template;
			
			vert.loop.AddVert(vert);
			loop.ParentTo(template);
			loops.Add(vert.loop);

			// With spout, every render vertex is bound fully to the bone numbered by its loop's
			// meshOrder.
			if(spout)
			{
				for(int i = 0; i<loop.vertices.Count; i++)
				{
					SVertex v = loop.vertices[i];
					for(int j=0; j<v.renderVertList.Count; j++)
					{
						v.renderVertList[j].boneWeight = new BoneWeight() { boneIndex0 = loop.meshOrder, weight0 = 1 };
					}
				}
			}
			
            bool looping = true;
			int meshOrder = 1;

			float prevZ = vert.position.z;
			
			sectionGaps.Clear();
			
			while(looping){
				//create new loop
                SLoop newloop = SLoop.Create();
				newloop.SetUp(false, objectsForChildren, objectsForChildren);

				// The range starts at (0,0), so it always spans x = 0; vertices at x 1 to 3 give a
				// width of 3.
				Vector2 minMaxX = new Vector2(0,0);
				
				newloop.meshOrder = meshOrder++;
				newloop.kernel = this;
				if(newloop.gameObject)
					newloop.gameObject.name = name + " Loop " + meshOrder;
				newloop.LoopID = nextLoopID++;
				newloop.bullshitUVS = bullshitUVs;
				newloop.reverseUV = reverseUV;
				newloop.mesh = template;
				newloop.ParentTo(template);
				
				//link loops
				loop.next = newloop;
				loop.reverseNormals = reverseNormals;
				newloop.previous = loop;

				
                foreach(SVertex loopVert in loop.vertices)
				{
					loopVert.nextLoop = newloop;
					
					if(loopVert.position.x < minMaxX.x)
						minMaxX.x = loopVert.position.x;
					if(loopVert.position.x > minMaxX.y)
						minMaxX.y = loopVert.position.x;
						
					if(spout)
					{
						for(int i = 0; i<loopVert.renderVertList.Count; i++)
						{
							loopVert.renderVertList[i].boneWeight = new BoneWeight() { boneIndex0 = loop.meshOrder, weight0 = 1 };
						}
					}
					 
					//for every vert attached to this vert
					//[we do this because our geom contains no normal information]
                    foreach(SLink link in loopVert.neighbors)
					{
						
						// Only vertices not yet in a loop join the new one, so the walk keeps
						// moving away from the start.
						if (link.toVert.loop == null && link.toVert != loopVert )
						{
							link.toVert.previousLoop = loop;
							newloop.vertices.Add(link.toVert);
							link.toVert.ParentTo(newloop);
							link.toVert.loop = newloop;
						}
					}
					//check to see if we found any new vertices
					if(newloop.vertices.Count < 1 && loopVert == loop.vertices[loop.vertices.Count - 1])
					{
						// Once the loop's last vertex yields no new neighbours either, the walk
						// ends; the empty loop object is then destroyed.
						looping = false;
						if(newloop.gameObject)
						{
							if(Application.isPlaying)
								GameObject.Destroy(newloop.gameObject);
							else
								GameObject.DestroyImmediate(newloop.gameObject);
						}
						foreach(SVertex lastVert in loop.vertices)
							lastVert.nextLoop = null;
						newloop = null;
						break;
					}
				}
								
				loopWidthRefs.Add(minMaxX.y - minMaxX.x);
				
				if(loopWidths.Count < loops.Count)
					loopWidths.Add(minMaxX.y - minMaxX.x);
				
				// The current loop is the last one added, at loops.Count - 1.
				loop.width = loopWidths[loops.Count - 1];
				//move on
				loop = newloop;
				
				if(loop != null) loops.Add(loop);
			}
			
			foreach(SLoop loopCheck in loops)
			{
				loopCheck.OrderVerts();
			}
			lastLoop = loops[loops.Count-1];
			
			bool first = true;
			foreach(SLoop loopCenter in loops)
			{

				Vector3 center = Vector3.zero;
				foreach(SVertex loopVert in loopCenter.vertices)
				{
					foreach(SLink loopVertNeighbor in loopVert.neighbors)
					{
						if(loopVertNeighbor.toVert.loop == loopCenter.next)
							loopVertNeighbor.lookForward = true;
						if(loopVertNeighbor.triVert.loop == loopCenter.next)
							loopVertNeighbor.lookForward = true;
					}
					center += loopVert.localPosition;
				}
				center /= loopCenter.vertices.Count;
				// Only the mean z is kept, so loops are centred along z alone.
				center = new Vector3(0, 0, center.z);
				
				if(!first)
				{
					// For loop centres at z 10, 6 and 1 this gives gaps of 4 and 5; the 0 appended
					// after the loop closes the list.
					sectionGaps.Add(prevZ - center.z);
				}
				
				prevZ = center.z;
				//move to center
				loopCenter.localPosition = center;
				foreach(SVertex loopVert in loopCenter.vertices)
				{
					loopVert.localPosition -= center;
					
					//flips him for easier rotation
					loopVert.localPosition = new Vector3(loopVert.localPosition.x, loopVert.localPosition.y, -loopVert.localPosition.z);
				}
				first = false;
			}
			sectionGaps.Add(0);
		}
	}
	
	/// <summary>
	/// Returns the index of the vertex with the largest local z; ties keep the first, and an empty
	/// mesh gives 0.
	/// </summary>
	int FindStart(SMesh geom)
	{
		float maxZ = float.NegativeInfinity;
		int vertIndex = 0;
		for(int i=0; i<geom.vertices.Count; i++)
		{
			if(geom.vertices[i].localPosition.z > maxZ)
			{
				maxZ = geom.vertices[i].localPosition.z;
				vertIndex = i;
			}
		}
		return vertIndex;
	}
	
	/// <summary>
	/// Writes every field unconditionally, under the keys the JSON constructor reads.
	/// </summary>
	public JSONObject JSON()
	{
		return JSONObject.Create(delegate(JSONObject kernel) {
			kernel.AddField("name", name);
			kernel.AddField("geom", geomPath);
			kernel.AddField("normals", reverseNormals);
			kernel.AddField("loops", reverseLoops);
			kernel.AddField("BSUV", bullshitUVs);
			kernel.AddField("revUV", reverseUV);
			kernel.AddField("spout", spout);
			kernel.AddField("material", materialPath);
		});
	}
}
