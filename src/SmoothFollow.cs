/*
 * Trails a target with the camera after each frame's movement: the view direction eases toward the
 * target's heading, and the camera is placed behind the target at a set distance and height. It is
 * then raised above any ground under that spot, glides there, and always faces the target.
 */
using UnityEngine;

public class SmoothFollow : MonoBehaviour {
  public Transform target;
  public float distance = 10.0f;
  public float height = 5.0f;
  public float heightDamping = 2.0f;
  public float rotationDamping = 3.0f;
  public float Damping = 3;
  Vector3 desiredPosition;
  Vector3 lastRot = Vector3.zero;
  public virtual void Start() 
	{
    if (!target)
       return;
    // Seeds the eased direction with the camera-to-target direction, so the first frame starts
    // from the current view.
    lastRot = (target.position - transform.position).normalized;
  }

  public virtual void LateUpdate() 
	{

    // Early out if we don't have a target
    if (!target)
       return; 

    Vector3 dir;
		
		// The target needs a Rigidbody here. Below a speed of about 0.32, the heading falls back
		// to world +Z.
		if (target.rigidbody.velocity.sqrMagnitude > 0.1f)
			dir = target.rigidbody.velocity.normalized;
		else
			dir = new Vector3(0, 0, 1);

    // Damp the height
    float heightVerticalPosition = target.position.y + height;
		
		Vector3 rot = lastRot;
    
    // With rotationDamping at 3 and 60 frames per second, each frame moves the direction about 5%
    // toward the heading.
    rot = Vector3.Lerp(rot, dir, rotationDamping * Time.deltaTime).normalized;

    lastRot = rot;

    float heightVertical = transform.position.y;
    
    heightVertical = Mathf.Lerp(heightVertical, heightVerticalPosition, 1);

    Vector3 camPos = target.position;
    
    camPos -= rot * distance;
    
    camPos.y = heightVertical;

    RaycastHit hit = new RaycastHit();
    // Casts straight down through the planned spot from y 1000 to y -1000 to find the first
    // surface hit from above.
    if (Physics.Linecast(new Vector3(camPos.x, 1000, camPos.z), new Vector3(camPos.x, -1000, camPos.z), out hit))
    {
      // With height 5 and a planned y of 7, a hit at y 6 lies above 4.5, so the camera rises to
      // 8.5.
      if (!(hit.point.y <= camPos.y - height * 0.5f))
      {
        camPos.y = hit.point.y + height * 0.5f;
      }
    }

    // With Damping at 3 and 60 frames per second, the camera covers 5% of the remaining gap each
    // frame.
    transform.position = Vector3.Lerp(transform.position,
                                      camPos,
                                      Time.deltaTime * Damping);
    
    // Always look at the target
    transform.LookAt(target);
  }
}
