// The snake round's parts of "TedBrush": the input devices its steering reads, the snake mode with its
// prefabs and its chain of levels, the world map and its screen, and the begin screen's level rows. Each
// level is a scene of its own, loaded on top of the game level.
using System.Text;
using UnityEngine;

public static partial class Scenes
{
    static SnakeLevelData[] snakeLevels;

    // The `screen` lines of the level's knots (the level each leads to, its curve's alpha, 1
    // when faded in, its apples taken) and of the pointer's target.
    static void DescribeKnots(StringBuilder sb)
    {
        if (SnakeLevel.curLevel)
            foreach (SnakeKnot knot in SnakeLevel.curLevel.knots)
                if (knot.knotCurve) sb.AppendLine("knot: " + (knot.levelToLoadData ? knot.levelToLoadData.levelName : "no level") + ", curve alpha " + knot.knotCurve.renderer.material.color.a.ToString("F2")
                    + ", " + knot.nApplesCollected + " of " + knot.NApplesTotal + " apples" + (knot.KnotActive ? ", active" : ""));
        if (SnakeJam.me && SnakeJam.me.ptr && SnakeJam.me.ptr.target)
            sb.AppendLine("pointer: " + SnakeJam.me.ptr.target.name);
    }

    // The level chain (first to last, easy to hard): prefabs made once, kept across loads as the map's
    // progress is.
    static void SnakeLevelChain()
    {
        string[] names = { "Snake Level 1", "Snake Level 2" };
        for (int i = 0; i < names.Length; i++)
        {
            bool last = i == names.Length - 1;
            string tip = i == 0 ? "getBarrels" : "getHalfTheBarrels";
            string scene = names[i];
            EngineHost.RegisterScene(scene, () => SnakeLevelScene(scene, last, tip));
        }
        if (snakeLevels != null)
            return;
        snakeLevels = new SnakeLevelData[names.Length];
        for (int i = names.Length - 1; i >= 0; i--)
        {
            string levelName = names[i];
            snakeLevels[i] = EngineHost.BuildPrefab(() => new GameObject(levelName)).AddComponent<SnakeLevelData>();
            snakeLevels[i].levelName = levelName;
            snakeLevels[i].difficulty = (SnakeLevelData.LevelDifficulty)i;
            snakeLevels[i].nextLevelPerKnot = new SnakeLevelData[0];
            snakeLevels[i].levelRepresentationPrefab = EngineHost.BuildPrefab(() =>
            {
                GameObject art = Primitive(PrimitiveType.Cube, "levelArt", null, Vector3.zero);
                Object.DestroyImmediate(art.collider); // clicks go to the representation
                return art;
            });
            snakeLevels[i].levelRepresentationPrefab.AddComponent<ConstantRotateAround>();
            if (i + 1 < names.Length)
                snakeLevels[i].defaultNextLevel = snakeLevels[i + 1];
            if (i + 1 < names.Length) // the knot's level
                snakeLevels[i].nextLevelPerKnot = new[] { snakeLevels[i + 1] };
        }
    }

