/*
 * Runs the in-game menu. On TransitionIn it records the screen it came from, shows the cursor,
 * picks the single-player or multiplayer panel, and stops time in a started single-player round.
 * TransitionOut restores the cursor and destroys the current countdown board. Button releases are
 * matched first by name string and then by ButtonName, and both switches can act on the same
 * button.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class GameMenuScreen : GUIScreen 
{
	/// <summary>
	/// This holds the HUD or begin screen that was current when the menu opened, and keeps its
	/// value when the menu is opened from any other screen.
	/// </summary>
	public static GUIScreen preMenuScreen;
	private GUIScreen[] preMenuScreenPossibilities;

    string muteStr = "Mute";
    string unmuteStr = "Unmute";
    public TextMesh muteText;

	private bool multiplayerPause = false;
	private bool cursorStatus = true;
	
	public GameObject singlePlayerScreen;
	public GameObject multiPlayerScreen;

    public TextMesh settingsText;
	
	public static GameMenuScreen me;
	public override void Awake()
	{
        base.Awake();
        me = this;
        // A TextMesh font size of 0 means the font's own default size is used.
        muteText.fontSize = 0;
        muteText.text = AudioContainer.Muted ? unmuteStr : muteStr;

        // The list is built a tenth of a second later, which gives HUDScreen.me and BeginScreen.me
        // time to be assigned in their own Awake.
        Utility.DelayFunction(.1f, ()=>
        {
            preMenuScreenPossibilities = new GUIScreen[] { HUDScreen.me, BeginScreen.me };
        });
		
	}
	
	public override IEnumerator TransitionIn ()
	{
        if (VRController.VRMode)
        {
            // In VR mode the settings label is greyed, and the SETTINGS button does not switch
            // screens.
            settingsText.color = new Color(0.5f, 0.5f, 0.5f);
        }

		if(preMenuScreenPossibilities.Contains(GUIController.me.currentScreen))
		{
			preMenuScreen = GUIController.me.currentScreen;			
		}
		
		cursorStatus = Screen.showCursor;
		Screen.showCursor = true;
		
		if(MultiplayerController.SinglePlayer)
		{
			if(singlePlayerScreen!=null)
				singlePlayerScreen.SetActive(true);
			
			if(multiPlayerScreen != null)
				multiPlayerScreen.SetActive(false);
		}
		else
		{
			if(singlePlayerScreen!=null)
				singlePlayerScreen.SetActive(false);
		
			if(multiPlayerScreen != null)
				multiPlayerScreen.SetActive(true);
		}

        if (MultiplayerController.SinglePlayer && GameController.RoundStarted)
        {
            // A time scale of 0 freezes time-driven gameplay while the single-player menu is open
            // after the round has started.
            Time.timeScale = 0;
        }
		
		return base.TransitionIn ();
	}
	
	public override IEnumerator TransitionOut ()
	{	
		//if using a touch screen we should not have to worry about the cursor from here, as this funciton will not be called using cursor...
		Screen.showCursor = cursorStatus;
		
		Countdown countdown = HUDScreen.me.gameObject.GetComponent<Countdown>();
		// Only the board at the countdown's current index is destroyed, and only if it exists.
		if(countdown.boards[countdown.currentBoard] != null)
		{
			Destroy (countdown.boards[countdown.currentBoard].gameObject);
		}

		return base.TransitionOut ();
	}
	
	public override void DoButtonUp (Button button, int buttonNum = 0, bool isTouch = false)
	{

        switch (button.buttonNameString)
        {
            case "VRMode":
                VRController.VRMode = !VRController.VRMode;
                break;
 			case "exitToMap":
				// The ingress is set before the switch so the map screen knows it was entered from
				// this menu.
				WorldMapScreen.ingress = WorldMapScreen.Ingress.GameMenuScreen;
				GUIController.SwitchScreen(WorldMapScreen.me);
				break;
        }

		switch(button.buttonName)
		{       
		case ButtonName.PAUSE:
			// In single player the button only calls SwitchScreen with no argument, and base
			// handling is skipped.
			if(MultiplayerController.SinglePlayer)
			{
				GUIController.SwitchScreen();
			}
			else
			{
				// In multiplayer the button toggles a pause for everyone and swaps its own label
				// to match.
				if(!multiplayerPause)
				{
					GameController.RPC_Pause();
					multiplayerPause = true;
					button.buttonText.text = "UnPause";
				}
				else
				{
					GameController.RPC_UnPause();
					multiplayerPause = false;
					button.buttonText.text = "Pause";
				}
				base.DoButtonUp (button, buttonNum, isTouch);
			}
			break;
		case ButtonName.MUTE:
                AudioContainer.ToggleMute();
                muteText.text = AudioContainer.Muted ? unmuteStr : muteStr;
                base.DoButtonUp (button, buttonNum, isTouch);
			break;
        case ButtonName.EXIT:
				// Exiting asks for confirmation through the dialog overlay instead of acting
				// directly.
				DialogOverlayScreen.ShowDialog(DialogMessages.confirmResetGame);
				base.DoButtonUp (button, buttonNum, isTouch);
            break;
        case ButtonName.RESTART:
                // The game is unpaused before the game level is reloaded.
                GameController.UnPauseJustMe();
				Application.LoadLevel(LevelNames.gameLevel);
				base.DoButtonUp (button, buttonNum, isTouch);
				break;
 			case ButtonName.BACK:
				BackToGameButton();
				break;
            case ButtonName.SETTINGS:
                if(!VRController.VRMode)
                GUIController.SwitchScreen(SettingsScreen.me);
                base.DoButtonUp (button, buttonNum, isTouch);
                break;
		default:
			base.DoButtonUp (button, buttonNum, isTouch);
			break;
		}
	}
	
	private void BackToGameButton()
	{
		GameController.RPC_UnPause();
		GUIController.SwitchScreen();
	}
	
	private void Update()
	{
		// Escape is ignored while a dialog is showing.
		if (Input.GetKeyDown(KeyCode.Escape) && !DialogOverlayScreen.me.gameObject.activeSelf)
			BackToGameButton();
	}
	
}
