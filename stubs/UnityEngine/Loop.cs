// Stand-in for the Unity engine's player loop: scene objects, the order of messages in a frame, coroutines,
// deferred Destroy and level loading. EngineHost is the public face the start program drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    // What the start program (the host's part) calls: scenes, resources, and one frame at a time.
    public static class EngineHost
    {
        public static void RegisterScene(string name, Action build)
        {
            Loop.scenes.RemoveAll(s => s.name == name);
            Loop.scenes.Add((name, build));
        }
        // Ends every object, kept ones too, and what waits on them: a fresh start for the next run.
        public static void Reset()
        {
            foreach (GameObject go in Loop.LiveGameObjects().Where(g => g.transform.parent == null)) go.DestroyNow();
            Loop.Clear();
            Resources.loaded.Clear();
            Resources.registry.Clear();
            BMConnection.Reset();
            Loop.prefabs.Clear();
        }
        public static void RegisterResource(string path, Func<Object> create) { Resources.registry[path] = create; }
        // Builds objects that stay out of the scene (prefabs): they get no messages until instantiated.
        public static GameObject BuildPrefab(Func<GameObject> build)
        {
            bool before = Loop.buildingPrefab;
            Loop.buildingPrefab = true;
            try { GameObject go = build(); Loop.prefabs[go.name] = go; return go; } finally { Loop.buildingPrefab = before; }
        }
        public static void LoadScene(string name) { Application.LoadLevel(name); Loop.DoPendingLoad(); }
        public static void Step() { Loop.Frame(); }
        // What IMGUI showed in the last frame.
        public static string[] GuiShown { get { return GUI.drawnThisFrame.ToArray(); } }
        public static bool QuitRequested { get { return Loop.quit; } }
        public static void Quit() { Application.Quit(); Loop.EndOfFrame(); }
        public static void Press(KeyCode key) { Input.Press(key, true); }
        public static void Release(KeyCode key) { Input.Press(key, false); }
        public static void MoveMouse(Vector3 screenPoint) { Input.MoveMouse(screenPoint); }
        public static void SetAxis(string name, float value) { Input.SetAxis(name, value); }
        public static void Type(string text) { Input.Type(text); }
        // The app going to the background (true) or coming back (false): OnApplicationPause to every script.
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in Loop.behaviours.ToArray()) if (!mb.destroyed) Messages.Send(mb, "OnApplicationPause", paused);
        }
        public static void Touch(Vector2? at) { Input.Touch(at); }
    }

    internal static class Loop
    {
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object target, float time)> delayedDestroys = new List<(Object, float)>();
        static readonly List<MonoBehaviour> awakeLater = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool buildingPrefab, loadingScene, quit, quitAsked, quitCancelled;
        static string pendingLevel;
        internal static bool LevelPending { get { return pendingLevel != null; } }
        // The prefabs built, by name, for the copies other peers make (Network.Instantiate).
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static GameObject Prefab(string name) { return prefabs.TryGetValue(name, out GameObject go) && go ? go : null; }
        static bool pendingAdditive;
        static AsyncOperation pendingOperation;
        static float fixedAccumulator;

        internal static void Clear()
        {
            delayedDestroys.Clear();
            destroyQueue.Clear();
            pendingLevel = null;
            quit = quitAsked = false;
            Time.timeScale = 1f;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Input.Clear();
            Network.Close();
            Screen.SetResolution(1280, 720, false);
            Screen.ApplyResolution();
        }

        internal static void Register(GameObject go) { if (!go.isPrefab) gameObjects.Add(go); }
        internal static void Unregister(GameObject go) { gameObjects.Remove(go); }
        internal static IEnumerable<GameObject> LiveGameObjects() { return gameObjects.Where(g => !g.destroyed).ToArray(); }
        internal static IEnumerable<Object> AllLiveObjects()
        {
            foreach (GameObject go in LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                yield return go;
                foreach (Component c in go.components.ToArray()) if (!c.destroyed) yield return c;
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb) || c.gameObject.isPrefab) return;
            behaviours.Add(mb);
            if (!c.gameObject.activeInHierarchy) return;
            if (loadingScene) awakeLater.Add(mb);
            else Awaken(mb);
        }
        internal static void ComponentRemoved(Component c)
        {
            if (c is MonoBehaviour mb) { behaviours.Remove(mb); StopAll(mb); }
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Messages.Send(mb, "Awake");
            if (mb.isEnabled && mb.gameObject.activeInHierarchy && !mb.destroyed) Messages.Send(mb, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            MonoBehaviour[] affected = go.GetComponentsInChildren<MonoBehaviour>(true)
                .Where(mb => mb.gameObject.activeInHierarchy == nowActive).ToArray();
            foreach (MonoBehaviour mb in affected)
            {
                if (nowActive)
                {
                    if (!mb.awoken) { if (loadingScene) awakeLater.Add(mb); else Awaken(mb); }
                    else if (mb.isEnabled) Messages.Send(mb, "OnEnable");
                }
                else
                {
                    StopAll(mb);
                    if (mb.awoken && mb.isEnabled) Messages.Send(mb, "OnDisable");
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || !mb.gameObject.activeInHierarchy) return;
            Messages.Send(mb, mb.isEnabled ? "OnEnable" : "OnDisable");
        }

        internal static void SendDestroyMessages(MonoBehaviour mb, bool wasActive)
        {
            if (mb.awoken && wasActive && mb.isEnabled) Messages.Send(mb, "OnDisable");
            if (mb.awoken) Messages.Send(mb, "OnDestroy");
            StopAll(mb);
            behaviours.Remove(mb);
        }

        internal static void DestroyLater(Object o, float time) { delayedDestroys.Add((o, time)); }

        static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.isEnabled && mb.gameObject.activeInHierarchy; }

        // As in the engine, a script enabled during a pass gets that message from the next frame on.
        static void ForEach(string message)
        {
            foreach (MonoBehaviour mb in behaviours.Where(Runs).ToArray())
                if (Runs(mb) && mb.started && Messages.Find(mb.GetType(), message, 0) != null) Messages.Send(mb, message);
        }
        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (Runs(mb) && mb.awoken && !mb.started)
                {
                    mb.started = true;
                    Messages.Send(mb, "Start");
                }
        }

        internal static void Frame()
        {
            if (pendingLevel != null) DoPendingLoad();
            Network.Pump();
            Time.BeginFrame();
            Input.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (Time.timeScale > 0f && fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                ForEach("FixedUpdate");
                Time.inFixedStep = false;
                Physics.Step(Time.fixedDeltaTime);
            }
            Camera.ProcessMouseEvents();
            RunStarts();
            ForEach("Update");
            StepCoroutines(c => !(c.waitingOn is WaitForEndOfFrame));
            ForEach("LateUpdate");
            Camera.RenderAll();
            StepCoroutines(c => c.waitingOn is WaitForEndOfFrame);
            GUI.BeginFrame();
            // IMGUI runs once per script in each frame in this stub, with no separate layout,
            // repaint or input events; Unity calls OnGUI several times a frame, at least once for
            // layout and once for repaint.
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (Runs(mb) && mb.started && Messages.Find(mb.GetType(), "OnGUI", 0) != null) { GUI.BeginOnGUI(); Messages.Send(mb, "OnGUI"); }
            EndOfFrame();
            Input.EndFrame();
        }

        internal static void EndOfFrame()
        {
            Screen.ApplyResolution();
            foreach (var d in delayedDestroys.Where(d => d.time <= Time.time).ToArray())
            {
                delayedDestroys.Remove(d);
                Object.Destroy(d.target);
            }
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                o.DestroyNow();
            }
            if (quitAsked)
            {
                quitAsked = false;
                quitCancelled = false;
                foreach (MonoBehaviour mb in behaviours.ToArray()) if (!mb.destroyed) Messages.Send(mb, "OnApplicationQuit");
                if (!quitCancelled) { quit = true; PlayerPrefs.Save(); }
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var co = new Coroutine { owner = owner, methodName = name };
            if (routine == null) { co.done = true; return co; }
            co.stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            owner.coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void StopAll(MonoBehaviour mb)
        {
            foreach (Coroutine c in mb.coroutines) c.done = true;
            mb.coroutines.Clear();
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case WaitForSeconds w: return Time.time >= co.resumeAt;
                case Coroutine inner: return inner.done;
                case AsyncOperation op: return op.isDone;
                case WWW www: return www.isDone;
                default: return true;
            }
        }

        static void StepCoroutines(Func<Coroutine, bool> phase)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine co in mb.coroutines.ToArray())
                    if (!co.done && co.startedFrame != Time.frameCount && phase(co) && Ready(co)) Advance(co);
            }
        }

        // Runs the coroutine up to its next yield.
        static void Advance(Coroutine co)
        {
            co.startedFrame = Time.frameCount;
            IEnumerator current = co.stack.Peek();
            bool more;
            try { more = current.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); }
            if (!more)
            {
                if (co.stack.Count > 0) co.stack.Pop();
                co.done = true;
                co.owner.coroutines.Remove(co);
                return;
            }
            co.waitingOn = current.Current;
            if (co.waitingOn is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
        }

        // ---- levels ----
        internal static AsyncOperation RequestLoad(string name, bool additive)
        {
            if (!scenes.Any(s => s.name == name))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return new AsyncOperation { isDone = true };
            }
            pendingLevel = name;
            pendingAdditive = additive;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        internal static void DoPendingLoad()
        {
            if (pendingLevel == null) return;
            string name = pendingLevel;
            bool additive = pendingAdditive;
            AsyncOperation op = pendingOperation;
            pendingLevel = null;
            int index = scenes.FindIndex(s => s.name == name);
            if (!additive)
            {
                foreach (GameObject go in LiveGameObjects().Where(g => g.transform.parent == null && !g.dontDestroyOnLoad))
                    go.DestroyNow();
                Application.loadedLevelName = name;
            }
            loadingScene = true;
            try { scenes[index].build(); }
            finally { loadingScene = false; }
            foreach (MonoBehaviour mb in awakeLater.ToArray()) Awaken(mb);
            awakeLater.Clear();
            op.isDone = true;
            if (!additive)
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (!mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Send(mb, "OnLevelWasLoaded", index);
        }
    }
}
