/*
 * A snake-game powerup the architect flies into. Taking it calls DoPower; a timed power marks
 * itself active until timeEnd, which the snake modes watch to end it.
 */
using UnityEngine;

public class Powerup : MonoBehaviour
{
	public static bool powerupActive;
	public static float timeEnd;

	public virtual void DoPower()
	{
	}
}
