/*
 * A number shown on a 3D instrument of the cockpit: setting DisplayNumber writes it, in format,
 * to the TextMesh (own or first child's).
 */
using UnityEngine;

public class NumeralDisplay : MonoBehaviour
{
	public TextMesh textMesh;
	public string format = "0";
	private float displayNumber;

	public float DisplayNumber
	{
		get { return displayNumber; }
		set
		{
			displayNumber = value;
			if(!textMesh)
				textMesh = GetComponentInChildren<TextMesh>();
			if(textMesh)
				textMesh.text = value.ToString(format);
		}
	}
}
