// The data service of "Main Menu": the DataManager object with the inspector values its code reads, pointed
// at the game's servers by the start program's server setting (the suite site and the document queue share
// one address; stubs/Server stands in for both).
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    // --server URL or $GAME_SERVER; the stand-in's own address when neither is given.
    public static string ServerURL = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:8765";
    public static string GitHash = "headless", Branch = "master";

    static readonly string[] DataTypes = { "session", "game_session", "settings", "game_settings", "trackdata",
        "frame", "error", "event", "high_score", "replay" };

    static void DataService()
    {
        DataManager data = new GameObject("DataManager").AddComponent<DataManager>();
        data.groups = DataTypes.Select(type => new DataGroup { name = type, type = type, extension = ".json" }).ToArray();
        data.enableSuiteConnection = true;
        data.enableFlurry = false;
        data.enableGameAnalytics = false;
        data.gitHash = GitHash;
        data.branch = Branch;
        data.SuiteHost = ServerURL.TrimEnd('/');
        data.QueueURL = ServerURL.TrimEnd('/');
    }
}
