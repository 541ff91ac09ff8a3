/*
 * The architect entering this trigger wins the round; OnArrivedAtArchi instead gives each runner
 * and AI player that has a character one more life.
 */
using UnityEngine;
public class ArchiGetawayTrigger : MonoBehaviour
{

	void OnTriggerEnter(Collider other)
	{
		if(other.gameObject.layer == LayerNames.ARCHITECT_LAYER_NUM)
		{
			if(!GameController.RoundOver)
			{
				Debug.Log("Archi won by hitting the getaway guy.");
				GameController.RPC_Win(GameController.TheArchitect.networkPlayer, GameController.TheArchitect.isAI); // the architect's win
			}
		}
	}

	public void OnArrivedAtArchi() // Archi hit the object
	{
		if(!GameController.RoundOver)
		{
			foreach(Player p in GameController.RunnerPlayers)
			{
				if(p.character)
					p.character.livesCount++;
			}
			foreach(Player p in GameController.AIPlayers)
			{
				if(p.character) p.character.livesCount++;
			}
		}
        // This sits outside the round-over check, so the getaway flag is cleared either way.
        StartCoroutine(ArchitectGameplay.me.DelayResetSpawnedGetaway());
	}
}
