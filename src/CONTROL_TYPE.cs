/*
 * Selects between one-to-one and steering-wheel control mappings.
 */
using UnityEngine;

public enum CONTROL_TYPE
{
    ONE_TO_ONE,
    STEERING_WHEEL
};
