/*
 * A driving mode that, for the local runner, scales the character and parents the front camera to
 * the runner ball at an offset. On each player-driven, grounded, non-bullet update, it aligns the
 * ball with its ground node and then eases its roll by the runner's rotation.
 */
using UnityEngine;
/// <summary>
/// Tilt mode.
/// Driving mode.
/// </summary>
public class TiltMode : Mode {
    public TiltMode()
    {
        modeName = "Driving Mode: Tilt";
    }

    protected override void OnSetupScene()
    {
        if(GameController.MyPlayer.IsRunner)
        {
            GameController.MyPlayer.character.transform.localScale = GameController.me.runnerScaleTiltMode * Vector3.one;

            GameController.me.frontCamera.transform.parent = GameController.MyPlayer.runnerBall.transform;
            GameController.me.frontCamera.transform.localPosition = GameController.me.runnerCamOffset;
        }
    }
    protected override void OnRunnerUpdate(object sender)
    {
        RunnerBall runner = (RunnerBall)sender;

        if(runner.sc != null && runner.sc.groundNode != null && runner.runner.curState != TBChar.RUNNER_STATE.BULLET_BILL && !runner.aiDriven)
        {
            // The world rotation is reset to the node's first, so the local z angle read next
            // starts from that alignment.
            runner.transform.rotation = runner.sc.groundNode.refRotation;
            runner.transform.localRotation = Quaternion.Lerp(runner.lastLocalRotation, Quaternion.Euler(0,0,runner.transform.localRotation.eulerAngles.z + runner.rotation), runner.rotationDamping);
        
            // This result is stored so the next lerp starts from it rather than from the
            // node-aligned reset.
            runner.lastLocalRotation = runner.transform.localRotation;
        }
    }
}
