/*
 * Keeps a spherical volume stocked with obstacle and goal objects. Setup builds a fresh container
 * and spawns the configured count. Each frame, Update counts the floater-layer colliders inside
 * the scaled sphere collider and spawns one more when fewer than numberOfObstacles are found. A
 * spawn either hands a goal turn to RingPathCreator, or instantiates a prefab, places it at a
 * random point in a shell of the sphere and starts its growth coroutine. Once maxObjects is
 * exceeded, the oldest spawn is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent (typeof(SphereCollider))]
public class FloaterPopulator : MonoBehaviour {
    public List<GameObject> obstacles = new List<GameObject>();
    public List<GameObject> goals = new List<GameObject>();
    public int numberOfObstacles = 7;
    public float nextRingPathTime = 5;

	Transform container;
    [Tooltip("The desired ratio of spots that things are spawned at. Default: 1")]
    public float spawnSizeRatio = .25f;
    [Tooltip("So that things don't spawn within the sphere's center.")]
    public float minSpawnRatio = .25f;
    public float objectScale = 1;
    public float maxObjects = 500;

    Queue<GameObject> oldObjects = new Queue<GameObject>();

	Transform newObstacle;

    float lastRingPathTime;

	// Use this for initialization
	void Start () {
		Setup();
	}

	/// <summary>
	/// Destroying the old container also destroys every object parented under it before a new
	/// container is built.
	/// </summary>
	public void Reset() {
		if (container)
			Destroy(container.gameObject);
		Setup();
	}

	void Setup() {
		container = new GameObject("Obstacle container").transform;
		for(int i = 0; i < numberOfObstacles; i++){
			SpawnObstacle();
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Only one object spawns per frame, so a large shortfall takes several frames to refill.
		if(numberOfObstacles > Physics.OverlapSphere(transform.position, ((SphereCollider)collider).radius * transform.localScale.x, (int)LayerNames.FLOATER_LAYER_MASK).Length ) {
			SpawnObstacle();
		}
	}

	void SpawnObstacle() {
		if (obstacles.Count == 0 && goals.Count == 0)
		{
			Debug.LogError("You don't have obstacles, or goals!", this);
			return;
		}

		bool obstaclesEmpty = obstacles.Count == 0 && goals.Count != 0;
		bool goalsEmpty = obstacles.Count != 0 && goals.Count == 0;

		// With both lists filled, an obstacle is chosen when Random.value exceeds
		// ArchitectPickupRatio; a ratio of 0.3 gives obstacles about 70% of the time.
		bool isObstacle = obstaclesEmpty ? false :
								(goalsEmpty ? true : Random.value > GameController.ArchitectPickupRatio);
		
		if(isObstacle)
		{
			newObstacle = (Instantiate(obstacles[Random.Range(0, obstacles.Count)]) as GameObject).transform;
			newObstacle.name = "Obstacle";
		} else
		{
			// At most once per nextRingPathTime seconds, a goal turn starts a ring path and
			// returns without spawning anything.
			if (Time.time - lastRingPathTime > nextRingPathTime)
            {
				if(RingPathCreator.me)
                {
					RingPathCreator.me.StartCreatingPath();
					lastRingPathTime = Time.time;
					return;
				}
            }

			newObstacle = (Instantiate(goals[Random.Range(0, goals.Count)]) as GameObject).transform;
			newObstacle.name = "Goal";	
		}

		oldObjects.Enqueue(newObstacle.gameObject);
		if (oldObjects.Count > maxObjects)
			Destroy(oldObjects.Dequeue());
		
		Floater floater = newObstacle.GetComponent<Floater>();

		
		if(!floater)
			floater = newObstacle.gameObject.AddComponent<Floater>();
        
		floater.targetSize *= objectScale;
		int tryCount = 10;
		bool bump = false;

        // The loop runs at most 11 times (tryCount 10 down to 1) while the floater reports a bump;
        // the last position is kept even if it still bumps.
        do
        {
            Vector3 randVector = Random.onUnitSphere;
            float parentRadius = ((SphereCollider)collider).radius * transform.localScale.x * spawnSizeRatio;

            // Lerps along a random direction between minSpawnRatio and the full scaled radius;
            // with radius 10, scale 2 and spawnSizeRatio .25, the point lies 1.25 to 5 units from
            // the center.
            newObstacle.position = (Vector3.Lerp(randVector * parentRadius * minSpawnRatio,
                                                            randVector * parentRadius, Random.value)) + transform.position;

            newObstacle.localRotation = Random.rotation;
            // Starting at zero scale lets GrowIntoExistance grow the object up to targetSize.
            newObstacle.localScale = Vector3.zero;

            newObstacle.parent = container;

            bump = floater.bump;
            floater.bump = false;

            if (bump)
                Debug.Log("found a bump!");

            if (!bump)
                break;
        } while (tryCount-- > 0);
        
		StartCoroutine(floater.GrowIntoExistance());
	}
}
