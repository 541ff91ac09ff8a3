/*
 * Slider built on GUIBar: a SliderButton child moves between the bar's min and max positions. The
 * bar converts that local position to a 0-1 fraction, and from there to a value between minValue
 * and maxValue.
 */
using UnityEngine;

public class SlideBar : GUIBar
{
	public SliderButton sliderButton;
	
	
	public SlideBar() {}
	
	public GameObject sliderGO = null;
	

	
	public float minValue = 0;
	public float maxValue = 1;
	
	
	/// <summary>
	/// Finds or adds the SliderButton on sliderGO only when none is assigned. It then links the
	/// button back to this bar, parents it here and gives it the screen as its acceptor; a preset
	/// sliderButton is used as is.
	/// </summary>
	public virtual void Awake() {
		
		if(sliderGO != null)
			if(sliderButton == null)
				{
					sliderButton = sliderGO.GetComponent<SliderButton>();
				if(sliderButton == null)
				sliderButton = sliderGO.AddComponent<SliderButton>();	
				sliderButton.slider = this;
				sliderButton.transform.parent = transform;
				if(screen != null)
					sliderButton.acceptor = screen;
	
				}
	}
	
	public override void Start () {
		
		base.Start ();
	}
	
	public float GetSliderPercent() {
		if( BarWidth == 0 )
		{
			Debug.LogWarning("BarWidth is 0...",this);
			return 0;
		}
		if( (!goVertical && minPosition.x == sliderButton.transform.localPosition.x)
		  ||(goVertical && minPosition.y == sliderButton.transform.localPosition.y))
			return 0;
	
		// Distance of the knob from minPosition divided by the bar width. Example: width 10 and
		// knob x = 2 give (2 - -5)/10 = 0.7.
		return goVertical ? -(minPosition.y - sliderButton.transform.localPosition.y) / BarWidth : -(minPosition.x - sliderButton.transform.localPosition.x) / BarWidth;
		
	}
	
	public float GetAbstractValue() {
		return Mathf.Lerp(minValue,maxValue, GetSliderPercent());
	}
	
	public void SetSliderPercent(float percent) {
		if(!float.IsNaN(percent))
			sliderButton.transform.localPosition = Vector3.Lerp(minPosition,maxPosition, Mathf.Abs((goVertical? 1 : 0) - percent));
	}
	
	public void SetSliderAbstractValue(float abstractV) {
		float p = (abstractV - minValue) / (maxValue - minValue);
		
		SetSliderPercent(p);
	}
	
	public Vector3 GetBarPositionFromValue(float v) {
		if(minPosition == maxPosition) 
		{
			return Vector3.zero;
		}
		
		// Uses absolute differences, so a value below minValue lands as far from the start as one
		// the same distance above it. Example: with min 0 and max 10, v = 5 gives 0.5.
		float percent = Mathf.Abs(v - minValue) / Mathf.Abs(maxValue - minValue);
		
		return Vector3.Lerp(minPosition, maxPosition, percent);
	}
}
