using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackTests : GameTest
{
    [Fact]
    public void DropCatalogueHoldsTwoStickersAndTwoBulletsPerTrackWithTheirArt()
    {
        GameObject coral = EngineHost.BuildPrefab(() => new GameObject("Sticker1-Coral"));
        Texture toothOff = new Texture2D(1, 1);
        EngineHost.RegisterResource("Drops/Octo/Prefabs/Sticker1-Coral", () => coral);
        EngineHost.RegisterResource("Drops/Candy/Icons/Bullet2-Tooth-off", () => toothOff);
        var drops = new Dictionary<int, Dictionary<DROP_TYPE, List<Drop>>>();
        new AllTracksDropsDataSetup(drops);

        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, drops.Keys.OrderBy(k => k));
        Assert.All(drops.Values, t => Assert.Equal(new[] { 2, 2 }, new[] { t[DROP_TYPE.STICKER].Count, t[DROP_TYPE.BULLET].Count }));
        Drop coralDrop = drops[AllTracksDropsDataSetup.tentacleTrackIdx][DROP_TYPE.STICKER][0];
        Assert.Equal(("Sticker1-Coral", 1f, DROP_TYPE.STICKER), (coralDrop.name, coralDrop.cost, coralDrop.dropType));
        Assert.Same(coral, coralDrop.prefab);
        Assert.Equal("Sticker1-Barrel", drops[AllTracksDropsDataSetup.westernTrackIdx][DROP_TYPE.STICKER][0].name);
        Drop tooth = drops[AllTracksDropsDataSetup.candyTrackIdx][DROP_TYPE.BULLET][1];
        Assert.Equal(("Bullet2-Tooth", 4f, DROP_TYPE.BULLET), (tooth.name, tooth.cost, tooth.dropType));
        Assert.Same(toothOff, tooth.iconOff);
        Assert.Null(tooth.icon);
    }
}
