/*
 * Draws a line from the object's start point toward the current architect rotation, scaled so the
 * maximum rotation reaches one parent-scale unit.
 */
using UnityEngine;

public class RatchetedEmulatedJoystickDisplay : MonoBehaviour
{
	private LineRenderer line;
	
	private Vector3 transformPos;
	private float scale;
	
	private float max;
	
	public float lineWidth = .1f;
	
	private void Start()
	{
		line = GetComponent<LineRenderer>();
		// Without a LineRenderer the component logs an error and removes itself.
		if(!line)
		{
			Debug.LogError("No line renderer on MouseAsEmulatedJoystickDisplay, destroying self!");
			Destroy(this);
			return;
		}
		
		transformPos = transform.position;
		scale = transform.parent.localScale.x;
		line.SetWidth(scale * lineWidth, scale * lineWidth * .5f);
		line.SetPosition(0, transformPos);
		line.SetPosition(1, transformPos);
		
		max = SnakeJam.me.archiRotationMax;
		
	}
	private void Update()
	{
		if(GameController.GamePaused)
			return;
		
		float newRot = RatchetVector2QuaternionBridge.ConstantRotationX;
		// Angles near 360 wrap to negative values, e.g. with max 30 an angle of 350 becomes -10.
		if(newRot >= 360f - max)
			newRot -= 360f;
		float newPan = RatchetVector2QuaternionBridge.ConstantRotationY;
		if(newPan >= 360f - max)
			newPan -= 360f;
		
		line.SetPosition(1, transformPos + new Vector3(newRot / max, -newPan / max, 0) * scale);
	} 
}
