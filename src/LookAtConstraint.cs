/*
 * Turns the object each frame so its forward axis points away from the camera, using the main
 * camera when none is set.
 */
using UnityEngine;

public class LookAtConstraint : MonoBehaviour
{
    public Camera targetCam = null;

    void Start()
    {
        if (targetCam == null)
        {
            targetCam = Camera.main;
        }
    }

    /// <summary>
    /// Virtual so subclasses can replace the turning.
    /// </summary>
    protected virtual void Update()
    {
        if (targetCam)
        {
            transform.rotation = Quaternion.LookRotation(transform.position-targetCam.transform.position);
        }
    }
}
