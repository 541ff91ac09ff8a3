/*
 * Runs a tunnel race in which the Architect's ball circles the inside wall of a tunnel while
 * Runners race along a spline, and objects cross between the two views. Scene setup and round
 * start tune speeds, cameras, the collider and the pickup spawner, depending on whether the local
 * player is a Runner, the Architect or the host. On each Architect update the ball's parent is
 * rotated by a turn angle, bullet pickups spawn on the tunnel wall on a timer that shortens as the
 * round goes on, and track types may cycle. Runner bullets leave the spline, follow the
 * Architect's path under a moving parent and turn into floaters once past the ball. Architect
 * bullets ride the spline toward the front runner and drop an obstacle there. `me` gives static
 * access to the instance set in Awake.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Settings for the pickups the Architect's PickupSpawner hands to Runners. Awake, OnSetupScene and
/// OnRoundStart copy them onto that spawner and onto the shared gameplay variables.
/// </summary>
[System.Serializable]
public class RunnerPickupVars
{
	public GameObject pickupPrefab;
	public float runnerPickupSpawnTime = 1f;
	public float runnerPickupMinDistance = 270f;
	public float runnerPickupMaxDistance = 470f;
	public float runnerSpeedupIncreaseOnCollect = 40.0f;
}

/// <summary>
/// Prefabs for the Architect side. `hexagon` becomes the big floater made by a Runner bullet, and
/// `bulletPickup` is spawned on the tunnel wall heading toward the Architect.
/// </summary>
[System.Serializable]
public class ArchiPickupVars
{
	public GameObject hexagon;
	public GameObject bulletPickup;
	public float pickupShrinkDelay = 1.5f;
	public float pickupShrinkDuration = 1.0f;
}

[System.Serializable]
public class TunnelRules
{
	/// <summary>
	/// Throttle for Runner bullets leaving the spline. With 0.1, a bullet arriving 0.05 s after the
	/// last accepted one is destroyed instead of becoming a floater.
	/// </summary>
	public float minTimeBetwixtFloaters = 0.1f;
}

public class TunnelJam : Mode
{
	public static TunnelJam me;

	[Header("Rule Modifiers")]
	public float runnerSpeed = 125f;
	public float archiSpeed = 50f;
	public float archiScale = 15f;
	/// <summary>
	/// The ball sits this far below its parent and the parent this far above its own origin.
	/// Rotating the parent therefore sweeps the ball around a circle of this radius, and floaters
	/// are placed on the same circle.
	/// </summary>
	public float archiTunnelRadius = 35f;
	public Vector3 archiColliderCenter = new Vector3(0f, 1.8f, -6.37f);
	/// <summary>
	/// Clamps the accelerometer and AI turn input, and is also copied to PlayerController at round
	/// start.
	/// </summary>
	public float archiRotationMax = 1f;
	public float archiTwistDamping = 0.0005f;
	public float archiRotationAccelerometerMultiplier = 2.75f;
	public float archiRotationSpeedMultiplier = 0.005f;
	public float minTimeBetwixtArchiPickups = 1f;
	public float maxTimeBetwixtArchiPickups = 2f;
	/// <summary>
	/// Only used when manualTrackSwitching is false.
	/// </summary>
	public float timeBetwixtTrackTypes = 30f;
	public float floaterSpawnDistance = 50f;
	public float floaterHitSpeedLoss = 100f;
	public float archiCameraOffset = 50f;
	public int[] trackTypes = new int[] {0, 3};
	public static bool manualTrackSwitching = true;
	
	public float minMovePowerMultiplier = 0.5f;
	public float maxMovePowerMultiplier = 2f;
	public float movePowerLerpTime = 10f;
	
	public float minFloaterFrequencyMultiplier = 0.2f;
	public static bool finiteRoundTime = true;
	public float finiteRampupTime = 10f;
	
	public GameObject archiBullet;
	public float archiBulletSpeed = 75f;
	public GameObject runnerBullet;
	public float runnerBulletSpeed = 200f;
	public float archiBulletSpawnObstacleInFrontOfRunnerDistance = 150;
	public float runnerBulletSpawnObstacleInFrontOfArchiDistance = 200f;
	public GameObject[] archiPickups;
	public GameObject[] floaters;

	public Material oncomingFloaterMat;
	public Material oncomingPickupMat;
	public Material oncomingGetawayMat;

	public GameObject floaterFreqGetawayPrefab;
	
	public RunnerPickupVars runnerPickupVars;
	public ArchiPickupVars archiPickupVars;
	public TunnelRules tunnelRules;
	
	private float lastAIDropSpawnTime = 0f;
	private float lastFloaterSpawnTime = 0f;
	
	private float lastPickupSpawnTime = 0f;
	/// <summary>
	/// Starts at 0 with lastPickupSpawnTime at 0, so the first Architect update with controls
	/// spawns a pickup at once.
	/// </summary>
	private float timeBetwixtArchiPickups = 0f;
	
	private float lastTrackSwitchTime = 0f;
	private float lastRunnerToArchiBulletPopTime = 0f;
	
	private int trackTypesIdx = 0;
	
	private Transform envContainer;
	private ArchitectBall archiBall;
	
	public float MovePowerTimeMultiplier
	{
		// Mathf.Lerp clamps t to 0..1, so power rises linearly from 0.5 to 2 over the first
		// movePowerLerpTime seconds and then holds. For example, 5 s into the round t is 0.5 and
		// the result is 1.25.
		get { return Mathf.Lerp(minMovePowerMultiplier, maxMovePowerMultiplier, (Time.time - GameController.roundStartTime) / movePowerLerpTime); }
	}

	public float FloaterFrequencyMultiplier
	{
		// Falls from 1 to the minimum over finiteRampupTime and then holds. For example, 5 s into
		// a 10 s ramp it gives 0.6, which shortens the interval between pickup spawns.
		get { return Mathf.Lerp(1f, minFloaterFrequencyMultiplier, (Time.time - GameController.roundStartTime) / finiteRampupTime); }
	}

	public static bool ReachedMaxFloaters
	{
		get
		{
			// Becomes true once the ramp-up has fully elapsed and the lerp has clamped at the
			// minimum. Approximately is used because these are floats.
			return Mathf.Approximately(me.FloaterFrequencyMultiplier, me.minFloaterFrequencyMultiplier);
		}
	}

	/// <summary>
	/// Degrees to rotate the ball's parent for one update. Desktop input is not clamped here, while
	/// tilt and AI input are. For example, AI input clamped to 1 with speed 50 and multiplier 0.005
	/// gives 0.25 degrees.
	/// </summary>
	public float ArchiTurnAngle
	{
		get
		{
			float turnAngle = 0f;
			// Human Architect: mouse movement or accelerometer
			if (!GameController.TheArchitect.isAI)
			{
				if (!GameController.OnMobile)
				{
					turnAngle = -PlayerController.dampedMouseOffset.x * MovePowerTimeMultiplier;
				}
				else
				{
					turnAngle = MovePowerTimeMultiplier * archiRotationAccelerometerMultiplier * Mathf.Clamp(-Input.acceleration.x, -archiRotationMax, archiRotationMax);
				}
			}
			// AI Architect: use its control's value
			else
			{
				turnAngle = Mathf.Clamp(-archiBall.control.rotationSpeed.z, -archiRotationMax, archiRotationMax);
			}
			return turnAngle * archiBall.speed * archiRotationSpeedMultiplier;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		me = this;
		// Parent for the ordinary floaters spawned from Runner bullets.
		envContainer = new GameObject("Environment Container").transform;

		GameController.me.gameplayVars.runnerSpeedupIncreaseOnCollect = runnerPickupVars.runnerSpeedupIncreaseOnCollect;
	}
	
	protected override void OnSetupScene()
	{
		base.OnSetupScene();
		if (GameController.gameMode == GAME_MODE.TUNNEL_JAM) // the race's ramp-up ends with a getaway
			Mode.AddMode(((GameObject) Instantiate(floaterFreqGetawayPrefab)).GetComponent<Mode>());
		
		// Cached from TheArchitect here. OnRoundStart re-reads it from MyPlayer when the local
		// player is the Architect.
		archiBall = GameController.TheArchitect.archiBall;
		
		// Set proper settings for us
		if (GameController.MyPlayer.IsRunner)
		{
			// The chained assignment sets both the current horizontal speed and the speed cap.
			GameController.MyPlayer.mySC.horizSpeed = GameController.MyPlayer.character.maxNormalSpeed = runnerSpeed;
		}
		else if (GameController.MyPlayer.IsArchitect)
		{
			archiBall.speed = archiBall.targetSpeed = archiSpeed;
			// Rotation is driven by OnArchitectUpdate turning the ball's parent, so the controls
			// must not rotate it too.
			GameController.MyPlayer.controls.updateRotation = false;
			GameController.me.reverseCamera.enabled = true;
		}
		// If we're the host, set up the AIs
		if (GameController.MyPlayer.isHost)
		{
			foreach (Player aiRunner in GameController.AIRunners.Values)
			{
				aiRunner.mySC.horizSpeed = aiRunner.character.maxNormalSpeed = runnerSpeed;
			}
			// And set up the AI Archi if the host is Runner
			if (GameController.TheArchitect.isAI)
			{
				archiBall.speed = archiBall.targetSpeed = archiSpeed;
			}
		}

		// Set up controls
		if (GameController.HasArchitectControls)
		{
			// The explicit cast throws if the Architect collider is not a SphereCollider.
			SphereCollider archiCol = (SphereCollider) archiBall.parts.archiCollider.collider;
			archiCol.center = archiColliderCenter;
			ArchitectGameplay.usingMana = false;
			PickupSpawner.ignoreGracePeriod = true;
			PickupSpawner archiSpawner = ArchitectGameplay.me.GetComponent<PickupSpawner>();
			// Clearing before adding leaves the runner pickup as the spawner's only prefab.
			archiSpawner.pickupPrefabs.Clear();
			archiSpawner.pickupPrefabs.Add(runnerPickupVars.pickupPrefab);
		}

		// Only the host performs the below setup, as it applies to both players
		if (MultiplayerController.SinglePlayer || MultiplayerController.MyPlayer.IsArchitect && MultiplayerController.MyPlayer.isHost)
		{
			// Note: For the tunnel & its visuals to be relative to the runner, this is placed under the archi's transform, thus it appears right underneath
			// their "feet" when in the center of the tunnel. To the Runner, oncoming floaters will appear to come out of those floaters behind the Archi.
			// For the Archi, they'll appear like the road below the Runner, but with the tunnel wall transitions being a bit more visible.
			Paver.useLookRotation = true;
			GameController.TheArchitect.dummy.transform.localScale = Vector3.one * archiScale;
			archiBall.floaterPopulatorParent.gameObject.SetActive(false);
			// With a radius of 35, the ball's local y is -35 and its parent's local y is +35. The
			// parent ends up on the tunnel axis and the ball rests on the wall.
			archiBall.transform.localPosition = Vector3.up * -archiTunnelRadius;
			archiBall.transform.parent.localPosition = Vector3.up * archiTunnelRadius;
		}
	}

	protected override void OnRoundStart()
	{
		base.OnRoundStart();
		
		if (GameController.MyPlayer.IsArchitect)
		{
			archiBall = GameController.MyPlayer.archiBall;
			GameController.me.rearviewGO.SetActive(false);
			// Raises the reverse camera by archiCameraOffset on each round start.
			GameController.me.reverseCamera.transform.position += Vector3.up * archiCameraOffset;
			PlayerController.archiRotationMax = archiRotationMax;
			PlayerController.twistDamping = archiTwistDamping;
		}

		if (GameController.HasArchitectControls)
		{
			PickupSpawner archiSpawner = ArchitectGameplay.me.GetComponent<PickupSpawner>();
			// The spawner timings are applied at round start, after OnSetupScene has replaced its
			// prefab list.
			archiSpawner.minTimeBetwixtSpawns = runnerPickupVars.runnerPickupSpawnTime;
			archiSpawner.minPickupDistance = runnerPickupVars.runnerPickupMinDistance;
			archiSpawner.maxPickupDistance = runnerPickupVars.runnerPickupMaxDistance;
			// Overrides the archiSpeed set in OnSetupScene for whoever holds Architect controls.
			archiBall.speed = 250f;
		}
	}
	
	protected override void OnArchitectUpdate(object sender)
	{
		base.OnArchitectUpdate(sender);
		
		// Host makes x rotations happen manually
		if (GameController.MyPlayer.IsArchitect)
		{
			// Because the ball is offset from its parent by the tunnel radius, a rotation about
			// the forward axis moves it around the wall.
			archiBall.transform.parent.Rotate(Vector3.forward, ArchiTurnAngle);
		}
		
		if (GameController.HasArchitectControls && !GameController.CurrentRound.RoundOver)
		{
			if (Time.time - lastPickupSpawnTime > timeBetwixtArchiPickups)
			{
				lastPickupSpawnTime = Time.time;
				// The interval shrinks with the ramp-up. At round start it is 1 to 2 s, and after
				// a full ramp with multiplier 0.2 it is 0.2 to 0.4 s.
				timeBetwixtArchiPickups = Random.Range(minTimeBetwixtArchiPickups * FloaterFrequencyMultiplier, maxTimeBetwixtArchiPickups * FloaterFrequencyMultiplier);
				
				// Make pickup falling towards Archi
				Transform pickup = ((GameObject) Object.Instantiate(archiPickupVars.bulletPickup, GetTunnelFloaterPosition(floaterSpawnDistance), Quaternion.identity)).transform;
				Vector3 archiPos = archiBall.transform.parent.position;
				// Aims the pickup at the tunnel axis at world z equal to floaterSpawnDistance.
				pickup.LookAt(new Vector3(archiPos.x, archiPos.y, floaterSpawnDistance), Vector3.up);
				
				// Spawn the mirrored variant for the Archi
				if (GameController.MyPlayer.IsArchitect)
				{
					// The Architect sees a mirrored copy drawn with the pickup material.
					TunnelMirrorFloater.Create(pickup, oncomingPickupMat);
				}
				else
				{
					// Hide it locally, as having it look the same as other part of tunnel is confusing
					if (pickup.renderer)
					{
						// Only the root and its direct children are hidden; deeper descendants
						// keep rendering.
						pickup.renderer.enabled = false;
					}
					if (pickup.childCount > 0)
					{
						foreach (Transform trans in pickup)
						{
							if (trans.renderer)
							{
								trans.renderer.enabled = false;
							}
						}
					}
				}
			}
		}
			
		// Track switching
		if (!manualTrackSwitching && Time.time - lastTrackSwitchTime > timeBetwixtTrackTypes)
		{
			lastTrackSwitchTime = Time.time;
			trackTypesIdx++;
			// Wraps the index back to 0 after the last entry, so with two track types it
			// alternates 0, 1, 0.
			if (trackTypesIdx > trackTypes.Length - 1)
			{
				trackTypesIdx = 0;
			}
			GameController.MainPaver.SwitchTrackType(trackTypesIdx);
		}
	}

	protected override void OnArchitectTriggerEnter(object sender, GameobjectTriggerEventArgs args)
	{
		base.OnArchitectTriggerEnter(sender, args);
		
		GameObject colObj = args.gameObject;

		if (colObj.layer == LayerNames.FLOATER_LAYER_NUM)
		{
			if (MultiplayerController.MyPlayer.IsArchitect)
			{
				FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.BAD);
			}
			// The clamp's upper bound is the current speed, so a hit never raises it. For example,
			// 250 drops to 150, and 50 drops to 0.
			GameController.TheArchitect.archiBall.speed = Mathf.Clamp(GameController.TheArchitect.archiBall.speed - floaterHitSpeedLoss, 0f, GameController.TheArchitect.archiBall.speed);
			if (colObj.transform.parent)
			{
				Transform floaterParent = colObj.transform.parent;
				NetworkFloaterController netFloater = floaterParent.GetComponent<NetworkFloaterController>();
				// Destroy the particular chunk from the floater, so others are aware of the same state
				if (netFloater)
				{
					// DestroyChild takes an index, so the hit chunk's position among its siblings
					// is found by linear search.
					for (int i = 0; i < floaterParent.childCount; i++)
					{
						if (floaterParent.GetChild(i) == colObj.transform)
						{
							netFloater.DestroyChild(i);
							break;
						}
					}
				}
			}
			// Destroy the network object
			Network.Destroy(colObj);
		}
		else if (colObj.layer == (int) LayerNames.PICKUP_LAYER_NUM)
		{
			// Destroy/disable the runner-bound pickup and "spawn" an Archi-bound one
			Transform archiBulletTrans = ((GameObject) Network.Instantiate(archiBullet, archiBall.transform.position, archiBall.transform.rotation, 0)).transform;
			
			// On AI, or if a person and this is the host, then attach & follow as usual
			StartCoroutine(ArchiBulletSpawnObstacleWhenNearRunner(GameController.AttachObjectToSpline(archiBulletTrans, archiBulletSpeed, GameController.MainPaver.coreSpline.end.previous ?? GameController.MainPaver.coreSpline.end, "SLoopController")));

			// The runner-bound pickup is removed only locally with Destroy, whereas hit floaters
			// go through Network.Destroy. The Architect bullet spawned above starts at the node
			// before the spline's end, or at the end when there is no previous node.
			Destroy(colObj);
		}
	}

	protected override void OnRunnerTriggerEnter(object sender, GameobjectTriggerEventArgs args)
	{
		if (args.gameObject.tag == LayerNames.PICKUP_TAG)
		{
			Pickup pickup = args.gameObject.GetComponent<Pickup>();
			// Only uncollected pickups named "Bullet" fire a bullet.
			if (pickup && !pickup.collected && pickup.pickupNameStr == "Bullet")
			{
				TBChar player = (TBChar) sender;
				player.nBulletsCollected++;
				// Spawned at the origin; AttachObjectToSpline places it on the runner's ground
				// node.
				Transform runnerBullet = ((GameObject) Network.Instantiate(this.runnerBullet, Vector3.zero, Quaternion.identity, 0)).transform;
				RunnerBulletSplineController rBullet = (RunnerBulletSplineController) GameController.AttachObjectToSpline(runnerBullet, runnerBulletSpeed, player.ball.sc.groundNode, "RunnerBulletSplineController");
				// Checked after the increment, so the bullet that brings the count to zero spawns
				// the big floater.
				rBullet.shouldSpawnBigFloater = player.BulletsTillBigBullet == 0;
				rBullet.shooter = player;
				
				// Set the bullet's graphics gameobject (the child) to match the player
				if (!runnerBullet.GetChild(0))
				{
					Debug.LogError("Bullet has no child. The expected prefab setup is: a blank gameobject, which will be attached to the spline, and a child with the graphics, which will be offset from the spline.", runnerBullet);
					return;
				}
				// Places the graphics child at the player's position, raised along the player's up
				// axis by the child's own local height, so it matches the runner's orientation in
				// the tunnel.
				runnerBullet.GetChild(0).position = player.transform.position + player.transform.up * runnerBullet.GetChild(0).localPosition.y;
			}
		}
	}

	protected override void SpawnArchiGetawayOverride(object sender)
	{
		base.SpawnArchiGetawayOverride(sender);
		
		Transform paver = GameController.MainPaver.transform;
		// Places the getaway 1000 units ahead on the tunnel wall, tilted -90 degrees about x
		// relative to the paver.
		GameObject floater = (GameObject) Network.Instantiate(StaticShit.getawayGalaxyPrefab, GetTunnelFloaterPosition(1000f), paver.rotation * Quaternion.Euler(Vector3.left * 90f), 0);
		TunnelMirrorFloater.Create(floater.transform, oncomingGetawayMat);
	}

	public void OnRunnerBulletLeftSpline(Transform bullet)
	{
		// Keeps only the world-forward part of the velocity, read before the rigidbody is
		// destroyed.
		Vector3 projectedVelocity = Vector3.Project(bullet.rigidbody.velocity, Vector3.forward);
		
		// Destroy is deferred to the end of the frame, so the later GetComponent calls on this
		// controller still find it.
		Destroy(bullet.GetComponent<RunnerBulletSplineController>());
		Destroy(bullet.rigidbody);
		
		// Destroy if it's above throttle speed (ie. the bullets are spewed out too fast)
		if (Time.time - lastRunnerToArchiBulletPopTime < tunnelRules.minTimeBetwixtFloaters)
		{
			Network.Destroy(bullet.gameObject);
			Debug.LogWarning("Too many bullets!");
			return;
		}
		// Or otherwise pass it to the Archi-pop state
		lastRunnerToArchiBulletPopTime = Time.time;
		// An online Runner without Architect controls sends the bullet to the Architect's player.
		// Single player and the player holding Architect controls handle it locally.
		if (!MultiplayerController.SinglePlayer && !GameController.HasArchitectControls)
		{
			// Only the Runner performs the below and sends an RPC - only via online play and not the host though
			if (!bullet.networkView)
			{
				bullet.gameObject.AddComponent<NetworkView>();
				Debug.LogWarning("Runner->Archi bullet should have a network view on its prefab.", bullet);
			}
			networkView.RPC("RPC_PassBulletReferenceToArchiPlayer", GameController.TheArchitect.networkPlayer, bullet.networkView.viewID, bullet.GetComponent<RunnerBulletSplineController>().shouldSpawnBigFloater, projectedVelocity);
		}
		else
		{
			RunnerBulletFollowArchiTrajectory(bullet, bullet.GetComponent<RunnerBulletSplineController>().shouldSpawnBigFloater, projectedVelocity);
		}
	}

	[RPC]
	// Only called on the host player
	void RPC_PassBulletReferenceToArchiPlayer(NetworkViewID viewId, bool shouldSpawnBigFloater, Vector3 projectedVelocity)
	{
		if (GameController.gameMode != GAME_MODE.TUNNEL_JAM)
		{
			Debug.LogError("Got the TakeOver command, but not in TunnelJam?! Abort!");
			return;
		}
		// Drives the bullet forward at twice the local ball speed; for example, speed 250 gives a
		// velocity of 500 along z.
		RunnerBulletFollowArchiTrajectory(NetworkView.Find(viewId).transform, shouldSpawnBigFloater, Vector3.forward * archiBall.speed * 2f);
	}
	
	/// <summary>
	/// Starts the floater coroutine, then moves the bullet under a new parent at the ball's pivot.
	/// The parent gets a constant velocity, and a turn angle scaled by the ratio of bullet speed to
	/// the ball's delta magnitude, so it follows the Architect's curve.
	/// </summary>
	void RunnerBulletFollowArchiTrajectory(Transform bullet, bool shouldSpawnBigFloater, Vector3 projectedVelocity)
	{
		if (!GameController.HasArchitectControls)
		{
			Debug.LogError("RunnerBulletFollowArchiTrajectory should only be coming from the archi-having player; abort!");
			return;
		}
		
		StartCoroutine(RunnerBulletSpawnFloaterWhenPastArchi(bullet, shouldSpawnBigFloater));
		
		Transform bulletParent = new GameObject("Bullet parent").transform;
		bulletParent.position = archiBall.transform.parent.position;
		bullet.parent = bulletParent;
		bulletParent.gameObject.AddComponent<ConstantVelocity>().constantVelocity = projectedVelocity;
		bulletParent.gameObject.AddComponent<ConstantRotateAround>().angle = ArchiTurnAngle * (projectedVelocity.magnitude / archiBall.delta.magnitude);
	}
	
	IEnumerator RunnerBulletSpawnFloaterWhenPastArchi(Transform bullet, bool shouldSpawnBigFloater)
	{
		// Waits frame by frame until the bullet is at least
		// runnerBulletSpawnObstacleInFrontOfArchiDistance ahead of the ball in z, for example 200
		// units.
		while (bullet.position.z - archiBall.transform.position.z < runnerBulletSpawnObstacleInFrontOfArchiDistance)
		{
			yield return null;
		}
		// As a quick hack for multiplayer (as the Archi only receives positional updates and not follow spline),
		// if we're going over the network & not physics-based following, then just make it appear in front of the
		// player once it's ready to aggro instead.
		if (MultiplayerController.Multiplayer)
		{
			// Over the network the bullet is snapped straight to the spawn distance in front of
			// the ball.
			bullet.position = archiBall.transform.position + Vector3.forward * runnerBulletSpawnObstacleInFrontOfArchiDistance;
		}
		if (shouldSpawnBigFloater)
		{
			Vector3 archiParentPos = archiBall.transform.parent.position;
			// The hexagon is centred on the tunnel axis at the bullet's depth.
			Transform hex = ((GameObject) Network.Instantiate(archiPickupVars.hexagon, new Vector3(archiParentPos.x, archiParentPos.y, bullet.position.z), Quaternion.identity, 0)).transform;
			int nChunksToRemove = Random.Range(2, 3);
			NetworkFloaterController netFloater = hex.GetComponent<NetworkFloaterController>();
			if (!netFloater)
			{
				Debug.LogError("No NetworkFloaterController on this floater, unable to destroy children!", hex);
			}
			else
			{
				for (int i = 0; i < nChunksToRemove; i++)
				{
					netFloater.DestroyChild(Random.Range(0, hex.childCount - 1));
				}
			}
			
			TunnelMirrorFloater.Create(hex, oncomingFloaterMat);
		}
		else
		{
			// Picks a random floater prefab; the int Range excludes its upper bound, so every
			// index is valid.
			Transform floater = ((GameObject) Network.Instantiate(floaters[Random.Range(0, floaters.Length)], bullet.position, Quaternion.identity, 0)).transform;
			floater.parent = envContainer;
			
			TunnelMirrorFloater.Create(floater, oncomingFloaterMat);
		}
		// The parent is fetched before the bullet is network-destroyed, and is then removed
		// locally because it was created locally.
		GameObject bulletParent = bullet.parent.gameObject;
		Network.Destroy(bullet.gameObject);
		Destroy(bulletParent);
	}
	
	IEnumerator ArchiBulletSpawnObstacleWhenNearRunner(SLoopController bullet)
	{
		if (!GameController.HasArchitectControls)
		{
			Debug.LogError("ArchiBulletSpawnObstacleWhenNearRunner should only be coming from the architect player / AI host, and apparently that is not you.");
			yield break;
		}
		// Makeshift guard in case the Runner left
		if (GameController.FrontRunner == null)
		{
			yield break;
		}
		int nIterations = 0;
		// Waits until the bullet is within the set distance ahead of the front runner and has a
		// valid track distance. For example, with the bullet at 340 and the runner at 200, the gap
		// of 140 is under 150 and the wait ends.
		while (SLoop.DistanceAlongTrack(bullet) - GameController.FrontRunner.AverageRunnerDist > archiBulletSpawnObstacleInFrontOfRunnerDistance || SLoop.DistanceAlongTrack(bullet, true) == -1)
		{
			// After 1000 frames it stops waiting and drops the obstacle wherever the bullet is.
			if (nIterations++ >= 1000)
			{
				Debug.LogError("A-R bullet bombing out after too many iterations. Bullet dist along track:" + SLoop.DistanceAlongTrack(bullet, true));
				break;
			}
			yield return null;
		}
		Transform bulletTrans = bullet.transform;
		RaycastHit hit;
		// Casts down from 20 units above the bullet against terrain only. The drop lands on the
		// hit point, or at the bullet itself when nothing is hit.
		if (Physics.Raycast(bulletTrans.position + bulletTrans.up * 20f, bulletTrans.up * -1f, out hit, Mathf.Infinity, LayerNames.TERRAIN_LAYER_MASK))
		{
			// Uses the first drop entry for the current track type and the Architect's selected
			// drop type.
			Network.Instantiate(GameController.AllTracksDropsData[GameController.MainPaver.trackType][ArchitectGameplay.me.dropTypeSelected][0].prefab, hit.point, bullet.groundNode.rotation, 0);
		}
		else
		{
			Network.Instantiate(GameController.AllTracksDropsData[GameController.MainPaver.trackType][ArchitectGameplay.me.dropTypeSelected][0].prefab, bulletTrans.position, bullet.groundNode.rotation, 0);
		}
		Network.Destroy(bullet.gameObject);
	}
	
	Vector3 GetTunnelFloaterPosition(float z)
	{
		// Converts a random angle in degrees to radians. The result is a point on the tunnel
		// circle around the ball's parent, offset by z along the tunnel. For example, 90 degrees
		// with radius 35 gives (0, 35, z) relative to the parent.
		float posAngle = Random.Range(0, 360f) * Mathf.PI / 180f;
		return archiBall.transform.parent.position + new Vector3(archiTunnelRadius * Mathf.Cos(posAngle), archiTunnelRadius * Mathf.Sin(posAngle), z);
	}
}
