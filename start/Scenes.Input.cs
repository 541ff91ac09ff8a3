// The input devices and VR parts of the scenes: the input objects the steering reads (the mouse kept across
// loads, the gamepad, Hydra and SpaceNavigator in the game level), the emulated-stick display, the VR
// cockpit prefab (its instruments, blank art, and the pilot with his IK arms), and the start program's
// device commands (Hydra, SpaceNavigator, touches, acceleration) that feed the stand-ins.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    // The snake round's input objects (they start before the round's steering reads them); the mouse is kept
    // across loads, so it is built once.
    static void InputDevices()
    {
        if (!MouseInput.me) new GameObject("MouseInput").AddComponent<MouseInput>();
        new GameObject("GamePadInput").AddComponent<GamePadInput>();
        new GameObject("HydraInput").AddComponent<HydraInput>();
        new GameObject("SpaceNavigatorInput").AddComponent<SpaceNavigatorInput>();
    }

    // The follower of the camera the player looks through (the front camera, or the headset in VR), with the
    // listener; the front camera's places behind the runner and the architect.
    static void CameraFollower(GameController game)
    {
        var follower = new GameObject("camFollower").AddComponent<ParentConstraint>();
        follower.target = game.frontCamera.transform;
        follower.mayaFunctionality = follower.updatePosition = follower.updateRotation = true;
        follower.gameObject.AddComponent<AudioListener>();
        game.camFollower = follower;
        game.runnerCamOffset = new Vector3(0f, 1.5f, -4f);
        game.archiCamOffset = new Vector3(0f, 2f, -6f);
    }

    // The HUD's emulated stick: a line from its centre, drawn by the display on the snake HUD.
    static void EmulatedJoystick(GameObject stick)
    {
        stick.AddComponent<LineRenderer>();
        stick.AddComponent<RatchetedEmulatedJoystickDisplay>();
    }

    // The tunnel architect's touch parts of the HUD: the part turned by the device's tilt, the speed
    // slider dragged by a finger between its top and bottom, whose speed control drives the architect's ball on a
    // phone (the slider's middle: 100), and the viewer turned as the player's controls turn.
    static void TouchParts(HUDScreen hud)
    {
        Transform part = hud.tunnelArchiVars.archiGUI.transform;
        Primitive(PrimitiveType.Quad, "tilt", part, new Vector3(-5f, -2f, 0f)).AddComponent<Tilt2D>();
        GameObject knob = Primitive(PrimitiveType.Cube, "speedSlider", part, new Vector3(5f, 0f, -0.5f));
        knob.layer = hud.gameObject.layer;
        var slider = knob.AddComponent<FingerSlider>();
        slider.screen = hud;
        slider.direction = Vector3.one;
        slider.top = Child(part, "speedTop", 5f, 2f).transform;
        slider.bottom = Child(part, "speedBottom", 5f, -2f).transform;
        var speed = knob.AddComponent<SpeedControl>();
        speed.slider = slider;
        speed.baseSpeed = 200f;
        Once(speed, () => speed.target = GameController.MyPlayer.archiBall);
        speed.enabled = GameController.OnMobile; // a phone's slider sets the speed; on a desktop the round's own speeds hold
        Primitive(PrimitiveType.Cube, "rotationViewer", part, new Vector3(-5f, 2f, 0f)).AddComponent<RotationViewer>();
    }

    // The cockpit shown in VR: the runner's, snake architect's and tunnel architect's instruments and the
    // pilot whose hands follow the Hydra.
    static GameObject Cockpit()
    {
        var root = new GameObject("Cockpit");
        var gui = root.AddComponent<VRCockpitGUI>();
        Transform runner = (gui.runnerGUIGO = Child(root.transform, "runnerGUI", 0f, 1f)).transform;
        gui.coinsText = Numeral(runner, "coins", -0.3f);
        gui.shieldText = Numeral(runner, "shields", -0.1f);
        gui.livesText = Numeral(runner, "lives", 0.1f);
        gui.boostLevelsAvailable = Numeral(runner, "boostLevels", 0.3f);
        gui.boostJuiceMeter = Primitive(PrimitiveType.Cube, "boostJuice", runner, new Vector3(0f, -0.1f, 0f)).AddComponent<FillMeter>();
        gui.boostJuiceMeter.transform.localScale = new Vector3(0.4f, 0.03f, 0.01f);
        gui.rSpedometer = Dial(runner, "speedometer");
        gui.bulletBillAvailable = Lamp(runner, "bulletBill", 0.3f);

        Transform tunnel = (gui.archiTunnelGUIGO = Child(root.transform, "archiTunnelGUI", 0f, 1f)).transform;
        GameObject bar = Child(tunnel, "positionBar", 0f, -0.1f);
        bar.transform.localScale = Vector3.one * 0.05f; // its player cubes stay small, below the line of sight
        bar.AddComponent<BoxCollider>().size = new Vector3(12f, 0.6f, 0.2f);
        gui.atPositionBar = bar.AddComponent<PositionBar>();
        gui.atPositionBar.numberOfSections = 0;

        Transform snake = (gui.archiSnakeGUIGO = Child(root.transform, "archiSnakeGUI", 0f, 1f)).transform;
        gui.asSpedometer = Numeral(snake, "speed", -0.3f);
        gui.timeDisplay = Numeral(snake, "time", -0.1f);
        gui.gasGotten = Numeral(snake, "barrels", 0.1f);
        gui.shieldsGotten = Numeral(snake, "shieldsGot", 0.3f);
        gui.BarrelIndicator = Dial(snake, "barrelGauge");
        GameObject knots = Child(snake, "knotProgress", 0f, -0.2f);
        knots.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.03f, 0.01f);
        gui.knotProgressionSlider = knots.AddComponent<SlideBar>();
        gui.knotProgressionSlider.numberOfSections = 0;
        gui.endGateOpenIndicator = Lamp(snake, "endGate", 0.3f);
        gui.xrayModeIndicator = Lamp(snake, "xrayMode", 0.2f);
        gui.slowModeIndicator = Lamp(snake, "slowMode", 0.1f);
        gui.pointer = Primitive(PrimitiveType.Cube, "pointer", snake, new Vector3(0f, 0.2f, 0f)).transform;
        foreach (GameObject part in new[] { gui.runnerGUIGO, gui.archiTunnelGUIGO, gui.archiSnakeGUIGO })
            part.SetActive(false);
        Pilot(root);
        return root;
    }

    // The pilot: his Animator, the base the left Hydra's button ONE ratchets, the Hydra hand targets, the hands'
    // rest places on the wheel, the gamepad shown without a Hydra, and an IK arm a side.
    static void Pilot(GameObject root)
    {
        root.AddComponent<Animator>();
        var pilot = root.AddComponent<PilotController>();
        pilot.baseGO = Primitive(PrimitiveType.Cube, "pilotBase", root.transform, new Vector3(0f, 0.5f, 0.3f));
        pilot.baseGO.renderer.enabled = false;
        pilot.gamePadGO = Primitive(PrimitiveType.Cube, "gamepad", root.transform, new Vector3(0f, 0.7f, 0.4f));
        pilot.gamePadGO.SetActive(false);
        pilot.leftHydraGO = Child(root.transform, "leftHydra", 0f, 0f);
        pilot.rightHydraGO = Child(root.transform, "rightHydra", 0f, 0f);
        pilot.leftHandDefault = Child(root.transform, "leftHandDefault", -0.2f, 0.8f).transform;
        pilot.rightHandDefault = Child(root.transform, "rightHandDefault", 0.2f, 0.8f).transform;
        pilot.lIK = Arm(root.transform, "left", -0.25f);
        pilot.rIK = Arm(root.transform, "right", 0.25f);
    }

    static IKLimb_BrunoFerreira Arm(Transform root, string side, float x)
    {
        GameObject upper = Child(root, side + "UpperArm", x, 1.2f);
        var ik = upper.AddComponent<IKLimb_BrunoFerreira>();
        ik.upperArm = upper.transform;
        ik.forearm = Child(upper.transform, side + "Forearm", 0f, -0.3f).transform;
        ik.hand = Child(ik.forearm, side + "Hand", 0f, -0.3f).transform;
        return ik;
    }

    static NumeralDisplay Numeral(Transform parent, string name, float x)
    {
        return Text(parent, name, "0", x, 0.1f).gameObject.AddComponent<NumeralDisplay>();
    }

    static Guage Dial(Transform parent, string name)
    {
        var dial = Child(parent, name, 0f, -0.3f).AddComponent<Guage>();
        dial.needle = Primitive(PrimitiveType.Cube, name + "Needle", dial.transform, Vector3.zero).transform;
        return dial;
    }

    static IndicatorLight Lamp(Transform parent, string name, float y)
    {
        GameObject bulb = Primitive(PrimitiveType.Sphere, name, parent, new Vector3(0.5f, y, 0f));
        bulb.transform.localScale = Vector3.one * 0.05f;
        Child(bulb.transform, name + "Light", 0f, 0f).AddComponent<Light>().enabled = false;
        return bulb.AddComponent<IndicatorLight>();
    }

    // The device commands: `hydra <left|right|unknown> plug|unplug|pos x y z|rot x y z|press B|release B`,
    // `spacenav rot x y z`, `touch x y` (a finger down, or the held one moved), `touch end`, `accel x y z`;
    // `where <object>` prints an object's place and turn (a ball's speed, a sound's state), `cockpit` the cockpit's instruments.
    public static void Device(string command, string arg)
    {
        string[] a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Func<int, Vector3> v = i => new Vector3(F(a[i]), F(a[i + 1]), F(a[i + 2]));
        switch (command)
        {
            case "hydra":
                var hand = (SixenseHands)Enum.Parse(typeof(SixenseHands), a[0], true);
                SixenseInput.Controller c = a[1] == "plug" ? SixenseInput.Plug(hand, true) : a[1] == "unplug" ? SixenseInput.Plug(hand, false) : SixenseInput.GetController(hand);
                if (c == null) { Console.WriteLine("no hydra controller in hand " + hand); return; }
                int button = a.Length > 2 && (a[1] == "press" || a[1] == "release") ? (int)Enum.Parse(typeof(SixenseButtons), a[2], true) : 0;
                if (a[1] == "pos") c.Position = v(2);
                else if (a[1] == "rot") c.Rotation = Quaternion.Euler(v(2));
                else if (a[1] == "press") c.Buttons |= button;
                else if (a[1] == "release") c.Buttons &= ~button;
                break;
            case "spacenav": TDx.TDxInput.Sensor.Rotation = Quaternion.Euler(v(1)); break;
            case "accel": Input.acceleration = v(0); break;
            case "touch": EngineHost.Touch(a[0] == "end" ? (Vector2?)null : new Vector2(F(a[0]), F(a[1]))); break;
            case "where":
                GameObject go = GameObject.Find(arg);
                Camera cam = go ? Camera.allCameras.Where(k => (k.cullingMask & (1 << go.layer)) != 0).OrderByDescending(k => k.depth).FirstOrDefault() : null;
                Console.WriteLine(go ? arg + " at " + go.transform.position.ToString("F3") + " turned " + go.transform.eulerAngles.ToString("F3")
                    + (cam ? " on screen " + (Vector2)cam.WorldToScreenPoint(go.transform.position) : "")
                    + (go && go.GetComponent<LineRenderer>() ? " line to " + go.GetComponent<LineRenderer>().GetPosition(1).ToString("F3") : "")
                    + (go.GetComponent<ArchitectBall>() ? " speed " + go.GetComponent<ArchitectBall>().speed : go.GetComponent<SLoopController>() ? " speed " + go.GetComponent<SLoopController>().horizSpeed : "")
                    + (go.audio ? (go.audio.isPlaying ? " playing" : " silent") + (go.audio.mute ? ", muted" : "") : "") : "no active object named " + arg);
                break;
            case "cockpit":
                foreach (NumeralDisplay n in UnityEngine.Object.FindObjectsOfType<NumeralDisplay>())
                    Console.WriteLine("cockpit: " + n.name + " " + n.GetComponent<TextMesh>().text);
                foreach (IndicatorLight l in UnityEngine.Object.FindObjectsOfType<IndicatorLight>())
                    Console.WriteLine("cockpit: " + l.name + (l.GetComponentInChildren<Light>().enabled ? " on" : " off"));
                foreach (Animator pilot in UnityEngine.Object.FindObjectsOfType<Animator>())
                    Console.WriteLine("cockpit: pilot GrabWheel " + pilot.GetBool("GrabWheel") + ", Point " + pilot.GetBool("Point"));
                break;
        }
    }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
}
