/*
 * A list row that previews a knot curve: hovering fades it in, leaving fades it out unless the row
 * is clicked, and a click toggles a pinned state shown by clickedDot.
 */
using UnityEngine;

public class SnakeLevelDisplayRow : MonoBehaviour
{
	[System.NonSerialized]
	public CurveObject knotCurve;
	bool curveOn = false;
	[System.NonSerialized]
	public bool clicked = false;
	public GameObject clickedDot;
	
	public GameObject check;
	
	public MeshRenderer bulletpointRenderer;
	
	void OnMouseEnter()
	{
		SnakeJam.FadeCurveIn(knotCurve, false);
		curveOn = true;
	}
	void OnMouseExit()
	{
		if(!clicked)
		{
			SnakeJam.FadeCurveOut(knotCurve, false);
			curveOn = false;
		}
	}
	
	void OnMouseDown()
	{
		clicked = !clicked;
		clickedDot.SetActive(clicked);
		if(clicked)
		{
			SnakeJam.FadeCurveIn(knotCurve, false);
			curveOn = true;
		}
		else
		{
			SnakeJam.FadeCurveOut(knotCurve, false);
		}
	}
	
	/// <summary>
	/// Fades the curve out when the row is disabled while it is shown.
	/// </summary>
	private void OnDisable()
	{
		if(curveOn)
		{
			SnakeJam.FadeCurveOut(knotCurve, false);
		}
	}
}
