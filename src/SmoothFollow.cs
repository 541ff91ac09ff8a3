/*
 * Trails a target with the camera after each frame's movement: the view direction eases toward the
 * target's heading, and the camera is placed behind the target at a set distance and height. It is
 * then raised above any ground under that spot, glides there, and always faces the target.
 */
using UnityEngine;

public class SmoothFollow : MonoBehaviour {
  public UnityEngine.Transform target;
  public float distance = 10.0f;
  public float height = 5.0f;
  public float heightDamping = 2.0f;
  public float rotationDamping = 3.0f;
  public float Damping = 3;
  UnityEngine.Vector3 desiredPosition;
  UnityEngine.Vector3 lastRot = UnityEngine.Vector3.zero;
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

    UnityEngine.Vector3 dir;
		
		// The target needs a Rigidbody here. Below a speed of about 0.32, the heading falls back
		// to world +Z.
		if (target.rigidbody.velocity.sqrMagnitude > 0.1f)
			dir = target.rigidbody.velocity.normalized;
		else
			dir = new UnityEngine.Vector3(0, 0, 1);

    // Damp the height
    float heightVerticalPosition = target.position.y + height;
		
		UnityEngine.Vector3 rot = lastRot;
    
    // With rotationDamping at 3 and 60 frames per second, each frame moves the direction about 5%
    // toward the heading.
    rot = UnityEngine.Vector3.Lerp(rot, dir, rotationDamping * UnityEngine.Time.deltaTime).normalized;

    lastRot = rot;

    float heightVertical = transform.position.y;
    
    heightVertical = UnityEngine.Mathf.Lerp(heightVertical, heightVerticalPosition, 1);

    UnityEngine.Vector3 camPos = target.position;
    
    camPos -= rot * distance;
    
    camPos.y = heightVertical;

    UnityEngine.RaycastHit hit = new UnityEngine.RaycastHit();
    // Casts straight down through the planned spot from y 1000 to y -1000 to find the first
    // surface hit from above.
    if (UnityEngine.Physics.Linecast(new UnityEngine.Vector3(camPos.x, 1000, camPos.z), new UnityEngine.Vector3(camPos.x, -1000, camPos.z), out hit))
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
    transform.position = UnityEngine.Vector3.Lerp(transform.position,
                                                  camPos,
                                                  UnityEngine.Time.deltaTime * Damping);
    
    // Always look at the target
    transform.LookAt(target);
  }
}
