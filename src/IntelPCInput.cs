using UnityEngine;

public class IntelPCInput : DeviceInput{
	#region Fields
	public static IntelPCInput me = null;
	public Vector3Axis position = new Vector3Axis(){name = "Position (any hand)", idleThreshold=.5f};
	public QuaternionAxis rotation = new QuaternionAxis(){
		name = "Rotation (any hand)",
		idleThreshold = .5f,
		eulerX = new FloatAxis(),
		eulerY = new FloatAxis()
	};
	/// <summary>
	/// When on, a AR-like preview of the depth camera is visible.
	/// </summary> 
	public bool depthPreview = true;
	/// <summary>
	/// Scales of the images displayed in times normal screen size.
	/// </summary>
	public Vector2 viewPortScale = Vector3.one;
	/// <summary>
	/// Degree Threshold where finger needs to move in orthogonal axii to break down
	/// </summary>
	public float rotThresh = 20.0f;

    //Intel PC SDK
	PXCUPipeline pipeline;
	Texture2D handImage;
	byte[] labelmap;
	public PXCMGesture.GeoNode[][] handData;
  
	public static bool hasInput = false;
	
	PXCMGesture.GeoNode.Label cursorFinger;
	PXCMGesture.Gesture.Label lastGesture;
	public static PXCMGesture.GeoNode.Label[] planeFingers;
	Quaternion startRotation;
	public Quaternion rotationDiff;
	float zeroTimeLength = 1f;
	float zeroTime;
	public Vector3 lastInput;
	#endregion
}
