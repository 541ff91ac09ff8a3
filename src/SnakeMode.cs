/*
 * Runs a timed round in which the Architect's ball flies through a cube of randomly placed
 * obstacles, collecting apples that each raise its target speed and powerups spawned on a timer.
 * Awake sets the static instance and containers and loads saved bests. OnSetupScene reconfigures
 * cameras, spawners and the paver, then builds the obstacle grid, first apple and first powerup,
 * and OnRoundStart hands speed to the ball. Update counts down the clock, OnArchitectUpdate
 * raycasts for crashes a shield can absorb, and EndRound scales the score by how the round ended
 * and saves the bests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrassMonkey.UnityWrapper;
using UnityEngine;

[Serializable]
public class KnotCurveVars {
    public float twist;
    public float fadeDelay = 1.2f;
    public float fadeOffset = 0.4f;
    public float innerRadius = 4.2f;
    public float radius = 4.4f;
    public int widthDivisions = 20;
    public int subdivisions = 9;
    public float vRepeat = 0.2f;
    public float roundness = 18f;
    public Vector2 animateUVSpeed = new Vector2(0.002f, 0.008f);
}

[Serializable] public class PlayerTubeVars {
    public int numBarrelsToTube = 1;
    public float playerForwardDist = 90f;
    public float nodeForwardDist = 30f;
    public float innerRadius = 6.4f;
    public float radius = 6.6f;
    public Vector2 animateUVSpeed = new Vector2(0.004f, 0.016f);
    public float deactivateTime = 2.5f;

    /// <summary>
    /// Counts only playerForwardDist, so 90 with defaults; nodeForwardDist does not add to it.
    /// </summary>
    public float TotalForwardDist => playerForwardDist;
}

/// <summary>
/// Holds one tube's curve, whether it is active, and the time of its last node hit.
/// </summary>
public class PlayerTubeData {
    public  CurveObject  curve;
    public  CurvePathing path;
    public  bool         active = true;
    private float        lastNodeHitTime = float.PositiveInfinity;

    public PlayerTubeData(CurveObject curve) {
        this.curve    = curve;
        // Starting at the current time makes a new tube count as just hit, replacing the infinity
        // default.
        lastNodeHitTime = Time.time;
    }

    public float LastNodeHitTime => lastNodeHitTime;

    /// <summary>
    /// Refreshes the hit time and reactivates the tube, undoing any earlier deactivation.
    /// </summary>
    public void OnHitNode() {
        lastNodeHitTime = Time.time;
        active = true;
    }
}

public partial class SnakeMode : Mode {
    /// <summary>
    /// Set in Awake; every static accessor below reads through it, so they need Awake to have run.
    /// </summary>
    public static SnakeMode me;
    private       float     HighScore;
    public static Transform curApple;
    public static Transform gameEndingObstacle;
    public        float     nBrake;
    public        int       nShields;

    public  float             gameLength         = 60f; // seconds
    public        float       twistDampingOverride = 0.01f;
    public        float       archiRotationMax     = 10f;
    public        float       distanceDamper       = 75f;
    public        float       speed                = 60f;
    public        float       playerAcceleration   = 0.01f;
    public        float       targetSpeed          = 0.15f;
    public        float       pickupSpeedMultiplier = 1.2f, pickupAcceleration = 0.005f;
    public        float       slowdownDenominator = 2f; // For dividing by when slowing down before barrel rolls: attenuates.
    private       float       distanceSinceLastChunk = 0;
    public        float       distToNextTrailChunk   = 1f;
    public        float       timeBetwixtPowerups    = 10f;
    public        float       brakePowerInc          = 1f;
    public        float       brakeDec               = 0.1f; // How much brake power goes down per braking step
    public        float       brakingPower           = 0.01f;
    private       float       timeRemaining, lastMovementTime = 0;
    public        GameObject  reticle;
    public        GameObject  tailPiecePrefab, applePrefab, appleArrowPrefab, appleGotEventPrefab;
    public        GameObject  blockDestroyedEventPrefab, tailDestroyedEventPrefab, powerupGotEventPrefab, shieldEventPrefab;
    public        GameObject[]        obstaclePrefabs;
    public        GameObject[]        powerupPrefabs;
    public        float               rollPower           = 2.5f;
    public        float               rollLerpTime        = 1f;
    public        float               jitter              = 0.2f;
    public        float               scoreTimeWeighting  = 0.5f;
    public        float               scorePickupsWeighting  = 1f;
    public        float               scoreMouseWeighting = 0.05f;
    private       float               score;
    private       float               scoreMultiplier     = 0;
    public        float               scoreSuccessMult    = 2f;
    public        float               scoreCrashedMult    = 0.75f;
    public        float               scoreTimeUpMult     = 1f;
    public        float               scoreGiveUpMult     = 0.85f;
    public        float               closeLoopTriggerRadius = 5f;
    public static float               CloseLoopTriggerRadius => me.closeLoopTriggerRadius; // How close you need to get for a close loop, in game units.
    public static float               PickupSpeedMultiplier  => me.pickupSpeedMultiplier;
    public static float               SlowdownDenominator    => me.slowdownDenominator;
    public static float               TimeRemaining          => me.timeRemaining;
    public static int                 PickupsGot             => me.pickupsGot;
    public        int                 nTailChunks            =  0;
    private       RaycastHit          hit;
    [NonSerialized]public Transform               eventObjectContainer;
    private       Vector2             mouse, prevMouse;
                  Vector3             initPosition;
                  Transform           worldCenter;
                  Transform           powerupContainer;
                  Transform           envContainer;
    private       ArchitectBall       archiBall;
    public static int                 NShields => me.nShields;
    private       float               fullSpeed, speedSizer, worldScalePos;
    public        int                 fieldDimension               = 4;
    public        int                 scale                        = 75;
    public        int                 highPickupsScore             = 0;
    public        int                 pickupsGot                   = 0;
                  float               timeToSpawnPowerup;
    private       bool                displayHelp                  = false;
    /// <summary>
    /// Side length of the obstacle grid: 4 * 75 = 300 with defaults.
    /// </summary>
    private       float               FieldScale => fieldDimension * scale;

    /// <summary>
    /// Each axis is uniform in 0 to worldScalePos, in world space with no initPosition offset; with
    /// defaults 300 + 75/2 truncated to 37 gives 0 to 337. worldScalePos stays 0 until OnSetupScene
    /// sets it.
    /// </summary>
    private Vector3 RandomGridPosition => new Vector3(worldScalePos * UnityEngine.Random.value, worldScalePos * UnityEngine.Random.value,
                                                          worldScalePos * UnityEngine.Random.value);
    [NonSerialized] public Conclusion     conclusion;
    public                 Vector3        startingRotation                 = new Vector3(320f, 45f, 0f);
    public                 Vector3        trackScale                       = new Vector3(0.2f, 0.2f, 0.2f);
    public                 float          archiTerrainColliderRadius       = 0.05f; // The terrain collider of the Architect dummy is this/30 in the original game, and as such can get lost during climbs.  As such, we're making ours bigger for this mode.
    private static         PositionIndicator ptr;

    protected override void Awake() {
        base.Awake();
        me = this;
        envContainer       = new GameObject("Environment Container").transform;
        worldCenter        = new GameObject("World Center").transform;
        // The offset is 150 + 37 = 187 per axis with defaults, near the middle of the 75 to 300
        // offsets CreateEnvironment uses; obstacle pieces are scaled by their distance to this
        // point.
        worldCenter.position = initPosition + Vector3.one * (FieldScale / 2 + scale / 2);
        powerupContainer   = new GameObject("Powerup Container").transform;
        eventObjectContainer = new GameObject("Event Object Container").transform;
        // Kept inactive during play so effect objects and shielded obstacles parented here stay
        // hidden; EndRound activates it to reveal them.
        eventObjectContainer.gameObject.SetActive(false);
        PlayerController.archiRotationMax = archiRotationMax;

        // Saved bests are loaded only if present, otherwise the field defaults stand.
        if (PlayerPrefs.HasKey(PlayerPrefsKeys.highScore)) {
            HighScore = PlayerPrefs.GetFloat(PlayerPrefsKeys.highScore);
        }

        if ( PlayerPrefs.HasKey(PlayerPrefsKeys.highPickupsScore) ) {
            highPickupsScore = PlayerPrefs.GetInt(PlayerPrefsKeys.highPickupsScore);
        }
    }

    void Update() {
        if ( GameController.RoundOn ) {
            // Remaining time is gameLength minus elapsed round time: with a start at 100 and
            // Time.time at 130, 60 - 30 = 30.
            timeRemaining = gameLength - Time.time + GameController.roundStartTime;
            if ( timeRemaining < 0 ) {
                timeRemaining = 0;
                EndRound(Conclusion.TimeUp);
            }

            // End Xray PowerUp
            if ( Powerup.powerupActive && Powerup.timeEnd - Time.time < 0 ) {
                XrayPowerup.EndPower();
            }
            // Spawn new powerups
            if ( timeToSpawnPowerup - Time.time < 0 && GameController.RoundOn ) {
                CreatePowerup();
            }
        } else {
            // After the round, Space resets the game via RPC.
            if ( GameController.RoundOver && Input.GetKeyUp(KeyCode.Space) ) {
                GameController.RPC_Reset(true);
            }
        }
    }

    void FixedUpdate() {
        if ( GameController.RoundOn ) {
            // Handle active braking

            if ( Input.GetKey("s") ) {
                if ( nBrake > 0 ) {
                    ApplyBrakes();
                } else {
                    if ( !archiBall.updateSpeed ) archiBall.updateSpeed = true;
                }
            } else if ( Input.GetKeyUp("s") ) {
                archiBall.updateSpeed = true;
            } else if ( !archiBall.updateSpeed ) {
                archiBall.updateSpeed = true;
                Debug.LogWarning("No S key in sight, but archiBall.updateSpeed was false, and now true.  May have... unforseen concequences.");
            }
        }
    }

    protected override void OnSetupScene() {
        // Only the Architect gets this setup; any other player logs an error and returns before
        // the environment, apple and powerup are created.
        if ( GameController.MyPlayer.IsArchitect ) {
            if ( GameController.me.reverseCamButton ) {
                GameController.me.reverseCamButton.ReverseCameras();
            } else Debug.LogWarning("Again, no reverseCamButton? Again, could be cam trouble.");
            
            GameController.me.frontCamera.depth = -1;
            GameController.me.reverseCamera.gameObject.SetActive(false);
            GameController.me.rearviewGO.SetActive(false);

            archiBall = GameController.MyPlayer.archiBall;

            // turn off original spawners
            archiBall.archiGameplay.pickupSpawner.enabled = false;
            archiBall.archiGameplay.coinSpawner.enabled   = false;
            archiBall.floaterPopulatorParent.gameObject.SetActive(false);

            // Speed starts at 0; OnRoundStart later sets the target speed.
            archiBall.speed = 0f;
            archiBall.transform.rotation = PlayerController.twist = Quaternion.Euler(new Vector3(320f, 45f, 0f));

            ((SphereCollider)GameController.TheArchitect.archiDummy.terrainCollider).radius = archiTerrainColliderRadius;

            // places and scales
            initPosition = archiBall.transform.position;
            GameController.MainPaver.trackScale = trackScale;
            GameController.MainPaver.maxLength = float.PositiveInfinity;
        } else {
            Debug.LogError("How is the player not the Architect?? ABORT.");
            return;
        }
        
        PlayerController.twistDamping = twistDampingOverride;
        // worldScalePos must be set before CreateApple and CreatePowerup, which place objects
        // through RandomGridPosition.
        worldScalePos = FieldScale + scale / 2;
        // Runs as a coroutine, so the grid fills over 64 frames with defaults while setup
        // continues.
        StartCoroutine(CreateEnvironment(archiBall.transform.position));
        // The indicator must exist before CreateApple, which assigns its target.
        var go = (GameObject)Instantiate(appleArrowPrefab);
        ptr = go.GetComponent<PositionIndicator>();
        CreateApple();
        CreatePowerup();

        GameController.MainPaver.startType = Paver.START.NONE;
        GameController.MainPaver.createDummy = false;

        Utility.ClearAllPools();
    }

    protected override void OnRoundStart() {
        // The configured speed becomes the ball's target speed and the mode's own field is then
        // zeroed.
        archiBall.targetSpeed = speed;
        speed = 0;
        if ( GameController.OnMobile ) {
            PlayerController.me.scheme = ControlScheme.TOUCHSTICK;
        }
        // The object initializer places a trigger at the ball's collider position at round start,
        // carrying the SnakeCloseLoopTrigger component.
        new GameObject() {name = "Close Loop Trigger",
            transform = { position = archiBall.parts.archiCollider.transform.position }
        }.gameObject.AddComponent<SnakeCloseLoopTrigger>();
    }

    protected override void OnArchitectTriggerEnter(object sender, GameobjectTriggerEventArgs args) {
        var pickup = args.gameObject;
        // Pickup-layer objects with a Powerup component count as powerups; any other is treated as
        // an apple.
        if ( pickup.layer == LayerNames.PICKUP_LAYER_NUM ) {
            Powerup pwrup = pickup.GetComponent<Powerup>();
            if ( pwrup != null ) {
                CollectPowerup(pickup);
            } else {
                CollectApple(pickup);
            }
        }
    }

    protected override void OnArchitectUpdate(object sender) {
        if ( GameController.MyPlayer.IsArchitect && archiBall ) {
            // Re-applies PlayerController.twist every update so the ball's rotation follows it.
            archiBall.transform.rotation = PlayerController.twist;
            
            // A 2.5-unit ray from the main camera finds floaters or terrain just ahead; with no
            // shields the round ends as crashed, otherwise one shield is spent on the object hit.
            if ( Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, 2.5f) ) {
                var layer = hit.collider.gameObject.layer;
                if ( layer == LayerNames.FLOATER_LAYER_NUM || layer == LayerNames.TERRAIN_LAYER_NUM ) {
                    if ( nShields == 0 ) {
                        gameEndingObstacle = hit.collider.transform;
                        EndRound(Conclusion.Crashed);
                    } else UseShieldOn(hit.transform);
                }
            }
        }
    }

    public IEnumerator CreateEnvironment(Vector3 center) {
        // Places fieldDimension cubed pieces, 64 with defaults, at offsets 75, 150, 225 and 300
        // from center per axis, each jittered by up to 0.2 of a cell (15 units) and given a random
        // prefab and rotation.
        for ( int x = 1; x <= fieldDimension; x++ ) {
            for ( int y = 1; y <= fieldDimension; y++ ) {
                for ( int z = 1; z <= fieldDimension; z++ ) {
                    // Needs at least one obstacle prefab.
                    var surroundingPiece = Instantiate(obstaclePrefabs[UnityEngine.Random.Range(0, obstaclePrefabs.Length)],
                                                       center + (new Vector3(x, y, z) + new Vector3(UnityEngine.Random.Range(-jitter, jitter), UnityEngine.Random.Range(-jitter, jitter), UnityEngine.Random.Range(-jitter, jitter))) * scale, UnityEngine.Random.rotation) as
                        GameObject;
                    // Scale shrinks with distance from worldCenter: a piece 150 units away is
                    // multiplied by 75 / 150 = 0.5.
                    surroundingPiece.transform.localScale *= (1f / Vector3.Distance(worldCenter.position, surroundingPiece.transform.position) * distanceDamper);
                    surroundingPiece.transform.parent      =  envContainer;
                    // Yielding spreads instantiation to one piece per frame.
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// The previous apple is not removed here; CollectApple destroys it before calling this.
    /// </summary>
    void CreateApple() {
        curApple = (Instantiate(applePrefab, RandomGridPosition, Quaternion.identity) as GameObject).transform;
        
        ptr.target = curApple.GetComponentInChildren<Renderer>();
        ptr.cam    = Camera.main;

        // If X-ray is already active, the new apple gets its X-ray parts enabled too.
        if ( Powerup.powerupActive ) {
            XrayParts part = curApple.GetComponent<XrayParts>();
            if ( part ) part.SetXrayPartsEnabled(true);
        }
    }

    void CollectApple(GameObject pickupCollected) {
        if ( GameController.MyPlayer.IsArchitect ) {
            pickupsGot++;

            // The effect goes into the hidden event container and shows only after the round ends.
            var appleEvent = (Instantiate(appleGotEventPrefab, pickupCollected.transform.position, Quaternion.identity) as GameObject).transform;
            appleEvent.parent = eventObjectContainer;

            Destroy(pickupCollected);
            CreateApple();
            // Reward: increase speed
            archiBall.targetSpeed *= pickupSpeedMultiplier;
            FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.GOOD);

            // Bests are tracked in memory here; EndRound writes them to PlayerPrefs.
            if ( score > HighScore ) {
                HighScore = score;
            }
            
            if ( pickupsGot > highPickupsScore ) {
                highPickupsScore = pickupsGot;
            }
        }
    }

    Transform CreatePowerup() {
        var pwrup = (Instantiate(powerupPrefabs[UnityEngine.Random.Range(0, powerupPrefabs.Length)], RandomGridPosition, Quaternion.identity) as GameObject).transform;
        pwrup.parent = powerupContainer;
        // Schedules the next spawn that Update checks for.
        timeToSpawnPowerup = Time.time + timeBetwixtPowerups;
        return pwrup;
    }

    void CollectPowerup(GameObject collected) {
        FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.POWERUP);
        // The powerup's own DoPower runs before Destroy is called on the object.
        collected.GetComponent<Powerup>().DoPower();
        var pwrupEvent = (Instantiate(powerupGotEventPrefab, collected.transform.position, Quaternion.identity) as GameObject).transform;
        pwrupEvent.parent = eventObjectContainer;
        Destroy(collected);
    }

    void UseShieldOn(Transform collided) {
        // Reparenting into the inactive event container hides the obstacle and takes it out of
        // raycasts until the round ends.
        collided.parent = eventObjectContainer;
        FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.SHIELD);
        nShields--;
    }

    void ApplyBrakes() {
        // Stops the ball's own speed updates while braking; FixedUpdate turns them back on once
        // braking stops.
        archiBall.updateSpeed =  false;
        // Brake power drops by brakeDec per fixed step and is clamped at 0: starting from 1 with
        // 0.1 per step, it lasts 10 steps.
        nBrake                -= brakeDec;
        if ( nBrake < 0 ) {
            nBrake = 0;
        }
        // Each step removes brakingPower, 0.01 by default, from the ball's current speed.
        archiBall.speed -= brakingPower;
        if ( speed < 0 ) {
            speed = 0;
        }
    }

    public void EndRound(Conclusion ending) {
        if ( GameController.RoundOn ) {
            GameController.CurrentRound.RoundOver = true; // So other players know to stop playing, and they do.
            archiBall.enabled         = false;
            conclusion                = ending;
            // The camera switches to orbiting the world center.
            var mouseOrbit = Camera.main.gameObject.AddComponent<MouseOrbit>();
            mouseOrbit.target = worldCenter;
            // Reveals the collected-pickup effects and shielded obstacles held back during play.
            eventObjectContainer.gameObject.SetActive(true);
            FlashPlane.me.gameObject.SetActive(false);

            // Score scales by ending: 100 becomes 200 on success, 75 on a crash, 100 on time-up
            // and 85 on giving up.
            switch ( conclusion ) {
                case Conclusion.Success:
                    score *= scoreSuccessMult;
                    break;
                case Conclusion.Crashed:
                    score *= scoreCrashedMult;
                    break;
                case Conclusion.TimeUp:
                    score *= scoreTimeUpMult;
                    break;
                case Conclusion.GiveUp:
                    score *= scoreGiveUpMult;
                    break;
            }
            if ( score > HighScore ) {
                HighScore = score;
            }

            PlayerPrefs.SetFloat(PlayerPrefsKeys.highScore, HighScore);
            PlayerPrefs.SetInt(PlayerPrefsKeys.highPickupsScore, highPickupsScore);
            PlayerPrefs.Save();
        }
    }
}
