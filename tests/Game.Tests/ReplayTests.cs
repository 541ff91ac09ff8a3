// Recording and replay as the start program joins them, against the server stand-in run in-process: a tunnel
// round from the main menu records its players and camera into chunks of its game session; the replay list,
// or a replay id, loads them into the game level's replay player. Then the rules the recorder rests on.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Xunit;

public class ReplayTests : GameTest
{
    readonly string server;

    public ReplayTests()
    {
        server = DataPath + "-server";
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Scenes.ServerURL = "http://127.0.0.1:" + port;
        StandInServer.Start(port, server);
        UDPConnection.port = FreePort().ToString(); // a round hosts its game: off the port other games on this machine share
        // The game is told it is on a local network.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        GameController.replayID = null;
        // These statics persist between tests, so each test starts with no replay, no setup and no
        // game session.
        GameController.hasSetup = DataManager.inGame = false;
        EngineHost.LoadScene("Main Menu");
        // Tests need a logged-in player, so the constructor blocks until the data manager has
        // finished and holds a non-empty session id.
        Until(() => DataManager.FinishInit && DataManager.me && DataManager.me.sessionID != "", "a session id");
    }

    public override void Dispose()
    {
        GameController.replayID = null;
        // The round's hosted game is dropped before the server stops.
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        StandInServer.Stop();
        base.Dispose();
        // An IOException from the delete is caught and ignored.
        try { Directory.Delete(server, true); } catch (IOException) { }
    }

