/*
 * One participant of a round, human (one per connected peer) or AI: its name, role and the objects
 * that stand for it in the game level. Players are compared by reference.
 */
using UnityEngine;

public class Player
{
	public string name;
	public PLAYER_TYPE type = PLAYER_TYPE.RUNNER;
	public bool isHost;
	public bool isAI;
	public NetworkPlayer networkPlayer;

	// Readiness, kept by MultiplayerController; a player counts as ready from joining on.
	internal PLAYER_STATUS status = PLAYER_STATUS.READY;

	// The objects of this player in the game level, set when they are spawned.
	public GameObject dummy;
	public TBChar character;
	public SLoopController mySC;
	public RunnerBall runnerBall;
	public ArchitectBall archiBall;
	public TBController controls;
	public ArchitectParts archiDummy;
	public RunnerParts runnerDummy;
	public Paver paver;

	public bool IsArchitect
	{
		get { return type == PLAYER_TYPE.ARCHITECT; }
	}

	public bool IsRunner
	{
		get { return type == PLAYER_TYPE.RUNNER; }
	}

	/// <summary>
	/// How far along the track this runner is behind the architect (the track's end);
	/// +infinity while that is unknown.
	/// </summary>
	public float AverageRunnerDist
	{
		get
		{
			float distance = SLoop.DistanceAlongTrack(mySC);
			return distance == -1 ? float.PositiveInfinity : distance;
		}
	}
}
