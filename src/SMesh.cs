/*
 * Turns an imported mesh into a graph of SVertex nodes, each carrying its render vertices
 * (position, rotation, uv, material), with neighbor links taken from the triangle list. Vertices
 * that share an exact position are then merged into one node. The survivor takes over the
 * duplicate's render vertices and links, and the duplicate's slot in the list is pointed at the
 * survivor. SLink equality and hashing use the stored vertex numbers rather than object identity,
 * which is what lets the merged neighbor sets drop duplicate links. Loops are kept in an ordered
 * list and placed relative to their next or previous loop.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

public class SMesh : SComponent {

    public static bool startCryin;
    public List<SVertex> vertices;
    public List<SLoop> loops;
    public static float normalLength = 5f;
    public bool reverseLoops;

    public override string title { get { return "SMesh"; } }

    /// <summary>
    /// Resets loops and vertices to empty lists after the base setup, so calling it again drops any
    /// graph built earlier.
    /// </summary>
    public override void SetUp(bool withObject=false, bool makeObjectsForChildren=false) {
        base.SetUp(withObject, makeObjectsForChildren);
        loops = new List<SLoop>();
        vertices = new List<SVertex>();
    }

    public void SetUp(Mesh geom, bool withObject=false, bool makeObjectsForChildren=false, Material material=null) {
        SetUp(withObject, makeObjectsForChildren);
        InitMesh(geom, material);
    }

    /// <summary>
    /// Unlike the overload above, this creates no object of its own; it attaches to the given
    /// transform before building the graph.
    /// </summary>
    public void SetUp(Mesh geom, Transform trans, bool makeObjectsForChildren=false, Material material=null) {
        SetUp(false, makeObjectsForChildren);
        AttachObject(trans, false);
        InitMesh(geom, material);
    }

    /// <summary>
    /// Expects geom's tangents, normals and uv arrays to be at least vertexCount long, because each
    /// is read at the vertex index. Each mesh vertex first gets its own SVertex and one render vert
    /// stored under that same index, before any merging.
    /// </summary>
    void InitMesh(Mesh geom, Material material=null) {
        vertices = new List<SVertex>(geom.vertexCount);
        for(int i = 0; i < geom.vertexCount; i++) {
            SVertex vert = SVertex.Create();
            vert.SetUp(makeObjectsForChildren);
            vert.ParentTo(this, false);
            vert.localPosition = geom.vertices[i];
            vert.num = i;
            vertices.Add(vert);
            // Forward axis follows the tangent and up follows the normal, so the node's rotation
            // carries the surface frame.
            vertices[i].localRotation = Quaternion.LookRotation(geom.tangents[i], geom.normals[i]);

            var rendVert = SRenderVert.Create();
            if (rendVert == null) Debug.Log(vertices);
            rendVert.SetUp(vertices[i], geom.uv[i], material);

            vertices[i].AddRenderVert(i, rendVert);
        }
        for (int i = 0; i < geom.triangles.Length; i += 3)
        {
            SVertex v1 = vertices[geom.triangles[i]];
            SVertex v2 = vertices[geom.triangles[i+1]];
            SVertex v3 = vertices[geom.triangles[i+2]];
 
            // Each triangle gives every corner two links, one to each other corner, with the
            // remaining corner as triVert; only the winding-order link is flagged realTri. For
            // triangle (0,1,2), vertex 0 gets 0→1 via 2 (realTri) and 0→2 via 1.
            v1.AddNeighbor(v2, v3, true);
            v1.AddNeighbor(v3, v2);
            v2.AddNeighbor(v3, v1, true);
            v2.AddNeighbor(v1, v3);
            v3.AddNeighbor(v1, v2, true);
            v3.AddNeighbor(v2, v1);
        }
        
    
        // Merge doubles at same location, merging their neighbor lists
        for(int i=0; i<vertices.Count; i++) {
            SVertex vert = vertices[i];
            if (!vert.mergeFlag) {
                vert.mergeFlag = true;
                for (int j=i+1; j < vertices.Count; j++) {
                    SVertex other = vertices[j];
                    // Only exact Vector3 equality counts as a match; positions that differ by a
                    // tiny float error stay separate nodes.
                    if (other.localPosition == vert.localPosition ) {
                        for (int r = 0; r < other.renderVertList.Count; r++) {
                            int idx = other.renderVertIndex[r];
                            var rendVert = other.renderVertList[r];
                            vert.AddRenderVert(idx, rendVert);
                            rendVert.parent = vert;
                            // The offset is set to rot_j * inverse(rot_i), so that the moved
                            // render vert keeps the duplicate's frame relative to the survivor. It
                            // is only set while still identity; otherwise the existing offset
                            // stays and a warning is logged.
                            if (rendVert.rotationOffset == Quaternion.identity) {
                                rendVert.rotationOffset = Quaternion.Inverse
                                                          (vertices[i].rotation *
                                                          Quaternion.Inverse(vertices[j].rotation));
                            } else {
                                Debug.LogWarning("might have a rotation problem");
                            }
                        }
                        // Union relies on SLink's key-based Equals/GetHashCode, so links with
                        // identical from/to/tri numbers collapse to one.
                        var nCombo = new HashSet<SLink>(vert.neighbors);
                        nCombo.UnionWith(other.neighbors);
                        vert.neighbors = new List<SLink>(nCombo);
                        // Every link of the duplicate now starts at the survivor, and any link in
                        // its neighbors that ends at or passes through the duplicate is retargeted
                        // to it.
                        for(int n = 0; n < other.neighbors.Count; n++) {
                            var link = other.neighbors[n];
                            link.fromVert = vert;
                            foreach (var toVertLink in link.toVert.neighbors) {
                                if (toVertLink.toVert == other) {
                                    toVertLink.toVert = vert;
                                }
                                if (toVertLink.triVert == other) {
                                    toVertLink.triVert = vert;
                                }
                            }
                            foreach (var triVertLink in link.triVert.neighbors) {
                                if (triVertLink.toVert == other) {
                                    triVertLink.toVert = vert;
                                }
                                if (triVertLink.triVert == other) {
                                    triVertLink.triVert = vert;
                                }
                            }
                        }
                        // DestroyImmediate is used outside play mode because Unity does not allow
                        // Destroy in edit mode.
                        if (other.gameObject) {
                            other.destroyed = true;
                            if (Application.isPlaying) {
                                GameObject.Destroy(other.gameObject);
                            } else {
                                GameObject.DestroyImmediate(other.gameObject);
                            }
                        }
                        // Slot j now aliases the survivor, so later index lookups by the old
                        // number still reach a live node.
                        vertices[j] = vert;


                    } 
                }

                // UVCount counts distinct uvs among the node's render verts, and maxUVDist is
                // their largest pairwise distance. A seam node with uvs (0,0.5) and (1,0.5) ends
                // with UVCount 2 and maxUVDist 1.
                var vertUVSet = new HashSet<Vector2>();

                for(int k=0; k < vert.renderVertList.Count; k++) {
                    if(vertUVSet.Add(vert.renderVertList[k].uv)) {
                        vert.UVCount++;
                    }
                }

                var uvList = new List<Vector2>(vertUVSet);
                for(int k=0; k < uvList.Count; k++) {
                    for(int x = 0; x < uvList.Count; x++){
                        float dist = (uvList[k] - uvList[x]).magnitude;
                        if(k != x && dist > vert.maxUVDist) {
                            vert.maxUVDist = dist;
                        }
                    }
                }
            }
        }
        // A link whose toKey slot now holds a survivor with a different num is redirected. If
        // vertex 7 was merged into 3, vertices[7].num is 3, so toVert becomes vertex 3.
        for(int i=0; i < vertices.Count; i++) {
            SVertex vert = vertices[i];
            foreach(SLink link in vert.neighbors) {
                if(link.toKey != vertices[link.toKey].num) {
                    link.toVert = vertices[link.toKey];
                }
            }
        }
    }

    /// <summary>
    /// Adds a SMeshBehavior back-reference so the GameObject can lead back to this SMesh. A second
    /// call only warns.
    /// </summary>
    public override void AddObject() {
        if (hasTransform) {
            Debug.LogWarning("Warning, object being added to SMesh that already has object");
        } else {
            base.AddObject();
            transform.gameObject.AddComponent<SMeshBehavior>().sMesh = this;
        }
    }

    /// <summary>
    /// An explicit idx inserts there and sets meshOrder. Otherwise the loop goes just before
    /// loop.next if that is listed, else just after loop.previous; when previous is absent too,
    /// IndexOf gives -1 and the +1 puts the loop at the front.
    /// </summary>
    public void AddLoop(SLoop loop, int idx = -1, bool parent = true) {
        if (idx > -1) {
            loops.Insert(idx, loop);
            loop.meshOrder = idx;
        } else {
            if (idx == -1) {
                idx = loops.IndexOf(loop.next);
            }
            if (idx == -1) {
                idx = loops.IndexOf(loop.previous) + 1;
            }
            if( idx == -1) {
                loop.meshOrder = loops.Count;
                loops.Add(loop);
            } else {
                loops.Insert(idx, loop);
            }
        }
        loop.mesh = this;
        if (parent) {
            loop.ParentTo(this, false);
        }
    }
}

public class SRing : Nullable {
    public List<SVertex> vertices = new List<SVertex>();
}

/// <summary>
/// Directed edge from fromVert to toVert, with triVert as the third corner of the triangle that
/// produced it. The keys are copied from the vertices' num at construction and are not updated when
/// the vertex references are retargeted.
/// </summary>
public class SLink {
    public bool showInspector = false;
    public Material material;
    public SVertex fromVert;
    public SVertex toVert;
    public SVertex triVert;
    public int fromKey;
    public int toKey;
    public int triKey;
    public bool lookForward;
    public bool realTri;

    public SLink(SVertex fromVert, SVertex toVert) {
        this.toVert = toVert;
        this.toKey = toVert.num;
        this.fromVert = fromVert;
        this.fromKey = fromVert.num;
    }

    public SLink(SVertex fromVert, SVertex toVert, SVertex triVert, bool realTri = false)
        : this(fromVert, toVert) {
        this.triVert = triVert;
        this.triKey = triVert.num;
        this.realTri = realTri;
    }

    /// <summary>
    /// Identity is the three keys only, so two links built from different objects with the same
    /// numbers are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        SLink link = (SLink)obj;
        if ((object)link == null)
            return false;
        return (fromKey == link.fromKey) && (toKey == link.toKey) && (triKey == link.triKey);
    }

    /// <summary>
    /// XOR ignores order, so 1→2 via 3 and 3→2 via 1 share a hash, but Equals still tells them
    /// apart. A link whose toVert is null always hashes to -1.
    /// </summary>
    public override int GetHashCode()
    {
        if (toVert == null)
            return -1;
        return fromKey ^ toKey ^ triKey;
    }

    public override string ToString() {
        return fromKey + " - " + toKey + " - " + triKey;
    }

    public static bool operator ==(SLink v1, SLink v2) {
        if((object)v1 == null)
            return (object)v2 == null;

        return v1.Equals(v2);
    }

    public static bool operator !=(SLink v1, SLink v2) {
        return !(v1 == v2);
    }
}

public class SMeshBehavior : MonoBehaviour {
    public SMesh sMesh;
}
