/*
 * Sends analytics and gameplay telemetry to a remote document store and writes to disk whatever it
 * cannot send. Start runs on one persistent instance and a duplicate destroys itself; it prepares
 * local folders and DataGroup caches, checks the build version, logs in and opens a session
 * through DoInit, then uploads earlier cached data in LocalSync. A Sync coroutine then calls
 * DoSync every few seconds. DoSync bundles frame stats, captured log errors, queued events, group
 * queues and replay chunks into one newline-delimited bulk request. Game sessions open and close
 * around rounds through InitGameSession and EndGameSession, which pause the periodic sync and
 * flush once first. When an upload fails or cannot be tried, session, game session, high score,
 * frame, error and event records go through SaveJSON to the DataGroup of their type instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using CodeProject;
using Ionic.Zlib;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

/// <summary>
/// One instance lives for the whole run through DontDestroyOnLoad, and static members reach it
/// through me; most work runs as coroutines that yield one frame at a time while waiting on HTTP
/// requests.
/// </summary>
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Storage groups set in the inspector. Refresh indexes them into groupDict and lists, and
    /// CheckFolders, LocalSync and DoSync walk this array in order.
    /// </summary>
    public DataGroup[] groups;
    /// <summary>
    /// Each group's localList, keyed by group type and refilled by Refresh after the group has
    /// reloaded.
    /// </summary>
    public Dictionary<string, DataList> lists = new Dictionary<string, DataList>();
    /// <summary>
    /// Maps a record type such as sessionType or frameType to its group. SaveJSON and LocalSync
    /// need it filled by Refresh first; a type with no group can't be cached, and SaveJSON only
    /// logs a warning for it.
    /// </summary>
    public Dictionary<string, DataGroup> groupDict = new Dictionary<string, DataGroup>();
    /// <summary>
    /// The live instance, set in Start. ClearLocalData, BlockingRequest and the update dialog reach
    /// instance state through it.
    /// </summary>
    public static DataManager me;

    /// <summary>
    /// While set, HasConnection reports false, which switches off every request guarded by it.
    /// </summary>
    public static bool EMERGENCY_SHUTOFF;

    public string gitHash;
    public string branch;

    public string flurryAndroidAPIKey;
    public string flurryiOSAPIKey;
    public string facebookAPIKey;
    public bool enableFlurry;
    public bool enableGameAnalytics;
    public bool enableSuiteConnection;

    /// <summary>
    /// Ends the Sync loop after its current pass. Only DoQuit sets it, and this class never clears
    /// it.
    /// </summary>
    public bool cancelSync = false;
    /// <summary>
    /// While true, Sync passes skip DoSync but keep their minSyncTime pacing. It is set around
    /// login and game-session changes so the periodic sync can't upload between the flush and the
    /// arrival of the new session ids.
    /// </summary>
    public bool pauseSync = false;
    public bool initGameSession = false;
    /// <summary>
    /// Set when the version check reports that this build is not current.
    /// </summary>
    public bool needUpdate = false;
    public bool showGUI = false;

    /// <summary>
    /// True from RunInitGameSession until LeaveGameSession. While it is true, DoSync also tags
    /// every record with the game session ids.
    /// </summary>
    public static bool inGame = false;
    /// <summary>
    /// Set at the end of DoInit, or straight away in Start when the suite connection is off.
    /// CheckConnection only starts Reconnect once it is set.
    /// </summary>
    public static bool FinishInit = false;
    public static bool FBIsInit = false;

    /// <summary>
    /// Time the current Sync pass started, used to space passes at least minSyncTime apart.
    /// </summary>
    private float syncStartTime;
    /// <summary>
    /// Set by SetNoConnection after a failed request. CheckConnection clears it once the device
    /// reports reachability again, and while it is set HasConnection is false.
    /// </summary>
    private bool connectionFail = false;

    public string gameType;
    /// <summary>
    /// Server id of the latest game session. Unlike gameSessionID it survives LeaveGameSession, so
    /// CurrentReplayURL can still point at the round just played.
    /// </summary>
    public string gameSessionHold;

    /// <summary>
    /// When true, Start runs LocalSync to upload cached data, except on a carrier network.
    /// </summary>
    public static bool autoSync = true;

    /// <summary>
    /// Cleared when a folder check fails, or when ClearLocalData runs with no instance. Nothing
    /// sets it back, so Start's Refresh stays skipped for the rest of the process.
    /// </summary>
    private static bool doLocal = true;

    /// <summary>
    /// CheckFolder with cull deletes oldest files until a folder holds no more than this many.
    /// </summary>
    public static int MaxFilesPerDirectory = 500;

    public static int MaxDirectorySize = 20000000;

    /// <summary>
    /// Warning and error log entries from CaptureLog waiting for the next DoSync, which empties the
    /// list when it joins the entries.
    /// </summary>
    [SerializeField] private List<string> errors = new List<string>();
    /// <summary>
    /// Events queued by LogSuiteEvent. DoSync sends them as one document and then clears the list.
    /// </summary>
    [SerializeField] private List<SuiteEvent> events = new List<SuiteEvent>();

    // Sync Variables
    public int localSessionID = 0;
    /// <summary>
    /// Local id of the game session cached when RunInitGameSession got no server id. 0 means none,
    /// and LeaveGameSession resets it.
    /// </summary>
    public int localGameSessionID = 0;

    /// <summary>
    /// One header line and one document line, each ending in a newline. A bulk body is a run of
    /// these pairs, for example a create action line followed by a frame document line.
    /// </summary>
    public static String BULK_LINE_FORMAT = "{0}\n{1}\n";

    /// <summary>
    /// Filled from saved prefs in FirstInit, or from the login answer in DoInit. It goes into each
    /// session and game session document.
    /// </summary>
    private string userID = null;

    // Update Variables
    private string updateMessage = null;
    /// <summary>
    /// Filled from the version-check answer when the build is out of date. Version, message and
    /// time appear in the update dialog, and the hash goes into the download link.
    /// </summary>
    private string updateVersion = null;
    private string updateHash = null;
    private DateTime updateTime;
    private string replayError;

    /// <summary>
    /// Set by DoQuit so that the next quit, including DoQuit's own Application.Quit, is not
    /// cancelled again by OnApplicationQuit.
    /// </summary>
    private bool allowQuitting = false;
    private float quitStart = 0f;

    public string SuiteHost = "http://suite.example";
    public string SuiteSuffix = "/gimbalcop";
    public string QueueURL = "http://queue.example:9200";

    public string ProductionIndex = "production";
    public string EditorIndex = "development";

    public string email = String.Empty;
    public string hashedPassword = String.Empty;
    public string versionString = "v0.1";

    public string AWSID = "YOUR_AWS_ACCESS_KEY_ID";
    public string AWSSecretKey = "YOUR_AWS_SECRET_KEY";

    /// <summary>
    /// Shortest span, in seconds, between the starts of two Sync passes.
    /// </summary>
    public float minSyncTime = 5f;
    /// <summary>
    /// Longest time DoQuit waits on the final sync before quitting anyway.
    /// </summary>
    private float quitTimeOut = 5f;

    /// <summary>
    /// Callback for request results: the response text on success, or an error message on failure.
    /// </summary>
    public delegate void Response(String data);

    /// <summary>
    /// Seconds between reachability checks while connectionFail is set.
    /// </summary>
    private float connectionCheckInterval = 15;
    private float connectionCheckStart;

    /// <summary>
    /// Samples collected by Update while the suite connection is on. Each frame appends one value
    /// to all five lists, so they stay index-aligned until DoSync drains them together into one
    /// frame document.
    /// </summary>
    private List<float> frameTimes = new List<float>();
    private List<int> rends = new List<int>();
    private List<int> frameCounts = new List<int>();
    private List<int> tris = new List<int>();
    private List<int> verts = new List<int>();

    /// <summary>
    /// Base address for the version check, login and download page requests.
    /// </summary>
    public string SuiteURL { get { return SuiteHost + SuiteSuffix; } }

    /// <summary>
    /// Index segment for every queue request. It always returns ProductionIndex.
    /// </summary>
    public string ESIndex { get { return ProductionIndex; } }
    /// <summary>
    /// QueueURL and the index joined by a slash; the _bulk, _mget and per-type document paths are
    /// added to it.
    /// </summary>
    public string ESURL { get { return String.Format("{0}/{1}", QueueURL, ESIndex); } }

    /// <summary>
    /// Server id of the current session. It stays empty until DoInit's bulk answer or Reconnect
    /// supplies one, and Sync, DoSync and RunInitGameSession only upload while it is set.
    /// </summary>
    public string sessionID = String.Empty;
    /// <summary>
    /// Server id of the open game session. It is cleared by LeaveGameSession, and RunEndGameSession
    /// only uploads while it is set.
    /// </summary>
    public string gameSessionID = String.Empty;

    /// <summary>
    /// The checks run in order: the emergency switch, then a recent failed request, then the
    /// device's own reachability. Any of them alone is enough to report no connection.
    /// </summary>
    public bool HasConnection
    {
        get
        {
            if (DataManager.EMERGENCY_SHUTOFF)
                return false;

            if (connectionFail)
                return false;

            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }

    /// <summary>
    /// True on mobile data. In that case DoSync caches instead of posting, and Start skips
    /// LocalSync.
    /// </summary>
    public bool LimitedNetwork
    {
        get
        {
            return (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork);
        }
    }

    /// <summary>
    /// With the index named production, the short format carries only the game session id; any
    /// other index is added as a second argument. It reads gameSessionHold, so it still works after
    /// the session has ended.
    /// </summary>
    public string CurrentReplayURL { get { return ESIndex=="production" ? String.Format(ReplayShortURL, gameSessionHold) : String.Format(ReplayURL, gameSessionHold, ESIndex); } }

    /// <summary>
    /// Set after DoInit's device lookup, whether that lookup succeeded or not.
    /// </summary>
    public static bool PulledUsername = false;

    /// <summary>
    /// Start runs as a coroutine. The log hook is installed before anything else, so warnings
    /// raised during setup are captured too. Refresh runs only if the folders checked out, and
    /// FirstInit is started without waiting, so analytics and LocalSync begin while login is still
    /// in progress.
    /// </summary>
    private IEnumerator Start()
    {
        // A second instance, for example from reloading the scene that holds this object, removes
        // itself and keeps the existing me.
        if (me != null && me != this)
        {
            Destroy(gameObject);
            yield break;
        }

        me = this;
        DontDestroyOnLoad(this);

        Application.RegisterLogCallback(CaptureLog);
        StartCoroutine(CheckVersion());

        yield return null;

        // SetUpLocal clears doLocal on a folder failure, and the check below reads that result.
        foreach (IEnumerable e in SetUpLocal())
            yield return e;

        if (doLocal)
        {
            foreach (IEnumerable e in Refresh(true))
                yield return e;
        }

        // With the suite connection off, no DoInit runs, so FinishInit is set here instead.
        if (enableSuiteConnection)
        {
            StartCoroutine(FirstInit());
        }
        else
        {
            DataManager.FinishInit = true;
        }
        InitAnalytics();

        if (autoSync && !LimitedNetwork)
        {
            StartCoroutine(LocalSync());
        }
    }

    /// <summary>
    /// Steps through CheckFolders one frame per check and stops at the first folder that fails,
    /// switching local storage off. It never sets doLocal back to true.
    /// </summary>
    IEnumerable SetUpLocal()
    {
        foreach (bool success in CheckFolders())
        {
            if (!success)
            {
                Debug.LogWarning("Uh oh, folders don't check out");
                doLocal = false;
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Asks the builds controller whether gitHash is the current build, but only while a connection
    /// is up. A transport error is logged and sets the no-connection state, and the reply text is
    /// parsed either way. An answer with an error field is only logged. When current is false, the
    /// update details are read and a dialog is shown whose OK button opens the download page for
    /// this platform and the new build's hash.
    /// </summary>
    IEnumerator CheckVersion()
    {
        if (HasConnection)
        {
            JSONObject login = JSONObject.Create();
            login.AddField(NO_REDIRECT, 1);
            login.AddField("hash", gitHash);
            login.AddField("action", "check_version");

            WWW versionRequest = new WWW(SuiteURL + "/controllers/builds.php", login);
            while (!versionRequest.isDone)
                yield return null;

            if (versionRequest.error != null)
            {
                Debug.LogWarning(versionRequest.error);
                SetNoConnection();
            }

            JSONObject response = JSONObject.Create(versionRequest.text, -2, false, false);

            if (response.HasField("error"))
            {
                Debug.LogWarning(response);
            }
            else
            {
                response.GetField("current", (JSONObject current) =>
                {
                    if (!current.b)
                    {
                        needUpdate = true;
                        response.GetField(ref updateVersion, "version", null);
                        response.GetField(ref updateMessage, "message", null);
                        response.GetField(ref updateHash, "hash", null);
                        response.GetField("timestamp", (JSONObject timestamp) => { updateTime = DateTime.Parse(timestamp.str); }, null);
                        DialogMessage confirm = new DialogMessage(DialogMessages.newVersion);
                        confirm.message = string.Format(confirm.message, updateVersion, Utility.DateTimeFormat(updateTime), updateMessage);
                        confirm.okButtonDelegate = delegate
                        {
                            // Platforms not listed, such as the Windows editor, keep win32. A
                            // Windows player switches to win64 only when the ProgramFiles variable
                            // does not contain x86.
                            string platform = "win32";
                            switch (Application.platform)
                            {
                                case RuntimePlatform.OSXPlayer:
                                case RuntimePlatform.OSXEditor:
                                    platform = "osx";
                                    break;
                                case RuntimePlatform.Android:
                                    platform = "android";
                                    break;
                                case RuntimePlatform.LinuxPlayer:
                                    platform = "linux";
                                    break;
                                case RuntimePlatform.WindowsPlayer:
                                    if (!Environment.GetEnvironmentVariable("ProgramFiles").Contains("x86"))
                                    {
                                        platform = "win64";
                                    }
                                    break;
                            }
                            Application.OpenURL(String.Format("{0}/controllers/users.php?action=goto_download&platform={1}&id={2}", me.SuiteURL, platform, me.updateHash));
                        };
                        DialogOverlayScreen.ShowDialog(confirm);
                    }
                }, null);
            }
        }
    }

    /// <summary>
    /// Fetches a stored game session document by id with a GET and starts its replay. The loading
    /// indicator stops on both callbacks, including the immediate failure DoRequest gives when
    /// offline. The replay starts only when _source has both type and level; without _source the
    /// raw answer is logged, and a _source that lacks either field does nothing more.
    /// </summary>
    public void LoadReplayById( string id )
    {
        LoadingIndicator.StartIndication();
        DataManager.me.DoRequest(DataManager.me.ESURL + "/game_session/" + id, null, delegate(String data)
        {
            LoadingIndicator.StopIndication();
            JSONObject json = JSONObject.Create(data, 1, true, false);
            json.GetField("_source", delegate(JSONObject source)
            {
                if( source.HasField("type") && source.HasField("level") )
                {
                    SelectRecordingScreen.StartReplay( new ReplayArguments() { id = id, gameMode = source["type"].str, level = source["level"].str, ingress = PlayRecordingScreen.REPLAYINGRESS.WEB } );
                }
            },
            new JSONObject.FieldNotFound(delegate(string s)
            {
                    Debug.LogError( data );
            }));
        }, delegate(String data) 
        {
            LoadingIndicator.StopIndication();
            Debug.LogError( data );
        }, "GET");
    }

    /// <summary>
    /// Deletes the persistent data folder and rebuilds the local state in order: folders first,
    /// then group counters, then a group reload, then a new cached session if there is no server
    /// session. Only an IOException from the delete is caught and logged, and the rebuild still
    /// runs after it.
    /// </summary>
    public static IEnumerator ClearLocalData()
    {
        try
        {
            // GetLocalPath("/") is the persistent data folder itself, so everything under it is
            // removed, not only the group caches.
            Directory.Delete(GetLocalPath("/", false), true);
        }
        catch (IOException e)
        {
            Debug.LogError(e.Message);
        }

        if (me)
        {
            foreach (IEnumerable _ in me.SetUpLocal())
                yield return _;
            foreach (DataGroup group in me.groups) // the counters start again with the emptied folders
                group.lastLocalID = 0;
            foreach (IEnumerable _ in me.Refresh(true))
                yield return _;
            if (String.IsNullOrEmpty(me.sessionID)) // the cached session went with them: cache it again
                yield return me.StartCoroutine(me.FirstInit());
        }
        else
            doLocal = false;
    }

    /// <summary>
    /// Takes one sample per frame for each stat list. The lists grow until the next DoSync builds
    /// its frame document, which empties them whether or not the upload succeeds.
    /// </summary>
    void Update()
    {
        // Track FPS

        if (enableSuiteConnection)
        {
            frameCounts.Add(Time.frameCount);
            frameTimes.Add(Time.deltaTime);
            rends.Add(SRenderer.frameCount);
            tris.Add(STri.frameCount);
            verts.Add(SVertex.frameCount);
        }
    }

    /// <summary>
    /// Pools are cleared on every scene load, before any open game session is ended.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        Utility.ClearAllPools();
        if (inGame) // a round left before its end (exit, restart): its game session ends with it
            LeaveGameSession();
    }

    /// <summary>
    /// When offline, fail runs at once inside this call with "No connection". Otherwise the request
    /// runs as a coroutine on this object, and its callbacks fire in a later frame.
    /// </summary>
    public void DoRequest(String URL, String request, Response response = null, Response fail = null, string mode = "POST")
    {
        if (!HasConnection)
        {
            Debug.LogWarning("No connection");
            if (fail != null)
                fail("No connection");
            return;
        }
        StartCoroutine(RequestCoroutine(URL, request, response, fail, mode));
    }

    /// <summary>
    /// Wraps Request so it can be handed to StartCoroutine.
    /// </summary>
    public IEnumerator RequestCoroutine(String URL, String request, Response response = null, Response fail = null, string mode = "POST")
    {
        foreach (IEnumerable e in Request(URL, request, response, fail, mode))
            yield return e;
    }

    /// <summary>
    /// Sends request as a UTF-8 body, or with no body when it is null or empty, using the given
    /// method, and polls once a frame until the request is done. A response passes its text to
    /// response; without one, fail gets the exception message. If the connection is down when this
    /// starts, only a warning is logged and neither callback runs.
    /// </summary>
    public IEnumerable Request(String URL, String request, Response response = null, Response fail = null, string mode = "POST")
    {
        if (HasConnection)
        {
            byte[] data = null;
            if (!String.IsNullOrEmpty(request))
            {
                data = new UTF8Encoding().GetBytes(request);
            }
            HTTP.Request r = new HTTP.Request(mode, URL, data);
            r.Send();
            while (!r.isDone)
            { yield return null; }

            if (r.response != null)
            {
                if (response != null)
                    response(r.response.Text);
            }
            else if (fail != null)
            {
                fail(r.exception.Message);
            }

        }
        else
        {
            Debug.LogWarning("Can't request");
        }
    }

    /// <summary>
    /// Lets an iterator wait on DoRequest. The completion flag is appended to both callbacks, and
    /// combined delegates run in order, so the caller's callback has finished before the loop ends.
    /// A null callback is fine here, because null plus a delegate is just that delegate. When
    /// offline, fail fires inside DoRequest, so the loop never yields.
    /// </summary>
    public IEnumerable BlockingRequest(String URL, String request, Response response = null, Response fail = null, string mode = "POST")
    {
        bool complete = false;
        me.DoRequest(URL, request, response + delegate(string data) { complete = true; }, fail + delegate(string error) { complete = true; });
        while (!complete)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Builds the header line for a bulk create of one document of the given type. With a null id
    /// the server assigns one, which DoInit, DoSync and RunInitGameSession read back from the
    /// create item of the answer. With an id, such as a SHA-1 of the content, the same content maps
    /// to the same document; ignore_conflicts is set on the action either way.
    /// </summary>
    public static JSONObject CreateAction(String type, String id = null)
    {
        JSONObject create = JSONObject.Create();
        create.AddField("create", delegate(JSONObject action)
                                {
                                    action.AddField("ignore_conflicts", true);
                                    action.AddField("_type", type);
                                    if (id != null)
                                    {
                                        action.AddField("_id", id);
                                    }
                                });

        return create;
    }
    /// <summary>
    /// Header for a partial update of an existing document, so an id is required. RunEndGameSession
    /// pairs it with a line of the form {"doc":{...}}.
    /// </summary>
    public static JSONObject UpdateAction(String type, String id)
    {
        JSONObject update = JSONObject.Create();
        update.AddField("update", delegate(JSONObject action)
                                  {
                                      action.AddField("_type", type);
                                      action.AddField("_id", id);
                                  });

        return update;
    }

    /// <summary>
    /// Tags a record with the best session reference available: the server id if known, otherwise a
    /// positive local id of the cached session; with neither, only a warning is logged.
    /// withGameSession applies the same order to the game session ids.
    /// </summary>
    void AddSessionIDs(JSONObject data, bool withGameSession)
    {
        if (!String.IsNullOrEmpty(sessionID))
        {
            data.AddField(SESSION_ID, sessionID);
        }
        else if (localSessionID > 0)
        {
            data.AddField(LOCAL_SESSION_ID, localSessionID);
        }
        else
        {
            Debug.LogWarning("no session ids found - " + sessionID + " - " + localSessionID);
        }

        if (withGameSession)
        {
            if (!String.IsNullOrEmpty(gameSessionID))
            {
                data.AddField(GAME_SESSION_ID, gameSessionID);
            }
            else if (localGameSessionID > 0)
            {
                data.AddField(LOCAL_GAME_SESSION_ID, localGameSessionID);
            }
            else
            {
                Debug.LogWarning("no game session ids found");
            }
        }
    }

    /// <summary>
    /// Returns {"bool":{"must":[{"query_string":{"default_field":field,"query":value}}]}}, a query
    /// that matches value against a single field.
    /// </summary>
    public static JSONObject ESQuery(String field, String value)
    {
        return JSONObject.Create(delegate(JSONObject query)
                              {
                                  query.AddField("bool",
                                                 delegate(JSONObject match)
                                                 {
                                                     match.AddField("must", delegate(JSONObject must)
                                                                            {
                                                                                must.Add(delegate(JSONObject condition)
                                                                                         {
                                                                                             condition.AddField("query_string",
                                                                                                                delegate(JSONObject qString)
                                                                                                                {
                                                                                                                    qString.AddField("default_field", field);
                                                                                                                    qString.AddField("query", value);
                                                                                                                });
                                                                                         });
                                                                            });
                                                 });
                              });
    }

    const int MapIDChunkSize = 15;

    /// <summary>
    /// Looks IDs up in batches through _mget on the given type and passes each returned doc to
    /// mapFunction, waiting for each batch before filling the next. count++ compares before it
    /// increments, so a batch is sent once the 17th ID is added: 40 IDs go as 17, 17 and 6. The
    /// final call sends whatever is left, so an empty list still makes one request with no docs.
    /// </summary>
    public IEnumerable MapIDs(List<string> IDs, string type, Utility.JSONObjectVoid mapFunction)
    {
        JSONObject sessionRequest = JSONObject.Create();
        JSONObject docList = null;
        sessionRequest.AddField("docs", delegate(JSONObject docs) { docList = docs; });
        int count = 0;
        for (int i = 0; i < IDs.Count; i++)
        {
            docList.Add(JSONObject.Create(delegate(JSONObject doc) { doc.AddField("_id", IDs[i]); }));
            if (count++ > MapIDChunkSize)
            {
                count = 0;
                foreach (IEnumerable _ in GetObjectsForMap(type, mapFunction, sessionRequest))
                    yield return _;
                docList.Clear();
            }
        }
        foreach (IEnumerable _ in GetObjectsForMap(type, mapFunction, sessionRequest))
            yield return _;
    }

    /// <summary>
    /// Every entry in the answer's docs array goes to mapFunction without filtering, so the mapper
    /// has to check for _source itself. The fail delegate is empty, so a failed batch simply maps
    /// nothing.
    /// </summary>
    IEnumerable GetObjectsForMap(string type, Utility.JSONObjectVoid mapFunction, JSONObject request)
    {
        foreach (IEnumerable _ in BlockingRequest(ESURL + "/" + type + "/_mget", request.ToString(), delegate(string data)
                                                                                                      {
                                                                                                          JSONObject sessResp = JSONObject.Create(data, -2, false, false);
                                                                                                          sessResp.GetField("docs",
                                                                                                                            delegate(JSONObject docs)
                                                                                                                            {
                                                                                                                                foreach (JSONObject doc in docs.list)
                                                                                                                                {
                                                                                                                                    mapFunction(doc);
                                                                                                                                }
                                                                                                                            }, null);
                                                                                                      }, delegate(string error) { }))
            yield return _;
    }

    /// <summary>
    /// Example: GetLocalPath("/lists", true) gives the persistent data path followed by
    /// /lists/local.
    /// </summary>
    public static string GetLocalPath(String path, bool local = false)
    {
        return Application.persistentDataPath + path + (local ? "/local" : String.Empty);
    }

    /// <summary>
    /// Yields one result per step: the lists folder first, then each group's own checks. It yields
    /// false and stops at the first failure, and yields a final true when all of them passed.
    /// </summary>
    public IEnumerable<bool> CheckFolders()
    {
        foreach (bool success in CheckFolder(GetLocalPath("/lists", true)))
        {
            if (!success)
            {
                yield return false;
                yield break;
            }

            yield return true;
        }

        foreach (DataGroup group in groups)
        {
            foreach (bool success in group.CheckFolders(String.Empty))
            {
                if (!success)
                {
                    yield return false;
                    yield break;
                }

                yield return true;
            }
        }

        yield return true;
    }

    /// <summary>
    /// Creates the folder if it is missing, and counts a folder that already exists as success.
    /// With cull, the oldest file is deleted repeatedly while the folder holds more than
    /// MaxFilesPerDirectory files, yielding after each deletion: 503 files give three deletions and
    /// three yields, then the final result.
    /// </summary>
    public static IEnumerable<bool> CheckFolder(String path, bool cull = false)
    {
        bool success = false;
        try
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                success = true;
            }
            else
            {
                success = true;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't create folder " + path + ": " + e.Message);
            success = false;
        }

        if (cull)
        {
            while (Directory.GetFiles(path).Length > MaxFilesPerDirectory)
            {
                try
                {
                    if (!DeleteOldestFile(path))
                    {
                        Debug.LogError("Error culling " + path + ", couldn't delete oldest file");
                        success = false;
                    }
                    else
                    {
                        success = true;
                    }
                }
                catch (IOException e)
                {
                    Debug.LogError(e.Message);
                    success = false;
                }
                yield return success;
            }
        }
        yield return success;
    }

    /// <summary>
    /// Removes the file with the earliest creation time and returns false only when the folder is
    /// gone. CheckFolder calls it only while the folder holds more than the limit, so First always
    /// has a file to return there.
    /// </summary>
    public static bool DeleteOldestFile(string path)
    {
        if (Directory.Exists(path))
        {
            FileData fileData = CodeProject.FastDirectoryEnumerator.EnumerateFiles(path).OrderBy((FileData f) => f.CreationTime).First();
            File.Delete(fileData.Path);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returned by ReadString and ReadStringAsync in place of text when the file does not exist.
    /// </summary>
    public const String fileNotFound = "notfound";

    /// <summary>
    /// Writes only when no file exists at path, so an existing file is left unchanged and the new
    /// data is dropped. IO errors are logged.
    /// </summary>
    public static void SaveString(String path, String data)
    {
        try
        {
            if (!File.Exists(path))
            {
                File.WriteAllText(path, data);
            }
        }
        catch (IOException e)
        {
            Debug.LogError(e.Message);
        }
    }

    public static String ReadString(String path)
    {
        if (File.Exists(path))
        {
            using (StreamReader sr = new StreamReader(path))
            {
                return sr.ReadToEnd();
            }
        }
        return fileNotFound;
    }

    const int readSize = 4096;
    /// <summary>
    /// Reads up to readSize characters per step into a buffer sized from the file's byte length,
    /// yielding null after each read and the text as the last element. A 10000-byte ASCII file is
    /// read as 4096, 4096 and then the remaining 1808 characters. Multi-byte UTF-8 gives fewer
    /// characters than bytes, so only the first readIdx characters are used.
    /// </summary>
    public static IEnumerable<String> ReadStringAsync(String path)
    {
        if (File.Exists(path))
        {
            FileInfo f = new FileInfo(path);
            char[] buffer = new char[f.Length];
            int readIdx = 0;
            using (StreamReader sr = new StreamReader(path))
            {
                while (sr.Peek() >= 0)
                {
                    if (readIdx + readSize > buffer.Length)
                    {
                        readIdx += sr.Read(buffer, readIdx, buffer.Length - readIdx);
                    }
                    else
                        readIdx += sr.Read(buffer, readIdx, readSize);

                    yield return null;
                }
            }
            yield return new String(buffer, 0, readIdx);
        }
        else
            yield return fileNotFound;
    }

    public int GetMaxLocalID(String path)
    {
        return 0;
    }

    #region Analytics
    /// <summary>
    /// Only the enableFlurry agent needs a start call here; the other sinks in LogEvent are called
    /// without one.
    /// </summary>
    public void InitAnalytics()
    {
        if (enableFlurry)
            InitFlurry();
    }

    private void InitFlurry()
    {
        FlurryAgent.Instance.onStartSession(flurryAndroidAPIKey);
        FlurryAgent.Instance.setReportLocation(true);
    }

    /// <summary>
    /// Sends one event to each enabled sink. The suite copy is only queued and leaves with the next
    /// DoSync.
    /// </summary>
    public void LogEvent(String eventID)
    {
        if (enableFlurry)
            FlurryAgent.Instance.logEvent(eventID);
        if (enableGameAnalytics)
            GA.API.Design.NewEvent(eventID);
        if (enableSuiteConnection)
            LogSuiteEvent(eventID, null);
    }

    /// <summary>
    /// Same fan-out with parameters; for the enableGameAnalytics call they are serialized into a
    /// single JSON string.
    /// </summary>
    public void LogEvent(String eventID, Dictionary<String, String> parameters)
    {
        if (enableFlurry)
            FlurryAgent.Instance.logEvent(eventID, parameters);
        if (enableGameAnalytics)
            GA.API.Quality.NewEvent(eventID, JSONObject.Create(parameters).ToString());
        if (enableSuiteConnection)
            LogSuiteEvent(eventID, parameters);
    }

    private void LogSuiteEvent(String eventID, Dictionary<String, String> parameters)
    {
        events.Add(new SuiteEvent
                       {
                           id = eventID,
                           parameters = parameters
                       });
    }
    #endregion //Analytics

    /// <summary>
    /// Keeps everything except plain Log messages. Quotes are escaped, and CR and LF become the
    /// two-character texts \r and \n, so an entry holds no raw line breaks. A warning at 3.5 s
    /// reading bad "x" is stored as one line starting with Warning 3.5 followed by the escaped
    /// pieces.
    /// </summary>
    void CaptureLog(String logString, String stacktrace, LogType type)
    {
        if (type != LogType.Log)
        {
            logString = logString.Replace("\"", "\\\"");
            string error = type + " " + Time.realtimeSinceStartup + "\r\n" + logString + "\r\n" + stacktrace;
            error = error.Replace("\r", "\\r");
            error = error.Replace("\n", "\\n");
            errors.Add(error);
        }
    }

    /// <summary>
    /// Unity lets this message run as a coroutine; the events are queued for the suite like any
    /// other LogEvent.
    /// </summary>
    IEnumerator OnApplicationPause(bool pauseState)
    {
        // Skip a frame because the log callback occurs after we can log
        yield return null;

        if (pauseState)
        {
            LogEvent("pause");
        }
        else
        {
            LogEvent("unpause");
        }
    }

    /// <summary>
    /// The first quit with the suite connection on is cancelled so DoQuit can flush. DoQuit sets
    /// allowQuitting first, so its own Application.Quit is let through.
    /// </summary>
    void OnApplicationQuit()
    {
        if (enableSuiteConnection && !allowQuitting)
        {
            Application.CancelQuit();
            StartCoroutine(DoQuit());
        }
    }

    /// <summary>
    /// Queues a quit event, stops further Sync passes and runs one last DoSync so the event and the
    /// pending stats are sent or cached before exit.
    /// </summary>
    IEnumerator DoQuit()
    {
        if (enableSuiteConnection)
        {
            LogEvent("quit");
            cancelSync = true;
            allowQuitting = true;
            quitStart = Time.time;
            foreach ( IEnumerable _ in DoSync( ) )
            {
                yield return _;

                // The timeout is only checked between the steps DoSync yields, so a single long
                // step can run past it.
                if (Time.time - quitStart > quitTimeOut)
                    Application.Quit();
            }

            Application.Quit();
        }
    }

    /// <summary>
    /// Marks the connection as down, which makes HasConnection false, and starts polling
    /// reachability until it returns.
    /// </summary>
    public void SetNoConnection()
    {
        connectionFail = true;
        StartCoroutine(CheckConnection());
    }

    /// <summary>
    /// The wait is the interval minus the time since the last check: last check at 100 s and now
    /// 104 s gives an 11 s wait. Before any check connectionCheckStart is 0, so later in a run the
    /// first recheck comes on the next frame. Recovery only restarts the session if init has
    /// finished without a server session.
    /// </summary>
    IEnumerator CheckConnection()
    {
        while (connectionFail)
        {
            yield return new WaitForSeconds(connectionCheckInterval - (Time.time - connectionCheckStart));
            connectionCheckStart = Time.time;
            connectionFail = Application.internetReachability == NetworkReachability.NotReachable;
            if (connectionFail)
            {
                Debug.Log("still fail");
            }
        }
        if (String.IsNullOrEmpty(sessionID) && FinishInit)
            StartCoroutine(Reconnect());
    }

    // Back after a start without the server: the cache goes up, and the session cached then is this run's.
    IEnumerator Reconnect()
    {
        bool back = false; // asked quietly first: while the server stays down a recheck logs (and caches) nothing
        // A GET of this device's document. Only a reply sets back, and the null fail callback lets
        // a failure pass silently.
        foreach (IEnumerable _ in Request(ESURL + "/" + deviceType + "/" + SystemInfo.deviceUniqueIdentifier, null, answer => back = true, null, "GET"))
            yield return _;
        if (!back)
        {
            // The cycle starts again through another reachability wait.
            SetNoConnection();
            yield break;
        }
        // Groups are reloaded before LocalSync uploads their caches and rebuilds sessionIDMap,
        // whose entry for localSessionID then holds the server id of the session cached at start.
        foreach (IEnumerable _ in Refresh(true))
            yield return _;
        yield return StartCoroutine(LocalSync());
        string registered;
        // If the upload did not map the cached session, the whole attempt repeats after another
        // connection check.
        if (sessionIDMap != null && sessionIDMap.TryGetValue(localSessionID, out registered))
        {
            sessionID = registered;
            StartCoroutine("Sync");
        }
        else
            SetNoConnection();
    }

    /// <summary>
    /// groupDict gets each entry before that group's refresh, and lists gets the group's localList
    /// only after its refresh has finished. Every group is refreshed deeply, whatever deep says.
    /// </summary>
    public IEnumerable Refresh(bool deep = false)
    {
        foreach (DataGroup group in groups)
        {
            groupDict[group.type] = group;
            foreach (IEnumerable _ in group.Refresh(true))
                yield return _;

            lists[group.type] = group.localList;
        }
    }

    /// <summary>
    /// Joins the items with commas and empties the list, returning null for an empty list: [3, 4,
    /// 5] gives "3,4,5" and leaves the list empty. Because it clears the list, DoSync calls it
    /// exactly once per list per pass.
    /// </summary>
    private static String ListToString<T>(List<T> list)
    {
        if (list.Count == 0)
        {
            return null;
        }
        StringBuilder sb = new StringBuilder();
        foreach (T item in list)
        {
            sb.Append(item).Append(",");
        }
        if (sb.Length > 0)
        {
            sb.Length--;
        }
        list.Clear();
        return sb.ToString();
    }

    public void Login(string email, string hashedPassword)
    {
        StartCoroutine(DoLogin(email, hashedPassword));
    }

    /// <summary>
    /// Pending data is flushed once under the current session while periodic sync is paused, then
    /// DoInit opens a new session with the new credentials and restarts Sync itself.
    /// </summary>
    IEnumerator DoLogin(string email, string hashedPassword)
    {
        if (enableSuiteConnection)
        {
            pauseSync = true;
            foreach (IEnumerable _ in DoSync())
                yield return _;

            foreach (IEnumerable _ in DoInit(email, hashedPassword))
                yield return _;
            pauseSync = false;
        }
    }

    /// <summary>
    /// Saved credentials and user id replace the inspector values only when they are non-empty.
    /// </summary>
    IEnumerator FirstInit()
    {
        UserInfo.LoadFromPlayerPrefs();
        if (!String.IsNullOrEmpty(UserInfo.email))
        {
            email = UserInfo.email;
        }
        if (!String.IsNullOrEmpty(UserInfo.hashedPassword))
        {
            hashedPassword = UserInfo.hashedPassword;
        }
        if (!String.IsNullOrEmpty(UserInfo.id))
        {
            userID = UserInfo.id;
        }
        foreach ( IEnumerable _ in DoInit(email, hashedPassword) )
            yield return _;
    }

    private const String localDataRoot = "/data";

    /// <summary>
    /// Record types, used as _type in bulk actions and, for the records that are cached, as the
    /// groupDict key SaveJSON looks up.
    /// </summary>
    public const string sessionType = "session";
    public const string gameSessionType = "game_session";
    public const string settingsType = "settings";
    public const string perfSettingsType = "perf_settings";
    public const string gameSettingsType = "game_settings";
    public const string trackDataType = "trackdata";
    public const string deviceType = "device";
    public const string deviceTypeType = "device_type";
    public const string frameType = "frame";
    public const string errorType = "error";
    public const string eventType = "event";
    public const string highScoreType = "high_score";
    public const string replayType = "replay";
    /// <summary>
    /// Field of a stored record that LocalSync reads back to pair a local id with the server _id.
    /// </summary>
    public const string LOCAL_ID = "localID";
    public const string SESSION_ID = "session_id";
    public const string LOCAL_SESSION_ID = "local_session_id";
    public const string GAME_SESSION_ID = "game_session_id";
    public const string LOCAL_GAME_SESSION_ID = "local_game_session_id";
    public const string ShareURLFB = "https://www.facebook.com/sharer/sharer.php?u={0}";
    public const string ShareURLTW = "https://www.twitter.com/share?url={0}&text={1}";
    public const string ShareURLGP = "https://plus.google.com/share?url={0}";
    /// <summary>
    /// Formats read by CurrentReplayURL: game session id first, then index.
    /// </summary>
    public const string ReplayURL = "http://suite.example/gimbalcop/replay.php?id={0}&index={1}";
    public const string ReplayShortURL = "http://suite.example/gimbalcop/replay.php?id={0}";
    public const string NO_REDIRECT = "no_redirect";
    public const string EMAIL = "email";
    public const string HPASS = "hpass";

    /// <summary>
    /// Opens a new session. It describes the device type, logs in, looks up or creates this
    /// device's document, describes the settings, and posts all of it as one bulk request that
    /// creates the session. Without a server session id, the session is cached locally and its
    /// local id kept. Settings are always saved locally, and Sync is restarted at the end.
    /// </summary>
    IEnumerable DoInit(string email, string hashedPassword)
    {
        sessionID = String.Empty;
        StringBuilder request = new StringBuilder();
        // The compass is switched on first, so the compass field reports its state after that
        // request.
        Input.compass.enabled = true;
        JSONObject deviceTypeObj = JSONObject.Create();
        deviceTypeObj.AddField("model", SystemInfo.deviceModel);
        deviceTypeObj.AddField("type", SystemInfo.deviceType.ToString());
        deviceTypeObj.AddField("platform", Application.platform.ToString());
        deviceTypeObj.AddField("cpu", SystemInfo.processorType);
        deviceTypeObj.AddField("cpuCount", SystemInfo.processorCount);
        deviceTypeObj.AddField("sysMem", SystemInfo.systemMemorySize);
        deviceTypeObj.AddField("gfxMem", SystemInfo.graphicsMemorySize);
        deviceTypeObj.AddField("gfxName", SystemInfo.graphicsDeviceName);
        deviceTypeObj.AddField("shaderModel", SystemInfo.graphicsShaderLevel);
        deviceTypeObj.AddField("accel", SystemInfo.supportsAccelerometer);
        deviceTypeObj.AddField("gyro", SystemInfo.supportsGyroscope);
        deviceTypeObj.AddField("compass", Input.compass.enabled);
        deviceTypeObj.AddField("location", SystemInfo.supportsLocationService);
        deviceTypeObj.AddField("vibrator", SystemInfo.supportsVibration);
        // The id is a SHA-1 of the description, so devices that describe themselves identically
        // share one device-type document.
        string dTypeID = Utility.SHA1String(deviceTypeObj.ToString());
        JSONObject dTypeCreate = CreateAction(deviceTypeType, dTypeID);
        request.Append(String.Format(BULK_LINE_FORMAT, dTypeCreate, deviceTypeObj));

        JSONObject response = JSONObject.Create();
        // The preset error means any path that never replaces response counts as a failure.
        response.AddField(errorType, "noconnection");

        bool deviceExists = false;

        if (HasConnection)
        {
            JSONObject login = JSONObject.Create();
            login.AddField(EMAIL, email);
            login.AddField(HPASS, hashedPassword);
            login.AddField(NO_REDIRECT, 1);
            login.AddField(deviceType, SystemInfo.deviceUniqueIdentifier);
            login.AddField(deviceTypeType, dTypeID);
            login.AddField("device_name", SystemInfo.deviceName);

            WWW loginRequest = new WWW(SuiteURL + "/controllers/login.php", login);
            while (!loginRequest.isDone)
                yield return null;

            // After a transport error, SetNoConnection makes the HasConnection checks below fail,
            // so the device lookup and bulk post are skipped and the session is cached.
            if (loginRequest.error != null)
            {
                Debug.LogWarning(loginRequest.error);
                SetNoConnection();
            }

            response = JSONObject.Create(loginRequest.text, -2, false, false);

            if (response.HasField("error"))
            {
                Debug.LogWarning(response);
            }
            else
            {
                // On a successful login the user id is saved to prefs, and any trackData in the
                // answer is stored as the track data override.
                response.GetField("id", (JSONObject id) => { userID = id.ToString(); }, null);
                PlayerPrefs.SetString(PlayerPrefsKeys.userID, userID);
                response.GetField("trackData", (JSONObject trackData) => { PlayerPrefs.SetString(PlayerPrefsKeys.trackDataOverride, trackData.str); }, null);
            }
        }

        // A found device document supplies the stored username and stops a second device document
        // from being created below.
        if (HasConnection)
        {
            HTTP.Request r = new HTTP.Request("GET", QueueURL + "/" + ESIndex + "/device/" + SystemInfo.deviceUniqueIdentifier);
            r.Send();
            while (!r.isDone)
                yield return null;

            if (r.response != null)
            {
                response = JSONObject.Create(r.response.Text, -2, false, false);
                response.GetField("_source", (JSONObject source) =>
                                                 {
                                                     deviceExists = true;
                                                     source.GetField("username", (JSONObject username) =>
                                                                              {
                                                                                  UserInfo.username = username.str;
                                                                                  // The settings field is only overwritten when it
                                                                                  // exists and is not being edited.
                                                                                  if (MM_SettingsScreen.me &&
                                                                                      MM_SettingsScreen.me.userName &&
                                                                                      !MM_SettingsScreen.me.userName.Editing)
                                                                                  {
                                                                                      MM_SettingsScreen.me.userName.Text = UserInfo.username;
                                                                                  }
                                                                              }, null);
                                                     // The stored placeholder name "username" is replaced
                                                     // with a generated one, and the settings screen is
                                                     // updated with it.
                                                     if (UserInfo.username == "username")
                                                     {
                                                         UserInfo.username = RandomNameGenerator.GenerateNameLong();
                                                         MM_SettingsScreen.UpdateUsername(UserInfo.username);
                                                     }
                                                 }, null);
            }
            else
            {
                Debug.LogWarning("WWW Error on get device");
                SetNoConnection();
            }
            PulledUsername = true;
        }

        JSONObject session = JSONObject.Create();
        session.AddField("userID", userID);
        session.AddField("build", versionString);
        session.AddField("hash", gitHash);
        session.AddField("branch", branch);
        session.AddField("platform", Application.platform.ToString());
        session.AddField("connection", Application.internetReachability.ToString());
        session.AddField("resolution", Screen.width + "," + Screen.height);
        session.AddField(deviceType, SystemInfo.deviceUniqueIdentifier);

        // Only a device that was not found gets a create action. Its username falls back to a
        // generated name when none is known.
        if (!deviceExists)
        {
            JSONObject device = JSONObject.Create();
            device.AddField("name", SystemInfo.deviceName);
            if (string.IsNullOrEmpty(UserInfo.username))
            {
                UserInfo.username = RandomNameGenerator.GenerateNameLong();
            }
            device.AddField("username", UserInfo.username);
            device.AddField("type", dTypeID);

            JSONObject deviceCreate = CreateAction(deviceType, SystemInfo.deviceUniqueIdentifier);
            request.Append(String.Format(BULK_LINE_FORMAT, deviceCreate, device));
        }

        // The settings id is a SHA-1 of these values, so identical settings share one document,
        // which the session references by that id.
        JSONObject settings = JSONObject.Create();
        settings.AddField("dev", false);
        settings.AddField("skinning", true);
        settings.AddField("wobble", false);
        settings.AddField("pooling", true);
        settings.AddField("recording", true);
        settings.AddField("dev_build", Debug.isDebugBuild);
        string settingsID = Utility.SHA1String(settings.ToString());
        JSONObject settingsCreate = CreateAction(settingsType, settingsID);
        request.Append(String.Format(BULK_LINE_FORMAT, settingsCreate, settings));
        session.AddField(settingsType, settingsID);

        // No id is given, so the server's id for the session comes back in the create item of the
        // answer, below.
        JSONObject sessionCreate = CreateAction(sessionType);
        request.Append(String.Format(BULK_LINE_FORMAT, sessionCreate, session));

        // The error is preset again, so a post that never happens still counts as a failure.
        response = JSONObject.Create();
        response.AddField(errorType, "noconnection");

        if (HasConnection)
        {
            if (request.Length > 0)
            {
                HTTP.Request r = new HTTP.Request("POST", QueueURL + "/" + ESIndex + "/_bulk", new UTF8Encoding().GetBytes(request.ToString()));
                r.Send();
                while (!r.isDone)
                    yield return null;

                if (r.response != null)
                {
                    response = JSONObject.Create(r.response.Text, -2, false, false);
                    response.GetField("items", delegate(JSONObject items)
                    {
                        foreach (JSONObject item in items.list)
                        {
                            item.GetField("create", delegate(JSONObject create)
                            {
                                create.GetField("_type", delegate(JSONObject type)
                                {
                                    if (type.str == sessionType)
                                    {
                                        create.GetField(ref sessionID, "_id", null);
                                    }
                                }, null);
                            }, null);
                        }
                    }, null);
                }
                else
                    Debug.Log("WWW Error on init");
            }
            else
            {
                Debug.LogWarning("no init request?");
            }
        }
        // A reply clears the preset error only when its parsed body has no error field, and even
        // then a session id is needed. Otherwise the session is cached, and the group's latest
        // local id becomes localSessionID for AddSessionIDs.
        if (response.HasField(errorType) || String.IsNullOrEmpty(sessionID))
        {
            Debug.Log("Caching session because " + response[errorType]);
            if (SaveJSON(sessionType, session))
                localSessionID = groupDict[sessionType].lastLocalID;
        }

        // Settings receive the session reference only now, once it is known whether a server or a
        // local id applies.
        AddSessionIDs(settings, false);
        SaveJSON(settingsType, settings, settingsID);

        FinishInit = true;
        // StopCoroutine with a string only stops coroutines started by name, which is why both
        // calls use "Sync". Sync exits at once if sessionID is still empty.
        StopCoroutine("Sync");
        StartCoroutine("Sync");
    }

    /// <summary>
    /// Routes a record to the DataGroup for its type and returns false when none is configured. A
    /// null id leaves the choice of id to the group.
    /// </summary>
    bool SaveJSON(string group, JSONObject data, String id = null)
    {
        if (groupDict.ContainsKey(group))
        {
            groupDict[group].SaveJSON(data, id);
            return true;
        }
        else
            Debug.LogWarning("Can't save " + group + ", add the datagroup!");

        return false;
    }

    /// <summary>
    /// Runs only while connected, with the settings spinner on. Cached sessions go first and their
    /// local ids are mapped to server ids, then game sessions, so both maps are complete before the
    /// remaining groups sync.
    /// </summary>
    IEnumerator LocalSync()
    {
        if (HasConnection)
        {
            MainMenuGUI.SettingsSpin = true;
            // New lists and maps each run, so ids from an earlier LocalSync do not carry over.
            sessionIDs = new List<string>();
            sessionIDMap = new Dictionary<int, string>();
            foreach (IEnumerable _ in groupDict[sessionType].SyncLocal())
                yield return _;

            foreach (IEnumerable _ in MapIDs(sessionIDs, sessionType, (JSONObject doc) =>
                                                                      {
                                                                          // Only docs with an _id and a localID inside _source
                                                                          // are mapped: localID 3 with _id abc gives
                                                                          // sessionIDMap[3] = "abc".
                                                                          if (doc["_id"] && doc["_source"] && doc["_source"][LOCAL_ID])
                                                                          {
                                                                              sessionIDMap[(int)doc["_source"][LOCAL_ID].n] = doc["_id"].str;
                                                                          }
                                                                      }))
                yield return _;

            gameSessionIDs = new List<string>();
            gameSessionIDMap = new Dictionary<int, string>();
            foreach (IEnumerable _ in groupDict[gameSessionType].SyncLocal())
                yield return _;

            foreach (IEnumerable _ in MapIDs(gameSessionIDs, gameSessionType, (JSONObject doc) =>
                                                                              {
                                                                                  if (doc["_id"] && doc["_source"] && doc["_source"][LOCAL_ID])
                                                                                  {
                                                                                      gameSessionIDMap[(int)doc["_source"][LOCAL_ID].n] = doc["_id"].str;
                                                                                  }
                                                                              }))
                yield return _;

            for (int i = 0; i < groups.Length; i++)
            {
                DataGroup group = groups[i];
                if (group.type != sessionType && group.type != gameSessionType)
                {
                    foreach (IEnumerable _ in group.SyncLocal())
                    {
                        yield return _;
                        // The remaining groups sync only between rounds; each step waits while a
                        // round is on.
                        while (GameController.RoundOn)
                            yield return null;
                    }
                }
            }
            MainMenuGUI.SettingsSpin = false;
        }
    }

    /// <summary>
    /// Sequence numbers stamped on replay and frame documents. frameOrder counts up for the whole
    /// process, while replayOrder restarts at each game session start and end.
    /// </summary>
    private static int replayOrder = 0;
    private static int frameOrder = 0;

    /// <summary>
    /// Server id of the last game session left, set by LeaveGameSession.
    /// </summary>
    public static string LastReplayID;

    /// <summary>
    /// Filled by LocalSync from the _mget answers: local id of a cached record to its server id.
    /// The id lists beside them are what MapIDs looks up, and they are reset at the start of each
    /// LocalSync.
    /// </summary>
    public static Dictionary<int, string> sessionIDMap;
    public static List<string> sessionIDs;
    public static Dictionary<int, string> gameSessionIDMap;
    public static List<string> gameSessionIDs;

    /// <summary>
    /// Exits at once without a server session. Otherwise each pass lasts at least minSyncTime: a
    /// pass that took 1.2 s is followed by a 3.8 s wait with the default 5 s. Paused passes still
    /// wait the full time.
    /// </summary>
    IEnumerator Sync()
    {
        if (!String.IsNullOrEmpty(sessionID))
        {
            while (!cancelSync)
            {
                syncStartTime = Time.time;
                if (!pauseSync)
                {
                    foreach (IEnumerator _ in DoSync())
                        yield return _;
                }
                if ((Time.time - syncStartTime) < minSyncTime)
                {
                    yield return new WaitForSeconds(minSyncTime - (Time.time - syncStartTime));
                }
            }
        }
    }

    /// <summary>
    /// Builds one bulk body and posts it when allowed. Frame, error and event data are emptied from
    /// memory while the body is built, so when the post fails or is skipped they survive only
    /// through the caching step at the end.
    /// </summary>
    IEnumerable DoSync()
    {
        MainMenuGUI.SettingsSpin = true;
        StringBuilder request = new StringBuilder();
        JSONObject frames = JSONObject.Create();
        // The game session id is added only while a round is open.
        AddSessionIDs(frames, inGame);
        frames.AddField("order", frameOrder++);
        // Each ListToString empties its list, so the next pass starts with fresh samples.
        frames.AddField("counts", ListToString(frameCounts));
        frames.AddField("times", ListToString(frameTimes));
        frames.AddField("rends", ListToString(rends));
        frames.AddField("tris", ListToString(tris));
        frames.AddField("verts", ListToString(verts));

        JSONObject framesCreate = CreateAction(frameType);

        request.Append(String.Format(BULK_LINE_FORMAT, framesCreate, frames));

        JSONObject errs = null;
        if (errors.Count > 0)
        {
            errs = JSONObject.Create();
            AddSessionIDs(errs, inGame);
            errs.AddField(errorType, ListToString(errors));

            JSONObject errsCreate = CreateAction(errorType);

            request.Append(String.Format(BULK_LINE_FORMAT, errsCreate, errs));
        }

        // A group with queued data adds one document holding its queue as a JSON array, under the
        // group's name.
        foreach (DataGroup group in groups)
        {
            if (group.dataQueue.Count > 0)
            {
                JSONObject gObj = JSONObject.Create();
                AddSessionIDs(gObj, inGame);
                gObj.type = JSONObject.Type.ARRAY;
                gObj.list = group.dataQueue;

                JSONObject gCreate = CreateAction(group.name);

                request.Append(String.Format(BULK_LINE_FORMAT, gCreate, gObj));
            }
        }

        JSONObject evts = null;
        if (events.Count > 0)
        {
            evts = JSONObject.Create();
            AddSessionIDs(evts, inGame);
            evts.AddField(eventType, JSONObject.Create(delegate(JSONObject eventsJ)
                                                           {
                                                               foreach (SuiteEvent e in events)
                                                               {
                                                                   eventsJ.Add(e.JSON());
                                                               }
                                                           }));

            JSONObject evtsCreate = CreateAction(eventType);

            request.Append(String.Format(BULK_LINE_FORMAT, evtsCreate, evts));
            events.Clear();
        }

        JSONObject replayData = null;
        // Replay chunks are taken only when a recorder and GUI exist and no recording is being
        // played back. The chunks are cleared afterwards even when SaveChunks returned null.
        if (SceneController.me != null && GUIController.me != null && GUIController.me.currentScreen != PlayRecordingScreen.me)
        {
            JSONObject data = SceneController.me.SaveChunks();
            if (data != null)
            {
                data.Bake();

                replayData = JSONObject.Create();
                AddSessionIDs(replayData, inGame);
                replayData.AddField("order", replayOrder++);
                replayData.AddField("data", data);

                foreach (IEnumerable _ in replayData.BakeAsync())
                    yield return _;

                JSONObject replayCreate = CreateAction(replayType);

                request.Append(String.Format(BULK_LINE_FORMAT, replayCreate, replayData));
            }
            else
            {
                Debug.LogWarning("That's odd, Recorder SaveChunks gave me null datas");
            }
            SceneController.me.ClearChunks();
        }

        JSONObject response = JSONObject.Create();
        // The preset error stays in place when the post is skipped, for example on a carrier
        // network or without a session id, so the data is cached.
        response.AddField(errorType, "noresponse");

        string replayID = null;

        if (HasConnection && request.Length > 0 && !LimitedNetwork && !String.IsNullOrEmpty(sessionID))
        {
            HTTP.Request r = new HTTP.Request("POST", QueueURL + "/" + ESIndex + "/_bulk", new UTF8Encoding().GetBytes(request.ToString()));
            r.Send();
            while (!r.isDone)
                yield return null;

            if (r.response != null)
            {
                response = JSONObject.Create(r.response.Text, -2, false, false);
                response.GetField("items", (JSONObject items) =>
                                   {
                                       for (int i = 0; i < items.list.Count; i++)
                                       {
                                           items[i].GetField("create", (JSONObject create) =>
                                                                   {
                                                                       create.GetField("_type", (JSONObject type) =>
                                                                                                    {
                                                                                                        if (type.str == replayType)
                                                                                                        {
                                                                                                            create.GetField(ref replayID,
                                                                                                                "_id", null);
                                                                                                        }
                                                                                                    }, null);
                                                                   }, null);
                                       }
                                   }, null);
            }
            else
            {
                Debug.Log("WWW Error in sync");
            }
        }
        // A skipped post, a failed request or an answer with an error field all cache the frame,
        // error and event documents.
        if (response.HasField(errorType))
        {
            Debug.Log("Caching sync data because " + response[errorType]);
            SaveJSON(frameType, frames);
            if (errs != null)
            {
                SaveJSON(errorType, errs);
            }
            if (evts != null)
            {
                SaveJSON(eventType, evts);
            }
        }

        // Replays are always stored locally, under the server id when the answer supplied one,
        // otherwise under an id the group picks.
        if (replayData != null)
        {
            SaveJSON(replayType, replayData, replayID);
        }
        MainMenuGUI.SettingsSpin = false;
    }

    /// <summary>
    /// Steps DoSync to its end within this single call instead of spreading it over frames.
    /// </summary>
    public void ForceSync()
    {
        foreach (IEnumerable _ in DoSync())
        { }
    }

    /// <summary>
    /// Starting the game session waits for a flush of pending data with periodic sync paused, so
    /// records from before the round keep the old session references.
    /// </summary>
    public void InitGameSession(String type)
    {
        initGameSession = true;
        gameType = type;
        StartCoroutine(DoInitGameSession(type));
    }

    IEnumerator DoInitGameSession(string type)
    {
        if (enableSuiteConnection)
        {
            pauseSync = true;
            foreach (IEnumerable _ in DoSync())
                yield return _;

            foreach (IEnumerable _ in RunInitGameSession(type))
                yield return _;
            pauseSync = false;
        }
    }

    /// <summary>
    /// Creates the game session along with its game settings and track data documents. Track data
    /// is baked over several frames first. With a server game session id the session is saved under
    /// it; otherwise it is cached and its local id kept. Either way the round is marked as open,
    /// and settings and track data are saved locally.
    /// </summary>
    IEnumerable RunInitGameSession(string gameType)
    {
        replayOrder = 0;
        String request = String.Empty;
        JSONObject session = JSONObject.Create();
        AddSessionIDs(session, false);
        session.AddField("userID", userID);
        session.AddField("name", RandomNameGenerator.GenerateNameLong());
        session.AddField("type", gameType);
        session.AddField(deviceType, SystemInfo.deviceUniqueIdentifier);
        // The level name comes from the current level object when one exists, otherwise from the
        // loaded scene.
        session.AddField("level", SnakeLevel.curLevel ? SnakeLevel.curLevel.name : Application.loadedLevelName);

        JSONObject settings = JSONObject.Create();
        // Session ids are added before hashing, so the game settings id differs from one session
        // to the next even for equal values.
        AddSessionIDs(settings, false);
        if (GameController.MainPaver)
        {
            settings.AddField("max_length", GameController.MainPaver.maxLength);
        }

        string settingsID = Utility.SHA1String(settings.ToString());
        JSONObject settingsCreate = CreateAction(gameSettingsType, settingsID);
        request += settingsCreate + "\n" + settings + "\n";

        session.AddField(gameSettingsType, settingsID);
        JSONObject trackData = null;
        string trackDataID = String.Empty;

        if (TrackData.me)
        {
            trackData = TrackData.me.JSON();
            foreach (IEnumerable _ in trackData.BakeAsync())
                yield return null;

            // The hash is taken before the session ids are added, so identical track data always
            // gets the same id across sessions.
            trackDataID = Utility.SHA1String(trackData.ToString());

            AddSessionIDs(trackData, false);
            session.AddField(trackDataType, trackDataID);
            JSONObject trackDataCreate = CreateAction(trackDataType, trackDataID);
            request += trackDataCreate + "\n" + trackData + "\n";
        }
        else
        {
            Debug.LogWarning("Can't find trackdata");
        }

        JSONObject gameSessionCreate = CreateAction(gameSessionType);

        request += gameSessionCreate + "\n" + session + "\n";

        JSONObject response = JSONObject.Create();
        response.AddField(errorType, "noresponse");

        if (HasConnection && !String.IsNullOrEmpty(sessionID))
        {
            if (!String.IsNullOrEmpty(request))
            {
                HTTP.Request r = new HTTP.Request("POST", QueueURL + "/" + ESIndex + "/_bulk", new UTF8Encoding().GetBytes(request));
                r.Send();
                while (!r.isDone)
                    yield return null;

                if (r.response != null)
                {
                    response = JSONObject.Create(r.response.Text, -2, false, false);
                    response.GetField("items", delegate(JSONObject items)
                    {
                        foreach (JSONObject item in items.list)
                        {
                            item.GetField("create", delegate(JSONObject create)
                            {
                                create.GetField("_type", delegate(JSONObject type)
                                {
                                    if (type.str == gameSessionType)
                                    {
                                        create.GetField(ref gameSessionID, "_id", null);
                                        gameSessionHold = gameSessionID;
                                    }
                                }, null);
                            }, null);
                        }
                    }, null);
                }
                else
                    Debug.Log("WWW Error in initgame");
            }
            else
            {
                Debug.LogWarning("no request in InitGameSession");
            }

            if (response.HasField("error"))
            {
                Debug.LogWarning(response);
            }
        }
        // A missing game session id alone is enough to cache, as DoInit does for the session.
        if (response.HasField(errorType) || String.IsNullOrEmpty(gameSessionID))
        {
            Debug.Log("Caching game session because " + response[errorType]);
            if (SaveJSON(gameSessionType, session))
                localGameSessionID = groupDict[gameSessionType].lastLocalID;
        }
        else
        {
            SaveJSON(gameSessionType, session, gameSessionID);
        }

        // The round counts as open even when the game session exists only locally, so later
        // records carry localGameSessionID.
        inGame = true;

        SaveJSON(gameSettingsType, settings, settingsID);
        if (trackData && !String.IsNullOrEmpty(trackDataID))
            SaveJSON(trackDataType, trackData, trackDataID);
    }

    public void EndGameSession(JSONObject highScoreData)
    {
        initGameSession = true;
        StartCoroutine(DoEndGameSession(highScoreData));
    }

    /// <summary>
    /// Same flush-then-run pattern as DoInitGameSession, so the round's last stats carry the game
    /// session ids before they are cleared.
    /// </summary>
    IEnumerator DoEndGameSession(JSONObject highScoreData)
    {
        if (enableSuiteConnection)
        {
            pauseSync = true;
            foreach (IEnumerable _ in DoSync())
                yield return _;

            foreach (IEnumerable _ in RunEndGameSession(highScoreData))
                yield return _;

            pauseSync = false;
        }
    }

    /// <summary>
    /// Posts the high score together with an update that writes the round length onto the game
    /// session document, then leaves the game session. Only the high score is cached when the post
    /// does not go out.
    /// </summary>
    IEnumerable RunEndGameSession(JSONObject highScoreData)
    {
        replayOrder = 0;
        StringBuilder request = new StringBuilder();
        AddSessionIDs(highScoreData, inGame);
        highScoreData.AddField(deviceType, SystemInfo.deviceUniqueIdentifier);
        JSONObject highScoreCreate = CreateAction(highScoreType);
        request.Append(String.Format(BULK_LINE_FORMAT, highScoreCreate.ToString(), highScoreData.ToString()));

        // The update body has the form {"doc":{"length":...}}, which changes only that field of
        // the stored game session.
        request.Append(String.Format(BULK_LINE_FORMAT, UpdateAction(gameSessionType, gameSessionID).ToString(), JSONObject.Create(delegate(JSONObject gSess)
        {
            gSess.AddField("doc", delegate(JSONObject doc) { doc.AddField("length", GameController.CurrentRound.RoundTime); });
        }).ToString()));

        JSONObject response = JSONObject.Create();
        response.AddField(errorType, "noresponse");

        // Both the session and the game session must have server ids, because the update action
        // addresses the game session document by id.
        if (HasConnection && !String.IsNullOrEmpty(sessionID) && !String.IsNullOrEmpty(gameSessionID))
        {
            if (request.Length > 0)
            {
                HTTP.Request r = new HTTP.Request("POST", QueueURL + "/" + ESIndex + "/_bulk", new UTF8Encoding().GetBytes(request.ToString()));
                r.Send();
                while (!r.isDone)
                    yield return null;

                // Any response counts as success here; the body is not parsed.
                if (r.response != null)
                {
                    response.RemoveField(errorType);
                }
                else
                    Debug.Log("WWW Error in initgame");
            }
            else
            {
                Debug.LogWarning("no request in InitGameSession");
            }

            if (response.HasField("error"))
            {
                Debug.LogWarning(response);
            }
        }
        if (response.HasField(errorType))
        {
            Debug.Log("Caching high score because " + response[errorType]);
            SaveJSON(highScoreType, highScoreData);
        }

        LeaveGameSession();
    }

    /// <summary>
    /// Keeps the finished game session's id in LastReplayID, then clears both game session ids and
    /// inGame, so later records carry only the session reference.
    /// </summary>
    void LeaveGameSession()
    {
        LastReplayID = gameSessionID;
        gameSessionID = String.Empty;
        localGameSessionID = 0;
        inGame = false;
    }
}
