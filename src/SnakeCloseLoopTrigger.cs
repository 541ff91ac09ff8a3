/*
 * Sphere trigger that ends the snake round in success when the architect comes back into it after
 * having left it once.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class SnakeCloseLoopTrigger : MonoBehaviour 
{
	/// <summary>
	/// Starts false, so an architect who begins inside the sphere must exit before a re-entry
	/// counts.
	/// </summary>
	bool playerHasLeftArea;
	
	void Awake()
	{
		// Forces the collider to be a trigger and sizes it from the mode's radius, whatever the
		// inspector set.
		collider.isTrigger = true;
		((SphereCollider)collider).radius = SnakeMode.CloseLoopTriggerRadius;
	}
	
	void OnTriggerExit(Collider other)
	{
		if (other.gameObject.layer == LayerNames.ARCHITECT_LAYER_NUM)
			playerHasLeftArea = true;
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerNames.ARCHITECT_LAYER_NUM && playerHasLeftArea)
			SnakeMode.me.EndRound(Conclusion.Success);
	}
}
