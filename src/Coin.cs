/*
 * A coin on the track. The runner who takes it counts it; collecting it rings the coin sound once.
 */
using UnityEngine;

public class Coin : MonoBehaviour
{
	public bool collected;

	public void Collect(Player player)
	{
		if (collected)
			return;
		collected = true;
		if (player != null && AudioContainer.me && AudioContainer.CoinSound)
			AudioContainer.CoinSound.Play();
	}
}
