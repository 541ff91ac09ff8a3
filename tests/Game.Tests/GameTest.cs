// The tests play the host's part as the start program does: a fresh data folder and world, the game's
// scenes, and frames stepped by hand.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ByName", "Game.Tests")] // one order every run: the engine's statics outlive a test

// The test classes in the order of their names (the default order changes from run to run).
public class ByName : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
    {
        return collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
    }
}

public abstract class GameTest : IDisposable
{
    protected readonly string DataPath;

    protected GameTest()
    {
        EngineHost.Reset();
        typeof(VRController).GetField("vrMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false); // VR off, whatever an earlier test left
        UnityEngine.Random.seed = 0; // reproducible runs
        PlayerController.dampedMouseOffset = Vector2.zero; // the steering an earlier test's mouse left
        DisplayDialog.dialogsNotToBeShownAgain.Clear(); // a tutorial shows once a run: an earlier test's round showed it
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Application.persistentDataPath = DataPath;
        Scenes.ServerURL = "http://127.0.0.1:9"; // no server unless a test starts the stand-in
        Scenes.Register();
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    protected static void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.Step(); }

    // Steps (by default a frame, then a millisecond's sleep) until the condition holds. It fails once the bound has
    // passed in real time and in game time (the frames stepped) both: neither slow frames on a busy machine nor slow
    // replies from outside make it fail.
    protected static void Until(Func<bool> done, string what, double seconds = 30, Action step = null)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        int first = Time.frameCount;
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds || (Time.frameCount - first) * Time.frameStep < seconds, "not within " + seconds + " s: "
                + what + " in " + Application.loadedLevelName + " on " + (GUIController.me ? GUIController.me.currentScreen : null));
            if (step != null) step(); else { EngineHost.Step(); System.Threading.Thread.Sleep(1); }
        }
    }

    // A round of the game level as the start program plays it: the level for the mode, a role picked on the role
    // screen, the round begun with Return, then the frames.
    protected static void PlayRound(string role, GAME_MODE mode, int frames, int framesBeforeBegin = 0)
    {
        GameController.hasSetup = false;
        GameController.gameMode = mode;
        EngineHost.LoadScene("TedBrush");
        Frames(3);
        Program.Run("click " + role);
        Frames(framesBeforeBegin);
        Program.Run("key Return");
        Frames(frames);
    }

    // A free port, for a level that hosts its game off the port other games on this machine share.
    protected static int FreePort()
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // What the game prints while the commands run.
    protected static string Printed(params string[] commands)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { foreach (string c in commands) Program.Run(c); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    protected static T Add<T>(string name = null) where T : Component
    {
        return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
    }

    // A left click at a point as OnGUI sees it (origin top left): down one frame, up the next.
    protected static void Click(float x, float guiY)
    {
        EngineHost.MoveMouse(new Vector3(x, Screen.height - guiY, 0f));
        EngineHost.Press(KeyCode.Mouse0);
        EngineHost.Release(KeyCode.Mouse0);
        Frames(2);
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.001f)
    {
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", got " + actual);
    }
}
