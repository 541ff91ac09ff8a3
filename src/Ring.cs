/*
 * One ring of a ring path (made by RingPathCreator). Only an armed ring can be collected: when the
 * architect ball passes through it, it arms the next ring of the path, tells its path container
 * and disappears. An armed ring shows StaticShit.ringArmedMaterial.
 */
using UnityEngine;

public class Ring : MonoBehaviour {
	public Ring next;
	private bool armed;
	private bool collected;

	public bool Armed {
		get { return armed; }
		set {
			armed = value;
			if(armed && renderer != null && StaticShit.ringArmedMaterial != null)
				renderer.material = StaticShit.ringArmedMaterial;
		}
	}

	void OnTriggerEnter(Collider other){
		if(!armed || collected)
			return;
		if(!FromArchitectBall(other.transform))
			return;
		collected = true;
		armed = false;
		if(next != null)
			next.Armed = true;
		if(transform.parent != null){
			RingPathContainer container = transform.parent.GetComponent<RingPathContainer>();
			if(container != null)
				container.RingCollected();
		}
		Destroy(gameObject);
	}

	// The architect ball or one of its children (looked up by name: the ball is game-mode code).
	static bool FromArchitectBall(Transform t){
		for(; t != null; t = t.parent){
			if(t.GetComponent("ArchitectBall") != null)
				return true;
		}
		return false;
	}
}
