// The data service against the server stand-in (stubs/Server) run in-process on a free loopback port: the
// "Main Menu" scene boots DataManager as the start program does, frames are stepped until the HTTP work is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Xunit;

public class DataServiceTests : GameTest
{
    readonly string server;
    readonly int port;
    static readonly string Hex = "5eb65d433a752f20d1da4eb86c784c8a"; // MD5 of "secret"

    public DataServiceTests()
    {
        server = DataPath + "-server";
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Scenes.ServerURL = "http://127.0.0.1:" + port;
        Scenes.GitHash = "headless";
        // The one stored user gets id 1, so the anonymous user the device makes on its first boot
        // gets 2, as the boot and login tests check.
        StandInServer.AddUser(server, "a@b.c", "secret");
        StandInServer.Start(port, server);
        // User info, reachability and the in-game flag are static and would otherwise carry over
        // from the previous test.
        UserInfo.id = UserInfo.email = UserInfo.hashedPassword = UserInfo.username = null;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        DataManager.inGame = false;
    }

    /// <summary>
    /// The server stops before the base teardown. Deleting its folder ignores IOException, which
    /// also covers a folder never made, since DirectoryNotFoundException derives from it.
    /// </summary>
    public override void Dispose()
    {
        StandInServer.Stop();
        base.Dispose();
        try { Directory.Delete(server, true); } catch (IOException) { }
    }

    static DataManager Data { get { return DataManager.me; } }

    /// <summary>
    /// Restarts the engine and loads the menu scene, which boots the data manager. Online, it waits
    /// for a non-empty server session id. Offline, it waits for a cached local session number above
    /// 0.
    /// </summary>
    static DataManager Boot(bool online = true)
    {
        EngineHost.Reset();
        Scenes.Register();
        EngineHost.LoadScene("Main Menu");
        if (online) Until(() => DataManager.FinishInit && Data && Data.sessionID != "", "a session id");
        else Until(() => DataManager.FinishInit && Data && Data.localSessionID > 0, "a cached session");
        return Data;
    }

    // The documents the stand-in keeps of a type, as {id: source}.
    Dictionary<string, JsonObject> Docs(string type)
    {
        string file = Path.Combine(server, "docs", type + ".json");
        if (!File.Exists(file)) return new Dictionary<string, JsonObject>();
        return JsonNode.Parse(File.ReadAllText(file)).AsObject().ToDictionary(kv => kv.Key, kv => kv.Value["_source"].AsObject());
    }

    /// <summary>
    /// Each stored event document holds a batch under "event". The batches of one session are
    /// flattened in the order the file lists them, which the sync test compares in order.
    /// </summary>
    IEnumerable<JsonObject> Events(string sessionID)
    {
        return Docs("event").Values.Where(e => (string)e["session_id"] == sessionID).SelectMany(e => e["event"].AsArray().Select(x => x.AsObject()));
    }

    /// <summary>
    /// The game's cache folder; records wait under &lt;type&gt;/local until uploaded, as the sync
    /// and upload tests check.
    /// </summary>
    static string Local(string path) { return Path.Combine(Application.persistentDataPath, path); }

    [Fact]
    public void BootMakesTheFoldersAndRegistersDeviceSettingsAndSession()
    {
        DataManager data = Boot();
        // Each group's local cache folder exists after the first boot, before any record is saved.
        foreach (string type in new[] { "session", "frame", "replay", "lists" })
            Assert.True(Directory.Exists(Local(type + "/local")), type + "/local");
        Assert.Equal(10, data.groupDict.Count);

        // The session document is keyed by the id the game got back, so the lookup itself checks
        // that id.
        JsonObject session = Docs("session")[data.sessionID];
        string anonymous = PlayerPrefs.GetString(PlayerPrefsKeys.userID);
        Assert.Equal("2", anonymous); // the device's own user, after the stored one
        Assert.Equal(anonymous, (string)session["userID"]);
        Assert.Equal("headless", (string)session["hash"]);
        JsonObject device = Docs("device")[SystemInfo.deviceUniqueIdentifier];
        Assert.Equal(UserInfo.username, (string)device["username"]);
        Assert.True(Docs("device_type").ContainsKey((string)device["type"]));
        // The session names a settings document that exists on the server, and the local settings
        // file with that id records this session.
        string settings = (string)session["settings"];
        Assert.True(Docs("settings").ContainsKey(settings));
        Assert.Contains(data.sessionID, File.ReadAllText(Local("settings/" + settings + ".json")));

        // A second boot: the device is known, its name is read back, and no second device is made.
        string name = UserInfo.username;
        UserInfo.username = null;
        data = Boot();
        Assert.Equal(name, UserInfo.username);
        Assert.Single(Docs("device"));
        // Each boot registers a session: two boots, two session documents.
        Assert.Equal(2, Docs("session").Count);
    }

