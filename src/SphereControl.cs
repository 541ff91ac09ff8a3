using UnityEngine;
using BrassMonkey;
using BrassMonkey.IO;
using BrassMonkey.Devices;

public class SphereControl : MonoBehaviour {

	public Camera chaseCam;
	protected bool isAccel = false;
	public bool isGrounded = false;
	public TouchDevice device;
	protected GUIStyle textStyle;
	public float SphereSpeed = 20;
	public float DecelDamp = 0.9f;
	protected PalmDevice pd;
	
	protected void Start()
	{
		textStyle = new GUIStyle();
		textStyle.alignment = TextAnchor.MiddleCenter;
		textStyle.normal.textColor = Color.white;
		textStyle.wordWrap = true;
	}
	
	protected void OnGUI()
	{
		GUI.depth = 100;
		if(device == null)
		{
			GUI.Box(chaseCam.pixelRect, string.Empty);
			GUI.Box(chaseCam.pixelRect, gameObject.name+" Waiting for device ", textStyle);
		}
		else
		{
			GUI.Box(chaseCam.pixelRect, device.acceleration.x+" "+device.acceleration.y+" "+device.acceleration.z, "label");
		}
		
		//Okay - this code is kinda pointless, but it does show how to do screen position stuff
		//so you could use it for reference.  One logic issue - so what if there are more than two cameras?
		foreach(Camera current in Camera.allCameras)
		{
			if(current != chaseCam)
			{
				Vector3 wp = current.WorldToScreenPoint(transform.position+new Vector3(0,1.5f,0));
				if(wp.z > 0)
				{
					GUI.BeginGroup(current.pixelRect);
					Rect pr = current.pixelRect;
					pr.x-=40;
					pr.width+=80;
					if(pr.Contains(wp))
					{
						float height = 20+(Mathf.Clamp01(600 - wp.z)/600)*30;
						string text = device != null ? device.GetDeviceName() : "Waiting for Device";
						GUI.Label(new Rect(wp.x-40 - current.pixelRect.x, // x
											current.pixelRect.height - wp.y - 30 - height, 80, 60), // width/height
											text, textStyle);
					}
					GUI.EndGroup();
				}
			}
		}
	}
	
	protected void FixedUpdate ()
	{
		if(device != null && isAccel && isGrounded)
		{
			//Move relative to the camera!
			Vector3 dir = transform.position-chaseCam.transform.position;
			dir.y = 0;
			
			float angle = -(device.acceleration.y * 140);
			Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.up);
			dir = (rotation * (dir)).normalized * SphereSpeed;
			rigidbody.AddForce(dir, ForceMode.VelocityChange);
		}
		else if(isGrounded)
		{
			Vector3 v = rigidbody.velocity;
			v *=DecelDamp;
			v.y = 0;
			rigidbody.AddForce(-v, ForceMode.VelocityChange);
		}
	}

    /// <summary>
    /// For demo purposes, register a very low vibrate when you hit the ground and a harder vibrate
    /// if you are in the air.  This uses the build in Brass Monkey vibration system.
    /// </summary>
    /// <param name='collisionInfo'>
    /// Collision info.
    /// </param>
    protected void OnCollisionEnter(Collision collisionInfo)
	{
		int length = 9;
		if(collisionInfo.gameObject.name == "Terrain")
		{
			length = isGrounded ? 20 : 14;
			isGrounded = true;
		}
		
		if(collisionInfo.relativeVelocity.magnitude > length && device != null)
		{
			BMConnection.getInstance().Vibrate(device);
		}
	}
		
    /// <summary>
    /// Watch for when we have left the ground.  If we fell off without jumping, well, it
    /// uses the same function, just hey, you didn't jump :D
    /// </summary>
    /// <param name='collisionInfo'>
    /// Collision info.
    /// </param>
    protected void OnCollisionExit(Collision collisionInfo)
	{
		if(collisionInfo.gameObject.name == "Terrain"){
			isGrounded = false;
		}
	}
	
    /// <summary>
    /// Implementation of the callback for a jump button.  We jump up assuming the state from the
    /// Brass Monkey Controller tells us that the button is pressed.
    /// </summary>
    /// <param name='buttonState'>
    /// The string that defines if the user is holding button down or not, indicated by the BMButtonStates constants
    /// </param>
    public void onJump(string buttonState)
	{
		//Check if we can jump - we cannot jump during a jump!
		if(buttonState == BMButtonStates.DOWN_STATE && isGrounded)
		{
			isGrounded = false;
			//Set our velocity to the velocity of the upward jump
			rigidbody.velocity += new Vector3(0, 8, 0);
		}
	}
    
    /// <summary>
    /// Accel Callback - setting a variable that we use in the gravity calculations
    /// to help us dynamically determine which direction the spheres will move.  Brass Monkey
    /// does not check for you, because you may not care.
    /// </summary>
    /// <param name="buttonState"></param>
	public void onAccel(string buttonState)
	{
		if(buttonState == BMButtonStates.DOWN_STATE)
		{
			isAccel = true;
		}
		else if(buttonState == BMButtonStates.UP_STATE)
		{
			isAccel = false;
		}
	}
}
