/*
 * Gives the architect of the running snake mode one more shield.
 */
using UnityEngine;

public class ShieldPowerup : Powerup
{
	public override void DoPower()
	{
		if (GameController.gameMode == GAME_MODE.SNAKE_JAM && SnakeJam.me)
			SnakeJam.me.nShields++;
		else if (GameController.gameMode == GAME_MODE.SNAKE && SnakeMode.me)
			SnakeMode.me.nShields++;
	}
}
