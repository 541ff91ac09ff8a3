/*
 * Keeps the players of the network session (one Player per connected peer), their roles and
 * readiness, and the game mode, on every peer through RPCs. It lives in the main menu and is kept
 * across level loads; its statics can be read before it exists, and an RPC_ call makes it when
 * missing. A lone game is its own server, so its RPCs run at once on this peer.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(NetworkView))]
public class MultiplayerController : MonoBehaviour
{
	// Readiness as the begin screen names it; the same values as PLAYER_STATUS.
	public class NetworkPlayer
	{
		public enum Status
		{
			NOTREADY = (int)PLAYER_STATUS.NOTREADY,
			READY = (int)PLAYER_STATUS.READY
		}
	}

	public delegate void PlayerUpdateEventHandler(object sender, PlayerEventArgs args);
	public delegate void LevelLoadEventHandler(object sender, LevelEventArgs args);
	public delegate void DisconnectedFromServerHandler();

	public static event PlayerUpdateEventHandler MP_OnPlayerConnected;
	public static event PlayerUpdateEventHandler MP_OnPlayerDisconnected;
	public static event PlayerUpdateEventHandler MP_OnPlayerUpdate;
	public static event LevelLoadEventHandler MP_OnLevelLoad;
	public static event DisconnectedFromServerHandler MP_OnDisconnectedFromServer;

	public static MultiplayerController me;

	public static Dictionary<UnityEngine.NetworkPlayer, Player> connectedPlayers = new Dictionary<UnityEngine.NetworkPlayer, Player>();

	/// <summary>
	/// Incoming connections the next server allows; the snake mode sets 1.
	/// </summary>
	public static int maxConnections = 3;

	public static NetworkViewID controlViewID = NetworkViewID.unassigned;

	/// <summary>
	/// True when no network is reachable: the lobby then says the game is offline.
	/// </summary>
	public bool offline;

	#region Properties

	/// <summary>
	/// This peer's player, null before hosting or joining.
	/// </summary>
	public static Player MyPlayer
	{
		get
		{
			Player player;
			connectedPlayers.TryGetValue(Network.player, out player);
			return player;
		}
	}

	public static bool SinglePlayer
	{
		get { return connectedPlayers.Count < 2; }
	}

	public static bool Multiplayer
	{
		get { return !SinglePlayer; }
	}

	public static Player architectPlayer
	{
		get
		{
			foreach (Player player in connectedPlayers.Values)
				if (player.IsArchitect)
					return player;
			return null;
		}
	}

	public static bool EverybodyReady
	{
		get
		{
			foreach (Player player in connectedPlayers.Values)
				if (player.status != PLAYER_STATUS.READY)
					return false;
			return true;
		}
	}

	public static bool MeReady
	{
		get { return MyPlayer != null && MyPlayer.status == PLAYER_STATUS.READY; }
	}

	public static NetworkPlayer.Status MyStatus
	{
		get { return (NetworkPlayer.Status)MyPlayer.status; }
	}

	// The instance that carries the RPCs, made when none was placed in the scene.
	static MultiplayerController Me
	{
		get
		{
			if (me == null)
			{
				GameObject go = new GameObject("MultiplayerController", typeof(MultiplayerController));
				if (me == null)
					me = go.GetComponent<MultiplayerController>();
			}
			return me;
		}
	}

	#endregion

	#region Unity Methods

	void Awake()
	{
		if (me != null && me != this)
		{
			Destroy(gameObject);
			return;
		}
		me = this;
		DontDestroyOnLoad(gameObject);
		offline = Application.internetReachability == NetworkReachability.NotReachable;

		if (UDPConnection.client == null)
			UDPConnection.StartClient();
	}

	void Update()
	{
		if (me == this)
			UDPConnection.Poll();
	}

	void OnLevelWasLoaded(int level)
	{
		if (me != this)
			return;
		if (Application.loadedLevelName == LevelNames.gameLevel && MP_OnLevelLoad != null)
			MP_OnLevelLoad(this, new LevelEventArgs());
	}

	// A client that joined tells everyone, late joiners too, who it is.
	void OnConnectedToServer()
	{
		networkView.RPC("AddPlayer", RPCMode.AllBuffered, Network.player, LocalName(Network.player));
	}

	void OnPlayerDisconnected(UnityEngine.NetworkPlayer player)
	{
		networkView.RPC("RemovePlayer", RPCMode.All, player);
	}

	// Leaving on purpose clears the players first (UDPConnection.Disconnect), so only a lost
	// connection is reported.
	void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		if (connectedPlayers.Count == 0)
			return;
		connectedPlayers.Clear();
		if (MP_OnDisconnectedFromServer != null)
			MP_OnDisconnectedFromServer();
	}

	#endregion

	#region Static calls

	/// <summary>
	/// Adds the player here at once, then on the other peers.
	/// </summary>
	public static void RPC_AddPlayer(UnityEngine.NetworkPlayer player)
	{
		string name = LocalName(player);
		AddConnectedPlayer(player, name);
		if (Network.isServer || Network.isClient)
			Me.networkView.RPC("AddPlayer", RPCMode.OthersBuffered, player, name);
	}

	/// <summary>
	/// Makes this peer's player the architect; whoever was the architect becomes a runner.
	/// </summary>
	public static void RPC_ClaimArchitect()
	{
		if (MyPlayer == null)
			return;
		Me.networkView.RPC("SetPlayerType", RPCMode.AllBuffered, Network.player, (int)PLAYER_TYPE.ARCHITECT);
	}

	public static void RPC_UnclaimArchitect()
	{
		if (MyPlayer == null)
			return;
		Me.networkView.RPC("SetPlayerType", RPCMode.AllBuffered, Network.player, (int)PLAYER_TYPE.RUNNER);
	}

	public static void RPC_SetGameMode(GAME_MODE gameMode)
	{
		Me.networkView.RPC("SetGameMode", RPCMode.AllBuffered, (int)gameMode);
	}

	public static void SetStatus(NetworkPlayer.Status status)
	{
		SetStatus((PLAYER_STATUS)status);
	}

	public static void SetStatus(PLAYER_STATUS status)
	{
		Me.networkView.RPC("SetPlayerStatus", RPCMode.All, Network.player, (int)status);
	}

	#endregion

	#region RPCs

	[RPC]
	void AddPlayer(UnityEngine.NetworkPlayer player, string name)
	{
		AddConnectedPlayer(player, name);
	}

	[RPC]
	void RemovePlayer(UnityEngine.NetworkPlayer networkPlayer)
	{
		Player player;
		if (!connectedPlayers.TryGetValue(networkPlayer, out player))
			return;
		connectedPlayers.Remove(networkPlayer);
		if (MP_OnPlayerDisconnected != null)
			MP_OnPlayerDisconnected(this, new PlayerEventArgs(player));
	}

	[RPC]
	void SetPlayerType(UnityEngine.NetworkPlayer networkPlayer, int type)
	{
		Player player;
		if (!connectedPlayers.TryGetValue(networkPlayer, out player))
			return;
		if ((PLAYER_TYPE)type == PLAYER_TYPE.ARCHITECT)
		{
			// Only one architect at a time
			foreach (Player other in new List<Player>(connectedPlayers.Values))
			{
				if (other != player && other.IsArchitect)
				{
					other.type = PLAYER_TYPE.RUNNER;
					PlayerUpdated(other);
				}
			}
		}
		player.type = (PLAYER_TYPE)type;
		PlayerUpdated(player);
	}

	[RPC]
	void SetPlayerStatus(UnityEngine.NetworkPlayer networkPlayer, int status)
	{
		Player player;
		if (!connectedPlayers.TryGetValue(networkPlayer, out player))
			return;
		player.status = (PLAYER_STATUS)status;
		PlayerUpdated(player);
	}

	[RPC]
	void SetGameMode(int gameMode)
	{
		GameController.gameMode = (GAME_MODE)gameMode;
		if (MM_Lobby.me != null && MM_Lobby.me.gameObject.activeInHierarchy)
			MM_Lobby.me.UpdateGameModeGUI();
	}

	// UDPConnection.StartGame asks every peer (or only this one) to load the game level.
	[RPC]
	void LoadGameLevel()
	{
		GameController.hasSetup = true;
		Application.LoadLevel(LevelNames.gameLevel);
	}

	#endregion

	#region Class Methods

	static string LocalName(UnityEngine.NetworkPlayer player)
	{
		if (player == Network.player && !string.IsNullOrEmpty(UserInfo.username))
			return UserInfo.username;
		return "Player " + player;
	}

	static void AddConnectedPlayer(UnityEngine.NetworkPlayer networkPlayer, string name)
	{
		if (connectedPlayers.ContainsKey(networkPlayer))
			return;
		Player player = new Player();
		player.name = name;
		player.networkPlayer = networkPlayer;
		// The server is always network player 0
		player.isHost = networkPlayer.ToString() == "0";
		connectedPlayers.Add(networkPlayer, player);
		if (MP_OnPlayerConnected != null)
			MP_OnPlayerConnected(me, new PlayerEventArgs(player));
	}

	void PlayerUpdated(Player player)
	{
		if (MP_OnPlayerUpdate != null)
			MP_OnPlayerUpdate(this, new PlayerEventArgs(player));
	}

	#endregion
}
