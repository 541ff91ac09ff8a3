using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CircleDrawer : MonoBehaviour {
	
	public int numberOfPoints = 60;
	public int sweep = 50;
	public float radius = 0.25f;
	public float thickness =0.1f;
	public float offset;
	
	public Color lineColor = Color.white;
	
	private Material lineMaterial;
	private Vector2[] linePoints;
	private Vector2[] linePointsOuter;
	
	//Used to determinining when we need to recompute
	private int numberOfPointsPrev;
	private float radiusPrev;
	private float thicknessPrev;
	private float offsetPrev;
	
	// Use this for initialization
	void Awake () 
	{
		//The hide flags are required. They make this thing an in-memory object. Otherwise it will be 
		//written to the project folder and checked in as garbage.
		lineMaterial = new Material("Shader \"Lines/Colored Blended\" {" +
		                            "SubShader { Pass {   " +
		                            "BindChannels { Bind \"Color\",color }   " +
		                            "Blend SrcAlpha OneMinusSrcAlpha   " +
		                            "ZWrite Off Cull Off Fog { Mode Off }} } }");
		
		lineMaterial.hideFlags = HideFlags.HideAndDontSave;
		lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
	}
	
	// Use this for initialization
	void Start () {
		numberOfPointsPrev = numberOfPoints;
		radiusPrev = radius;
		CalculateCircle();
	}
	
	//Applys changes, ie. generates arrays representing x,y locations
	private void CalculateCircle ()
	{
		linePoints = new Vector2[numberOfPoints];
		
		linePointsOuter = new Vector2[numberOfPoints];
		
		float segmentSize = 360.0f/(numberOfPoints-1) * Mathf.Deg2Rad;
		float angle = 0;
		
		for (int i = 0; i < numberOfPoints; i++)
		{
			linePoints[i] = new Vector2(0.5f + radius * Mathf.Cos(angle+offset), 0.5f + radius * Mathf.Sin(angle+offset));
			linePointsOuter[i] = new Vector2(0.5f + (radius+thickness) * Mathf.Cos(angle+offset), 
										0.5f + (radius+thickness) * Mathf.Sin(angle+offset));
			angle+= segmentSize;
		}
		
	}
	
	//Method run by Unity after all camera rendering has completed, ie. last thing run!
	void OnPostRender () 
	{
		if (linePoints == null || linePoints.Length < 2) {
			return;
		}
		Camera c = camera;
		float z = c.nearClipPlane + 0.01f;
		int selectionSweepSize = sweep;
		if (sweep >= numberOfPoints) {selectionSweepSize = numberOfPoints - 1;}//Cant crash over the end of the array, even if
																				//they set sweep bigger than numberOfPoints.
		
		lineMaterial.SetPass(0);
		GL.Begin(GL.LINES);
		
		
		
		//Set color
		GL.Color(lineColor);
		
		for (int i = 0; i < selectionSweepSize; i++)  
		{
			Vector3 v0 = c.ViewportToWorldPoint(new  Vector3(linePoints[i].x, linePoints[i].y, z));
			Vector3 v1 = c.ViewportToWorldPoint(new Vector3(linePoints[i+1].x, linePoints[i+1].y, z));
				
			GL.Vertex(v0);
			GL.Vertex(v1);
		}
		
		for (int i = 0; i < selectionSweepSize; i++)  
		{
			Vector3 v0 = c.ViewportToWorldPoint(new  Vector3(linePointsOuter[i].x, linePointsOuter[i].y, z));
			Vector3 v1 = c.ViewportToWorldPoint(new Vector3(linePointsOuter[i+1].x, linePointsOuter[i+1].y, z));
				
			GL.Vertex(v0);
			GL.Vertex(v1);
		}
	
		for (int i = 0; i < 2; i++)  
		{
			int j = i == 0 ? 0 : selectionSweepSize;
					
			Vector3 v0 = c.ViewportToWorldPoint(new  Vector3(linePoints[j].x, linePoints[j].y, z));
			Vector3 v1 = c.ViewportToWorldPoint(new Vector3(linePointsOuter[j].x, linePointsOuter[j].y, z));
					
			GL.Vertex(v0);
			GL.Vertex(v1);
		}
		
		GL.End();
	}
	
	//Garbage management
	void OnApplicationQuit () {
		DestroyImmediate(lineMaterial);
	}
	
	//Unity function run each frame
	void Update () {
		//We need to clamp sweep incase they clicked the parameter up in editor to something too large
		sweep = Mathf.Clamp(sweep, 0, numberOfPoints);
		
		if (numberOfPoints != numberOfPointsPrev || radius != radiusPrev || 
			offset != offsetPrev || thickness != thicknessPrev)
		{
			CalculateCircle();
		}
		numberOfPointsPrev = numberOfPoints;
		radiusPrev = radius;
		thicknessPrev = thickness;
		offsetPrev = offset;
	}
}
