/*
 * Drives the local player's speed ability. A press triggers a boost burst, holding keeps using
 * speed, and releasing stops it. An optional runnerButton plays its goingDown or goingUp clip on
 * press and release.
 */
using UnityEngine;

public class SpeedRunnerButton : Button {

	public GameObject runnerButton;
	
	// Update is called once per frame
	public override void Update () {
		base.Update();
	}

	//Player tapped button
	public override bool OnButtonDown(int buttonNum=0, bool isTouch=false) 
	{
		if (base.OnButtonDown(buttonNum, isTouch)) 
		{
			GameController.MyPlayer.character.BoostBurst();
			
			if(runnerButton)
			{
				// The clip is assigned first so that the parameterless Play call plays it as the
				// default clip.
				runnerButton.animation.clip = runnerButton.animation.GetClip("goingDown");
				runnerButton.animation.Play();
			}
			return true;
		}
		return false;
	}
	
	//Player held button
	public override bool OnButton(int buttonNum=0, bool isTouch=false) 
	{
		if (base.OnButton(buttonNum, isTouch)) 
		{
			GameController.MyPlayer.character.UseSpeed();
			return true;
		}
		return false;
	}
	
	public override bool OnButtonUp(int buttonNum = 0, bool isTouch = false) {
		if (base.OnButtonUp(buttonNum, isTouch)) 
		{
			GameController.MyPlayer.character.ReleaseSpeed();
			if(runnerButton)
			{
				runnerButton.animation.clip = runnerButton.animation.GetClip("goingUp");
				runnerButton.animation.Play();
			}
			return true;
		}
		return false;
	}
}
