/*
 * Picks whether the camera looks to the front or the back.
 */
using UnityEngine;

public enum CAMERA_DIRECTION
{
    FRONT,
    BACK
};
