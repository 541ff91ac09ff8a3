/*
 * Pulses a light's range between minSize and maxSize, eased with SmoothStep, each leg lasting
 * period seconds.
 */
using UnityEngine;

public class PulseLight : MonoBehaviour
{
    public float maxSize;
    public float minSize;
    public float period;
    private float startTime;
    private bool expanding;

    void Awake()
    {
        startTime = Time.time;
    }

    public void Reset()
	{
		startTime = Time.time;
		expanding = true;
	}
    
	/// <summary>
	/// t is the share of the leg done: with period 2, one second in gives 0.5 and a range halfway.
	/// At 1 the direction flips and timing restarts. expanding starts false, so the first leg
	/// shrinks unless Reset is called.
	/// </summary>
	void Update()
    {
        float t = (Time.time - startTime)/period;
        if (expanding)
        {
            light.range = Mathf.SmoothStep(minSize, maxSize, t);
        }
        else
        {
            light.range = Mathf.SmoothStep(maxSize, minSize, t);
        }
        if (t >= 1.0f)
        {
            startTime = Time.time;
            expanding = !expanding;
        }
    }
}
