/*
 * Data for snake knots. Each SnakeKnot lists its apples in order, and its non-serialized fields
 * are filled at runtime by level setup. An apple shared by several knots carries one
 * SnakeKnotNodeGroup, which maps each knot to that knot's own KnotNodeInst.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SnakeKnot
{
	public Transform[] appleOrder;
	[System.NonSerialized]
	public SnakeLevelData levelToLoadData;
	[System.NonSerialized]
	public CurveObject knotCurve;
	[System.NonSerialized]
	public SnakeKnotNodeGroup activeNode;
	[System.NonSerialized]
	public int nApplesCollected;
	/// <summary>
	/// A knot counts as active while it has a current node.
	/// </summary>
	public bool KnotActive{ get { return activeNode != null; } }
	public int NApplesTotal{ get { return appleOrder.Length; } }
	[System.NonSerialized]
	public List<KnotNodeInst> appleOrderNodeInstances = new List<KnotNodeInst>();
}

public class SnakeKnotNodeGroup : MonoBehaviour 
{
	/// <summary>
	/// One entry per knot passing through this apple. The lights are shared by all of them.
	/// </summary>
	public Dictionary<SnakeKnot, KnotNodeInst> knotNodes = new Dictionary<SnakeKnot, KnotNodeInst>();
	public KnotLights knotLights;
}

public class KnotNodeInst
{
	public SnakeKnotNodeGroup knotNodeGroup;
	public bool active;
	public bool collected;
	public SnakeKnot knot;
	/// <summary>
	/// Index of this node in its knot's appleOrder. It stays -1 until it is assigned.
	/// </summary>
	public int num = -1;
}
