/*
 * Curve sampling helpers.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Curves
{
	/// <summary>
	/// Walks a chain of quadratic Bezier segments (controls 0-1-2, 2-3-4, ...; a last pair is a
	/// straight line) in `steps` steps per segment, and returns the displacement of each step.
	/// </summary>
	public static List<Vector3> GetQuadraticCurveVelocity(int steps, List<Vector3> controls)
	{
		List<Vector3> result = new List<Vector3>();
		if(controls == null || controls.Count < 2 || steps < 1)
			return result;
		Vector3 last = controls[0];
		for(int s = 0; s + 1 < controls.Count; s += 2)
		{
			Vector3 a = controls[s];
			Vector3 b = controls[s + 1];
			bool linear = s + 2 >= controls.Count;
			Vector3 c = linear ? b : controls[s + 2];
			for(int i = 1; i <= steps; i++)
			{
				float t = (float)i / steps;
				Vector3 p;
				if(linear)
					p = Vector3.Lerp(a, b, t);
				else
					p = (1 - t) * (1 - t) * a + 2 * (1 - t) * t * b + t * t * c;
				result.Add(p - last);
				last = p;
			}
		}
		return result;
	}
}
