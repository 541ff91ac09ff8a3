/*
 * Copies the player controller's rotation each frame while the local player has an architect ball.
 */
using UnityEngine;

public class RotationViewer : MonoBehaviour
{
	
	private void Update()
	{
		if(GameController.MyPlayer.archiBall)
			transform.rotation = GameController.me.playerController.rotation;
	}	
}
