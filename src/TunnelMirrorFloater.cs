/*
 * Shows a mirror image of a floater for the architect. Create clones the object and strips the
 * clone's colliders and gameplay components. Each frame the clone is reflected across the plane
 * through the architect's z position. When the source crosses that plane, the source is notified,
 * pickups and getaway triggers are set to shrink, and the clone is destroyed.
 */
using UnityEngine;

public class TunnelMirrorFloater : MonoBehaviour
{
	public Transform mirroredFloater;
	
	void Update()
	{
		// The clone removes itself if its source is gone or there is no architect.
		if (!mirroredFloater || GameController.TheArchitect == null)
		{
			Destroy(gameObject);
			return;
		}
		
		float distance = mirroredFloater.position.z - GameController.TheArchitect.archiBall.transform.position.z; // the architect flies, its dummy root stays
		if (distance < 0) // hack
		{
			mirroredFloater.SendMessage("OnArrivedAtArchi", SendMessageOptions.DontRequireReceiver);
			if (mirroredFloater.tag == LayerNames.PICKUP_TAG || mirroredFloater.GetComponent<ArchiGetawayTrigger>())
				mirroredFloater.gameObject.AddComponent<ShrinkPickup>();
			Destroy(gameObject);
		}
		
		// Reflects the source across the architect's z. With the source at z 150 and the architect
		// at 100, distance is 50 and the clone sits at z 50.
		transform.position = mirroredFloater.position - Vector3.forward*distance*2;	
	}
	
	public static void Create(Transform objectToMirror, Material mirrorMaterial)
	{
		// Only the architect's client creates mirrors.
		if (!GameController.MyPlayer.IsArchitect) return;
		
		GameObject newMirroredFloater = Instantiate(objectToMirror.gameObject) as GameObject;
		TunnelMirrorFloater script = newMirroredFloater.AddComponent<TunnelMirrorFloater>();
		script.mirroredFloater = objectToMirror;
		newMirroredFloater.transform.localScale = objectToMirror.localScale;
		
		MirrorMaterialAndRemoveComponents(newMirroredFloater, mirrorMaterial);
		
		// Only the clone's root and its direct children are restyled and stripped; deeper
		// descendants are left as they are.
		if (newMirroredFloater.transform.childCount != 0)
		{
			foreach (Transform child in newMirroredFloater.transform)
				MirrorMaterialAndRemoveComponents(child.gameObject, mirrorMaterial);
		}
	}
	
	/// <summary>
	/// Moves the object to the default layer, swaps in the mirror material while keeping the
	/// original main texture, and removes its collider, Floater and Pickup.
	/// </summary>
	static void MirrorMaterialAndRemoveComponents(GameObject obj, Material mirrorMaterial)
	{
		obj.layer = 0;
		if (obj.renderer && obj.renderer.material)
		{
			Texture texture = obj.renderer.material.mainTexture;
			obj.renderer.material = mirrorMaterial;
			obj.renderer.material.mainTexture = texture;
		}
		if (obj.collider)
			Destroy(obj.collider);
		if (obj.GetComponent<Floater>())
			Destroy(obj.GetComponent<Floater>());	
		if (obj.GetComponent<Pickup>())
			Destroy(obj.GetComponent<Pickup>());
	}
}
