/*
 * A steering mode that turns the runner by sideways device tilt on every runner update, so holding
 * a tilt keeps it turning.
 */
using UnityEngine;

/// <summary>
/// Steering wheel mode.
/// Control mode
/// </summary>
public class SteeringWheelMode : Mode {
    public SteeringWheelMode()
    {
        modeName = "Control Mode: Steering Wheel";
        modeType = MODE_TYPE.STEERING;
    }

    protected override void OnSetupScene()
    {

    }
    protected override void OnRunnerUpdate(object sender)
    {
        RunnerBall runner = (RunnerBall)sender;

        // A tilt x of 0.5 with steeringPower 4 subtracts 2 from the rotation each update.
        runner.rotation += Input.acceleration.x * -runner.steeringPower;
    }
    protected override void OnArchitectUpdate(object sender)
    {

    }
}
