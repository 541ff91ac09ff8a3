/*
 * Lists game modes; UNSET comes first, so a default-initialized value reads as unset.
 */
using UnityEngine;

public enum GAME_MODE
{
    UNSET,  
    FREEFLY,
    TUNNEL,
    SNAKE,
    SNAKE_JAM,     
    TUNNEL_JAM
};
