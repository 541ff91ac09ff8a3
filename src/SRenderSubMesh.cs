/*
 * Holds one material's index array for an SRenderer, giving each triangle a three-entry block and
 * reusing the blocks of removed triangles through a queue.
 */
using System.Collections.Generic;
using UnityEngine;

public class SRenderSubMesh {
    public Material mat;
    public SRenderer owner;

    public static int DEFAULT_MAX_TRIS = 690;
    /// <summary>
    /// Length is an index count, so the default 690 fits 230 triangles.
    /// </summary>
    public int[] triangles;
    public int triCount;
    public int subMeshNum;
    public Queue<int> freeTris = new Queue<int>();

    public SRenderSubMesh(Material mat, SRenderer owner) :
        this(mat, owner, DEFAULT_MAX_TRIS, 0) { }

    public SRenderSubMesh(Material mat, SRenderer owner, int numTris, int subMeshNum) {
        this.mat = mat;
        this.owner = owner;
        this.triangles = new int[numTris];
        this.subMeshNum = subMeshNum;
    }

    /// <summary>
    /// A freed block's start index is reused first; otherwise the next block starts at triCount*3.
    /// </summary>
    public void AddTri(STri tri, Mesh currMesh) {
        int index = 0;
        if (freeTris.Count > 0) {
            index = freeTris.Dequeue();
            triCount++;
        } else {
            index = triCount++ * 3;
        }
        tri.startIndex = index;
        triangles[index] = tri.verts[0].GetMeshIndex(owner);
        triangles[index + 1] = tri.verts[1].GetMeshIndex(owner);
        triangles[index + 2] = tri.verts[2].GetMeshIndex(owner);
    }

    /// <summary>
    /// Zeroing the three entries turns the block into a degenerate triangle at vertex 0 until it is
    /// reused.
    /// </summary>
    public void RemoveTri(STri tri) {
        freeTris.Enqueue(tri.startIndex);
        triangles[tri.startIndex] = 0;
        triangles[tri.startIndex + 1] = 0;
        triangles[tri.startIndex + 2] = 0;
        triCount--;
    }
}
