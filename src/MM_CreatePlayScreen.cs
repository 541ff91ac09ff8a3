/*
 * Main-menu screen that stores itself in the static me on Awake and switches to the game mode
 * selection screen when createTrack is released.
 */
using UnityEngine;

public class MM_CreatePlayScreen : GUIScreen
{
    public static MM_CreatePlayScreen me;

    #region Unity Methods

    public override void Awake()
    {
        base.Awake();
        me = this;
    }

    #endregion

    #region GUIScreen Overrides

    public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false)
    {
        base.DoButtonUp(button, buttonNum, isTouch);
        // The base handling runs first for every button, and only createTrack gets an action here.
        switch (button.buttonNameString)
        {
            case "createTrack":
                GUIController.SwitchScreen(MM_SelectGameModeScreen.me, true);
                break;
        }
    }

    #endregion
}