    [Fact]
    public void VersionCheckWantsAnUpdateOnlyWhenTheNewestBuildDiffers()
    {
        // The newest build is "newer" while the game runs as "headless", so the check must ask for
        // an update.
        StandInServer.AddBuild(server, "newer", "1.2", "fixes");
        // Each poll boots again and reads needUpdate from the new manager; the wait ends at the
        // first boot where it is true.
        Until(() => Boot().needUpdate, "the version check");
        Assert.Equal(DialogMessages.newVersion.title, DialogOverlayScreen.me.titleText.text);
        // ok2 is the dialog's Download button; the opened URL carries the platform and the newest
        // build's id.
        Program.Run("click ok2"); // Download
        Assert.Equal(Scenes.ServerURL + "/gimbalcop/controllers/users.php?action=goto_download&platform=linux&id=newer", Application.openedURLs.Last());
        Scenes.GitHash = "newer";
        DataManager data = Boot();
        // With the hash equal to the newest build, 20 frames pass with neither the flag nor the
        // dialog.
        Frames(20);
        Assert.False(data.needUpdate);
        Assert.False(DialogOverlayScreen.me.gameObject.activeSelf);
    }

    [Fact]
    public void LoginRegistersANewSessionForTheUserAndAWrongPasswordKeepsTheDeviceUser()
    {
        DataManager data = Boot();
        string first = data.sessionID;

        // A wrong password still ends in a new session, but under the device's user 2, not the
        // stored user.
        data.Login("a@b.c", "0000");
        Until(() => data.sessionID != "" && data.sessionID != first, "a session after the wrong login");
        Assert.Equal("2", (string)Docs("session")[data.sessionID]["userID"]);

        string second = data.sessionID;
        data.Login("a@b.c", Hex);
        Until(() => data.sessionID != "" && data.sessionID != second, "a session after the login");
        // The right hash logs in as user 1, and that id is also written to the prefs.
        Assert.Equal("1", (string)Docs("session")[data.sessionID]["userID"]);
        Assert.Equal("1", PlayerPrefs.GetString(PlayerPrefsKeys.userID));

        // one sync loop goes on, every 5 s of game time
        float start = Time.time;
        Func<int> syncs = () => Docs("frame").Values.Count(f => (string)f["session_id"] == data.sessionID);
        Until(() => Time.time - start > 10.5f && syncs() >= 3, "three syncs");
        Frames(20);
        // Exactly three after the wait and 20 more frames, so three sessions and two logins leave
        // a single loop running.
        Assert.Equal(3, syncs());
    }

    [Fact]
    public void SyncSendsFramesWarningsErrorsAndEventsOnce()
    {
        DataManager data = Boot();
        // A warning and an error logged through Debug become error records; the quote checks that
        // the message comes through as written.
        Debug.LogWarning("careful");
        Debug.LogError("broken \"x\"");
        data.LogEvent("StartGame");
        data.LogEvent("Pick", new Dictionary<string, string> { { "what", "apple" } });
        // The pause message logs a pause event, and the wait lasts until that event is stored on
        // the server.
        data.gameObject.SendMessage("OnApplicationPause", true);
        Until(() => Events(data.sessionID).Any(e => (string)e["id"] == "pause"), "the events");

        List<JsonObject> events = Events(data.sessionID).ToList();
        // Each of the three events arrives once and in order, and Pick keeps its parameter.
        Assert.Equal(new[] { "StartGame", "Pick", "pause" }, events.Select(e => (string)e["id"]));
        Assert.Equal("apple", (string)events[1]["params"]["what"]);
        string errors = string.Join(",", Docs("error").Values.Where(e => (string)e["session_id"] == data.sessionID).Select(e => (string)e["error"]));
        // Each record reads "Warning" or "Error" and a number, then the message, each line ended
        // by CR LF; joined with commas, the error comes second.
        Assert.Matches("^Warning [0-9.]+\r\ncareful\r\n", errors);
        Assert.Matches(",Error [0-9.]+\r\nbroken \"x\"\r\n", errors);
        JsonObject[] frames = Docs("frame").Values.Where(f => (string)f["session_id"] == data.sessionID).ToArray();
        Assert.NotEmpty(frames);
        Assert.All(new[] { "order", "counts", "times", "rends", "tris", "verts" }, k => Assert.NotNull(frames[0][k]));
        // Sent frames leave nothing in the local cache.
        Assert.Empty(Directory.GetFiles(Local("frame/local")));
    }

