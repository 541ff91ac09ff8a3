using UnityEngine;
public class Tilt2D : MonoBehaviour {
	
	public bool offsetRot = false;
	public bool flip = false;
	
	public static float GetRotation()
	{
		Vector3 orientationVector = Vector3.zero, neutralVector;
		
		orientationVector = new Vector3(Input.acceleration.x, Input.acceleration.y);
		
		bool right = orientationVector.x > 0;
		bool up = orientationVector.y > 0;
		
		neutralVector = Vector3.up;
		
		float rot = 0f;
		if(right)										//on the output of this if statement tree
		{												//^--the differing computations
			if(up)										//user will see the interface rotate to an upside-down state (the quadrant-driven adder)
			{											//this will happen like so because the angle from the up
														//vector (neutral vector) to the left-tilted vector is negative
				rot = -Vector3.Angle(neutralVector, orientationVector) - 90f;
			}
			else
			{
				rot = 270f - Vector3.Angle(neutralVector, orientationVector);
				
			}
		}
		else
		{
			if(up)
			{
				rot = Vector3.Angle(neutralVector, orientationVector) - 90f;
			}
			else
				rot = Vector3.Angle(neutralVector, orientationVector) - 90f;
			
		}
		
		return rot;
	}
	
	// Update is called once per frame
	private void Update () {
		transform.rotation = Quaternion.Lerp(	transform.rotation,//SLERP vs. Angle? there's barely a noticeable difference and angleaxis sometimes jerks around in very unhelpful ways
												Quaternion.AngleAxis(GetRotation() + (flip ? 0 : 180), Vector3.forward) *
												(offsetRot ? Quaternion.AngleAxis(-90f, Vector3.right) : Quaternion.identity),
												0.3f);
	}
}
