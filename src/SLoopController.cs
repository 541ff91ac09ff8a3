/*
 * Rides an SLoop vertex chain (a paver's coreSpline) by Rigidbody velocity. groundNode is the
 * vertex at or behind the object on the chain, currentSpline the loop it belongs to; while
 * attached the controller is in currentSpline.followers. A positive horizSpeed moves toward the
 * chain's end (the paver: runners chase the architect, AverageRunnerDist falls), a negative one
 * toward its begin (the oldest track). Running off the begin calls LeaveSplineFront; reaching the
 * end calls LeaveSplineBack once and the object waits there (a runner at the architect) while the chain grows.
 * It moves a Rigidbody, added if the object has none (a bullet handed on removes both).
 */
using UnityEngine;

public class SLoopController : MonoBehaviour {

	public SVertex groundNode;
	public SLoop currentSpline;
	[SerializeField]
	private float _horizSpeed;
	private SLoop followedSpline;
	private bool waitingAtEnd;

	public float horizSpeed {
		get { return _horizSpeed; }
		set { _horizSpeed = value; }
	}

	protected virtual void Awake(){
		if(rigidbody == null)
			gameObject.AddComponent<Rigidbody>();
		rigidbody.useGravity = false;
	}

	/// <summary>
	/// Lets go of the spline (its loop is going away); the object keeps its last velocity.
	/// </summary>
	public void detach(){
		if(followedSpline != null)
			followedSpline.followers.Remove(this);
		followedSpline = null;
		groundNode = null;
		currentSpline = null;
	}

	public virtual void LeaveSplineFront(){
	}

	public virtual void LeaveSplineBack(){
	}

	protected virtual void FixedUpdate(){
		if(groundNode == null)
			return;
		if(currentSpline == null)
			currentSpline = groundNode.loop;
		if(followedSpline != currentSpline){
			if(followedSpline != null)
				followedSpline.followers.Remove(this);
			followedSpline = currentSpline;
			if(followedSpline != null && !followedSpline.followers.Contains(this))
				followedSpline.followers.Add(this);
		}

		Vector3 pos = transform.position;
		// Move groundNode to the vertex at or behind the object (never onto a new end that has no length yet).
		while(groundNode.next != null && Vector3.Dot(pos - groundNode.next.position, groundNode.next.position - groundNode.position) > 0f)
			groundNode = groundNode.next;
		while(groundNode.previous != null && Vector3.Dot(pos - groundNode.position, groundNode.position - groundNode.previous.position) < 0f)
			groundNode = groundNode.previous;

		SVertex from = groundNode;
		SVertex to = groundNode.next;
		// Past groundNode toward a new end of no length yet: groundNode is the end.
		bool atEnd = to == null || to.next == null && to.position == groundNode.position && groundNode.previous != null
			&& Vector3.Dot(pos - groundNode.position, groundNode.position - groundNode.previous.position) > 0f;
		if(atEnd){
			if(groundNode.previous == null){
				rigidbody.velocity = Vector3.zero;
				return;
			}
			from = groundNode.previous;
			to = groundNode;
		}
		Vector3 segment = to.position - from.position;
		Vector3 dir = segment.sqrMagnitude > 0f ? segment.normalized : Vector3.forward;
		float along = Vector3.Dot(pos - from.position, dir);

		if(horizSpeed > 0f && atEnd && along >= segment.magnitude){
			if(!waitingAtEnd)
				LeaveSplineBack();
			waitingAtEnd = true;
			rigidbody.velocity = (to.position - pos) / Time.fixedDeltaTime; // waits at the end for the track to grow
			return;
		}
		if(horizSpeed < 0f && groundNode.previous == null && along <= 0f){
			detach();
			LeaveSplineFront();
			return;
		}

		waitingAtEnd = false;
		// Along the chain at horizSpeed, pulled back onto the chain sideways.
		Vector3 onChain = from.position + dir * along;
		rigidbody.velocity = dir * horizSpeed + (onChain - pos) / Time.fixedDeltaTime;
	}
}