    [Fact]
    public void TheSettingsGearSpinsWhileASyncIsUnderway()
    {
        Boot();
        // The settings button's RotateOnRender flag is raised while a sync is underway.
        RotateOnRender gear = MainMenuGUI.me.settingsButton.GetComponent<RotateOnRender>();
        Until(() => gear.rotate, "a sync");
        Until(() => !gear.rotate, "the end of the sync");
        // The gear has turned by the time the flag drops.
        Assert.NotEqual(Quaternion.identity, gear.transform.rotation);
    }

    [Fact]
    public void ReplaysListTheDevicesGameSessionsFromTheServer()
    {
        DataManager data = Boot();
        // This game session is the device's only recording; its list entry ends with the scene and
        // a length of 0.00 s.
        data.InitGameSession("TUNNEL");
        Until(() => DataManager.inGame, "the game session");
        // The replay button opens the recording list, which fills in once the server answers.
        Program.Run("click replay");
        Assert.Same(SelectRecordingScreen.me, GUIController.me.currentScreen);
        Until(() => GameObject.Find("recording 0"), "the list");
        Assert.Matches(" Main Menu 0.00 sec$", GameObject.Find("recording 0").GetComponent<TextMesh>().text);
        Assert.Null(GameObject.Find("recording 1"));
    }

    [Fact]
    public void QuitIsHeldForALastSyncWithAQuitEvent()
    {
        DataManager data = Boot();
        // Quit is held at first: QuitRequested stays false until the last sync is done, and that
        // sync stores a quit event.
        EngineHost.Quit();
        Assert.False(EngineHost.QuitRequested);
        Until(() => EngineHost.QuitRequested, "the quit");
        Until(() => Events(data.sessionID).Any(e => (string)e["id"] == "quit"), "the quit event stored");
    }

    [Fact]
    public void NoConnectionSkipsRequestsUntilTheRecheckFindsOne()
    {
        DataManager data = Boot();
        Application.internetReachability = NetworkReachability.NotReachable;
        // With no connection, DoRequest fails at once through its failure callback with "No
        // connection", before any frame passes.
        data.SetNoConnection();
        Assert.False(data.HasConnection);
        string failure = null;
        data.DoRequest(Scenes.ServerURL + "/production/device/x", null, r => failure = "answered", r => failure = r, "GET");
        Assert.Equal("No connection", failure);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Once the network is reachable again, 800 frames are enough for the recheck to restore
        // the connection.
        Frames(16 * 50);
        Assert.True(data.HasConnection);
    }

    [Fact]
    public void GameSessionStartsWithItsSettingsAndEndsWithTheHighScoreAndIsReplayedById()
    {
        DataManager data = Boot();
        GameController.replayID = "none";
        // A SnakeLevel named "Level 2" makes the game session record that level instead of the
        // scene.
        new GameObject("Level 2").AddComponent<SnakeLevel>();
        data.InitGameSession("SNAKE_JAM");
        Until(() => DataManager.inGame, "the game session");
        string id = data.gameSessionID;
        JsonObject session = Docs("game_session")[id];
        Assert.Equal(("SNAKE_JAM", "Level 2", data.sessionID), ((string)session["type"], (string)session["level"], (string)session["session_id"]));
        // The game settings are a stored document of their own, named by the session.
        Assert.True(Docs("game_settings").ContainsKey((string)session["game_settings"]));

        GameController.CurrentRound = new RoundRecord();
        // Ending with score 12 stores a high score linked to the session, sets its length and
        // makes it the last replay.
        data.EndGameSession(JSONObject.Create(h => h.AddField("score", 12)));
        Until(() => !DataManager.inGame, "the end of the game session");
        Assert.Equal(id, DataManager.LastReplayID);
        Assert.Contains(Docs("high_score").Values, h => (int)h["score"] == 12 && (string)h["game_session_id"] == id);
        Assert.NotNull(Docs("game_session")[id]["length"]);

        // Loading by id restores the mode and the level; replayID is static and is cleared at the
        // end.
        data.LoadReplayById(id);
        Until(() => GameController.replayID == id, "the replay");
        Assert.Equal(("SNAKE_JAM", "Level 2"), (GameController.gameMode.ToString(), SnakeJam.nextLevelToLoad));
        GameController.replayID = null;
    }

