/*
 * Sits on a floater's parent (a hexagon of chunks) and removes one chunk by its child index on
 * every peer, so all of them see the same broken floater. The chunk is taken out of the parent at
 * once, so a following call's index counts only the chunks left.
 */
using UnityEngine;

public class NetworkFloaterController : MonoBehaviour
{
	public void DestroyChild(int index)
	{
		if (networkView)
			networkView.RPC("RPC_DestroyChild", RPCMode.AllBuffered, index);
		else
			RPC_DestroyChild(index);
	}

	[RPC]
	void RPC_DestroyChild(int index)
	{
		if (index < 0 || index >= transform.childCount)
			return;
		Transform chunk = transform.GetChild(index);
		chunk.parent = null;
		Destroy(chunk.gameObject);
	}
}
