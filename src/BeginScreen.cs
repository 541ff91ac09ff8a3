/*
 * Drives the pre-round screen: it starts the round on a proceed input or the BEGIN button, hands
 * over to the HUD once GameController reports the round started, and in multiplayer runs a ready
 * handshake. TransitionIn subscribes OnPlayerUpdate and TransitionOut removes it, so the go button
 * and waiting message react to player updates only while this screen is shown. The host marks
 * itself READY on entry and gets the go button once everyone is ready; other players toggle their
 * own status with the READY button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeginScreen : GUIScreen {
	public static BeginScreen me;
	
	public delegate void ScreenInitHandler ();
	/// <summary>
	/// Raised from Awake after me is set, so listeners can already use BeginScreen.me.
	/// </summary>
	public static event ScreenInitHandler OnScreenInit;
	
	public Button menuButton;
	public GameObject goButton;
	public GameObject readyContainer;
	public GameObject waitingForReady;
	public TextMesh readyMessageText;
	public SnakeBeginScreen snakeBeginScreen;
	
	public override void Awake () {
		base.Awake();
		
		me = this;
		
		if (OnScreenInit != null)
			OnScreenInit ();
	}
	
	public void Update () {
		// The check against currentScreen stops the switch to the HUD from repeating on every
		// frame after it happens.
		if (GameController.RoundStarted) {
			if (GUIController.me.currentScreen == this) {
				GUIController.SwitchScreen(HUDScreen.me, true);
			}
		} else {
			if (PlayerController.AnyProceedInputDown) {
				BeginGame();
			}
		}
	}
	
	public override IEnumerator TransitionIn () {
		MultiplayerController.MP_OnPlayerUpdate += OnPlayerUpdate;
		
		if (!MultiplayerController.SinglePlayer && MultiplayerController.MyPlayer.isHost) {
			MultiplayerController.SetStatus(MultiplayerController.NetworkPlayer.Status.READY);
		}
		if (!MultiplayerController.SinglePlayer) {
			// A non-host gets the ready controls instead of the go button; a host whose players
			// are not all ready sees the waiting message until OnPlayerUpdate reports everyone
			// ready.
			if (!GameController.MyPlayer.isHost) {
				readyContainer.SetActive(true);
				goButton.SetActive(false);
			} else if (!MultiplayerController.EverybodyReady) {
				goButton.SetActive(false);
				waitingForReady.SetActive(true);
			}
		}		
		
		return base.TransitionIn();
	}
	
	public override IEnumerator TransitionOut () {
		MultiplayerController.MP_OnPlayerUpdate -= OnPlayerUpdate;
		
		return base.TransitionOut();
	}
	
	public override void DoButtonUp (Button button, int buttonNum = 0, bool isTouch = false) {
		base.DoButtonUp(button, buttonNum, isTouch);
		
		switch(button.buttonNameString){
		case "exitToMap":
			WorldMapScreen.ingress = WorldMapScreen.Ingress.BeginScreen;
			GUIController.SwitchScreen(WorldMapScreen.me, true);
			break;
		}
		
		switch (button.buttonName) {
		case ButtonName.BEGIN:
			BeginGame();
			break;
		case ButtonName.PAUSE:
			GUIController.SwitchScreen(GameMenuScreen.me, true);
			break;
		case ButtonName.READY:
			// Toggles between NOTREADY and READY, keeping the ready material and message text in
			// step with the status; any other status only logs a warning.
			if (MultiplayerController.MyStatus == MultiplayerController.NetworkPlayer.Status.NOTREADY) {
				MultiplayerController.SetStatus(MultiplayerController.NetworkPlayer.Status.READY);
				GameGUI.SetReadyMat(true);
				readyMessageText.text = GameGUI.me.readyMsg;
			} else if (MultiplayerController.MyStatus == MultiplayerController.NetworkPlayer.Status.READY) {
				MultiplayerController.SetStatus(MultiplayerController.NetworkPlayer.Status.NOTREADY);
				GameGUI.SetReadyMat(false);
				readyMessageText.text = GameGUI.me.notReadyMsg;
			} else {
				Debug.LogWarning("Hitting Ready button but status currently isn't READY or NOTREADY, WTF? My status is " + MultiplayerController.MyStatus);
			}
			break;
		}
	}
	
	private void OnPlayerUpdate(object sender, PlayerEventArgs args) {
		if (MultiplayerController.MyPlayer.isHost) {
			if (MultiplayerController.EverybodyReady){
				goButton.SetActive(true);
				waitingForReady.SetActive(false);
			} else {
				// Acts only while the go button is showing, so the waiting message comes back just
				// when readiness is lost.
				if(goButton.activeSelf){
					goButton.SetActive(false);
					waitingForReady.SetActive(true);
				}
			}
		}
	}
	
	private void BeginGame () {
		Screen.showCursor = false;
		GameController.RPC_StartGame();
	}
}

[System.Serializable]
public class SnakeBeginScreen {
	public float nextLevelRowOffset = -1.89001f;
	public GameObject snakeInstructions;
	public GameObject knotsDisplay;
	public GameObject shiftDisplay;
	public GameObject centerDot;
	public SnakeLevelDisplayRow levelRow;
	public Material bulletEasyMat;
	public Material bulletMediumMat;
	public Material bulletHardMat;
}
