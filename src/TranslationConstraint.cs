/*
 * Keeps the object at the offset from target it had at Start, reapplied every frame.
 */
using UnityEngine;

public class TranslationConstraint : MonoBehaviour {

	public bool X, Y, Z;
	public Transform target;

	private Vector3 offset;

	/// <summary>
	/// Without a target at Start, the offset stays zero.
	/// </summary>
	void Start () {
		if(target)
			offset = transform.position - target.position;
	}

	void Update () {
		transform.position = target.position + offset;
	}
}
