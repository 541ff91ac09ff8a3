/*
 * Spins the object about axis in its own space by angle degrees per second.
 */
using UnityEngine;

public class ConstantRotateAround : MonoBehaviour
{
    public Vector3 axis = Vector3.forward;
    public float angle = 1.0f;

    void FixedUpdate()
    {
        transform.Rotate(axis, angle*Time.fixedDeltaTime);
    }
}
