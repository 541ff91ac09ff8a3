/*
 * Copies position and rotation between this object and target each frame. With mayaFunctionality
 * set, this object follows target; otherwise target is moved to match this object. Only rotation
 * is copied by default.
 */
#define LOCK_LOCAL_UPDATES

using UnityEngine;

public class ParentConstraint : MonoBehaviour
{
    public Transform target = null;
    public bool updatePosition = false;
    public bool updateRotation = true;
    public bool mayaFunctionality = false;

    void Update()
    {
        if (target)
        {
           if (updatePosition)
           {
               if (mayaFunctionality)
               {
                   transform.position = target.position;
               }
               else
               {
                   target.position = transform.position;
               }
           }
           if (updateRotation)
           {
               if (mayaFunctionality)
               {
                   transform.rotation = target.rotation;
               }
               else
               {
                   target.rotation = transform.rotation;
               }
           }
        }
    }
}
