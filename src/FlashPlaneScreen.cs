/*
 * Exposes its single instance through the static me once Awake runs.
 */
using UnityEngine;

public class FlashPlaneScreen : GUIScreen
{
    public static FlashPlaneScreen me;
    public override void Awake()
    {
        base.Awake();
        me = this;
    }
}
