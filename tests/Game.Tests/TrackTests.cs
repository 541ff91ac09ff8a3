/*
 * Exercises track parts on their own, with no level loaded: a drop catalogue filled from
 * registered resources, track nodes that pose without a GameObject, an animated curve's keyed
 * attributes, mouse editing of a curve, and placement along curves. Where a part loads art, the
 * test registers that resource first. The Line helper builds a two-point curve and returns it, so
 * a test can chain it onto CreateCurve.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackTests : GameTest
{
    [Fact]
    public void DropCatalogueHoldsTwoStickersAndTwoBulletsPerTrackWithTheirArt()
    {
        // The prefab and icon are registered under the paths the catalogue loads from; every other
        // path is left unregistered.
        GameObject coral = EngineHost.BuildPrefab(() => new GameObject("Sticker1-Coral"));
        Texture toothOff = new Texture2D(1, 1);
        EngineHost.RegisterResource("Drops/Octo/Prefabs/Sticker1-Coral", () => coral);
        EngineHost.RegisterResource("Drops/Candy/Icons/Bullet2-Tooth-off", () => toothOff);
        // The setup fills the dictionary it is passed, keyed by track index and then by drop type.
        var drops = new Dictionary<int, Dictionary<DROP_TYPE, List<Drop>>>();
        new AllTracksDropsDataSetup(drops);

        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, drops.Keys.OrderBy(k => k));
        // For each of the five tracks, two stickers and two bullets.
        Assert.All(drops.Values, t => Assert.Equal(new[] { 2, 2 }, new[] { t[DROP_TYPE.STICKER].Count, t[DROP_TYPE.BULLET].Count }));
        Drop coralDrop = drops[AllTracksDropsDataSetup.tentacleTrackIdx][DROP_TYPE.STICKER][0];
        // Name, cost and type are compared together as a single tuple.
        Assert.Equal(("Sticker1-Coral", 1f, DROP_TYPE.STICKER), (coralDrop.name, coralDrop.cost, coralDrop.dropType));
        Assert.Same(coral, coralDrop.prefab);
        Assert.Equal("Sticker1-Barrel", drops[AllTracksDropsDataSetup.westernTrackIdx][DROP_TYPE.STICKER][0].name);
        Drop tooth = drops[AllTracksDropsDataSetup.candyTrackIdx][DROP_TYPE.BULLET][1];
        Assert.Equal(("Bullet2-Tooth", 4f, DROP_TYPE.BULLET), (tooth.name, tooth.cost, tooth.dropType));
        Assert.Same(toothOff, tooth.iconOff);
        // The off icon is the registered texture, while the on icon, never registered, stays null.
        Assert.Null(tooth.icon);
    }

    [Fact]
    public void ObjectLessTrackNodesComposeTheirPoseAsTransformsDoAndCarryItToAnObject()
    {
        // Three nodes are set up with no Transform, and the fourth is set up on one further down.
        SComponent a = new SComponent(), b = new SComponent(), node = new SComponent(), rooted = new SComponent();
        foreach (SComponent c in new[] { a, b, node }) c.SetUp();
        a.localRotation = Quaternion.Euler(0, 90, 0);
        b.position = new Vector3(10, 0, 0);
        node.localRotation = Quaternion.Euler(90, 0, 0);
        // With a turned 90° about y, the local offset (0,0,1) becomes (1,0,0) in world space.
        node.localPosition = Vector3.forward;
        node.ParentTo(a, false);
        Assert.True(Quaternion.Angle(a.rotation * node.localRotation, node.rotation) < 0.1f); // parent first, as a Transform
        Near(Vector3.right, node.position);
        node.ParentTo(b, false); // keeps its local pose under the new parent
        // b is at (10,0,0) and unrotated, so the same local offset lands at (10,0,1).
        Near(new Vector3(10, 0, 1), node.position);
        Transform t = new GameObject("node").transform;
        node.AttachObject(t, true);
        // The attached Transform takes the node's world position.
        Near(new Vector3(10, 0, 1), t.position);
        rooted.SetUp(new GameObject("rooted").transform);
        // A node set up on a Transform gives one back when detached.
        Assert.NotNull(rooted.DetachTransform());
    }

    [Fact]
    public void AnAnimatedCurvePlaysEachKeyedAttributeFromItsOwnStart()
    {
        AnimatedCurve curve = Add<AnimatedCurve>();
        curve.AddControlPoint(Vector3.zero, false);
        curve.AddControlPoint(new Vector3(10, 0, 0), false);
        // Records the start state: points at (0,0,0) and (10,0,0), reverseSpiral off.
        curve.SetStartKeys();
        curve.StoreDataKey(2, new DataStore { str = "curvePointPos", i = 0, v3 = new Vector3(0, 4, 0) });
        curve.StoreDataKey(2, new DataStore { str = "taperCurveKey", i = 1, v3 = new Vector3(1, 0.5f, 0) });
        curve.StoreDataKey(2, new DataStore { str = "curvePointPos", i = 1, v3 = new Vector3(10, 6, 0) });
        curve.StoreDataKey(2, new DataStore { str = "reverseSpiral", b = true });
        curve.StoreDataKey(2, new DataStore { str = "radius", n = 3 });
        // Radius is keyed twice, 3 at index 2 and 5 at index 4; every other attribute is keyed
        // only at 2.
        curve.StoreDataKey(4, new DataStore { str = "radius", n = 5 });
        // Going back to the start undoes the keyed values.
        curve.SetToStart();
        Near(new Vector3(10, 0, 0), curve.curveControlPoints[1].transform.localPosition);
        Assert.False(curve.reverseSpiral);
        // At index 4, the attributes keyed only at 2 hold their keyed values, and radius reads 5,
        // not 3.
        curve.TimedIndexEval(4);
        Near(new Vector3(0, 4, 0), curve.curveControlPoints[0].transform.localPosition);
        Near(new Vector3(10, 6, 0), curve.curveControlPoints[1].transform.localPosition);
        Assert.Equal((0.5f, 5f, true), (curve.taperCurve.keys[1].value, curve.radius, curve.reverseSpiral));
    }

    /// <summary>
    /// Returns the curve it was given, so a call can wrap CreateCurve.
    /// </summary>
    static CurveObject Line(CurveObject curve, Vector3 from, Vector3 to)
    {
        curve.AddControlPoint(from, false);
        curve.AddControlPoint(to, true);
        return curve;
    }

    [Fact]
    public void AClickOnACurveAddsAPointThatARightClickDeletes()
    {
        // Fifty units back on z, the camera sees the curve along the x axis.
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 0, -50);
        CurveObject curve = Line(CurveObject.CreateCurve(), new Vector3(-10, 0, 0), new Vector3(10, 0, 0));
        curve.gameObject.AddComponent<CurveClicker>();
        curve.radius = 0.1f; // the points stand out of the tube
        Frames(1);
        // The pointer rests over (0,0,0), midway between the two points.
        EngineHost.MoveMouse(Camera.main.WorldToScreenPoint(Vector3.zero));
        foreach (KeyCode button in new[] { KeyCode.Mouse0, KeyCode.Mouse1 })
        {
            EngineHost.Press(button);
            Frames(1);
            EngineHost.Release(button);
            Frames(1);
            // A left click adds a point there (2 to 3); a right click on that spot then deletes it
            // (3 to 2).
            Assert.Equal(button == KeyCode.Mouse0 ? 3 : 2, curve.curveControlPoints.Count);
        }
    }

    [Fact]
    public void ACurvePlacesALoneObjectAtItsStartAndAGroupLerpsFromItsStartTime()
    {
        CurveObject curve = Line(CurveObject.CreateCurve(), Vector3.zero, new Vector3(10, 0, 0));
        Transform apple = new GameObject("apple").transform;
        curve.gameObject.AddComponent<CurvePopulator>().AddObject(apple);
        curve.UpdateCurve();
        // A single object sits at the curve's start.
        Near(Vector3.zero, apple.position);

        CurveCollection group = Add<CurveCollection>();
        Line(group.CreateCurve(), Vector3.zero, new Vector3(10, 0, 0));
        Line(group.CreateCurve(), new Vector3(0, 10, 0), new Vector3(10, 10, 0));
        // The lines run at y 0 and y 10; at 15, with 10 and 30, the expected point is halfway
        // along the first line, within 0.01.
        Near(new Vector3(5, 0, 0), group.GetCurveCollectionLerp(10, 30, 15), 0.01f);
    }
}
