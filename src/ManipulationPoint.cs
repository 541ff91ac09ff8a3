/*
 * Lets a control-point object be dragged with the left mouse button or deleted with the right one.
 * Setting Held from false to true records the start mouse and local positions, then passes DoHold
 * and GetHeld, and OnUnHeld if set, to a CurveUtility helper along with this component. Setting it
 * from true to false raises exitHeld, which GetHeld reports once as false. DoHold shifts the point
 * in the camera's up/right plane by the mouse offset.
 */
using UnityEngine;
using CurveUtilityDuplicates;

public class ManipulationPoint : MonoBehaviour {
	
	public CurveObject curve;
	private bool exitHeld = false;
	private bool held = false;
	public bool Held{
		get{return held;}
		set{
			if(held != value){
				// Only a change from not held to held starts a new hold, so a repeated true does
				// not register DoHold twice.
				if(!held){
					SetHeld();
				}else{
					exitHeld = true;
				}
			}
			held = value;
		}
	}
	
	Vector3 clickStartPosition;
	Vector3 clickCurrentPosition;
	Vector3 startPosition;
	Vector3 currentPosition;
	
	private bool GetHeld(){
		// After Destroy, Unity's overloaded equality makes this compare equal to null, so a
		// deleted point reports not held.
		if(this == null){
			return false;
		}
		if(exitHeld){
			exitHeld = false;
			return false;
		}
		// When the left button is released, the hold ends and Held is cleared, and that false is
		// returned.
		if(Input.GetMouseButton(0)){
		}else{
			// if the mouse is up, set this and return false
			return Held = false;
		}
		return true;
	}
	
	EmptyVoid OnUnHeld;
	
	private void SetHeld(){
		clickStartPosition = Input.mousePosition;
		startPosition = transform.localPosition;
		if(OnUnHeld != null){
			CurveUtility.DoFuncUntilBangFuncThenFunc(DoHold, GetHeld, OnUnHeld, this);
		}else{
			CurveUtility.DoFuncUntilBangFunc(DoHold, GetHeld, this);
		}
	}
	
	/// <summary>
	/// The offset is one world unit per pixel: a mouse move of 10 px to the right moves the point
	/// 10 units along the camera's right axis from its start.
	/// </summary>
	private void DoHold(){
		// Get mouse position
		transform.localPosition = startPosition - (clickStartPosition.y - Input.mousePosition.y)*Camera.main.transform.up - (clickStartPosition.x - Input.mousePosition.x) * Camera.main.transform.right;
	}
	
	void OnMouseOver(){
		// If we're right clicking, delete ourselves instead of dragging
		if(Input.GetMouseButtonDown(1)){
			if(!curve){
				curve = transform.parent.gameObject.GetComponent<CurveObject>();
			}if(curve != null){
				// The point is taken out of the curve's list before it is destroyed, so the curve
				// does not keep a reference to the deleted object.
				curve.curveControlPoints.Remove(this.gameObject);
			}
			Destroy(this.gameObject);
		}else if(Input.GetMouseButtonDown(0)){
			Held = true;
		}
	}
	void OnMouseUp(){
		Held = false;
	}
}
