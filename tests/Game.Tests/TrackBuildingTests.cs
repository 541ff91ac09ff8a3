// The track jobs in "TedBrush" as the start program builds it: the architect picked on the role screen, the
// round begun with Return; the architect's Builder paves as it flies. Then a runner on an architect's track, and
// the game session's track JSON on the server stand-in.
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class TrackBuildingTests : GameTest
{
    public TrackBuildingTests()
    {
        UDPConnection.port = FreePort().ToString(); // the level hosts its game: off the port other games on this machine share
        GameController.hasSetup = false;
        GameController.gameMode = GAME_MODE.FREEFLY; // the architect alone in free flight (the tunnel race brings its own rules and an AI runner)
        EngineHost.LoadScene("TedBrush");
        Frames(3);
        StaticShit.architectDummyPrefab.GetComponentsInChildren<FloaterPopulator>(true)[0].nextRingPathTime = float.MaxValue; // no ring path moves the paver on its own
        Program.Run("click architect");
    }

    public override void Dispose()
    {
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        base.Dispose();
    }

    static void Begin(int frames)
    {
        Program.Run("key Return");
        Frames(frames);
    }

    [Fact]
    public void TheLevelsTrackDataHoldsFiveTypesInDropOrderOverTheTubeKernel()
    {
        TrackData data = TrackData.me;
        Assert.Equal(new[] { "0 Octo", "1 Lava", "2 Western", "3 Spine", "4 Candy" }, data.types.Select(t => t.name));
        TBKernel kernel = data.kernelSetup[0];
        Assert.Equal(new[] { 1, 8, 8, 8 }, kernel.loops.Select(l => l.vertices.Count));
        Assert.Equal(new[] { 4f, 4f, 4f, 0f }, kernel.sectionGaps);
        Assert.Equal(new[] { 0f, 20f, 20f, 20f }, kernel.loops.Select(l => l.width)); // the last ring's too, walked to its last vertex
        Assert.All(kernel.loops.Skip(1), l => Assert.True(l.vertices[0].seamVert && l.vertices[1].localPosition.x > 0f)); // one way round
        Assert.Equal("0 Octo/", data.types[0].root.path);
    }

    [Fact]
    public void TheArchitectPavesTrackAsItFlies()
    {
        Begin(300);
        Paver paver = GameController.MainPaver;
        Assert.Same(ArchitectParts.me.paver, paver);
        Assert.True(paver.coreSpline.length > 500f);
        SRenderer[] pieces = GameObject.Find(Paver.pieceHolderName).GetComponentsInChildren<SRenderer>();
        Assert.Contains(pieces, r => r.myCollider != null && r.gameObject.layer == LayerNames.TERRAIN_LAYER_NUM && r.currMesh.triangles.Length > 0);
        Assert.Contains(pieces, r => r.myCollider == null && r.currMesh.triangles.Length > 0);
    }

    static bool TrackAt(float z)
    {
        RaycastHit hit;
        return Physics.Raycast(new Vector3(0f, 0f, z), Vector3.down, out hit, 20f, LayerNames.TERRAIN_LAYER_MASK);
    }

    [Fact]
    public void ALongTrackIsTrimmedAtMaxLengthAndKeepsGrowing()
    {
        Program.Run("key Return");
        Frames(2);
        Paver paver = GameController.MainPaver;
        paver.maxLength = 200f;
        Frames(1000);
        SLoop spline = paver.coreSpline;
        Assert.Same(spline.begin, spline.vertices[0]);
        Assert.InRange(spline.length - spline.begin.lengthSoFar, 190f, 210f);
        Assert.False(paver.CatchUpLock);
        Assert.True(TrackAt(paver.transform.position.z - 30f));
        Assert.False(TrackAt(spline.begin.position.z - 30f));
    }

    // The spout: the skinned piece from the last laid section to the paving end, its first bone on the end.
    [Fact]
    public void TheSpoutsBonesFollowThePavingEnd()
    {
        Begin(100);
        Paver paver = GameController.MainPaver;
        MeshBuilder builder = paver.builders.Single(b => b.spoutRenderer);
        foreach (int frames in new[] { 0, 100 })
        {
            Frames(frames);
            Assert.Equal(2, builder.spoutLoops.Count);
            Assert.Equal(paver.coreSpline.end.position, builder.spoutRenderer.GetBone(0).position);
            Assert.InRange(builder.spoutRenderer.GetBone(1).position.z, paver.coreSpline.end.position.z - 12f, paver.coreSpline.end.position.z - 1f); // on the last laid section
        }
        Assert.Equal(16, builder.spoutRenderer.tris.Count); // the two rings' quads
    }

    // A spout that starts 22 along, its UV animated: its first loop, laid alone until the track is long enough for the next.
    [Fact]
    public void AnAnimatedSpoutIsLaidFromItsFirstLoop()
    {
        Paver paver = GameController.MainPaver;
        paver.animateSpoutUV = true;
        foreach (SectionInfo section in paver.instructionList[0].chosenSpout.graphics)
            section.transitionIn = 22f;
        Program.Run("key Return");
        Assert.DoesNotContain("Exception", Printed("wait 100"));
        Assert.Equal(2, paver.builders.Single(b => b.spoutRenderer).spoutLoops.Count);
    }

    // The first type's prop, saved to JSON and loaded back (its prefab a scene object): a cube on the first vertex of
    // every motif pass (four loops), under "Prop Holder".
    [Fact]
    public void PropsArePlacedAlongTheTrackUnderThePropHolder()
    {
        Motif root = TrackData.me.types[0].root;
        root.props[0] = new PropData(root.props[0].JSON()) { prefab = root.props[0].prefab };
        Begin(300);
        PropController[] props = GameObject.Find("Prop Holder").GetComponentsInChildren<PropController>();
        Assert.True(props.Length > 20);
        Assert.All(props.Skip(1).Zip(props.Skip(2)), p => Assert.Equal(16f, p.Second.transform.position.z - p.First.transform.position.z, 3)); // the first pass five loops
        Assert.All(props, p => Near(new Vector3(0f, 10f, p.transform.position.z), p.transform.position)); // the tube's top vertex
        Assert.All(props, p => Assert.Equal(Vector3.one, p.transform.localScale));
        Assert.All(props.Zip(props.Skip(1)), p => Assert.NotSame(p.First.renderer.material.mainTexture, p.Second.renderer.material.mainTexture)); // alternated
        Assert.Contains(GameController.MainPaver.coreSpline.vertices.SelectMany(v => v.trackLoops), l => l.props.Contains(props[1].gameObject));
    }

    // Switched to a type and back, each with its own spout (the other type's of one loop, one bone): the spouts change
    // over as the track grows.
    [Fact]
    public void ASwitchAwayAndBackKeepsPavingAndBringsTheSpoutBack()
    {
        foreach (SectionInfo section in TrackData.me.types[4].spouts[0].graphics) section.loops = section.loops.Take(1).ToArray();
        Begin(100);
        Paver paver = GameController.MainPaver;
        foreach (int type in new[] { 4, 0 })
        {
            ArchitectParts.RPC_SwitchTrack(type);
            Frames(300);
        }
        Frames(600);
        Assert.False(paver.CatchUpLock);
        Assert.True(TrackAt(paver.transform.position.z - 30f));
        MeshBuilder builder = paver.builders.Single(b => b.spoutRenderer);
        Assert.Equal(2, builder.spoutLoops.Count);
        Assert.Equal(paver.coreSpline.end.position, builder.spoutRenderer.GetBone(0).position);
    }

    // Switched on again before the first switch's queued instructions are laid: the new ones follow the one being laid.
    [Fact]
    public void ASecondSwitchMeasuresOnFromTheInstructionBeingLaid()
    {
        Begin(100);
        Paver paver = GameController.MainPaver;
        ArchitectParts.RPC_SwitchTrack(4);
        ArchitectParts.RPC_SwitchTrack(1);
        MotifInstruction at = paver.instructionList[paver.instructionPointer], next = paver.instructionList[paver.instructionPointer + 1];
        Assert.Equal(at.distance + next.Length * next.Motif.Scale.z * paver.trackScale.z, next.distance, 3);
    }

    [Fact]
    public void EachPassOfAMotifIsAsLongAsItsOwnRepeatCount()
    {
        Motif root = TrackData.me.types[0].root;
        root.low = 1;
        root.high = 9;
        Begin(300);
        Assert.All(GameController.MainPaver.instructionList, i => Assert.Equal(i.counter.choice * root.SimpleLength, i.Length, 3));
    }

    [Fact]
    public void ARandomMotifDrawsEachOfItsLoops()
    {
        TrackData.me.types[0].root.switchType = Motif.SwitchType.RANDOM;
        GameController.MainPaver.Reset(true); // its instructions drawn afresh
        Begin(300);
        Assert.Contains(GameController.MainPaver.coreSpline.vertices.SelectMany(v => v.trackLoops), l => l.type == SLoop.Type.SECTION && l.prototype == TrackData.me.kernelSetup[0].loops[2]);
    }

    // The paver reset twice with a dummy: one dummy, moving as far as its master and laying its own joints.
    [Fact]
    public void AResetPaverKeepsOneDummyThatPavesAsItsMasterMoves()
    {
        Begin(50);
        Paver paver = GameController.MainPaver;
        paver.createDummy = true;
        paver.Reset(true);
        Frames(1);
        paver.Reset(true);
        Frames(100);
        Paver dummy = Object.FindObjectsOfType<Paver>().Single(p => p.master == paver);
        Assert.True(dummy.coreSpline.vertices.Count > 10);
    }

    [Fact]
    public void RemovingTheMiddleUpToTheSplinesEndStopsThere()
    {
        Begin(100);
        SLoop spline = GameController.MainPaver.coreSpline;
        SVertex center = spline.end.previous;
        GameController.MainPaver.RemoveMiddle(center, center.position, 30f);
        Assert.Empty(center.previous.trackLoops);
    }

    [Fact]
    public void TheTrackJsonOfDataWithoutTransitionsHasNone()
    {
        TrackData.me.transitionContainer = null;
        Assert.Empty(TrackData.me.JSON()["transitions"].list);
    }

    // The new type's spout, brought in by a switch, placed as a first spout is: its own material, offset and scale.
    [Fact]
    public void ASwitchedInSpoutHasItsOwnMaterialOffsetAndScale()
    {
        Begin(100);
        Paver paver = GameController.MainPaver;
        paver.offset = Vector3.up;
        Material candy = new Material("") { name = "candy spout" };
        foreach (SectionInfo section in TrackData.me.types[4].spouts[0].graphics)
        {
            section.materialOVR = candy;
            section.offset = Vector3.up * 5f;
            section.scale = Vector3.one * 2f;
        }
        ArchitectParts.RPC_SwitchTrack(4);
        Frames(300);
        SRenderer spout = paver.builders.Single(b => b.spoutRenderer).spoutRenderer;
        Assert.Contains(candy, spout.materials);
        Near(paver.coreSpline.end.position + paver.coreSpline.end.rotation * (Vector3.up * 7f), spout.GetBone(0).position); // the paver's offset scaled 2, then the spout's
    }

    [Fact]
    public void TheSwitchButtonHeldAndLetGoOnItsFanSwitchesTheTrack()
    {
        Begin(50);
        foreach (string c in new[] { "mouse 320 66", "hold Mouse0", "wait 30", "mouse 400 260", "release Mouse0", "wait 100" }) Program.Run(c); // the fan's right: the last type
        Assert.Same(TrackData.me.types[4].root, GameController.MainPaver.instructionList[GameController.MainPaver.instructionPointer].Motif);
    }

    [Fact]
    public void ASwitchChangesTheTrackTypeAndItsLevelsOfDetail()
    {
        Begin(100);
        Paver paver = GameController.MainPaver;
        Motif lava = TrackData.me.types[1].root;
        lava.lodSet = new GameObject("three").AddComponent<LODSet>();
        lava.lodSet.LODLevels = new float[3];
        lava.graphics.Add(new SectionInfo(lava.graphics[1]) { LODLevel = 2 });
        Assert.Equal(Scenes.KernelPath, TrackData.me.JSON()["types"][1]["root"]["gra"][2]["kernel"].str); // the copy saves its kernel
        foreach (int type in new[] { 1, 2 }) // to three levels of detail and back to two
        {
            ArchitectParts.RPC_SwitchTrack(type);
            Frames(150);
            Assert.Same(TrackData.me.types[type].root, paver.instructionList[paver.instructionPointer].Motif);
            Assert.Equal(type == 1 ? 3 : 2, paver.builders.Count);
            Assert.Equal(Enumerable.Range(0, paver.builders.Count), paver.builders.Select(b => b.trackRenderer.LODLevel)); // the highest level's builder goes
            Assert.False(paver.CatchUpLock);
            Assert.True(TrackAt(paver.transform.position.z - 30f));
        }
    }

    [Fact]
    public void KeyKLaysARingPathAheadOfTheArchitect()
    {
        Begin(50);
        Transform parent = ArchitectBall.me.transform.parent;
        float z = parent.position.z;
        Program.Run("key K");
        Frames(1);
        Assert.InRange(parent.position.z, z + 200f, z + 206f); // 200 ahead of its floater, a frame's flight on
        RingPathContainer path = GameObject.Find("Pickup Container").GetComponentInChildren<RingPathContainer>();
        Assert.Equal(5, path.nRingsTotal);
        Frames(160); // 300 units on
        Assert.Equal(1, path.nRingsCollected); // the architect flies through the armed first ring and collects it
    }

    [Fact]
    public void TheDebugViewLabelsEveryKernelVertex()
    {
        EngineHost.LoadScene("Track Debug");
        Frames(2);
        TextMesh[] labels = GameObject.Find("DrawMesh").GetComponentsInChildren<TextMesh>();
        Assert.Equal(1 + 3 * 9, labels.Length);
        Assert.Equal(new Vector3(0f, 0f, 4f), labels.Single(l => l.text == "0").transform.position);
    }

    // A positive speed rides toward the paver: faster than it, a drive-by leaves the end and destroys itself.
    [Fact]
    public void AFollowerFasterThanThePaverLeavesTheSplinesEnd()
    {
        Begin(100);
        SLoop spline = GameController.MainPaver.coreSpline;
        float z = spline.end.previous.position.z;
        SLoopController fast = GameController.AttachObjectToSpline(new GameObject("fast").transform, 300f, spline.end.previous, "DriveBySplineController");
        SLoopController slow = GameController.AttachObjectToSpline(new GameObject("slow").transform, 50f, spline.end.previous, "DriveBySplineController");
        Frames(100);
        Assert.True(fast == null);
        Assert.Same(spline, slow.currentSpline);
        Assert.InRange(slow.transform.position.z, z + 90f, z + 110f);
        Assert.Contains(slow, spline.followers);
    }
}

