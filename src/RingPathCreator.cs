/*
 * Builds one path of ring pickups ahead of the architect ball, dropping a new ring whenever this
 * object has moved a set distance from the previous one. StartCreatingPath places the parent
 * transform in front of the ball's floater, makes a fresh container for the path and spawns the
 * first, armed ring. Update then adds rings until numberToSpawn is reached, and SpawnRing links
 * each ring to the one before it through next. Start must run first because it creates the
 * container that every path is parented to.
 */
using UnityEngine;

[RequireComponent(typeof(ArchitectBall))]
public class RingPathCreator : MonoBehaviour {
	public static RingPathCreator me;
	public GameObject pickup;
	public float distanceBetwixtPickups = 300;
	public int numberToSpawn = 5;
	public float delayTillNextPath = 5;
	private Transform lastPickup;
	private Transform allPathsContainer;
	private Transform curPathContainer;
	int nSpawned;
	bool creating;
	private ArchitectBall ball;
	private Ring lastRing;
	void Start () {
		// Publishes this instance as the shared static reference; a later instance replaces it.
		me = this;
		allPathsContainer = new GameObject("Pickup Container").transform;
		ball = GetComponent<ArchitectBall>();
	}
	public void StartCreatingPath() {
		nSpawned = 0;
		curPathContainer = new GameObject("Path Container").transform;
		RingPathContainer newPathContainer = curPathContainer.gameObject.AddComponent<RingPathContainer>();
		// The container is told the total up front, so it knows the path length before all the
		// rings exist.
		newPathContainer.nRingsTotal = numberToSpawn;
		curPathContainer.parent = allPathsContainer;
		
		// Puts the spawner 200 units ahead of the ball's floater along the ball's facing, and
		// aligns it with the ball. This needs a parent transform.
		transform.parent.position = ArchitectBall.me.floater.position + ArchitectBall.me.transform.forward*200;
		transform.parent.rotation = ArchitectBall.me.transform.rotation;
		transform.localRotation = Quaternion.identity;
		ball.parentTarget = transform.parent.rotation;
		ball.targetRot= Quaternion.identity;
		creating = true;
		// The first ring is spawned at once; the rest wait for Update to see enough distance
		// travelled.
		SpawnRing( true );
	}
	
	/// <summary>
	/// Instantiates a ring at the spawner with the parent's rotation. Unless it is the first, it is
	/// chained as next of the previous ring. Only the first ring is armed.
	/// </summary>
	Ring SpawnRing( bool firstRing ) {
		lastPickup = ((GameObject) Object.Instantiate( pickup, transform.position, transform.parent.rotation ) ).transform;
		lastPickup.parent = curPathContainer;
		
		nSpawned ++;
		if ( !firstRing )
			lastRing.next = lastPickup.GetComponent<Ring>();
		lastRing = lastPickup.GetComponent<Ring>();
		if ( firstRing )
			lastRing.Armed = true;
		return lastRing;
	}
	
	void Update () {
		if ( creating ) {
			// With numberToSpawn 5 and spacing 300, the first ring comes from StartCreatingPath
			// and four more follow, each once the spawner is over 300 units from the last ring.
			if ( nSpawned < numberToSpawn ) {
				if ( lastPickup && Vector3.Distance( transform.position, lastPickup.position ) > distanceBetwixtPickups )
					SpawnRing( false );
			}
			else {
				creating = false;
			}
		}
		
		// Pressing K starts a new path. The old path stays under the shared container.
		if ( Input.GetKeyDown("k") ){
			StartCreatingPath();
		}
	}
}
