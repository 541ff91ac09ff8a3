/*
 * Identifies which hand a controller belongs to, with UNKNOWN at zero.
 */
using UnityEngine;

public enum SixenseHands
{
    UNKNOWN = 0,
    LEFT = 1,
    RIGHT = 2
}
