/*
 * A driving mode that places the front and rear cameras at their offsets. On each runner update,
 * while the runner is grounded on a node, player-driven and not in bullet state, it shifts the
 * runner sideways by its change in rotation.
 */
using UnityEngine;

/// <summary>
/// Kart mode.
/// Driving Mode.
/// </summary>
public class KartMode : Mode {
    public KartMode()
    {
        modeName = "Driving Mode: Kart";
    }

    protected override void OnSetupScene()
    {
        GameController.me.frontCamera.transform.position = GameController.MyPlayer.character.transform.position + GameController.me.runnerCamOffset;
        GameController.me.reverseCamera.transform.localPosition = GameController.me.runnerRearCamOffset;
    }

    protected override void OnRunnerUpdate(object sender)
    {
        RunnerBall runner = (RunnerBall)sender;

        if(runner.sc != null && runner.sc.groundNode != null && runner.runner.curState != TBChar.RUNNER_STATE.BULLET_BILL && !runner.aiDriven && runner.runner.onGround)
        {
            // A rotation rise of 5 moves the runner 5 units to the right.
            runner.transform.localPosition += Vector3.left * (runner.lastRot - runner.rotation);

            runner.lastRot = runner.rotation;
        }
    }
}
