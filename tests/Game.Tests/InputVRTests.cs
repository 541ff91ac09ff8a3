/*
 * Plays the snake round from the main menu, with or without VR, and drives it through input
 * commands: the VR key chord, the hydra hand controllers, the spacenav device, the emulated mouse
 * stick, touches and device tilt. Dispose unplugs every hand, zeroes the sensor rotation and
 * acceleration, and clears the pause, camera direction, cursor and setup state a round leaves in
 * statics.
 */
using UnityEngine;
using Xunit;

public class InputVRTests : GameTest
{
    public override void Dispose()
    {
        foreach (SixenseHands hand in new[] { SixenseHands.LEFT, SixenseHands.RIGHT, SixenseHands.UNKNOWN })
            SixenseInput.Plug(hand, false);
        TDx.TDxInput.Sensor.Rotation = Quaternion.identity;
        Input.acceleration = Vector3.zero;
        Mode.RemoveAllModes();
        GameController.GamePaused = false; // the tutorial pop-up pauses the snake round
        ArchitectGameplay.activeCameraDirection = CAMERA_DIRECTION.FRONT;
        Screen.showCursor = true;
        GameController.hasSetup = false;
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        base.Dispose();
    }

    static void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }

    /// <summary>
    /// With vr, VR mode is turned on in the menu's settings so it carries into the round; startGame
    /// and Return then begin the round.
    /// </summary>
    static void SnakeRound(bool vr)
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3");
        if (vr) Run("click settings", "click VRMode", "click settingsOk");
        Run("click startGame", "wait 5", "key Return", "wait 10");
    }

    [Fact]
    public void VrKeptFromTheMenuSeatsTheHeadsetInTheCockpitAndOffPutsTheCameraBehindTheBall()
    {
        SnakeRound(true);
        VRController vr = VRController.me;
        GameObject dummy = GameController.MyPlayer.dummy;
        // In VR the headset camera sits under the dummy with the cockpit shown and the car hidden,
        // the camera follower targets the headset, and the speedometer shows the ball's speed as a
        // whole number.
        Assert.Same(dummy.transform, vr.ovrCamera.parent);
        Assert.True(vr.Cockpit.activeSelf);
        Assert.False(dummy.transform.Find("Car").gameObject.activeSelf);
        Assert.Same(vr.ovrCamera, GameController.me.camFollower.target);
        Assert.True(VRCockpitGUI.me.archiSnakeGUIGO.activeSelf);
        Assert.Equal(((int)ArchitectBall.me.speed).ToString(), VRCockpitGUI.me.asSpedometer.GetComponent<TextMesh>().text);
        Vector3 start = ArchitectBall.me.transform.position;
        // Thirty frames later the ball has moved more than 5 units.
        Run("wait 30");
        Assert.True(Vector3.Distance(start, ArchitectBall.me.transform.position) > 5f);
        Near(ArchitectBall.me.transform.position, vr.Cockpit.transform.position, 3f); // the cockpit (and the headset in it) rides the ball

        EngineHost.Press(KeyCode.LeftControl);
        Run("hold O"); // the frame VR goes off (the next, the camera's ray meets the track the snake's paver laid ahead)
        Assert.False(VRController.VRMode);
        Assert.Same(GameController.MyPlayer.archiBall.transform, GameController.me.frontCamera.transform.parent);
        // Without VR the front camera is back under the ball at archiCamOffset, and the car is
        // shown again.
        Assert.Equal(GameController.me.archiCamOffset, GameController.me.frontCamera.transform.localPosition);
        Assert.True(dummy.transform.Find("Car").gameObject.activeSelf);
    }

    [Fact]
    public void InVrTheTutorialDialogClosesWithOneClick()
    {
        SnakeRound(true);
        // Sixty frames into the round the tutorial dialog is up; a single click on ok must close
        // it.
        Run("wait 60");
        Assert.True(DialogOverlayScreen.me.gameObject.activeSelf);
        Run("click ok");
        Assert.False(DialogOverlayScreen.me.gameObject.activeSelf);
        Assert.False(DialogOverlayScreen.me.okButton.clickDown); // its release answered not again
    }

    [Fact]
    public void HydraSteersTheSnakeAndPosesThePilotsHandsInTheCockpit()
    {
        SnakeRound(true);
        // A yaw of 30 on the left controller turns the ball to 30; its position of 100, 50, 0 puts
        // the left hand at (1, 0.5, 0) less the pilot base's position, with the arm's IK aimed at
        // it.
        Run("hydra left plug", "hydra right plug", "hydra left rot 0 30 0", "wait 2", "hydra left pos 100 50 0", "wait 2");
        Assert.Equal(30f, ArchitectBall.me.transform.eulerAngles.y, 1);
        PilotController pilot = VRCockpitGUI.me.GetComponent<PilotController>();
        Near(new Vector3(1, 0.5f, 0) - pilot.baseGO.transform.position, pilot.leftHydraGO.transform.position);
        Assert.Same(pilot.leftHydraGO.transform, pilot.lIK.target);
        // Holding Space sets the pilot's GrabWheel animation flag.
        Run("hold Space", "wait 1");
        Assert.True(pilot.GetComponent<Animator>().GetBool("GrabWheel"));
    }

    [Fact]
    public void ASpaceNavigatorPushOnOneAxisTakesOverAndTurnsTheSnakeThatWay()
    {
        SnakeRound(false);
        float yaw = ArchitectBall.me.transform.eulerAngles.y;
        // A push of -20 about the y axis must turn the ball's yaw by a small negative angle,
        // between -0.1 and -0.0001 degrees, within five frames.
        Run("spacenav rot 0 -20 0", "wait 5");
        Assert.InRange(Mathf.DeltaAngle(yaw, ArchitectBall.me.transform.eulerAngles.y), -0.1f, -0.0001f);
    }

    [Fact]
    public void TheEmulatedStickLineFollowsTheMouseRatchet()
    {
        // The pref is set before the round so the HUD shows the stick line; moving the mouse from
        // x 640 to 700 must move the line's end to the right.
        PlayerPrefs.SetInt("showMouseEmulatedJoystick", 1);
        SnakeRound(false);
        LineRenderer line = HUDScreen.me.snakeVars.ratchetedEmulatedJoystick.GetComponent<LineRenderer>();
        Run("mouse 640 360", "wait 5");
        float x = line.GetPosition(1).x;
        Run("mouse 700 360", "wait 1");
        Assert.True(line.GetPosition(1).x > x);
    }

    [Fact]
    public void AFingerDragsTheArchitectsSpeedSliderAndTheDeviceTiltTurnsItsPart()
    {
        GameController.gameMode = GAME_MODE.TUNNEL;
        EngineHost.LoadScene(LevelNames.gameLevel);
        // A tunnel round as the architect; after 200 frames a tilt of 0.5, -0.866 must ease the
        // Tilt2D object to a roll of 300 within 40 frames.
        Run("wait 3", "click architect", "wait 3", "key Return", "wait 200", "accel 0.5 -0.866 0", "wait 40");
        Assert.Equal(300f, ((Tilt2D)Object.FindObjectOfType(typeof(Tilt2D))).transform.eulerAngles.z, 0.5f);
        FingerSlider slider = (FingerSlider)Object.FindObjectOfType(typeof(FingerSlider));
        Vector2 at = HUDScreen.me.cam.WorldToScreenPoint(slider.transform.position);
        // A touch on the slider dragged 1000 pixels up and ended must set the slider value to 1.
        Run("touch " + at.x + " " + at.y, "touch " + at.x + " " + (at.y + 1000), "touch end");
        Assert.Equal(1f, slider.SliderValue, 3);
        // The rotation viewer must follow the player controller's roll of 30 within one frame.
        GameController.me.playerController.rotation = Quaternion.Euler(0, 0, 30); // as a phone's tilt turns the controls
        Frames(1);
        Assert.Equal(30f, ((RotationViewer)Object.FindObjectOfType(typeof(RotationViewer))).transform.eulerAngles.z, 0.5f);
    }
}
