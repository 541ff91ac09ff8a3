/*
 * A CurveObject whose mesh is also its MeshCollider.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PhysicsCurve : CurveObject
{
	public PhysicsCurve()
	{
		createCollider = true;
	}

	/// <summary>
	/// Builds a new "Curve" object with a mesh filter, renderer and collider in place before the
	/// PhysicsCurve is added, with its collider flag set.
	/// </summary>
	public static new PhysicsCurve CreateCurve()
	{
		GameObject go = new GameObject("Curve");
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		go.AddComponent<MeshCollider>();
		PhysicsCurve curve = go.AddComponent<PhysicsCurve>();
		curve.createCollider = true;
		return curve;
	}
}
