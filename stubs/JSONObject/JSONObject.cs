// Stand-in for the JSONObject library the game uses (JSONObject and JSONTemplates), written from
// how the game calls it, so the game builds and runs headless on .NET.
// Strings are kept as raw JSON text: the parser stores the characters between the quotes as they
// are (escapes included) and printing writes str back between quotes unchanged, so the game's own
// hand-escaped text (DataManager's error log) and text read from the server both round-trip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

    public delegate void AddJSONContents(JSONObject self);
    public delegate void FieldNotFound(string name);
    public delegate void GetFieldResponse(JSONObject obj);

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public float n;
    public bool b;

    // The exact number when it came from text or an int (ids wider than a float print exactly).
    double? exact;

    public bool isContainer { get { return type == Type.OBJECT || type == Type.ARRAY; } }

    public static JSONObject arr { get { return new JSONObject { type = Type.ARRAY }; } }

    public static JSONObject Create() { return new JSONObject(); }

    public static JSONObject Create(string text) { return Create(text, -2, false, false); }

    public static JSONObject Create(string text, int maxDepth, bool storeExcessLevels, bool strict)
    {
        if (string.IsNullOrEmpty(text)) return new JSONObject();
        try
        {
            Parser p = new Parser { s = text, maxDepth = maxDepth, store = storeExcessLevels };
            p.SkipSpace();
            JSONObject result = p.Value(0);
            p.SkipSpace();
            if (result == null || (strict && p.i < text.Length)) return new JSONObject();
            return result;
        }
        catch (FormatException) { return new JSONObject(); }
    }

    public static JSONObject Create(AddJSONContents contents)
    {
        JSONObject obj = new JSONObject();
        contents(obj);
        return obj;
    }

    public static JSONObject Create(Dictionary<string, string> dic)
    {
        JSONObject obj = new JSONObject { type = Type.OBJECT };
        foreach (KeyValuePair<string, string> kv in dic)
            obj.AddField(kv.Key, kv.Value);
        return obj;
    }

    static JSONObject Str(string s) { return s == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = s }; }
    static JSONObject Num(float f) { return new JSONObject { type = Type.NUMBER, n = f }; }
    static JSONObject Num(int i) { return new JSONObject { type = Type.NUMBER, n = i, exact = i }; }
    static JSONObject Bool(bool v) { return new JSONObject { type = Type.BOOL, b = v }; }

    // Fields and elements

    public void AddField(string name, JSONObject obj)
    {
        // An array keeps its type here, so the new key is stored but never printed, and a null
        // value is stored as a NULL element. The library instead turns any non-object into an
        // object, keying existing array elements by their index, and ignores a null value.
        if (type == Type.NULL || type == Type.BAKED) type = Type.OBJECT; // a baked object is one again, its fields kept
        keys.Add(name);
        list.Add(obj ?? new JSONObject());
    }
    public void AddField(string name, string val) { AddField(name, Str(val)); }
    public void AddField(string name, int val) { AddField(name, Num(val)); }
    public void AddField(string name, float val) { AddField(name, Num(val)); }
    public void AddField(string name, bool val) { AddField(name, Bool(val)); }
    public void AddField(string name, AddJSONContents contents) { AddField(name, Create(contents)); }

    public void Add(JSONObject obj)
    {
        // Only a NULL object becomes an array here, and a null value is stored as a NULL element.
        // The library turns any other type into an array and ignores a null value.
        if (type == Type.NULL) type = Type.ARRAY;
        list.Add(obj ?? new JSONObject());
    }
    public void Add(string val) { Add(Str(val)); }
    public void Add(int val) { Add(Num(val)); }
    public void Add(AddJSONContents contents) { Add(Create(contents)); }

    public void RemoveField(string name)
    {
        // Every field with this name is removed here, last first. The library removes only the
        // first match.
        for (int i = keys.Count - 1; i >= 0; i--)
        {
            if (keys[i] != name) continue;
            keys.RemoveAt(i);
            if (i < list.Count) list.RemoveAt(i);
        }
    }

    // Empties the container, keeping its type.
    public void Clear()
    {
        // Type, str, n and b are left as they were here. The library's Clear also sets the type
        // back to NULL and resets those values.
        list.Clear();
        keys.Clear();
    }

    public bool HasField(string name) { return type == Type.OBJECT && keys.Contains(name); }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT) return null;
        int i = keys.IndexOf(name);
        return i >= 0 && i < list.Count ? list[i] : null;
    }

    // The callback runs after the lookup, so it may add or remove fields of this object.
    public void GetField(string name, GetFieldResponse response, FieldNotFound fail = null)
    {
        JSONObject obj = GetField(name);
        if (obj != null) { if (response != null) response(obj); }
        else if (fail != null) fail(name);
    }

    public void GetField(ref string field, string name, FieldNotFound fail = null)
    {
        JSONObject obj = GetField(name);
        if (obj != null && obj.type == Type.STRING) field = obj.str;
        else if (fail != null) fail(name);
    }
    public void GetField(ref int field, string name, FieldNotFound fail = null)
    {
        JSONObject obj = GetField(name);
        if (obj != null && obj.type == Type.NUMBER) field = (int)obj.n;
        else if (fail != null) fail(name);
    }
    public void GetField(ref float field, string name, FieldNotFound fail = null)
    {
        JSONObject obj = GetField(name);
        if (obj != null && obj.type == Type.NUMBER) field = obj.n;
        else if (fail != null) fail(name);
    }
    public void GetField(ref bool field, string name, FieldNotFound fail = null)
    {
        JSONObject obj = GetField(name);
        if (obj != null && obj.type == Type.BOOL) field = obj.b;
        else if (fail != null) fail(name);
    }

    public JSONObject this[string name] { get { return GetField(name); } }
    /// <summary>
    /// An index past the end throws here. The library's indexer gives null for it.
    /// </summary>
    public JSONObject this[int index] { get { return list[index]; } }

    // String, number and bool fields as text; null unless this is an object.
    public Dictionary<string, string> ToDictionary()
    {
        if (type != Type.OBJECT) return null;
        Dictionary<string, string> dic = new Dictionary<string, string>();
        for (int i = 0; i < keys.Count && i < list.Count; i++)
        {
            JSONObject v = list[i];
            if (v.type == Type.STRING) dic[keys[i]] = v.str;
            else if (v.type == Type.NUMBER || v.type == Type.BOOL) dic[keys[i]] = v.Print();
        }
        return dic;
    }

    // Baking

    public void Bake()
    {
        if (type == Type.BAKED) return;
        str = Print();
        Frozen();
    }

    // Prints one element per step, yielding null between steps, then bakes.
    public IEnumerable BakeAsync()
    {
        if (type == Type.BAKED) yield break;
        if (!isContainer)
        {
            Bake();
            yield break;
        }
        StringBuilder sb = new StringBuilder();
        bool obj = type == Type.OBJECT;
        sb.Append(obj ? '{' : '[');
        for (int i = 0; i < list.Count; i++)
        {
            if (i > 0) sb.Append(',');
            if (obj) sb.Append('"').Append(keys[i]).Append("\":");
            list[i].Print(sb, false, 0);
            yield return null;
        }
        sb.Append(obj ? '}' : ']');
        str = sb.ToString();
        Frozen();
    }

    // Fields are no longer found, but are kept for an AddField that makes it an object again.
    void Frozen()
    {
        type = Type.BAKED;
    }

    // Printing

    public string Print(bool pretty = false)
    {
        StringBuilder sb = new StringBuilder();
        Print(sb, pretty, 0);
        return sb.ToString();
    }

    public override string ToString() { return Print(); }

    void Print(StringBuilder sb, bool pretty, int depth)
    {
        switch (type)
        {
            case Type.BAKED: sb.Append(str); break;
            case Type.STRING: sb.Append('"').Append(str).Append('"'); break;
            case Type.NUMBER: sb.Append(NumberText()); break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.NULL: sb.Append("null"); break;
            case Type.OBJECT:
            case Type.ARRAY:
                bool obj = type == Type.OBJECT;
                sb.Append(obj ? '{' : '[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (pretty) sb.Append('\n').Append('\t', depth + 1);
                    if (obj) sb.Append('"').Append(i < keys.Count ? keys[i] : "").Append("\":");
                    list[i].Print(sb, pretty, depth + 1);
                }
                if (pretty && list.Count > 0) sb.Append('\n').Append('\t', depth);
                sb.Append(obj ? '}' : ']');
                break;
        }
    }

    // JSON has no NaN or Infinity: those print as null (valid for the server; reading null back
    // leaves a GetField(ref float) target unchanged).
    string NumberText()
    {
        if (float.IsNaN(n) || float.IsInfinity(n)) return "null";
        CultureInfo inv = CultureInfo.InvariantCulture;
        if (exact.HasValue && (float)exact.Value == n)
        {
            double d = exact.Value;
            if (d == Math.Floor(d) && Math.Abs(d) < 1e15) return ((long)d).ToString(inv);
            return d.ToString("R", inv);
        }
        if (n == Math.Floor(n) && Math.Abs(n) < 1e15) return ((long)n).ToString(inv);
        return n.ToString("R", inv);
    }

    public static implicit operator bool(JSONObject o) { return (object)o != null; }

    // Each field as a form field: strings without quotes, numbers and bools as text, the rest printed.
    public static implicit operator WWWForm(JSONObject o)
    {
        if ((object)o == null) return null;
        WWWForm form = new WWWForm();
        // An array gives an empty form here. The library adds its elements as fields keyed by
        // their index.
        if (o.type != Type.OBJECT) return form;
        for (int i = 0; i < o.keys.Count && i < o.list.Count; i++)
        {
            JSONObject v = o.list[i];
            form.AddField(o.keys[i], v.type == Type.STRING ? v.str : v.Print());
        }
        return form;
    }

    // Parsing: standard JSON. Containers deeper than
    // maxDepth (root is depth 0; -2 = no limit) are dropped, or kept as raw text (BAKED) when
    // store is set. Bad text throws FormatException, which Create turns into a NULL object.
    class Parser
    {
        public string s;
        public int i;
        public int maxDepth;
        public bool store;

        public void SkipSpace()
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == '\0')) i++;
        }

        char Peek()
        {
            if (i >= s.Length) throw new FormatException("unexpected end of JSON text");
            return s[i];
        }

        // Returns null for a container dropped by the depth limit.
        public JSONObject Value(int depth)
        {
            char c = Peek();
            if (c == '{' || c == '[')
            {
                if (maxDepth >= 0 && depth > maxDepth)
                {
                    int start = i;
                    SkipContainer();
                    return store ? new JSONObject { type = Type.BAKED, str = s.Substring(start, i - start) } : null;
                }
                return c == '{' ? Object(depth) : Array(depth);
            }
            if (c == '"') return new JSONObject { type = Type.STRING, str = RawString() };
            if (Word("true")) return Bool(true);
            if (Word("false")) return Bool(false);
            if (Word("null")) return new JSONObject();
            return Number();
        }

        JSONObject Object(int depth)
        {
            JSONObject obj = new JSONObject { type = Type.OBJECT };
            i++;
            SkipSpace();
            if (Peek() == '}') { i++; return obj; }
            while (true)
            {
                SkipSpace();
                if (Peek() != '"') throw new FormatException("expected a key at " + i);
                string key = RawString();
                SkipSpace();
                if (Peek() != ':') throw new FormatException("expected ':' at " + i);
                i++;
                SkipSpace();
                JSONObject v = Value(depth + 1);
                if (v != null) { obj.keys.Add(key); obj.list.Add(v); }
                SkipSpace();
                char c = Peek();
                i++;
                if (c == '}') return obj;
                if (c != ',') throw new FormatException("expected ',' or '}' at " + (i - 1));
            }
        }

        JSONObject Array(int depth)
        {
            JSONObject arr = new JSONObject { type = Type.ARRAY };
            i++;
            SkipSpace();
            if (Peek() == ']') { i++; return arr; }
            while (true)
            {
                SkipSpace();
                JSONObject v = Value(depth + 1);
                if (v != null) arr.list.Add(v);
                SkipSpace();
                char c = Peek();
                i++;
                if (c == ']') return arr;
                if (c != ',') throw new FormatException("expected ',' or ']' at " + (i - 1));
            }
        }

        // The text between the quotes, escapes kept as written.
        string RawString()
        {
            int start = ++i;
            while (Peek() != '"')
                i += Peek() == '\\' ? 2 : 1;
            return s.Substring(start, i++ - start);
        }

        void SkipContainer()
        {
            int level = 0;
            do
            {
                char c = Peek();
                if (c == '"') { RawString(); continue; }
                if (c == '{' || c == '[') level++;
                else if (c == '}' || c == ']') level--;
                i++;
            } while (level > 0);
        }

        bool Word(string w)
        {
            if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
            i += w.Length;
            return true;
        }

        JSONObject Number()
        {
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            double d;
            if (!double.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new FormatException("bad value at " + start);
            return new JSONObject { type = Type.NUMBER, n = (float)d, exact = d };
        }
    }
}

