using UnityEngine;
using Xunit;

public class SnakeTests : GameTest
{
    [Fact]
    public void PointerSitsAtTheScreenEdgeTowardAnOffScreenTargetAndHidesOnceItIsSeen()
    {
        Camera cam = new GameObject("Pointer cam").AddComponent<Camera>();
        GameObject target = GameObject.CreatePrimitive(PrimitiveType.Cube);
        target.transform.position = new Vector3(10, 0, -10);    // behind, to the right
        GameObject arrow = GameObject.CreatePrimitive(PrimitiveType.Cube);
        arrow.renderer.enabled = false;
        PositionIndicator pointer = arrow.AddComponent<PositionIndicator>();
        pointer.target = target.renderer;
        Frames(1);
        Assert.True(arrow.renderer.enabled);
        Vector3 onScreen = cam.WorldToScreenPoint(arrow.transform.position);
        Near(new Vector3(Screen.width - pointer.margin, Screen.height * 0.5f), new Vector3(onScreen.x, onScreen.y), 0.5f);
        Near(new Vector3(1, 0, -1).normalized, arrow.transform.forward);

        target.transform.position = new Vector3(0, 0, 10);
        Frames(2);
        Assert.False(arrow.renderer.enabled);
    }
}
