/*
 * A smooth curve through a list of control-point GameObjects (Catmull-Rom, passing through every
 * point), drawn as a mesh on this object: a tube (hollow when innerRadius > 0, closed at the ends
 * with cap) or, without tube, a flat ribbon. The path can wind round the curve as a spiral; the
 * cross-section can twist, taper (taper and taperCurve over the length) and sit edgeOffset off the
 * curve; UVs repeat, squish and offset in u (around) and v (along). UpdateCurve rebuilds the mesh
 * (and the collider with createCollider) and then calls UpdateAdditions, which CurvePopulator and
 * others hook. Settings and points save to and load from JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using CurveUtilityDuplicates;

/// <summary>
/// Lets Update run in the editor too, so with updateCurve set the mesh rebuilds while points are
/// moved; this is why mesh and point removal switch to DestroyImmediate when not playing.
/// </summary>
[ExecuteInEditMode]
public class CurveObject : MonoBehaviour
{
	/// <summary>
	/// Evaluation reads these objects' world positions each time and skips null entries, so
	/// deleting a point object shortens the curve without touching the list.
	/// </summary>
	public List<GameObject> curveControlPoints = new List<GameObject>();

	public bool updateCurve = true;
	public bool meshDisplay = true;
	public bool tube = true;
	public bool cap;
	public bool spiral;
	public bool reverseSpiral;
	public bool createCollider;

	/// <summary>
	/// Rings added per gap between control points: four points with 10 give 3 × 10 + 1 = 31 rings;
	/// it also sets how densely GetInsertIndexOnCurve samples.
	/// </summary>
	public int subdivisions = 10;
	public int widthDivisions = 8;

	/// <summary>
	/// For a tube, a value above zero adds an inward-facing inner wall and ring-shaped caps; for a
	/// ribbon, it is the distance from the curve inside which vertices are pushed outward.
	/// </summary>
	public float innerRadius;
	public float radius = 1f;
	public float edgeOffset;
	public float twist;			// degrees of cross-section turn over the whole curve
	public float taper;			// fraction of the radius lost by the end
	public float vRepeat = 1f;
	public float uRepeat = 1f;
	public float uSquish = 1f;
	public float vSquish = 1f;
	public float uOffset;
	public float vOffset;
	public float spiralRadius;
	public float spiralOffset;	// degrees
	public float spiralTaper;	// fraction of the spiral radius lost by the end
	public float spiralTwist;	// turns over the whole curve

	/// <summary>
	/// Multiplied into the linear taper at each t; the default is 1 everywhere, leaving only taper
	/// in effect.
	/// </summary>
	public AnimationCurve taperCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));

	public EmptyVoid UpdateAdditions;

	private bool displayConnections;
	private LineRenderer connectionLines;
	private Mesh curveMesh;
	private float[] lengthTable;	// arc length at evenly spaced parameters, for length-distributed lerps
	private const int lengthSamples = 64;

	public CurveObject(){}

	public static CurveObject CreateCurve()
	{
		GameObject go = new GameObject("Curve");
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		return go.AddComponent<CurveObject>();
	}

	#region Control points
	/// <summary>
	/// Places the new point on the last non-null point, or on this object when there is none, so it
	/// starts stacked there until moved.
	/// </summary>
	public GameObject AddControlPoint(bool updateNow)
	{
		Vector3 position = transform.position;
		for(int i = curveControlPoints.Count - 1; i >= 0; i--)
		{
			if(curveControlPoints[i] != null)
			{
				position = curveControlPoints[i].transform.position;
				break;
			}
		}
		return AddControlPoint(position, updateNow);
	}

	/// <summary>
	/// Adds a control point at a world position at the end of the curve.
	/// </summary>
	public GameObject AddControlPoint(Vector3 position, bool updateNow)
	{
		GameObject point = MakeControlPoint(position);
		curveControlPoints.Add(point);
		if(updateNow)
			UpdateCurve();
		return point;
	}

	/// <summary>
	/// Inserts a control point before index (between its neighbours) and returns it.
	/// </summary>
	public GameObject InsertControlPoint(int index)
	{
		// Clamping lets any index work: below zero inserts at the front, above Count appends.
		// Neighbours at (0,0,0) and (4,0,2) put the new point at (2,0,1); the mesh is not rebuilt
		// here.
		index = Mathf.Clamp(index, 0, curveControlPoints.Count);
		Vector3 position = transform.position;
		GameObject before = index > 0 ? curveControlPoints[index - 1] : null;
		GameObject after = index < curveControlPoints.Count ? curveControlPoints[index] : null;
		if(before != null && after != null)
			position = (before.transform.position + after.transform.position) * 0.5f;
		else if(before != null)
			position = before.transform.position;
		else if(after != null)
			position = after.transform.position;
		GameObject point = MakeControlPoint(position);
		curveControlPoints.Insert(index, point);
		return point;
	}

	/// <summary>
	/// The index at which a point near the given world position belongs in the control-point list.
	/// </summary>
	public int GetInsertIndexOnCurve(Vector3 position)
	{
		int n = curveControlPoints.Count;
		if(n < 2)
			return n;
		// Samples by parameter, keeps the closest sample and returns the index just after its
		// segment's start. With 4 points and subdivisions 10 there are 30 steps; a best t of 0.5
		// gives segment floor(1.5) = 1 and index 2, between points 1 and 2.
		int steps = (n - 1) * Mathf.Max(1, subdivisions);
		float bestDistance = float.MaxValue;
		float bestT = 0f;
		for(int s = 0; s <= steps; s++)
		{
			float t = (float)s / steps;
			float d = (EvaluateWorld(t) - position).sqrMagnitude;
			if(d < bestDistance)
			{
				bestDistance = d;
				bestT = t;
			}
		}
		// The Min keeps t = 1 on the last segment: floor(1 × 3) = 3 becomes 2, so the index is 3,
		// before the last point.
		int segment = Mathf.Min(Mathf.FloorToInt(bestT * (n - 1)), n - 2);
		return segment + 1;
	}

	GameObject MakeControlPoint(Vector3 position)
	{
		GameObject point = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		// Numbered by the list's count before adding, so after InsertControlPoint the number need
		// not match the point's index.
		point.name = "Control Point " + curveControlPoints.Count;
		Collider col = point.GetComponent<Collider>();
		if(col != null)
			col.isTrigger = true;
		point.transform.parent = transform;
		point.transform.position = position;
		if(point.renderer != null)
			point.renderer.enabled = false;
		return point;
	}

	public void ToggleControlPointVisibility(bool visible)
	{
		foreach(GameObject point in curveControlPoints)
		{
			// Only points parented to this curve are touched, so objects from elsewhere used as
			// control points keep their own visibility.
			if(point != null && point.renderer != null && point.transform.parent == transform)
				point.renderer.enabled = visible;
		}
	}

	public bool DisplayControlPointConnections
	{
		set
		{
			displayConnections = value;
			if(!value && connectionLines != null)
				connectionLines.enabled = false;
		}
	}

	void DrawConnections()
	{
		if(connectionLines == null)
		{
			connectionLines = GetComponent<LineRenderer>();
			if(connectionLines == null)
				connectionLines = gameObject.AddComponent<LineRenderer>();
		}
		List<Vector3> points = ControlPositions(false);
		connectionLines.enabled = true;
		connectionLines.SetVertexCount(points.Count);
		for(int i = 0; i < points.Count; i++)
			connectionLines.SetPosition(i, points[i]);
	}
	#endregion

	#region Evaluation
	/// <summary>
	/// Local positions feed the mesh, which lives in this object's space, and the save data; world
	/// positions feed evaluation and the connection lines.
	/// </summary>
	List<Vector3> ControlPositions(bool local)
	{
		List<Vector3> points = new List<Vector3>(curveControlPoints.Count);
		foreach(GameObject point in curveControlPoints)
		{
			if(point == null)
				continue;
			points.Add(local ? transform.InverseTransformPoint(point.transform.position) : point.transform.position);
		}
		return points;
	}

	/// <summary>
	/// Uniform Catmull-Rom with t split evenly between segments whatever their length; at the ends
	/// the missing neighbour repeats the end point. With 3 points and t = 0.75, seg = 1.5, so i =
	/// 1, u = 0.5 and p3 is clamped to p[2]; t = 1 gives i = 1, u = 1, exactly p[2].
	/// </summary>
	static Vector3 CatmullRom(List<Vector3> p, float t)
	{
		int n = p.Count;
		if(n == 0)
			return Vector3.zero;
		if(n == 1)
			return p[0];
		t = Mathf.Clamp01(t);
		float seg = t * (n - 1);
		int i = Mathf.Min(Mathf.FloorToInt(seg), n - 2);
		float u = seg - i;
		Vector3 p0 = p[Mathf.Max(i - 1, 0)];
		Vector3 p1 = p[i];
		Vector3 p2 = p[i + 1];
		Vector3 p3 = p[Mathf.Min(i + 2, n - 1)];
		return 0.5f * ((2f * p1)
			+ (p2 - p0) * u
			+ (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u)
			+ (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
	}

	Vector3 EvaluateWorld(float t)
	{
		return CatmullRom(ControlPositions(false), t);
	}

	/// <summary>
	/// World point on the curve for currentTime between timeStart and timeEnd (by curve parameter).
	/// </summary>
	public Vector3 GetCurveLerp(float timeStart, float timeEnd, float currentTime)
	{
		return EvaluateWorld(Mathf.InverseLerp(timeStart, timeEnd, currentTime));
	}

	/// <summary>
	/// As GetCurveLerp, but evenly by length along the curve.
	/// </summary>
	public Vector3 GetCurveLengthDistributedLerp(float timeStart, float timeEnd, float currentTime)
	{
		List<Vector3> points = ControlPositions(false);
		return CatmullRom(points, LengthToParameter(points, Mathf.InverseLerp(timeStart, timeEnd, currentTime)));
	}

	/// <summary>
	/// Measures the curve as lengthSamples chords, finds the first sample whose running length
	/// reaches the target and interpolates within that chord. Total 10 and fraction 0.5 give target
	/// 5; if samples 20 and 21 hold 4.8 and 5.1, f ≈ 0.667 and the parameter is 20.667 / 64 ≈
	/// 0.323.
	/// </summary>
	float LengthToParameter(List<Vector3> points, float fraction)
	{
		if(points.Count < 2)
			return 0f;
		if(lengthTable == null || lengthTable.Length != lengthSamples + 1)
			lengthTable = new float[lengthSamples + 1];
		lengthTable[0] = 0f;
		Vector3 prev = CatmullRom(points, 0f);
		for(int s = 1; s <= lengthSamples; s++)
		{
			Vector3 p = CatmullRom(points, (float)s / lengthSamples);
			lengthTable[s] = lengthTable[s - 1] + (p - prev).magnitude;
			prev = p;
		}
		float total = lengthTable[lengthSamples];
		// A curve of zero length, with all points together, keeps the fraction as the parameter.
		if(total <= 0f)
			return fraction;
		float target = Mathf.Clamp01(fraction) * total;
		for(int s = 1; s <= lengthSamples; s++)
		{
			if(lengthTable[s] >= target)
			{
				float span = lengthTable[s] - lengthTable[s - 1];
				float f = span > 0f ? (target - lengthTable[s - 1]) / span : 0f;
				return (s - 1 + f) / lengthSamples;
			}
		}
		return 1f;
	}

	/// <summary>
	/// Direction of the curve at t (by length), over a step of delta.
	/// </summary>
	public Vector3 GetDirection(float t, float delta)
	{
		// The difference of two points a delta apart by length, not normalized, so its length
		// grows with delta; past the end the pair steps back from t instead.
		Vector3 a = GetCurveLengthDistributedLerp(0f, 1f, t);
		Vector3 b = GetCurveLengthDistributedLerp(0f, 1f, t + delta);
		if(t + delta > 1f)
		{
			a = GetCurveLengthDistributedLerp(0f, 1f, t - delta);
			b = GetCurveLengthDistributedLerp(0f, 1f, t);
		}
		return b - a;
	}

	/// <summary>
	/// Distance from the curve to its surface at t.
	/// </summary>
	public float GetSurfaceDistance(float t)
	{
		// The tapered outer radius at t, plus edgeOffset.
		return RadiusAt(radius, t) + edgeOffset;
	}

	float RadiusAt(float r, float t)
	{
		// With r = 2, taper 0.5, t = 0.5 and a flat taperCurve, the radius is 2 × 0.75 × 1 = 1.5;
		// with taper 1 it reaches 0 at the end.
		return r * (1f - taper * t) * taperCurve.Evaluate(t);
	}
	#endregion

	#region Mesh
	public virtual void Update()
	{
		if(updateCurve)
			UpdateCurve();
		if(displayConnections)
			DrawConnections();
	}

	public void UpdateCurve()
	{
		BuildMesh();
		if(UpdateAdditions != null)
			UpdateAdditions();
	}

	/// <summary>
	/// Tangents come from central differences (one-sided at the ends), and the previous tangent is
	/// reused where neighbours coincide. The first normal is the tangent crossed with world up, or
	/// with right when the tangent is vertical; each later normal is the previous one turned by the
	/// rotation between successive tangents and made perpendicular again, so the frame follows the
	/// bends.
	/// </summary>
	static void Frames(Vector3[] c, out Vector3[] tangents, out Vector3[] normals, out Vector3[] binormals)
	{
		int count = c.Length;
		tangents = new Vector3[count];
		normals = new Vector3[count];
		binormals = new Vector3[count];
		for(int s = 0; s < count; s++)
		{
			Vector3 d = c[Mathf.Min(s + 1, count - 1)] - c[Mathf.Max(s - 1, 0)];
			tangents[s] = d.sqrMagnitude > 1e-12f ? d.normalized : (s > 0 ? tangents[s - 1] : Vector3.forward);
		}
		Vector3 n0 = Vector3.Cross(tangents[0], Vector3.up);
		if(n0.sqrMagnitude < 1e-6f)
			n0 = Vector3.Cross(tangents[0], Vector3.right);
		normals[0] = n0.normalized;
		for(int s = 1; s < count; s++)
		{
			Vector3 n = Quaternion.FromToRotation(tangents[s - 1], tangents[s]) * normals[s - 1];
			n = n - Vector3.Dot(n, tangents[s]) * tangents[s];
			normals[s] = n.sqrMagnitude > 1e-12f ? n.normalized : normals[s - 1];
		}
		for(int s = 0; s < count; s++)
			binormals[s] = Vector3.Cross(tangents[s], normals[s]);
	}

	/// <summary>
	/// A fresh Mesh replaces the old one on each call; with fewer than two points it stays empty.
	/// </summary>
	void BuildMesh()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if(filter == null)
			filter = gameObject.AddComponent<MeshFilter>();
		if(renderer != null)
			renderer.enabled = meshDisplay;

		List<Vector3> points = ControlPositions(true);
		Mesh mesh = new Mesh();
		mesh.name = name + " mesh";
		if(points.Count >= 2)
			FillMesh(mesh, points);

		// The previous mesh is freed only while the filter still holds it, so a mesh assigned
		// elsewhere in the meantime is left alone.
		if(curveMesh != null && filter.sharedMesh == curveMesh)
		{
			if(Application.isPlaying)
				Destroy(curveMesh);
			else
				DestroyImmediate(curveMesh);
		}
		curveMesh = mesh;
		filter.sharedMesh = mesh;

		if(createCollider)
		{
			MeshCollider col = GetComponent<MeshCollider>();
			if(col == null)
				col = gameObject.AddComponent<MeshCollider>();
			col.sharedMesh = null;
			col.sharedMesh = mesh;
		}
	}

	void FillMesh(Mesh mesh, List<Vector3> points)
	{
		// One ring per subdivision step: 4 points and subdivisions 10 give 31 rings spaced by
		// parameter, so they bunch where control points are close.
		int rings = (points.Count - 1) * Mathf.Max(1, subdivisions) + 1;
		int around = Mathf.Max(tube ? 3 : 1, widthDivisions);

		// Centre line, optionally wound into a spiral round the curve.
		Vector3[] centres = new Vector3[rings];
		for(int s = 0; s < rings; s++)
			centres[s] = CatmullRom(points, (float)s / (rings - 1));
		Vector3[] tangents, normals, binormals;
		Frames(centres, out tangents, out normals, out binormals);
		if(spiral)
		{
			for(int s = 0; s < rings; s++)
			{
				float t = (float)s / (rings - 1);
				// spiralTwist counts whole turns, so 2 winds 720 degrees over the curve;
				// spiralOffset, in degrees, sets the starting angle and reverseSpiral the
				// direction.
				float angle = ((reverseSpiral ? -1f : 1f) * spiralTwist * 360f * t + spiralOffset) * Mathf.Deg2Rad;
				float r = spiralRadius * (1f - spiralTaper * t);
				centres[s] += r * (Mathf.Cos(angle) * normals[s] + Mathf.Sin(angle) * binormals[s]);
			}
			// Frames are recomputed on the wound path so the cross-sections follow the spiral
			// rather than the original curve.
			Frames(centres, out tangents, out normals, out binormals);
		}

		List<Vector3> verts = new List<Vector3>();
		List<Vector3> norms = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> tris = new List<int>();

		if(tube)
		{
			// The returned first-vertex indices let the caps copy each surface's end rings.
			int outer = AddTubeSurface(centres, tangents, normals, binormals, radius, around, false, verts, norms, uvs, tris);
			int inner = -1;
			if(innerRadius > 0f)
				inner = AddTubeSurface(centres, tangents, normals, binormals, innerRadius, around, true, verts, norms, uvs, tris);
			if(cap)
			{
				AddCap(centres, tangents, normals, binormals, 0, outer, inner, around, verts, norms, uvs, tris);
				AddCap(centres, tangents, normals, binormals, rings - 1, outer, inner, around, verts, norms, uvs, tris);
			}
		}
		else
		{
			AddRibbon(centres, tangents, normals, binormals, around, verts, norms, uvs, tris);
		}

		mesh.vertices = verts.ToArray();
		mesh.normals = norms.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.RecalculateBounds();
	}

	Vector3 Section(Vector3[] normals, Vector3[] binormals, int s, float t, float angle)
	{
		// twist is in degrees over the whole curve and scales with t: a twist of 90 turns the last
		// ring a quarter turn from the first.
		float a = angle + twist * t * Mathf.Deg2Rad;
		return Mathf.Cos(a) * normals[s] + Mathf.Sin(a) * binormals[s];
	}

	Vector2 UV(float u, float v)
	{
		// For example, u = 0.5 with uRepeat 2, uSquish 1 and uOffset 0.25 gives 1.25; v is built
		// the same way.
		return new Vector2(u * uRepeat * uSquish + uOffset, v * vRepeat * vSquish + vOffset);
	}

	/// <summary>
	/// Each ring gets around + 1 vertices, and the last one repeats the first position with u = 1
	/// so the texture wraps. The centre moves by edgeOffset along the frame normal; an inside wall
	/// flips both normals and winding to face into the hollow.
	/// </summary>
	int AddTubeSurface(Vector3[] c, Vector3[] tan, Vector3[] nor, Vector3[] bin, float r, int around, bool inside,
		List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, List<int> tris)
	{
		int start = verts.Count;
		int rings = c.Length;
		for(int s = 0; s < rings; s++)
		{
			float t = (float)s / (rings - 1);
			float rr = RadiusAt(r, t);
			Vector3 centre = c[s] + nor[s] * edgeOffset;
			for(int j = 0; j <= around; j++)
			{
				Vector3 dir = Section(nor, bin, s, t, 2f * Mathf.PI * j / around);
				verts.Add(centre + dir * rr);
				norms.Add(inside ? -dir : dir);
				uvs.Add(UV((float)j / around, t));
			}
		}
		int row = around + 1;
		for(int s = 0; s < rings - 1; s++)
		{
			for(int j = 0; j < around; j++)
			{
				int a = start + s * row + j;
				int b = a + 1;
				int cc = a + row;
				int d = cc + 1;
				if(inside)
				{
					tris.Add(a); tris.Add(cc); tris.Add(b);
					tris.Add(b); tris.Add(cc); tris.Add(d);
				}
				else
				{
					tris.Add(a); tris.Add(b); tris.Add(cc);
					tris.Add(b); tris.Add(d); tris.Add(cc);
				}
			}
		}
		return start;
	}

	/// <summary>
	/// Copies the rim vertices instead of sharing them, so the cap can carry its own facing normal
	/// (backward along the tangent at the start, forward at the end) while the tube keeps its
	/// radial ones.
	/// </summary>
	void AddCap(Vector3[] c, Vector3[] tan, Vector3[] nor, Vector3[] bin, int s, int outerStart, int innerStart, int around,
		List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, List<int> tris)
	{
		bool atStart = s == 0;
		Vector3 facing = atStart ? -tan[s] : tan[s];
		int row = around + 1;
		int first = verts.Count;
		// Copies of the rim vertices with the cap's normal.
		for(int j = 0; j <= around; j++)
		{
			verts.Add(verts[outerStart + s * row + j]);
			norms.Add(facing);
			uvs.Add(UV((float)j / around, 0f));
		}
		// With an inner wall the cap is a ring of quads between the outer and inner rims;
		// otherwise it is a fan to a centre vertex.
		if(innerStart >= 0)
		{
			int innerFirst = verts.Count;
			for(int j = 0; j <= around; j++)
			{
				verts.Add(verts[innerStart + s * row + j]);
				norms.Add(facing);
				uvs.Add(UV((float)j / around, 1f));
			}
			for(int j = 0; j < around; j++)
			{
				int o0 = first + j, o1 = first + j + 1, i0 = innerFirst + j, i1 = innerFirst + j + 1;
				// The winding flips between the two ends so both caps face away from the tube.
				if(atStart)
				{
					tris.Add(o0); tris.Add(i0); tris.Add(o1);
					tris.Add(o1); tris.Add(i0); tris.Add(i1);
				}
				else
				{
					tris.Add(o0); tris.Add(o1); tris.Add(i0);
					tris.Add(o1); tris.Add(i1); tris.Add(i0);
				}
			}
		}
		else
		{
			int centre = verts.Count;
			verts.Add(c[s] + nor[s] * edgeOffset);
			norms.Add(facing);
			uvs.Add(UV(0.5f, 0.5f));
			for(int j = 0; j < around; j++)
			{
				if(atStart)
				{
					tris.Add(centre); tris.Add(first + j + 1); tris.Add(first + j);
				}
				else
				{
					tris.Add(centre); tris.Add(first + j); tris.Add(first + j + 1);
				}
			}
		}
	}

	/// <summary>
	/// Lays a flat strip across each ring along the twisted side direction, with its normal
	/// perpendicular to side and tangent; here edgeOffset lifts the strip along that normal, not
	/// along the frame normal as in the tube.
	/// </summary>
	void AddRibbon(Vector3[] c, Vector3[] tan, Vector3[] nor, Vector3[] bin, int across,
		List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, List<int> tris)
	{
		int start = verts.Count;
		int rings = c.Length;
		for(int s = 0; s < rings; s++)
		{
			float t = (float)s / (rings - 1);
			Vector3 side = Section(nor, bin, s, t, 0f);
			Vector3 up = Vector3.Cross(side, tan[s]);
			float outer = RadiusAt(radius, t);
			float inner = RadiusAt(innerRadius, t);
			Vector3 centre = c[s] + up * edgeOffset;
			for(int j = 0; j <= across; j++)
			{
				// From -radius to -innerRadius and +innerRadius to +radius: a strip with a gap of
				// innerRadius either side of the curve collapses to one strip when innerRadius is 0.
				float f = (float)j / across;
				float offset = Mathf.Lerp(-outer, outer, f);
				// With outer 2, inner 0.5 and across 4, the lerped offsets -2, -1, 0, 1, 2 become
				// -2, -1, 0.5, 1, 2: an offset of exactly zero goes to the positive side.
				if(inner > 0f)
					offset = offset < 0f ? Mathf.Min(offset, -inner) : Mathf.Max(offset, inner);
				verts.Add(centre + side * offset);
				norms.Add(up);
				uvs.Add(UV(f, t));
			}
		}
		int row = across + 1;
		for(int s = 0; s < rings - 1; s++)
		{
			for(int j = 0; j < across; j++)
			{
				int a = start + s * row + j;
				int b = a + 1;
				int cc = a + row;
				int d = cc + 1;
				tris.Add(a); tris.Add(cc); tris.Add(b);
				tris.Add(b); tris.Add(cc); tris.Add(d);
			}
		}
	}
	#endregion

	#region Save and load
	/// <summary>
	/// Points are stored in this object's local space, so a curve loaded onto another object keeps
	/// its shape relative to that object.
	/// </summary>
	public virtual JSONObject SaveCurve()
	{
		JSONObject json = JSONObject.Create();
		json.AddField("name", name);
		json.AddField("updateCurve", updateCurve);
		json.AddField("meshDisplay", meshDisplay);
		json.AddField("tube", tube);
		json.AddField("cap", cap);
		json.AddField("spiral", spiral);
		json.AddField("reverseSpiral", reverseSpiral);
		json.AddField("createCollider", createCollider);
		json.AddField("subdivisions", subdivisions);
		json.AddField("widthDivisions", widthDivisions);
		json.AddField("innerRadius", innerRadius);
		json.AddField("radius", radius);
		json.AddField("edgeOffset", edgeOffset);
		json.AddField("twist", twist);
		json.AddField("taper", taper);
		json.AddField("vRepeat", vRepeat);
		json.AddField("uRepeat", uRepeat);
		json.AddField("uSquish", uSquish);
		json.AddField("vSquish", vSquish);
		json.AddField("uOffset", uOffset);
		json.AddField("vOffset", vOffset);
		json.AddField("spiralRadius", spiralRadius);
		json.AddField("spiralOffset", spiralOffset);
		json.AddField("spiralTaper", spiralTaper);
		json.AddField("spiralTwist", spiralTwist);
		json.AddField("taperCurve", JSONTemplates.FromAnimationCurve(taperCurve));
		JSONObject points = JSONObject.Create();
		foreach(Vector3 p in ControlPositions(true))
			points.Add(JSONTemplates.FromVector3(p));
		json.AddField("points", points);
		return json;
	}

	/// <summary>
	/// Reads the saved settings, then rebuilds the points. clearPointsFirst empties the list but
	/// destroys only point objects parented here; the saved points come back in world space with no
	/// per-point rebuild, and one UpdateCurve at the end builds the mesh.
	/// </summary>
	public virtual void LoadCurve(JSONObject curveJSON, bool clearPointsFirst = true, bool loadPointsFromSave = true)
	{
		if(curveJSON == null)
			return;
		curveJSON.GetField(ref updateCurve, "updateCurve");
		curveJSON.GetField(ref meshDisplay, "meshDisplay");
		curveJSON.GetField(ref tube, "tube");
		curveJSON.GetField(ref cap, "cap");
		curveJSON.GetField(ref spiral, "spiral");
		curveJSON.GetField(ref reverseSpiral, "reverseSpiral");
		curveJSON.GetField(ref createCollider, "createCollider");
		curveJSON.GetField(ref subdivisions, "subdivisions");
		curveJSON.GetField(ref widthDivisions, "widthDivisions");
		curveJSON.GetField(ref innerRadius, "innerRadius");
		curveJSON.GetField(ref radius, "radius");
		curveJSON.GetField(ref edgeOffset, "edgeOffset");
		curveJSON.GetField(ref twist, "twist");
		curveJSON.GetField(ref taper, "taper");
		curveJSON.GetField(ref vRepeat, "vRepeat");
		curveJSON.GetField(ref uRepeat, "uRepeat");
		curveJSON.GetField(ref uSquish, "uSquish");
		curveJSON.GetField(ref vSquish, "vSquish");
		curveJSON.GetField(ref uOffset, "uOffset");
		curveJSON.GetField(ref vOffset, "vOffset");
		curveJSON.GetField(ref spiralRadius, "spiralRadius");
		curveJSON.GetField(ref spiralOffset, "spiralOffset");
		curveJSON.GetField(ref spiralTaper, "spiralTaper");
		curveJSON.GetField(ref spiralTwist, "spiralTwist");
		if(curveJSON.HasField("taperCurve"))
			taperCurve = JSONTemplates.ToAnimationCurve(curveJSON.GetField("taperCurve"));

		if(clearPointsFirst)
		{
			foreach(GameObject point in curveControlPoints)
			{
				if(point != null && point.transform.parent == transform)
				{
					if(Application.isPlaying)
						Destroy(point);
					else
						DestroyImmediate(point);
				}
			}
			curveControlPoints.Clear();
		}
		if(loadPointsFromSave && curveJSON.HasField("points"))
		{
			foreach(JSONObject p in curveJSON.GetField("points").list)
				AddControlPoint(transform.TransformPoint(JSONTemplates.ToVector3(p)), false);
		}
		UpdateCurve();
	}

	public void SaveToFile(string path)
	{
		// Writes pretty-printed JSON; an existing file at path is overwritten.
		File.WriteAllText(path, SaveCurve().Print(true));
	}
	#endregion
}