// Stand-in for the library's JSONTemplates: Unity values to and from JSON objects.
// To* reads exactly what From* writes; a missing field reads as 0.
public static class JSONTemplates
{
    static float F(JSONObject obj, string name)
    {
        JSONObject v = obj == null ? null : obj.GetField(name);
        return v != null ? v.n : 0f;
    }

    public static JSONObject FromVector3(Vector3 v)
    {
        JSONObject obj = JSONObject.Create();
        obj.AddField("x", v.x);
        obj.AddField("y", v.y);
        obj.AddField("z", v.z);
        return obj;
    }

    public static Vector3 ToVector3(JSONObject obj)
    {
        return new Vector3(F(obj, "x"), F(obj, "y"), F(obj, "z"));
    }

    public static JSONObject FromQuaternion(Quaternion q)
    {
        JSONObject obj = JSONObject.Create();
        obj.AddField("x", q.x);
        obj.AddField("y", q.y);
        obj.AddField("z", q.z);
        obj.AddField("w", q.w);
        return obj;
    }

    public static Quaternion ToQuaternion(JSONObject obj)
    {
        return new Quaternion(F(obj, "x"), F(obj, "y"), F(obj, "z"), F(obj, "w"));
    }

    public static JSONObject FromMatrix4x4(Matrix4x4 m)
    {
        JSONObject obj = JSONObject.Create();
        for (int r = 0; r < 4; r++)
            for (int c = 0; c < 4; c++)
                obj.AddField("m" + r + c, m[r, c]);
        return obj;
    }

