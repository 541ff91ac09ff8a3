/*
 * Destroys its own game object when it is told it has left the spline's back end.
 */
using UnityEngine;

public class DriveBySplineController : SLoopController
{
    public override void LeaveSplineBack()
    {
        Destroy(gameObject);
    }
}
