/*
 * Manages one category of saved data on disk and its upload to a remote bulk endpoint. Files live
 * under /type in the local (true) and non-local (false) variants of DataManager.GetLocalPath.
 * Refresh rebuilds localList and globalList from those folders, and SaveJSON and SaveString add
 * new files. SyncLocal batches entries into bulk requests that SyncRequest sends, and SyncRequest
 * then deletes uploaded files and records server ids. The IEnumerable methods do nothing until
 * enumerated and yield so a caller can spread the work over frames.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class DataGroup
{
    public string name;
    /// <summary>
    /// type serves three roles: the folder suffix, the endpoint path segment and the switch key in
    /// SyncRequest.
    /// </summary>
    public string type;
    public string extension;
    public DataList localList = new DataList();
    public DataList globalList = new DataList();
    public List<DataGroup> subGroups = new List<DataGroup>();
    public List<JSONObject> dataQueue = new List<JSONObject>();
    public List<LocalDataPointer> localPointers = new List<LocalDataPointer>();
    /// <summary>
    /// Cleared after every bulk request. The objects' files are deleted only when that request got
    /// a non-empty response.
    /// </summary>
    [NonSerialized]
    public List<DataObject> uploaded = new List<DataObject>();

    /// <summary>
    /// Highest numeric file name seen in the local folder. Because it is NonSerialized, it restarts
    /// at 0 after deserialization until LocalSetup runs, and SaveString increments it before each
    /// new local file.
    /// </summary>
    [NonSerialized]
    public int lastLocalID;
    /// <summary>
    /// totalSynced counts local entries added to requests, syncCount counts the entries in the
    /// current batch, and syncFail counts replay ids that did not match a deleted local file.
    /// </summary>
    public int totalSynced = 0;
    public int syncCount = 0;
    public int syncFail = 0;
    /// <summary>
    /// Batch limit. SyncLocal tests syncCount++ &gt; groupSize, so the check passes when the old
    /// count is 16 and each full batch carries 17 entries.
    /// </summary>
    int groupSize = 15;
    static Dictionary<string, int> hl;

    public string pathSuffix
    {
        get
        {
            return "/" + type;
        }
    }

    /// <summary>
    /// Enumerates LocalSetup and then RemoteSetup, passing each yield through. With deep set, it
    /// also writes the local list to its list file once both scans finish.
    /// </summary>
    public System.Collections.IEnumerable Refresh(bool deep = false)
    {
        localList.owner = this;
        foreach (System.Collections.IEnumerable i in LocalSetup())
        {
            yield return i;
        }
        foreach (System.Collections.IEnumerable i in RemoteSetup())
        {
            yield return i;
        }
        if (deep)
            localList.save();
    }

    public System.Collections.IEnumerable LocalSetup()
    {
        // Takes one frame step per file. Only names of the form number.extension raise
        // lastLocalID: 12.json gives 12, while a.b.json has three parts and is skipped.
        foreach (string file in System.IO.Directory.GetFiles(DataManager.GetLocalPath(pathSuffix, true)))
        {
            yield return null;
            string[] split = file.Split(new char[] { '/', '\\' });
            string fname = split[split.Length - 1]; 
            split = fname.Split(new char[] { '.'});
            if (split.Length == 2)
            {
                try
                {
                    // A non-numeric stem such as notes.json makes Convert throw, and the empty
                    // catch ignores it.
                    int i = Convert.ToInt32(split[0]);
                    if (i > lastLocalID)
                        lastLocalID = i;
                }
                catch
                {
                    
                }
            }
        }

        // DirectoryToList yields null while pacing and ends with the built list, so only that
        // final non-null value replaces localList.
        foreach (DataList l in DataList.DirectoryToList(pathSuffix, true, name + " Local", this))
        {
            if (l != null)
                localList = l;
            yield return null;
        }
    }

    public System.Collections.IEnumerable RemoteSetup()
    {
        foreach (DataList l in DataList.DirectoryToList(pathSuffix, false, name, this))
        {
            if (l != null)
                globalList = l;
            yield return null;
        }
    }

    /// <summary>
    /// Any existing localList is swapped for an empty one named after the group before reading, so
    /// GetLocal fills a fresh set instead of adding to old entries.
    /// </summary>
    public void GetCachedList()
    {
        if (localList != null)
        {
            localList = new DataList();
            localList.name = name;
        }
        localList.owner = this;
        localList.GetLocal();
    }

    /// <summary>
    /// Makes sure this group's non-local and local folders exist, then each subgroup's. A subgroup
    /// nests under this group's path: type session with a child of type replay checks
    /// /session/replay.
    /// </summary>
    public IEnumerable<bool> CheckFolders(string prefix = "")
    {
        foreach (bool success in DataManager.CheckFolder(DataManager.GetLocalPath(prefix + pathSuffix, false)))
        {
            if (!success)
            {
                Debug.Log("bah3");
                yield return false;
            }
            yield return true;
        }
        foreach(bool success in DataManager.CheckFolder(DataManager.GetLocalPath(prefix + pathSuffix, true)))
        {
            if (!success)
            {
                Debug.Log("bah2");
                yield return false;
            }
            yield return true;
        }
        foreach (DataGroup dg in subGroups)
        {
            foreach (bool success in dg.CheckFolders(prefix + pathSuffix))
            {
                if (!success)
                {
                    Debug.Log("bah1");
                    yield return false;
                    // A subgroup failure ends the whole enumeration after yielding false. Failures
                    // in this group's own folders are logged, and checking continues.
                    yield break;
                }
                yield return true;
            }
        }
        yield return true;
    }

    /// <summary>
    /// Replay data carrying a game session id also gets a pointer recorded. With no id, the JSON is
    /// stamped with the local id that the following SaveString will use.
    /// </summary>
    public void SaveJSON(JSONObject data, string id = null)
    {
        if (type == DataManager.replayType)
            data.GetField(DataManager.GAME_SESSION_ID, delegate(JSONObject o) {
                localPointers.Add(new ReplayDataPointer
                {
                    parent = this, 
                    id = id,
                    gameSessionID = o.str
                });
            });
        if (id == null)
        {
            // lastLocalID + 1 matches the ++lastLocalID in SaveString. With lastLocalID 7, the
            // field holds 8 and the file is named 8 plus the extension, in the local folder.
            data.AddField(DataManager.LOCAL_ID, lastLocalID + 1);
            SaveString(data.ToString());
        }
        else
        {
            SaveString(data.ToString(), id);
        }
    }

    public void SaveString(string data, string id = null)
    {
        if (id == null)
        {
            DataManager.SaveString(DataManager.GetLocalPath(pathSuffix, true) + "/" + (++lastLocalID) + extension, data);
        }
        else
        {
            // With an id, the file goes to the non-local folder under that id, and lastLocalID is
            // untouched.
            DataManager.SaveString(DataManager.GetLocalPath(pathSuffix, false) + "/" + id + extension, data);
        }
    }

    /// <summary>
    /// Collects request text from two sources: local entries with a positive localID, and synced
    /// entries whose JSON still carries a local session or local game session id. A bulk request is
    /// sent whenever a batch fills, and once more for any remainder.
    /// </summary>
    internal System.Collections.IEnumerable SyncLocal()
    {
        // syncCount is not reset between the two loops, so a batch can mix local and synced
        // entries.
        syncCount = 0;
        System.Text.StringBuilder request = new System.Text.StringBuilder();

        foreach (DataObject dataObject in localList.list)
        {
            if(dataObject.localID > 0)
            {
                foreach(string str in dataObject.CreateRequest())
                {
                    // CreateRequest yields null to ask for a frame pause and strings for request
                    // text.
                    if(str == null)
                        yield return null;
                    else
                        request.Append(str);
                }
                totalSynced++;
                if (syncCount++ > groupSize)
                {
                    syncCount = 0;
                    foreach (System.Collections.IEnumerable e in SyncRequest(request.ToString()))
                        yield return e;
                    request.Length = 0;
                }
            }
        }

        foreach (DataObject dataObject in globalList.list)
        {
            // Loads the entry's JSON before dataJSON is inspected; entries whose JSON stays null
            // are skipped.
            foreach (System.Collections.IEnumerable e in dataObject.GetJSON())
                yield return e;

            if (dataObject.dataJSON != null)
            {
                if (dataObject.dataJSON[DataManager.LOCAL_SESSION_ID] || dataObject.dataJSON[DataManager.LOCAL_GAME_SESSION_ID])
                {
                    foreach(string str in dataObject.CreateRequest())
                    {
                        if(str == null)
                            yield return null;
                        else
                            request.Append(str);
                    }
                    if (syncCount++ > groupSize)
                    {
                        syncCount = 0;
                        foreach (System.Collections.IEnumerable e in SyncRequest(request.ToString()))
                            yield return e;
                        request.Length = 0;
                    }
                }
            }
        }

        if (request.Length > 0)
        {
            foreach (System.Collections.IEnumerable e in SyncRequest(request.ToString()))
                yield return e;
        }
    }

    /// <summary>
    /// Posts one bulk request to ESURL/type/_bulk and passes through the request's yields. When
    /// DataManager.me is missing, it yields once and sends nothing.
    /// </summary>
    System.Collections.IEnumerable SyncRequest(string request)
    {
        string responseString = string.Empty;

        if (DataManager.me)
        {
            foreach (System.Collections.IEnumerable e in DataManager.me.BlockingRequest(DataManager.me.ESURL + "/" + type + "/_bulk",
            request,
            delegate(string response)
            {
                responseString = response;
            },
            delegate(string error)
            {
                Debug.LogWarning("Error in syncLocal: " + error);
            },
            "POST"))
                yield return e;
            foreach (DataObject dataObject in uploaded)
                if (responseString != string.Empty && System.IO.File.Exists(dataObject.GetPath()))
                    System.IO.File.Delete(dataObject.GetPath());
            uploaded.Clear();
            switch (type)
            {
                // The response is read as a list of items, each with create._id. For session and
                // game session groups, those server ids are appended to the matching DataManager
                // collection.
                case DataManager.sessionType:
                    if (DataManager.sessionIDs != null)
                    {
                        JSONObject response = JSONObject.Create(responseString);
                        response.GetField("items", delegate(JSONObject items)
                        {
                            foreach (JSONObject item in items.list)
                            {
                                item.GetField("create", delegate(JSONObject create)
                                {
                                    create.GetField("_id", delegate(JSONObject id)
                                    {
                                        DataManager.sessionIDs.Add(id.str);
                                    });
                                });
                            }
                        });
                    }
                    break;
                case DataManager.gameSessionType:
                    if (DataManager.gameSessionIDs != null)
                    {
                        JSONObject response = JSONObject.Create(responseString);
                        response.GetField("items", delegate(JSONObject items)
                        {
                            foreach (JSONObject item in items.list)
                            {
                                item.GetField("create", delegate(JSONObject create)
                                {
                                    create.GetField("_id", delegate(JSONObject id)
                                    {
                                        DataManager.gameSessionIDs.Add(id.str);
                                    });
                                });
                            }
                        });
                    }
                    break;
                case DataManager.replayType:
                    // For replays, the created ids are collected (only when gameSessionIDs exists)
                    // and mapped back to their documents to find the local file each one came
                    // from.
                    List<string> ids = new List<string>();
                    if (DataManager.gameSessionIDs != null)
                    {
                        JSONObject response = JSONObject.Create(responseString);
                        response.GetField("items", delegate(JSONObject items)
                        {
                            foreach (JSONObject item in items.list)
                            {
                                item.GetField("create", delegate(JSONObject create)
                                {
                                    create.GetField("_id", delegate(JSONObject id)
                                    {
                                        ids.Add(id.str);
                                    });
                                });
                            }
                        });
                    }
                    int deletionCount = 0;
                    foreach (System.Collections.IEnumerable e in 
                        DataManager.me.MapIDs(ids, type,
                                              delegate(JSONObject doc)
                                              {
                                                  // A document needs an _id and a LOCAL_ID in _source.
                                                  // The local entry with that localID has its file
                                                  // deleted and its JSON re-saved under the server id
                                                  // in the non-local folder, and the search stops at
                                                  // the first match.
                                                  if (doc["_id"] && doc["_source"] && doc["_source"][DataManager.LOCAL_ID])
                                                  {
                                                      foreach (var dataObject in localList.list)
                                                          if (dataObject.localID == (int)doc["_source"][DataManager.LOCAL_ID].n)
                                                          {
                                                              if (System.IO.File.Exists(dataObject.GetPath()))
                                                              {
                                                                  System.IO.File.Delete(dataObject.GetPath());
                                                                deletionCount++;
                                                              }
                                                              else
                                                                  Debug.LogWarning("Tried to delete " + dataObject.GetPath() + " but it didn't exist");
                                                              SaveString(dataObject.dataJSON.ToString(), doc["_id"].str);
                                                              break;
                                                          }
                                                  }
                                              })
                        )
                        yield return e;
                    // Ids whose local file was not deleted count as failures: 5 ids with 4
                    // deletions add 1 to syncFail.
                    syncFail += ids.Count - deletionCount;
                    break;
            }
        }
        else
            yield return null;
    }
}
