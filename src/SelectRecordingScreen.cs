/*
 * Lists this device's recorded game sessions and starts a replay of the one picked. The first
 * TransitionIn posts a search to the ES server, turns each hit into a GameSession in gameSessions
 * and resets the ListView, which then asks CellForRow for each row's text. The list is fetched
 * only while gameSessions is empty, so later visits reuse it. A replay starts from the "replay"
 * button or from a touch on the selected row, and StartReplay hands the session's id, mode and
 * level to static game state before loading the game level.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class SelectRecordingScreen : GUIScreen, IListDelegate {
	public static SelectRecordingScreen me;

	public ListView list;

	/// <summary>
	/// Filled only by the search callback and never cleared, so it acts as a cache for the life of
	/// this screen.
	/// </summary>
	List<GameSession> gameSessions = new List<GameSession>();

	string saveURL = string.Empty;

    public int maxTextLength = 80;
	
	public override void Awake() {
		me = this;
		base.Awake ();
	}

    public override void Start()
    {
        // Registering as owner before Reset lets the list ask this screen for its rows. At this
        // point there are none yet.
        list.owner = this;
        list.Reset();

        base.Start();
    }
	
	public override System.Collections.IEnumerator TransitionIn() {
        if (gameSessions.Count == 0)
        {
            // The indicator is stopped when the hits are read, when no hits field is returned, or
            // when the request fails.
            LoadingIndicator.StartIndication();

            DataManager.me.DoRequest(
                // URL 
                DataManager.me.ESURL + "/game_session/_search",
                // request 
                JSONObject.Create(delegate(JSONObject request)
                {
                    // The request sorts newest first by _timestamp, keeps only documents whose
                    // device field matches this device's identifier, and asks for _timestamp and
                    // _source back.
                    request.AddField("sort", delegate(JSONObject sort)
                    {
                        sort.AddField("_timestamp", "desc");
                    });

                    request.AddField("query", JSONObject.Create(delegate(JSONObject query)
                    {
                        query.AddField("bool", delegate(JSONObject bol)
                        {
                            bol.AddField("must", delegate(JSONObject must)
                            {
                                must.Add(delegate(JSONObject val)
                                {
                                    val.AddField("query_string", delegate(JSONObject queryString)
                                    {
                                        queryString.AddField("default_field", "device");
                                        queryString.AddField("query", SystemInfo.deviceUniqueIdentifier);
                                    });
                                });
                            });
                        });
                    }));

                    request.AddField("fields", delegate(JSONObject fields)
                    {
                        fields.Add("_timestamp");
                        fields.Add("_source");
                    });

                }).ToString(),
                delegate(string data)
                {

                    JSONObject maybeError = JSONObject.Create(data);
                    // An error body is only logged. The hits lookup below still runs on the same
                    // object.
                    maybeError.GetField("error", delegate(JSONObject error)
                    {
                        Debug.Log("Error getting game sessions: " + error);
                    });

                    maybeError.GetField("hits", delegate(JSONObject hits)
                    {
                        hits.GetField("hits", delegate(JSONObject hitList)
                        {
                            // One GameSession is made per hit: the id comes from _id, the mode,
                            // level and length from _source, and the time from the returned
                            // _timestamp field, read as a Java-style timestamp.
                            foreach (JSONObject hit in hitList.list)
                            {
                                GameSession sess = new GameSession();
                                hit.GetField(ref sess.id, "_id");
                                Debug.Log(sess.id);
                                hit.GetField("_source", delegate(JSONObject o)
                                {
                                    o.GetField(ref sess.gameMode, "type");
                                    o.GetField(ref sess.level, "level"); // will remain null unless is Snake Jam game
                                    o.GetField(ref sess.totalTime, "length");

                                });

                                hit.GetField("fields", delegate(JSONObject o)
                                {
                                    o.GetField("_timestamp", delegate(JSONObject timestamp)
                                    {
                                        sess.timeStamp = Utility.JavaTimeStampToDateTime(timestamp.n);
                                    });
                                });

                                gameSessions.Add(sess);
                            }

                            LoadingIndicator.StopIndication();
                        });
                    },
                    delegate(string name)
                    {
                        Debug.LogWarning("no game sessions");
                        LoadingIndicator.StopIndication();
                    });

                    // Runs after parsing in every success reply, so the list redraws with whatever
                    // rows were added.
                    list.Reset();
                },
                delegate(string error)
                {
                    LoadingIndicator.StopIndication();
                },
                "POST");
        }

		return base.TransitionIn();
	}
	
	public override System.Collections.IEnumerator TransitionOut() {
		return base.TransitionOut();
	}
	
	public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false) {		
		// The replay is started before the base handler runs.
		switch (button.buttonNameString) {		
		case "replay":
			if (list.SelectedIndex >= 0) {
                StartReplay(new ReplayArguments() { id = gameSessions[list.SelectedIndex].id, gameMode = gameSessions[list.SelectedIndex].gameMode, level = gameSessions[list.SelectedIndex].level });
			}
			break;
		}
		base.DoButtonUp(button, buttonNum, isTouch);
	}

    #region IListDelegate implementation

    public bool CellForRow(int row, Button cell, ListView list)
    {
        // Storing the row on the cell lets OnToucheCell map a touch back to gameSessions.
        cell.row = row;
        // And, set the cell's elements to be on layerNum.
        Utility.SetLayerRecursively(gameObject, layerNum);

        if (row >= 0 &&
            row < gameSessions.Count &&
            gameSessions[row] != null)
        {
            TextMesh tm = cell.GetComponentInChildren<TextMesh>();
            StringBuilder sb = new StringBuilder();

            // Row text is the date, then the level when there is one, then the length, e.g. a
            // session of 7.5 seconds ends in "7.50 sec". The result is cut to maxTextLength
            // characters.
            sb.Append(Utility.DateTimeFormat(gameSessions[row].timeStamp)).Append(" ");

            if (!string.IsNullOrEmpty(gameSessions[row].level))
            {
                sb.Append(gameSessions[row].level).Append(" ");
            }

            sb.Append(string.Format("{0:f2} sec", gameSessions[row].totalTime));

            if (tm != null)
            {
                tm.text = sb.ToString();
                if (tm.text.Length > maxTextLength)
                {
                    tm.text = tm.text.Substring(0, maxTextLength);
                }
            }
            // false tells the list that this row has no session to show.
            return true;
        }
        else
            return false;
    }

    public void OnToucheCell(Button cell, ListView list)
    {
        // A touch only starts a replay when it lands on the row that is already selected, so a
        // touch on another row does nothing here.
        if (cell.row > -1 && cell.row < gameSessions.Count && cell.row == list.SelectedIndex)
        {
            StartReplay(new ReplayArguments() { id = gameSessions[cell.row].id, gameMode = gameSessions[cell.row].gameMode, level = gameSessions[cell.row].level });
        }
    }

    public int NumItems()
    {
        // Count of loaded sessions, which is 0 before the first fetch completes.
        if (gameSessions != null)
            return gameSessions.Count;
        return -1;
    }

    #endregion

    public static void StartReplay(ReplayArguments args)
    {
        LoadingIndicator.StartIndication();
        GameController.replayID = args.id;
        // A null mode becomes the empty string so IsDefined gets no null. A name that is not a
        // GAME_MODE member leaves the previous gameMode in place, e.g. "SNAKE_JAM" is parsed but
        // an unknown string is ignored.
        if (System.Enum.IsDefined(typeof(GAME_MODE), args.gameMode ?? ""))
            GameController.gameMode = (GAME_MODE)System.Enum.Parse(typeof(GAME_MODE), args.gameMode);
        PlayRecordingScreen.ingress = args.ingress;
        // Only Snake Jam uses the level. Other modes ignore args.level.
        switch (GameController.gameMode)  
        {               
            case GAME_MODE.SNAKE_JAM:
                SnakeJam.nextLevelToLoad = args.level;
                break;
        }

        // Loading the game level replaces the current scene, and the values set above carry over
        // in static fields.
        Application.LoadLevel(LevelNames.gameLevel);
    }

    void GetSave(int id)
    {
        // Loads a locally stored recording by its index in SceneController.localSaves, then shows
        // PlayRecordingScreen with loaded set.
        SceneController.me.LoadObjectRecordings(SceneController.localSaves.list[id].Print(), true);
                                
        PlayRecordingScreen.me.loaded = true;
        GUIController.SwitchScreen(PlayRecordingScreen.me, true);
    }

    System.Collections.IEnumerator FetchSave(int id)
    {
        // Posts the id as a form field to saveURL and waits one frame at a time until the reply
        // arrives. The reply text is then loaded as the recording.
        WWWForm getSaveForm = new WWWForm();
        getSaveForm.AddField("id", id);

        WWW saveCall = new WWW(saveURL, getSaveForm);
        while (!saveCall.isDone)
        {
            yield return null;
        }

        SceneController.me.LoadObjectRecordings(saveCall.text, true);
        
        PlayRecordingScreen.me.loaded = true;
        GUIController.SwitchScreen(PlayRecordingScreen.me, true);
    }

    System.Collections.IEnumerator sendSave(string saveStr)
    {

        // Posts saveStr as the "save" form field to saveURL and only waits for completion. The
        // reply is not read.
        WWWForm saveData = new WWWForm();

        saveData.AddField("save", saveStr);
        WWW saveSend = new WWW(saveURL, saveData);
        while (!saveSend.isDone)
        {
            yield return null;
        }

    }
}

/// <summary>
/// Values that StartReplay copies into static game state. ingress goes to PlayRecordingScreen.
/// </summary>
public class ReplayArguments
{
    public string id;
    public string gameMode;
    public string level;
    public PlayRecordingScreen.REPLAYINGRESS ingress;
}

/// <summary>
/// One search hit. level stays null unless the hit has one, and totalTime is the stored length that
/// CellForRow shows in seconds.
/// </summary>
class GameSession 
{
    public string id;
    public string gameMode;
    public string level;
    public System.DateTime timeStamp;
    public float totalTime;
}
