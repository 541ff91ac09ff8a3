/*
 * Draws the eye to an object (the off-screen pointer) by flashing the colour of its renderers a
 * few times, then leaving them as they were.
 */
using UnityEngine;
using System.Collections;

public class Blink : MonoBehaviour
{
	public int blinkCount = 4;
	public float blinkTime = 0.15f;
	public Color blinkColor = Color.white;

	public IEnumerator DoBlink()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		Color[] original = new Color[renderers.Length];
		for (int i = 0; i < renderers.Length; i++)
			original[i] = renderers[i].material.color;

		for (int n = 0; n < blinkCount; n++)
		{
			SetColors(renderers, null, blinkColor);
			yield return new WaitForSeconds(blinkTime);
			SetColors(renderers, original, blinkColor);
			yield return new WaitForSeconds(blinkTime);
		}
	}

	void SetColors(Renderer[] renderers, Color[] colors, Color color)
	{
		for (int i = 0; i < renderers.Length; i++)
			if (renderers[i])
				renderers[i].material.color = colors != null ? colors[i] : color;
	}
}
