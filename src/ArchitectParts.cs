/*
 * Scene-side parts of the architect player. The last awakened instance is published as me, and
 * network instantiation wires this object into GameController and the player registry. Track
 * switches go out as buffered RPCs.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArchitectParts : MonoBehaviour {
	public static ArchitectParts me;
	public ArchitectBall architect;
	public Transform archiCollider;
	public Collider terrainCollider;
	public Paver paver;
	public TextMesh playerName;
	public ParentConstraint turnaroundConstraint;
	public Transform spawner;
	public Transform bigSpawner;
	public BlockerSpawner nipples;
	
	void Awake(){
		me = this;
	}
	
	void OnNetworkInstantiate (NetworkMessageInfo info) {
		if (GameController.MainPaver == null) {
			GameController.SetupNetworkArchi(info, paver);
			if(info.sender.ToString()!="-1")
				playerName.text = MultiplayerController.connectedPlayers[info.sender].name;
		}
		MultiplayerController.connectedPlayers[networkView.owner].archiDummy = this;
		if (!networkView.isMine) // a peer's object; ours (and our AI's) were set as spawned
			GameController.SetPlayerObject(MultiplayerController.connectedPlayers[networkView.owner], gameObject);
     }
	
    /// <summary>
    /// Without a networkView the switch runs locally. With one, AllBuffered runs it on every peer,
    /// including this one, and replays it to peers that join later.
    /// </summary>
    public static void RPC_SwitchTrack(int track) {
		if (me){
			if(me.networkView)
				me.networkView.RPC( "SwitchTrack", RPCMode.AllBuffered, track );
			else me.SwitchTrack(track);
		}
	}
	
	[RPC]
	void SwitchTrack(int track) {
		if (DataManager.me)
			DataManager.me.LogEvent("Track Switch", new Dictionary<string, string>(){{"type",track+""}});
		
		GameController.TheArchitect.paver.SwitchTrackType(track);
		
		// The index wraps by the number of track types, e.g. track 7 with 5 types updates drops
		// for type 2.
		if (GameController.RoundStarted && ArchitectGameplay.me != null)
			ArchitectGameplay.me.UpdateDrops(track % TrackData.me.types.Count);
	}
}
