// The small behaviours' placements: the player indicator prefab carries its PlayerIndicator (a LookAtConstraint
// that faces away from the main camera), blank art; the tunnel race's music-driven pacing; the hand-placed parts
// that read a spawned player join it when the game sets its scene up; the toy scenes, each named after its script:
// the BTR toy and the spectator's free camera.
using System.Linq;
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

    // The music-driven pacing of the tunnel race (TUNNEL_JAM, whose getaway comes on time; in the main menu's tunnel
    // the getaway comes for a runner left far behind, which this pacing never lets happen): the spectrum of archSource
    // (blank art: silent) stretches the object and sets the roll of the architect's controls; after the grace period the
    // music (realSource, with its Mute button) plays and the runner's speed is nudged to keep its distance from the
    // architect. It runs on the architect's peer with a runner, from the round's start (a joined runner has come by then).
    static void Music()
    {
        var go = new GameObject("MusicalAwesome");
        go.SetActive(false);
        var music = go.AddComponent<MusicalAwesome>();
        music.samples = new float[64];
        music.archSource = MusicSource(go, "archSource");
        music.realSource = MusicSource(go, "music");
        music.realSource.gameObject.AddComponent<MuteMe>();
        Once(music, () =>
        {
            Player runner = GameController.AIPlayers.Concat(MultiplayerController.connectedPlayers.Values).FirstOrDefault(p => p.IsRunner && p.mySC);
            if (GameController.gameMode != GAME_MODE.TUNNEL_JAM || !GameController.MyPlayer.IsArchitect || runner == null) return;
            music.controller = GameController.MyPlayer.controls;
            music.sc = runner.mySC;
            go.SetActive(true);
        }, true);
    }

    static AudioSource MusicSource(GameObject parent, string name)
    {
        AudioSource source = Child(parent.transform, name, 0f, 0f).AddComponent<AudioSource>();
        source.clip = AudioClip.Create(name, 44100, 1, 44100, false, false);
        source.loop = true;
        return source;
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

    // A scene's part that reads a spawned player is joined to it when the game sets its scene up (or when the round
    // starts), once: an editor can't point a scene's object at one spawned later.
    static void Once(Component part, System.Action join, bool roundStart = false)
    {
        GameController.SceneResetHandler once = null;
        once = () =>
        {
            if (roundStart) GameController.OnRoundStart -= once;
            else GameController.OnSetupScene -= once;
            if (part) join();
        };
        if (roundStart) GameController.OnRoundStart += once;
        else GameController.OnSetupScene += once;
    }
}
