// The player dummies' root stands on the player's ball, as the game's code expects of the dummy: the VR
// headset and cockpit hang on it (Player.dummy), the recorder records its pose and a replay plays that pose
// back onto the root of the dummy it makes. Each physics step the root takes the ball's pose (before the frame's
// Update places the headset, the cockpit and the VR GUI against it); its parts that move on their own (the
// architect's turning parent, the runner's ball and character) keep theirs, the rest (the car's body, the terrain
// collider, the headset) travel with it.
using UnityEngine;

public class RootOnBall : MonoBehaviour
{
    public Transform ball;
    public Transform[] ownMotion;
    Vector3[] positions;
    Quaternion[] rotations;

    void Start()
    {
        positions = new Vector3[ownMotion.Length];
        rotations = new Quaternion[ownMotion.Length];
    }

    void FixedUpdate()
    {
        for (int i = 0; i < ownMotion.Length; i++)
        {
            positions[i] = ownMotion[i].position;
            rotations[i] = ownMotion[i].rotation;
        }
        transform.position = ball.position;
        transform.rotation = ball.rotation;
        for (int i = 0; i < ownMotion.Length; i++)
        {
            ownMotion[i].position = positions[i];
            ownMotion[i].rotation = rotations[i];
        }
    }
}
