/*
 * Names the four track themes a race can use.
 */
using UnityEngine;

public enum TRACK_TYPE
{
    OCTO,
    CANDY,
    WESTERN,
    SPINE
};
