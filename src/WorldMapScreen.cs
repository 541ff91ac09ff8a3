/*
 * Drives the level-select world map between games. The static ingress records which screen opened
 * the map. Awake and TransitionIn use it to pick buttons and backdrop, and ContinueToLevel uses it
 * to decide where to return. Choosing another level either resets the game with ingress set to
 * GameMenuSwitch, so the next Awake skips the map and continues at once, or marks the level
 * travelled and continues directly. Update turns gamepad stick flicks into moves across the slices
 * and levels of WorldMap.levelGraph.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WorldMapScreen : GUIScreen
{
    /// <summary>
    /// Static, so the value survives the game reset that SwitchLevelAndContinue triggers.
    /// </summary>
    public static Ingress ingress;
	public float gamepadThreshhold = 0.1f;
	/// <summary>
	/// The slice is the outer index of levelGraph. The target level remembers the vertical choice
	/// when moving across slices. With a target of 3, a two-level slice selects 1, and a later
	/// five-level slice selects 3 again.
	/// </summary>
	public static int gamepadSelectedSlice;
	public static int gamepadSelectedLevel; //actual level selected
	public static int gamepadTargetSelectedLevel; //level to select on next slice
	
	public enum Ingress
	{
		Default,
		GameMenuScreen,
		GameMenuSwitch,
		BeginScreen,
	}
	
	public GameObject backToMenuButton;
	public GameObject quitGameButton;
	
	private float prevHorizontalInput;
	private float prevVertialInput;
	
	private static Dictionary<string, int> lm;
	
	
	
	
	
	public static WorldMapScreen me = null;
	
	
	
	public override void Awake()
	{
		base.Awake();
		me = this;
		
        // During a replay the map is hidden and none of the setup below runs.
        if (GameController.replayID != null)
        {
            gameObject.SetActive(false);
            return;
        }

        // On the first level the map is skipped: GameMenuSwitch makes Awake continue straight to
        // the level.
        if (SnakeJam.me.firstLevel == SnakeJam.curLevelData)
        {
            ingress = Ingress.GameMenuSwitch;
        }

		GUIController.me.currentScreen = this;

		switch(ingress)
		{
		case Ingress.GameMenuScreen:
			WorldMap.me.bgBlocker.SetActive(true);			
			backToMenuButton.SetActive(true);
			quitGameButton.SetActive(false);

			break;
		case Ingress.BeginScreen:
			WorldMap.me.bgBlocker.SetActive(true);
            break;
        case Ingress.GameMenuSwitch:

            // Reset to Default first so ContinueToLevel loads the level and opens BeginScreen.
            // Returning here also skips the map music.
            ingress = Ingress.Default;
			ContinueToLevel();
            if(GameController.GamePaused)
                GameController.UnPauseJustMe();
            return;
		}
        
        if(!ingress.Equals( Ingress.GameMenuScreen))
		{
			backToMenuButton.SetActive(false);
			quitGameButton.SetActive(true);
		}

		AudioContainer.MapTheme.Play();
        if(VRController.VRMode)
        {
            VRController.me.Cockpit.SetActive(false);
        }
	}

	
	/// <summary>
	/// Fades out the map theme and restores the VR cockpit. It then returns to the menu that opened
	/// the map, or loads the selected level and opens BeginScreen.
	/// </summary>
	private void ContinueToLevel()
	{
		AudioContainer.FadeSound(AudioContainer.MapTheme, true, .05f);
        if(VRController.VRMode)
        {
            VRController.me.Cockpit.SetActive(true);
        }

		switch(ingress)
		{
		case Ingress.GameMenuScreen:
			if(!MultiplayerController.SinglePlayer)
			{
				Debug.LogError("World Map not set up for Multiplayer, this is probably broken! Aborting.");
				return;
			}
			
			GameController.UnPauseJustMe();
			GUIController.SwitchScreen(GameMenuScreen.preMenuScreen,true);
			ingress = Ingress.Default;
			break;
		case Ingress.BeginScreen:
            
			GUIController.SwitchScreen(BeginScreen.me,true);
			ingress = Ingress.Default;
			break;
		case Ingress.Default:
		default:
			SnakeJam.me.LevelLoad();
			WorldMap.UpdateSelectedButtons();
			GUIController.SwitchScreen(BeginScreen.me,true);
			break;
		}
	}
	
	private void SwitchLevelAndContinue ()
	{
		// Picking a level in the same slice as the current one clears the current level's
		// travelled mark.
		if (SnakeJam.curLevelData.sliceNum == WorldMap.selectedLevel.sliceNum)
			SnakeJam.curLevelData.traveled = false;
		SnakeJam.SetNextLevelToLoad(WorldMap.selectedLevel);
		switch(ingress)
		{
		case Ingress.GameMenuScreen:
		case Ingress.BeginScreen:
			// The reset restarts the scene, and the next Awake sees GameMenuSwitch and continues
			// into the chosen level.
			ingress = Ingress.GameMenuSwitch;
			GameController.RPC_Reset(true);
			break;
			
			
		default:
			ingress = Ingress.Default;
			WorldMap.selectedLevel.traveled = true;
			WorldMap.RebuildTraveledPath();
			ContinueToLevel();
			break;
		}
	}
	
	
	
	
	void Update()
	{
		// Acts only on the frame the stick crosses the threshold from below, so holding the stick
		// moves one step, not one per frame.
		if(Mathf.Abs(prevHorizontalInput) < gamepadThreshhold && Mathf.Abs(PlayerController.Gamepad_L_XAxis_P1) > gamepadThreshhold)
		{
			//store previous level
			int prevSlice = gamepadSelectedSlice,
			prevLevel = gamepadSelectedLevel;
			//check x first
			gamepadSelectedSlice = Mathf.Clamp(gamepadSelectedSlice + (PlayerController.Gamepad_L_XAxis_P1 > 0? 1 : -1), 0, WorldMap.levelGraph.Count-1);
			//then tether y (should snap to x)
			gamepadSelectedLevel = Mathf.Clamp(gamepadTargetSelectedLevel,0,
				WorldMap.levelGraph[gamepadSelectedSlice].Count-1);
			
			if(gamepadSelectedSlice != prevSlice || gamepadSelectedLevel != prevLevel )
				WorldMap.SetSelectedLevel((SnakeLevelData)WorldMap.levelGraph[gamepadSelectedSlice][gamepadSelectedLevel], null, false, false);

		}		
		prevHorizontalInput = PlayerController.Gamepad_L_XAxis_P1;
		
		if(Mathf.Abs(prevVertialInput) < gamepadThreshhold && Mathf.Abs(PlayerController.Gamepad_L_YAxis_P1) > gamepadThreshhold)
		{
			int prevSlice = gamepadSelectedSlice,
			prevLevel = gamepadSelectedLevel;
			
			//just some boundary checks here

			if(gamepadTargetSelectedLevel > WorldMap.levelGraph[gamepadSelectedSlice].Count-1)
				gamepadTargetSelectedLevel = WorldMap.levelGraph[gamepadSelectedSlice].Count-1;
			
			//then check y.. the value given to us is opposite what we'd expect
			gamepadSelectedLevel =
				gamepadTargetSelectedLevel =
					Mathf.Clamp(gamepadTargetSelectedLevel + (PlayerController.Gamepad_L_YAxis_P1 < 0? 1 : -1), 0, 
				            WorldMap.levelGraph[gamepadSelectedSlice].Count-1); 
			
			if(gamepadSelectedSlice != prevSlice || gamepadSelectedLevel != prevLevel )
				WorldMap.SetSelectedLevel((SnakeLevelData)WorldMap.levelGraph[gamepadSelectedSlice][gamepadSelectedLevel], null, false, false);

		}
		prevVertialInput = PlayerController.Gamepad_L_YAxis_P1;
		
		if(PlayerController.AnyProceedInputDown)
		{
			// If both buttons are active, continue wins over switching level.
			if(WorldMap.me.continueButton.activeSelf)
			{
				ContinueToLevel();
			}
			else if (WorldMap.me.switchLevelButton.activeSelf)
			{
				//Switch the level!
				SwitchLevelAndContinue();
			}
		}
	}
	
	
	
	
	
	public override void DoButtonDown(Button button, int buttonNum, bool isTouch)
	{
		base.DoButtonDown(button, buttonNum, isTouch);
		
		// Buttons are matched both by string name and by the ButtonName enum; EXIT asks for
		// confirmation before resetting.
		switch(button.buttonNameString)
		{
		case "continue":
			ContinueToLevel();
			break;
		case "switchLevel":
			SwitchLevelAndContinue();
			break;
		}
		switch(button.buttonName)
		{
		case ButtonName.EXIT:
			DialogOverlayScreen.ShowDialog(DialogMessages.confirmResetGame);
			break;
		}
	}

	
	/// <summary>
	/// Repeats Awake's button setup on each transition, but here any other ingress hides bgBlocker.
	/// </summary>
	public override IEnumerator TransitionIn()
	{
		switch(ingress)
		{
		case Ingress.BeginScreen:
			WorldMap.me.bgBlocker.SetActive(true);

			break;
		case Ingress.GameMenuScreen:
			WorldMap.me.bgBlocker.SetActive(true);			
			backToMenuButton.SetActive(true);
			quitGameButton.SetActive(false);
			
			break;
		default:
			WorldMap.me.bgBlocker.SetActive(false);
			break;
		}
		
		if(!ingress.Equals( Ingress.GameMenuScreen))
		{
			backToMenuButton.SetActive(false);
			quitGameButton.SetActive(true);
		}
		
		return base.TransitionIn();
	}
}