    [Fact]
    public void OutsideASnakeLevelTheGameSessionNamesTheScene()
    {
        DataManager data = Boot();
        data.InitGameSession("TUNNEL");
        Until(() => DataManager.inGame, "the game session");
        // Without a SnakeLevel, the level field falls back to the scene name.
        Assert.Equal("Main Menu", (string)Docs("game_session")[data.gameSessionID]["level"]);
    }

    [Fact]
    public void OfflineTheSessionAndRecordsAreCachedAndUploadedWithServerIdsOnTheNextBoot()
    {
        // Offline from the start: the pref userID 7 must reach the server with the cached session
        // later.
        StandInServer.Stop();
        PlayerPrefs.SetString(PlayerPrefsKeys.userID, "7");
        DataManager data = Boot(false);
        data.Login("a@b.c", Hex);
        data.LogEvent("offline");
        data.InitGameSession("TUNNEL");
        Until(() => DataManager.inGame, "the cached game session");
        GameController.CurrentRound = new RoundRecord();
        data.EndGameSession(JSONObject.Create(h => h.AddField("score", 3)));
        Until(() => !DataManager.inGame, "the cached high score");
        // Each cached record is file 1 of its group, and logging in offline left the session's
        // user at 7.
        Assert.Contains("\"userID\":\"7\"", File.ReadAllText(Local("session/local/1.json")));
        Assert.True(File.Exists(Local("game_session/local/1.json")));
        Assert.True(File.Exists(Local("high_score/local/1.json")));
        Assert.NotEmpty(Directory.GetFiles(Local("event/local")));
        // a record of a session that is not cached any more stays behind
        File.WriteAllText(Local("frame/local/99.json"), "{\"local_session_id\":99,\"order\":0,\"localID\":99}");

        StandInServer.Start(port, server);
        // On the next boot with the server up, the cache is uploaded and its local ids are
        // replaced by server ids.
        data = Boot();
        Until(() => Docs("high_score").Count > 0, "the upload");
        string game = Docs("game_session").Keys.Single();
        string session = (string)Docs("game_session")[game]["session_id"];
        // The uploaded session keeps user 7, and the high score points at the server ids of both
        // its game session and its session.
        Assert.Equal("7", (string)Docs("session")[session]["userID"]);
        JsonObject high = Docs("high_score").Values.Single();
        Assert.Equal((game, session), ((string)high["game_session_id"], (string)high["session_id"]));
        Assert.Contains(Events(session), e => (string)e["id"] == "offline");
        // No uploaded frame still carries a local session number.
        Assert.DoesNotContain(Docs("frame").Values, f => f["local_session_id"] != null);
        Assert.False(File.Exists(Local("session/local/1.json")));
        // The uploaded session's cache file is removed; frame 99, whose session was never cached,
        // is kept.
        Assert.True(File.Exists(Local("frame/local/99.json")));
    }

    [Fact]
    public void UploadedHighScoresAndReplayChunksLeaveTheCache()
    {
        StandInServer.Stop();
        DataManager data = Boot(false);
        JSONObject chunk = JSONObject.Create("{\"local_session_id\":1,\"order\":0,\"data\":{}}");
        chunk.Bake(); // as a sync bakes a round's chunk before it caches it
        // The chunk joins the replay cache for local session 1, the session this first offline
        // boot caches.
        data.groupDict["replay"].SaveJSON(chunk);
        GameController.CurrentRound = new RoundRecord();
        data.EndGameSession(JSONObject.Create(h => h.AddField("score", 3)));
        Until(() => File.Exists(Local("high_score/local/1.json")), "the cached high score");

        StandInServer.Start(port, server);
        Boot();
        Until(() => Directory.GetFiles(Local("replay")).Length > 0, "the chunk saved again with its server id");
        // After the upload, the chunk is saved again under its server id, and both local caches
        // are empty.
        Assert.Equal(Docs("replay").Keys.Single() + ".json", Path.GetFileName(Directory.GetFiles(Local("replay")).Single()));
        Assert.Empty(Directory.GetFiles(Local("replay/local")));
        Assert.Empty(Directory.GetFiles(Local("high_score/local")));
    }

