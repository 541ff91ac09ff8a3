/*
 * Triangle made of three SRenderVerts, with material, renderer, sub-mesh and start index. SetUp
 * from three SVertex objects picks, for each corner, a render vertex that matches one of a's
 * neighbor links. Across loop transitions, it builds temporary copies shifted in uv. The
 * constructor counts only real allocations, not pooled reuse. Pooling works the same way as in
 * SRenderVert: Create reuses instances that the finalizer has reset and enqueued.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class STri : SComponent {

	private const int MAX_POOL_SIZE = 10000;

	public int startIndex;
	public SRenderSubMesh subMesh;
	public Material material;
	public SRenderer renderer;
	public static int totalCount;
	public static int frameCount;
	public float transitionBot;
	private float transitionHeight = 0.1f;

	public STri()
	{
		totalCount ++;
		frameCount ++;
	}

	public SRenderVert[] verts = new SRenderVert[3];

	public static System.Collections.Generic.Queue<STri> releaseQueue = new System.Collections.Generic.Queue<STri>();
	public static int[] frameHold = new int[15];

	public static STri Create()
	{
		STri tri = null;
		while (tri == null && releaseQueue.Count > 0)
		{		
			lock (releaseQueue) tri = releaseQueue.Dequeue();	
		}

		if (tri != null)
		{
			return tri;
		}
	
		return new STri();
	}

	public void SetUp(SVertex a, SVertex b, SVertex c, bool forward = false, Material materialOVR = null)
	{
		// Default choice: the first render vertex of each corner. It stays in place when no link
		// below matches.
		SetUp(a.renderVert, b.renderVert, c.renderVert, materialOVR);

		// With a single render vertex per corner there is no choice to make.
		if (a.renderVertList.Count == 1 && b.renderVertList.Count == 1 && c.renderVertList.Count == 1)
		{
			return;
		}

		// if seam transition height

		if(a.loop.transitionNext && c.loop.transitionPrevious || a.loop.transitionPrevious && c.loop.transitionNext)
		{
			foreach (SLink aLink in a.neighbors)
			{
				for(int i = 0; i < b.renderVertList.Count; i++)
				{
					SRenderVert bVert = b.renderVertList[i];
					if (bVert.origIndex != aLink.toKey && bVert.origIndex != aLink.triKey) continue;

					verts[0] = newTempVert(a.GetRenderVert(aLink.fromKey), forward);
					verts[1] = newTempVert(bVert, forward);

					SRenderVert closest = FindClosest(c);

					// If c has no render vertices, verts[2] keeps the value from the default
					// choice.
					if(closest != null)
						verts[2] = newTempVert(closest, !forward);

					else Debug.Log("eh?");

					return;
				}
			}
		}
		else
		{
				// Good match
			foreach (SLink aLink in a.neighbors)
			{
				for(int i = 0; i < b.renderVertList.Count; i++)
				{
					SRenderVert bVert = b.renderVertList[i];
					if (bVert.origIndex != aLink.toKey && bVert.origIndex != aLink.triKey) continue;
					
					for(int j = 0; j < c.renderVertList.Count; j++)
					{
						SRenderVert cVert = c.renderVertList[j];
						if (aLink.triKey != cVert.origIndex && aLink.toKey != cVert.origIndex) continue;

						SRenderVert aVert = a.GetRenderVert(aLink.fromKey); 
						if (materialOVR == null)
						{
							material = aVert.material;
						}

						verts[0] = aVert;
						verts[1] = bVert;
						verts[2] = cVert;
						
						return;
					}
				}
			}

			// Second pass, used when no full match exists: b is matched as above, and c is tried
			// by triKey, then b's origIndex, then fromKey. The last resort is a shifted copy of
			// the c vertex nearest in uv.
			foreach (SLink aLink in a.neighbors)
			{
				for(int i = 0; i < b.renderVertList.Count; i++)
				{
					SRenderVert bVert = b.renderVertList[i];
					if (bVert.origIndex != aLink.toKey && bVert.origIndex != aLink.triKey) continue;
					
					SRenderVert aVert = a.GetRenderVert(aLink.fromKey); 

					verts[0] = aVert;
					verts[1] = bVert;

					SRenderVert cVert = c.GetRenderVert(aLink.triKey);
					if(cVert != null)
					{
						verts[2] = cVert;
						return;
					}

					cVert = c.GetRenderVert(bVert.origIndex);
					if(cVert != null)
					{
						verts[2] = cVert;
						return;
					}

					cVert = c.GetRenderVert(aLink.fromKey);
					if(cVert != null) 
					{
						verts[2] = cVert;
						return;
					}

					SRenderVert closest = FindClosest(c);
					if(closest != null)
					{
						verts[2] = newTempVert(closest, !forward);
						return;
					}

					else Debug.Log("eh?");
				}
			}
		}
	}

	public void SetUp(SRenderVert a, SRenderVert b, SRenderVert c, Material material = null)
	{
		if (material == null) material = a.material;
		if (material != null)
		{
			this.material = material;
		}
		verts[0] = a;
		verts[1] = b;
		verts[2] = c;
	}

	/// <summary>
	/// Sums c's uv distance to verts[0] and verts[1], so those two must be set first. For example,
	/// uv (0.5,0) against (0,0) and (1,0) scores 1.0. On a tie the earlier vertex wins, and null is
	/// returned for an empty c.
	/// </summary>
	private SRenderVert FindClosest(SVertex c)
	{
		float best = float.MaxValue;
		float test = 0f;
		SRenderVert closest = null;

		SRenderVert cVert;
		for (int j = 0; j < c.renderVertIndex.Count; j++)
		{
			cVert = c.renderVertList[j];
			test = (cVert.uv - verts[0].uv).magnitude + (cVert.uv - verts[1].uv).magnitude;
			if(test < best)
			{
				best = test;
				closest = cVert;
			}
		}

		return closest;
	}

	public void RemoveSelf()
	{
		// Detaches from the renderer only when the renderer reference tests true, then drops all
		// links to renderer, sub-mesh and material.
		if(renderer) renderer.RemoveTri(this);
		renderer = null;
		subMesh = null;
		material = null;
	}
	
	private SRenderVert newTempVert(SRenderVert vert, bool next)
	{
		SRenderVert vertNext = SRenderVert.Create();
		vertNext.SetUp (vert);
		vertNext.temporary = true;
		vertNext.boneWeight = vert.boneWeight;
		// When next is true, uv.y rises by transitionHeight: 0.3 becomes 0.4.
		vertNext.uv.y = next ? vertNext.uv.y + transitionHeight : vertNext.uv.y;

		// With that loop flag set and a positive loop length, uv.x becomes the vertex's position
		// in the loop. For example, loopOrder 3 of 12 vertices gives 0.25.
		if(vert.parent.loop.bullshitUVS && vert.parent.loop.length > 0)
		{
			vertNext.uv.x = (float)vert.parent.loopOrder / (float)vert.parent.loop.vertices.Count;
		}
		return vertNext;
	}



		
	public static void ClearPool(){
		pool = false;
		lock (releaseQueue) releaseQueue.Clear();
		pool = true;
	}
	static bool pool = true;

	/// <summary>
	/// Same pooling rule as SRenderVert: below 10000 queued, the triangle clears its references and
	/// enqueues itself.
	/// </summary>
	~STri () {
		if(pool && releaseQueue.Count < MAX_POOL_SIZE)
		{
			startIndex = 0;
			subMesh = null;
			material = null;
			renderer = null;
			verts[0] = null;
			verts[1] = null;
			verts[2] = null;
			lock (releaseQueue) releaseQueue.Enqueue(this);
		}
	}
}
