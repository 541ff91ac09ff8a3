// The tunnel race's parts: the players' control prefabs (a PlayerController each, networked, the runner's rolling only,
// with its camera follower), the AI's prototype, the getaway galaxy (the architect's side sized to its ball's turn, 35 x 15 from the middle); in the game level the flash over the view, and in a tunnel game the
// TunnelJam with its rules and blank placeholder prefabs (pickups, bullets, floaters), and the results screen.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    static void RegisterTunnel()
    {
        EngineHost.RegisterResource("Prefabs/ArchitectControls", () => Controls("ArchitectControls", false));
        EngineHost.RegisterResource("Prefabs/RunnerControls", () => Controls("RunnerControls", true));
        EngineHost.RegisterResource("Prefabs/GetawayGalaxy", () => EngineHost.BuildPrefab(() =>
        {
            // A galaxy as wide as the architect's tunnel (its ball turns 35 x 15 from the middle): the architect gets away.
            GameObject galaxy = Primitive(PrimitiveType.Sphere, "GetawayGalaxy", null, Vector3.zero);
            galaxy.transform.localScale = Vector3.one * 1200f;
            galaxy.collider.isTrigger = true;
            galaxy.AddComponent<NetworkView>();
            galaxy.AddComponent<ArchiGetawayTrigger>();
            return galaxy;
        }));
    }

    static GameObject Controls(string name, bool runner)
    {
        return EngineHost.BuildPrefab(() =>
        {
            var go = new GameObject(name);
            go.AddComponent<NetworkView>(); // networked: its PlayerController's state reaches the other peers' copies
            go.AddComponent<PlayerController>().isRunner = runner;
            if (runner) // the runner's camera, turned as its ball by the follower
                go.AddComponent<RunnerCameraFollower>().runnerCamera = Child(go.transform, "runnerCamera", 0f, 0f).AddComponent<Camera>().gameObject;
            return go;
        });
    }

    // The runner's HUD keys: W boosts (a burst as it goes down, boosting while held; its graphic plays "goingDown" and
    // "goingUp"), S brakes; and the catch-up offer's pictures (its box, check and cross).
    static void RunnerControls(HUDScreen hud)
    {
        var speedUp = (SpeedRunnerButton)Button(hud, "speedUp", "W", 6f, -1.5f, null, typeof(SpeedRunnerButton));
        Child(speedUp, ButtonName.RUNNERSPEEDUP, hud.runnerGUI);
        speedUp.hotkey = "w";
        speedUp.runnerButton = Primitive(PrimitiveType.Quad, "speedUpGraphic", speedUp.transform, Vector3.forward * 0.1f);
        Object.DestroyImmediate(speedUp.runnerButton.collider);
        Animation clips = speedUp.runnerButton.AddComponent<Animation>();
        foreach (string clip in new[] { "goingDown", "goingUp" })
            clips.AddClip(new AnimationClip { name = clip }, clip);
        Button brake = Button(hud, "brake", "S", -6f, -1.5f);
        Child(brake, ButtonName.RUNNERBREAK, hud.runnerGUI);
        brake.hotkey = "s";
        hud.check = Tile("check");
        hud.ex = Tile("ex");
        hud.catchUpTextGUI = Tile("catchUpText");
    }

    // The `screen` line of this player's runner: its state, speed, saved speed-up, lives, distance behind the
    // architect and the boost graphic's clip.
    static string RunnerLine()
    {
        Player player = MultiplayerController.MyPlayer;
        TBChar runner = player != null && player.IsRunner ? player.character : null;
        if (!runner || !HUDScreen.me)
            return null;
        AnimationClip clip = HUDScreen.me.buttons.OfType<SpeedRunnerButton>().First().runnerButton.animation.clip;
        return "runner: " + runner.curState + ", speed " + (int)player.mySC.horizSpeed + ", speed-up " + runner.speedupSaved.ToString("F1")
            + ", lives " + runner.livesCount + ", " + (int)player.AverageRunnerDist + " behind" + (clip ? ", " + clip.name : "");
    }

    // The architect's drop buttons, one a drop type, each with its menu of that type's drops (opened while the button
    // is held; let go over one to pick it), set up by the architect's rules with the track's drops.
    static void DropButtons(HUDScreen hud)
    {
        hud.dropButtons = new[] { DROP_TYPE.STICKER, DROP_TYPE.BULLET }.Select((type, i) =>
        {
            string name = type.ToString().ToLower();
            var button = (SelectDropButton)Button(hud, name + "Drop", type.ToString(), 0f, 0f, null, typeof(SelectDropButton));
            button.transform.parent = hud.archiDropsGUI;
            button.transform.localPosition = new Vector3((i - 1) * 2.5f, 2.5f, 0f); // above the screen's bottom edge
            button.dropType = type;
            button.iconPlane = Primitive(PrimitiveType.Quad, name + "Icon", button.transform, Vector3.back * 0.1f).renderer;
            button.menu = Child(button.transform, name + "Menu", 0f, 1.5f);
            button.menu.AddComponent<Animation>();
            button.menu.AddComponent<DropMenuData>().buttons = Enumerable.Range(0, 2)
                .Select(j => Primitive(PrimitiveType.Quad, name + "Item" + j, button.menu.transform, new Vector3(j * 1.2f, 0f, 0f)).AddComponent<DropMenuButtonData>()).ToArray();
            button.menu.SetActive(false);
            return button;
        }).ToArray();
    }

    // The flash: a screen always shown behind the others, its plane covering the view, blank until a flash
    // tints it; no collider, so clicks pass.
    static void FlashPlaneScreen(GameObject root)
    {
        var screen = Screen<FlashPlaneScreen>(root, "FlashPlaneScreen", true);
        screen.transform.localPosition = new Vector3(0f, 0f, 11f);
        GameObject plane = Primitive(PrimitiveType.Quad, "flashPlane", screen.transform, Vector3.zero);
        Object.DestroyImmediate(plane.collider);
        plane.transform.localScale = new Vector3(40f, 25f, 1f);
        plane.renderer.material.color = new Color(0f, 0f, 0f, 0f);
        plane.AddComponent<FlashPlane>();
        screen.gameObject.SetActive(true);
    }

    // The level's tunnel parts: the AI's prototype always, the race's rules in a tunnel game. The engine wakes
    // the GameController before the scene's other scripts, so TunnelJam finds it.
    static void TunnelParts(GameController game)
    {
        game.AIPrototype = EngineHost.BuildPrefab(() => new GameObject("AIController", typeof(AIController)));
        if (GameController.gameMode != GAME_MODE.TUNNEL_JAM && GameController.gameMode != GAME_MODE.TUNNEL)
            return;
        GameController.me = game;
        var go = new GameObject("TunnelJam");
        go.SetActive(false);
        go.AddComponent<NetworkView>();
        var jam = go.AddComponent<TunnelJam>();
        if (GameController.gameMode == GAME_MODE.TUNNEL)
            jam.archiSpeed = 250f; // the main menu's tunnel keeps its start's speed: its getaway comes for a runner left behind
        jam.runnerPickupVars = new RunnerPickupVars { pickupPrefab = RunnerPickup() };
        jam.archiPickupVars = new ArchiPickupVars
        {
            bulletPickup = TunnelPrefab(PrimitiveType.Sphere, "archiPickup", 1000f, LayerNames.PICKUP_LAYER, "Untagged", null),
            hexagon = EngineHost.BuildPrefab(() =>
            {
                // A ring of six chunks round the architect's tunnel, two of them taken out as it comes.
                var hex = new GameObject("hexagon", typeof(NetworkView), typeof(NetworkFloaterController));
                for (int i = 0; i < 6; i++)
                {
                    float a = i * Mathf.PI / 3f;
                    GameObject chunk = Primitive(PrimitiveType.Cube, "chunk" + i, hex.transform, new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * jam.archiTunnelRadius * jam.archiScale);
                    chunk.transform.localScale = Vector3.one * 500f;
                    chunk.layer = LayerNames.FLOATER_LAYER_NUM;
                    chunk.collider.isTrigger = true;
                }
                return hex;
            }),
        };
        jam.tunnelRules = new TunnelRules();
        jam.archiBullet = EngineHost.BuildPrefab(() => new GameObject("archiBullet", typeof(NetworkView)));
        jam.runnerBullet = EngineHost.BuildPrefab(() =>
        {
            var bullet = new GameObject("runnerBullet", typeof(NetworkView), typeof(Rigidbody));
            Primitive(PrimitiveType.Sphere, "graphics", bullet.transform, Vector3.up).collider.isTrigger = true;
            return bullet;
        });
        jam.floaters = new[] { TunnelPrefab(PrimitiveType.Sphere, "floater", 1000f, LayerNames.FLOATER_LAYER, "Untagged", null) };
        jam.oncomingFloaterMat = new Material("") { name = "oncomingFloater" };
        jam.oncomingPickupMat = new Material("") { name = "oncomingPickup" };
        jam.oncomingGetawayMat = new Material("") { name = "oncomingGetaway" };
        jam.floaterFreqGetawayPrefab = EngineHost.BuildPrefab(() => new GameObject("FloaterFreqGetaway", typeof(FloaterFreqGetaway)));
        go.SetActive(true);
    }

    // The runner's pickup: a bullet (the race fires it at the architect; TBChar hands no bullet to OnPickupPickedUp)
    // holding a speed pickup, which saves the race's speed-up (runnerSpeedupIncreaseOnCollect).
    static GameObject RunnerPickup()
    {
        return EngineHost.BuildPrefab(() =>
        {
            GameObject bullet = TunnelPrefab(PrimitiveType.Cube, "runnerPickup", 20f, "Default", "Pickup", "Bullet");
            GameObject speed = Primitive(PrimitiveType.Cube, "speed", bullet.transform, Vector3.zero);
            speed.transform.localScale = Vector3.one; // as big as the bullet
            speed.tag = "Pickup";
            speed.collider.isTrigger = true;
            speed.AddComponent<Pickup>().pickupNameStr = "Speed";
            return bullet;
        });
    }

    // The architect's coin spawner (on its ball): a coin on the track ahead every second, which a runner takes.
    static PickupSpawner CoinSpawner(Transform ball)
    {
        var spawner = Child(ball, "coinSpawner", 0f, 0f).AddComponent<PickupSpawner>();
        spawner.pickupPrefabs.Add(EngineHost.BuildPrefab(() =>
        {
            GameObject coin = TunnelPrefab(PrimitiveType.Cylinder, "coin", 20f, "Default", "Coin", null);
            coin.AddComponent<Coin>();
            return coin;
        }));
        return spawner;
    }

    // A blank networked prefab with a trigger, on its layer and tag; a Pickup of that name when given one.
    static GameObject TunnelPrefab(PrimitiveType type, string name, float size, string layer, string tag, string pickupName)
    {
        return EngineHost.BuildPrefab(() =>
        {
            GameObject go = Primitive(type, name, null, Vector3.zero);
            go.transform.localScale = Vector3.one * size;
            go.layer = LayerMask.NameToLayer(layer);
            go.tag = tag;
            go.collider.isTrigger = true;
            go.AddComponent<NetworkView>();
            if (pickupName != null)
                go.AddComponent<Pickup>().pickupNameStr = pickupName;
            return go;
        });
    }

    // The results: the outcome, the track's length and the round's time, the host's restart and exit, a
    // joined player's ready; and the GUI's ready/not-ready look and messages.
    static void WinScreen(GameObject root)
    {
        var win = Screen<WinScreen>(root, "WinScreen", true);
        win.winText = Text(win.transform, "winText", "", 0f, 3f);
        win.trackLengthText = Text(win.transform, "trackLength", "", 0f, 2f);
        win.roundTimeText = Text(win.transform, "roundTime", "", 0f, 1.5f);
        GameObject bar = Child(win.transform, "winPositionBar", 0f, 0.5f);
        bar.AddComponent<BoxCollider>().size = new Vector3(10f, 0.3f, 0.1f);
        win.positionBar = bar.AddComponent<SlideBar>();
        win.positionBar.screen = win;
        win.tunnelVars = new WinScreenTunnelVars { runnerGUI = Hidden(win, "winRunner") };
        win.tunnelVars.coinsText = Text(win.tunnelVars.runnerGUI.transform, "coinsWon", "", 0f, 1f);
        win.hostGUI = Hidden(win, "hostGUI");
        win.anotherButton = Child(win.hostGUI.transform, "another", 0f, 0f);
        Child(Button(win, "restart", "Restart", -2f, -1f), ButtonName.RESTART, win.anotherButton);
        win.waitingLabel = Text(win.hostGUI.transform, "waitingLabel", "Waiting for the others", 0f, -1f).gameObject;
        Button exit = Button(win, "exit", "", 2f, -2f);
        exit.buttonName = ButtonName.EXIT;
        win.endText = exit.buttonText;
        win.readyGUI = Hidden(win, "readyGUI");
        Child(Button(win, "winReady", "Ready", -2f, -1f), ButtonName.READY, win.readyGUI);
        win.readyMsgText = Text(win.readyGUI.transform, "readyMsg", "", 0f, -3f);

        // The bursts over the view (blank, hidden until one plays).
        var bursts = Child(root.transform, "BurstGraphicContainer", 0f, 0f).AddComponent<BurstGraphicContainer>();
        System.Func<string, BurstGraphic> burst = name =>
        {
            GameObject quad = Primitive(PrimitiveType.Quad, name, bursts.transform, new Vector3(0f, 0f, 9.5f));
            Object.DestroyImmediate(quad.collider);
            quad.renderer.enabled = false;
            return quad.AddComponent<BurstGraphic>();
        };
        bursts.kamakaze = burst("kamakaze");
        bursts.speeeed = burst("speeeed");
        bursts.tailfail = burst("tailfail");
        bursts.win = burst("win");
        bursts.numberedBursts = new[] { burst("burst1"), burst("burst2"), burst("burst3") };

        var gui = root.AddComponent<GameGUI>();
        gui.readyMat = new Material("") { name = "ready" };
        gui.readyTex = Tile("ready");
        gui.notReadyTex = Tile("notReady");
    }
}
