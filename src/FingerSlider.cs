/*
 * Drags this object with the first touch along the axes kept by direction. Its height is clamped
 * between top and bottom, and the normalized height is exposed as SliderValue.
 */
using UnityEngine;

public class FingerSlider : MonoBehaviour {

	public GUIScreen screen;
	private bool hasItem = false;
	private RaycastHit hit;
	
	public Transform top;
	public Transform bottom;
	public Vector3 direction;
	
	private float sliderValue = 0.5f;
		public float SliderValue { get { return sliderValue; } }
		
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{	
		//Run through the touch, pull, & lift process
		if (Input.touchCount > 0) 
		{
			
			Touch t = Input.GetTouch(0);
			
			if (t.phase == TouchPhase.Began) 
			{
				Ray ray = screen.cam.ScreenPointToRay(t.position);
				
				if (Physics.Raycast (ray, out hit, 50f, screen.LayerMask))
				{
					// The object is grabbed only when it was hit and a single finger is down. The
					// grab lasts until all touches end.
					if (Input.touchCount == 1 && hit.collider.gameObject == gameObject) 
					{
						hasItem = true;
					}
				}				
			}			
			else if (hasItem)
			{
				Vector3 pos = screen.cam.ScreenToWorldPoint(new Vector3(t.position.x, t.position.y, 10));
				pos = new Vector3(pos.x * direction.x, pos.y * direction.y, pos.z * direction.z);
				
				if (top) {
					if (pos.y > top.position.y) {
						pos = new Vector3(pos.x, top.position.y, pos.z);
					}
				}
				if (bottom) {
					if (pos.y < bottom.position.y) {
						pos = new Vector3(pos.x, bottom.position.y, pos.z);
					}
				}
				
				if (top && bottom) {
					// Example: with bottom at y 0, top at y 4 and a clamped touch at y 1, the
					// value is 0.25.
					sliderValue = (pos.y - bottom.position.y)/(top.position.y - bottom.position.y);
				}
				
				transform.position = new Vector3(pos.x, pos.y, transform.position.z);
			}
		}
		else 
		{
			hasItem = false;
		}
	}
}
