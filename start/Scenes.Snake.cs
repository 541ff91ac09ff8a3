// The snake round's parts of "TedBrush": the input devices its steering reads, the snake mode with its
// prefabs and its chain of levels, the world map and its screen, and the begin screen's level rows. Each
// level is a scene of its own, loaded on top of the game level.
using UnityEngine;

public static partial class Scenes
{
    static SnakeLevelData[] snakeLevels;

    // The level chain (first to last, easy to hard): prefabs made once, kept across loads as the map's
    // progress is.
    static void SnakeLevelChain()
    {
        string[] names = { "Snake Level 1", "Snake Level 2" };
        for (int i = 0; i < names.Length; i++)
        {
            bool last = i == names.Length - 1;
            string tip = i == 0 ? "getBarrels" : "getHalfTheBarrels";
            EngineHost.RegisterScene(names[i], () => SnakeLevelScene(last, tip));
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
            if (i + 1 < names.Length)
                snakeLevels[i].defaultNextLevel = snakeLevels[i + 1];
        }
    }

    // A level: its apples (named as the mode's apple prefab), the getaway orb and its tutorial pop-up, a second
    // after the round starts, once.
    static void SnakeLevelScene(bool last, string tip)
    {
        var level = new GameObject("SnakeLevel").AddComponent<SnakeLevel>();
        GameObject tutorial = Child(level.transform, "tutorial", 0f, 0f);
        tutorial.SetActive(false); // the scene's values come before Awake
        DisplayDialog dialog = tutorial.AddComponent<DisplayDialog>();
        dialog.dialogName = tip;
        dialog.displayOnStart = dialog.onlyShowOnce = true;
        dialog.delay = 1f;
        tutorial.SetActive(true);
        level.knots = new SnakeKnot[0];
        level.isLastLevel = last;
        level.applesRoot = Child(level.transform, "apples", 0f, 0f).transform;
        for (int i = 0; i < 2; i++)
            Primitive(PrimitiveType.Sphere, "apple", level.applesRoot, new Vector3(0f, 0f, 60f * (i + 1))).layer = LayerNames.PICKUP_LAYER_NUM;
        level.getawayOrb = Primitive(PrimitiveType.Sphere, "getawayOrb", level.transform, new Vector3(0f, 0f, 200f));
    }

    static WorldMapScreen SnakeParts(GameObject gui)
    {
        new GameObject("GamePadInput").AddComponent<GamePadInput>();
        new GameObject("MouseInput").AddComponent<MouseInput>();

        var go = new GameObject("SnakeJam");
        go.SetActive(false);
        go.AddComponent<NetworkView>();
        var snake = go.AddComponent<SnakeJam>();
        snake.appleArrowPrefab = Prefab(PrimitiveType.Cube, "appleArrow");
        snake.appleArrowPrefab.AddComponent<PositionIndicator>();
        snake.applePrefab = Prefab(PrimitiveType.Sphere, "apple");
        snake.hexagonKnotIndicatorPrefab = Prefab(PrimitiveType.Cylinder, "knotLights");
        snake.hexagonKnotIndicatorPrefab.AddComponent<KnotLights>();
        snake.knotCurveVars = new KnotCurveVars();
        snake.playerTubeVars = new PlayerTubeVars();
        snake.firstLevel = snakeLevels[0];
        go.SetActive(true);

        BeginScreen begin = gui.GetComponentsInChildren<BeginScreen>(true)[0];
        begin.snakeBeginScreen = new SnakeBeginScreen
        {
            snakeInstructions = Hidden(begin, "snakeInstructions"),
            knotsDisplay = Child(begin.transform, "knotsDisplay", 0f, 2f),
            shiftDisplay = Text(begin.transform, "shiftDisplay", "Shift: look around", 0f, 2.5f).gameObject,
        };
        var row = Text(begin.snakeBeginScreen.knotsDisplay.transform, "levelRow", "", 0f, 0f).gameObject.AddComponent<SnakeLevelDisplayRow>();
        row.bulletpointRenderer = Primitive(PrimitiveType.Quad, "bulletpoint", row.transform, Vector3.zero).GetComponent<MeshRenderer>();
        begin.snakeBeginScreen.levelRow = row;
        Button(begin, "beginToMap", "World map", 3f, -1f, "exitToMap");
        GameMenuScreen menu = gui.GetComponentsInChildren<GameMenuScreen>(true)[0];
        Button(menu, "exitToMap", "World map", 0f, -3f).transform.parent = menu.singlePlayerScreen.transform;

        return WorldMapScreenParts(gui);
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
        map.selectedLevelDisplayVars.selectedLevelHalo.gameObject.AddComponent<PulseLight>();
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
