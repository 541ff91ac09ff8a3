// The small behaviours' placements: the player indicator prefab carries its PlayerIndicator (a LookAtConstraint
// that faces away from the main camera), blank art; the hand-placed parts that read a spawned player join it when
// the game sets its scene up; the toy scenes, each named after its script: the BTR toy and the
// spectator's free camera.
using UnityEngine;

public static partial class Scenes
{
    static void MiscPrefabs()
    {
        EngineHost.RegisterResource("Prefabs/PlayerIndicator",
            () => EngineHost.BuildPrefab(() => new GameObject("PlayerIndicator", typeof(PlayerIndicator))));
        EngineHost.RegisterScene("BTRController", BTRToy);
        EngineHost.RegisterScene("Spectator", SpectatorScene);
    }

    // Two racers running right along the ground: "racer" jumps on a click in the screen's right half, "secondRacer"
    // (secondary: held still until its delay) on one in the left; each half's camera follows its racer.
    static void BTRToy()
    {
        Primitive(PrimitiveType.Cube, "ground", null, new Vector3(500f, -0.5f, 0f)).transform.localScale = new Vector3(1100f, 1f, 10f);
        for (int i = 0; i < 2; i++)
        {
            GameObject racer = Primitive(PrimitiveType.Cube, i == 0 ? "racer" : "secondRacer", null, new Vector3(0f, 0.5f, i * 2f));
            racer.AddComponent<Rigidbody>();
            racer.AddComponent<BTRController>().secondary = i == 1;
            Camera cam = new GameObject(racer.name + "Camera").AddComponent<Camera>();
            cam.rect = new Rect(i == 0 ? 0.5f : 0f, 0f, 0.5f, 1f);
            cam.transform.position = new Vector3(0f, 2f, i * 2f - 10f);
            cam.gameObject.AddComponent<BTRCamera>().character = racer.transform;
        }
    }

    // The spectator: a free camera over the ground, flown by W/S/A/D/Q/E (Shift: faster) under its controller and
    // turned by the mouse, else a Hydra, the gamepad or the SpaceNavigator (the input objects it reads).
    static void SpectatorScene()
    {
        InputDevices();
        Primitive(PrimitiveType.Cube, "ground", null, new Vector3(0f, -0.5f, 0f)).transform.localScale = new Vector3(200f, 1f, 200f);
        Camera cam = new GameObject("Spectator").AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0f, 2f, 0f);
        cam.gameObject.AddComponent<Spectator>();
        cam.gameObject.AddComponent<SpectatorBall>().control = cam.gameObject.AddComponent<TBController>();
    }

    // A scene's part that reads a spawned player is joined to it when the game sets its scene up, once: an editor
    // can't point a scene's object at one spawned later.
    static void Once(Component part, System.Action join)
    {
        GameController.SceneResetHandler once = null;
        once = () =>
        {
            GameController.OnSetupScene -= once;
            if (part) join();
        };
        GameController.OnSetupScene += once;
    }
}
