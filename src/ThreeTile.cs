/*
 * Lays out a title-and-body box: FitBox takes copy as "title|body", wraps the body into bounds,
 * then stretches the middle section and moves the bottom section to fit.
 */
using UnityEngine;

public class ThreeTile : MonoBehaviour
{
	public TextMesh titleText, bodyText, titleTest, bodyTest;
	public Collider bounds;
	public Transform midSection, bottomSection;
	private const float margin = 1f; //one world unit between sections
	
	// Use this for initialization
	private void Start ()
	{
		
	}
	
	public void FitBox(string copy) {
		string[] sections = copy.Split('|');
		if(sections.Length > 1) {
			titleText.text = sections[0];
			Debug.Log("p0: "+sections[0]);
			float titleHalfSize = titleText.renderer.bounds.extents.y + margin;
			
			WordWrap.WrapText(sections[1], bodyText, bounds, true, false, bodyTest);
			// The middle height is the body's half height plus the title's half height and margin,
			// less 0.5, and the bottom section is placed that far below it.
			midSection.localScale = new Vector3(midSection.localScale.x, bodyText.renderer.bounds.extents.y + titleHalfSize - 0.5f, midSection.localScale.z);
			bottomSection.localPosition = midSection.localPosition - midSection.localScale.y * Vector3.up;
		}
		else
			Debug.LogWarning("Bad data in FAQ page");
		transform.localPosition = new Vector3(transform.localPosition.x, bodyText.renderer.bounds.extents.y, transform.localPosition.z);
	}
}
