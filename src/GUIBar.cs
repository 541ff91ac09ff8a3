/*
 * Lays out a bar along its BoxCollider's width, horizontally or vertically, with optional end caps
 * and a row of quad sections created in Setup. Positions are local and centered, running from
 * minus half the collider width to plus half. SetDisplay shows a leading run of sections to
 * represent a percentage, while ScaleDisplay stretches the first section to span that fraction of
 * the bar.
 */
using System.Collections;
using UnityEngine;

public class GUIBar : MonoBehaviour
{
	public GUIScreen screen = null;

	BoxCollider boxCollider = null;

	public Material fillSectionMaterial = null;

	public float numberOfSections = 1;

	/// <summary>
	/// Holds the GameObjects created by Setup; every call to Setup rebuilds it.
	/// </summary>
	public ArrayList fillSections = new ArrayList();

	GameObject barGO = null;

	public GameObject minCap = null;

	public GameObject maxCap = null;

	/// <summary>
	/// Index of the highest section currently shown. Setup leaves all sections shown, so it ends at
	/// Count - 1.
	/// </summary>
	int lastDisplay = 0;

	public BoxCollider myBoxCollider 
	{
		get 
		{
			if(boxCollider != null)
				return boxCollider;

			else
				return boxCollider = GetComponent<BoxCollider>();
		}
	}

	//returns the location of the start of the bar
	public Vector3 minPosition 
	{
		get 
		{
			if(goVertical)
				return -Vector3.up * (myBoxCollider.size.y/2);
			return -Vector3.right * (myBoxCollider.size.x/2);

		}
	}

	//returns the location of the end of the bar
	public Vector3 maxPosition
	{
		get 
		{
			if(goVertical)
				return Vector3.up * (myBoxCollider.size.y/2);
			return Vector3.right * (myBoxCollider.size.x/2);

		}
	}

	public float BarWidth
	{
		get 
		{
			if(goVertical)
				return myBoxCollider.size.y;
			return myBoxCollider.size.x;
		}
	}

	public float barZ {
		get {
			return -(myBoxCollider.size.z/2);
		}
	}

	public bool goVertical;

	bool setup = false;

	// Use this for initialization
	public virtual void Start ()
	{
		if(!setup)
			this.Setup();

	}

	public virtual void Setup() {

		// barGO stays null only when there are no caps and numberOfSections is zero or less, and
		// in that case no later branch uses it.
		if (minCap != null || maxCap != null || numberOfSections > 0)
			barGO = this.gameObject;
		
		if(minCap != null) {
			minCap.transform.parent = barGO.transform;
			minCap.transform.localPosition = minPosition;	
		}
		if(maxCap != null) {
			maxCap.transform.parent = barGO.transform;
			maxCap.transform.localPosition = maxPosition;
		}
		

		
		// Rerunning Setup destroys the previous sections first, so repeated calls do not stack
		// duplicate quads.
		if(fillSections.Count > 0) {
			ArrayList old = new ArrayList(fillSections);
			
			foreach(GameObject oldGO in old) {
				Destroy (oldGO);
			}
			
			fillSections.Clear();
		}

		if(numberOfSections > 0)
		{
			// Example: width 10 with 4 sections gives a length of 2.5; section 0 centers at
			// Lerp(-5,5,0.25) - 1.25 = -3.75, and section 3 at 5 - 1.25 = 3.75. Because the count
			// is a float, a value such as 2.5 still creates 3 quads.
			float sectionLength = BarWidth / numberOfSections;
			
			for (int i = 0; i < numberOfSections; i ++)
			{
				Vector3 fromcenter = GetPositionFromPercent(((float)i + 1)/numberOfSections) - (goVertical ? Vector3.up : Vector3.right) * (sectionLength / 2);
				
				GameObject g = GameObject.CreatePrimitive(PrimitiveType.Quad);
				if(fillSectionMaterial != null)
					g.renderer.material = fillSectionMaterial;
				g.transform.parent = barGO.transform;
				g.transform.localPosition = fromcenter;
				g.transform.localEulerAngles = Vector3.zero;
				// Along the bar each quad is one section long, across it the quad is barThickness,
				// and the z scale stays 1.
				g.transform.localScale = new Vector3(goVertical ? barThickness : BarWidth / numberOfSections, goVertical ? BarWidth / numberOfSections : barThickness,1);
				
				g.name = "section";

				// Quads take the screen's layer; without a screen they keep the layer a new
				// primitive starts with.
				if(screen != null)
					g.layer = screen.layerNum;

				fillSections.Add(g);

				lastDisplay = fillSections.Count - 1;

				
			}

		}
		setup = true;
	}

	/// <summary>
	/// The collider's cross dimension: height for a horizontal bar, width for a vertical one.
	/// </summary>
	public float barThickness {
		get {
			return goVertical ? myBoxCollider.size.x : myBoxCollider.size.y;
		}
	}

	public void SetDisplay(float percent) {

		// Maps percent to the last index to show. Example: with 5 sections, 0.6 gives
		// (int)Lerp(0,4,0.6) = (int)2.4 = 2, so sections 0 to 2 show. Section 0 stays visible even
		// at 0%.
		int setToDisplay = (int)(Mathf.Lerp(0,fillSections.Count - 1, percent));
		if(lastDisplay != setToDisplay)
		{
			if(lastDisplay > setToDisplay)
			{
				// Hides sections from the top down, moving lastDisplay along so it always names
				// the highest visible section.
				for(int i = lastDisplay; i > setToDisplay; i --) {

						((GameObject)fillSections[i]).renderer.enabled = false;
					lastDisplay = i - 1;
				}
			}
			else
			{
				// Starts at lastDisplay, which is already visible, and enables every section up to
				// and including setToDisplay.
				for(int i = lastDisplay; i < setToDisplay+1; i ++) {
					((GameObject)fillSections[i]).renderer.enabled = true;
					lastDisplay = i;
				}

			}
		}
	}
	
	/// <summary>
	/// Only section 0 is resized: its length becomes percent of the bar, and its center moves to
	/// percent/2 so its start stays at minPosition. Example: width 10 and percent 0.4 give length 4
	/// centered at -3, spanning -5 to -1.
	/// </summary>
	public void ScaleDisplay(float percent) {
		float h = BarWidth * percent;
		((GameObject)fillSections[0]).transform.localScale = new Vector3(goVertical ? barThickness : h, goVertical? h : barThickness,1);
		((GameObject)fillSections[0]).transform.localPosition = GetPositionFromPercent(percent/2);
	}

	/// <summary>
	/// Multiplies the cross-bar scale of every section, so repeated calls compound.
	/// </summary>
	public void SetFillThickness(float scale) {
		foreach(GameObject g in fillSections)
		{
			g.transform.localScale = new Vector3(g.transform.localScale.x * (goVertical ? scale : 1),g.transform.localScale.y * (goVertical ? 1 : scale),1);
		}
	}

	/// <summary>
	/// A p of 0 gives minPosition and 1 gives maxPosition; Vector3.Lerp clamps values outside that
	/// range.
	/// </summary>
	public Vector3 GetPositionFromPercent(float p)
	{
		return Vector3.Lerp(minPosition,maxPosition,p);
	}
}
