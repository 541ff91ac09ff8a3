/*
 * Names the player that connected, disconnected or changed, for MultiplayerController's events.
 */
using System;

public class PlayerEventArgs : EventArgs
{
	public Player player;

	public PlayerEventArgs(Player player)
	{
		this.player = player;
	}
}
