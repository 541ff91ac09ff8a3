/*
 * A steering mode that sets the runner's rotation directly from device tilt on mobile. On every
 * runner update, it eases the main camera's roll toward the negated rotation.
 */
using UnityEngine;

/// <summary>
/// One to one mode.
/// Control mode
/// </summary>
public class OneToOneMode : Mode {
    public OneToOneMode()
    {
        modeName = "Control Mode: One-To-One";
        modeType = MODE_TYPE.STEERING;
    }

    protected override void OnSetupScene()
    {

    }
    protected override void OnRunnerUpdate(object sender)
    {
        RunnerBall runner = (RunnerBall)sender;
        if(GameController.OnMobile)
        {
            // Each sign combination of tilt x and y uses its own reference axis and adds or
            // subtracts 90. The cases meet at the boundaries: a full +x tilt with y just above or
            // below zero gives about 180 either way.
            if (Input.acceleration.x > 0)
            {
                if (Input.acceleration.y > 0)
                {
                    
                        runner.rotation = Vector3.Angle(Vector3.down, new Vector3(Input.acceleration.x, Input.acceleration.y)) + 90;
                }
                else
                {

                        runner.rotation = Vector3.Angle(Vector3.up, new Vector3(-Input.acceleration.x, -Input.acceleration.y)) + 90;
                }
            }
            else
            {
                if (Input.acceleration.y > 0)
                {
                        runner.rotation = Vector3.Angle(Vector3.up, new Vector3(-Input.acceleration.x, Input.acceleration.y)) - 90;               
                }
                else
                {
                        runner.rotation = Vector3.Angle(Vector3.down, new Vector3(-Input.acceleration.x, -Input.acceleration.y)) - 90;
                }
            }
        }            

        // This runs on every platform. Each update covers about a rotationDamping fraction of the
        // remaining gap, so 0.1 closes roughly a tenth per call.
        Camera.main.transform.localRotation = Quaternion.Lerp(Camera.main.transform.localRotation, Quaternion.Euler(0.0f, 0.0f, -runner.rotation), runner.rotationDamping);
    }
    protected override void OnArchitectUpdate(object sender)
    {

    }
}
