/*
 * Enumerates input sources, from keyboard and mouse to network and AI-driven control.
 */
using UnityEngine;

public enum ControlScheme
{
    KEYBOARD,
    MOUSE,
    ACCEL,
    GYRO,
    COMPASS,
    SUPER,
    NETWORK,
    BOUNDSFLIP,
    BRASSMONKEY,
    AIDRIVEN,
    TOUCHSTICK,
    CONTROLLER,
}