    static void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }
    static GUIScreen Current { get { return GUIController.me.currentScreen; } }

    /// <summary>
    /// Reads the server's replay.json store. It takes each entry's _source, keeps the chunks of the
    /// given game session and sorts them by their order field. With no file yet it returns an empty
    /// array, so it can be polled before the first upload.
    /// </summary>
    JsonObject[] Chunks(string gameSession)
    {
        string file = Path.Combine(server, "docs", "replay.json");
        if (!File.Exists(file)) return new JsonObject[0];
        return JsonNode.Parse(File.ReadAllText(file)).AsObject().Select(kv => kv.Value["_source"].AsObject())
            .Where(c => (string)c["game_session_id"] == gameSession).OrderBy(c => (int)c["order"]).ToArray();
    }

    // A tunnel round from the main menu, its recording sent in two chunks at least; back in the main menu.
    string RecordARound()
    {
        Run("click go");
        Until(() => Current == BeginScreen.me, "the begin screen");
        Run("click begin");
        Until(() => DataManager.inGame, "the game session");
        string id = DataManager.me.gameSessionID;
        // Two syncs 100 frames apart each send what was recorded since the last one, which gives
        // two chunks at least.
        Frames(100);
        DataManager.me.ForceSync();
        Frames(100);
        DataManager.me.ForceSync();
        Until(() => Chunks(id).Length >= 2, "two chunks");
        // The game's statics are reset as in the constructor, then the test leaves the round for
        // the main menu.
        GameController.hasSetup = false;
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        EngineHost.LoadScene("Main Menu");
        Frames(2);
        return id;
    }

    /// <summary>
    /// Returns the time of the last key on the x curve of the named object's first attribute.
    /// </summary>
    static float LastKey(JsonObject chunk, string name)
    {
        return (float)chunk["data"][name]["attrDatas"][0]["x"]["keys"].AsArray().Last()["time"];
    }

    [Fact]
    public void ARoundSendsItsPlayersAndCameraInChunksThatJoinInTime()
    {
        string id = RecordARound();
        JsonObject[] chunks = Chunks(id);
        // The keys are sorted, so the check does not depend on the JSON order.
        Assert.Equal(new[] { "architect", "camera", "runner" }, chunks[0]["data"].AsObject().Select(kv => kv.Key).OrderBy(k => k));
        float firstOfSecond = (float)chunks[1]["data"]["architect"]["attrDatas"][0]["x"]["keys"][0]["time"];
        // The second chunk starts no earlier than the first chunk ends, and at most 0.1 s after
        // it.
        Assert.InRange(firstOfSecond - LastKey(chunks[0], "architect"), 0f, 0.1f);
        Assert.True(Directory.GetFiles(Path.Combine(DataPath, "replay"), "*.json").Length >= 2); // kept by server id
        foreach (string name in new[] { "architect", "camera", "runner" }) // the dummies' roots ride their balls, the view follows
        {
            // The z keys of every chunk are joined. Over a round each object must cover more than
            // 20 units in z.
            float[] z = chunks.SelectMany(c => c["data"][name]["attrDatas"][0]["z"]["keys"].AsArray()).Select(k => (float)k["value"]).ToArray();
            Assert.True(z.Max() - z.Min() > 20f, name + " keys at z " + z.Min() + " to " + z.Max());
        }
    }

    [Fact]
    public void PickingASessionAndReplayPlaysItsChunksInTheGameLevel()
    {
        string id = RecordARound();
        Run("click replay");
        Until(() => GameObject.Find("recording 0"), "the list");
        // The first click selects the first session in the list, and the second starts its replay.
        Run("click recording 0", "click replay");
        Until(() => Application.loadedLevelName == "TedBrush" && Current == PlayRecordingScreen.me, "the replay player");
        Assert.Equal(id, GameController.replayID);
        // The slider spans the whole recording, ending at the last architect key of the last
        // chunk, to 3 decimal places.
        Assert.Equal(LastKey(Chunks(id).Last(), "architect"), PlayRecordingScreen.me.TimeSlider.maxValue, 3);
        // Reached from the menu, the player shows the main menu ingress. Loaded by id, it shows
        // the web ingress instead.
        Assert.True(PlayRecordingScreen.me.ingressGUIMainMenu.activeSelf);
        Assert.Equal(new[] { "architect", "camera", "runner" }, SceneController.sceneObjects.Select(o => o.saveName).OrderBy(n => n));
        SceneObject architect = SceneController.sceneObjects.First(o => o.saveName == "architect");
        ArchitectBall ball = architect.GetComponentInChildren<ArchitectBall>();
        Assert.False(ball.enabled); // it follows the recording, it flies not
        Frames(25);
        // The architect's recorded z at the current global time. The ball must be within 10 units
        // of it, so it is shown where the recording puts it.
        float recorded = architect.myORecord.attrDatas[0].z.Evaluate(TimeRecordController.me.globalTime);
        Assert.True(recorded > 50f);
        Assert.InRange(ball.transform.position.z, recorded - 10f, recorded + 10f);
    }

    [Fact]
    public void TheReplayPlayerPlaysFasterRewindsPicksAnObjectAndGoesBackToTheMenu()
    {
        DataManager.me.LoadReplayById(RecordARound()); // as --replay does
        Until(() => Current == PlayRecordingScreen.me, "the replay player");
        Assert.True(PlayRecordingScreen.me.ingressGUIWeb.activeSelf);
        Run("click playBackSpeedPlus", "click playBackSpeedPlus");
        // Two presses of plus from the start speed give 300%.
        Assert.Equal("Speed: 300%", PlayRecordingScreen.me.playSpeedDisplay.text);
        Run("click beginningOfTime");
        Assert.Equal(0f, TimeRecordController.me.globalTime);
        Run("click play"); // once
        float time = TimeRecordController.me.globalTime;
        Frames(10);
        // At triple speed, 0.6 s over 10 frames is 0.02 s of recording for each frame at normal
        // speed.
        Assert.Equal(time + 0.6f, TimeRecordController.me.globalTime, 3);
        Run("click play");
        time = TimeRecordController.me.globalTime;
        Frames(10);
        Assert.Equal(time, TimeRecordController.me.globalTime); // paused
        Run("click sceneObject 1"); // the rows: null, then the objects
        Assert.Same(SceneController.sceneObjects[0].transform, MouseOrbit.me.target);
        Assert.Same(SceneController.sceneObjects[0], SceneObjectViewer.me.currentSceneObject);
        Transform cam = SceneObjectViewer.me.transform, viewed = SceneController.sceneObjects[0].transform;
        Vector3 offset = cam.position - viewed.position;
        // Holding W for ten waits moves the replay camera more than 5 units relative to the viewed
        // object.
        Run("hold W", "wait 10", "release W");
        Assert.True(Vector3.Distance(offset, cam.position - viewed.position) > 5f); // the replay camera moves round the object
        Run("click sceneObject 0", "click sceneObject 0"); // null: none viewed, twice
        Assert.Null(SceneObjectViewer.me.currentSceneObject);
        Run("click sceneObject 2");
        // Choosing another object leaves one MouseOrbit on the main camera, not one more for each
        // choice.
        Assert.Single(Camera.main.GetComponents<MouseOrbit>());
        Run("click mainMenu");
        Until(() => Application.loadedLevelName == "Main Menu", "the main menu");
        // Leaving the replay clears the replay id.
        Assert.Null(GameController.replayID);
    }

    [Fact]
    public void TheReplayListWithNoServerStopsItsSpinner()
    {
        StandInServer.Stop();
        Run("click replay");
        // The list request fails with no server, and the test waits until the spinner's clone is
        // gone.
        Until(() => !GameObject.Find("LoadingIndicator(Clone)"), "the spinner to stop");
        // Reads LoadingIndicator's private static field indicator by reflection. A Unity object
        // converts to true only while it exists.
        var spinner = (GameObject)typeof(LoadingIndicator).GetField("indicator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.True(spinner); // it was shown
        Assert.Same(SelectRecordingScreen.me, Current);
    }

    [Fact]
    public void AGameSessionWithNoChunksShowsTheNoReplayDataDialog()
    {
        // A session is opened with no recording sent, so loading it by id finds no chunks.
        DataManager.me.InitGameSession("TUNNEL");
        Until(() => DataManager.inGame, "the game session");
        DataManager.me.LoadReplayById(DataManager.me.gameSessionID);
        Until(() => DialogOverlayScreen.me && DialogOverlayScreen.me.dialogText.text == DialogMessages.NoReplayDataFound.message, "the dialog");
        Assert.Equal("TedBrush", Application.loadedLevelName);
    }

    /// <summary>
    /// Records the name of each event it fires instead of acting on it, so the test can check the
    /// order and the count.
    /// </summary>
    class Firing : OrientationRecorder
    {
        public readonly System.Collections.Generic.List<string> fired = new System.Collections.Generic.List<string>();
        public override void EventSwitch(string attr, DataStore data) { fired.Add(attr); }
    }

    [Fact]
    public void RecorderKeysFromItsStartAndFiresEachEventOnceInTimeOrder()
    {
        var clock = Add<TimeRecordController>();
        clock.globalTime = 2f;
        var recorder = Add<Firing>();
        TimeRecordController.AddOrientationRecorder(recorder.gameObject);
        Frames(10);
        // The clock stands at 2 s when the recorder is added, so its first key falls between 2 and
        // 2.05 s.
        Assert.InRange(recorder.attrDatas[0].x.keys[0].time, 2f, 2.05f);
        foreach (float t in new[] { 1f, 3f, 2f, 0f })
            recorder.AddEvent(t, t.ToString(), new DataStore());
        // Events are added at 1, 3, 2 and 0 s and are expected back sorted by time.
        Assert.Equal(new[] { 0f, 1f, 2f, 3f }, recorder.eventTimes);
        clock.ReplayRecordings(true);
        Frames(200);
        // Seeking back to 1.5 s makes the events at 2 and 3 s fire again. Seeking to 10 s adds
        // nothing, so six firings are expected in total.
        clock.TimeSeek(1.5f); // rewind: the later ones fire again
        Frames(100);
        clock.TimeSeek(10f); // past the end: nothing left to fire
        Frames(2);
        Assert.Equal(new[] { "0", "1", "2", "3", "2", "3" }, recorder.fired);
        recorder.ClearRecording();
        Assert.Empty(recorder.eventTimes);

        JSONObject twice = JSONObject.Create("{\"attrs\":[\"pos\",\"pos\"],\"attrDatas\":[" + Curve(0f) + "," + Curve(1f) + "]}");
        recorder.LoadRecording(twice);
        // The duplicate attribute pos is kept once. Its keys are joined: the curve at 0 has keys
        // at 0 and 0.5, the curve at 1 has keys at 1 and 1.5, which makes four.
        Assert.Equal((1, 1), (recorder.attrs.Count, recorder.attrDatas.Count));
        Assert.Equal(4, recorder.attrDatas[0].x.keys.Length);
    }

    [Fact]
    public void TheLevelsSnapshotLoadsBackAndClearingTheSceneReplacesItsObjects()
    {
        EngineHost.LoadScene("TedBrush");
        Frames(5);
        Assert.StartsWith("[{\"camera\":", PlayerPrefs.GetString("theSave")); // taken once the camera registered
        string rec = "{\"attrs\":[\"pos\"],\"attrDatas\":[" + Curve(0f) + "]}";
        SceneController.me.LoadObjectRecordings("{\"thing\":" + rec + ",\"runner3\":" + rec + "}"); // a SceneObject's own type: no prefab, left out
        SceneObject runner = SceneController.sceneObjects.Last();
        Assert.Equal(("runner3", "runner"), (runner.saveName, runner.saveType));
        // The scene's own save is loaded back with true. The old runner object is destroyed, and
        // the list holds fresh objects of the same names.
        SceneController.me.LoadObjectRecordingJSON(SceneController.me.SaveObjectRecordings(), true);
        Assert.False(runner);
        Assert.Equal(new[] { "camera", "runner3" }, SceneController.sceneObjects.Select(o => o.saveName));
    }

    [Fact]
    public void OnlyCollectedPickupsCountAndASessionWithNoTypeStillReplays()
    {
        var pickup = Add<Pickup>();
        var round = new PlayerRound();
        round.pickupRecords.Add(new PickupRecord(pickup));
        pickup.collected = true;
        round.pickupRecords.Add(new PickupRecord(pickup));
        // Of the two records of the same pickup, only the one added after it was marked collected
        // counts.
        Assert.Equal(1, round.NPickupsCollected(pickup.effectType));
        // Arguments with only an id and no type still set the replay id and load the game level.
        SelectRecordingScreen.StartReplay(new ReplayArguments { id = "x" });
        Frames(2);
        Assert.Equal(("x", "TedBrush"), (GameController.replayID, Application.loadedLevelName));
    }

    /// <summary>
    /// Builds one attribute's data: x, y and z curves, each with two keys of value 0, at t and at t
    /// + 0.5.
    /// </summary>
    static string Curve(float t)
    {
        string key = "{\"keys\":[{\"time\":" + t + ",\"value\":0},{\"time\":" + (t + 0.5f) + ",\"value\":0}]}";
        return "{\"i\":0,\"x\":" + key + ",\"y\":" + key + ",\"z\":" + key + "}";
    }
}
