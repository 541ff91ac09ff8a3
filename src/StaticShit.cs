/*
 * Loads shared materials and prefabs from Resources into static fields when an instance awakes, so
 * any code can reach them without references. hasAwakened turns true once loading has run.
 */
using UnityEngine;

public class StaticShit : MonoBehaviour
{
    /// <summary>
    /// All fields stay null until some instance's Awake has run; check hasAwakened before relying
    /// on them.
    /// </summary>
    public static Material  floaterGoalMaterial = null;
    public static Material floaterObstacleMaterial = null;
    public static Material ringArmedMaterial = null;
    public static GameObject    runnerDummyPrefab = null;
    public static GameObject    architectDummyPrefab = null;
    public static GameObject runnerControlPrefab = null;
    public static GameObject archiControlPrefab = null;
    public static GameObject playerIndicatorPrefab = null;
    public static GameObject turnaroundIndicatorPrefab = null;
    public static GameObject getawayGalaxyPrefab = null;
    public static GameObject cockpit = null;
    public static GameObject vrSkybox = null;
    public static GameObject fakeCursor = null;
    public static GameObject loadingIndicator = null;
    public static bool hasAwakened = false;
    
    void Awake()
    {
        // Paths are relative to a Resources folder; a missing asset, or one of another type,
        // leaves the field null through the as cast. A second instance loads again and overwrites
        // the same fields.
        floaterObstacleMaterial= Resources.Load("Materials/Floater-Obstacle mat") as Material;
        floaterGoalMaterial  = Resources.Load("Materials/Floater-Goal mat") as Material;
        ringArmedMaterial    = Resources.Load("Materials/Ring-Armed mat") as Material;
        runnerDummyPrefab    = Resources.Load("Prefabs/RunnerDummy") as GameObject;
        architectDummyPrefab = Resources.Load("Prefabs/ArchitectDummy") as GameObject;
        runnerControlPrefab  = Resources.Load("Prefabs/RunnerControls") as GameObject;
        archiControlPrefab   = Resources.Load("Prefabs/ArchitectControls") as GameObject;
        playerIndicatorPrefab = Resources.Load("Prefabs/PlayerIndicator") as GameObject;
        turnaroundIndicatorPrefab = Resources.Load("Prefabs/TurnaroundIndicator") as GameObject;
        getawayGalaxyPrefab   = Resources.Load("Prefabs/GetawayGalaxy") as GameObject;
        cockpit = Resources.Load("Prefabs/Cockpit") as GameObject;
        vrSkybox = Resources.Load("Prefabs/vrSkybox") as GameObject;
        fakeCursor = Resources.Load("Prefabs/FakeCursor") as GameObject;
        loadingIndicator = Resources.Load("Prefabs/LoadingIndicator") as GameObject;
        hasAwakened = true;
    }
}
