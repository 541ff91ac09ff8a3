/*
 * Turns a mouse press on this object's collider into either a drag of a ManipulationPoint that the
 * ray also passed through, or a new control point inserted on the curve at the pressed spot. Awake
 * finds the CurveObject and makes sure a MeshCollider exists. OnMouseDown casts one ray through
 * every collider it meets, keeps the point where it met the curve, and flags any ManipulationPoint
 * hit. If none was hit and creation is on, it inserts a point at the recorded spot and marks it
 * held so it follows the mouse.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CurveClicker : MonoBehaviour {
	
	public CurveObject curve;
	
	public MeshCollider curveCollider;
	
	public bool createManipulationPointOnClick = true;
	
	RaycastHit[] mouseHits = new RaycastHit[0];
	Vector3 clickPosition;
	Ray mouseRay;
	
	bool hitManipPoint = false;
	
	void Awake(){
		if(curve == null){
			curve = gameObject.GetComponent<CurveObject>();
		}
		if(curve && curveCollider == null){
			curve.createCollider = true;
			curveCollider = gameObject.GetComponent<MeshCollider>();
			if(curveCollider == null){
				curveCollider = gameObject.AddComponent<MeshCollider>();
			}
		}
	}
	
	// Down
	void OnMouseDown () {
		hitManipPoint = false;
		mouseRay = Camera.main.ScreenPointToRay (Input.mousePosition);
		// The ray length is the distance to the collider's bounds centre plus the half-diagonal of
		// the bounds, so it reaches the far side of the box: with the centre 10 units away and
		// extents (3,4,0), the length is 10 + 5 = 15.
		mouseHits = Physics.RaycastAll(	mouseRay, (curveCollider.bounds.center - mouseRay.origin).magnitude + curveCollider.bounds.extents.magnitude );
		// With a single hit, that hit is taken as the curve itself. With several, each is sorted
		// into a curve hit or a possible ManipulationPoint, whatever their order.
		if(mouseHits.Length > 1){
			for(int i = 0; i < mouseHits.Length; i++){
				// The hit the curve
				if(mouseHits[i].collider == curveCollider){
					clickPosition = mouseHits[i].point;
				}else{
					// or it hit something else
					ManipulationPoint iAmAClickee = mouseHits[i].collider.gameObject.GetComponent<ManipulationPoint>();
					if(iAmAClickee){
						// Setting Held starts that point's own drag, and hitManipPoint stops a new
						// point from being inserted on the same press.
						iAmAClickee.Held = true;
						hitManipPoint = true;
					}
				}
			}
		}else{
			clickPosition = mouseHits[0].point;
		}
		
		if(!hitManipPoint && createManipulationPointOnClick)
		{
			GameObject newControlPoint = curve.InsertControlPoint(curve.GetInsertIndexOnCurve(clickPosition));
		    newControlPoint.transform.localPosition = new Vector3(clickPosition.x,
		    													  clickPosition.y,
		    													  clickPosition.z);
		    // Marking the new point held at once lets this same press go on to drag it.
		    ManipulationPoint ccPointman = newControlPoint.AddComponent<ManipulationPoint>();
			ccPointman.Held = true;
		}
	}
}
