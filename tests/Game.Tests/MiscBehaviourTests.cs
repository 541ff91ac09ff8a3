/*
 * Puts small behaviours and a few levels through fixed numbers of frames, then checks the light
 * ranges, transforms, texture offsets, sounds and camera positions they produce. Dispose
 * disconnects UDPConnection before the base Dispose, so a session a test left open does not reach
 * the next test.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MiscBehaviourTests : GameTest
{
    public override void Dispose()
    {
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        base.Dispose();
    }

    [Fact]
    public void PulseLightShrinksFirstFlipsEachPeriodAndResetStartsAGrowingLeg()
    {
        PulseLight pulse = Add<PulseLight>(), reset = Add<PulseLight>();
        foreach (PulseLight p in new[] { pulse, reset })
        {
            p.gameObject.AddComponent<Light>();
            p.minSize = 1; p.maxSize = 3; p.period = 2;
        }
        reset.Reset();
        // Min 1, max 3 and period 2 with 100 frames per leg: 25 frames is a quarter. The default
        // light shrinks to 3 - 2 x 0.15625 = 2.6875, while the one after Reset grows to 1 + 0.3125
        // = 1.3125.
        Frames(25);     // a quarter of a leg: SmoothStep gives 0.15625 of the way
        Assert.Equal(2.6875f, pulse.light.range, 0.05f);
        Assert.Equal(1.3125f, reset.light.range, 0.05f);
        // 100 frames is a whole leg, so both directions flip, and the two lights swap values.
        Frames(100);    // a quarter into the next leg
        Assert.Equal(1.3125f, pulse.light.range, 0.05f);
        Assert.Equal(2.6875f, reset.light.range, 0.05f);
    }

    [Fact]
    public void ConstraintsFaceAwayFromTheCameraCopyTransformsAndKeepTheOffset()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        LookAtConstraint look = Add<LookAtConstraint>();
        look.transform.position = new Vector3(3, 0, 4);

        ParentConstraint push = Add<ParentConstraint>();
        push.target = new GameObject("pushed").transform;
        push.transform.position = new Vector3(7, 7, 7);
        push.transform.rotation = Quaternion.Euler(0, 90, 0);

        ParentConstraint follow = Add<ParentConstraint>();
        follow.mayaFunctionality = follow.updatePosition = true;
        follow.target = new GameObject("followed").transform;
        follow.target.position = new Vector3(1, 2, 3);
        follow.target.rotation = Quaternion.Euler(30, 0, 0);

        TranslationConstraint keep = Add<TranslationConstraint>();
        keep.target = new GameObject("anchor").transform;
        keep.transform.position = new Vector3(0, 2, 0);
        Frames(1);
        keep.target.position = new Vector3(5, 0, 0);
        Frames(1);

        // With the camera at the origin, the object at (3, 0, 4) faces along (3, 0, 4) / 5, away
        // from the camera.
        Near(new Vector3(0.6f, 0, 0.8f), look.transform.forward);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), push.target.rotation) < 0.1f);
        // Without updatePosition only the rotation is copied to the target.
        Near(Vector3.zero, push.target.position);   // position is not pushed by default
        // mayaFunctionality reverses the direction: the constraint takes the target's position and
        // rotation.
        Near(new Vector3(1, 2, 3), follow.transform.position);
        Assert.True(Quaternion.Angle(Quaternion.Euler(30, 0, 0), follow.transform.rotation) < 0.1f);
        // The first frame records the (0, 2, 0) offset from the anchor, and moving the anchor to
        // (5, 0, 0) carries the object to (5, 2, 0).
        Near(new Vector3(5, 2, 0), keep.transform.position);
    }

    [Fact]
    public void ConstantMoversMoveAndSpinEachPhysicsStep()
    {
        ConstantVelocity mover = Add<ConstantVelocity>();
        mover.constantVelocity = new Vector3(0, 0, 10);
        ConstantRotateAround spinner = Add<ConstantRotateAround>();
        spinner.axis = Vector3.up;
        spinner.angle = 90;
        spinner.transform.rotation = Quaternion.Euler(90, 0, 0);
        Translate stepper = Add<Translate>();
        stepper.velocity = new Vector3(1, 0, 0);
        Frames(50);     // one second, 50 physics steps
        // Velocity is per second: 10 x 50 steps x 0.02 s = 10.
        Near(new Vector3(0, 0, 10), mover.transform.position, 0.01f);
        // The spin is applied in the object's own space, multiplied after its starting rotation.
        Quaternion spunInOwnSpace = Quaternion.Euler(90, 0, 0) * Quaternion.AngleAxis(90, Vector3.up);
        Assert.True(Quaternion.Angle(spunInOwnSpace, spinner.transform.rotation) < 0.5f);
        // Translate adds its velocity once per step, not per second: 1 x 50 = 50.
        Near(new Vector3(50, 0, 0), stepper.transform.position, 0.01f);
    }

    [Fact]
    public void UVScrollAddsSpeedToTheTextureOffsetEachPhysicsStep()
    {
        AnimateUVs uvs = Add<AnimateUVs>();
        Renderer renderer = uvs.gameObject.AddComponent<MeshRenderer>();
        uvs.speed = new Vector2(0.1f, 0.05f);
        Frames(4);
        // The speed is added whole each step: 4 x (0.1, 0.05) = (0.4, 0.2).
        Near(new Vector2(0.4f, 0.2f), renderer.material.mainTextureOffset);
    }

    [Fact]
    public void TheRunnersEngineRunsFromTheRoundsStartAndPops()
    {
        GameController.hasSetup = false;
        GameController.gameMode = GAME_MODE.UNSET; // as a fresh start opens the level, whatever an earlier test picked
        EngineHost.LoadScene("TedBrush");
        Frames(3);
        Program.Run("click runner");
        CarAudio engine = GameController.MyPlayer.runnerDummy.carAudio;
        Assert.False(engine.baseSound.isPlaying);
        Program.Run("key Return");
        Frames(20);
        // The engine starts only after Return begins the round.
        Assert.True(engine.baseSound.isPlaying);
        Assert.InRange(engine.baseSound.pitch, 0.5f, 3f); // from the slowest beat up as it speeds
        // Each element steps one frame before reading popPart1, so this checks whether the pop
        // plays within 15 frames.
        Assert.Contains(true, Enumerable.Range(0, 15).Select(i => { Frames(1); return engine.popPart1.isPlaying; }));
    }

    [Fact]
    public void TheArchitectsNameLabelKeepsAboveItsFlyingBall()
    {
        PlayRound("architect", GAME_MODE.FREEFLY, 100);
        ArchitectParts parts = GameController.MyPlayer.archiBall.parts;
        Assert.True(parts.architect.transform.position.z > 100f);
        // The name label stays exactly 2 units above the architect while it flies past z 100.
        Near(parts.architect.transform.position + Vector3.up * 2f, parts.playerName.transform.position, 0.01f);
    }

    [Fact]
    public void TheLoadedPlayerIndicatorFacesAwayFromTheMainCamera()
    {
        EngineHost.LoadScene("TedBrush");
        Frames(1);
        Vector3 cam = Camera.main.transform.position;
        var indicator = (GameObject)Object.Instantiate(StaticShit.playerIndicatorPrefab, cam + new Vector3(3, 0, 4), Quaternion.identity);
        Frames(1);
        // Placed at (3, 0, 4) from the camera, the indicator faces along (0.6, 0, 0.8), away from
        // it.
        Near(new Vector3(0.6f, 0, 0.8f), indicator.transform.forward);
    }

    [Fact]
    public void TheBTRToysRacersJumpOnTheirHalfsClickTheSecondOnlyAfterItsDelay()
    {
        EngineHost.LoadScene("BTRController");
        Frames(50);
        Transform racer = GameObject.Find("racer").transform, second = GameObject.Find("secondRacer").transform;
        // x 200 and x 1000 fall on the screen's left and right halves; "wait 5" lets the jumps
        // play out.
        foreach (string command in new[] { "mouse 200 360", "hold Mouse0", "release Mouse0", "mouse 1000 360", "hold Mouse0", "release Mouse0", "wait 5" })
            Program.Run(command);
        Assert.True(racer.position.y > 1f);
        // The second racer stays at 0.5 until its delay has passed.
        Assert.Equal(0.5f, second.position.y, 2); // held still until its delay
        Assert.Equal(racer.position.x, GameObject.Find("racerCamera").transform.position.x);
        // 250 more frames let the delay run out before the next click.
        Frames(250);
        foreach (string command in new[] { "mouse 200 360", "hold Mouse0", "release Mouse0", "wait 5" })
            Program.Run(command);
        Assert.True(second.position.x > 0f);
        Assert.True(second.position.y > 1f);
    }

    [Fact]
    public void TheSpectatorFliesWhereItLooksFasterWithShift()
    {
        EngineHost.LoadScene("Spectator");
        Frames(2);
        foreach (string command in new[] { "mouse 700 360", "mouse 760 360", "hold W" })
            Program.Run(command);
        Transform spectator = GameObject.Find("Spectator").transform;
        Vector3 from = spectator.position;
        Frames(1);
        // Moving the mouse turns the spectator, and one frame of W moves it about one unit along
        // its forward.
        Near(spectator.forward, spectator.position - from, 0.05f);
        Program.Run("hold LeftShift");
        from = spectator.position;
        Frames(1);
        // Shift doubles that step to 2 units per frame.
        Assert.Equal(2f, (spectator.position - from).magnitude, 2);
    }
}
