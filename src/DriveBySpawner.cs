using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Creates hazards that run behind the runner (extremely difficult since the
/// runner can't really see anything behind them. The player must account for
/// this in the design, and that if they make the ball spin FAST, they might
/// catch up.
/// </summary>
public class DriveBySpawner : MonoBehaviour
{
    public List<GameObject> prefabs = new List<GameObject>();
    public float speed = 75;
    public float minDistanceToNextDrop = 100;
    public float maxDistanceToNextDrop = 300;
    public float minRadius = 10;
    public float maxRadius = 20;
    public float minAngle = -360;
    public float maxAngle = 360;

    int nDriveBys;

    float initTime;

    /// <summary>
    /// The distance between two drops made
    /// </summary>
    float dropDistance;

    Vector3 dropPositionDriveBys;

    float GetDropDistance { get { return Random.Range(minDistanceToNextDrop, maxDistanceToNextDrop); } }

    Vector3 initScale;

    /// <summary>
    /// The transform container
    /// </summary>
    Transform driveByContainer;

	// Use this for initialization
	void Start ()
    {
        GameObject existingContainer = GameObject.Find("Drive-By container");

        if (existingContainer != null)
            driveByContainer = existingContainer.transform;
        else
            driveByContainer = new GameObject("Drive-By container: " + name).transform;

        initScale = transform.localScale;
	}

    /// <summary>
    /// Spawn some bad stuff behind the runner!
    /// </summary>
	void Update ()
    {
        if (GameController.GracePeriodOver)
        {
            Vector3 dif = transform.position - dropPositionDriveBys;

            //make a drop behind the runner!
            if (dif.magnitude > dropDistance)
            {
                dropDistance = GetDropDistance;

                Vector3 sc = transform.localScale;

                float scaleRatio = sc.x / initScale.x;

                float randomAngle = Random.Range(minAngle, maxAngle) * Mathf.PI / 360;

                float x = Random.Range(minRadius * scaleRatio, maxRadius * scaleRatio) * Mathf.Cos(randomAngle);
                float z = Random.Range(minRadius * scaleRatio, maxRadius * scaleRatio) * Mathf.Sin(randomAngle);

                Transform driveByParent = new GameObject("DriveBy container n:" + nDriveBys).transform;

                driveByParent.position = GameController.MainPaver.coreSpline.end.position;
                driveByParent.rotation = GameController.MainPaver.coreSpline.end.rotation;
                driveByParent.parent = driveByContainer;

                Transform droppedDriveBy = (Instantiate(prefabs[Random.Range(0, prefabs.Count)]) as GameObject).transform;

                droppedDriveBy.parent = driveByParent;
                droppedDriveBy.name = "DriveBy " + nDriveBys++;

                droppedDriveBy.localPosition = GameController.MainPaver.coreSpline.end.up * z + GameController.MainPaver.coreSpline.end.right * x;
                droppedDriveBy.localRotation = Quaternion.identity;

                dropPositionDriveBys = droppedDriveBy.position;

                GameController.AttachObjectToSpline(driveByParent, speed, GameController.MainPaver.coreSpline.end.previous, "DriveBySplineController");
            }
        }

        if (minAngle < -360)
            minAngle = -360;

        if (maxAngle > 360)
            maxAngle = 360;
	}
}
