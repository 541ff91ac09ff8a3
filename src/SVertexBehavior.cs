/*
 * Unity component linking a scene object to its SVertex, with gizmo color, radius and draw flag.
 */
using UnityEngine;

public class SVertexBehavior : MonoBehaviour {

	public SVertex sVert;
	public Color gizColor = Color.gray;
	private const float GizRadius = 2.5f;
	public bool draw = true;
}
