/*
 * Plain data holder: a vertex, two points and a start time.
 */
using UnityEngine;

public class Lerper {
	public SVertex vert;

	public Vector3 startPoint;
	public Vector3 endPoint;

	public float startTime;
}
