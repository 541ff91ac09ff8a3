/*
 * Loads the replay being watched (GameController.replayID) as the game level starts: the game
 * session's recording chunks from the server, or from the replay folder the data service keeps,
 * are fed in order to SceneController, then the replay player takes over. With no chunk the
 * no-replay-data dialog shows.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class ReplayLoader : MonoBehaviour {

	void Start(){
		string id = GameController.replayID;
		if(id == null)
			return;
		if(DataManager.me == null){
			Load(LocalChunks(id));
			return;
		}
		JSONObject request = JSONObject.Create();
		request.AddField("query", DataManager.ESQuery(DataManager.GAME_SESSION_ID, id));
		request.AddField("sort", delegate(JSONObject sort){
			sort.AddField("order", "asc");
		});
		DataManager.me.DoRequest(DataManager.me.ESURL + "/" + DataManager.replayType + "/_search", request.ToString(), delegate(string data){
			List<JSONObject> chunks = new List<JSONObject>();
			JSONObject.Create(data, -2, false, false).GetField("hits", delegate(JSONObject hits){
				hits.GetField("hits", delegate(JSONObject list){
					foreach(JSONObject hit in list.list)
						hit.GetField("_source", delegate(JSONObject source){ chunks.Add(source); });
				});
			});
			Load(chunks.Count > 0 ? chunks : LocalChunks(id));
		}, delegate(string error){
			Load(LocalChunks(id));
		}, "POST");
	}

	// The chunks kept in persistentDataPath/replay (uploaded ones by server id, cached ones under local/).
	static List<JSONObject> LocalChunks(string id){
		List<JSONObject> chunks = new List<JSONObject>();
		string folder = DataManager.GetLocalPath("/" + DataManager.replayType);
		if(Directory.Exists(folder)){
			foreach(string file in Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories)){
				JSONObject chunk = JSONObject.Create(DataManager.ReadString(file), -2, false, false);
				JSONObject session = chunk[DataManager.GAME_SESSION_ID] ?? chunk[DataManager.LOCAL_GAME_SESSION_ID];
				if(session != null && (session.str == id || session.n.ToString() == id))
					chunks.Add(chunk);
			}
		}
		chunks.Sort((a, b) => a["order"].n.CompareTo(b["order"].n));
		return chunks;
	}

	void Load(List<JSONObject> chunks){
		if(chunks.Count == 0){
			DialogOverlayScreen.ShowDialog(DialogMessages.NoReplayDataFound);
			return;
		}
		SceneController.me.ClearChunks(); // what the level's own objects recorded so far is not the replay's
		foreach(JSONObject chunk in chunks)
			SceneController.me.LoadObjectRecordingJSON(chunk["data"]);
		PlayRecordingScreen.me.loaded = true;
		GUIController.SwitchScreen(PlayRecordingScreen.me);
	}
}
