// The start program: the host's part. It sets the data folder and the game's server address, registers
// the scenes (built in code by Scenes.cs), loads one (and a replay by its game session id, as a replay
// link would) and runs the frame loop headless, feeding commands read from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = LevelNames.loadingLevel, replay = null; // "Loading" loads "Main Menu"
        string data = Environment.GetEnvironmentVariable("GAME_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--server" && i + 1 < args.Length) Scenes.ServerURL = args[++i];
            else if (args[i] == "--replay" && i + 1 < args.Length) replay = args[++i];
            else scene = args[i];
        }
        Application.persistentDataPath = Path.GetFullPath(data);
        Directory.CreateDirectory(Application.persistentDataPath);
        Scenes.Register();
        EngineHost.LoadScene(scene);
        if (replay != null) // as a replay link opens the game, once the data service has started (after "Loading")
        {
            while (DataManager.me == null) EngineHost.Step();
            DataManager.me.LoadReplayById(replay);
        }

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line, last = null;
            while ((line = Console.In.ReadLine()) != null) commands.Add(last = line);
            if (last?.Trim() != "quit") commands.Add("quit"); // a quit already asked finishes its own sync
        }) { IsBackground = true }.Start();

        var pace = Stopwatch.StartNew();
        while (!EngineHost.QuitRequested)
        {
            if (commands.TryTake(out string command)) Run(command.Trim());
            else Frame(pace);
        }
        return 0;
    }

    // One frame, paced to the loop's frame step so that time and outside requests keep step.
    static void Frame(Stopwatch pace)
    {
        EngineHost.Step();
        int wait = (int)(Time.frameStep * 1000 - pace.ElapsedMilliseconds);
        if (wait > 0) Thread.Sleep(wait);
        pace.Restart();
    }

    static void Frames(int n)
    {
        var pace = Stopwatch.StartNew();
        for (int i = 0; i < n && !EngineHost.QuitRequested; i++) Frame(pace);
    }

    public static void Run(string command)
    {
        string[] words = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string arg = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "click": Click(arg); break;
            case "key": EngineHost.Press(Key(arg)); Frames(1); EngineHost.Release(Key(arg)); Frames(1); break;
            case "hold": EngineHost.Press(Key(arg)); Frames(1); break;
            case "release": EngineHost.Release(Key(arg)); Frames(1); break;
            case "type": EngineHost.Type(arg); Frames(1); break;
            case "phone": Scenes.Phone(arg); Frames(1); break;
            case "axis":
                string[] parts = arg.Split(' ');
                EngineHost.SetAxis(string.Join(" ", parts.Take(parts.Length - 1)), float.Parse(parts.Last(), System.Globalization.CultureInfo.InvariantCulture));
                Frames(1);
                break;
            case "mouse":
                string[] xy = arg.Split(' ');
                EngineHost.MoveMouse(new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0));
                Frames(1);
                break;
            case "wait": Frames(int.Parse(arg)); break;
            case "screen": Console.Write(Scenes.Describe()); break;
            case "show": Show(arg); break;
            case "hydra": case "spacenav": case "touch": case "accel": Scenes.Device(words[0], arg); Frames(1); break;
            case "where": case "cockpit": Scenes.Device(words[0], arg); break;
            case "quit": EngineHost.Quit(); break;
            case "background": EngineHost.ApplicationPause(true); Frames(2); break;
            case "foreground": EngineHost.ApplicationPause(false); Frames(2); break;
            case "network": Application.internetReachability = (NetworkReachability)Enum.Parse(typeof(NetworkReachability), arg, true); Frames(1); break;
            default: Console.WriteLine("unknown command: " + command); break;
        }
    }

    // Switches the GUI to the named screen, as an editor's start-screen mark would open it.
    static void Show(string name)
    {
        GUIScreen screen = GUIController.me ? GUIController.me.GetComponentsInChildren<GUIScreen>(true).FirstOrDefault(s => s.name == name) : null;
        if (screen) GUIController.SwitchScreen(screen);
        else Console.WriteLine("no screen named " + name);
        Frames(2);
    }

    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

    // Mouse down, then up, at the object's point on the screen: the game's own ray casts decide what is hit.
    static void Click(string name)
    {
        GameObject target = GameObject.Find(name);
        if (!target) { Console.WriteLine("no active object named " + name); return; }
        Vector3 point = target.collider ? target.collider.bounds.center : target.transform.position;
        Camera cam = Camera.allCameras.Where(c => (c.cullingMask & (1 << target.layer)) != 0).OrderByDescending(c => c.depth).FirstOrDefault();
        if (cam == null) { Console.WriteLine("no camera sees " + name); return; }
        EngineHost.MoveMouse(cam.WorldToScreenPoint(point));
        Frames(1);
        EngineHost.Press(KeyCode.Mouse0);
        Frames(1);
        EngineHost.Release(KeyCode.Mouse0);
        Frames(2);
    }
}
