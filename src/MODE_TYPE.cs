/*
 * Mode categories, with UNSET as the zero default so fresh values start unset.
 */
using UnityEngine;

public enum MODE_TYPE
{
    UNSET,
    GAME,
    DRIVING,
    STEERING,
    SUBMODE
}
