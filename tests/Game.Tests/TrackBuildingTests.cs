// The track jobs in "TedBrush" as the start program builds it: the architect picked on the role screen, the
// round begun with Return; the architect's Builder paves as it flies.
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackBuildingTests : GameTest
{
    public TrackBuildingTests()
    {
        GameController.hasSetup = false;
        GameController.gameMode = GAME_MODE.TUNNEL;
        EngineHost.LoadScene("TedBrush");
        Frames(3);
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
        Assert.True(kernel.loops[1].vertices[0].seamVert);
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

    [Fact]
    public void ASwitchChangesTheTrackTypeAndItsLevelsOfDetail()
    {
        Begin(100);
        Paver paver = GameController.MainPaver;
        Motif lava = TrackData.me.types[1].root;
        lava.lodSet = new GameObject("three").AddComponent<LODSet>();
        lava.lodSet.LODLevels = new float[3];
        lava.graphics.Add(new SectionInfo(lava.graphics[1]) { LODLevel = 2 });
        foreach (int type in new[] { 1, 2 }) // to three levels of detail and back to two
        {
            ArchitectParts.RPC_SwitchTrack(type);
            Frames(150);
            Assert.Same(TrackData.me.types[type].root, paver.instructionList[paver.instructionPointer].Motif);
            Assert.Equal(type == 1 ? 3 : 2, paver.builders.Count);
            Assert.False(paver.CatchUpLock);
            Assert.True(TrackAt(paver.transform.position.z - 30f));
        }
    }
}

public class TrackRunnerTests : GameTest
{
    [Fact]
    public void TheRunnerRidesTheArchitectsTrackAndLandsOnIt()
    {
        GameController.hasSetup = false;
        GameController.gameMode = GAME_MODE.TUNNEL;
        EngineHost.LoadScene("TedBrush");
        Frames(3);
        Program.Run("click runner");
        Network.Instantiate(StaticShit.architectDummyPrefab, Vector3.zero, Quaternion.identity, 0); // the architect's peer
        Program.Run("key Return");
        Frames(400);
        Paver paver = GameController.MainPaver;
        SLoopController sc = GameController.MyPlayer.mySC;
        Assert.Same(paver.coreSpline, sc.currentSpline);
        Assert.True(sc.transform.position.z > 400f);
        Assert.Equal(paver.transform.position.z - sc.transform.position.z, GameController.MyPlayer.AverageRunnerDist, 0);
        Assert.True(GameController.MyPlayer.character.onGround);
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
    }
}
