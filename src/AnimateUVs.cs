/*
 * Scrolls the main texture offset by speed every physics step, so speed is per fixed step.
 */
using UnityEngine;

public class AnimateUVs : MonoBehaviour
{
    public Vector2 speed;

    void FixedUpdate()
    {
        if (renderer)
        {
            renderer.material.mainTextureOffset += speed;
        }
    }
}
