/*
 * MonoBehaviour that links a Unity GameObject back to its SLoop.
 */
using UnityEngine;

public class SLoopBehavior : MonoBehaviour {
	[System.NonSerialized]
	public bool listOpen;
	public  SLoop sLoop;
}
