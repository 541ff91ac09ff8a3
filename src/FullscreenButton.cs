/*
 * Screen-wide button that maps presses to gameplay during a round. Runners jump on press.
 * Architects create a block on press, drag it while held and drop it on release when the camera
 * faces back. While a replay is set, all input is ignored.
 */
using UnityEngine;

public class FullscreenButton : Button
{
	public override bool OnButtonDown(int buttonNum = 0, bool isTouch = false)
	{
		if (base.OnButtonDown(buttonNum, isTouch))
		{
			
			if(GameController.RoundStarted)
			{
				switch(GameController.PlayerType)
				{
				case PLAYER_TYPE.RUNNER:
					GameController.MyPlayer.character.Jump();
					break;
				case PLAYER_TYPE.ARCHITECT:
					ArchitectGameplay.me.CreateBlock();
					break;
					
					default :
						break;
				}
				
				
			}
			
			return true;
		}
		
		return false;
		
	}
	
	public override bool OnButtonUp(int buttonNum = 0, bool isTouch = false)
	{
		if (base.OnButtonUp(buttonNum, isTouch))
		{
			if(GameController.RoundStarted)
				switch(GameController.PlayerType) 
				{
				case PLAYER_TYPE.ARCHITECT :
					if(ArchitectGameplay.activeCameraDirection == CAMERA_DIRECTION.BACK)
					ArchitectGameplay.me.DropBlock();
					break;

			}
			
			return true;
		}
		
		return false;
	}
	public override void Update()
	{
		// Returning before base.Update also skips hotkey polling and long-hold detection during
		// replays.
		if (GameController.replayID != null)
			return;
		
		base.Update();
		
		// base.Update just above refreshes clickPosition from the mouse, so the held block follows
		// the pointer.
		if(clickDown)
				if(GameController.PlayerType == PLAYER_TYPE.ARCHITECT && ArchitectGameplay.activeCameraDirection == CAMERA_DIRECTION.BACK)
					ArchitectGameplay.me.HoldBlock(clickPosition);
	}
	
}
