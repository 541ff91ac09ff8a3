/*
 * Holds one loop of SVertex objects in an SMesh, kept both as the ordered vertices list and as a
 * next/previous chain between begin and end. SetUp either starts an empty loop with one vertex or
 * deep-copies another loop, then rewires copied vertices through copyMate. OrderVerts rebuilds the
 * chain from neighbor links, picks a seam vertex and reorders the list from it. FindSplineVertex
 * snaps a query segment onto the chain. RemoveSelf and Destroy tear the loop down, and the
 * finalizer resets a collected loop and queues it in releaseQueue for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class SLoop : SComponent
{

	/**
	 * Welcoming a great new member to the dynamic data structures circuit: THE QUEUE! Excitment and chaos ensues!
	 */
	public static Queue<SLoop> releaseQueue = new Queue<SLoop>();
	private const int   MAX_POOL_SIZE = 10000;
	/// <summary>
	/// When false, the finalizer leaves the object alone instead of resetting and queuing it.
	/// </summary>
	private static bool pool          = true;


	public override string title
	{
		get { return "SLoop " + UNIQUE_ID; }
	}

	public enum Type
	{
		CAP,
		SECTION,
		SPOUT
	};

	public Type type;
	public float length;

	// Mesh this loop belongs to
	public SMesh mesh;

	// Currently active verts
	public SVertex begin;
	public SVertex end;

	public List<SVertex> vertices;
	private bool removed;

	/// <summary>
	/// tris and nextTris are kept apart so ClearTris can remove either set on its own.
	/// </summary>
	public List<STri> tris     = new List<STri>();
	public List<STri> nextTris = new List<STri>();
	// Loop linkage
	public SLoop      previous;
	public SLoop      next;

	// Used when loop is a prototype of another (like in the case of a spout or uv-swap)
	public SLoop prototype;
	// Controllers that are currently on track
	public List<SLoopController> followers = new List<SLoopController>();

	public bool bullshitUVS;
	public bool reverseUV;
	public float width;
	// Used on kinect loops because the height mapper can't handle values that large
	public Vector3 offsetInverse;
	public int boneIdx;
	public List<MotifIndex> indices = new List<MotifIndex>();
	public MotifInstruction instruction;

	public int LoopID;
	public int meshOrder;

	public float LODLevel;
	public float UVScale;
	public bool reverseNormals;
	public float toNext;
	public float toPrevious;
	public float lengthSoFar;

    public bool transitionNext;
    public bool transitionPrevious;

	public TBKernel kernel;

	// Props
	public List<GameObject> props = new List<GameObject>();
	public List<GameObject> propFabs = new List<GameObject>();

    // Behavior
    public SLoopBehavior behavior;

	public SLoop()
	{
	}

	public static SLoop Create()
	{
		return new SLoop();
	}

	public void SetUp(bool withVertex = true, bool withObject = false, bool makeObjectsForChildren = false)
	{
		SetUp(Vector3.zero, withVertex, withObject, makeObjectsForChildren);
	}

	public void SetUp(Vector3 position, bool withVertex = true, bool withObject = false,
	                  bool makeObjectsForChildren = false)
	{
		// Runs base setup first so the id and any GameObject exist before the list is created and
		// the first vertex is parented to this loop.
		base.SetUp(position, withObject, makeObjectsForChildren);

		vertices = new List<SVertex>();
		if (withVertex)
		{
			AddVert();
		}
	}

	public void SetUp(SLoop orig, SLoop.Type type, bool withObject = false)
	{
		base.SetUp(orig, withObject);
		vertices = new List<SVertex>(orig.vertices.Count);
		foreach (SVertex vert in orig.vertices)
		{
			SVertex newVert = SVertex.Create();
			// Each vertex is deep-copied. Loop membership and parenting move to this loop only
			// when the original belonged to the original loop.
			newVert.SetUp(vert, makeObjectsForChildren);
			if (vert.loop == orig)
			{
				newVert.loop = this;
			}
			if (vert.parent == orig)
			{
				newVert.ParentTo(this, false);
			}
			AddVert(newVert, -1);
		}
		// Second pass, after every vertex is copied, so next/previous links to vertices later in
		// the list can also be switched to their copies through copyMate.
		foreach (SVertex vert in vertices)
		{
			if (type == Type.CAP)
			{
				for (int i = 0; i < vert.renderVertList.Count; i++)
				{
					vert.renderVertList[i].reflect = true;
				}
			}
			if (vert.next != null && vert.next.copyMate != null)
			{
				vert.next = (SVertex)vert.next.copyMate;
			}
			if (vert.previous != null && vert.previous.copyMate != null)
			{
				vert.previous = (SVertex)vert.previous.copyMate;
			}
		}
		// Copying a copy keeps the first loop as prototype, so every copy points to the same root
		// rather than forming a chain.
		if (orig.prototype != null)
		{
			prototype = orig.prototype;
		}
		else
		{
			prototype = orig;
		}
		this.type           = type;
		length              = orig.length;
		// Relies on the original begin and end having copyMate links to their copies.
		begin               = (SVertex)orig.begin.copyMate;
		end                 = (SVertex)orig.end.copyMate;
		offsetInverse       = orig.offsetInverse;
		width               = orig.width;
		mesh                = orig.mesh;
		LoopID              = orig.LoopID;
		meshOrder           = orig.meshOrder;
		reverseNormals      = orig.reverseNormals;
        transitionNext      = orig.transitionNext;
        transitionPrevious  = orig.transitionPrevious;
		bullshitUVS         = orig.bullshitUVS;
		reverseUV           = orig.reverseUV;
		kernel = orig.kernel;
	}

	public void SetUVY(float val, bool updateArrays = false)
	{
		for (int i = 0; i < vertices.Count; i++)
		{
			SVertex v = vertices[i];

			for (int r = 0; r < v.renderVertList.Count; r++)
			{
				SRenderVert rv = v.renderVertList[r];
				// Each render vertex's meshVertIndex and meshIndexRender are parallel lists; the
				// same uv is pushed into every mesh array entry.
				rv.uv.y = val;
				// If you're using the GL immidiate mode stuff, you don't want to do this.
				if (updateArrays)
				{
					for (int ri = 0; ri < rv.meshVertIndex.Count; ri++)
					{
						rv.meshIndexRender[ri].SetUV(rv.meshVertIndex[ri], rv.uv);
					}
				}
			}
		}
	}

	public void ClearTris(bool doNext = false)
	{
		if (doNext) {
			foreach (STri tri in nextTris)
			{
				tri.RemoveSelf();
			}
			nextTris.Clear();
		} else {
			foreach (STri tri in tris)
			{
				tri.RemoveSelf();
			}
			tris.Clear();
		}
	}

	/// <summary>
	/// Out-of-range indexes, negatives included, return null instead of throwing.
	/// </summary>
	public SVertex this[int index]
	{
		get {
			if (index > -1 && vertices.Count > index )
			{
				return vertices[index];
			} 
			else
			{
				return null;
			}
		}
	}

	public void Oust()
	{
		foreach (SLoopController slooper in followers)
		{
			slooper.detach();
		}
	}

	public override void AddObject()
	{
		if (hasTransform)
		{
			Debug.LogWarning("Warning, object being added to SLoop that already has object");
		} else {
			base.AddObject();
			// Attaches a behavior with a back-reference so the GameObject can be traced back to
			// this loop.
			behavior = transform.gameObject.AddComponent<SLoopBehavior>();
			behavior.sLoop = this;
		}
	}

	public SVertex AddVert()
	{
		return AddVert(Vector3.zero);
	}

	public SVertex AddVert(Vector3 position)
	{
		SVertex vert = SVertex.Create();
		
		vert.SetUp(position, makeObjectsForChildren);
		vert.makeObjectsForChildren = makeObjectsForChildren;
		// The new vertex is linked behind the current end; AddVert(vert) then makes it end because
		// it has no next.
		vert.previous = end;

		AddVert(vert);
		return vert;
	}

	public void AddVert(SVertex vert, int idx = -1)
	{
		// A vertex with no previous link always becomes begin, even when begin is already set.
		if (begin == null || vert.previous == null)
		{
			begin = vert;
		}
		if (vert.next == null)
		{
			end = vert;
		}
		if (idx > -1)
		{
			Debug.Log(idx);
			vertices.Insert(idx, vert);
			vert.loopOrder = idx;
		} else {
			// Positions the vertex in the list from its links: just before vert.next if that is in
			// the list, else just after vert.previous, else appended. Only the inserted vertex's
			// loopOrder is set.
			if (idx == -1)
			{
				idx = vertices.IndexOf(vert.next);
			}
			if (idx == -1)
			{
				idx = vertices.IndexOf(vert.previous);
				if (idx > -1)
				{
					idx++;
				}
			}
			if (idx == -1)
			{
				vert.loopOrder = vertices.Count;
				vertices.Add(vert);
			} else {
				vertices.Insert(idx, vert);
				vert.loopOrder = idx;
			}
		}
        vert.loop = this;
		// Parented without moving, so the vertex's local pose is kept relative to this loop.
		vert.ParentTo(this, false);
	}

	public void RemoveVert(SVertex vert)
	{
		// Closes the gap in the chain by linking the neighbours to each other. begin and end move
		// inward when the removed vertex was one of them.
		vertices.Remove(vert);
		if (begin == vert)
		{
			begin = vert.next;
		}
		if (end == vert)
		{
			end = vert.previous;
		}
		if (vert.previous != null)
		{
			vert.previous.next = vert.next;
		}
		if (vert.next != null)
		{
			vert.next.previous = vert.previous;
		}
	}
	
	public void OrderVerts()
	{
		// Order using neighbors
		int watchDog = 0;
		// Starting from vertices[0], the walk follows any neighbor link to a vertex of this loop
		// that is not already linked to the current one. It stops after vertices.Count steps at
		// most, so it cannot loop forever on a cycle.
		begin = vertices[0];
		while (watchDog++ < vertices.Count)
		{
			foreach (SLink link in begin.neighbors)
			{
				if (link.toVert != begin && 
				    link.toVert.previous != begin &&
				    link.toVert.next     != begin &&
				    link.toVert.loop     == this)
				{
					begin.next = link.toVert;
					link.toVert.previous = begin;
					begin = link.toVert;
					break;
				}
			}
		}

		// swap is called on vertices whose link back to this vertex does not match.
		foreach (SVertex vert in vertices)
		{
			if (vert.next != null && vert.next.previous != vert)
			{
				vert.next.swap();
			}
			if (vert.previous != null && vert.previous.next != vert)
			{
				vert.previous.swap();
			}
		}

		foreach (SVertex vert in vertices)
		{
			// Adds to the existing length rather than resetting it first.
			length += vert.toNext.magnitude;
		}
		if (vertices.Count == 1)
		{
			length = 0;
		}
		// Now we're going to try and find the seam vert
		begin = end = FindSeam();
		begin.seamVert = true;
		if (begin.next != null)
		{
			// Orients the loop so that, from the seam, the next vertex has a larger x; otherwise
			// every vertex is swapped.
			if (begin.position.x > begin.next.position.x)
			{
				foreach (SVertex vert in vertices)
				{
					vert.swap();
				}
			}
		}
		// Now that we've found the seam vert, order the loop legit
		if (begin != null)
		{
			// Follows next from the seam and stores at most vertices.Count entries, stopping early
			// at a null link. Example: 4 vertices give max 3, and the do-while runs for i = 0 to
			// 3.
			int max = vertices.Count - 1;
			vertices.Clear();
			int i = 0;
			do
			{
				begin.loopOrder = i;
				vertices.Add(begin);
				begin = begin.next;
				if (begin == null)
				{
					break;
				}
			} while (i++ < max);
		}
		// begin is restored to the seam, which end still holds.
		begin = end;
	}

	private SVertex FindSeam()
	{
		// Picking the vert with greatest square UV distance
		if (vertices.Count > 0)
		{
			SVertex newSeam = vertices[0];
			float seamDist = 0;
			for (int i = 0; i < vertices.Count; i++ )
			{
				// seamDist starts at 0, so vertices[0] stays the seam unless some vertex has a
				// positive maxUVDist.
				if (vertices[i].maxUVDist > seamDist)
				{

					// When there is a previous loop, only vertices with a link whose toVert or
					// triVert is already a seam vertex can become the seam, so it lines up with
					// the previous loop's seam.
					if (previous != null)
					{
						bool badSeam = false;
						foreach (SLink link in vertices[i].neighbors)
						{
							if (link.toVert.seamVert)
							{
								badSeam = true;
							}
							if (link.triVert.seamVert)
							{
								badSeam = true;
							}
						}
						if (!badSeam)
						{
							continue;
						}
					}
					seamDist = vertices[i].maxUVDist;
					newSeam = vertices[i];
				}
			}
			return newSeam;
		}
		Debug.LogWarning("FindSeam called, but no verts in loop");
		return null;
	}

	public void RemoveSelf()
	{
		// The removed flag makes repeat calls do nothing.
		if (!removed)
		{
			removed = true;
			foreach (STri tri in tris)
			{
				tri.RemoveSelf();
			}
			foreach (STri tri in nextTris)
			{
				tri.RemoveSelf();
			}
			for (int i = 0; i < props.Count; i++)
			{
				// props and propFabs are parallel lists. Each prop goes back to the free queue for
				// its prefab in TrackData and is deactivated.
				TrackData.me.freeProps[propFabs[i]].Enqueue(props[i]);
				props[i].SetActive(false);
			}
			props.Clear();
			propFabs.Clear();
			if (gameObject != null)
			{
				Utility.OmniDestroy(gameObject);
			}
		}
	}

	public bool FindSplineVertex(Vector3 a, Vector3 b, SVertex guess, out SVertex vert, out Vector3 position,
	                             float snapDistance = .5f, bool looseFollow = false)
	{
		float    distAB    = 0;
		float    dist      = float.PositiveInfinity;
		float    distBA    = 0;
		float    distOther = float.PositiveInfinity;
		SVertex  beginSeg;
		SVertex  endSeg;
		// Without a guess, one walker goes forward from begin and the other backward from end;
		// with a guess, both start from it.
		if (guess == null)
		{
			if (begin == null || end == null)
			{
				Debug.LogError("Could not find vertex, begin and end not set");
				vert = null;
				position = Vector3.zero;
				return false;
			}
			beginSeg = begin;
			endSeg   = end;
		} else {
			endSeg = guess;
			beginSeg = guess;
		}

		Utility.Vector3Pair segPair;
		Utility.Vector3Pair abPair = new Utility.Vector3Pair();
		Utility.Vector3Pair baPair = new Utility.Vector3Pair();

		bool moveBegin = false;
		bool moveEnd   = false;

		while (!moveBegin || !moveEnd)
		{

			if (!moveBegin)
			{
				if (beginSeg.next != null)
				{
					// Each walker keeps going while the closest distance between segment ab and
					// the current loop segment does not increase, and stops at the first rise or
					// the end of the chain. Example: forward distances 3, 1, 2 from v0 stop with
					// dist 1 and beginSeg on v2.
					segPair = Utility.Dist3DSegToSeg(a, b, beginSeg.position, beginSeg.next.position);
					distAB = (segPair.a - segPair.b).magnitude;
					if (distAB > dist)
					{
						moveBegin = true;
					} else {
						abPair = segPair;
						dist = distAB;
						// The walker moves past the accepted segment, so the vertex returned is
						// that segment's far end.
						beginSeg = beginSeg.next;
					}
				} else {
					moveBegin = true;
				}
			}
			if (!moveEnd)
			{
				if (endSeg.previous != null)
				{
					segPair = Utility.Dist3DSegToSeg(a, b, endSeg.position, endSeg.previous.position);
					distBA = (segPair.a - segPair.b).magnitude;
					if (distBA > distOther)
					{
						moveEnd = true;
					} else {
						baPair = segPair;
						distOther = distBA;
						endSeg = endSeg.previous;
					}
				} else {
					moveEnd = true;
				}
			}
		}
		
		// The closer of the two walkers wins, and ties go to the forward walker. A match is
		// returned only under snapDistance, with the closest point on the loop segment.
		if (dist > distOther)
		{
			if (distOther < snapDistance)
			{
				vert = endSeg;
				position = baPair.b;
				return true;
			}
		} else if (dist < snapDistance)
		{
			vert = beginSeg;
			position = abPair.b;
			return true;
		}
		vert = null;
		position = Vector3.zero;
		return false;
	}

	/// <summary>
	/// Returns -1 when either follower or its ground node is missing. Otherwise adds both
	/// followers' absolute z offsets from their ground nodes to the difference in lengthSoFar.
	/// </summary>
	public static float DistanceBetwixtFollowers(SLoopController a, SLoopController b)
	{
		if (a == null || b == null)
		{
			return -1;
		}
	
		if (a.groundNode == null || b.groundNode == null)
		{
			Debug.LogError("No groundnodes?! How can this be?");
			return -1;
		}

		return Mathf.Abs((a.transform.position - a.groundNode.position).z) +
			   Mathf.Abs((b.transform.position - b.groundNode.position).z) +
			       (a.groundNode.lengthSoFar - b.groundNode.lengthSoFar);
	}
	
	public static float DistanceAlongTrack(SLoopController slooper, bool fromEnd = true)
	{
		if (slooper == null)
		{
			return -1;
		}

		SVertex groundNode = slooper.groundNode;
		if (groundNode == null)
		{
			return -1;
		}

		if (slooper.currentSpline == null)
		{
			return -1;
		}

		// Example: spline length 100, ground node lengthSoFar 30 and z offset 2 give 32 from the
		// start, or 68 with fromEnd.
		if (!fromEnd)
		{
			return groundNode.lengthSoFar + ((slooper.transform.position - groundNode.position).z);
		} else {
			return slooper.currentSpline.length - groundNode.lengthSoFar - ((slooper.transform.position - groundNode.position).z);
		}
	}

	internal override void Destroy()
	{
		// Unparents before clearing links, keeping the world pose and removing this loop from the
		// parent's children list.
		UnParent();
		next = null;
		previous = null;
		begin = null;
		end = null;
		foreach (SVertex vert in vertices)
		{
			vert.Destroy();
		}
		tris.Clear();
		nextTris.Clear();
		vertices.Clear();
		if (mesh != null)
		{
			// The mesh drops its reference before this loop's link to the mesh is cleared.
			mesh.loops.Remove(this);
		}
		mesh = null;
		sRenderer = null;
		base.Destroy();
	}

	public override string ToString()
	{
		return title;
	}

	public static void ClearPool()
	{
		// pool is false while the queue is cleared, so a finalizer running at that moment does not
		// enqueue.
		pool = false;
		lock (releaseQueue) releaseQueue.Clear();
		pool = true;
	}

	/// <summary>
	/// Runs when the garbage collector finalizes the loop. It resets fields to defaults and puts
	/// the object back into releaseQueue, which keeps it reachable for reuse.
	/// </summary>
	~SLoop()
	{
		if (pool)
		{
			type = SLoop.Type.CAP;
			length = 0;
			mesh = null;
			begin = null;
			end = null;
			previous = null;
			next = null;
			prototype = null;
			bullshitUVS = false;
			reverseUV = false;
			offsetInverse = Vector3.zero;
			instruction = null;
			tris.Clear();
			nextTris.Clear();
			followers.Clear();
			LoopID = 0;
			meshOrder = 0;
			indices.Clear();
			LODLevel = 0;
			UVScale = 0;
			reverseNormals = false;
			toNext = 0;
			toPrevious = 0;
			lengthSoFar = 0;
			transitionNext = false;
			transitionPrevious = false;
			vertices.Clear();
			ClearState();
			lock (releaseQueue) releaseQueue.Enqueue(this);
		}
	}
}
