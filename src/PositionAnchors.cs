/*
 * Horizontal and vertical anchor choices; CENTER is value one on both axes.
 */
using UnityEngine;

public enum POSITION_X
{
    LEFT,
    CENTER,
    RIGHT 
}

public enum POSITION_Y
{
    TOP,
    CENTER,
    BOTTOM
}
