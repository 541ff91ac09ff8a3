/*
 * Ends the SnakeJam round in success when an Architect-layer collider touches it.
 */
using UnityEngine;

public class SnakeGetawayOrb : MonoBehaviour 
{
	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerNames.ARCHITECT_LAYER_NUM)
		{
			SnakeJam.me.EndRound(Conclusion.Success);
		}
	}
}
