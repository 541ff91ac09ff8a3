/*
 * Parent of one ring path. Knows how many rings the path will have (nRingsTotal, set before the
 * rings exist) and counts the collected ones; once all are collected the path is removed.
 */
using UnityEngine;

public class RingPathContainer : MonoBehaviour {
	public int nRingsTotal;
	public int nRingsCollected;

	public void RingCollected(){
		nRingsCollected++;
		if(nRingsCollected >= nRingsTotal)
			Destroy(gameObject);
	}
}
