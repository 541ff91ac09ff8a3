/*
 * Draws strokes in the scene from mouse input and from touches on a connected controller, each
 * stroke being an instantiated prefab whose LineRenderer gains a vertex per new position. Mouse
 * events share one LineTouchInfo, while controller touches get one per touch ID in ActiveTouches,
 * created on BEGAN, extended on MOVED, and ended and removed on ENDED or MISSED. Start registers
 * this component with the connection; a CONNECTED device state hooks the device's TouchChanged
 * event and, two seconds later, sets its touch interval. The Clear button or the controller's
 * onClearLines destroys every tagged stroke and forgets all active touches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrassMonkey;
using BrassMonkey.Devices;
using BrassMonkey.IO;

public class BMPaint : MonoBehaviour
{
	public TouchDevice touchDevice;

	public Transform prefab;
	
	/// <summary>
	/// Sent to the device by SetMyTouchInternval two seconds after it connects.
	/// </summary>
	public float touchInterval;
	public float lastTouchInterval;
	
	public GUISkin skin;
	
	
	LineTouchInfo lineTouchInfo;
    /// <summary>
    /// Distance in world units in front of the main camera at which screen points are placed, used
    /// as the z given to ScreenToWorldPoint.
    /// </summary>
    public int distanceFromCamera = 50;
    public float checkTouchInterval = 0.01f;
    /// <summary>
    /// Keyed by the controller's touch ID so several fingers at once each draw their own stroke; an
    /// entry lives from BEGAN until ENDED or MISSED, or until ClearLines empties the map.
    /// </summary>
    Dictionary<int, LineTouchInfo> ActiveTouches = new Dictionary<int,LineTouchInfo>();
	
	void Awake(){
		
		//Require Brass Monkey Controller Server versions 1.0.0
		SettingsManager.SetRequiredVersion(new Version(1, 0, 0));
	}
	
	void Start()
	{
		//Simple setup stuff
		lineTouchInfo = new LineTouchInfo();
		BMConnection.getInstance().MessageHandler = this;
		BMConnection.getInstance().BMStatusChange += OnStatusChange;
        BMConnection.getInstance().DeviceStateChange += OnDeviceStateChange;
        lastTouchInterval = Time.time;

	}

	void Update()
    {
	    // Moves lastTouchInterval to the current time once more than checkTouchInterval seconds
	    // have passed since it was last set.
	    if (Time.time > lastTouchInterval + checkTouchInterval) {
	        lastTouchInterval = Time.time;
	    }
	}
	
	void OnGUI()
	{
		GUI.skin = skin;
		
		if(GUI.Button(new Rect(20, 20, 100, 100), "Clear"))
		{
			ClearLines();	
		}	
	}
	
	#region BMConnection Handlers

    public void OnDeviceStateChange(INetConnection connection, BMDevice bmDevice, ConnectionState fromState, ConnectionState toState)
    {
        switch (toState)
        {
            case ConnectionState.CONNECTED:
                touchDevice = bmDevice as TouchDevice;
                
                //This sets the BMConnection manager for this device to the BMConnection 
                //system, which means that it will handle javascript messages.
                BMConnection.getInstance().SetControlMode(touchDevice, ControlMode.CONTROL, string.Empty);
                
                // Change the channel to threadsafe, we need this because we are doing a lot of Unity calls
                // in the onTouch methods below.
                bmDevice.GetChannel(2).ThreadSafe = true;
                
                // Now do a threadsafe event hook
                touchDevice.TouchChanged += OnTouchChanged;
                
                StartCoroutine(SetMyTouchInternval(bmDevice));
                break;
            
            case ConnectionState.DISCONNECTED:
                // Clearing the field makes isConnected false, so OnTouchChanged drops any touch
                // events that arrive afterwards.
                touchDevice = null;
                break;
        }
    }	
	
	public void OnStatusChange(BMStatusEvent status, TouchDevice device)
	{
		switch(status)
		{
			case BMStatusEvent.PRIMARY_SWAPPED:
				// Routes the new primary device's script callbacks, such as onClearLines, to this
				// component.
				device.MessageHandler.Client = this;
				break;
		}
	}
	
    /// <summary>
    /// Demo of how to set the touch interval following a delay.
    /// </summary>
    /// <returns></returns>
    /// <param name="device">Device.</param>
    IEnumerator SetMyTouchInternval(BMDevice device)
    {
        yield return new WaitForSeconds(2);
        BMConnection.getInstance().SetTouchInterval(device, touchInterval);
    }	
	
	#endregion
	
	#region Control Implementation
	
	public bool isConnected()
	{
		return touchDevice != null;
	}

    //Possible callback for JScript methods
    public void onNavigationString(string navstring)
    {
        Debug.Log(navstring);
    }
    public void onClearLines(string buttonState)
    {
        // Clears only on press; a release does nothing.
        if (buttonState == BMButtonStates.DOWN_STATE)
        {
            ClearLines();
        }
        else if (buttonState == BMButtonStates.UP_STATE)
        {
            
        }
    }
	#endregion

	#region Paint Draw
	
	void ClearLines()
	{
		// Finds strokes by the tag set in LineSegmentNew; Destroy removes them at the end of the
		// frame.
		GameObject[] objects = GameObject.FindGameObjectsWithTag("LineSegment");
		foreach(GameObject segment in objects) Destroy(segment);	
		// A finger still held during a clear draws nothing more, because OnTouchDrag ignores IDs
		// that are not in the map; it must lift and touch down again.
		ActiveTouches.Clear();
	}
	
	#region Mouse Control
	
	/// <summary>
	/// Each press replaces the shared lineTouchInfo's object and renderer with a new prefab
	/// instance, so earlier mouse strokes stay in the scene.
	/// </summary>
	void OnMouseDown()
	{
		LineSegmentNew(lineTouchInfo, MouseToWorldPoint());
	}
	
	void OnMouseDrag()
	{
		LineSegmentAdd(lineTouchInfo, MouseToWorldPoint());
	}
	
	void OnMouseUp()
	{
		LineSegmentEnd(lineTouchInfo);
	}
	
    #endregion

    #region Touch Controller
    void OnTouchDown(TouchState touchState)
	{
        LineTouchInfo lineTouchInfo;
        ActiveTouches.TryGetValue(touchState.touchID, out lineTouchInfo);
        // A repeated BEGAN for an ID that is already drawing is ignored, so it neither starts a
        // second stroke nor adds a duplicate key.
        if (lineTouchInfo == null)
        {
            lineTouchInfo = new LineTouchInfo();
            ActiveTouches.Add(touchState.touchID, lineTouchInfo);
            LineSegmentNew(lineTouchInfo, TouchToWorldPoint(touchState));
        }
	}
	
    void OnTouchDrag(TouchState touchState)
	{
        LineTouchInfo lineTouchInfo;
        ActiveTouches.TryGetValue(touchState.touchID, out lineTouchInfo);
        if (lineTouchInfo != null)
        {
            LineSegmentAdd(lineTouchInfo, TouchToWorldPoint(touchState));
        }
	}
	
    void OnToucheUp(TouchState touchState)
	{
        LineTouchInfo lineTouchInfo;
        ActiveTouches.TryGetValue(touchState.touchID, out lineTouchInfo);
        if (lineTouchInfo != null)
        {
            LineSegmentEnd(lineTouchInfo);
            // Removing the entry lets the same touch ID start a new stroke on its next BEGAN.
            ActiveTouches.Remove(touchState.touchID);
        }
	}
    #endregion

    #region Point Conversions
    Vector3 MouseToWorldPoint()
	{
		Vector3 mousePos = Input.mousePosition;
		mousePos.z = distanceFromCamera;
		
		return Camera.main.ScreenToWorldPoint(mousePos);	
	}
	
    Vector3 TouchToWorldPoint(TouchState touchState)
	{
        // Scales the normalised position to pixels and flips y; for example, on an 800x600 screen
        // (0.25, 0.1) becomes (200, 540).
        Vector3 touchPos = new Vector3( touchState.NormalisedPosition.x * Screen.width, Screen.height - touchState.NormalisedPosition.y * Screen.height, 0 );
        touchPos.z = distanceFromCamera;
        return Camera.main.ScreenToWorldPoint(touchPos);
    }
	
	#endregion

	
	void LineSegmentNew(LineTouchInfo lineTouchInfo, Vector3 segmentPosition)
	{
		lineTouchInfo.lineGameObject = Instantiate(prefab, segmentPosition, Quaternion.identity) as Transform;
		lineTouchInfo.lineRenderer = lineTouchInfo.lineGameObject.GetComponent<LineRenderer>();
		// Tagging the renderer's GameObject is what lets ClearLines find this stroke.
		lineTouchInfo.lineRenderer.tag = "LineSegment";
		
		// Writes the starting point as vertex 0 if it differs from lastPosition.
		LineSegmentAdd(lineTouchInfo, segmentPosition);
		lineTouchInfo.lastPosition = segmentPosition;
	}
	void LineSegmentAdd(LineTouchInfo lineTouchInfo, Vector3 segmentPosition)
	{
        // A point equal to the previous one is skipped, so a pointer held still adds no duplicate
        // vertices. For example, with segments at 2, a new point sets segments and the vertex
        // count to 3 and is written at index 2.
        if (segmentPosition != lineTouchInfo.lastPosition) 
        {
		    lineTouchInfo.segments += 1;
		    lineTouchInfo.lineRenderer.SetVertexCount(lineTouchInfo.segments);
		    lineTouchInfo.lineRenderer.SetPosition(lineTouchInfo.segments-1, segmentPosition);
            lineTouchInfo.lastPosition = segmentPosition;
        }
	}
	
	void LineSegmentEnd(LineTouchInfo lineTouchInfo)
	{
		// The next stroke drawn with this info starts writing at index 0; the finished renderer
		// keeps its vertices.
		lineTouchInfo.segments = 0;
	}
	
    void GetTouches()
    {
        if (!isConnected())
        {
            return;
        }

	    if (touchDevice.touches != null && touchDevice.touches.Length > 0) {
	        foreach(TouchState touchState in touchDevice.touches) {
	            switch(touchState.phase)
	            {
	                case BrassMonkey.Devices.TouchPhase.BEGAN:
                        OnTouchDown(touchState);
	                    break;
	                case BrassMonkey.Devices.TouchPhase.MOVED:
	                    OnTouchDrag(touchState);
	                    break;
	                case BrassMonkey.Devices.TouchPhase.CANCELLED:
                        break;
	                case BrassMonkey.Devices.TouchPhase.MISSED:
                        OnToucheUp(touchState);
                        break;
	                case BrassMonkey.Devices.TouchPhase.ENDED:
                        OnToucheUp(touchState);
                        break;
	            }
	        }
	    }
    }

    /// <summary>
    /// Handles the device's TouchChanged event, for which channel 2 was made thread-safe, and
    /// dispatches each touch in the set by phase to the down, drag and up handlers.
    /// </summary>
    private void OnTouchChanged(object sender, TouchChangedEventArgs e)
    {
        if (!isConnected())
        {
            return;
        }

	    if (e.TouchSet.Touches.Length > 0) {
	        foreach(TouchState touchState in e.TouchSet.Touches) {
	            switch(touchState.phase)
	            {
	                case BrassMonkey.Devices.TouchPhase.BEGAN:
                        OnTouchDown(touchState);
	                    break;
	                case BrassMonkey.Devices.TouchPhase.MOVED:
	                    OnTouchDrag(touchState);
	                    break;
	                case BrassMonkey.Devices.TouchPhase.CANCELLED:
                        break;
	                case BrassMonkey.Devices.TouchPhase.MISSED:
                        OnToucheUp(touchState);
                        break;
	                case BrassMonkey.Devices.TouchPhase.ENDED:
                        OnToucheUp(touchState);
                        break;
	            }
	        }
	    }
    }

    /// <summary>
    /// Holds the state of one stroke: the instantiated prefab, its LineRenderer, the number of
    /// vertices written so far and the last point recorded.
    /// </summary>
    private class LineTouchInfo
	{
		public Transform lineGameObject;	
		public LineRenderer lineRenderer;
		public int segments;
		public Vector3 lastPosition = Vector3.zero;
	}
	
	#endregion
}
