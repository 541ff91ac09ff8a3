/*
 * Renders track triangles from a fixed-size vertex buffer split into one submesh per material, or
 * a single index list for a collider. It can also skin the mesh to bones. Triangles come in
 * through AddSingleTri and are removed with RemoveTri, and freed vertex and index slots are queued
 * for reuse. When a renderer runs out of room, it finishes itself and hands back a copy to keep
 * filling. An emptied renderer goes back to a static pool that Create draws from first. Vertex
 * data lives in CPU arrays until UpdateMesh pushes them. A renderer that is disabled only flags
 * the push, and it is done later when the renderer becomes visible.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

[ExecuteInEditMode]
public class SRenderer : MonoBehaviour {

    private const float minSkinBound = 10f; //because if no bones have been placed yet, bounds must be larger than that defaul of max size 0

    public Paver                                  creator;
    public List<SRenderVert>                      verts     = new List<SRenderVert>();    
    public List<STri>                             tris      = new List<STri>();    
    public HashSet<Material>                      materials = new HashSet<Material>();
    public List<Material>                         materialOrder = new List<Material>();
    public List<SRenderSubMesh>                   subMeshes = new List<SRenderSubMesh>();
    public List<SRenderer>                        overlaps  = new List<SRenderer>();
    /// <summary>
    /// Each vertex array is allocated at this length by ResetArrays, so a change only takes effect
    /// when the arrays are reset.
    /// </summary>
    public int                                    maxVerts = 350;
    public int                                    maxTris = SRenderSubMesh.DEFAULT_MAX_TRIS;
    /// <summary>
    /// Vertex slots released by RemoveRenderVert, taken before new slots are appended at vertCount.
    /// </summary>
    public Queue<int>                             freeVerts = new Queue<int>();
    private List<LOD>                             LODs = new List<LOD>();
    /// <summary>
    /// These two flags record mesh or position pushes that were skipped while the renderer was
    /// disabled; OnBecameVisible replays them.
    /// </summary>
    private bool                                  needsMeshUpdate;
    private bool                                  needsPositionUpdate;
    private Vector3[]                             vertices;
    private Vector3[]                             normals;
    private Vector4[]                             tangents;
    private Vector2[]                             uv;    
    private float                                 tooBig        = 1000f;    
    /// <summary>
    /// bones and bindPoses grow in step, so index i in one matches index i in the other.
    /// </summary>
    private List<Transform>                       bones         = new List<Transform>();
    private List<Matrix4x4>                       bindPoses     = new List<Matrix4x4>();
    
    public int                                    vertCount;
	public SkinnedMeshRenderer                    SMR;
    private BoneWeight[]                          boneWeights;
    private float[]                               uvTemplate;
     
    public Mesh    currMesh;
    public int     LODLevel;
    public bool    lowestLOD;
    public bool    highestLOD;
    public bool    spoutRenderer;
    public bool    liveUpdate;
    public bool    reverseLoopOrder;
    public float   nearDist;
    public float   farDist;
    public bool    isCollider;
    public Renderer myRenderer;
    public MeshCollider myCollider;
    public SVertex splineGuess;

    public static int totalCount;
    public static int frameCount;
    public static int frameHold;
    public SRenderer LODHolder;

    private SLoop lastLoop;

    /// <summary>
    /// Applies the updates that UpdateMesh and UpdatePositions put off while the renderer was
    /// disabled.
    /// </summary>
    void OnBecameVisible() {
        if (needsMeshUpdate) {
            UpdateMesh();
        }
        if (needsPositionUpdate) {
            UpdatePositions(true);
        }
    }

    /// <summary>
    /// Separate pools keep collider and render objects apart, since each carries different
    /// components.
    /// </summary>
    public static Queue<SRenderer> freeRenderers = new Queue<SRenderer>();
    public static Queue<SRenderer> freeColliders = new Queue<SRenderer>();
    private static Queue<SRenderer> getQueue(bool withCollider){
        return ( withCollider ? freeColliders : freeRenderers);
    }

    /// <summary>
    /// A pooled renderer is returned as it is, so creator, LOD flags, layer and the skinned/spout
    /// setup from its first creation still apply; the arguments only shape new objects. Both
    /// counters count pool hits as well as new objects.
    /// </summary>
    public static SRenderer Create(Paver creator, bool lowestLOD, bool highestLOD, int layer, bool withCollider=false, bool spoutRender = false, bool skinned = false) {
        totalCount++;
        frameCount++;
        SRenderer renderer = null;
        // Null entries are skipped, which covers pooled objects that Unity has since destroyed.
        while (renderer == null && getQueue(withCollider).Count > 0) {
            renderer = getQueue(withCollider).Dequeue();
        }
        if (renderer != null) {
            return renderer;
        }
        var g = new GameObject();
		g.isStatic = true;
        renderer = g.AddComponent<SRenderer>();
        // The new renderer records every builder's track renderer other than itself.
        foreach (var builder in creator.builders) {
            if (builder.trackRenderer != renderer) {
                renderer.overlaps.Add(builder.trackRenderer);
            }
        }

        renderer.creator = creator;
        renderer.isCollider = withCollider;
        renderer.spoutRenderer = spoutRender;
        renderer.lowestLOD = lowestLOD;
        renderer.highestLOD = highestLOD;
        
        // Outside play mode the object goes on the TrackHide layer and the layer argument is
        // ignored.
        if (!Application.isPlaying) {
            g.layer = LayerMask.NameToLayer("TrackHide");
        } else {
            renderer.gameObject.layer = layer;
        }
        
        if (withCollider) {
            renderer.myCollider = g.AddComponent<MeshCollider>();
            renderer.myCollider.sharedMesh = renderer.currMesh =  new Mesh();
            // A collider has one index list with no material, which AddTri always uses.
            renderer.subMeshes.Add(new SRenderSubMesh(null, renderer, renderer.maxTris, 0));
        } else if (skinned) {
            renderer.myRenderer = renderer.SMR = g.AddComponent<SkinnedMeshRenderer>();
            renderer.currMesh = new Mesh();
        } else {
            MeshFilter mf = g.AddComponent<MeshFilter>();
            renderer.myRenderer = g.AddComponent<MeshRenderer>();
            // In play mode the filter's own mesh instance is used; in edit mode a new mesh is
            // assigned to sharedMesh.
            if (Application.isPlaying) {
                renderer.currMesh = mf.mesh;
            } else {
                renderer.currMesh = mf.sharedMesh = new Mesh();
            }
        }
        // MarkDynamic tells Unity the mesh will be updated often.
        renderer.currMesh.MarkDynamic();
        renderer.ResetArrays();
        return renderer;
    }

    /// <summary>
    /// Makes a fresh or pooled sibling with the same name, parent, LOD settings, materials and
    /// liveUpdate. It is never created as skinned or spout. For a collider the current mesh is
    /// pushed first and the collider is switched off and on again.
    /// </summary>
    public SRenderer Replicate() {
        if (isCollider) {
            UpdateMesh();
            myCollider.enabled = false;
            myCollider.enabled = true;
        }
        SRenderer rend = SRenderer.Create(creator, lowestLOD, highestLOD, gameObject.layer, isCollider, false);
        rend.lowestLOD = lowestLOD;
        rend.highestLOD = highestLOD;
        rend.LODLevel = LODLevel;
        rend.overlaps.Clear();
        rend.name = name;
        rend.transform.parent = transform.parent;
        if (myRenderer) {
            rend.myRenderer.sharedMaterials = myRenderer.sharedMaterials;
        }
        rend.liveUpdate = liveUpdate;
        return rend;
    }

    /// <summary>
    /// Names the object after its LOD level and role, and parents it under Paver.pieceholder.
    /// </summary>
    public void SetUp(int LODLevel) {
        this.LODLevel = LODLevel;
        if (isCollider) {
            gameObject.name = "Collider Level: " + LODLevel;
        }  else {
            gameObject.name = "Renderer LOD: " + LODLevel;
        }
        transform.parent = Paver.pieceholder.transform;
    }

    private void SetupLODGroup() {

    }

    /// <summary>
    /// LODs are kept in descending transition height. An exact match adds the renderer to that LOD.
    /// Otherwise a new LOD goes before the first smaller height, or at the end. With heights [0.6,
    /// 0.3], adding 0.4 inserts at index 1, giving [0.6, 0.4, 0.3].
    /// </summary>
    public void AddToLOD(float LODLevel, Renderer renderer) {
        bool foundLOD = false;
        bool foundNearest = false;
        int mergeIndex = 0;
        for(int i=0; i< LODs.Count; i++) {
            if(LODs[i].screenRelativeTransitionHeight == LODLevel) {
                foundLOD = true;
                mergeIndex = i;
            }
        }
        if (!foundLOD) {
            for (int i = 0; i < LODs.Count; i++) {
                if (LODs[i].screenRelativeTransitionHeight < LODLevel) {
                    foundNearest = true;
                    mergeIndex = i;
                    break;
                }
            }
        }
        if (foundLOD) {
            LODs[mergeIndex] = RenderMerge(LODs[mergeIndex], renderer);
        } else if (foundNearest) {
            LODs.Insert(mergeIndex, new LOD(LODLevel, new Renderer[] { renderer, }));
        } else {
            LODs.Add(new LOD(LODLevel, new Renderer[] { renderer }));
        }
    }

    /// <summary>
    /// LOD is a struct, so the changed copy has to be returned and stored back by the caller.
    /// </summary>
    public static LOD RenderMerge(LOD lod, Renderer renderer) {
        if (lod.renderers == null) {
            lod.renderers = new Renderer[] { renderer };
        } else {
            
            lod.renderers = new List<Renderer>(lod.renderers) { renderer }.ToArray();
        }
        return lod;
    }

    /// <summary>
    /// Replaces all CPU arrays with zeroed ones of maxVerts length. Existing slot indices then
    /// point at empty data until they are written again.
    /// </summary>
    public void ResetArrays() {
        vertices = new Vector3[maxVerts];
        normals = new Vector3[maxVerts];
        tangents = new Vector4[maxVerts];
        uv = new Vector2[maxVerts];
        boneWeights = new BoneWeight[maxVerts];
    }

    /// <summary>
    /// Rewrites every registered vert's slot from its current parent position and attributes. A
    /// disabled non-collider only sets the pending flag.
    /// </summary>
    public void UpdatePositions(bool updateMesh = false) {
        if ((!isCollider && !myRenderer.enabled)) {
            needsPositionUpdate = true;
        } else {
            needsPositionUpdate = true;
            for (int i = 0; i < verts.Count; i++) {
                var vert = verts[i];
                vertices[vert.GetMeshIndex(this)] = vert.parent.position;
                normals[vert.GetMeshIndex(this)] = vert.normal;
                tangents[vert.GetMeshIndex(this)] = vert.tangent;
                uv[vert.GetMeshIndex(this)] = vert.uv;
                boneWeights[vert.GetMeshIndex(this)] = vert.boneWeight;
            }
            if (updateMesh) {
                UpdateMesh();
                CalculateBounds();
            }
        }
    }

    /// <summary>
    /// A submesh's index array holds maxTris entries, which is three per triangle. With the default
    /// 690, a submesh at 229 triangles has room for one more (230*3 = 690), and at 230 it has none
    /// (231*3 = 693).
    /// </summary>
    public bool RoomForTris(int numTris) {
        foreach(var subMesh in subMeshes) {
            if ((subMesh.triCount + numTris) * 3 > maxTris)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Spout renderers never split. Any other renderer that is full finishes itself and adds the
    /// triangle to a replica, so callers must keep the returned renderer for the next call.
    /// </summary>
    public SRenderer AddSingleTri(STri tri, Material material = null) {
        if (!spoutRenderer && (!RoomForTris(1) || (vertCount + 3 > maxVerts))) {
            EndObject();
            SRenderer newRenderer = Replicate();
            newRenderer.AddSingleTri(tri, material);
            return newRenderer;
        }
        AddTri(tri, material);
        return this;
    }

    private bool TooBig() {
        if ((currMesh.bounds.size.x > tooBig) || 
            (currMesh.bounds.size.y > tooBig) || 
            (currMesh.bounds.size.z > tooBig)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A spout renderer drops any triangle whose first vertex's loop is not a spout loop.
    /// </summary>
    private void AddTri(STri tri, Material material = null) {
        if (spoutRenderer && tri.verts[0].parent.loop.type != SLoop.Type.SPOUT) {
            return;
        }
        if(material != null) {
            tri.material = material;
        }
        for (int i = 0; i < tri.verts.Length; i++) {
            SRenderVert vert = tri.verts[i];
            AddRenderVert(vert);
            // Each vert keeps a triangle list per mesh; RemoveTri uses it to free the vert once no
            // triangle in this mesh uses it.
            var triList = vert.GetTriList(currMesh);
            if (triList == null) {
                triList = new List<STri>();
                vert.AddTriList(currMesh, triList);
            }
            triList.Add(tri);
        }
        if (isCollider) {
            tris.Add(tri);
            tri.renderer = this;
            tri.subMesh = subMeshes[0];
            tri.subMesh.AddTri(tri, currMesh);
        } else {
            // The first triangle with a new material opens a submesh at the end. The renderer's
            // material array is rebuilt in materialOrder, so submesh i and material i always
            // match.
            if (materials.Add(tri.material)) {
                subMeshes.Add(new SRenderSubMesh(tri.material, this, maxTris, subMeshes.Count));
                currMesh.subMeshCount = subMeshes.Count;
                materialOrder.Add(tri.material);
                var materialarr = new Material[materials.Count];
                materialOrder.CopyTo(materialarr);
                myRenderer.sharedMaterials = materialarr;
            }
            tris.Add(tri);
            tri.renderer = this;
            tri.subMesh = subMeshes[materialOrder.IndexOf(tri.material)];
            tri.subMesh.AddTri(tri, currMesh);
        }
    }

    /// <summary>
    /// A freed slot is reused if one is queued; otherwise the slot at vertCount is taken. Either
    /// way vertCount counts the slots in use.
    /// </summary>
    private void AddRenderVert(SRenderVert vert) {
        int index = vert.GetMeshIndex(this);
        if (index >= 0) {
            return;
        }
        verts.Add(vert);
        int pointer = 0;
        if (freeVerts.Count > 0) {
            pointer = freeVerts.Dequeue();
            vertCount++;
        } else {
            pointer = vertCount++;
        }
        vert.SetMeshIndex(this, pointer);
        vertices[pointer] = vert.parent.position;
        // Spout vertices are flattened to z = 0, since the two-argument Vector3 constructor zeroes
        // z.
        if (spoutRenderer) {
            vertices[pointer] = new Vector3(vertices[pointer].x, vertices[pointer].y);
        }
        uv[pointer] = vert.uv;
        normals[pointer] = vert.normal;
        tangents[pointer] = vert.tangent;
        boneWeights[pointer] = vert.boneWeight;
    }

    /// <summary>
    /// Does nothing to the triangle lists if tri is not in this renderer.
    /// </summary>
    public void RemoveTri(STri tri) {
        if (tris.Remove(tri)) {
            for (int i = 0; i < tri.verts.Length; i++) {
                SRenderVert vert = tri.verts[i];
                var triList = vert.GetTriList(currMesh);
                triList.Remove(tri);
                // The vert is freed only when the last triangle in this mesh that used it is gone.
                if (triList.Count == 0) {
                    RemoveRenderVert(vert);
                }
            }
            tri.renderer = null;
            tri.sRenderer = null;
            tri.subMesh.RemoveTri(tri);
            // An emptied material submesh is removed, and the rest are renumbered so their numbers
            // stay dense and match materialOrder. subMeshCount is kept at least 1.
            if (tri.subMesh.triCount == 0 && !isCollider) {
                subMeshes.Remove(tri.subMesh);
                RenumberSubmeshes();
                materialOrder.Remove(tri.material);
                materials.Remove(tri.material);
                if (myRenderer) {
                    myRenderer.sharedMaterials = materialOrder.ToArray();
                }
                currMesh.subMeshCount = subMeshes.Count > 0 ? subMeshes.Count : 1;
            }
            // Once empty, a non-spout renderer pushes its now-empty mesh and is queued for reuse by
            // Create, once.
            if (tris.Count == 0 && !spoutRenderer) {
                UpdateMesh();
                CalculateBounds();
                splineGuess = null;
                if (isCollider) {
                    freeColliders.Enqueue(this);
                } else {
                    freeRenderers.Enqueue(this);
                }
            }
        }
    }

    private void RenumberSubmeshes() {
        for (int i = 0; i < subMeshes.Count; i++) {
            subMeshes[i].subMeshNum = i;
        }
    }

    /// <summary>
    /// The slot index is queued before the vert forgets it. Only the bone weight is cleared; the
    /// other arrays keep their old values until the slot is reused.
    /// </summary>
    public void RemoveRenderVert(SRenderVert vert) {
        if (verts.Remove(vert)) {
            freeVerts.Enqueue(vert.GetMeshIndex(this));
            boneWeights[vert.GetMeshIndex(this)] = new BoneWeight();
            vert.RemoveMeshIndex(this);
            vertCount--;
        }
    }

    /// <summary>
    /// Pushes the full maxVerts-length arrays, unused slots included, and each submesh's indices
    /// under its subMeshNum. For skinned renderers, the mesh and root bone are attached on the
    /// first push.
    /// </summary>
    public void UpdateMesh() {
        if ((!isCollider && myRenderer.enabled) || isCollider) {
            needsMeshUpdate = false;
            currMesh.vertices = vertices;
            currMesh.normals = normals;
            currMesh.tangents = tangents;
            currMesh.uv = uv;
            for (int i = 0; i < subMeshes.Count; i++) {
                currMesh.SetTriangles(subMeshes[i].triangles, subMeshes[i].subMeshNum);
            }
            if (SMR) {
                SMR.bones = bones.ToArray();
                currMesh.bindposes = bindPoses.ToArray();
                if(SMR.sharedMesh == null) {
                    SMR.sharedMesh = currMesh;
                    SMR.rootBone = transform;
                }
                currMesh.boneWeights = boneWeights;
            }
        } else {
            needsMeshUpdate = true;
        }
    }
    /// <summary>
    /// Only writes the CPU arrays for render verts with a non-negative index here; UpdateMesh is
    /// still needed to show the change.
    /// </summary>
    public void UpdateLoop(SLoop loop) {
        for (int i = 0; i < loop.vertices.Count; i++) {
            SVertex vert = loop.vertices[i];
            for (int j = 0; j < vert.renderVertList.Count; j++) {
                SRenderVert rendVert = vert.renderVertList[j];
                int meshIndex = rendVert.GetMeshIndex(this);
                if (meshIndex >= 0) {
                    vertices[meshIndex] = vert.position;
                    normals[meshIndex] = rendVert.normal;
                    tangents[meshIndex] = rendVert.tangent;
                    uv[meshIndex] = rendVert.uv;
                    boneWeights[meshIndex] = rendVert.boneWeight;
                }
            }
        }
    }

    public void CalculateBounds() {
        currMesh.RecalculateBounds();
    }

    /// <summary>
    /// Completes a filled renderer: toggles the collider, then pushes positions and the mesh and
    /// recalculates bounds.
    /// </summary>
    public void EndObject() {
        if (isCollider) {
            myCollider.enabled = false;
            myCollider.enabled = true;
        }
        UpdatePositions(true);
    }

    /// <summary>
    /// Only works in play mode and returns -1 otherwise. The first bone is replaced by the
    /// renderer's own transform, moved to that bone's position, and the passed object is destroyed.
    /// Every bone gets an identity bind pose.
    /// </summary>
    public int AddBone(Transform bone) {
        if (Application.isPlaying) {
            if (bones.Count == 0) {
                transform.position = bone.position;
                Destroy(bone.gameObject);
                bone = transform;
                SMR.rootBone = transform;
            }
            bones.Add(bone);
            bindPoses.Add(Matrix4x4.identity);
            SMR.bones = bones.ToArray();
            currMesh.bindposes = bindPoses.ToArray();
            return bones.Count - 1;
        }
        return -1;
    }

    public Transform GetBone(int index) {
        if ((bones == null) || (index >= bones.Count)) {
            return null;
        }
        return bones[index];
    }

    /// <summary>
    /// Maxima start at minSkinBound and minima at +infinity, so each max is at least 10. Bones at x
    /// 2 and 4 give minX 2 and maxX 10. The world box is then shifted by the renderer's position to
    /// make localBounds.
    /// </summary>
    public void CalculateSkinnedBounds() {
        if (bones.Count > 0) {
            float maxX = minSkinBound; //these must start at something due to a bug in the editor where SMR max and min dont see bones as being set
            float maxY = minSkinBound;
            float maxZ = minSkinBound;
            float minX = float.PositiveInfinity;
            float minY = float.PositiveInfinity;
            float minZ = float.PositiveInfinity;
            foreach(var bone in bones) {
                if (bone.position.x >= maxX) {
                    maxX = bone.position.x;
                }
                if(bone.position.x <= minX) {
                    minX = bone.position.x;
                }
                if(bone.position.y >= maxY) {
                    maxY = bone.position.y;
                }
                if(bone.position.y <= minY)  {
                    minY = bone.position.y;
                }
                if(bone.position.z >= maxZ) {
                    maxZ = bone.position.z;
                }
                if(bone.position.z <= minZ) {
                    minZ = bone.position.z;
                }
            }
            var b = SMR.localBounds;
            b.min = new Vector3(minX, minY, minZ);
            b.max = new Vector3(maxX, maxY, maxZ);
            if(float.IsNaN(b.extents.x) || float.IsInfinity(b.extents.x)) {
                b.extents = Vector3.one;
            }
            if (float.IsNaN(b.center.x) || float.IsInfinity(b.center.x)) {
                b.center = Vector3.zero;
            }
            b.center -= SMR.transform.position;
            SMR.localBounds = b;
        }
    }

    /// <summary>
    /// Falls back to the renderer's own transform when no bones have been added.
    /// </summary>
    public Transform LastBone {
        get {
            if (bones.Count > 0) {
                return bones[bones.Count-1];
            }
            return transform;
        }
    }

    /// <summary>
    /// For a terrain sphere, the probe runs from its center forward for twice its radius; the
    /// radius is scaled by Utility.Vector3Max of the lossy scale. The coreSpline search starts from
    /// splineGuess.
    /// </summary>
    void OnTriggerEnter(Collider other) {
        if(other.name == "TerrainCollider") {
            SphereCollider spherecol = (SphereCollider)other;
            if (spherecol) {
                Vector3 start = spherecol.transform.position;
                float radius = (spherecol.radius) * Utility.Vector3Max(spherecol.transform.lossyScale);
                Vector3 end = spherecol.transform.position + spherecol.transform.forward * radius * 2f;
                Vector3 loc;
                SVertex vert;
                SRenderer sRend = collider.GetComponent<SRenderer>();
                if (sRend && sRend.creator && sRend.creator.coreSpline != null) {
                    if (sRend.creator.coreSpline.FindSplineVertex(start, end, splineGuess, out vert, out loc, radius, false)) {
                        // A vertex counts as passed when it lies more than removeMargin behind the
                        // distance traveled: with 500 traveled and a margin of 50, any lengthSoFar
                        // under 450 is set behind.
                        if (vert.lengthSoFar < sRend.creator.totalDistanceTraveled - sRend.creator.removeMargin) {
                            SVertex.SetBehind(ref vert, loc);
                        }
                    }
                } else {
                    Debug.LogWarning("no renderer, or paver, or corespline");
                }
            }
        }
    }

    /// <summary>
    /// These setters only change the CPU uv array; they show up after the next UpdateMesh.
    /// </summary>
    internal void SetUV(int index, Vector2 value)
    {
        uv[index] = value;
    }

    internal void SetUVY(int index, float val)
    {
        uv[index].y = val;
    }

    public void ClearBones() {
        if(bones.Count > 1) {
            Destroy(bones[1].gameObject);
        }
        bindPoses.Clear();
        bones.Clear();
    }

    /// <summary>
    /// The static pools are only emptied; the pooled objects themselves are not destroyed here.
    /// </summary>
    public static void ClearPool() {
        freeRenderers.Clear();
        freeColliders.Clear();
    }
}
