/*
 * Lets the user drag this button along its SlideBar with the mouse while it is held. The position
 * is clamped between the bar's min and max positions, and optional callbacks run during the drag
 * and on release. OnButtonDown records the starting local position and mouse position. Update then
 * converts the mouse delta from screen pixels into local units, using a ratio it recomputes every
 * frame.
 */
using UnityEngine;

public class SliderButton : Button {
	
	public delegate void SliderButtonAdditions();
	public SliderButtonAdditions sliderButtonHeldAdditions;
	public SliderButtonAdditions sliderButtonUpAdditions;
	
	public SlideBar slider;
	private Vector3 startPosition;
	private Vector3 startClick;
	public bool held;
	public float ratio;
	public bool canInteract = true;

	public override void Update() 
	{
		base.Update();
		if (slider == null) {
			Debug.Log("slider button has no slider...");
		}

		// In VR the ratio is the bar's length in pixels, seen through the eye whose half of the
		// screen held the click, divided by slider.BarWidth.
		if( VRController.VRMode )
		{
			// Point because exclusively used for foreman
			if( startClick.x < Screen.width/2 )
				ratio = Vector3.Distance(GUIController.me.VRLeftEye.WorldToScreenPoint(slider.minPosition), GUIController.me.VRLeftEye.WorldToScreenPoint(slider.maxPosition)) / slider.BarWidth;
			else
				ratio = Vector3.Distance(GUIController.me.VRRightEye.WorldToScreenPoint(slider.minPosition), GUIController.me.VRRightEye.WorldToScreenPoint(slider.maxPosition)) / slider.BarWidth;
		}
		else
		{
			ratio = slider.goVertical
				? Screen.height / screen.ScreenHeight
					: Screen.width / screen.ScreenWidth;
		}
		if (acceptor != null && held && canInteract) {
			//F'ing small issue with subtracting vectors, had to use a rotation on the subtraction
			//direction must be OBJECT SPACE!!!!
			var invRot = new Matrix4x4();
			invRot.SetTRS(Vector3.zero, Quaternion.FromToRotation(Vector3.back, slider.transform.eulerAngles), Vector3.one);

			// Example: with ratio 2, lossyScale.x 1 and the mouse moved 100 pixels right, the
			// result is startPosition plus 50 units along x.
			var newPos = slider.goVertical
					? startPosition - (startClick.y - Input.mousePosition.y) * Vector3.up / (ratio*transform.lossyScale.y)
					: startPosition - (startClick.x - Input.mousePosition.x) * Vector3.right / (ratio*transform.lossyScale.x);

			if(!slider.goVertical)
			{
				if(newPos.x > slider.maxPosition.x)
				{
					newPos.x = slider.maxPosition.x;
				}
				if(newPos.x < slider.minPosition.x)
				{
					newPos.x = slider.minPosition.x;
				}
			}
			else
			{
				if(newPos.y > slider.maxPosition.y)
				{
					newPos.y = slider.maxPosition.y;
				}
				if(newPos.y < slider.minPosition.y)
				{
					newPos.y = slider.minPosition.y;
				}
			}
			transform.localPosition = newPos;
			if( sliderButtonHeldAdditions != null )
				sliderButtonHeldAdditions.Invoke();

			// Release is also detected here from the mouse button, and this is the only place
			// sliderButtonUpAdditions is invoked.
			if (Input.GetMouseButtonUp(0)) {
				held = false;
				if( sliderButtonUpAdditions != null )
					sliderButtonUpAdditions.Invoke();
			}
		}
	}
	
	public override bool OnButtonUp(int buttonNum = 0, bool isTouch = false) 
	{
		if (base.OnButtonUp(buttonNum, isTouch)) 
		{
			held = false;
			return true;
		}
		return false;
	}
	
	public override bool OnButtonDown(int buttonNum = 0, bool isTouch = false) 
	{
		if (base.OnButtonDown(buttonNum, isTouch)) 
		{		
			held = true;
			startPosition = transform.localPosition;
			startClick = Input.mousePosition;
			return true;
		}
		return false;
	}
	
	public override string ToString ()
	{
		return "[SliderButton]";
	}
	
}
