/*
 * Bundles a Motif with two integer indices, repeatIndex and longIndex, as one value.
 */
using UnityEngine;

public struct MotifIndex
{
    public Motif 	motif;
    public int 		repeatIndex;
    public int 		longIndex;
}