    [Fact]
    public void CachedRecordsOutliveABootThatFindsNoServer()
    {
        StandInServer.Stop();
        Boot(false);
        // A second offline boot caches session 2 and keeps session 1; 100 frames later both files
        // remain.
        Boot(false);
        Frames(100);
        Assert.True(File.Exists(Local("session/local/1.json")));
        Assert.True(File.Exists(Local("session/local/2.json")));
    }

    [Fact]
    public void RecordsAreNumberedNeverOverwrittenAndListed()
    {
        DataManager data = Boot();
        DataGroup frames = data.groupDict["frame"];
        frames.SaveJSON(JSONObject.Create("{\"a\":1}"));
        frames.SaveJSON(JSONObject.Create("{\"a\":2}"));
        // Each save adds the next localID to the record and names the file by it: 1, then 2.
        Assert.Equal("{\"a\":1,\"localID\":1}", File.ReadAllText(Local("frame/local/1.json")));
        Assert.Equal("{\"a\":2,\"localID\":2}", File.ReadAllText(Local("frame/local/2.json")));
        // SaveString does not replace an existing file, so the first record reads back unchanged.
        DataManager.SaveString(Local("frame/local/1.json"), "other");
        Assert.Equal("{\"a\":1,\"localID\":1}", DataManager.ReadString(Local("frame/local/1.json")));

        data = Boot(); // the lists are saved anew at each boot
        // Each group's list file names the group and lists the localIDs of its cached records;
        // after the reboot the counter resumes at 2.
        JSONObject list = JSONObject.Create(File.ReadAllText(Local("lists/frame Local.list")));
        Assert.Equal("frame Local", list["name"].str);
        Assert.Equal(new[] { 1, 2 }, list["list"].list.Select(o => (int)o["localID"].n).OrderBy(n => n));
        Assert.Equal(2, data.groupDict["frame"].lastLocalID);
    }

    [Fact]
    public void LongAndMultibyteRecordsAreReadWhole()
    {
        // 500000 copies of a character that takes two bytes in UTF-8 make a text of over a million
        // bytes.
        string text = "{\"name\":\"" + new string('é', 500000) + "\"}";
        File.WriteAllText(Local("big.json"), text);
        // ReadStringAsync yields as it reads; its last value must be the whole text.
        Assert.Equal(text, DataManager.ReadStringAsync(Local("big.json")).Last());
    }

    [Fact]
    public void ClearLocalDataEmptiesTheFolderAndRemakesTheFolders()
    {
        DataManager data = Boot();
        data.groupDict["event"].SaveJSON(JSONObject.Create("{\"a\":1}"));
        // The clear runs as a coroutine on the manager; it is done once the replay folder exists
        // again and the event record is gone.
        data.StartCoroutine(DataManager.ClearLocalData());
        Until(() => Directory.Exists(Local("replay/local")) && !File.Exists(Local("event/local/1.json")), "the folders");
        // The stored prefs file is deleted too.
        Assert.False(File.Exists(Local("playerprefs.txt")));
    }