    // A level, named after its scene: its apples (named as the mode's apple prefab) on the architect's start line
    // ((0,-123.6,-193.9) heading (0,0.537,0.843)) and beside it, a knot through the two on the line (on the last
    // level it leads to the first, where the campaign's finish goes), the getaway orb beyond them (hidden until a level
    // is unlocked), its music (intro, then loop) and its tutorial pop-up, a second after the round starts, once.
    static void SnakeLevelScene(string name, bool last, string tip)
    {
        var go = new GameObject(name);
        go.SetActive(false); // the scene's values come before Awake
        var level = go.AddComponent<SnakeLevel>();
        DisplayDialog dialog = Child(level.transform, "tutorial", 0f, 0f).AddComponent<DisplayDialog>();
        dialog.dialogName = tip;
        dialog.displayOnStart = dialog.onlyShowOnce = true;
        dialog.delay = 1f;
        level.isLastLevel = last;
        level.applesRoot = Child(level.transform, "apples", 0f, 0f).transform;
        Vector3 start = new Vector3(0f, -123.6f, -193.9f), heading = new Vector3(0f, 0.537f, 0.843f);
        var apples = new Transform[4]; // two on the line, two 40 to its side (so half the apples come with the knot's end)
        for (int i = 0; i < apples.Length; i++)
        {
            apples[i] = Primitive(PrimitiveType.Sphere, "apple", level.applesRoot, start + heading * (60f * (i % 2 + 1)) + Vector3.right * (40f * (i / 2))).transform;
            apples[i].localScale = Vector3.one * 4f;
            apples[i].gameObject.layer = LayerNames.PICKUP_LAYER_NUM;
        }
        level.knots = new[] { new SnakeKnot { appleOrder = new[] { apples[0], apples[1] } } };
        if (last) // SnakeLevel sets the others' from the level chain
            level.knots[0].levelToLoadData = snakeLevels[0];
        if (last) // an obstacle past the apples: steer round it or crash
        {
            GameObject rock = Primitive(PrimitiveType.Cube, "rock", level.transform, start + heading * 150f);
            rock.layer = LayerNames.FLOATER_LAYER_NUM;
            rock.transform.localScale = Vector3.one * 8f;
        }
        level.getawayOrb = Primitive(PrimitiveType.Sphere, "getawayOrb", level.transform, start + heading * 200f);
        level.getawayOrb.transform.localScale = Vector3.one * 10f;
        level.getawayOrb.collider.isTrigger = true;
        level.getawayOrb.AddComponent<SnakeGetawayOrb>();
        level.getawayOrb.SetActive(false);
        level.musicIntro = Music(level.transform, "musicIntro");
        level.musicLoop = Music(level.transform, "musicLoop");
        go.SetActive(true);
    }

    static AudioSource Music(Transform level, string name)
    {
        AudioSource source = Child(level, name, 0f, 0f).AddComponent<AudioSource>();
        source.clip = AudioClip.Create(name, 44100 * 4, 1, 44100, false, false);
        return source;
    }

    static WorldMapScreen SnakeParts(GameObject gui)
    {
        InputDevices();

        var go = new GameObject("SnakeJam");
        go.SetActive(false);
        go.AddComponent<NetworkView>();
        var snake = go.AddComponent<SnakeJam>();
        snake.appleArrowPrefab = Prefab(PrimitiveType.Cube, "appleArrow");
        snake.appleArrowPrefab.AddComponent<PositionIndicator>();
        snake.appleArrowPrefab.AddComponent<Blink>();
        Camera pointerCam = new GameObject("Pointer cam").AddComponent<Camera>(); // the pointer's view only
        pointerCam.cullingMask = LayerNames.PERSP_HUD_LAYER_MASK;
        pointerCam.depth = 1f;
        snake.blockDestroyedEventPrefab = Prefab(PrimitiveType.Quad, "blockDestroyed");
        snake.blockDestroyedEventPrefab.AddComponent<LookAtConstraint>();
        snake.knotCurveMatEasy = new Material("") { name = "knotCurveEasy", color = Color.green };
        snake.knotCurveMatMedium = new Material("") { name = "knotCurveMedium", color = Color.yellow };
        snake.knotCurveMatHard = new Material("") { name = "knotCurveHard", color = Color.red };
        snake.applePrefab = Prefab(PrimitiveType.Sphere, "apple");
        snake.hexagonKnotIndicatorPrefab = Prefab(PrimitiveType.Cylinder, "knotLights");
        snake.hexagonKnotIndicatorPrefab.AddComponent<KnotLights>();
        snake.knotCurveVars = new KnotCurveVars();
        snake.playerTubeVars = new PlayerTubeVars();
        snake.firstLevel = snakeLevels[0];
        go.SetActive(true);

        BeginScreen begin = gui.GetComponentsInChildren<BeginScreen>(true)[0];
        GameObject instructions = Hidden(begin, "snakeInstructions"); // shown, rows filled, once the level has loaded
        begin.snakeBeginScreen = new SnakeBeginScreen
        {
            snakeInstructions = instructions,
            knotsDisplay = Child(instructions.transform, "knotsDisplay", 0f, 2f),
            shiftDisplay = Text(instructions.transform, "shiftDisplay", "Shift: look around", 0f, 2.5f).gameObject,
            centerDot = Hidden(begin, "centerDot"),
            bulletEasyMat = snake.knotCurveMatEasy, bulletMediumMat = snake.knotCurveMatMedium, bulletHardMat = snake.knotCurveMatHard,
        };
        var row = Text(begin.snakeBeginScreen.knotsDisplay.transform, "levelRow", "", 0f, 0f).gameObject.AddComponent<SnakeLevelDisplayRow>();
        row.bulletpointRenderer = Primitive(PrimitiveType.Quad, "bulletpoint", row.transform, Vector3.zero).GetComponent<MeshRenderer>();
        row.gameObject.AddComponent<BoxCollider>().size = new Vector3(4f, 0.5f, 0.1f);
        row.clickedDot = Primitive(PrimitiveType.Quad, "clickedDot", row.transform, new Vector3(-0.5f, 0f, 0f));
        row.clickedDot.SetActive(false);
        begin.snakeBeginScreen.levelRow = row;
        Button(begin, "beginToMap", "World map", 3f, -1f, "exitToMap");
        GameMenuScreen menu = gui.GetComponentsInChildren<GameMenuScreen>(true)[0];
        Button(menu, "exitToMap", "World map", 0f, -3f).transform.parent = menu.singlePlayerScreen.transform;

        gui.GetComponentsInChildren<WaitingScreen>(true)[0].startScreen = false; // the map or the begin screen opens
        PostGameParts(gui.GetComponentsInChildren<HUDScreen>(true)[0]);
        return WorldMapScreenParts(gui);
    }