public class TrackRunnerTests : GameTest
{
    [Fact]
    public void TheRunnerRidesTheArchitectsTrackAndLandsOnIt()
    {
        PlayRound("runner", GAME_MODE.TUNNEL, 0);
        GameController.MyPlayer.character.shieldCount = 100; // the AI architect's drops break on it: the ride alone is looked at
        Frames(400);
        Paver paver = GameController.MainPaver;
        SLoopController sc = GameController.MyPlayer.mySC;
        Assert.Same(paver.coreSpline, sc.currentSpline);
        Assert.True(sc.transform.position.z > 400f);
        Assert.Equal(paver.coreSpline.length - sc.groundNode.lengthSoFar - (sc.transform.position - sc.groundNode.position).z, GameController.MyPlayer.AverageRunnerDist, 0); // along the track, which turns with the architect
        Assert.True(GameController.MyPlayer.character.onGround);
        RaycastHit ground;
        Assert.True(Physics.Raycast(sc.transform.position, Vector3.down, out ground, 40f, LayerNames.TERRAIN_LAYER_MASK)); // the track's ground is under the ball the architect's turns took off the axis
        Assert.Equal(GameController.MyPlayer.character.maxNormalSpeed, sc.horizSpeed); // running, not slowed as fallen off
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
    }
}

