/*
 * Names the game object that entered a trigger, for the runner's and the architect's trigger events.
 */
using System;
using UnityEngine;

public class GameobjectTriggerEventArgs : EventArgs
{
	public GameObject gameObject;

	public GameobjectTriggerEventArgs(GameObject gameObject)
	{
		this.gameObject = gameObject;
	}
}
