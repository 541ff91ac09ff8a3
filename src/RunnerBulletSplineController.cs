/*
 * Spline bullet that, in TunnelJam mode only, hands its transform to TunnelJam when it reaches the
 * end of its spline (the architect's).
 */
using UnityEngine;

public class RunnerBulletSplineController : SLoopController {

	public bool shouldSpawnBigFloater;
	public TBChar shooter;
	
	public override void LeaveSplineBack()
	{
		// In any other mode it logs an error and does nothing.
		if (GameController.gameMode != GAME_MODE.TUNNEL_JAM)
		{
			Debug.LogError ("The runner->archi bullets are set up specifically for TunnelJam, and gameMode is currently " + GameController.gameMode.ToString() + ". Abort!");
			return;
		}
		
		TunnelJam.me.OnRunnerBulletLeftSpline(transform);
	}
	
}
