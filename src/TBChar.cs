/*
 * Drives a runner character that rides along with a separate ball object. Its horizontal speed
 * lives on the ball's spline controller and is reached through RunnerSpeed. Each physics step
 * copies the ball's velocity, adds the runner's own vertical velocity for jumps and falls, and
 * then moves speed according to curState. Trigger and collision callbacks apply obstacles,
 * pickups, coins, bullets and drops, and shields absorb some hits. Public methods switch curState
 * for boosting and braking. When the player trails far behind, OnGUI offers a catch-up mode that
 * costs a life and holds a fixed speed until the gap closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CapsuleCollider))]
public class TBChar : MonoBehaviour
{
	/// <summary>
	/// Signature of the static event raised for every trigger the runner enters, before any jump
	/// check.
	/// </summary>
	public delegate void RunnerTriggerEnterHandler(object sender, GameobjectTriggerEventArgs args);
	
	/// <summary>
	/// FixedUpdate switches on this value. BULLET_BILL bypasses respawn, gravity and all other
	/// speed rules.
	/// </summary>
	public enum RUNNER_STATE
	{
		NORMAL,
		BOOST_BURST,
		BOOSTING,
		BRAKING,
		BULLET_BILL,
	}
	
    // Movement.
	public float gravityAcceleration = -80f;
	/// <summary>
	/// Vertical speed added along the ball's up axis each fixed step while falling. It is reset to
	/// 0 when the runner is neither falling nor jumping.
	/// </summary>
	public float yVelocity;
	public float groundDelay = 0.8f;
	/// <summary>
	/// If the runner gets farther than this from the ball, it is teleported back onto the ball.
	/// </summary>
	public float deadLevel = 40f;
	public float jumpVelocity = 40f;
	
	// Invincibility flash.
	public int flashCount = 4;
	/// <summary>
	/// Each catch-up run costs one life, and the catch-up offer is only drawn while this is above
	/// 0.
	/// </summary>
	public int livesCount = 3;
	public float flashWait = 0.5f;
	
	// Input.
	public float stickThresh = 0.5f;
	
	// Collision fields.
	public int rawOnGround;
	public bool onGround;
	bool jumping;
	
	float score;
	
	// Powerups, etc.
	public float brakePower = 2.5f;
	
	/// <summary>
	/// Each shield absorbs one bullet hit (a smaller speed loss) or one drop collision.
	/// </summary>
	public int shieldCount;
	
	public float speedupDecreaseOnBurst = 2.5f;
	public float speedupDecreaseOnSustain = 0.35f;
	public float speedupPower = 1.5f;
	
	public float turtleSlowPower = 50f;
	public float obstacleSpeedLoss = 20f;
	public float dropSpeedLoss = 115f;
	
	public bool falling;
	/// <summary>
	/// False after a respawn until terrain is touched again. While false, and dontStop is off, the
	/// state-based speed rules are suspended.
	/// </summary>
	public bool hitTrackYet;
	
	public MeshRenderer render;
	
	public RunnerBall ball;
	
	public Vector3 origCapsuleCenter;
	
	public float acceleration = 1f;
	public float deceleration = 0.5f;
	public float burstSpeed = 160f;
	public float burstAcceleration = 4f;
	public float boostMaxSpeed = 250f;
	
	/// <summary>
	/// Reads and writes the ball's controller, so ball must be assigned before Start or any physics
	/// step runs.
	/// </summary>
	float RunnerSpeed
	{
		get
		{
			return ball.sc.horizSpeed;
		}
		set
		{
			ball.sc.horizSpeed = value;
		}
	}
	/// <summary>
	/// Taken in Start from the initial ball speed. NORMAL state steers toward it, and boost effects
	/// scale from it.
	/// </summary>
	public float maxNormalSpeed;
	/// <summary>
	/// Boost reserve. A burst removes speedupDecreaseOnBurst at once, and BOOSTING removes
	/// speedupDecreaseOnSustain every fixed step, clamped at 0.
	/// </summary>
	public float speedupSaved;
	
	public RUNNER_STATE curState;
	
	public bool dontStop;
	
	public float bulletBillSpeed = 250f;
	public float bulletBillStopDistance = 500f;
	
	public float falloffMinSpeed = 15f;
	float speedWhenFellOff;
	
	public float maxBloomIntensity = 1f;
	public float maxMotionBlurIntensity = 3f;
	bool boostEffectsOn;

	[System.NonSerialized]
	public int nCoinsCollected;
	public int nBulletsCollected;
	bool showBulletBillOption;
	bool hiddenBBOption;
	public bool justUsedHotkey;
	Vector2 bbOptionSize = new Vector2(300, 170);
	int bbOptionSmallButton = 50;
	
	Rect catchinUpMsgRect;
	Rect nullRect = new Rect(0, 0, 1, 1);
	
	/// <summary>
	/// Infinity means no post-respawn slowdown is running.
	/// </summary>
	float startSlowTime = Mathf.Infinity;
	
	bool IsMyCharacter
	{ get { return GameController.MyPlayer.character == this; } }
	
	bool isHuman;
	
	/// <summary>
	/// N minus the coins counted toward the current shield, e.g. N=10 and 23 coins gives 10-3=7. It
	/// equals N exactly when the count is a multiple of N, which OnTriggerEnter uses to grant a
	/// shield.
	/// </summary>
	public int CoinsTillShield
	{
		get { return GameController.me.getShieldEveryNCoins - nCoinsCollected % GameController.me.getShieldEveryNCoins; }
	}
	
	/// <summary>
	/// Remainder of bullets over the per-big-bullet count, e.g. 7 bullets with a count of 5 gives
	/// 2.
	/// </summary>
	public int BulletsTillBigBullet
	{
		get { return (nBulletsCollected % GameController.me.bigRunnerBulletEveryNBullets); }
	}
	
	public static event RunnerTriggerEnterHandler OnRunnerTriggerEnter;
	
	void Start()
	{
		origCapsuleCenter = GetComponent<CapsuleCollider>().center;
        maxNormalSpeed = RunnerSpeed;
		
		catchinUpMsgRect = nullRect;
		
		// Cached once, and used to gate coin collection and the whole GUI.
		isHuman = GameController.MyPlayer.character == this;
	}
	
	void OnTriggerEnter(Collider info)
	{
		if(OnRunnerTriggerEnter != null)
			OnRunnerTriggerEnter(this, new GameobjectTriggerEventArgs(info.gameObject));
		
		// No trigger response while jumping.
		if(!jumping)
		switch(info.tag)
		{
		case LayerNames.OBSTACLE_TAG:
			StartCoroutine(Flash());
			RunnerSpeed -= obstacleSpeedLoss;
			FlashPlane.me.DoFlashPlane(true, PLAYER_TYPE.RUNNER);
			
			if(GameController.PlayerType == PLAYER_TYPE.RUNNER)
			{
				// Pitch is varied by up to 0.1 either way so repeated hits don't sound identical.
				AudioContainer.HitSound.pitch = 1f + Random.Range(-0.1f, 0.1f);
				AudioContainer.HitSound.Play();
			}
			break;
		case LayerNames.PICKUP_TAG:
			Pickup pScript = info.GetComponent<Pickup>();
			
			if(pScript != null)
			{
				if(!pScript.collected)
				{					
					// Bullet pickups skip the effect and the record, but are still marked
					// collected and regrown below.
					if(pScript.pickupNameStr != "Bullet")
					{
						pScript.OnPickupPickedUp(this);
						if(IsMyCharacter)
						{						
						GameController.CurrentPlayerRound.pickupRecords.Add(new PickupRecord(pScript));
						FlashPlane.me.DoFlashPlane(pScript.effectType == Pickup.EffectType.BAD, PLAYER_TYPE.RUNNER);
						}
					}
					
					// Marking it collected makes later entries ignore this pickup until something
					// clears the flag.
					pScript.collected = true;
					StartCoroutine(pScript.RegrowPickup());
				}
			}
			else
				Debug.LogError("Pickup doesn't have Pickup script!", info);
			break;
		case LayerNames.COIN_TAG:
			// Only the human's character collects and counts coins, but the coin object is
			// destroyed for any runner.
			if(isHuman)
			{
				Coin cScript = info.GetComponent<Coin>();
				if(cScript != null)
					cScript.Collect(MultiplayerController.MyPlayer);
				else
					Debug.LogWarning("No Coin on this coin!");
			
				nCoinsCollected++;
				// Fires once per N coins, e.g. at the 10th, 20th and so on when N is 10.
				if(CoinsTillShield == GameController.me.getShieldEveryNCoins)
					CollectShield();
			}
			Destroy(info.gameObject);
			break;
		case LayerNames.BULLET_TAG:
			// Bullets without a parent are ignored. A spline bullet never hits the runner that
			// fired it.
			if(info.transform.parent)
			{
				RunnerBulletSplineController rbsc = info.transform.parent.GetComponent<RunnerBulletSplineController>();
				if(rbsc)
				{
					if(rbsc.shooter != this)
						GetHitByBullet();
				}
				// Hit a non spline based bullet.
				else
				{
					if(!jumping)
						GetHitByBullet();
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Jump only takes effect if on ground. The clamp keeps speed between 0 and its current value,
	/// e.g. 30 minus a loss of 50 gives 0.
	/// </summary>
	void GetHitByBullet()
	{
		if(shieldCount <= 0)
		{
			Jump();
			RunnerSpeed = Mathf.Clamp(RunnerSpeed - GameController.me.gameplayVars.runnerBulletHitRunnerWithoutShieldSpeedLoss, 0, RunnerSpeed);
			
			if(IsMyCharacter)
				FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.BAD);
		}
		else
		{
			shieldCount--;
			Jump();
			RunnerSpeed = Mathf.Clamp(RunnerSpeed - GameController.me.gameplayVars.runnerBulletHitRunnerWithShieldSpeedLoss, 0, RunnerSpeed);
			
			if(IsMyCharacter)
				FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.SHIELD);
		}
	}
	
	/// <summary>
	/// Touching terrain ends a jump or fall and re-enables the state-based speed rules.
	/// </summary>
	void OnCollisionEnter(Collision info)
	{
		// This script handles collision with terrain.
		if(info.collider.gameObject.layer == LayerNames.TERRAIN_LAYER_NUM)
		{
			jumping = false;
			rawOnGround++;
			onGround = true;
			falling = false;
			hitTrackYet = true;
		}
		
		// Arch-e drop collisions.
		if(!jumping && (info.gameObject.layer == LayerMask.NameToLayer(LayerNames.ARCHI_DROP_LAYER)))
		{
			if(shieldCount <= 0)
			{
				info.collider.isTrigger = true;
				RunnerSpeed = Mathf.Clamp(RunnerSpeed - dropSpeedLoss, 0, RunnerSpeed);
				
				if(IsMyCharacter)
					FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.BAD);
			}
			else
			{				
				shieldCount--;
				
				if(IsMyCharacter)
					FlashPlane.me.DoFlashPlane(FlashPlane.FLASH_TYPE.SHIELD);

				Destroy(info.gameObject);
			}
		}
	}
	
	void OnCollisionExit(Collision info)
	{
		if(info.gameObject.layer == LayerNames.TERRAIN_LAYER_NUM)
		{
			rawOnGround--;
			if(rawOnGround <= 0)
				onGround = false;
		}
	}
	
	/// <summary>
	/// Score grows by 50 per rendered frame on the ground. AI-driven runners skip the keyboard, and
	/// Escape collapses a visible catch-up offer.
	/// </summary>
	void Update()
	{
		if(GameController.PlayerType == PLAYER_TYPE.RUNNER)
		{
            if (onGround)
            {
                score += 50;
            }
			
			if(ball.aiDriven)
			{
				return;
			}
			
			// Key controls.
			if(Input.GetKeyDown(KeyCode.Space))
				Jump();
			
			if(Input.GetKeyDown(KeyCode.Escape) && !hiddenBBOption && showBulletBillOption)
			{
				justUsedHotkey = true;
				hiddenBBOption = true;
			}
		}
	}
	
	void FixedUpdate()
	{
		if(curState != RUNNER_STATE.BULLET_BILL)
		{
			if(GameController.me && GameController.GracePeriodOver)
			{
				if(ball)
				{
					// Respawn: snap to the ball and zero vertical speed. Clearing hitTrackYet
					// suspends speed rules, and the speed and time are saved for a one-second
					// slowdown.
					if((transform.position - ball.transform.position).magnitude > deadLevel)
					{
						score = 0;
						
						// The Runner has fallen off the track and has to respawn.
						transform.position = ball.transform.position;
						yVelocity = 0;
						
						hitTrackYet = false;
						
						falling = false;
						
						speedWhenFellOff = RunnerSpeed;
						startSlowTime = Time.time;
					}
				
					// Align velocities.
					rigidbody.velocity = ball.sc.rigidbody.velocity;
					
					// Start falling once we've left the track.
					if(!hitTrackYet && ball.landOnTrack)
					{
						falling = true;
					}
				
					if(falling)
					{
						// Plain Euler gravity. With a 0.02 s step, -80 removes 1.6 per step, so a
						// 40 jump peaks after 25 steps.
						yVelocity += (gravityAcceleration * Time.fixedDeltaTime);
						rigidbody.velocity += ball.transform.up * yVelocity;	
					}
					else if(!jumping)
						yVelocity = 0f;
					
					if(hitTrackYet || dontStop)
					{
						// Handle different running states.
						switch(curState)
						{
						case RUNNER_STATE.NORMAL:
							// Speed moves toward maxNormalSpeed by acceleration from below or
							// deceleration from above, and the clamps stop it from overshooting.
							if(RunnerSpeed < maxNormalSpeed)
							    RunnerSpeed = Mathf.Clamp(RunnerSpeed + acceleration, 0, maxNormalSpeed);
							if(RunnerSpeed > maxNormalSpeed)
								RunnerSpeed = Mathf.Clamp(RunnerSpeed - deceleration, maxNormalSpeed, Mathf.Infinity);
							break;
						// Rises to burstSpeed. UseSpeed then switches to BOOSTING once that speed
						// is reached.
						case RUNNER_STATE.BOOST_BURST:
							if(RunnerSpeed < burstSpeed)
								RunnerSpeed = Mathf.Clamp(RunnerSpeed + burstAcceleration, 0, burstSpeed);
							break;
						case RUNNER_STATE.BOOSTING:
							// Speed grows toward boostMaxSpeed while the reserve drains. When the
							// reserve hits 0, UseSpeed drops back to NORMAL.
							RunnerSpeed = Mathf.Clamp(RunnerSpeed + speedupPower, 0, boostMaxSpeed);
							
							speedupSaved = Mathf.Clamp(speedupSaved - speedupDecreaseOnSustain, 0, speedupSaved);
							break;
						case RUNNER_STATE.BRAKING:
							RunnerSpeed = Mathf.Clamp(RunnerSpeed - brakePower, 0, Mathf.Infinity);
							break;
						}
					}
					else // We don't have track...
					{
						if(!dontStop)
						{
							// Linear slide from the speed at respawn to falloffMinSpeed over one
							// second, e.g. 100 at 0.5 s gives 57.5. After that the marker is
							// cleared and speed stays where it ended.
							if(startSlowTime != Mathf.Infinity && Time.time - startSlowTime < 1f)
								RunnerSpeed = Mathf.Lerp(speedWhenFellOff, falloffMinSpeed, (Time.time - startSlowTime)/1f);
							else if(startSlowTime != Mathf.Infinity)
								startSlowTime = Mathf.Infinity;
						}
					}
					
					if(MultiplayerController.MyPlayer != null)
					{
						// Once set, the offer is only cleared by StartBulletBill. An infinite
						// distance is excluded.
						if(MultiplayerController.MyPlayer.AverageRunnerDist > 1500f && MultiplayerController.MyPlayer.AverageRunnerDist != Mathf.Infinity)
						{
							showBulletBillOption = true;
						}
					}
				}
			}
		}
		else // We're in bullet bill mode...
		{
			// Catch-up mode holds a fixed speed until the average gap falls to
			// bulletBillStopDistance or below.
			if(MultiplayerController.MyPlayer.AverageRunnerDist > bulletBillStopDistance)
			{
				RunnerSpeed = bulletBillSpeed;
			}
			else
			{
				StopBulletBill();
			}
		}
		
		if(ball.aiDriven)
			return;
		
		if(RunnerSpeed - maxNormalSpeed > 0)
		{
			// Fraction of the way from normal to max boost speed, e.g. 100 and 250 at speed 175
			// gives 0.5: bloom 0.5, blur 1.5, and field of view halfway.
			float boostPerc = (RunnerSpeed - maxNormalSpeed)/(boostMaxSpeed - maxNormalSpeed);
			if(boostPerc > 0)
			{
				GameController.me.frontCamera.GetComponent<Bloom>().bloomIntensity = maxBloomIntensity * boostPerc;
				GameController.me.frontCamera.GetComponent<CameraMotionBlur>().velocityScale = maxMotionBlurIntensity * boostPerc;
				GameController.me.frontCamera.fieldOfView = Mathf.Lerp(GameController.origCamFov, GameController.me.boostCamFov, boostPerc);
				boostEffectsOn = true;
			}
		}
		else if(boostEffectsOn)
		{
			boostEffectsOn = false;
			GameController.me.frontCamera.GetComponent<Bloom>().bloomIntensity = 0f;
			GameController.me.frontCamera.GetComponent<CameraMotionBlur>().velocityScale = 0f;
			GameController.me.frontCamera.fieldOfView = GameController.origCamFov;
		}
	}
	
	public void CollectSpeed()
	{
		speedupSaved += GameController.me.gameplayVars.runnerSpeedupIncreaseOnCollect;
		if(IsMyCharacter)
			AudioContainer.SpeedupPickupSound.Play();
	}
	
	public void CollectShield()
	{
		shieldCount++;
		if(IsMyCharacter)
			AudioContainer.ShieldPickupSound.Play();
	}
	
	public void CollectLife()
	{
		livesCount++;
		if(IsMyCharacter)
			AudioContainer.LifeupPickupSound.Play();
	}
	
	/// <summary>
	/// Ignored for AI. A burst needs some reserve. With none, a "no juice" sound plays unless the
	/// round is over.
	/// </summary>
	public void BoostBurst()
	{
		if(ball.aiDriven)
			return;
		
		if(speedupSaved > 0)
		{
			curState = RUNNER_STATE.BOOST_BURST;
			AudioContainer.BoostBurst.Play();
			AudioContainer.BoostLoop.Play();
			
			speedupSaved = Mathf.Clamp(speedupSaved - speedupDecreaseOnBurst, 0, speedupSaved);
		}
		else if(!GameController.CurrentRound.RoundOver)
			AudioContainer.NoBoostJuice.Play();
	}
	
	/// <summary>
	/// Promotes a burst to sustained boosting only after burstSpeed is reached, and falls back to
	/// NORMAL when the reserve is empty.
	/// </summary>
	public void UseSpeed()
	{
			if(speedupSaved > 0)
			{
				if(curState == RUNNER_STATE.BOOST_BURST && RunnerSpeed >= burstSpeed)
				{
					curState = RUNNER_STATE.BOOSTING;
				}
			}
			else
			{
				curState = RUNNER_STATE.NORMAL;
			}
	}
	
	public void ReleaseSpeed()
	{
		AudioContainer.BoostBurst.Stop();
		AudioContainer.BoostLoop.Stop();
		// The spent sound plays only when reserve is left over, the round is running, and the
		// runner isn't AI-driven.
		if(speedupSaved != 0 && !GameController.CurrentRound.RoundOver && !ball.aiDriven)
		{
			AudioContainer.BoostSpent.Play();
		}
		
		curState = RUNNER_STATE.NORMAL;
	}
	
	public void UseBrakes()
	{
		curState = RUNNER_STATE.BRAKING;
	}
	
	public void ReleaseBrakes()
	{
		curState = RUNNER_STATE.NORMAL;
	}
	
	public void SlowDown()
	{
        RunnerSpeed -= turtleSlowPower;
		if(IsMyCharacter)
			AudioContainer.SlowdownPickupSound.Play();
	}
	
	/// <summary>
	/// Costs a life and clears both offer flags, so the dialog closes at once.
	/// </summary>
	public void StartBulletBill()
	{
		livesCount--;
		
		showBulletBillOption = hiddenBBOption = false;
		
		if(!ball.aiDriven)
			AudioContainer.BoostBurst.Play();
		
		curState = RUNNER_STATE.BULLET_BILL;
	}
	
	/// <summary>
	/// Restores normal speed and tells the ball that catch-up mode has ended.
	/// </summary>
	public void StopBulletBill()
	{
		curState = RUNNER_STATE.NORMAL;
		RunnerSpeed = maxNormalSpeed;
		
		ball.StopBulletBillOnBall();
		
		if(!GameController.CurrentRound.RoundOver && !ball.aiDriven)
		{
			AudioContainer.BoostBurst.Stop();
			AudioContainer.BoostSpent.Play();
		}
	}
	
	/// <summary>
	/// Toggles the renderer flashCount times, flashWait apart. With 4 toggles of 0.5 s it lasts 2 s
	/// and ends visible if it began visible.
	/// </summary>
	IEnumerator Flash()
	{
		int i = 0;
		while(i < flashCount)
		{
			render.enabled = !render.enabled;
			yield return new WaitForSeconds(flashWait);
			i++;
		}
	}
	
	/// <summary>
	/// Jumps only from the ground. Setting falling makes FixedUpdate apply gravity, and terrain
	/// contact clears jumping.
	/// </summary>
	public void Jump()
	{
		if(onGround)
		{
			AudioContainer.Jump.Play();
			
			yVelocity = jumpVelocity;
			falling = jumping = true;
			onGround = false;
		}
	}
	
	static private Dictionary<string, int> hk;
	
	public bool firstChance;
	public float chanceTime = .3f;
	public float chanceStart = Mathf.Infinity;
	
	/// <summary>
	/// Drawn only for the human's runner while the round runs.
	/// </summary>
	void OnGUI()
	{
		if(isHuman)
		{
			if(!GameController.CurrentRound.RoundOver)
			{
				if(GameController.MyPlayer != null && GameController.PlayerType == PLAYER_TYPE.RUNNER)
				{
					GUI.skin = HUDScreen.me.skin;
					
					if(showBulletBillOption)
					{
						if(livesCount > 0)
						{
							if(!hiddenBBOption)
							{
								// The dialog is centered on screen at bbOptionSize.
								GUILayout.BeginArea(new Rect(Screen.width/2 - bbOptionSize.x/2, Screen.height/2 - bbOptionSize.y/2, bbOptionSize.x, bbOptionSize.y));
								
								GUILayout.Box(HUDScreen.me.catchUpTextGUI, HUDScreen.me.noneStyle);	
								
								GUILayout.BeginHorizontal();
								
								// The Return key accepts the offer as well as the button does.
								if(GUILayout.Button(HUDScreen.me.check, HUDScreen.me.noneStyle) || Input.GetKeyDown(KeyCode.Return))
									StartBulletBill();
								
								GUILayout.FlexibleSpace();
								
								if(GUILayout.Button(HUDScreen.me.ex, HUDScreen.me.noneStyle))
									hiddenBBOption = true;
								
								GUILayout.EndHorizontal();
									
								GUILayout.EndArea();
							}
							// Else we draw the down arrow.
							else
							{
								// A small button at the top of the screen, right-aligned with the
								// dialog, reopens it.
								if(GUI.Button(new Rect(Screen.width/2 + bbOptionSize.x/2 - bbOptionSmallButton, 0, bbOptionSmallButton, bbOptionSmallButton), "\\/"))
								{
									hiddenBBOption = false;
								}
							}
						}
						else
						{
							GUILayout.Space(150);
							GUILayout.Label("No more help for you!");
						}
					}
					
					if(curState == RUNNER_STATE.BULLET_BILL)
					{
						
						// nullRect marks "not measured yet". The first passes use automatic layout
						// to measure the label, and later passes center it using that size,
						// widened by 60.
						if(catchinUpMsgRect == nullRect)
						{
							GUILayout.Label("Getting Back In There!\nDistance left: " + GUIController.DecimalChop(MultiplayerController.MyPlayer.AverageRunnerDist - bulletBillStopDistance));
							if(GUILayoutUtility.GetLastRect() != nullRect)
								catchinUpMsgRect = GUILayoutUtility.GetLastRect();
						}
						else
						{
							GUILayout.BeginArea(new Rect(Screen.width/2 - catchinUpMsgRect.width/2, Screen.height/2 - catchinUpMsgRect.height/2, catchinUpMsgRect.width + 60, catchinUpMsgRect.height));
							GUILayout.Label("Getting Back In There!\nDistance left: " + GUIController.DecimalChop(MultiplayerController.MyPlayer.AverageRunnerDist - bulletBillStopDistance));
							GUILayout.EndArea();
						}
					}
				}
			}
		}
	}
}
