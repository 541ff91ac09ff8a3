/*
 * Runs a round in the game level: sets the scene up for the players' roles (their objects, the track
 * drops, the game mode's object), then start, grace period, pause, win and reset, each on every peer
 * through RPCs (a lone game is its own server, so they run here at once). Its statics are read by the
 * menus too, where there is no instance: the game mode, the replay id and the players.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(NetworkView))]
public class GameController : MonoBehaviour
{
	public static GameController me;

	public delegate void SceneResetHandler();

	public static event SceneResetHandler OnSetupScene;
	public static event SceneResetHandler OnRoundStart;
	public static event SceneResetHandler OnResetScene;

	#region Static state

	public static GAME_MODE gameMode;

	/// <summary>
	/// The replay being watched; null in a live game.
	/// </summary>
	public static string replayID;

	/// <summary>
	/// True once the players' roles are known and the level sets itself up for them; false sends the
	/// waiting screen to the role choice.
	/// </summary>
	public static bool hasSetup;

	public static bool RoundStarted;
	public static bool GracePeriodOver;

	/// <summary>
	/// Set to stop the player's input reaching the controls.
	/// </summary>
	public static bool DisableControls;

	/// <summary>
	/// When the architect's getaway began; +infinity while there is none.
	/// </summary>
	public static float archiGetawayStartTime = float.PositiveInfinity;

	public static float origCamFov;
	public static int applesCollectedHighScore;

	public static Paver MainPaver;
	public static RoundRecord CurrentRound;
	public static Dictionary<int, Dictionary<DROP_TYPE, List<Drop>>> AllTracksDropsData;
	public static List<GameObject> modes = new List<GameObject>();

	public static List<Player> AIPlayers = new List<Player>();
	public static Dictionary<NetworkViewID, Player> AIRunners = new Dictionary<NetworkViewID, Player>();

	static bool gamePaused;
	Player levelPlayer;

	#endregion

	#region Inspector

	public bool prefabExists;
	public float gracePeriod = 3f;
	public float boostCamFov = 80f;
	public float runnerScaleTiltMode = 1f;
	public Camera frontCamera;
	public Camera reverseCamera;
	public GameObject rearviewGO;
	public GameObject AIPrototype;
	public ReverseCameraButton reverseCamButton;
	public ParentConstraint camFollower;
	public PlayerController playerController;
	public Vector3 runnerCamOffset;
	public Vector3 runnerRearCamOffset;
	public Vector3 archiCamOffset;
	public int bigRunnerBulletEveryNBullets = 3;
	public int getShieldEveryNCoins = 10;
	public GameplayVars gameplayVars = new GameplayVars();

	#endregion

	#region Properties

	/// <summary>
	/// This peer's player: the same one as MultiplayerController.MyPlayer. A level left (UDPConnection.Disconnect
	/// forgets the players at once) plays out its last frame with the player it was set up with.
	/// </summary>
	public static Player MyPlayer
	{
		get { return MultiplayerController.MyPlayer ?? (me ? me.levelPlayer : null); }
	}

	public static PLAYER_TYPE PlayerType
	{
		get { return MyPlayer.type; }
	}

	/// <summary>
	/// The architect, human or AI; null when there is none.
	/// </summary>
	public static Player TheArchitect
	{
		get
		{
			Player architect = MultiplayerController.architectPlayer;
			if (architect != null)
				return architect;
			foreach (Player player in AIPlayers)
				if (player.IsArchitect)
					return player;
			return null;
		}
	}

	/// <summary>
	/// The human runners.
	/// </summary>
	public static IEnumerable<Player> RunnerPlayers
	{
		get
		{
			foreach (Player player in new List<Player>(MultiplayerController.connectedPlayers.Values))
				if (player.IsRunner)
					yield return player;
		}
	}

	/// <summary>
	/// The runner, human or AI, nearest behind the architect; null when no runner's place is known.
	/// </summary>
	public static Player FrontRunner
	{
		get
		{
			Player front = null;
			List<Player> runners = new List<Player>(RunnerPlayers);
			foreach (Player player in AIPlayers)
				if (player.IsRunner)
					runners.Add(player);
			foreach (Player runner in runners)
				if (runner.AverageRunnerDist != float.PositiveInfinity && (front == null || runner.AverageRunnerDist < front.AverageRunnerDist))
					front = runner;
			return front;
		}
	}

	/// <summary>
	/// How far this peer's runner (else the front runner) is behind the architect; +infinity unknown.
	/// </summary>
	public static float RunnerToArchitectDistance
	{
		get
		{
			Player runner = MyPlayer != null && MyPlayer.IsRunner ? MyPlayer : FrontRunner;
			return runner != null ? runner.AverageRunnerDist : float.PositiveInfinity;
		}
	}

	/// <summary>
	/// The architect's share of the good pickups collected this round (the runners' is the rest);
	/// an even share before any is collected.
	/// </summary>
	public static float ArchitectPickupRatio
	{
		get
		{
			if (CurrentRound == null)
				return 0.5f;
			int architect = 0, all = 0;
			foreach (PlayerRound round in CurrentRound.playerRounds.Values)
			{
				int collected = round.NPickupsCollected(Pickup.EffectType.GOOD);
				all += collected;
				if (round.character == PLAYER_TYPE.ARCHITECT)
					architect += collected;
			}
			return all == 0 ? 0.5f : (float)architect / all;
		}
	}

	public static float RunnerPickupRatio
	{
		get { return 1f - ArchitectPickupRatio; }
	}

	/// <summary>
	/// How far this peer's runner is from the track's start.
	/// </summary>
	public static float RunnerTrackPosition
	{
		get { return SLoop.DistanceAlongTrack(MyPlayer.mySC, false); }
	}

	public static bool RoundOver
	{
		get { return CurrentRound != null && CurrentRound.RoundOver; }
	}

	public static bool RoundOn
	{
		get { return RoundStarted && !RoundOver; }
	}

	public static float roundStartTime
	{
		get { return CurrentRound != null ? CurrentRound.roundStartTime : float.PositiveInfinity; }
	}

	public static float RoundTime
	{
		get { return CurrentRound != null ? CurrentRound.RoundTime : 0f; }
	}

	/// <summary>
	/// How much of the track's longest length the architect has laid, 0 to 1.
	/// </summary>
	public static float RoundProgression
	{
		get { return MainPaver == null ? 0f : Mathf.Clamp01(MainPaver.totalDistanceTraveled / MainPaver.maxLength); }
	}

	public static PlayerRound CurrentPlayerRound
	{
		get { return CurrentRound.playerRounds[Network.player]; }
	}

	/// <summary>
	/// Pausing stops game time; unpausing runs it again.
	/// </summary>
	public static bool GamePaused
	{
		get { return gamePaused; }
		set
		{
			gamePaused = value;
			Time.timeScale = value ? 0f : 1f;
		}
	}

	public static bool OnMobile
	{
		get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
	}

	/// <summary>
	/// True where the architect is run: on the architect's peer, or on the host for an AI architect.
	/// </summary>
	public static bool HasArchitectControls
	{
		get
		{
			if (MyPlayer == null)
				return false;
			if (MyPlayer.IsArchitect)
				return true;
			Player architect = TheArchitect;
			return architect != null && architect.isAI && MyPlayer.isHost;
		}
	}

	public static bool IWin
	{
		get { return CurrentRound != null && CurrentRound.winner != null && CurrentRound.winner == MyPlayer; }
	}

	#endregion

	#region Unity Methods

	// A game set up in the menus is set up as the level wakes: the parts waking after it (the VR rig, the
	// world map screen) find the player and the game mode ready.
	void Awake()
	{
		me = this;
		ClearRound();
		if (frontCamera)
			origCamFov = frontCamera.fieldOfView;

		if (hasSetup)
		{
			if (MyPlayer != null)
				SetupScene();
			else
				hasSetup = false;
		}
	}

	#endregion

	#region Static calls

	public static void RPC_StartGame()
	{
		me.networkView.RPC("StartGame", RPCMode.All);
	}

	public static void RPC_Pause()
	{
		me.networkView.RPC("Pause", RPCMode.All);
	}

	public static void RPC_UnPause()
	{
		me.networkView.RPC("UnPause", RPCMode.All);
	}

	public static void UnPauseJustMe()
	{
		GamePaused = false;
	}

	/// <summary>
	/// Resets the round on every peer by loading the game level again. With keepRoles the players
	/// go on in the roles they had; without, the role choice comes up again.
	/// </summary>
	public static void RPC_Reset(bool keepRoles = false)
	{
		me.networkView.RPC("ResetScene", RPCMode.All, keepRoles);
	}

	/// <summary>
	/// Ends the round on every peer with the winner: the AI architect when isAI, else the player of
	/// that network player.
	/// </summary>
	public static void RPC_Win(NetworkPlayer winner, bool isAI)
	{
		me.networkView.RPC("Win", RPCMode.All, winner, isAI);
	}

	public static void RPC_StopGetaway()
	{
		me.networkView.RPC("StopGetaway", RPCMode.All);
	}

	/// <summary>
	/// The first architect object to arrive brings the track's paver.
	/// </summary>
	public static void SetupNetworkArchi(NetworkMessageInfo info, Paver paver)
	{
		MainPaver = paver;
		Player architect = TheArchitect;
		if (architect != null)
			architect.paver = paver;
	}

	/// <summary>
	/// Puts the object on the spline at start, riding it at speed (positive: toward the paver) with a
	/// new controller of the named SLoopController type.
	/// </summary>
	public static SLoopController AttachObjectToSpline(Transform obj, float speed, SVertex start, string typeName)
	{
		SLoopController sc = obj.gameObject.AddComponent(System.Type.GetType(typeName)) as SLoopController;
		obj.position = start.position;
		sc.groundNode = start;
		sc.currentSpline = start.loop;
		sc.horizSpeed = speed;
		return sc;
	}

	#endregion

	#region Role choice

	public void DEV_SelectArchitect()
	{
		SelectRole(PLAYER_TYPE.ARCHITECT);
	}

	public void DEV_SelectRunner()
	{
		SelectRole(PLAYER_TYPE.RUNNER);
	}

	// Chosen in the level itself: a game not started from the menus hosts itself first.
	void SelectRole(PLAYER_TYPE type)
	{
		if (MyPlayer == null)
			UDPConnection.StartServer();
		if (type == PLAYER_TYPE.ARCHITECT)
			MultiplayerController.RPC_ClaimArchitect();
		else
			MultiplayerController.RPC_UnclaimArchitect();
		SetupScene();
	}

	#endregion

	#region RPCs

	[RPC]
	void StartGame()
	{
		CurrentRound = new RoundRecord();
		CurrentPlayerRound.player = Network.player;
		CurrentPlayerRound.character = MyPlayer.type;
		RoundStarted = true;
		GracePeriodOver = false;

		if (OnRoundStart != null)
			OnRoundStart();

		HUDScreen.StartCountdown();
		StartCoroutine(GracePeriod());

		if (replayID == null && DataManager.me)
			DataManager.me.InitGameSession(gameMode.ToString());
	}

	[RPC]
	void Pause()
	{
		GamePaused = true;
	}

	[RPC]
	void UnPause()
	{
		GamePaused = false;
	}

	[RPC]
	void ResetScene(bool keepRoles)
	{
		if (OnResetScene != null)
			OnResetScene();

		hasSetup = keepRoles; // the round is cleared as the level goes (OnDestroy)
		Application.LoadLevel(LevelNames.gameLevel);
	}

	[RPC]
	void Win(NetworkPlayer winner, bool isAI)
	{
		if (CurrentRound == null || CurrentRound.RoundOver)
			return;

		Player winningPlayer;
		if (isAI)
			winningPlayer = TheArchitect;
		else
			MultiplayerController.connectedPlayers.TryGetValue(winner, out winningPlayer);

		CurrentRound.winner = winningPlayer;
		CurrentRound.RoundOver = true;
		CurrentPlayerRound.victory = IWin;

		GUIController.SwitchScreen(WinScreen.me, true);
	}

	[RPC]
	void StopGetaway()
	{
		archiGetawayStartTime = float.PositiveInfinity;
	}

	#endregion

	#region Class Methods

	void OnDestroy()
	{
		ClearRound(); // a level left by any way (restart, exit) takes its modes down
	}

	IEnumerator GracePeriod()
	{
		yield return new WaitForSeconds(gracePeriod);
		GracePeriodOver = true;
	}

	static void ClearRound()
	{
		CurrentRound = null;
		RoundStarted = false;
		GracePeriodOver = false;
		GamePaused = false;
		archiGetawayStartTime = float.PositiveInfinity;
		MainPaver = null;
		AIPlayers.Clear();
		AIRunners.Clear();
		MultiplayerController.controlViewID = NetworkViewID.unassigned;
		modes.RemoveAll(mode => mode == null); // those the level's end destroyed have left already
		Mode.RemoveAllModes(); // the modes were the level's objects: taken down with their handlers
	}

	/// <summary>
	/// Spawns this peer's player, fills the drops of every track, brings in the game mode and lets
	/// it set up (OnSetupScene).
	/// </summary>
	void SetupScene()
	{
		levelPlayer = MyPlayer;
		AllTracksDropsData = new Dictionary<int, Dictionary<DROP_TYPE, List<Drop>>>();
		new AllTracksDropsDataSetup(AllTracksDropsData);
		// The coming round's record: the players' scripts read it from now on; StartGame begins a new one.
		CurrentRound = new RoundRecord();

		if (MultiplayerController.SinglePlayer && (gameMode == GAME_MODE.TUNNEL || gameMode == GAME_MODE.TUNNEL_JAM)) // a lone player's missing role is the AI's
			AIPlayers.Add(new Player { name = MyPlayer.IsArchitect ? "AI Runner" : "AI Architect", isAI = true, isHost = true,
				type = MyPlayer.IsArchitect ? PLAYER_TYPE.RUNNER : PLAYER_TYPE.ARCHITECT });
		foreach (Player ai in AIPlayers)
			SpawnPlayer(ai);
		SpawnPlayer(MyPlayer);
		AddGameMode();
		if (AIRunners.Count > 0)
			RunnerAgentController.SuperInit(AIRunners, MyPlayer);

		hasSetup = true;
		if (OnSetupScene != null)
			OnSetupScene();
	}

	// Each peer spawns its own player's object for everyone; the controls stay on this peer.
	void SpawnPlayer(Player player)
	{
		GameObject dummyPrefab = player.IsArchitect ? StaticShit.architectDummyPrefab : StaticShit.runnerDummyPrefab;
		GameObject controlsPrefab = player.isAI ? AIPrototype : player.IsArchitect ? StaticShit.archiControlPrefab : StaticShit.runnerControlPrefab;
		if (dummyPrefab == null)
		{
			Debug.LogError("No " + player.type + " prefab loaded: is StaticShit in the scene?");
			return;
		}

		SetPlayerObject(player, Network.Instantiate(dummyPrefab, transform.position, Quaternion.identity, 0) as GameObject);
		if (player.isAI && player.runnerBall)
		{
			player.runnerBall.aiDriven = true;
			AIRunners[player.dummy.networkView.viewID] = player;
		}

		if (controlsPrefab != null)
		{
			// A player's controls are networked: the other peers' copies steer its ball there as it steers here.
			GameObject controls = (player.isAI ? Instantiate(controlsPrefab) : Network.Instantiate(controlsPrefab, transform.position, Quaternion.identity, 0)) as GameObject;
			SetPlayerControls(player, controls.GetComponentInChildren<TBController>());
			if (!player.isAI)
				playerController = player.controls as PlayerController;
		}
	}

	static void SetPlayerControls(Player player, TBController controls)
	{
		player.controls = controls;
		if (player.archiBall && player.controls)
			player.archiBall.control = player.controls;
		if (player.runnerBall && player.controls)
			player.runnerBall.control = player.controls;
	}

	/// <summary>
	/// Another peer's controls, copied here: they steer its player's ball with the state their owner sends
	/// (OnSerializeNetworkView), not with this peer's input, camera or follower; an architect's are the
	/// control view its ball follows.
	/// </summary>
	public static void SetNetworkControls(TBController controls)
	{
		Player player = MultiplayerController.connectedPlayers[controls.networkView.owner];
		SetPlayerControls(player, controls);
		PlayerController input = controls as PlayerController;
		if (input)
		{
			input.scheme = ControlScheme.NETWORK;
			PlayerController.me = me.playerController; // its Awake took this peer's place
		}
		foreach (RunnerCameraFollower follower in controls.GetComponentsInChildren<RunnerCameraFollower>())
		{
			follower.enabled = false;
			follower.runnerCamera.SetActive(false);
		}
		if (player.IsArchitect)
			MultiplayerController.controlViewID = controls.networkView.viewID;
	}

	/// <summary>
	/// The player's object and its parts, here or on the other peers (OnNetworkInstantiate).
	/// </summary>
	public static void SetPlayerObject(Player player, GameObject dummy)
	{
		player.dummy = dummy;
		player.archiBall = dummy.GetComponentInChildren<ArchitectBall>();
		player.character = dummy.GetComponentInChildren<TBChar>();
		player.mySC = dummy.GetComponentInChildren<SLoopController>();
		player.runnerBall = dummy.GetComponentInChildren<RunnerBall>();
		if (player.runnerBall)
			player.runnerBall.runner = player.character;
	}

	// The object of the chosen game mode, from the scene or made here, joins the mode registry.
	void AddGameMode()
	{
		System.Type modeType;
		switch (gameMode)
		{
		case GAME_MODE.TUNNEL: // the tunnel's rules are TunnelJam's; its getaway comes for a runner left far behind
			Mode.AddMode(new GameObject("DistanceGetaway").AddComponent<DistanceGetaway>());
			modeType = typeof(TunnelJam);
			break;
		case GAME_MODE.TUNNEL_JAM:
			modeType = typeof(TunnelJam);
			break;
		case GAME_MODE.SNAKE_JAM:
			modeType = typeof(SnakeJam);
			break;
		case GAME_MODE.SNAKE:
			modeType = typeof(SnakeMode);
			break;
		default:
			return;
		}

		Mode mode = FindObjectOfType(modeType) as Mode;
		if (!mode)
			mode = new GameObject(modeType.Name, typeof(NetworkView), modeType).GetComponent(modeType) as Mode;
		Mode.AddMode(mode);
	}

	#endregion
}
