/*
 * Records a starting offset once from the local player's character, then each frame copies the
 * runner ball's rotation onto the runner camera.
 */
using UnityEngine;

public class RunnerCameraFollower : MonoBehaviour 
{
	public GameObject runnerCamera;
	
	Vector3 initialOffset;
	bool offsetSet;
	
	void Update ()
	{
		if (!offsetSet)
		{
			initialOffset = transform.position - GameController.MyPlayer.character.transform.position;
			// The z part of the offset is negated, so the stored offset is the measured one
			// mirrored front to back.
			initialOffset = new Vector3(initialOffset.x, initialOffset.y, -initialOffset.z);
			offsetSet = true;
		}

		if (runnerCamera)
		{	
			// Only runners and spectators get the rotation; architects leave the camera as it is.
			if (GameController.PlayerType == PLAYER_TYPE.RUNNER || GameController.PlayerType == PLAYER_TYPE.SPECTATOR)
				runnerCamera.transform.rotation = GameController.MyPlayer.runnerBall.transform.rotation;
		}
	}
}
