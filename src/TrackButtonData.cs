/*
 * Attaches a TRACK_TYPE value, set in the inspector, to a button object.
 */
using UnityEngine;

internal class TrackButtonData : MonoBehaviour
{
    public TRACK_TYPE trackType;
}
