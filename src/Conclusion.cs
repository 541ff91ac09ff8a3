/*
 * Lists how an attempt can end: success, crash, time up or giving up.
 */
using UnityEngine;

public enum Conclusion
{
    Success,
    Crashed,
    TimeUp,
    GiveUp
}
