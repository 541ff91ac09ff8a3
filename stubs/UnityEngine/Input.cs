// Stand-in for the Unity engine's Input and Screen: the state is fed by the start program (EngineHost's
// input calls) one frame at a time, so the game reads keys, mouse, axes and typed text as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None=0, Backspace=8, Tab=9, Clear=12, Return=13, Pause=19, Escape=27, Space=32, Exclaim=33, DoubleQuote=34, Hash=35, Dollar=36, Ampersand=38, Quote=39, LeftParen=40, RightParen=41, Asterisk=42, Plus=43, Comma=44, Minus=45, Period=46, Slash=47, Alpha0=48, Alpha1=49, Alpha2=50, Alpha3=51, Alpha4=52, Alpha5=53, Alpha6=54, Alpha7=55, Alpha8=56, Alpha9=57, Colon=58, Semicolon=59, Less=60, Equals=61, Greater=62, Question=63, At=64, LeftBracket=91, Backslash=92, RightBracket=93, Caret=94, Underscore=95, BackQuote=96, A=97, B=98, C=99, D=100, E=101, F=102, G=103, H=104, I=105, J=106, K=107, L=108, M=109, N=110, O=111, P=112, Q=113, R=114, S=115, T=116, U=117, V=118, W=119, X=120, Y=121, Z=122, Delete=127, Keypad0=256, Keypad1=257, Keypad2=258, Keypad3=259, Keypad4=260, Keypad5=261, Keypad6=262, Keypad7=263, Keypad8=264, Keypad9=265, KeypadPeriod=266, KeypadDivide=267, KeypadMultiply=268, KeypadMinus=269, KeypadPlus=270, KeypadEnter=271, KeypadEquals=272, UpArrow=273, DownArrow=274, RightArrow=275, LeftArrow=276, Insert=277, Home=278, End=279, PageUp=280, PageDown=281, F1=282, F2=283, F3=284, F4=285, F5=286, F6=287, F7=288, F8=289, F9=290, F10=291, F11=292, F12=293, F13=294, F14=295, F15=296, Numlock=300, CapsLock=301, ScrollLock=302, RightShift=303, LeftShift=304, RightControl=305, LeftControl=306, RightAlt=307, LeftAlt=308, RightCommand=309, RightApple=309, LeftCommand=310, LeftApple=310, LeftWindows=311, RightWindows=312, AltGr=313, Help=315, Print=316, SysReq=317, Break=318, Menu=319, Mouse0=323, Mouse1=324, Mouse2=325, Mouse3=326, Mouse4=327, Mouse5=328, Mouse6=329, JoystickButton0=330, JoystickButton1=331, JoystickButton2=332, JoystickButton3=333, JoystickButton4=334, JoystickButton5=335, JoystickButton6=336, JoystickButton7=337, JoystickButton8=338, JoystickButton9=339, JoystickButton10=340, JoystickButton11=341, JoystickButton12=342, JoystickButton13=343, JoystickButton14=344, JoystickButton15=345, JoystickButton16=346, JoystickButton17=347, JoystickButton18=348, JoystickButton19=349 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }
    public class Gyroscope
    {
        public bool enabled;
        public Vector3 rotationRate;
    }
    public class Compass
    {
        public bool enabled;
        public Vector3 rawVector;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool press)> pending = new List<(KeyCode, bool)>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode>
        {
            { "Gamepad_Button_A_P1", KeyCode.JoystickButton0 }, { "Gamepad_Button_B_P1", KeyCode.JoystickButton1 },
            { "Gamepad_Button_X_P1", KeyCode.JoystickButton2 }, { "Gamepad_Button_Y_P1", KeyCode.JoystickButton3 },
            { "Gamepad_L_Bumper_P1", KeyCode.JoystickButton4 }, { "Gamepad_R_Bumper_P1", KeyCode.JoystickButton5 },
            { "Gamepad_Button_Back_P1", KeyCode.JoystickButton6 }, { "Gamepad_Button_Start_P1", KeyCode.JoystickButton7 },
            { "Gamepad_L_Stick_P1", KeyCode.JoystickButton8 }, { "Gamepad_R_Stick_P1", KeyCode.JoystickButton9 },
        };
        static Vector3 mouse, lastMouse, pendingMouse;
        static string typed = "", pendingTyped = "";

        public static Vector3 mousePosition { get { return mouse; } }
        public static string inputString { get { return typed; } }
        static readonly List<Touch> touchList = new List<Touch>();
        static Vector2? pendingTouch, lastTouch;
        static bool touchChanged;
        public static int touchCount { get { return touchList.Count; } }
        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchList.Count) throw new ArgumentException("Index out of bounds.");
            return touchList[index];
        }
        public static Vector3 acceleration { get; set; }
        public static Gyroscope gyro { get; } = new Gyroscope();
        public static Compass compass { get; } = new Compass();
        /// <summary>
        /// This is fixed at Unknown here; Unity reports the device's physical orientation.
        /// </summary>
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        /// <summary>
        /// An unknown button name gives false here instead of Unity's ArgumentException; only these
        /// ten names are known.
        /// </summary>
        public static bool GetButton(string name) { return buttons.TryGetValue(name, out KeyCode k) && GetKey(k); }
        public static bool GetButtonDown(string name) { return buttons.TryGetValue(name, out KeyCode k) && GetKeyDown(k); }

        /// <summary>
        /// Both names give the same jump straight to -1, 0 or 1 for the keyboard axes; Unity's
        /// GetAxis smooths keys with the axis's gravity and sensitivity, and only GetAxisRaw is
        /// unsmoothed.
        /// </summary>
        public static float GetAxisRaw(string name) { return GetAxis(name); }
        public static float GetAxis(string name)
        {
            if (axes.TryGetValue(name, out float v)) return v;
            switch (name)
            {
                case "Horizontal": return Sign(KeyCode.RightArrow, KeyCode.D) - Sign(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Sign(KeyCode.UpArrow, KeyCode.W) - Sign(KeyCode.DownArrow, KeyCode.S);
                case "Mouse X": return (mouse.x - lastMouse.x) * 0.1f;
                case "Mouse Y": return (mouse.y - lastMouse.y) * 0.1f;
                // A name that is neither fed by the host nor one of these gives 0 here, where
                // Unity throws an ArgumentException that the axis is not set up.
                default: return 0f;
            }
        }
        static float Sign(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

        // Unity's key names: "a", "1", "space", "left shift", "up", "[1]" ...
        internal static KeyCode KeyFromName(string name)
        {
            string n = name.ToLowerInvariant();
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.StartsWith("[") && n.Length == 3) return KeyCode.Keypad0 + (n[1] - '0');
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.Return;
            }
            if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode key)) return key;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // ---- fed by the host ----
        internal static void Press(KeyCode key, bool press) { pending.Add((key, press)); }
        internal static void MoveMouse(Vector3 position) { pendingMouse = position; }
        internal static void SetAxis(string name, float value) { axes[name] = value; }
        internal static void Type(string text) { pendingTyped += text; }
        // One finger: down at a point (Began), moved to another (Moved), still (Stationary), lifted (null: Ended).
        internal static void Touch(Vector2? at) { pendingTouch = at; touchChanged = true; }

        internal static void BeginFrame()
        {
            lastMouse = mouse;
            mouse = pendingMouse;
            typed = pendingTyped;
            pendingTyped = "";
            // A key pressed and released before the same frame is seen as down this frame, up the next.
            var later = new List<(KeyCode, bool)>();
            foreach (var (key, press) in pending)
            {
                if (press)
                {
                    if (!held.Add(key)) continue;
                    down.Add(key);
                    // Unity puts backspace and return into the typed text too.
                    if (key == KeyCode.Backspace || key == KeyCode.Return) typed += key == KeyCode.Backspace ? "\b" : "\n";
                }
                else if (down.Contains(key)) later.Add((key, false));
                else if (held.Remove(key)) up.Add(key);
            }
            pending.Clear();
            pending.AddRange(later);
            if (touchChanged)
            {
                touchList.Clear();
                if (pendingTouch.HasValue) touchList.Add(new Touch { position = pendingTouch.Value, phase = lastTouch.HasValue ? TouchPhase.Moved : TouchPhase.Began });
                else if (lastTouch.HasValue) touchList.Add(new Touch { position = lastTouch.Value, phase = TouchPhase.Ended });
                lastTouch = pendingTouch;
                touchChanged = false;
            }
            else if (touchList.Count > 0)
            {
                if (touchList[0].phase == TouchPhase.Ended) touchList.Clear();
                else touchList[0] = new Touch { position = touchList[0].position, phase = TouchPhase.Stationary };
            }
        }
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Clear()
        {
            EndFrame();
            held.Clear();
            pending.Clear();
            axes.Clear();
            touchList.Clear();
            pendingTouch = lastTouch = null;
            touchChanged = false;
            typed = pendingTyped = "";
        }
    }

    public struct Resolution { public int width, height; }

    public static class Screen
    {
        /// <summary>
        /// The screen stays 1280 by 720 until SetResolution is applied; Unity reports the real
        /// window or display size.
        /// </summary>
        static int screenWidth = 1280, screenHeight = 720;
        public static int width { get { return screenWidth; } }
        public static int height { get { return screenHeight; } }
        public static bool showCursor { get; set; } = true;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// The value is ignored here; on mobile devices Unity uses it to control screen dimming.
        /// </summary>
        public static int sleepTimeout { set { } }
        public static Resolution[] GetResolution
        {
            get
            {
                // This is a fixed list of five modes here; Unity lists the modes the monitor
                // supports.
                return new[] { (800, 600), (1024, 768), (1280, 720), (1366, 768), (1920, 1080) }
                    .Select(r => new Resolution { width = r.Item1, height = r.Item2 }).ToArray();
            }
        }
        // As in the engine, the switch happens when the current frame ends.
        static (int width, int height, bool full)? pendingResolution;
        public static void SetResolution(int width, int height, bool full) { pendingResolution = (width, height, full); }
        internal static void ApplyResolution()
        {
            if (pendingResolution == null) return;
            (screenWidth, screenHeight, fullScreen) = pendingResolution.Value;
            pendingResolution = null;
        }
    }
}
