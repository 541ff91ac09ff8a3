/*
 * Builds a track mesh along the owner's core spline one loop at a time and stitches triangles
 * between neighbouring loops into renderers. CatchUp calls AddSection until NoCanAdd clears
 * canAdd. Each AddSection call places at most one cap, spout or body-section loop at the junction
 * vertex, and with spout info present the addCap flag makes cap and spout calls take turns.
 * InsertSection copies a template loop, links it to its neighbours and calls Triangulate, which
 * hands triangles to AddTri. The scratch fields tmpLoop, tmpPrevRend, tmpNextRend and tmpRenderer
 * pass inputs and results between these iterators. UpdateSpout later moves the spout's bones back
 * from the spline end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// One builder serves one LOD level of either the graphics or the physics mesh, as chosen by its
/// constructor arguments.
/// </summary>
public class MeshBuilder {
	public Paver owner;
	private int LODLevel;
	public bool lowestLOD, highestLOD;
	public bool halt;
	/// <summary>
	/// spoutRenderer is created only for the highest-LOD graphics builder while DontUpdateSpout is
	/// false, and stays null otherwise.
	/// </summary>
	public SRenderer spoutRenderer, trackRenderer;
	/// <summary>
	/// Lengths along the spline already used by body sections, spout and cap. AddSection adds their
	/// sum to the next width and compares it with the spline length to decide whether another loop
	/// fits.
	/// </summary>
	private float meshLength;
	private float spoutLength;
	private float capLength;
	/// <summary>
	/// Spacing from the last placed loop to the next one, already multiplied by the z scale.
	/// lastSpoutWidth plays the same role for spout loops.
	/// </summary>
	public float lastWidth, lastSpoutWidth;
	public SVertex junctionVert;
	/// <summary>
	/// capSideLoop is the newest cap or section loop, and new sections are stepped forward from it.
	/// spoutSideLoop is the newest spout loop. newSpoutLoop is the newest loop of a replacement
	/// spout while spouts are being switched.
	/// </summary>
	private SLoop capSideLoop, spoutSideLoop, newSpoutLoop;
	/// <summary>
	/// nextSpout is non-null while a spout switch is running. Its nextSpoutInstruction supplies the
	/// incoming spout.
	/// </summary>
	private MotifInstruction lastInstruction, nextSpout;
	/// <summary>
	/// Toggled at the end of every AddSection call that has spout info, so cap loops and spout
	/// loops are added on alternate calls.
	/// </summary>
	private bool addCap = true;
	private bool capDone, spoutDone;
	private bool newBlob = true;
	private bool sectionsStarted;
	private bool canAdd;
	public bool drawMesh;
	public SMesh trackMesh;
	private Vector3 spoutScale = Vector3.one;
	/// <summary>
	/// Makes sure the one-off trim of the old spout, done once the transition point is passed,
	/// happens only once per switch.
	/// </summary>
	private bool didLessThan;	
	/// <summary>
	/// Running totals for RemoveSpout. Each call subtracts the amount already removed from its
	/// target, so a target that grows between calls removes only the extra length.
	/// </summary>
	private float tipRemove, spoutEndRemoved, spoutTipRemoved;
	public List<SLoop> spoutLoops = new List<SLoop>();
	/// <summary>
	/// Stays at -1 until the first replacement spout loop goes in. After that it is the index in
	/// spoutLoops where the next new loop is inserted. Loops before this index belong to the new
	/// spout, and RemoveSpout will not remove them.
	/// </summary>
	private int nextSpoutIdx = -1;
	public List<float> lastWidths = new List<float>();	
	/// <summary>
	/// The loop InsertSection produced last. NoCanAdd sets it to null.
	/// </summary>
	private SLoop tmpLoop;
	private SRenderer tmpPrevRend, tmpNextRend, tmpRenderer;
	public Dictionary<int, SLoop> tmpLoops;

	public static int TotalTriangleCount;
	/// <summary>
	/// When true, no spout renderer is created and AddSection and UpdateSpout skip all spout work.
	/// </summary>
	public static bool DontUpdateSpout;
	private bool isPhysics;	

	private bool addedSpout;
	public static bool stop;
	/// <summary>
	/// Owners flagged master put both renderers on the dummy terrain layer instead of the terrain
	/// layer.
	/// </summary>
	public MeshBuilder(Paver owner, SVertex junctionVert, float meshLength, int LODLevel, bool withCollider, bool lowestLOD, bool highestLOD) {
		this.owner = owner;
		this.LODLevel = LODLevel;
		this.lowestLOD = lowestLOD;
		this.highestLOD = highestLOD;
		
		this.junctionVert = junctionVert;
		this.meshLength = meshLength;

		isPhysics = withCollider;

		trackMesh = new SMesh();
		trackMesh.SetUp(SComponent.ShouldUseObjects, false);
		int layer = LayerNames.TERRAIN_LAYER_NUM;
		if(owner.master) layer = LayerNames.DUMMY_TERRAIN_LAYER_NUM;

		// trackMesh may have no GameObject, so renaming it is guarded.
		if(trackMesh.gameObject) {
			if (withCollider) trackMesh.gameObject.name = "Physics Mesh Level: " + LODLevel;
			else trackMesh.gameObject.name = "Track Mesh LOD: " + LODLevel;
		}

		if (!DontUpdateSpout && highestLOD && !withCollider) {
			spoutRenderer = SRenderer.Create(owner, lowestLOD, highestLOD,  layer, withCollider, true, Application.isPlaying);
			spoutRenderer.SetUp(LODLevel);
			if (withCollider) spoutRenderer.name = "Spout Collider";
			else spoutRenderer.name = "Spout Renderer";
		}

		trackRenderer = SRenderer.Create(owner, lowestLOD, highestLOD, layer, withCollider, false, false);
		trackRenderer.SetUp(LODLevel);


		// Lower graphics LODs start with their renderer hidden unless Paver.LODsAlwaysOn is set.
		if(!withCollider && (!highestLOD && !Paver.LODsAlwaysOn)) trackRenderer.renderer.enabled = false;
	}

	/// <summary>
	/// Copies only the owner, mesh, LOD, junction and the two side loops. The result shares the
	/// same trackMesh, its renderers are null, and its lengths and flags start at their defaults.
	/// </summary>
	public MeshBuilder(MeshBuilder orig) {
		owner = orig.owner;
		trackMesh = orig.trackMesh;
		LODLevel = orig.LODLevel;
		junctionVert = orig.junctionVert;
		capSideLoop = orig.capSideLoop;
		spoutSideLoop = orig.spoutSideLoop;
	}

	private float totalLength {
		get {
			return capLength + meshLength + spoutLength;
		}
	}
	/// <summary>
	/// The first bone goes at the spline end, pulled back by the first loop's stored offset. Each
	/// later bone is measured back along the spline from the one before it, using that loop's
	/// toPrevious.
	/// </summary>
	public void UpdateSpout() {
		if (!DontUpdateSpout && Application.isPlaying) {
			if(spoutLoops.Count > 0 && spoutLength > 0) {
				SVertex coreCurs = owner.coreSpline.end;
				spoutRenderer.GetBone(0).position = coreCurs.position - (coreCurs.rotation * spoutLoops[0].offsetInverse);
				// The upper bound leaves the last bone out, because it is pinned to capSideLoop
				// below so that the spout meets the track.
				for(int i = 1; i < spoutLoops.Count-1; i++) {
					Vector3 checkPosition = spoutRenderer.GetBone(i-1).position + (coreCurs.rotation * spoutLoops[i].offsetInverse);
					// coreCurs and checkPosition are passed by reference, so each step starts from
					// where the previous one ended. If the call returns false, the walk stops and
					// later bones keep their old positions.
					if (SVertex.DistanceAlongReverse(ref coreCurs, ref checkPosition, spoutLoops[i].toPrevious)) {
						spoutRenderer.GetBone(i).rotation = coreCurs.rotation;
						spoutRenderer.GetBone(i).position = checkPosition - (coreCurs.rotation * spoutLoops[i].offsetInverse);
					}
					else {
						break;
					}
				}
				if(capSideLoop != null) {
					spoutRenderer.GetBone(spoutLoops.Count-1).position = capSideLoop.position;
					spoutRenderer.GetBone(spoutLoops.Count-1).rotation = capSideLoop.rotation;
				}

				// Every spout vertex first gets the base V of (capLength + meshLength) * UVcoeff /
				// spoutScale.z. For example, with cap 2, mesh 10, coefficient 0.5 and z scale 1,
				// the base is 6. Each loop from the second-to-last down to the first then gets V
				// from that distance plus the spout length it has walked so far.
				if (owner.animateSpoutUV) {
					float spoutLengthSoFar = spoutLoops.Count > 1 ? (spoutRenderer.GetBone(spoutLoops.Count-1).position - spoutRenderer.GetBone(spoutLoops.Count-2).position).magnitude : 0;
					float splineOffset = (capLength + meshLength) * owner.UVcoeff / spoutScale.z;
					for(int j = 0; j < spoutRenderer.verts.Count; j++) {
						spoutRenderer.SetUVY(j, splineOffset);
					}
					for(int i = spoutLoops.Count-2; i >= 0; i--) {
						spoutLoops[i].SetUVY((capLength + meshLength + spoutLengthSoFar) * owner.UVcoeff / spoutScale.z,true);
						spoutLengthSoFar += spoutLoops[i].toPrevious;
					}
				}
			}
			// When UVs are animated, the mesh is uploaded on every call. Otherwise it is uploaded
			// only once after a spout change, signalled by addedSpout.
			if(owner.animateSpoutUV) {
				spoutRenderer.UpdateMesh();
			}
			else if (addedSpout) {
				spoutRenderer.UpdateMesh();
				addedSpout = false;
			}
			if(spoutRenderer)
				spoutRenderer.CalculateSkinnedBounds();
		}
	}
	/// <summary>
	/// Walks a copy of spoutLoops so that removing items does not shift the indices. Removal runs
	/// from the tip (starting at nextSpoutIdx, or 0) or from the end (last index, going down). It
	/// goes on while each loop's toPrevious is below the distance still to remove. For example,
	/// with loop spacing 1, a target of 2.5 and nothing removed yet: 1 &lt; 2.5 removes one loop, 1
	/// &lt; 1.5 removes another, and 1 &lt; 0.5 stops.
	/// </summary>
	private void RemoveSpout(float spoutToRemove,  bool fromTip = false) {
		List<SLoop> spoutList = new List<SLoop>(spoutLoops);
		int idx = fromTip? (nextSpoutIdx > -1?nextSpoutIdx:0):spoutList.Count-1;
		while(fromTip?idx < spoutList.Count:idx > -1) {
			if(spoutToRemove - (fromTip?spoutTipRemoved:spoutEndRemoved) < 0) break;
			if(spoutList[idx].toPrevious < spoutToRemove - (fromTip?spoutTipRemoved:spoutEndRemoved)) {
				if(nextSpoutIdx < 0 || idx >= nextSpoutIdx) {
					if(fromTip) spoutTipRemoved += spoutList[idx].toPrevious;
					else spoutEndRemoved += spoutList[idx].toPrevious;
					spoutLength -= spoutList[idx].toPrevious;
					spoutLoops.Remove(spoutList[idx]);
					spoutList[idx].RemoveSelf();
					// After a removal, spoutSideLoop moves to the loop just beyond the removed
					// one, if that index is above zero and inside the list.
					if((fromTip?idx+1:idx-1) > 0) {
						if((fromTip?idx+1:idx-1) < spoutList.Count) spoutSideLoop = spoutList[fromTip?idx+1:idx-1];
					}
				}
				else {
					Debug.Log("trying to remove new spout");
				}
			}
			else break;

			idx += fromTip?1:-1;
		}
	}
	/// <summary>
	/// Every section switch type calls NoCanAdd once it adds a section loop. So each call to this
	/// method adds cap and spout loops until one body section is placed, or until something stops
	/// it earlier.
	/// </summary>
	public IEnumerable CatchUp(MotifInstruction instruction) {
		canAdd = true;
		while (canAdd) {
			foreach (IEnumerable e in AddSection(instruction))
				yield return e;
		}

		if (trackRenderer) {
			trackRenderer.UpdateMesh();
			trackRenderer.CalculateBounds();
		}

		// The collider is switched off and on only after the mesh has been uploaded above.
		if (isPhysics) {
			trackRenderer.myCollider.enabled = false;
			trackRenderer.myCollider.enabled = true;
		}
	}

	/// <summary>
	/// length is the current spline length, which is the budget every placement is checked against.
	/// </summary>
	private IEnumerable AddSection(MotifInstruction instruction) {
		float length = owner.coreSpline.length;
		SectionInfo info = instruction.GetSectionInfo(MESH_PART.SECTION, trackRenderer.isCollider, LODLevel);
		if(!info) {
			Debug.LogWarning("Not adding sections in " + (isPhysics? "physics":"graphics")+ " builder " + LODLevel + " because there is no section info or no loops in said info");
			NoCanAdd();
			yield break;
		}

		if(info.loops.Length == 0) {
			Debug.LogWarning("Tried to draw sectionInfor with no loops.  this must be a setup error.");
			NoCanAdd();
			yield break;
		}
		
		SectionInfo endCap = instruction.GetSectionInfo(MESH_PART.CAP, trackRenderer.isCollider, LODLevel), spout = null;
		if(spoutRenderer)
			spout = instruction.GetSectionInfo(MESH_PART.SPOUT, spoutRenderer.isCollider, LODLevel);	

		if(!owner.doSpout || DontUpdateSpout) spout = null;
		int sectionPointer = instruction.GetPointer(MESH_PART.SECTION, trackRenderer.isCollider, LODLevel);
		int capPointer = 0;
		if(endCap) capPointer = instruction.GetPointer(MESH_PART.CAP, trackRenderer.isCollider, LODLevel);
		int spoutPointer = 0;
		if(spoutRenderer && spout) 
			spoutPointer = instruction.GetPointer(MESH_PART.SPOUT, spoutRenderer.isCollider, LODLevel);
		// A part counts as done when it is absent or its pointer has moved past its last loop.
		capDone = !endCap || !(capPointer < endCap.loops.Length);
		spoutDone = !spout || !(spoutPointer < spout.loops.Length);


		Vector3 scaleFactor = Vector3.Scale(instruction.Motif.Scale, owner.trackScale);
		Vector3 offset = instruction.Motif.Offset + owner.offset;
		// lastWidth is not set before the first call of a blob, so the zero-width stop applies
		// only after that first call.
		if(!newBlob && lastWidth < float.Epsilon) {
			Debug.LogWarning("Not adding sections in meshbuilder " + LODLevel + " because lastWidth is " + lastWidth);
			NoCanAdd();
			yield break;
		}
		if(newBlob) {
			newBlob = false;
			sectionsStarted = false;
		}

		// With spout info present, this branch runs only on calls where addCap is true.
		if (endCap && !capDone && addCap) {
			if (capLength + meshLength + spoutLength + lastWidth > length) { NoCanAdd(); yield break; }
			scaleFactor.Scale(endCap.scale);
			offset += endCap.offset;
			Vector3 addPosition = junctionVert.position;
			// The first cap loop sits at the junction position and resets capLength. Later cap
			// loops are stepped lastWidth along the spline from the previous loop's position, with
			// that loop's stored offset removed.
			if(capPointer > 0) {
				if(capSideLoop != null) {
					addPosition = capSideLoop.position + capSideLoop.offsetInverse;		
					if(!SVertex.DistanceAlong(ref junctionVert, ref addPosition, lastWidth)) { NoCanAdd(); yield break; }
					capLength += lastWidth;
				}
				else {
					Debug.Log("no capside loop....");
				}
			}
			else capLength = 0;
			 offset.Scale(scaleFactor);
			addPosition += owner.transform.TransformDirection(offset);

			lastWidths.Add(lastWidth);
			lastWidth = instruction.sectionWidth(MESH_PART.CAP, trackRenderer.isCollider, LODLevel) * scaleFactor.z;


			SLoop cLoop = endCap.GetLoop(capPointer++);
			cLoop.offsetInverse = -offset;
			cLoop.transitionNext = true;
			// A cap joins backward into the track renderer and forward into the spout renderer.
			// The triangulation may swap renderers, so trackRenderer is read back from tmpPrevRend
			// afterwards.
			tmpPrevRend = trackRenderer;
			tmpNextRend = spoutRenderer;
			foreach (IEnumerator e in InsertSection(cLoop, junctionVert, addPosition, instruction, scaleFactor, false, SLoop.Type.CAP, capSideLoop, spoutSideLoop, endCap.materialOVR, trackMesh))
				yield return e;
			instruction.SetPointer(capPointer, MESH_PART.CAP, trackRenderer.isCollider, LODLevel);
			trackRenderer = tmpPrevRend;
			capSideLoop = tmpLoop;
			
			if (capSideLoop == null) {
				Debug.LogWarning("Capside loop returned null");
			}
			else {
				capSideLoop.transitionNext = false;
				capSideLoop.toNext = lastWidth;
				if (capSideLoop.previous != null)
					capSideLoop.toPrevious = capSideLoop.previous.toNext;
			}

			// Once the last cap loop is placed, its width is counted in capLength so that body
			// sections start beyond it.
			if (capPointer >= endCap.loops.Length) {
				capLength += lastWidth;
			}
		}
		else if (owner.doSpout && nextSpout == null && spout && !spoutDone) {
			addedSpout = true;
			scaleFactor.Scale(spout.scale);
			// The first spout loop starts spoutLength at the scaled transitionIn with no spacing.
			// For example, transitionIn 0.5 at z scale 2 gives 1.0.
			if(spoutPointer == 0) {
				spoutLength = spout.transitionIn * scaleFactor.z;
				lastSpoutWidth = 0;
			}
			if(capLength + meshLength + spoutLength + lastSpoutWidth > length) { NoCanAdd(); yield break; }

			SLoop spoutLoop = spout.GetLoop(spoutPointer++);
			spoutLoop.transitionPrevious = true;
			// Spout loops are passed addBone true and a zero position, so they follow bones that
			// UpdateSpout places rather than the junction vertex.
			spoutLoop.position = Vector3.zero;
			tmpPrevRend = tmpNextRend = spoutRenderer; 	
			offset.Scale(scaleFactor);
			spoutLoop.offsetInverse = -(offset + spout.offset);		
			foreach (IEnumerator e in InsertSection(spoutLoop, junctionVert, Vector3.zero, instruction, scaleFactor, true, SLoop.Type.SPOUT, capSideLoop, spoutSideLoop, spout.materialOVR, trackMesh))
				yield return e;
			spoutSideLoop = tmpLoop;
			spoutLoops.Add(spoutSideLoop);			
			spoutSideLoop.toPrevious = lastSpoutWidth;			
			spoutLength += lastSpoutWidth;			
			lastWidths.Add(lastSpoutWidth);
			lastSpoutWidth = instruction.sectionWidth(MESH_PART.SPOUT, spoutRenderer.isCollider, LODLevel) * scaleFactor.z;
			
			instruction.SetPointer(spoutPointer, MESH_PART.SPOUT, spoutRenderer.isCollider, LODLevel);
			spoutSideLoop.transitionPrevious = false;
			spoutScale = scaleFactor;			
			
		}
		else if (capDone && (spoutDone || nextSpout != null)) {
			// Before the first body section, SetUpTransition picks the first spacing, and the
			// loops on either side are marked as transitions.
			if(!sectionsStarted) {
				addedSpout = !DontUpdateSpout;
				if (endCap) {
					SetUpTransition(endCap, instruction.GetSectionInfo(MESH_PART.SECTION, trackRenderer.isCollider, LODLevel), instruction.Motif.Scale, LODLevel);
				}
				if(capSideLoop != null)
					capSideLoop.transitionNext = true;
				if(spoutSideLoop != null)
					spoutSideLoop.transitionPrevious = true;
				SLoop loop = instruction.Loop(MESH_PART.SECTION, trackRenderer.isCollider, LODLevel);
				if(loop == null) { Debug.LogWarning("null loop from: " + instruction.path); }
				else
					loop.transitionPrevious = true;
			}		
			// Only the highest-LOD graphics builder starts a switch. Starting one removes every
			// old spout loop and bone and resets all switch bookkeeping.
			if(!instruction.spoutDone && nextSpout == null && !trackRenderer.isCollider && highestLOD) {
				if(instruction.startNextSpout > 0) {				
					nextSpout = instruction;
					lastSpoutWidth = 0;
					newSpoutLoop = null;
					didLessThan = false;
					spoutEndRemoved = spoutTipRemoved = tipRemove = 0;
					nextSpoutIdx = -1;
					foreach(SLoop loop in spoutLoops)
						loop.RemoveSelf();
					spoutRenderer.ClearBones();
					spoutLoops.Clear();
				}
			}
			if(nextSpout != null) {
				owner.switching = true;
				
				// Nothing happens until the spline passes startNextSpout. Up to transitionPoint,
				// the else branch below trims the old spout's end by the distance passed and ends
				// the call. After transitionPoint, one new spout loop goes in per call until the
				// new spout runs out of loops.
				if(length > nextSpout.startNextSpout) {
					Vector3 nextscaleFactor = Vector3.Scale(nextSpout.nextSpoutInstruction.Motif.Scale, owner.trackScale);
					Vector3 nextOffset = nextSpout.nextSpoutInstruction.Motif.Offset + owner.offset;
					if(length > nextSpout.transitionPoint || nextSpout.startNextSpout == nextSpout.transitionPoint) {
						
						if(!didLessThan) {
							RemoveSpout(nextSpout.transitionPoint - nextSpout.startNextSpout);
							didLessThan = true;
						}

						if(nextSpout.nextSpoutInstruction.chosenSpout) {
							spout = nextSpout.nextSpoutInstruction.chosenSpout.Sections[LODLevel];
							if(spout) {
								spoutPointer = nextSpout.nextSpoutInstruction.GetPointer(MESH_PART.SPOUT, spoutRenderer.isCollider, LODLevel);
								if(spoutPointer < 0) Debug.LogWarning("couldn't get spout from " + nextSpout.nextSpoutInstruction.path);
								else if (spoutPointer < spout.loops.Length) {

									// The first new loop takes the place of the old first loop
									// directly. Each later one adds its spacing to tipRemove and
									// trims the same length from the old loops at and after
									// nextSpoutIdx.
									if(nextSpoutIdx < 0) {
										nextSpoutIdx = 0;
										if(spoutLoops.Count > 0) {
											spoutLoops[0].RemoveSelf();
											spoutLoops.RemoveAt(0);
										}
									}
									else {
										tipRemove += lastSpoutWidth;
										RemoveSpout(tipRemove, true);
									}
										
									// This check uses the junction's lengthSoFar in place of the
									// cap and body lengths.
									if(junctionVert.lengthSoFar + spoutLength + lastSpoutWidth > length) { NoCanAdd(); yield break; }
									nextscaleFactor.Scale(spout.scale);
									nextOffset.Scale(nextscaleFactor);
									SLoop spoutLoop = spout.GetLoop(spoutPointer++);
									spoutLoop.offsetInverse = -(nextOffset + spout.offset);
									spoutLoop.transitionPrevious = true;
									tmpPrevRend = tmpNextRend = spoutRenderer; 	
									foreach (IEnumerator e in InsertSection(spoutLoop, junctionVert, Vector3.zero, instruction, nextscaleFactor, true, SLoop.Type.SPOUT, capSideLoop, newSpoutLoop, spout.materialOVR, trackMesh))
										yield return e;
									newSpoutLoop = tmpLoop;
									
									
									addedSpout = true;
									
									
									// The post-increment keeps the new loops in order, ahead of
									// the old loops that remain.
									spoutLoops.Insert(nextSpoutIdx++, newSpoutLoop);			
									newSpoutLoop.toPrevious = lastSpoutWidth;
									
									lastSpoutWidth = nextSpout.nextSpoutInstruction.sectionWidth(MESH_PART.SPOUT, spoutRenderer.isCollider, LODLevel) * nextscaleFactor.z;
									spoutLength += lastSpoutWidth;					
									nextSpout.nextSpoutInstruction.SetPointer(spoutPointer, MESH_PART.SPOUT, spoutRenderer.isCollider, LODLevel);
									newSpoutLoop.transitionPrevious = false;
								} 
								else {

									// An infinite target removes every old loop from nextSpoutIdx
									// onward. spoutLength is then rebuilt from the scaled
									// transitionIn plus the remaining loops' spacings, and the
									// switch is cleared on both instructions.
									RemoveSpout(float.PositiveInfinity, true);
									spoutLength = spout.transitionIn * nextscaleFactor.z;
									foreach(SLoop loop in spoutLoops) spoutLength += loop.toPrevious;
									UpdateSpout();
									nextSpout.nextSpoutInstruction.spoutDone = true;
									nextSpout = null;
									owner.switching = false;
									spoutSideLoop = newSpoutLoop;
									instruction.spoutDone = true;
								}


							}
						}
					}
					else {
						RemoveSpout(length - nextSpout.startNextSpout);
						
						NoCanAdd();
						yield break;
					}
				}
			}


			// owner.switching is true only while the switch logic above runs inside one call.
			owner.switching = false;
			
			// Stops when the next section would not fit on the spline or the motif counter has
			// passed its choice.
			if(capLength + meshLength + spoutLength + lastWidth >= length || instruction.counter.count > instruction.counter.choice) { NoCanAdd(); yield break; }
			
			scaleFactor.Scale(info.scale);
			offset += info.offset;
			offset.Scale(scaleFactor);
			// The offset is rotated into the junction vertex's frame before it is added to the
			// position.
			offset = junctionVert.rotation * offset;
			
			Vector3 addPosition = junctionVert.position;
			// Each section is stepped lastWidth along the spline from the previous loop's base
			// position, and meshLength grows by the same amount. With no previous loop, the
			// junction position is used.
			if (capSideLoop != null) {
				capSideLoop.toNext = lastWidth;
				addPosition = capSideLoop.position + capSideLoop.offsetInverse;		
				if(!SVertex.DistanceAlong(ref junctionVert, ref addPosition, lastWidth)) { NoCanAdd(); yield break; }			
				if(capSideLoop.previous != null) 
					capSideLoop.previous.transitionNext = false;
				meshLength += lastWidth;			
			}
			
			SLoop secLoop = instruction.Loop(MESH_PART.SECTION, trackRenderer.isCollider, LODLevel);
			if (secLoop != null)
			{

				spoutScale = scaleFactor;
				// V is the distance so far times UVcoeff over the z scale. For example, cap 2 plus
				// mesh 6 with coefficient 0.25 and z scale 2 gives 1.0.
				if(instruction.Motif.adjustUVs) {
					secLoop.SetUVY((capLength + meshLength)*owner.UVcoeff / scaleFactor.z, false);
				}
				
				secLoop.transitionNext = true;
				tmpPrevRend = trackRenderer;
				// Body sections are parented to the junction vertex, not to bones.
				bool addBone = false;
				
				addPosition += offset;
				secLoop.offsetInverse = -offset;
				foreach (IEnumerator e in InsertSection(secLoop, junctionVert, addPosition, instruction, scaleFactor, addBone, SLoop.Type.SECTION, capSideLoop, spoutSideLoop, info.materialOVR, trackMesh))
					yield return e;
				if(tmpPrevRend != null)
					trackRenderer = tmpPrevRend;
				capSideLoop = tmpLoop;
				if (capSideLoop != null) {
					if(capSideLoop.previous != null) {
						capSideLoop.previous.next = capSideLoop;
					}
					capSideLoop.transitionPrevious = false;
					secLoop.transitionPrevious = false;
					capSideLoop.transitionNext = false;
					capSideLoop.toNext = lastWidth;
					if (capSideLoop.previous != null)
						capSideLoop.toPrevious = capSideLoop.previous.toNext;
				}
				if(!sectionsStarted)
					sectionsStarted = true;
								
				// RANDOM picks any section index for the next loop. SEQUENCE steps forward and, on
				// wrapping, restarts at 1 when there is more than one loop, so loop 0 appears only
				// first. With three loops the order is 0,1,2,1,2.
				switch(instruction.Motif.switchType) {
				case Motif.SwitchType.RANDOM:
					instruction.SetPointer(UnityEngine.Random.Range(0, info.loops.Length), MESH_PART.SECTION, trackRenderer.isCollider, LODLevel);					
					
					if(highestLOD && !trackRenderer.isCollider) {
						instruction.counter.count++;
					}
					NoCanAdd();
					Paver.keepGoing = true;
					break;
				case Motif.SwitchType.SEQUENCE:
					instruction.SetPointer(++sectionPointer, MESH_PART.SECTION, trackRenderer.isCollider, LODLevel);
					if(sectionPointer >= info.loops.Length) {
						if(info.loops.Length > 1) { // if we've got more than one loop, don't use the 0th
							sectionPointer = 1;
						}
						else {
							sectionPointer = 0;
						}
						if (!isPhysics && highestLOD) {
							instruction.counter.repeatLoopCount = 0;
						}
						instruction.SetPointer(sectionPointer, MESH_PART.SECTION, trackRenderer.isCollider, LODLevel);

						if(highestLOD && !trackRenderer.isCollider) {
							instruction.counter.count++;
						}

						lastWidth = info.GetSectionWidth(0) * scaleFactor.z;
					}
					
					Paver.keepGoing = true;
					NoCanAdd();
					break;
				}
				lastWidths.Add(lastWidth);
				lastWidth = instruction.sectionWidth(MESH_PART.SECTION, trackRenderer.isCollider, LODLevel) * scaleFactor.z;

				// A zero width would place every later section at the same spot, so building stops
				// and a warning is logged.
				if(lastWidth == 0) {
					Debug.LogWarning(instruction.path + (trackRenderer.isCollider? " physics":" render") + "[" + LODLevel + "] section");
					NoCanAdd();
					yield break;
				}

			}
			else {
				Debug.LogWarning("no loop");
				NoCanAdd();
				yield break;
			}
		}
		// Without spout info addCap stays true, so every call can take the cap branch.
		if (spout)
			addCap = !addCap;
	}
	private void NoCanAdd() { tmpLoop = null; canAdd = false; }
	/// <summary>
	/// Priority order: the current part's transitionOut, then the next part's transitionIn, then
	/// the next part's first section width. If none applies, lastWidth is left as it was. This also
	/// overwrites the builder's LODLevel.
	/// </summary>
	public void SetUpTransition(SectionInfo current, SectionInfo next, Vector3 scaleFactor, int LODLevel) {
		if (current && current.transitionNext) {
			lastWidth = current.transitionOut * scaleFactor.z;
		} else if (next != null && next.transitionPrevious) {
			lastWidth = next.transitionIn * scaleFactor.z;
		} else if(next) {
			lastWidth = next.GetSectionWidth(0) * scaleFactor.z;
		}
		this.LODLevel = LODLevel;
	}
	/// <summary>
	/// The bone index last returned by AddBone, shared by the two bone-creating blocks in
	/// InsertSection.
	/// </summary>
	private int boneIdx;
	/// <summary>
	/// Callers set tmpPrevRend and tmpNextRend before enumerating this method and read tmpLoop
	/// afterwards. The gap to previous is triangulated into tmpPrevRend, and the gap to next into
	/// tmpNextRend. Any renderer returned by AddTri is written back to these fields.
	/// </summary>
	public IEnumerable InsertSection(SLoop loop, SVertex parent, Vector3 position, MotifInstruction instruction, Vector3 scale, bool addBone, SLoop.Type type = SLoop.Type.SECTION, SLoop previous = null, SLoop next = null, Material material = null, SMesh trackMesh = null) {
		if(loop == null) {
			Debug.LogWarning("no loop");
			yield break;
		}
		owner.loopCount++;
		SLoop newLoop = SLoop.Create();
		newLoop.SetUp(loop, type, SComponent.ShouldUseObjects);
		newLoop.type = type;
		newLoop.LODLevel = LODLevel;
		if(trackMesh != null) trackMesh.AddLoop(newLoop);		
		// Keeps only the x and y of the template's local position, so z comes from position alone.
		Vector3 zeroPosition = new Vector3(newLoop.localPosition.x, newLoop.localPosition.y);
		if(!addBone) newLoop.ParentTo(parent);
		
		parent.trackLoops.Add(newLoop);
		newLoop.position = zeroPosition + position;
		newLoop.localScale = Vector3.Scale(newLoop.localScale, scale);
		
		newLoop.sRenderer = tmpPrevRend;
		GameObject bone = null;
		
		// A loop on a skinned renderer gets a new bone under the renderer's last bone instead of
		// being parented to the junction vertex.
		if(addBone && tmpPrevRend != null && tmpPrevRend.SMR) {
			newLoop.position = zeroPosition;
			bone = new GameObject();
			bone.transform.parent = tmpPrevRend.LastBone;
			boneIdx = newLoop.boneIdx = tmpPrevRend.AddBone(bone.transform);

			if(previous != null && boneIdx+1 < tmpNextRend.SMR.bones.Length) previous.boneIdx = boneIdx+1;
		}
		
		if (previous != null && tmpPrevRend != null) {
						
			previous.next = newLoop;
			newLoop.previous = previous;	

			// Existing triangles on previous are cleared with the same flag as the Triangulate
			// call that follows.
			previous.ClearTris(true);			
			tmpRenderer = tmpPrevRend;
			if(tmpRenderer.splineGuess == null) tmpRenderer.splineGuess = parent;
			foreach (IEnumerator e in Triangulate(previous, newLoop, true, material))
				yield return e;
			tmpPrevRend = tmpRenderer;
		}
		// The skinned branches set the position to zeroPosition. This line and the later one
		// restore zeroPosition + position, which is the same value for spout calls because their
		// position is zero.
		newLoop.position = zeroPosition + position;
		
		if(addBone && tmpNextRend != null && tmpNextRend.SMR) {
			newLoop.position = zeroPosition;

			if(!bone && tmpPrevRend != tmpNextRend) {
				bone = new GameObject();
				bone.transform.parent = tmpNextRend.LastBone;
				boneIdx = newLoop.boneIdx = tmpNextRend.AddBone(bone.transform);
			
				if(next != null && boneIdx > 0) next.boneIdx = boneIdx-1;
			}
		}
		
		if (next != null && tmpNextRend != null) {
			
			next.previous = newLoop;
			newLoop.next = next;
			next.ClearTris(false);
			
			tmpRenderer = tmpNextRend;
			if(tmpRenderer.splineGuess == null) tmpRenderer.splineGuess = parent;
			foreach (IEnumerator e in Triangulate(newLoop, next, false, material))
				yield return e;
			tmpNextRend = tmpRenderer;
		}
		newLoop.position = zeroPosition + position;	
		tmpLoop = newLoop;	
		tmpLoop.instruction = instruction;
		tmpLoop.lengthSoFar = capLength + meshLength;
		
		// Only body sections on the highest-LOD graphics builder record motif indices. The walk
		// climbs the motif parent chain alongside a matching counter chain, and a parent counter
		// is created the first time it is needed.
		if(newLoop.type == SLoop.Type.SECTION && !isPhysics && highestLOD) {
			Motif motif = instruction.Motif;
			if(newLoop.type == SLoop.Type.CAP) motif = instruction.chosenCap;
			if(newLoop.type == SLoop.Type.SPOUT) motif = instruction.chosenSpout;
			MotifCoutner counter = instruction.counter;
			while(motif != null) {
			
				if(counter.parent == null && motif.parent != null) counter.parent = new MotifCoutner(motif.parent);
				tmpLoop.indices.Add(new MotifIndex() { motif = motif, longIndex = counter.longLoopCount, repeatIndex = counter.repeatLoopCount });
				switch(newLoop.type) {
					case SLoop.Type.SECTION:
						counter.repeatLoopCount++;
						counter.longLoopCount++;				
					break;
					case SLoop.Type.CAP:
						counter.capCount++;				
					break;
					case SLoop.Type.SPOUT:
						counter.spoutCount++;				
					break;
				}
				motif = motif.parent;
				counter = counter.parent;
			}
			// Props are attached only for owners not flagged master, and only for props enabled at
			// this builder's LOD.
			if(!owner.master && tmpLoop.type == SLoop.Type.SECTION){
				int mi = 0;
				while(mi < tmpLoop.indices.Count) {
					Motif m = tmpLoop.indices[mi].motif;
					if(m.PropLimit > 0 && m.props.Count > 0) {
						int pi = 0;
						while(pi < m.props.Count) {
							if(m.props[pi].enabled && m.props[pi].LODLevel == LODLevel) {
								m.props[pi].AddLoop(tmpLoop, mi, 0, new Vector3(scale.x,scale.y,scale.y));
							}
							pi += (int)(m.props.Count / (m.props.Count * m.PropLimit));
						}
					}
					mi++;
				}
			}
		}
	}

	/// <summary>
	/// triList is where the new triangles are recorded: left.nextTris when joining forward,
	/// right.tris otherwise. Every render vertex on each loop is first bound to that loop's bone
	/// index.
	/// </summary>
	IEnumerable Triangulate(SLoop left, SLoop right, bool useNext, Material material = null) {
		if(left.length == 0 && right.length == 0) yield break;
		List<STri> triList = useNext?left.nextTris:right.tris;
		bool connected = false;
		
		// Loops from the same kernel whose prototypes are adjacent reuse their precomputed
		// neighbour links, instead of being stitched geometrically.
		if(left.kernel == right.kernel && left.prototype.next == right.prototype) {
			connected = true;
		}
		foreach(SVertex vert in left.vertices) {
			foreach(SRenderVert rVert in vert.renderVertList) {
				rVert.boneWeight.boneIndex0 = left.boneIdx;
			}
		}
		foreach(SVertex vert in right.vertices) {
			foreach(SRenderVert rVert in vert.renderVertList) {
				rVert.boneWeight.boneIndex0 = right.boneIdx;
			}
		}

		if(connected) {
			
			int refLoop = right.begin.loop.LoopID;
			List<IntVector3> trisAdded = new List<IntVector3>();
			foreach(SVertex vert in left.vertices) {
				foreach(SLink link in vert.neighbors) {
					
					bool alreadyAdded = false;
					
					if(link.toVert.loop.LoopID == refLoop || link.triVert.loop.LoopID == refLoop) {
						if(link.realTri ^ useNext) {
							// A link whose key triple matches a triangle already added from
							// another vertex is skipped.
							foreach(IntVector3 v in trisAdded) {
								if(v.x == link.fromKey && v.y == link.toKey && v.x == link.triKey  ||
								   v.x == link.fromKey && v.z == link.toKey && v.y == link.triKey  ||
								   v.y == link.fromKey && v.z == link.toKey && v.x == link.triKey  ||
								   v.y == link.fromKey && v.x == link.toKey && v.z == link.triKey  ||
								   v.z == link.fromKey && v.y == link.toKey && v.x == link.triKey  ||
								   v.z == link.fromKey && v.x == link.toKey && v.y == link.triKey ) {
									alreadyAdded = true;
									break;
								}
							}
							if(!alreadyAdded) {
								trisAdded.Add(new IntVector3(link.fromKey, link.toKey, link.triKey));
														
								SRenderVert aVert;
								
								// Each corner is looked up in whichever of the two loops owns its
								// vertex, using that vertex's loopOrder.
								if(link.fromVert.loop.LoopID == left.LoopID) {
									aVert = left.vertices[link.fromVert.loopOrder].GetRenderVert(link.fromKey);
								}
								else {
									aVert = right.vertices[link.fromVert.loopOrder].GetRenderVert(link.fromKey);
								}
								SRenderVert bVert;
								if(link.toVert.loop.LoopID == left.LoopID) {
									bVert = left.vertices[link.toVert.loopOrder].GetRenderVert(link.toKey);
								}
								else {
									bVert = right.vertices[link.toVert.loopOrder].GetRenderVert(link.toKey);
								}
								SRenderVert cVert;
								if(link.triVert.loop.LoopID == left.LoopID) {
									cVert = left.vertices[link.triVert.loopOrder].GetRenderVert(link.triKey);
								}
								else {
									cVert = right.vertices[link.triVert.loopOrder].GetRenderVert(link.triKey);
								}

								STri tri = STri.Create();
								tri.SetUp(aVert, bVert, cVert);
								foreach (IEnumerator e in AddTri(triList, tri, material))
									yield return e;
							}					
						}
					}
				}
			}
		}
		if (!connected) {
			// Equal counts give a quad strip. The begin vertex carries several render copies, so
			// the copy with the largest U opens the strip and the copy with the smallest U closes
			// it from the last vertex. reverseUV swaps those two roles.
			if (left.vertices.Count == right.vertices.Count) {
				int minHoldLeft = 0;
				int maxHoldLeft = 0;
				int minHoldRight = 0;
				int maxHoldRight = 0;
				float min = float.PositiveInfinity;
				float max = float.NegativeInfinity;
				for (int i = 0; i < left.begin.renderVertList.Count; i++) {
					SRenderVert vert = left.begin.renderVertList[i];
					int idx = left.begin.renderVertIndex[i];
					if (vert.uv.x > max) {
						maxHoldLeft = idx;
						max = vert.uv.x;
					}
					if (vert.uv.x < min) {
						minHoldLeft = idx;
						min = vert.uv.x;
					}
				}
				if (left.reverseUV)
					Utility.XORSwap(ref maxHoldLeft, ref minHoldLeft);

				min = float.PositiveInfinity;
				max = float.NegativeInfinity;
				for (int i = 0; i < right.begin.renderVertList.Count; i++) {
					SRenderVert vert = right.begin.renderVertList[i];
					int idx = right.begin.renderVertIndex[i];
					if (vert.uv.x > max) {
						maxHoldRight = idx;
						max = vert.uv.x;
					}
					if (vert.uv.x < min) {
						minHoldRight = idx;
						min = vert.uv.x;
					}
				}
				if (right.reverseUV)
					Utility.XORSwap(ref maxHoldRight, ref minHoldRight);
				STri tri = null;
				// For four vertices, this loop builds the quads for 0-1, 1-2 and 2-3, and the
				// closing block builds 3-0. reverseNormals flips the winding.
				for (int i = 0; i < left.vertices.Count - 1; i++) {
					SRenderVert a = left.vertices[i].renderVert, b = left.vertices[i + 1].renderVert, c = right.vertices[i].renderVert, d = right.vertices[i + 1].renderVert;
					if (i == 0) {
						a = left.begin.GetRenderVert(maxHoldLeft);
						c = right.begin.GetRenderVert(maxHoldRight);
					}
					if (left.reverseNormals) {
						
						tri = STri.Create();
						tri.SetUp(a,c,d);
						foreach (IEnumerator e in AddTri(triList, tri, material))
							yield return e;
						tri = STri.Create();
						tri.SetUp(a,d,b);
						foreach (IEnumerator e in AddTri(triList, tri, material))
							yield return e;
						
					}
					else {
						
						
						tri = STri.Create();
						tri.SetUp(a,d,c);
						foreach (IEnumerator e in AddTri(triList, tri, material))
							yield return e;
						tri = STri.Create();
						tri.SetUp(a,b,d);
						foreach (IEnumerator e in AddTri(triList, tri, material))
							yield return e;
						
					}
				}
				SRenderVert a1 = left.begin.previous.renderVert;
				SRenderVert b1 = left.begin.GetRenderVert(minHoldLeft);
				SRenderVert c1 = right.begin.previous.renderVert;
				SRenderVert d1 = right.begin.GetRenderVert(minHoldRight);
				if (left.reverseNormals) {
					tri = STri.Create();
					tri.SetUp(a1,c1,d1);
					foreach (IEnumerator e in AddTri(triList, tri, material))
						yield return e;
					tri = STri.Create();
					tri.SetUp(a1,d1,b1);
					foreach (IEnumerator e in AddTri(triList, tri, material))
						yield return e;
				}
				else {
					
					tri = STri.Create();
					tri.SetUp(a1,d1,c1);
					foreach (IEnumerator e in AddTri(triList, tri, material))
						yield return e;
					tri = STri.Create();
					tri.SetUp(a1,b1,d1);
					foreach (IEnumerator e in AddTri(triList, tri, material))
						yield return e;
				}
			} else {
				// Unequal counts use a zipper. Each step advances whichever side is behind in
				// fraction of perimeter walked, and a zero-length loop counts as one vertex
				// already used. For example, with fractions 0 and 0.25, the left side advances.
				// The loop ends once both sides have used all their vertices.
				float lenA = 0f, lenB = 0f;
				int aCount = 0, bCount = 0;
				if (left.length == 0) aCount++;
				if (right.length == 0) bCount++;
				SVertex aCurs = left.begin, bCurs = right.begin;
				STri newTri;
				do {
					if (left.length != 0 && (right.length == 0 || lenA / left.length < lenB / right.length)) {
						if (left.reverseNormals) {
							newTri = STri.Create();
							newTri.SetUp(aCurs.next,aCurs,bCurs,true);
						} else {
							newTri = STri.Create();
							newTri.SetUp(aCurs,aCurs.next,bCurs,true);
						}
						lenA += aCurs.toNext.magnitude;
						aCurs = aCurs.next;
						aCount++;
					} else {
						if (left.reverseNormals) {
							newTri = STri.Create();
							newTri.SetUp(bCurs,bCurs.next,aCurs);
						} else {
							newTri = STri.Create();
							newTri.SetUp(bCurs.next,bCurs,aCurs);
						}
						lenB += bCurs.toNext.magnitude;
						bCurs = bCurs.next;
						bCount++;
					}
					foreach (IEnumerator e in AddTri(triList, newTri, material))
						yield return e;
				} while (aCount < left.vertices.Count || bCount < right.vertices.Count);
			}
		}
	}

	/// <summary>
	/// The body runs only when the result is enumerated, so every caller loops over it.
	/// AddSingleTri returns the renderer to use next, which replaces tmpRenderer.
	/// </summary>
	private IEnumerable AddTri(List<STri> triList, STri newTri, Material material = null) {
		triList.Add(newTri);
		tmpRenderer = tmpRenderer.AddSingleTri(newTri, material);
		yield break;
	}				

	/// <summary>
	/// Destroy cannot be used outside play mode, so the editor path uses DestroyImmediate.
	/// </summary>
	public void CleanUp() {
		if(!Application.isPlaying) {
			if (spoutRenderer) GameObject.DestroyImmediate(spoutRenderer.gameObject);
			if (trackRenderer) GameObject.DestroyImmediate(trackRenderer.gameObject);	
			if(trackMesh != null && trackMesh.gameObject)
				GameObject.DestroyImmediate(trackMesh.gameObject);		
		}
		else {
			if (spoutRenderer) GameObject.Destroy(spoutRenderer.gameObject);
			if (trackRenderer) GameObject.Destroy(trackRenderer.gameObject);
			if(trackMesh != null && trackMesh.gameObject)
				GameObject.Destroy(trackMesh.gameObject);
		}
	}
}
