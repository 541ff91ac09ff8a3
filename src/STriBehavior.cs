/*
 * Unity component storing a reference to one STri.
 */
using UnityEngine;

public class STriBehavior : MonoBehaviour {

	public STri tri;
}
