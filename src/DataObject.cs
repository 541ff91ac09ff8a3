/*
 * Stores game records as text files grouped by type, and turns them into upload lines. A
 * DataObject belongs to a DataGroup, which gives its folder and extension. It loads its text
 * lazily through DataManager.ReadStringAsync and parses it to JSON. CreateRequest then swaps local
 * session numbers for server ids from DataManager's shared maps and formats one bulk line. The
 * loading methods are iterators that yield null while a read is pending, so callers must keep
 * enumerating until they end. SuiteEvent captures a named event together with the time and frame
 * it was made.
 */
#define DEBUG_CACHE

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Ionic.Zlib;
using UnityEngine;
using Object=UnityEngine.Object;

/// <summary>
/// Names a file inside its parent group's folder: type "replay", extension ".json" and id "42" give
/// GetLocalPath("/replay/42.json"). With no parent the path is an empty string.
/// </summary>
public class LocalDataPointer
{ 
   public string id;
   public DataGroup parent;

   public virtual string GetDataPath()
   {
      if (parent != null)
      {
         return DataManager.GetLocalPath("/" + parent.type + "/" + id + parent.extension);
      }
      return string.Empty;
   }
}
public class ReplayDataPointer : LocalDataPointer
{
   public string gameSessionID;
}
public class DataObject
{
   private DataGroup owner = null;
   public const string LOCAL_ID = "localID";
   public int localID = 0;
   public string id = null;
   public string name = null;
   public string data = null;
   public JSONObject dataJSON = null;

   /// <summary>
   /// Depth the cached dataJSON is taken to have; GetJSON re-parses data whenever a different depth
   /// is asked for.
   /// </summary>
   private int JSONDepth = -2;

   public DataObject(DataGroup owner)
   {
      this.owner = owner;
   }

   /// <summary>
   /// Copies out id, localID and name, and also keeps the whole parsed object as dataJSON.
   /// </summary>
   public DataObject(JSONObject data, DataGroup owner) : this(owner)
   {
      data.GetField(ref this.id, "id");
      data.GetField(ref localID, LOCAL_ID);
      data.GetField(ref name, "name");
      dataJSON = data;
   }

   /// <summary>
   /// Builds only a reference to the record, with id, localID, and name when it is set; the data
   /// text is not part of it.
   /// </summary>
   public JSONObject JSON()
   {
      return JSONObject.Create(dataObject => 
      {
         dataObject.AddField("id", id);
         dataObject.AddField(LOCAL_ID, localID);
         if (name != null)
         {
            dataObject.AddField("name", name);
         }
      });
   }

   /// <summary>
   /// The server id takes precedence. A record without one falls back to its positive localID under
   /// the folder chosen by the true flag, so id null, localID 7 and extension ".json" end in
   /// "/7.json". With neither, it warns and returns an empty string.
   /// </summary>
   public string GetPath()
   {
      if (owner == null)
      {   
         Debug.LogWarning("Can't get path, no owner");
      }
      if (owner != null)
      {
         if (id != null)
         {
            return DataManager.GetLocalPath(owner.pathSuffix) + "/" + id + owner.extension;
         }
         else if (localID > 0)
         {
            return DataManager.GetLocalPath(owner.pathSuffix, true) + "/" + localID + owner.extension;
         }
         Debug.LogWarning("Can't get Path, no IDs in " + owner.type);
      }
      return string.Empty;
   }

   /// <summary>
   /// Reads the file only when data is still empty. Each null from ReadStringAsync means the read
   /// is not done, so it yields null for the caller to step again. The first real string is cached
   /// in data and ends the loop.
   /// </summary>
   public IEnumerable GetData()
   {
      if (owner == null)
      {
         Debug.LogWarning("Can't get data, no owner");
      }  
      if (owner != null)
      {
         if ( string.IsNullOrEmpty(data) )
         {
            foreach (string str in DataManager.ReadStringAsync(GetPath()))
            {
               if ( str == null)
               {
                  yield return null;
               }
               else
               {
                  data = str;
                  break;
               }
            }
         }
      }
      yield break;
   }

   /// <summary>
   /// Re-parses when nothing is cached or the depth differs. It first relays GetData's pending
   /// steps, so data is loaded before JSONObject.Create sees it.
   /// </summary>
   public IEnumerable GetJSON(int maxDepth = -2)
   {
      if (dataJSON == null || JSONDepth != maxDepth)
      {
         if ( string.IsNullOrEmpty(data) )
         {
            foreach (IEnumerable e in GetData())
            {
               yield return e;
            }
         }
         dataJSON = JSONObject.Create(data, maxDepth, false, false);
      }
   }