    // The HUD's end of round: the score bar with again / view replay / continue (on a win short of the last
    // level), and the share buttons.
    static void PostGameParts(HUDScreen hud)
    {
        HUDScreenSnakeVars vars = hud.snakeVars;
        vars.postGameGUI = Hidden(hud, "postGameGUI");
        vars.postGameGUI.AddComponent<Positionable>(); // placed where it is laid out, re-placed by the screen's camera
        vars.shareButtons = Hidden(hud, "shareButtons");
        vars.shareButtons.AddComponent<Positionable>();
        Button(hud, "again", "Again", -3f, -2f).transform.parent = vars.postGameGUI.transform;
        Button(hud, "viewReplay", "View replay", 0f, -2f).transform.parent = vars.postGameGUI.transform;
        vars.continueButton = Button(hud, "nextLevel", "Continue", 3f, -2f, "continue").gameObject;
        vars.continueButton.transform.parent = vars.postGameGUI.transform;
        vars.continueButton.SetActive(false);
        Button(hud, "share_facebook", "Share", -1.5f, -3f).transform.parent = vars.shareButtons.transform;
        Button(hud, "share_g+", "Share+", 1.5f, -3f).transform.parent = vars.shareButtons.transform;
    }

    // The architect's floaters (SnakeJam leaves them on; the tunnel and classic snake turn them off): obstacles
    // on the Floater layer and powerups (shield, x-ray) on the Pickup layer, grown in round it.
    static void FloaterPopulatorParts(Transform parent)
    {
        parent.gameObject.AddComponent<SphereCollider>().radius = 150f;
        parent.collider.enabled = false; // the volume it fills, read for its radius; no contact under the ball's body
        FloaterPopulator populator = parent.gameObject.AddComponent<FloaterPopulator>();
        populator.nextRingPathTime = float.MaxValue; // no ring path (key K still lays one) moves the snake off its level's line
        GameObject obstacle = Prefab(PrimitiveType.Cube, "obstacle");
        obstacle.layer = LayerNames.FLOATER_LAYER_NUM;
        obstacle.AddComponent<Floater>().minGrowSize = obstacle.GetComponent<Floater>().maxGrowSize = 3f;
        populator.obstacles.Add(obstacle);
        foreach (System.Type power in new[] { typeof(ShieldPowerup), typeof(XrayPowerup) })
        {
            GameObject goal = Prefab(PrimitiveType.Sphere, power.Name);
            goal.layer = LayerNames.PICKUP_LAYER_NUM;
            goal.AddComponent(power);
            goal.AddComponent<Floater>().type = Floater.Type.SPEEDUP;
            populator.goals.Add(goal);
        }
    }

