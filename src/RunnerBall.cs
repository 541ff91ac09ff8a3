/*
 * The runner's track-riding ball. Its SLoopController carries it along the track; the ball itself
 * only rolls round the tube: rotation is that roll in degrees, fed each physics step by its
 * controller's roll speed (not while AI driven or in bullet bill) and applied on top of the track's
 * reference rotation at its ground node. Each step ends by raising OnRunnerUpdate, so the game
 * modes can change the ball's physics after it.
 */
using UnityEngine;

public class RunnerBall : TBBall
{
	public delegate void RunnerUpdateHandler(object sender);
	public static event RunnerUpdateHandler OnRunnerUpdate;

	public SLoopController sc;
	public TBChar runner;
	public bool aiDriven;
	public bool landOnTrack = true;

	public float rotation;
	public float lastRot;
	public float rotationDamping = 0.5f;
	public float steeringPower = 5f;
	public Quaternion lastLocalRotation = Quaternion.identity;

	void Awake()
	{
		if (sc == null)
			sc = GetComponent<SLoopController>();
		if (runner == null)
			runner = GetComponent<TBChar>();
		lastLocalRotation = transform.localRotation;
	}

	// The runner rides the main paver's track from its begin, from now or when that paver starts.
	void Start()
	{
		Paver.OnPaverInit += RideTrack;
		RideTrack();
	}

	void OnDestroy()
	{
		Paver.OnPaverInit -= RideTrack;
	}

	void RideTrack()
	{
		Paver paver = GameController.MainPaver;
		if (sc != null && paver != null && paver.coreSpline != null)
		{
			sc.groundNode = paver.coreSpline.begin;
			sc.currentSpline = paver.coreSpline;
		}
	}

	void FixedUpdate()
	{
		bool inBulletBill = runner != null && runner.curState == TBChar.RUNNER_STATE.BULLET_BILL;

		if (control && !aiDriven && !inBulletBill && GameController.GracePeriodOver)
			rotation += control.rotationSpeed.z;

		if (sc != null && sc.groundNode != null)
		{
			Quaternion target = sc.groundNode.refRotation * Quaternion.Euler(0f, 0f, rotation);
			transform.rotation = Quaternion.Lerp(transform.rotation, target, rotationDamping);
		}

		if (OnRunnerUpdate != null)
			OnRunnerUpdate(this);
	}

	/// <summary>
	/// Bullet bill is over: the roll starts again from where the ball stands, so modes that work on
	/// the change of roll see no jump.
	/// </summary>
	public void StopBulletBillOnBall()
	{
		lastRot = rotation;
		lastLocalRotation = transform.localRotation;
	}
}
