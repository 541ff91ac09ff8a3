/*
 * Every frame, in edit mode too, places newObj from two three-point frames built by
 * Utility.TriMatrix. Its position is refObj's origin taken through the inverse of the reference
 * matrix and then through the new matrix. Each point array needs at least three entries.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Positioner : MonoBehaviour
{
    public Transform[] refPoints;
    public Transform[] newPoints;

    public Transform refObj;
    public Transform newObj;

    void Update()
    {
        if (newObj && refObj)
        {
            Quaternion refRotation;

            Matrix4x4 refTransform = Utility.TriMatrix(new Vector3[] {
            refPoints[0].position,
            refPoints[1].position,
            refPoints[2].position},
            out refRotation);

            Quaternion refToNewRot = Quaternion.Inverse(Quaternion.Inverse(refObj.rotation) * refRotation);

            Matrix4x4 newTransform = Utility.TriMatrix(new Vector3[] {
            newPoints[0].position,
            newPoints[1].position,
            newPoints[2].position},
            out refRotation);

            newTransform = refTransform * newTransform.inverse;

            Matrix4x4 globalToNew = newTransform.inverse * refObj.localToWorldMatrix;

            // The second TriMatrix call overwrote refRotation with the new frame's rotation, so
            // the result is the new rotation times the inverse reference rotation times
            // refObj.rotation.
            newObj.transform.rotation = refRotation * refToNewRot;
            newObj.transform.position = globalToNew.MultiplyPoint(Vector3.zero);

        }
    }
}
