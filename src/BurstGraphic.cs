/*
 * Coroutine-driven burst effect that plays only when the local player's role matches. Each frame
 * it grows the object by 10% and fades its alpha by 2%, stopping once alpha reaches 0.1, and then
 * it hides the mesh.
 */
using UnityEngine;
using System.Collections;

public class BurstGraphic : MonoBehaviour {

	Vector3 initialScale;
	public bool AnimDone 
	{
		get 
		{
			// Alpha starts at 1 and is multiplied by 0.98 per frame, so about 114 frames pass
			// before it drops to 0.1.
			return renderer.material.color.a <= 0.1f; // the burst has faded
		}
	}

	void Awake() {
		initialScale = transform.localScale;
	}
	public IEnumerator DoBurstGraphic(PLAYER_TYPE playerType)
	{
		if( GameController.PlayerType != playerType )
			yield break;

		
		// Scale and color are reset so that a replay starts from the Awake size at full opacity.
		transform.localScale = initialScale;
		renderer.material.color = Color.white;
		GetComponent<MeshRenderer>().enabled = true;
		
		while(renderer.material.color.a > 0.1F)
		{
			transform.localScale *= 1.1f;
			Color c = renderer.material.color;
			c.a *= 0.98F;
			renderer.material.color = c;
			yield return null;
		}

		GetComponent<MeshRenderer>().enabled = false;
	}
}