public class TrackSessionTests : GameTest
{
    [Fact]
    public void TheGameSessionCarriesTheTrackJsonToTheServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string server = DataPath + "-server";
        Scenes.ServerURL = "http://127.0.0.1:" + port;
        StandInServer.Start(port, server);
        try
        {
            GameController.hasSetup = false;
            GameController.gameMode = GAME_MODE.TUNNEL;
            GameController.replayID = null;
            DataManager.inGame = DataManager.FinishInit = false; // records go up once this boot's session is registered
            Scenes.GitHash = "headless";
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            EngineHost.LoadScene("Main Menu");
            string docs = Path.Combine(server, "docs");
            for (int i = 0; i < 4000 && !(DataManager.FinishInit && DataManager.me.sessionID != ""); i++) { Frames(1); System.Threading.Thread.Sleep(1); }
            Program.Run("click go");
            Frames(30);
            Program.Run("click begin");
            for (int i = 0; i < 4000 && !File.Exists(Path.Combine(docs, "game_session.json")); i++) { Frames(1); System.Threading.Thread.Sleep(1); }
            JsonObject session = JsonNode.Parse(File.ReadAllText(Path.Combine(docs, "game_session.json"))).AsObject().First().Value["_source"].AsObject();
            JsonNode track = JsonNode.Parse(File.ReadAllText(Path.Combine(docs, "trackdata.json")))[(string)session["trackdata"]]["_source"];
            Assert.Equal(TrackData.me.types.Select(t => t.name), track["types"].AsArray().Select(t => (string)t["name"]));
            Assert.Equal(Scenes.KernelPath, (string)track["kernels"][0]["geom"]);
        }
        finally
        {
            UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
            StandInServer.Stop();
            try { Directory.Delete(server, true); } catch (IOException) { }
        }
    }
}
