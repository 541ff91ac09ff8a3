// The phone demo scenes driven through the start program's `phone` commands, and the chase camera.
using System.Linq;
using BrassMonkey;
using UnityEngine;
using Xunit;

public class PhoneTests : GameTest
{
    /// <summary>
    /// Each command goes through Program.Run in the order given, so a later command sees what the
    /// earlier ones did.
    /// </summary>
    static void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }

    /// <summary>
    /// Loads the scene whose name matches the type T, runs one frame after the load, and returns
    /// the first object of type T that it finds.
    /// </summary>
    static T Demo<T>() where T : Object
    {
        EngineHost.LoadScene(typeof(T).Name);
        Frames(1);
        return (T)Object.FindObjectOfType(typeof(T));
    }

    /// <summary>
    /// The string names the phone connection, for example "A", and the result is the layout the
    /// control scheme keeps for that phone.
    /// </summary>
    static BMControlLayout Layout(string phone) { return BMControlScheme.Instance.GetLayoutForDevice(BMConnection.Phone(phone)); }

    [Fact]
    public void PaintStartsAStrokeATouchAndClearsThem()
    {
        Demo<BMPaint>();
        // Touch 1 begins, moves and ends, which makes one stroke of two points. Touches 1 and 2
        // then begin together, which adds two strokes of one point each.
        Run("phone connect A", "phone touch A 1 BEGAN 0.5 0.5", "phone touch A 1 MOVED 0.6 0.5", "phone touch A 1 ENDED 0.6 0.5",
            "phone touch A 1 BEGAN 0.2 0.2 2 BEGAN 0.8 0.8");
        LineRenderer[] strokes = GameObject.FindGameObjectsWithTag("LineSegment").Select(g => g.GetComponent<LineRenderer>()).ToArray();
        // The strokes are expected in the order they were made: two points, then one, then one.
        Assert.Equal(new[] { 2, 1, 1 }, strokes.Select(s => s.positionCount));
        // The centre touch at 0.5, 0.5 lands at x and y 0 on the plane at depth 40.
        Near(new Vector3(0f, 0f, 40f), strokes[0].GetPosition(0));
        Assert.True(strokes[1].GetPosition(0).x < 0 && strokes[1].GetPosition(0).y > 0, "the phone's y runs down");
        // The wait runs a frame after the clear, so the strokes are gone before the tag lookup.
        Run("phone send A onClearLines down", "wait 1");
        Assert.Empty(GameObject.FindGameObjectsWithTag("LineSegment"));
    }

    [Fact]
    public void CardsShuffleAndJumpToggleOnTheSendingPhone()
    {
        CardGame cards = Demo<CardGame>();
        // Only phone B sends onAccel, so only B's Jump is hidden and A's layout keeps its own
        // state.
        Run("phone connect A", "phone connect B", "phone send B onAccel up");
        Assert.True(Layout("B").GetDisplayObject("Jump").hidden);
        Assert.False(Layout("A").GetDisplayObject("Jump").hidden);
        Assert.Contains(Layout("A").GetDisplayObject("Card3").UpImage, cards.textures);
    }

    [Fact]
    public void MenuMovesFocusActivatesAndEditsTheTextField()
    {
        DemoMenu menu = Demo<DemoMenu>();
        Run("phone connect A", "phone send A onNavigationString RIGHT", "phone send A onNavigationString ACTIVATE");
        Assert.Equal("This app shows how to make your own menu!", menu.output);
        // Each key string goes to the field after the second ACTIVATE. The two moves after the
        // newline reach the slider, and the menu's output then shows the slider's value.
        Run("phone send A onNavigationString DOWN", "phone send A onNavigationString RIGHT", "phone send A onNavigationString ACTIVATE",
            "phone send A onKeyString x", "phone send A onKeyString", "phone send A onKeyString !", "phone send A onKeyString \\n",
            "phone send A onNavigationString DOWN", "phone send A onNavigationString RIGHT");
        Assert.Contains("Player Name!", EngineHost.GuiShown);
        Assert.Equal("Slider Value: 0.55", menu.output);
    }

    [Fact]
    public void DiscoveryStartsOffAndTheButtonTogglesIt()
    {
        Demo<ToggleDiscoveryTest>();
        Assert.False(BMConnection.getInstance().DiscoveryEnabled);
        // The click at 30, 30 reaches the scene's toggle button and turns discovery on.
        Click(30, 30);
        Assert.True(BMConnection.getInstance().DiscoveryEnabled);
    }

    [Fact]
    public void DpadMovesTheObjectAndCustomArtIsPushedOnceALayoutExists()
    {
        dpadTest pad = Demo<dpadTest>();
        // A pad of x 1 and y -1 held over 50 waits carries the object to about (2, 2, 0), within
        // 0.1.
        Run("phone connect A", "phone dpad A 1 -1", "wait 50");
        Near(new Vector3(2f, 2f, 0f), pad.transform.position, 0.1f);
        // Up then down is one full press, and only after it does the existing layout get the
        // custom art.
        Run("phone send A ToggleCustomArt up", "phone send A ToggleCustomArt down");
        Assert.True(Layout("A").GetDisplayObject("Dpad").useCustomDpadImages);
        // 180 / 320 is 0.5625.
        Assert.Equal(180 / 320f, Layout("A").GetDisplayObject("Dpad").height);
    }

    [Fact]
    public void GyroscopeAndOrientationFollowThePhoneOnceEnabled()
    {
        Gyroscope gyro = Demo<Gyroscope>();
        // Gyro input of 1, 0, -1 over five waits moves the object to positive x and y.
        Run("phone connect A", "phone gyro A 1 0 -1", "wait 5");
        Assert.True(gyro.transform.position.x > 0 && gyro.transform.position.y > 0);
        Orientation turn = Demo<Orientation>();
        // Phone A is dropped and B is connected before the orientation is sent, so the second
        // scene takes its rotation from B. A 30 degree pitch is expected back as -30 degrees,
        // within half a degree.
        Run("phone disconnect A", "phone connect B", "phone orientation B 30 0 0");
        Assert.True(Quaternion.Angle(Quaternion.Euler(-30, 0, 0), turn.transform.rotation) < 0.5f); // right- to left-handed
    }

    [Fact]
    public void ControlSchemeShowsTheButtonStateOnThePhone()
    {
        ControlSchemeTest scheme = Demo<ControlSchemeTest>();
        Run("phone connect A", "phone send A onJump down");
        Assert.Equal("down!", Layout("A").GetDisplayObject("text").text);
        // Releasing Jump and then the accel signal sets the background's up image to tex1 and
        // hides the Jump button.
        Run("phone send A onJump up", "phone send A onAccel up");
        Assert.Same(scheme.tex1, Layout("A").GetDisplayObject("bg").UpImage);
        Assert.True(Layout("A").GetDisplayObject("Jump").hidden);
    }

    [Fact]
    public void SpheresTakeAPhoneEachRollJumpAndPause()
    {
        Demo<SphereManager>();
        Assert.DoesNotContain("Exception", Printed("key T")); // before a phone is there
        SphereControl one = GameObject.Find("Player 1").GetComponent<SphereControl>(), two = GameObject.Find("Player 2").GetComponent<SphereControl>();
        // With PRIMARY_SWAPPED on B, player 2 takes phone B, which is checked on the next line.
        Run("phone connect A", "phone connect B", "phone status B PRIMARY_SWAPPED", "wait 5");
        Assert.Equal("B", two.device.GetDeviceName());
        Assert.True(one.isGrounded);
        // A's accel signal rolls player 1 forward past z 1, and B's jump lifts player 2 above y
        // 0.6 within two waits.
        Run("phone send A onAccel down", "phone send B onJump down", "wait 2");
        Assert.True(one.transform.position.z > 1f);
        Assert.True(two.transform.position.y > 0.6f);
        // A PAUSED status from a phone sets the time scale to 0.
        Run("phone status A PAUSED");
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void EasyMoveTiltsWithTheAccelerometer()
    {
        easyMove move = Demo<easyMove>();
        // An x reading of 0.5 held for four waits tilts the object more than 5 degrees about x.
        Run("phone connect A", "phone accel A 0.5 0 0", "wait 4");
        Assert.True(move.transform.eulerAngles.x > 5f);
    }

    [Fact]
    public void ChaseCameraEasesItsHeadingOverFrames()
    {
        Demo<SphereManager>();
        Camera chase = GameObject.Find("Chase Camera 1").GetComponent<Camera>();
        Rigidbody ball = GameObject.Find("Player 1").rigidbody;
        // With gravity off the ball keeps the velocity set on it, so only the camera's easing
        // moves the view.
        ball.useGravity = false;
        ball.GetComponent<SphereControl>().enabled = false; // no phone: it would brake the ball
        chase.GetComponent<SmoothFollow>().Damping = 50f; // straight to its spot each frame
        ball.velocity = new Vector3(10f, 0f, 0f);
        // After 100 frames moving along +X the camera sits behind the ball on the X side. The ball
        // then turns to +Z, and three frames later the camera must still lag on the old heading.
        Frames(100);
        ball.velocity = new Vector3(0f, 0f, 10f);
        Frames(3);
        Vector3 behind = ball.transform.position - chase.transform.position;
        Assert.True(behind.x > 1f, "still turning from +X: " + behind);
    }
}