    // The world map: the campaign's progress over the level chain, in every game level (leaving a round
    // resets it); its display (level representations, the selected level's indicator, halo, name and options)
    // under the display root: the snake round's map screen, else a hidden holder.
    static WorldMap WorldMapParts(Transform displayHolder)
    {
        var mapGo = new GameObject("WorldMap");
        mapGo.SetActive(false);
        var map = mapGo.AddComponent<WorldMap>();
        map.firstLevel = snakeLevels[0];
        map.mapDisplayRoot = Child(displayHolder, "mapDisplayRoot", 0f, 0f).transform;
        map.levelRepPrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject rep = Primitive(PrimitiveType.Sphere, "levelRep", null, Vector3.zero);
            var wm = rep.AddComponent<WorldMapLevelRepresentation>();
            wm.nameText = Text(rep.transform, "levelRepName", "", 0f, -0.6f);
            wm.lockedDisplay = Label(Child(rep.transform, "locked", 0f, 0f), "locked");
            return rep;
        });
        GameObject indicator = Primitive(PrimitiveType.Quad, "selectedLevelIndicator", map.mapDisplayRoot, Vector3.zero);
        GameObject options = Child(displayHolder, "unlockedOptions", 0f, 0f);
        map.selectedLevelDisplayVars = new SelectedLevelDisplayVars
        {
            selectedLevelIndicator = indicator.transform,
            selectedLevelHalo = Child(indicator.transform, "halo", 0f, 0f).AddComponent<Light>(),
            levelName = Text(displayHolder, "selectedLevelName", "", 0f, 3f),
            unlockedOptions = options,
            lockIcon = Label(Child(displayHolder, "lockIcon", 0f, -2f), "Locked"),
        };
        PulseLight pulse = map.selectedLevelDisplayVars.selectedLevelHalo.gameObject.AddComponent<PulseLight>();
        pulse.minSize = 1f;
        pulse.maxSize = 2f;
        pulse.period = 1.5f;
        map.selectedLevelDisplayVars.levelName.gameObject.AddComponent<BoxCollider>();
        map.selectedLevelDisplayVars.levelName.gameObject.AddComponent<NineTile>();
        map.traveledPathCurveVars = new TraveledPathCurveVars();
        map.worldMapVRVars = new WorldMapVRVars();
        map.bgBlocker = Child(displayHolder, "bgBlocker", 0f, 0f);
        return map;
    }

    // The map's screen: continue / switch level, back and exit. It is awake from the level's start (it takes
    // over the GUI then), so it is made active after the GameController.
    static WorldMapScreen WorldMapScreenParts(GameObject gui)
    {
        var screen = Screen<WorldMapScreen>(gui, "WorldMapScreen", true);
        WorldMap map = WorldMapParts(screen.transform);
        Transform options = map.selectedLevelDisplayVars.unlockedOptions.transform;
        map.continueButton = Button(screen, "continue", "Continue", 0f, -3f).gameObject;
        map.continueButton.transform.parent = options;
        map.switchLevelButton = Button(screen, "switchLevel", "Play this level", 0f, -3f).gameObject;
        map.switchLevelButton.transform.parent = options;
        screen.backToMenuButton = Button(screen, "mapBack", "Back", -3f, -4f, "continue").gameObject;
        Button exit = Button(screen, "mapExit", "Exit", 3f, -4f);
        exit.buttonName = ButtonName.EXIT;
        screen.quitGameButton = exit.gameObject;
        map.gameObject.SetActive(true);
        return screen;
    }
}
