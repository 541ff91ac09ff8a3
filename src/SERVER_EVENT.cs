/*
 * Signals whether a server has been found or lost.
 */
using UnityEngine;

public enum SERVER_EVENT
{
    FOUND,
    LOST
}
