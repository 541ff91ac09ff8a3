/*
 * Checks two behaviours on bare objects without loading a scene: a follow camera that settles
 * behind a body's heading and climbs over ground below it, and a tilt that eases an object's roll
 * toward the device's acceleration.
 */
using UnityEngine;
using Xunit;

public class InputTests : GameTest
{
    public override void Dispose()
    {
        Input.acceleration = Vector3.zero;
        base.Dispose();
    }

    [Fact]
    public void ChaseCameraSettlesBehindTheHeadingAboveTheGroundLookingAtTheTarget()
    {
        Rigidbody car = Add<Rigidbody>("car");
        car.isKinematic = true;
        car.velocity = new Vector3(3, 0, 0);    // heading +X, the car itself stays put
        SmoothFollow follow = Add<SmoothFollow>("camera");
        follow.target = car.transform;
        Frames(200);
        // The car stays at the origin, so the camera ends 10 behind and 5 above, and its forward
        // is the normalized direction (10, -5, 0) to the car.
        Near(new Vector3(-10, 5, 0), follow.transform.position, 0.01f);
        Near(new Vector3(1, -0.5f, 0).normalized, follow.transform.forward, 0.01f);

        GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Cube);   // top at y 6 under the camera
        ground.transform.position = new Vector3(-10, 3, 0);
        ground.transform.localScale = new Vector3(4, 6, 4);
        Frames(200);
        // The cube's top is at 3 + 6 / 2 = 6, and the camera settles 2.5 above it.
        Near(new Vector3(-10, 8.5f, 0), follow.transform.position, 0.01f);
    }

    [Fact]
    public void TiltEasesTheObjectToTheDeviceRollAboutItsForwardAxis()
    {
        Input.acceleration = new Vector3(0.5f, -0.866f, 0);    // tipped right: GetRotation 120, +180
        Tilt2D tilt = Add<Tilt2D>();
        Frames(1);
        // One frame moves the roll only part way from 0 toward 300.
        Assert.InRange(tilt.transform.eulerAngles.z, 301f, 359f);
        Frames(40);
        Assert.Equal(300f, tilt.transform.eulerAngles.z, 0.5f);
    }
}
