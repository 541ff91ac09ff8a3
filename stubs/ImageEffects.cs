// Stand-in for the Unity Standard Assets image effects (Bloom, CameraMotionBlur): camera components
// that only keep their strength settings; nothing is drawn headless.
using UnityEngine;

public class Bloom : MonoBehaviour
{
    public float bloomIntensity = 0f;
}

public class CameraMotionBlur : MonoBehaviour
{
    public float velocityScale = 0f;
}
