/*
 * The hexagon of lamps on a snake-level apple. The lamps take the colour of the difficulty of the
 * level their knot leads to; they glow dimly while waiting, full when their apple is the next one to
 * take (SetReady), and go dark grey once it is taken (SetCollected).
 */
using UnityEngine;

public class KnotLights : MonoBehaviour
{
	public enum LightColor
	{
		GREEN,
		YELLOW,
		RED,
	}

	public Renderer[] lamps;
	public Color green = new Color(0.2f, 1f, 0.2f);
	public Color yellow = new Color(1f, 0.9f, 0.1f);
	public Color red = new Color(1f, 0.15f, 0.1f);
	public Color collectedColor = new Color(0.25f, 0.25f, 0.25f);
	public float waitingBrightness = 0.4f;

	LightColor lightColor = LightColor.GREEN;
	bool ready;
	bool collected;

	public LightColor KnotLightColor
	{
		set
		{
			lightColor = value;
			Refresh();
		}
	}

	void Awake()
	{
		if (lamps == null || lamps.Length == 0)
			lamps = GetComponentsInChildren<Renderer>();
		Refresh();
	}

	public void SetReady()
	{
		ready = true;
		Refresh();
	}

	public void SetCollected()
	{
		collected = true;
		ready = false;
		Refresh();
	}

	void Refresh()
	{
		if (lamps == null)
			return;
		Color c;
		if (collected)
			c = collectedColor;
		else
		{
			c = lightColor == LightColor.RED ? red : (lightColor == LightColor.YELLOW ? yellow : green);
			if (!ready)
				c = new Color(c.r * waitingBrightness, c.g * waitingBrightness, c.b * waitingBrightness, c.a);
		}
		foreach (Renderer r in lamps)
			if (r)
				r.material.color = c;
	}
}
