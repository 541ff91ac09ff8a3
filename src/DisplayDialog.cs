/*
 * Shows a named tutorial dialog when a chosen game event fires: round start, a given barrel count,
 * or a level unlock, each optionally after a delay. A static list shared by every instance records
 * dialogs marked show-once, so a later instance with one of those names removes itself in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class DisplayDialog : MonoBehaviour {

	public string dialogName;
	public bool displayOnStart;
	public int displayAfterBarrelNumber = -1;
	public bool onlyShowOnce;
	public static List<string> dialogsNotToBeShownAgain = new List<string>();
	public bool displayOnLevelUnlocked;
	public float delay;

	// Use this for initialization
	void Awake () {
		//if it is a popup that we should only show once
		if (onlyShowOnce && dialogsNotToBeShownAgain.Contains(dialogName)){
			// Removes only this component. OnDestroy then unsubscribes handlers that were never
			// added, which leaves those events unchanged.
			Destroy(this);
			return;
		}
		
		if (displayOnStart)
		{
			GameController.OnRoundStart += OnRoundStart;
		}
		if (displayAfterBarrelNumber != -1)
		{
			SnakeJam.OnCollectedBarrel += OnCollectedBarrel;
		}
		if (displayOnLevelUnlocked)
		{
			SnakeJam.OnLevelUnlocked += OnLevelUnlocked;
		}
	}
	
	void OnDestroy () {
		if (displayOnStart)
		{
			GameController.OnRoundStart -= OnRoundStart;
		}
		if (displayAfterBarrelNumber != -1)
		{
			SnakeJam.OnCollectedBarrel -= OnCollectedBarrel;
		}
		if (displayOnLevelUnlocked)
		{
			SnakeJam.OnLevelUnlocked -= OnLevelUnlocked;
		}
	}
	
	void OnRoundStart() 
	{
		if (delay == 0)
			DoDisplayDialog();
		else Utility.DelayFunction(delay, delegate{
			DoDisplayDialog();
		});
	}
	
	void OnCollectedBarrel() 
	{
		// The pickup count is checked after each barrel, so the dialog fires on the collection
		// that brings it exactly to displayAfterBarrelNumber.
		if (SnakeJam.PickupsGot == displayAfterBarrelNumber){
			if (delay == 0)
			DoDisplayDialog();
			else Utility.DelayFunction(delay, delegate{
				DoDisplayDialog();
			});
		}
	}

	void OnLevelUnlocked() 
	{
		if (delay == 0)
			DoDisplayDialog();
		else Utility.DelayFunction(delay, delegate{
			DoDisplayDialog();
		});
	}
	
	void DoDisplayDialog() 
	{
		switch (dialogName){
		case "getBarrels":
			DialogOverlayScreen.ShowDialog(DialogMessages.getBarrels);
			break;
		case "getHalfTheBarrels":
			DialogOverlayScreen.ShowDialog(DialogMessages.getHalfTheBarrels);
			break;
		case "halfBarrelsGotten":
			DialogOverlayScreen.ShowDialog(DialogMessages.halfBarrelsGotten);
			break;
		case "doKnot":
			DialogOverlayScreen.ShowDialog(DialogMessages.doKnot);
			break;
		}
		// A name that matches no case shows nothing, but it is still recorded when onlyShowOnce is
		// set.
		if (onlyShowOnce) dialogsNotToBeShownAgain.Add(dialogName);
	}
}
