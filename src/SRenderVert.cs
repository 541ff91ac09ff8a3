/*
 * Links one SVertex (parent) to a render-side vertex with uv, material, bone weight and a rotation
 * offset. Two pairs of parallel lists record this vertex's index in each SRenderer's mesh and the
 * triangle list kept for each Mesh. Rotation, normal and tangent are cached and recomputed lazily
 * when their dirty flags are set. Instances come from Create, which reuses objects that the
 * finalizer has reset and put back on a static queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SRenderVert {

	private const int MAX_POOL_SIZE = 10000;

	public bool reflect;
	
	public SVertex parent;
	public int origIndex;
	/// <summary>
	/// Parallel to meshIndexRender: entry i is this vertex's index in the mesh of renderer i, so
	/// both lists must keep the same length and order.
	/// </summary>
	public List<int> meshVertIndex = new List<int>(4);
	public List<SRenderer> meshIndexRender = new List<SRenderer>(4);

	/// <summary>
	/// Parallel to triMesh: triList[i] holds the triangles recorded for triMesh[i].
	/// </summary>
	public List<List<STri>> triList = new List<List<STri>>(4);
	public List<Mesh> triMesh = new List<Mesh>(4);

	public Vector2 uv;

	private Quaternion _rotationOffset = Quaternion.identity;

	public BoneWeight boneWeight = new BoneWeight();

	public Material material;

	public bool rotationDirty, normalDirty, tangentDirty;
	Quaternion rotationCache;
	public bool temporary = false;

	public void AddMeshIndex(SRenderer render, int index)
	{
		meshIndexRender.Add(render);
		meshVertIndex.Add(index);
	}
	
	
	/// <summary>
	/// Overwrites the entry for a renderer already listed, or appends a new pair. This keeps one
	/// entry per renderer as long as AddMeshIndex is not also used for it.
	/// </summary>
	public void SetMeshIndex(SRenderer render, int index)
	{
		var renderIndex = meshIndexRender.IndexOf(render);
		
		if(renderIndex < 0)
		{
			meshIndexRender.Add(render);
			meshVertIndex.Add(index);
		}
		else
		{
			meshIndexRender[renderIndex] = render;
			meshVertIndex[renderIndex] = index;
		}
		
	}
	
	/// <summary>
	/// Returns -1 when the renderer has no entry; with duplicates, the first match wins.
	/// </summary>
	public int GetMeshIndex(SRenderer render)
	{
		int renderIndex = meshIndexRender.IndexOf(render);
		
		if(renderIndex >= 0 && meshVertIndex.Count > renderIndex)
		{
			return meshVertIndex[renderIndex];
		}
		return -1;
	}
	
	public bool RemoveMeshIndex(SRenderer render)
	{
		int renderIndex = meshIndexRender.IndexOf(render);
		
		if(renderIndex >= 0 && meshVertIndex.Count > renderIndex)
		{
			meshIndexRender.RemoveAt(renderIndex);
			meshVertIndex.RemoveAt(renderIndex);
			return true;
		}
		return false;
	}
	
	
	/// <summary>
	/// Appends without a duplicate check; GetTriList and RemoveTriList act on the first matching
	/// mesh only.
	/// </summary>
	public void AddTriList(Mesh mesh, List<STri> list)
	{	
		triMesh.Add(mesh);
		triList.Add(list);
	}
	
	public List<STri> GetTriList(Mesh mesh)
	{
		int index = triMesh.IndexOf(mesh);
		
		if(index >= 0 && triMesh.Count > index)
		{
			return triList[index];
		}
		
		return null;
	}
	
	public bool RemoveTriList(Mesh mesh)
	{
		int index = triMesh.IndexOf(mesh);
		
		if(index >= 0 && triMesh.Count > index)
		{
			triMesh.RemoveAt(index);
			triList.RemoveAt(index);
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// OVR SRenderVert rotation offset.
	/// </summary>
	public Quaternion rotationOffset
	{
		get
		{
			return _rotationOffset;
		}
		set
		{
			rotationDirty = true;
			normalDirty = true;
			tangentDirty = true;
			_rotationOffset = value;
		}
	}
	
	/// <summary>
	/// Combines the parent's rotation with the offset. The result is recomputed only while
	/// rotationDirty is set, which happens in the rotationOffset setter or wherever the public flag
	/// is set directly.
	/// </summary>
	public Quaternion rotation
	{
		get
		{
			if(rotationDirty)
			{	
				rotationCache = parent.rotation * rotationOffset;
				rotationDirty = false;
			}
			
			return rotationCache;
		}
	}

	public Vector3 normal
	{
		get{
			if(normalDirty)
			{
				normalCache = rotation * Vector3.up;
				// Reflecting across the plane with normal Vector3.forward negates z: (0, 0.6, 0.8)
				// becomes (0, 0.6, -0.8).
				if(reflect)
				{
					normalCache = Vector3.Reflect(normalCache, Vector3.forward);
				}
				normalDirty = false;
			}
			return normalCache;
		}
	}

	public Vector3 tangent
	{
		get{
			if(tangentDirty)
			{
				// The tangent is never reflected, even when reflect is set.
				tangentCache = rotation * Vector3.back;
				tangentDirty = false;
			}
			return tangentCache;
		}
	}

	Vector3 normalCache;
	Vector3 tangentCache;

	public static System.Collections.Generic.Queue<SRenderVert> releaseQueue = new System.Collections.Generic.Queue<SRenderVert>();
	/// <summary>
	/// Dequeues under the lock until it gets a non-null vertex or the queue is empty, and only then
	/// allocates. A reused vertex keeps the cleared state left by the finalizer.
	/// </summary>
	public static SRenderVert Create()
	{
		SRenderVert vert = null;
		while(vert == null && releaseQueue.Count > 0)
		{		
			lock (releaseQueue) vert = releaseQueue.Dequeue();	
		}
		
		if(vert != null)
		{
			return vert;
		}
		
		return new SRenderVert();
	}

	/// <summary>
	/// Copies the mesh-index pairs but leaves triMesh and triList empty; reflect and temporary are
	/// not copied. Assigning through rotationOffset marks all three caches dirty.
	/// </summary>
	public void SetUp(SRenderVert orig)
	{
		this.uv = orig.uv;
		this.boneWeight = orig.boneWeight;
		this.rotationOffset = orig.rotationOffset;
		this.origIndex = orig.origIndex;
		this.parent = orig.parent;
		this.material = orig.material;

		meshVertIndex.Clear();
		meshIndexRender.Clear();
		triMesh.Clear();
		triList.Clear();

		meshVertIndex.Capacity = orig.meshVertIndex.Count;
		foreach(int index in orig.meshVertIndex)
		{
			meshVertIndex.Add(index);
		}

		meshIndexRender.Capacity = orig.meshIndexRender.Count;
		foreach(SRenderer render in orig.meshIndexRender)
		{
			meshIndexRender.Add(render);
		}
	}

	public void SetUp(Vector2 uv, Material material)
	{
		this.uv = uv;
		this.material = material;
	}
	
	public void SetUp(SVertex vert, Vector2 uv, Material material)
	{
		SetUp(uv, material);
		this.parent = vert;
		
		// Bone weights are copied from the vertex's first render vertex only if it has one.
		if(vert.renderVert != null)
			this.boneWeight = vert.renderVert.boneWeight;
		
		this.origIndex = vert.num;
	}


	public override string ToString()
	{
		return origIndex + " - " + uv + "";
	}
	

	/// <summary>
	/// Turning pool off while clearing stops finalizers that run at the same time from re-adding
	/// objects.
	/// </summary>
	public static void ClearPool(){
		pool = false;
		lock (releaseQueue) releaseQueue.Clear();
		pool = true;
	}
	static bool pool = true;

	/// <summary>
	/// While pooling is on and the queue holds fewer than 10000 items, the object resets its fields
	/// and enqueues itself. This keeps it reachable so Create can hand it out again; otherwise it
	/// is collected.
	/// </summary>
	~SRenderVert () {
		if(pool && releaseQueue.Count < MAX_POOL_SIZE)
		{
			reflect = false;
			_rotationOffset = Quaternion.identity;
			parent = null;
			origIndex = 0;
			triList.Clear();
			triMesh.Clear();
			meshVertIndex.Clear();
			meshIndexRender.Clear();
			uv = Vector3.zero;
			boneWeight = new BoneWeight();
			material = null;
			lock (releaseQueue) releaseQueue.Enqueue(this);
		}
	}



}