    public static Matrix4x4 ToMatrix4x4(JSONObject obj)
    {
        Matrix4x4 m = new Matrix4x4();
        for (int r = 0; r < 4; r++)
            for (int c = 0; c < 4; c++)
                m[r, c] = F(obj, "m" + r + c);
        return m;
    }

    public static JSONObject FromAnimationCurve(AnimationCurve curve)
    {
        JSONObject keys = JSONObject.arr;
        foreach (Keyframe k in curve.keys)
        {
            JSONObject key = JSONObject.Create();
            key.AddField("time", k.time);
            key.AddField("value", k.value);
            key.AddField("inTangent", k.inTangent);
            key.AddField("outTangent", k.outTangent);
            keys.Add(key);
        }
        JSONObject obj = JSONObject.Create();
        obj.AddField("keys", keys);
        return obj;
    }

    public static AnimationCurve ToAnimationCurve(JSONObject obj)
    {
        JSONObject keys = obj == null ? null : obj.GetField("keys");
        List<Keyframe> frames = new List<Keyframe>();
        if (keys != null)
            foreach (JSONObject k in keys.list)
                frames.Add(new Keyframe(F(k, "time"), F(k, "value"), F(k, "inTangent"), F(k, "outTangent")));
        return new AnimationCurve(frames.ToArray());
    }
}
