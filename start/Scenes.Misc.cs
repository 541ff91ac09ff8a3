// The small behaviours' placements: the player indicator prefab carries its PlayerIndicator (a LookAtConstraint
// that faces away from the main camera), blank art.
using UnityEngine;

public static partial class Scenes
{
    static void MiscPrefabs()
    {
        EngineHost.RegisterResource("Prefabs/PlayerIndicator",
            () => EngineHost.BuildPrefab(() => new GameObject("PlayerIndicator", typeof(PlayerIndicator))));
    }
}
