/*
 * Trigger component whose enter handler does nothing with what enters it.
 */
using UnityEngine;

public class WinTrigger : MonoBehaviour 
{
	void OnTriggerEnter(Collider other)
	{
	}
}
