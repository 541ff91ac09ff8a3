/*
 * Marks a spawned object as an obstacle, speed-up or ammo and grows it toward a random size. Awake
 * picks the target size and applies it at once. Callers that shrink the object to zero then run
 * GrowIntoExistance as a coroutine, which adds growRate each frame until that size is reached or
 * stop is set.
 */
using UnityEngine;
using System.Collections;

public class Floater : MonoBehaviour {

    public enum Type
    {
        OBSTACLE,
        SPEEDUP,
        AMMO
    }

    const float growRate = .085f;

    public Type type;
    public bool bump;
    [System.NonSerialized]
    public bool stop;
    public float minGrowSize = 1;
    public float maxGrowSize = 1;
    public float targetSize;

    public bool BigEnoughToHit
    {
        get
        {
            return true;
        }
    }

    public bool GoodEffect
    {
        get
        {
            return type == Type.AMMO || type == Type.SPEEDUP;
        }
    }

    // Use this for initialization
    void Awake()
    {
        targetSize = Random.Range(minGrowSize, maxGrowSize);

        transform.localScale = Vector3.one * targetSize;
    }

    public IEnumerator GrowIntoExistance()
    {
        // The size is checked before each step, so the last step can overshoot: a target of 1 ends
        // at 12 × .085 = 1.02.
        while (!stop && transform.localScale.x < targetSize)
        {
            transform.localScale += Vector3.one * growRate;
            yield return null;
        }
    }

    void OnTriggerEnter(Collider other)
    {
    }
}
