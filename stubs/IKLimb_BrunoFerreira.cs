// Stand-in for the community two-bone limb IK script (IKLimb by Bruno Ferreira): after the frame's
// animation it bends upperArm and forearm so that the hand reaches toward target, as far as the
// limb's length allows, turning the elbow toward elbowTarget when one is given.
using UnityEngine;

public class IKLimb_BrunoFerreira : MonoBehaviour
{
    public Transform upperArm;
    public Transform forearm;
    public Transform hand;
    public Transform target;
    public Transform elbowTarget;
    public bool IsEnabled = true;

    void LateUpdate()
    {
        if (!IsEnabled || target == null || upperArm == null || forearm == null || hand == null)
            return;

        Vector3 shoulder = upperArm.position;
        float upperLength = (forearm.position - shoulder).magnitude;
        float lowerLength = (hand.position - forearm.position).magnitude;
        if (upperLength <= 0f || lowerLength <= 0f)
            return;

        Vector3 toTarget = target.position - shoulder;
        float reach = Mathf.Clamp(toTarget.magnitude, Mathf.Abs(upperLength - lowerLength) + 0.0001f, upperLength + lowerLength - 0.0001f);
        Vector3 dir = toTarget.sqrMagnitude > 0f ? toTarget.normalized : upperArm.forward;

        // Bend plane: toward the elbow target, else the way the elbow points now.
        Vector3 hint = (elbowTarget != null ? elbowTarget.position : forearm.position) - shoulder;
        Vector3 bendAxis = Vector3.Cross(dir, hint);
        if (bendAxis.sqrMagnitude < 1e-8f)
            bendAxis = Vector3.Cross(dir, Vector3.up);
        if (bendAxis.sqrMagnitude < 1e-8f)
            bendAxis = Vector3.Cross(dir, Vector3.right);
        bendAxis.Normalize();

        // Law of cosines: the shoulder angle between the reach line and the upper bone.
        float cosShoulder = (upperLength * upperLength + reach * reach - lowerLength * lowerLength) / (2f * upperLength * reach);
        float shoulderAngle = Mathf.Acos(Mathf.Clamp(cosShoulder, -1f, 1f)) * Mathf.Rad2Deg;
        Vector3 elbowPos = shoulder + Quaternion.AngleAxis(shoulderAngle, bendAxis) * dir * upperLength;

        upperArm.rotation = Quaternion.FromToRotation(forearm.position - shoulder, elbowPos - shoulder) * upperArm.rotation;
        forearm.rotation = Quaternion.FromToRotation(hand.position - forearm.position, shoulder + dir * reach - forearm.position) * forearm.rotation;
    }
}
