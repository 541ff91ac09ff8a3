/*
 * A pack of computer-run runners pacing one player. Each step the pack's agents are given a track
 * speed that brings them to their place round that player: the lead pack ahead of them, the mid
 * pack level, the rear pack behind, the follow pack just behind. The gaps close as the round goes
 * on (SetPercent, the round's progression), so the race tightens toward its end; agents of one pack
 * keep a short spacing from each other.
 */
using UnityEngine;
using System.Collections.Generic;

public class AgentPack
{
	public enum PackType
	{
		LEAD,
		MID,
		REAR,
		FOLLOW,
	}

	public PackType type;
	public Player player;
	public List<Player> agents = new List<Player>();

	public float startGap = 300f;
	public float endGap = 50f;
	public float followGap = 40f;
	public float agentSpacing = 15f;
	public float catchUpRate = 0.5f;
	public float minSpeed = 15f;
	public float maxSpeed = 250f;

	float percent;

	public void SetupPack(List<Player> packAgents, PackType packType, Player follow)
	{
		agents = packAgents;
		type = packType;
		player = follow;
	}

	public void SetPercent(float roundPercent)
	{
		percent = Mathf.Clamp01(roundPercent);
	}

	/// <summary>
	/// Sets the pack's track speeds toward their places round player; nothing while player's place
	/// on the track is unknown.
	/// </summary>
	public void Update()
	{
		if (player == null)
			return;
		float playerDist = player.AverageRunnerDist;
		SLoopController playerSC = player.mySC;
		if (float.IsInfinity(playerDist) || playerSC == null)
			return;

		// AverageRunnerDist is how far behind the architect: smaller is ahead.
		float gap = Mathf.Lerp(startGap, endGap, percent);
		float offset = 0f;
		switch (type)
		{
		case PackType.LEAD:
			offset = -gap;
			break;
		case PackType.MID:
			offset = 0f;
			break;
		case PackType.REAR:
			offset = gap;
			break;
		case PackType.FOLLOW:
			offset = followGap;
			break;
		}

		for (int i = 0; i < agents.Count; i++)
		{
			Player agent = agents[i];
			SLoopController agentSC = agent.mySC;
			if (agentSC == null)
				continue;
			float agentDist = agent.AverageRunnerDist;
			if (float.IsInfinity(agentDist))
				continue;
			float targetDist = playerDist + offset + agentSpacing * i;
			agentSC.horizSpeed = Mathf.Clamp(playerSC.horizSpeed + (agentDist - targetDist) * catchUpRate, minSpeed, maxSpeed);
		}
	}
}
