/*
 * Roles a participant can take: runner, architect, spectator or controller.
 */
using UnityEngine;

public enum PLAYER_TYPE
{
    RUNNER,
    ARCHITECT,
    SPECTATOR,
    CONTROLLER
};
