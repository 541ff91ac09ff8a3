/*
 * A lamp of the cockpit: On switches its light and shows the bulb in onColor or offColor.
 */
using UnityEngine;

public class IndicatorLight : MonoBehaviour
{
	public Light lamp;
	public Renderer bulb;
	public Color onColor = Color.green;
	public Color offColor = Color.gray;

	public bool On
	{
		set
		{
			if(!lamp)
				lamp = GetComponentInChildren<Light>();
			if(!bulb)
				bulb = renderer;
			if(lamp)
				lamp.enabled = value;
			if(bulb)
				bulb.material.color = value ? onColor : offColor;
		}
	}
}