   /// <summary>
   /// Yields null while the whole JSON loads, then replaces local ids before any file is deleted
   /// or saved. A record with a local id not yet mapped stays cached: it yields an empty line and
   /// ends.
   /// </summary>
   public IEnumerable<string> CreateRequest()
   {
      if (owner == null)
      {
         Debug.LogWarning("Can't get data, no owner");
         yield return string.Empty;
         yield break;
      }
      foreach (IEnumerable e in GetJSON())
      {
         yield return null;
      }
      if (!SwapIDs())
      {
         yield return string.Empty;
         yield break;
      }
      // One-off record types have their local file deleted once the upload is answered
      // (DataGroup.SyncRequest). Track data and settings are instead saved again, with the
      // server's ids in place of the local ones, and so are replay chunks, by DataGroup.SyncRequest.
      switch(owner.type)
      {
         case DataManager.sessionType:
         case DataManager.frameType:
         case DataManager.gameSessionType:
         case DataManager.eventType:
         case DataManager.errorType:
         case DataManager.highScoreType:
            owner.uploaded.Add(this);
            break;
         case DataManager.trackDataType:
         case DataManager.settingsType:
         case DataManager.gameSettingsType:
            System.IO.File.WriteAllText(GetPath(), dataJSON.ToString()); // with the server's ids
            break;
         default:
            break;
      }

      // The last value yielded is the finished line: the action built from type and id, followed
      // by the swapped data, in DataManager.BULK_LINE_FORMAT.
      JSONObject action = DataManager.CreateAction(owner.type, id);
      yield return string.Format(DataManager.BULK_LINE_FORMAT, action, dataJSON);
   }

   /// <summary>
   /// Replaces local_session_id with session_id from DataManager.sessionIDMap, then
   /// local_game_session_id with game_session_id from gameSessionIDMap. For example,
   /// local_session_id 3 with sessionIDMap[3] set to "s9" becomes session_id "s9". Returns false
   /// when dataJSON is null or a referenced local number has no entry.
   /// </summary>
   private bool SwapIDs()
   {
      bool failure = false;
      if (dataJSON != null)
      {
         dataJSON.GetField(DataManager.LOCAL_SESSION_ID, new JSONObject.GetFieldResponse( localSess => {
            // The JSON number is cast to int, so any fraction is dropped before the lookup.
            if (DataManager.sessionIDMap.ContainsKey((int)localSess.n))
            {
               dataJSON.AddField(DataManager.SESSION_ID, DataManager.sessionIDMap[(int)localSess.n]);
               dataJSON.RemoveField(DataManager.LOCAL_SESSION_ID);
            }
            else
            {
               Debug.LogWarning("Local session " + localSess.n + " referenced but not found");
               failure = true;
            }
         }));
      }
      else
      {
         Debug.LogError("dataJSON null! Failure is true.");
         failure = true;
      }
      // The game session swap is skipped once the session swap has failed.
      if (failure)
      {
         return false;
      }
      dataJSON.GetField(DataManager.LOCAL_GAME_SESSION_ID, new JSONObject.GetFieldResponse( localSess => {
         if (DataManager.gameSessionIDMap.ContainsKey((int)localSess.n))
         {
            dataJSON.AddField(DataManager.GAME_SESSION_ID, DataManager.gameSessionIDMap[(int)localSess.n]);
            dataJSON.RemoveField(DataManager.LOCAL_GAME_SESSION_ID);
         }
         else
         {
            Debug.LogWarning("Local game session " + localSess.n + " referenced by " + owner.name + "(" + data + ") but not found");
            failure = true;
         }
      }));
      if (failure)
      {
         return false;
      }
      return true;
   }

   /// <summary>
   /// Two records match only when both localID and id are equal, so one with only localID 5 and one
   /// with localID 5 and id "x" are not equal.
   /// </summary>
   public override bool Equals(object obj)
   {
      if (obj == null)
      {
         return false;
      }
      DataObject other = (DataObject)obj;
      if ((object)other == null)
      {
         return false;
      }
      return ((localID == other.localID) && (id == other.id));
   }

   /// <summary>
   /// Uses id's hash when there is one, else localID itself, so equal records always hash alike.
   /// </summary>
   public override int GetHashCode()
   {
      return (id == null) ? localID : id.GetHashCode();
   }

   /// <summary>
   /// The casts to object keep the null checks from calling this operator again.
   /// </summary>
   public static bool operator == (DataObject v1, DataObject v2)
   {
      // If both are null, or both are same instance, return true.
      if (ReferenceEquals(v1, v2))
      {
         return true;
      }
      
      // If one is null, but not both, return false.
      if (((object)v1 == null) || ((object)v2 == null))
      {
         return false;
      }
      
      // Return true if the fields match:
      return v1.Equals(v2);
   }
   public static bool operator != (DataObject v1, DataObject v2)
   {
      return !(v1 == v2);
   }
}

/// <summary>
/// Every constructor chains to the parameterless one, so each event is stamped with the current
/// local time and Unity frame count. JSON sends only id and params, not these stamps.
/// </summary>
public class SuiteEvent
{
   public string id = null;
   public DateTime time;
   public int frameNum;
   public Dictionary<string, string> parameters = null;

   public SuiteEvent()
   {
      time = System.DateTime.Now;
      frameNum = Time.frameCount;
   }
   public SuiteEvent(string id) : this()
   {
      this.id = id;
   }

   public SuiteEvent(string id, Dictionary<string, string> parameters) : this (id)
   {
      this.parameters = parameters;
   }

   public JSONObject JSON()
   {
      return JSONObject.Create(e =>
      {
         e.AddField("id", id);
         if (parameters != null)
         {
            e.AddField("params", JSONObject.Create(parameters));
         }
      });
   }
}
