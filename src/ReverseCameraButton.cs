/*
 * A button that swaps front and back views: a press accepted by the base Button flips the camera
 * direction, swaps the two cameras' draw order and inverts the architect ball's relative control.
 * Awake publishes the instance as the static me.
 */
using UnityEngine;

public class ReverseCameraButton : Button
{
	public static ReverseCameraButton me;
	public Camera mainCamera;
	public Camera reverseCamera;
	public RenderTexture forwardRT;
	public RenderTexture reverseRT;
	public Rect fullScreenRect = new Rect(0, 0, 1, 1);
	public Rect marginRect;
	public Transform border;
	
	public override void Awake()
	{
		me = this;
	}
	
	public override void Start()
	{
		mainCamera.rect = fullScreenRect;
		if(!border)
			border = GetComponentInChildren<MeshRenderer>().transform;
		
		if(screen != null) {
		} else
			Debug.LogWarning("no screen in reversecam");
	}
	
	public override bool OnButtonDown(int buttonNum = 0, bool isTouch = false)
	{
		if(base.OnButtonDown(buttonNum, isTouch))
		{
			ReverseCameras();
			return true;
		}
		return false;
	}

	public void ReverseCameras()
	{
		ArchitectGameplay.activeCameraDirection = (ArchitectGameplay.activeCameraDirection == CAMERA_DIRECTION.FRONT ? CAMERA_DIRECTION.BACK : CAMERA_DIRECTION.FRONT);
		
		// When the two depths have opposite signs, negating both swaps which camera draws last.
		mainCamera.depth *= -1;
		reverseCamera.depth *= -1f;
		
		if(GameController.MyPlayer!= null && GameController.MyPlayer.archiBall) {
			ArchitectBall bal = GameController.MyPlayer.archiBall;
			bal.invertRelative = !bal.invertRelative;
		}
	}
}
