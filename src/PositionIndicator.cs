using UnityEngine;

[ExecuteInEditMode]
public class PositionIndicator : MonoBehaviour {

	public Renderer  target;
	public Camera	 cam;
	public float	 margin = 10;
	public float	 zRange = 50;
	public float	 minZ = 1;
	public float	 radius;
	public Material  inFront;
	public Material  behind;
	public Renderer[] renderers;
	
	private	bool visible;

	// Use this for initialization
	void Start () {
		renderers = GetComponentsInChildren<Renderer>();
	}
	
	void Update () {
		
		if (target)
		{
			// Are we just transitionig from onscren to offscreen or vice versa?
			if(target.isVisible && visible)
			{
				visible = false;
				
				foreach(Renderer r in renderers)
				{
					r.enabled = false;
				}
			}
			
			if (!target.isVisible)
			{
			    if(!visible)
				{
					foreach(Renderer r in renderers)
					{
						r.enabled = true;
					}
				}
				
				if (!cam)
				{
					cam = GameObject.Find("Pointer cam").camera;
				}
				visible = true;
				// Compute the distance each axis must move from the crosshair to be just on screen
    			float hspace = Screen.width * 0.5f - margin;
   				float vspace = Screen.height * 0.5f - margin;
				
				// Compute the hypotenuse beteen the above sides to get the radius of the
				// circle that just touches all sides
				radius = Mathf.Sqrt( vspace * vspace + hspace * hspace );
				   
				   
				// Get the enemies vector relative to the camera - this will be in camera space (say).
				Vector3 vecToTarget = (target.transform.position  - cam.transform.position).normalized;
				
				// Project the vector onto the screen (z extent gets lost)
				// Dot product defines a vector's projection of another
				Vector3 screenVec = Vector3.zero;
				screenVec.x = Vector3.Dot(vecToTarget, cam.transform.right);
			    screenVec.y = Vector3.Dot(vecToTarget, cam.transform.up);
			    
				// Now just normalise it and you;ve got a vector from screenspace (1,1) to enemy position  
				screenVec = screenVec.normalized * radius;
				
				// Constrin the screen vec to be withing the dimensions
				screenVec.x = Mathf.Clamp(screenVec.x, -hspace, hspace);
				screenVec.y = Mathf.Clamp(screenVec.y, -vspace, vspace);
				
				// Set the  z extent based on the dotpoduct with the forward vector
				screenVec.z = Vector3.Dot(vecToTarget, cam.transform.forward) * zRange;
				
				if(screenVec.z < 0) {
					screenVec.z = -screenVec.z;
				}
				
				if(screenVec.z < minZ) { screenVec.z = minZ; }
				
				transform.position =  cam.ScreenToWorldPoint(screenVec + new Vector3(Screen.width*0.5f, Screen.height*0.5f));

				transform.rotation = Quaternion.LookRotation(vecToTarget);

    			Debug.DrawLine(cam.transform.position, cam.transform.position + target.transform.position - cam.transform.position);
			}
		}
	}
}
