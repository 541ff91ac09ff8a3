/*
 * Moves an object so its combined bounds sit against a chosen screen edge or the centre, plus
 * offsets, as seen from a camera. Position(Camera) always stores the camera in lastCam so the
 * parameterless Position can repeat the layout, and it moves nothing while doPosition is false.
 * The target is a screen point carried into world space at the object's depth and shifted by half
 * the bounds; VR mode sets a local position instead.
 */
using UnityEngine;

public class Positionable : MonoBehaviour 
{

	public bool doPosition;
	public POSITION_X positionX;
	public POSITION_Y positionY;
	public float offsetX, offsetY;

	public Camera lastCam;

	/// <summary>
	/// Turns positioning on and reuses the last camera, which is null if Position(Camera) was never
	/// called.
	/// </summary>
	public void Position()
	{
		doPosition = true;
		Position(lastCam);
	}

	public void Position(Camera cam)
	{
		this.lastCam = cam;
		if(doPosition)
			{
				float xTargetScreenSpace = 0, yTargetScreenSpace = 0;
				// The sign says which way half the bounds are added: LEFT has x 0 and sign 1, so
				// the object moves half its width inward and its left edge meets the screen edge;
				// CENTER has sign 0 and no shift.
				int xSign = 1, ySign = 1;
				switch(positionX)
				{
				case POSITION_X.LEFT:		xTargetScreenSpace = 0;							xSign = 1; break;
				case POSITION_X.CENTER: 	xTargetScreenSpace = Screen.width / 2;			xSign = 0; break;
				case POSITION_X.RIGHT:		xTargetScreenSpace = Screen.width;				xSign = -1; break;
				}
				
				switch(positionY)
				{
				case POSITION_Y.BOTTOM: 	yTargetScreenSpace = 0;							ySign = 1; break;
				case POSITION_Y.CENTER: 	yTargetScreenSpace = Screen.height / 2;			ySign = 0; break;
				case POSITION_Y.TOP: 		yTargetScreenSpace = Screen.height;				ySign = -1; break;
				}

				// An inactive object is switched on only while its bounds are measured, then
				// switched off again.
				bool activeHackForPositioning = false;
				if(!gameObject.activeSelf)
				{
					activeHackForPositioning = true;
					gameObject.SetActive(true);
				}
				Bounds combinedBounds = Utility.MetaBounds(transform);
				if(activeHackForPositioning)
					gameObject.SetActive(false);

				//this magic turns the target screen space position into a world space position
				Vector3 targetWorldSpace = (cam.ScreenToWorldPoint( new Vector3(xTargetScreenSpace, yTargetScreenSpace, transform.position.z - cam.transform.position.z) )
					+ transform.position - combinedBounds.center
					+ cam.transform.right.normalized * (combinedBounds.extents.x * xSign + offsetX)
					+ cam.transform.up.normalized * (combinedBounds.extents.y * ySign + offsetY) );

				if(VRController.VRMode) {
					if(cam != null)
					{
						targetWorldSpace = new Vector3( ( ( cam.ScreenToWorldPoint( new Vector3(0, 0, 10) ).x - cam.ScreenToWorldPoint( new Vector3(Screen.width, 0, 10))
							.x) / 2 + combinedBounds.extents.x) * xSign + offsetX
							,( ( cam.ScreenToWorldPoint( new Vector3(0, 0, 10) ).y - cam.ScreenToWorldPoint( new Vector3(0, Screen.height, 10))
							.y) / 2 + combinedBounds.extents.y) * ySign + offsetY, transform.localPosition.z);

						transform.localPosition = targetWorldSpace;
					}
				}
				else
				{
					targetWorldSpace.z = transform.position.z;
					transform.position = targetWorldSpace;
				}
			}
	}

}