    [Fact]
    public void AServerBackMidRunTakesTheCachedSessionAndUploadsTheCacheBeforeNewRecords()
    {
        StandInServer.Stop();
        DataManager data = Boot(false);
        data.LogEvent("offline");
        data.InitGameSession("TUNNEL"); // no session registered yet: the game session is cached too
        Until(() => DataManager.inGame, "the cached game session");
        // The server comes back mid-run, without a reboot; the recheck registers the cached
        // session and takes its server id.
        StandInServer.Start(port, server);
        Until(() => data.sessionID != "", "the recheck");
        // The server holds one session only: the cached one, not a new one.
        Assert.Equal(data.sessionID, Docs("session").Keys.Single());
        string settings = Directory.GetFiles(Local("settings")).Single();
        // The settings file is rewritten with the server session id in place of the local one.
        Assert.DoesNotContain("local_session_id", File.ReadAllText(settings));
        data.LogEvent("online");
        // Once the new event is stored, the game session and every uploaded record name the server
        // session.
        Until(() => Events(data.sessionID).Any(e => (string)e["id"] == "online"), "the next sync");
        Assert.Equal(data.sessionID, (string)Docs("game_session").Values.Single()["session_id"]);
        foreach (string type in new[] { "frame", "event", "game_session" })
            Assert.DoesNotContain(Docs(type).Values, d => d["local_session_id"] != null);
    }

    [Fact]
    public void RechecksWhileTheServerIsDownCacheNoErrorRecords()
    {
        StandInServer.Stop();
        DataManager data = Boot(false);
        float start = Time.time;
        // More than 35 s of game time with the server down covers the rechecks.
        Until(() => Time.time - start > 35, "two rechecks", 60);
        data.ForceSync(); // the run's warnings are cached as an error record
        string errors = string.Concat(Directory.GetFiles(Local("error/local")).Select(File.ReadAllText));
        Assert.Contains("Connection refused", errors); // the start's own
        // The failed rechecks add no error text of their own to the cache.
        Assert.DoesNotContain("syncLocal", errors);
        Assert.DoesNotContain("referenced but not found", errors);
    }

    [Fact]
    public void AnOfflineClearFromTheSettingsRemakesEveryFolderAndCachesTheSessionAgain()
    {
        StandInServer.Stop();
        DataManager data = Boot(false);
        data.groupDict["event"].SaveJSON(JSONObject.Create("{\"a\":1}"));
        // Opens settings, clears local data, confirms with ok2 and closes settings, all while
        // offline.
        foreach (string click in new[] { "settings", "clearlocal", "ok2", "settingsOk" }) Program.Run("click " + click);
        Until(() => File.Exists(Local("session/local/1.json")), "the session cached again");
        Assert.All(data.groups, g => Assert.True(Directory.Exists(Local(g.type + "/local")), g.type));
        // Clearing resets the counters: the session is cached again as 1, and the event group has
        // no record yet.
        Assert.Equal((1, 0), (data.localSessionID, data.groupDict["event"].lastLocalID));
    }

    [Fact]
    public void ADeviceNamedUsernameGetsAGeneratedNameThatTheSettingsShow()
    {
        Boot();
        string device = Scenes.ServerURL + "/production/device/" + SystemInfo.deviceUniqueIdentifier;
        using (var http = new System.Net.Http.HttpClient())
            http.PostAsync(device + "/_update", new System.Net.Http.StringContent("{\"doc\":{\"username\":\"username\"}}")).Wait();
        Boot();
        // The next boot replaces that name with a generated one and stores it; the game and the
        // settings screen then show that name.
        Until(() => (string)Docs("device")[SystemInfo.deviceUniqueIdentifier]["username"] != "username", "the new name stored");
        Assert.Equal((string)Docs("device")[SystemInfo.deviceUniqueIdentifier]["username"], UserInfo.username);
        Program.Run("click settings");
        Assert.Equal(UserInfo.username, MM_SettingsScreen.me.userName.Text);
    }

    [Fact]
    public void LeavingTheLevelEndsTheGameSessionAndTheAppPauseIsLogged()
    {
        DataManager data = Boot();
        data.InitGameSession("TUNNEL");
        Until(() => DataManager.inGame, "the game session");
        string id = data.gameSessionID;
        // Loading the menu level ends the game session within 2 frames and keeps its id as the
        // last replay.
        Application.LoadLevel(LevelNames.mainMenu);
        Frames(2);
        Assert.Equal((false, id), (DataManager.inGame, DataManager.LastReplayID));
        Program.Run("background");
        Program.Run("foreground");
        // Going to the background and back logs a pause and an unpause under the session, none of
        // them tied to the ended game session.
        Until(() => Events(data.sessionID).Count(e => (string)e["id"] == "pause" || (string)e["id"] == "unpause") == 2, "the pause events");
        Assert.DoesNotContain(Docs("event").Values, e => e["game_session_id"] != null && e.ToJsonString().Contains("pause"));
    }
}
