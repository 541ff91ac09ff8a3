// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine.GUI, GUILayout, GUILayoutUtility, GUIStyle,
// GUIStyleState, GUISkin, GUILayoutOption, ScaleMode), so the game builds and runs headless on .NET. Nothing is
// drawn: the visible text (and a drawn texture's name) of each frame is recorded, and the controls answer the mouse and typed text from Input
// (GUI coordinates: origin top-left). GUILayout places its elements with a simple one-pass estimate of their sizes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public string name = "";
        public TextAnchor alignment;
        public bool wordWrap;
        GUIStyleState normalState = new GUIStyleState();
        public GUIStyleState normal { get { return normalState; } }

        // A style named by a string is looked up in the current skin, as in Unity.
        public static implicit operator GUIStyle(string str) { return GUI.skin.Lookup(str); }
    }

    public class GUISkin : Object
    {
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle label = new GUIStyle { name = "label" };

        internal GUIStyle Lookup(string styleName)
        {
            // Only these three styles can be found here; Unity's skin also holds textField,
            // window, toggle and the other built-in styles, plus its customStyles.
            foreach (GUIStyle s in new[] { box, button, label })
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle();
        }
    }

    public sealed class GUILayoutOption
    {
        internal enum Kind { Height, ExpandHeight }
        internal readonly Kind kind;
        internal readonly float value;
        internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        // What IMGUI showed this frame: the text of labels, boxes and text fields, "[button] " + the button's text.
        internal static readonly List<string> drawnThisFrame = new List<string>();

        static readonly GUISkin defaultSkin = new GUISkin { name = "GameSkin" };
        static GUISkin currentSkin;
        static readonly List<(Vector2 origin, Rect visible)> clips = new List<(Vector2, Rect)>();
        static string nextControlName, focused;
        static int controlCount;

        static GUI() { BeginOnGUI(); }

        public static GUISkin skin { get { return currentSkin ? currentSkin : defaultSkin; } set { currentSkin = value; } }
        /// <summary>
        /// The value is thrown away, so the order of windows and of behaviours' OnGUI calls doesn't
        /// follow it; in Unity a lower depth is drawn on top and gets the mouse first.
        /// </summary>
        public static int depth { set { } }
        public static bool changed { get; set; }

        // Called by the frame loop once a frame, before the OnGUI calls.
        internal static void BeginFrame()
        {
            drawnThisFrame.Clear();
            controlCount = 0;
            BeginOnGUI();
        }

        // What Unity resets before each behaviour's OnGUI: skin, changed, groups and the layout origin.
        internal static void BeginOnGUI()
        {
            currentSkin = null;
            changed = false;
            nextControlName = null;
            clips.Clear();
            clips.Add((Vector2.zero, new Rect(0, 0, Screen.width, Screen.height)));
            GUILayout.Reset();
        }

        internal static void Show(string text) { if (!string.IsNullOrEmpty(text)) drawnThisFrame.Add(text); }
        static Vector2 Mouse { get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); } }
        static (Vector2 origin, Rect visible) Clip { get { return clips[clips.Count - 1]; } }
        static bool MouseIn(Rect r)
        {
            var c = Clip;
            return new Rect(r.x + c.origin.x, r.y + c.origin.y, r.width, r.height).Contains(Mouse) && c.visible.Contains(Mouse);
        }
        static string NextControl()
        {
            string key = nextControlName ?? "#" + controlCount;
            controlCount++;
            nextControlName = null;
            return key;
        }

        public static void SetNextControlName(string name) { nextControlName = name; }
        public static void FocusControl(string name) { focused = name; }

        public static void Label(Rect position, string text) { Show(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Show(text); }
        public static void Box(Rect position, string text) { Show(text); }
        public static void Box(Rect position, string text, GUIStyle style) { Show(text); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { if (image) Show("[texture] " + image.name); }

        public static bool Button(Rect position, string text) { return ButtonShown(position, text); }
        internal static bool ButtonShown(Rect position, string text)
        {
            NextControl();
            drawnThisFrame.Add("[button] " + text);
            // Any release of the left button over the rect counts as a click here, even if the
            // press began elsewhere; Unity only fires a button that was also pressed on that
            // control.
            return Input.GetMouseButtonUp(0) && MouseIn(position);
        }

        public static string TextField(Rect position, string text)
        {
            string key = NextControl();
            if (Input.GetMouseButtonDown(0) && MouseIn(position)) focused = key;
            if (focused == key)
            {
                string before = text ?? "";
                text = before;
                // Typed characters always go at the end and a backspace always removes the last
                // character; Unity edits at the text cursor and also handles selection and arrow
                // keys.
                foreach (char ch in Input.inputString)
                {
                    if (ch == '\b') { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
                    else if (ch != '\n' && ch != '\r') text += ch;
                }
                if (text != before) changed = true;
            }
            Show(text);
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            NextControl();
            // The slider only follows the mouse while the pointer is inside the rect; in Unity,
            // once grabbed it keeps following the drag outside its rect, and the thumb width is
            // taken into account.
            if (Input.GetMouseButton(0) && MouseIn(position) && position.width > 0f)
            {
                float t = Mathf.Clamp01((Mouse.x - Clip.origin.x - position.x) / position.width);
                float v = leftValue + (rightValue - leftValue) * t;
                if (v != value) { value = v; changed = true; }
            }
            return value;
        }

        public static void BeginGroup(Rect position)
        {
            var c = Clip;
            var abs = new Rect(position.x + c.origin.x, position.y + c.origin.y, position.width, position.height);
            float x0 = Math.Max(abs.xMin, c.visible.xMin), y0 = Math.Max(abs.yMin, c.visible.yMin);
            float x1 = Math.Min(abs.xMax, c.visible.xMax), y1 = Math.Min(abs.yMax, c.visible.yMax);
            clips.Add((new Vector2(abs.x, abs.y), new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0))));
        }
        public static void EndGroup()
        {
            if (clips.Count > 1) clips.RemoveAt(clips.Count - 1);
            else Debug.LogError("EndGroup: BeginGroup must be called first.");
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetLastRect() { return GUILayout.lastRect; }
    }

    public static class GUILayout
    {
        // A layout group: elements are stacked from its origin (in the coordinates of the current GUI group).
        class Group
        {
            public Vector2 origin;
            public bool horizontal, isArea;
            public float width, height;    // 0 when not known
            public float cursor, extentW, extentH;
        }

        const float Spacing = 4f, LineHeight = 16f, CharWidth = 7f;
        static readonly Stack<Group> groups = new Stack<Group>();
        internal static Rect lastRect = new Rect(0, 0, 1, 1);

        static GUILayout() { Reset(); }

        internal static void Reset()
        {
            groups.Clear();
            groups.Push(new Group { width = Screen.width, height = Screen.height, isArea = true });
            lastRect = new Rect(0, 0, 1, 1);
        }

        static Vector2 TextSize(string text, float pad)
        {
            string[] lines = (text ?? "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * CharWidth + pad, lines.Length * LineHeight + pad);
        }
        static Vector2 ImageSize(Texture image) { return image ? new Vector2(image.width, image.height) : Vector2.zero; }

        static float Option(GUILayoutOption[] options, GUILayoutOption.Kind kind, float fallback)
        {
            if (options != null) foreach (GUILayoutOption o in options) if (o.kind == kind) return o.value;
            return fallback;
        }

        // Places an element of the given size in the current group; stretching ones take a vertical group's width.
        static Rect Place(Vector2 size, bool stretchWidth, GUILayoutOption[] options)
        {
            Group g = groups.Peek();
            float w = size.x, h = Option(options, GUILayoutOption.Kind.Height, size.y);
            if (stretchWidth && !g.horizontal && g.width > 0f) w = g.width;
            if (Option(options, GUILayoutOption.Kind.ExpandHeight, 0f) > 0f && g.horizontal && g.height > 0f) h = g.height;
            Rect r = g.horizontal ? new Rect(g.origin.x + g.cursor, g.origin.y, w, h) : new Rect(g.origin.x, g.origin.y + g.cursor, w, h);
            Advance(g, w, h);
            lastRect = r;
            return r;
        }
        static void Advance(Group g, float w, float h)
        {
            g.cursor += (g.horizontal ? w : h) + Spacing;
            if (g.horizontal) { g.extentW = g.cursor; g.extentH = Math.Max(g.extentH, h); }
            else { g.extentH = g.cursor; g.extentW = Math.Max(g.extentW, w); }
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUI.Label(Place(TextSize(text, 4f), true, options), text);
        }
        public static void Box(Texture image, GUIStyle style, params GUILayoutOption[] options)
        {
            Place(ImageSize(image), true, options);
        }
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUI.ButtonShown(Place(TextSize(text, 8f), true, options), text);
        }
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.ButtonShown(Place(ImageSize(image), true, options), image ? image.name : "");
        }

        public static void Space(float pixels)
        {
            Group g = groups.Peek();
            g.cursor += pixels;
            if (g.horizontal) g.extentW = g.cursor; else g.extentH = g.cursor;
        }
        /// <summary>
        /// Nothing is taken up here, so the elements after it keep their stacked places; Unity's
        /// flexible space pushes them to the far end of the group.
        /// </summary>
        public static void FlexibleSpace() { }

        static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            Group p = groups.Peek();
            var g = new Group
            {
                horizontal = horizontal,
                origin = p.horizontal ? new Vector2(p.origin.x + p.cursor, p.origin.y) : new Vector2(p.origin.x, p.origin.y + p.cursor),
                width = p.horizontal ? 0f : p.width,
                height = Option(options, GUILayoutOption.Kind.Height, 0f),
            };
            groups.Push(g);
        }
        static void EndGroup()
        {
            if (groups.Count < 2 || groups.Peek().isArea) { Debug.LogError("GUILayout: Mismatched LayoutGroup."); return; }
            Group g = groups.Pop();
            Group p = groups.Peek();
            float w = g.horizontal && g.width > 0f ? g.width : g.extentW, h = g.height > 0f ? g.height : g.extentH;
            Advance(p, w, h);
            lastRect = new Rect(g.origin.x, g.origin.y, w, h);
        }
        public static void BeginHorizontal(params GUILayoutOption[] options) { BeginGroup(true, options); }
        public static void EndHorizontal() { EndGroup(); }
        public static void BeginVertical(params GUILayoutOption[] options) { BeginGroup(false, options); }
        public static void EndVertical() { EndGroup(); }

        public static void BeginArea(Rect screenRect)
        {
            GUI.BeginGroup(screenRect);
            groups.Push(new Group { width = screenRect.width, height = screenRect.height, isArea = true });
        }
        public static void EndArea()
        {
            if (groups.Count < 2 || !groups.Peek().isArea) { Debug.LogError("GUILayout: Mismatched LayoutGroup."); return; }
            groups.Pop();
            GUI.EndGroup();
        }

        // The window's contents are laid out below its title bar right away; the rect comes back unchanged.
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Show(text);
            GUI.BeginGroup(screenRect);
            groups.Push(new Group { origin = new Vector2(6f, 20f), width = screenRect.width - 12f, isArea = true });
            try { func(id); }
            catch (Exception e) { Debug.LogException(e); }
            while (groups.Count > 1 && !groups.Peek().isArea) groups.Pop();
            groups.Pop();
            GUI.EndGroup();
            return screenRect;
        }

        public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Kind.Height, height); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.Kind.ExpandHeight, expand ? 1f : 0f); }
    }
}
