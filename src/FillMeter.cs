/*
 * A fill bar of the cockpit: the fill object is stretched along its local X to
 * currentValue / maxValue of its full length, its left end kept in place.
 */
using UnityEngine;

public class FillMeter : MonoBehaviour
{
	public Transform fill;
	// One boost level's worth of juice (VRCockpitGUI.boostJuiceMeterMaxValue).
	public float maxValue = 50;
	private Vector3 fullScale;
	private Vector3 fullPosition;
	private bool measured = false;

	public float currentValue
	{
		set
		{
			if(!fill)
				fill = transform.childCount > 0 ? transform.GetChild(0) : transform;
			if(!measured)
			{
				fullScale = fill.localScale;
				fullPosition = fill.localPosition;
				measured = true;
			}
			float percent = maxValue > 0 ? Mathf.Clamp01(value / maxValue) : 0;
			fill.localScale = new Vector3(fullScale.x * percent, fullScale.y, fullScale.z);
			fill.localPosition = fullPosition - Vector3.right * fullScale.x * (1 - percent) / 2;
		}
	}
}
