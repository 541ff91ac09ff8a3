/*
 * Point in a doubly linked chain (next/previous) that may belong to an SLoop. It carries neighbor
 * links, several render vertices keyed by index, and motion settings (type, pauseTime, speed).
 * AddNext and AddPrevious create pooled copies, splice them into the chain, reparent them and
 * register them with the loop, adding to the loop length when extending an end. The static
 * DistanceAlong helpers walk the chain by arc length. Destroy unlinks the vertex, and the
 * finalizer resets it and returns it to a static queue that Create draws from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// OVR SVertex.
/// </summary>
public class SVertex : SComponent {

	public List<SLink> neighbors = new List<SLink>();

	public bool seamVert;
	public int loopOrder;
	public float colliderRadius = 0.125f;
	const int MAX_POOL_SIZE = 10000;
	public enum Type {CONTINUE, PAUSE, STOP, REVERSE};
	public Type type;
	public Vector3 origPosition;
	public SVertexBehavior behavior;
	public SLoop loop;
	public SLoop previousLoop;
	public SLoop nextLoop;
	public bool destroyed;
	public float pauseTime = 1.0F;
	public float speed = 2.0F;
	public bool fromPrevious = true;
	public bool fromNext = true;
	public SVertex next;
	public SVertex previous;
	public SMesh _mesh;
	public int UVCount;
	public float maxUVDist;
	public Quaternion refRotation;
	public float lengthSoFar;

	public bool includeInRenderMesh = false;
	public bool mergeFlag = false;
	public bool loopFlag = false;
	public bool drawFlag = false;
	

	public override string title 
	{
		get {return "SVertex " + UNIQUE_ID;}
	}

	/// <summary>
	/// OVR SVertex mesh.
	/// </summary>
	public SMesh mesh
	{
		get
		{
			if(loop != null)
			{
				return loop.mesh;
			}
			return _mesh;
		}
		set
		{
			_mesh = value;
		}
	}

	/// <summary>
	/// Parallel to renderVertList: entry i is the key of renderVertList[i], matched against link
	/// keys by GetRenderVert.
	/// </summary>
	public List<int> renderVertIndex = new List<int>(4);
	public List<SRenderVert> renderVertList = new List<SRenderVert>(4);

	public void AddRenderVert(int index, SRenderVert vert)
	{
		renderVertIndex.Add(index);
		renderVertList.Add(vert);
	}


	/// <summary>
	/// Gets the render vert.
	/// </summary>
	/// <returns>The render vert.</returns>
	/// <param name="index">Index.</param>
	public SRenderVert GetRenderVert(int index)
	{
		int renderIndex = renderVertIndex.IndexOf(index);
		
		if(renderIndex >= 0 && renderVertList.Count > renderIndex)
		{
			return renderVertList[renderIndex];
		}
		return null;
	}

	SRenderVert _renderVert = null;
	/// <summary>
	/// Caches the first render vertex on the first read that finds one. Later edits to the list do
	/// not change it until the finalizer clears _renderVert.
	/// </summary>
	public SRenderVert renderVert
	{
		get {
			if(_renderVert != null) return _renderVert;

			if(renderVertList.Count > 0)
			{
				_renderVert = renderVertList[0];
			}
			return _renderVert;

		}
	}

	/// <summary>
	/// Falls back to a unit vector, right here and left in toPrevious, when there is no neighbor.
	/// </summary>
	public Vector3 toNext
	{
		get
		{
			if(next != null) 
			{
				return next.localPosition - localPosition;
			}
			
			return Vector3.right;
		}
	}
	
	public Vector3 toPrevious
	{
		get
		{
			if(previous != null)
			{
				return previous.localPosition - localPosition;
			}
			
			return Vector3.left;
		}
	}
	
	public static Queue<SVertex> releaseQueue = new Queue<SVertex>();
	public static int[] frameHold = new int[numHold];
	public static float[] timeHold = new float[numHold];
	public const int numHold = 15;
	public static int holdPointer;

	public static SVertex Create()
	{
		SVertex vert = null;
		while(vert == null && releaseQueue.Count > 0)
		{		
			lock (releaseQueue) vert = releaseQueue.Dequeue();	
		}
		
		if(vert != null)
		{
			return vert;
		}
		
		return new SVertex();
	}

	public static int totalCount;
	public static int frameCount;
	

	/// <summary>
	/// The overload called here also increments both counters, so this path counts each vertex
	/// twice.
	/// </summary>
	public void SetUp(bool withObject = false)
	{
		SetUp (Vector3.zero, withObject);
		
		totalCount++;
		frameCount++;
	}

	public void SetUp(Vector3 position, bool withObject = false)
	{
		base.SetUp(position, withObject);
		
		totalCount++;
		frameCount++;
		
		origPosition = localPosition;
	}


	/// <summary>
	/// Copies chain links, loop and mesh from orig, and gives each render vertex a fresh pooled
	/// copy under the same key. The neighbor links are orig's own entries, added to this list.
	/// </summary>
	public void SetUp(SVertex orig, bool withObject = false)
	{
		base.SetUp(orig, withObject);
		
		totalCount++;
		frameCount++;
		
		origPosition = localPosition;
		
		this.loop = orig.loop;
		this.mesh = orig.mesh;
		this.next = orig.next;
		this.previous = orig.previous;
		this.seamVert = orig.seamVert;

		for(int i = 0; i < orig.renderVertList.Count; i++)
		{
			SRenderVert vert = orig.renderVertList[i];
			int index = orig.renderVertIndex[i];
			SRenderVert newVert = SRenderVert.Create();

			newVert.SetUp(vert);
			this.AddRenderVert(index, newVert);
			// The copied render vertices point at orig.copyMate, not at this vertex.
			newVert.parent = (SVertex)orig.copyMate;
		}

		foreach(SLink link in orig.neighbors)
		{
			neighbors.Add(link);
		}


	}
	
	
	public void AddNeighbor(SVertex neighbor)
	{
		neighbors.Add(new SLink(this, neighbor));
	}

	public void AddNeighbor(SVertex neighbor, SVertex triVert, bool triOrder = false)
	{
		neighbors.Add(new SLink(this, neighbor, triVert, triOrder));
	}


	public void swap()
	{
		SVertex swap = next;
		next = previous;
		previous = swap;
	}

	/// <summary>
	/// Adds next.
	/// </summary>
	/// <returns>The next.</returns>
	public SVertex AddNext()
	{
		SVertex newVert = SVertex.Create();
		newVert.SetUp(this, makeObjectsForChildren);

		AddNext(newVert);
		return newVert;
	} 

	public SVertex AddNext(Vector3 position)
	{
		var hadNext = next != null;

	
		var newVert = AddNext();
		newVert.position = position;

		// Length grows only when appending at the end of the chain. For example, this at the
		// origin and the new vertex at (3,4,0) add 5, and the new vertex's lengthSoFar is the new
		// total.
		if(!hadNext)
		{
			if(loop != null){
				loop.length += toNext.magnitude;
				newVert.lengthSoFar = loop.length;
			}
		}

		return newVert;
	}
	
	/// <summary>
	/// Splices vert between this and the old next, gives it this vertex's parent, and registers it
	/// with the loop. AddPrevious mirrors this.
	/// </summary>
	public SVertex AddNext(SVertex vert)
	{
		if(next != null)
		{
			next.previous = vert;
			vert.next = next;
		}

		vert.ParentTo(parent); 
		
		next = vert;
		vert.previous = this;
		
		if(loop != null)
		{
			loop.AddVert(vert);
		}
		
		return vert;
	}
	
	public SVertex AddPrevious()
	{
		SVertex newVert = SVertex.Create();
		newVert.SetUp(this, makeObjectsForChildren);

		AddPrevious(newVert);
		return newVert;
	}
	
	public SVertex AddPrevious(Vector3 position)
	{
		var hadPrevious =	previous != null;

		SVertex newVert = AddPrevious();
		newVert.position = position;
		
		if(!hadPrevious)
		{
			if(loop != null)
			{
				loop.length += toPrevious.magnitude;
				newVert.lengthSoFar = loop.length;
			}
		}

		return newVert;
	}
	
	public SVertex AddPrevious(SVertex vert)
	{
		if(previous != null)
		{
			previous.next = vert;
			vert.previous = previous;
		}

		vert.ParentTo(parent); 
		
		previous = vert;
		vert.next = this;
		
		if(loop != null)
		{
			// Registers the new vertex at one slot before this vertex's loop order.
			loop.AddVert(vert, loopOrder - 1);
		}
		
		return vert;
	}

	/// <summary>
	/// Walks forward, subtracting each segment length, and returns false if the chain ends first;
	/// start and current have moved by then. On success, start is the vertex behind current.
	/// Example: vertices at x=0,1,2 with distance 1.5 end with current at x=1.5 and start at x=1.
	/// </summary>
	public static bool DistanceAlong(ref SVertex start, ref Vector3 current, float distance)
	{
		if(distance <= 0) 
		{
			Debug.LogWarning("zero distance");
			return false;
		}

		while(distance > 0)
		{
			if(start.next == null)
			{
				return false;
			}
			start = start.next;
			distance -= (current - start.position).magnitude;
			current = start.position;
		}

		start = start.previous;
		// Distance is zero or negative here, so current moves back from the last vertex toward
		// start by the overshoot.
		current = current + (current - start.position).normalized * distance;
		return true;
	}

	public static bool DistanceAlongReverse(ref SVertex start, ref Vector3 current, float distance)
	{
		if(distance <= 0) 
		{
			Debug.LogWarning("zero distance");
			return false;
		}
		
		while(distance > 0)
		{
			if(start.previous == null)
			{
				return false;
			}
			start = start.previous;
			distance -= (current - start.position).magnitude;
			current = start.position;
		}
		
		start = start.next;
		current = current + (current - start.position).normalized * distance;
		return true;
	}

	/// <summary>
	/// Steps back while current lies behind vert along the direction to vert.next. This needs
	/// vert.next, and vert.previous on every step taken.
	/// </summary>
	public static void SetBehind(ref SVertex vert, Vector3 current)
	{
		if(Vector3.Dot(vert.next.position - vert.position, current - vert.position) < 0)
		{
			vert = vert.previous;
			SetBehind(ref vert, current);
		}
	}

	
	public override string ToString()
	{
		return "SVertex " + num + " - " + position;	
	}
	
	
	/// <summary>
	/// Blend factor is the distance from origin divided by the length of origin's segment: 1 along
	/// a segment of 4 gives 0.25. Quaternion.Lerp clamps it to 0..1.
	/// </summary>
	public void InterpRotation(SVertex origin)
	{
		if(origin.next != null)
		{
			float lengthPrev = (origin.position - origin.next.position).magnitude;
			float lengthCurrent = (position - origin.position).magnitude;
			this.rotation = Quaternion.Lerp(origin.rotation, origin.next.rotation, lengthCurrent/lengthPrev);
		}
	}
	
	
	/// <summary>
	/// Neighbors' next and previous fields are not changed here. Unity allows Destroy only in play
	/// mode, hence DestroyImmediate in the editor.
	/// </summary>
	internal override void Destroy()
	{
		destroyed = true;

		UnParent(true);

		this.previous = null;
		this.next = null;

		if(gameObject)
		{
			if(Application.isPlaying)
				UnityEngine.Object.Destroy(gameObject);
			else 
				UnityEngine.Object.DestroyImmediate(gameObject);
		}

		base.Destroy();
	}

	public List<SLoop> trackLoops = new List<SLoop>();
	/// <summary>
	/// Removes and destroys each tracked loop whose renderer is not a spout renderer, collecting
	/// those renderers in rends. The list is then emptied, including the loops that were kept.
	/// </summary>
	internal void RemoveLoops(HashSet<SRenderer> rends)
	{
		foreach(SLoop loop in trackLoops)
		{
			if(!loop.sRenderer.spoutRenderer)
			{
				rends.Add(loop.sRenderer);
				loop.RemoveSelf();
				loop.Destroy();
			}
		}

		trackLoops.Clear();
	}

	public static void ClearPool(){
		pool = false;
		lock (releaseQueue) releaseQueue.Clear();
		pool = true;
	}
	static bool pool = true;

	/// <summary>
	/// While pooling is on and fewer than 10000 vertices are queued, every field is reset to its
	/// declared default and the vertex enqueues itself for Create.
	/// </summary>
	~SVertex () {
		if(pool && releaseQueue.Count < MAX_POOL_SIZE)
		{
			seamVert = false;
			loopOrder = 0;
			colliderRadius = 0.125f;
			type =  SVertex.Type.CONTINUE;
			origPosition = new Vector3();
			behavior = null;
			neighbors.Clear();
			loop = null;
			previousLoop =  null;
			nextLoop = null;
			destroyed = false;
			next = null;
			previous = null;
			_mesh = null;
			UVCount = 0;
			maxUVDist = 0;
			pauseTime = 1.0F;
			speed = 2.0F;
			fromPrevious = true;
			fromNext = true;
			refRotation = Quaternion.identity;
			lengthSoFar = 0;
			includeInRenderMesh = false;
			mergeFlag = false;
			loopFlag = false;
			drawFlag = false;
			renderVertIndex.Clear();
			renderVertList.Clear();
			trackLoops.Clear(); // a pooled vertex brings no other spline's loops to a later trim
			_renderVert = null;
			ClearState();
			lock (releaseQueue) releaseQueue.Enqueue(this);
		}
	}


}
