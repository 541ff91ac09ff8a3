/*
 * Screen where the host picks a game mode. Each choice calls StartServer, which either records
 * failure in MainMenuGUI.netError and shows the port dialog or switches to the lobby. The chosen
 * mode is then sent by RPC, and snake first limits maxConnections to 1.
 */
using UnityEngine;

public class MM_SelectGameModeScreen : GUIScreen
{
    public static MM_SelectGameModeScreen me;

    #region Unity Methods

    public override void Awake()
    {
        base.Awake();
        me = this;
    }

    #endregion

    #region GUIScreenMethods

    public static bool StartServer()
    {
        // netError is set true exactly when the server fails to start.
        MainMenuGUI.netError = !UDPConnection.StartServer();

        if (MainMenuGUI.netError)
        {
            DialogOverlayScreen.ShowDialog(DialogMessages.portLocked);
            return false;
        }

        GUIController.SwitchScreen(MM_Lobby.me, true);
        return true;
    }

    #endregion

    #region GUIScreen Overrides

    public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false)
    {
        base.DoButtonUp(button, buttonNum, isTouch);
        switch (button.buttonNameString)
        {
            case "freefly":
                StartServer();
                MultiplayerController.RPC_SetGameMode(GAME_MODE.FREEFLY);
                break;
            case "tunnel":
				// The analytics event is logged only when a DataManager exists.
				if(DataManager.me)
				{
					DataManager.me.LogEvent("pick_tunnel");
				}

                StartServer();

                MultiplayerController.RPC_SetGameMode(GAME_MODE.TUNNEL_JAM);

                break;

            case "snake":
                
                MultiplayerController.maxConnections = 1;

				if(DataManager.me)
				{
					DataManager.me.LogEvent("pick_snake");
				}

                StartServer();

                MultiplayerController.RPC_SetGameMode(GAME_MODE.SNAKE_JAM);
                break;
        }
    }

    #endregion
}
