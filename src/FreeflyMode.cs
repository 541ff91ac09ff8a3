/*
 * A mode with no overrides, so it keeps all of Mode's behaviour.
 */
using UnityEngine;

public class FreeflyMode :Mode
{
    public FreeflyMode()
    {
    }
}
