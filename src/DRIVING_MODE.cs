/*
 * Chooses between the tilt and kart driving styles.
 */
using UnityEngine;

public enum DRIVING_MODE
{
    TILT,
    KART
};
