/*
 * The architect's game rules, on the architect object. It passes what the architect's trigger
 * meets to the game modes (OnArchitectTriggerEnter), asks the modes once a second whether a
 * getaway is due (CheckGetawayHandler, where the architect is run) and starts one when a mode says
 * so (SpawnGetaway: HUD count from archiGetawayStartTime, the mode places it through
 * SpawnGetawayOverride). It also keeps the architect's drops: the one chosen per drop type from the
 * current track's drops (GameController.AllTracksDropsData), the mana of each type, which grows
 * over time up to maxMana and pays for each drop when usingMana (the HUD's drop buttons show them,
 * set up here with each track's drops), and the placing of a drop on the
 * track: looking back (CAMERA_DIRECTION.BACK) the drop is held under the pointer and let go on
 * release, looking ahead it goes down at once on the track under the architect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ArchitectGameplay : MonoBehaviour
{
	public delegate void ArchitectTriggerEnterHandler(object sender, GameobjectTriggerEventArgs args);
	public delegate void CheckGetawayEventHandler();
	public delegate void SpawnGetawayEventHandler(object sender);

	public static event ArchitectTriggerEnterHandler OnArchitectTriggerEnter;
	public static event CheckGetawayEventHandler CheckGetawayHandler;
	public static event SpawnGetawayEventHandler SpawnGetawayOverride;

	public static ArchitectGameplay me;

	public static bool usingMana = true;
	public static bool hasSpawnedGetaway;

	static CAMERA_DIRECTION _activeCameraDirection = CAMERA_DIRECTION.FRONT;
	public static CAMERA_DIRECTION activeCameraDirection
	{
		get { return _activeCameraDirection; }
		set { _activeCameraDirection = value; }
	}

	public Behaviour pickupSpawner;
	public Behaviour coinSpawner;

	public float checkGetawayInterval = 1f;
	public float getawayResetDelay = 2f;
	public float manaPerSecond = 0.5f;
	public float maxMana = 5f;

	public DROP_TYPE dropTypeSelected = DROP_TYPE.STICKER;
	public Dictionary<DROP_TYPE, Drop> dropSelectedPerType = new Dictionary<DROP_TYPE, Drop>();
	public Dictionary<DROP_TYPE, float> dropMana = new Dictionary<DROP_TYPE, float>();

	float lastGetawayCheckTime;
	Transform heldBlock;
	Drop heldDrop;

	void Awake()
	{
		me = this;
		// A new architect is a new round: no getaway yet, cameras looking ahead.
		hasSpawnedGetaway = false;
		usingMana = true; // drops cost mana unless the round's mode says otherwise
		activeCameraDirection = CAMERA_DIRECTION.FRONT;
		if (pickupSpawner == null)
			pickupSpawner = GetComponent<PickupSpawner>();
		ArchitectBall ball = GetComponent<ArchitectBall>();
		if (ball != null && ball.archiGameplay == null)
			ball.archiGameplay = this;
	}

	void Start()
	{
		UpdateDrops(GameController.MainPaver != null ? GameController.MainPaver.trackType : 0);
	}

	void OnTriggerEnter(Collider other)
	{
		if (OnArchitectTriggerEnter != null)
			OnArchitectTriggerEnter(this, new GameobjectTriggerEventArgs(other.gameObject));
	}

	void Update()
	{
		// Mana grows while the round is on; without mana every drop is always affordable.
		List<DROP_TYPE> types = new List<DROP_TYPE>(dropMana.Keys);
		foreach (DROP_TYPE type in types)
		{
			if (!usingMana)
				dropMana[type] = maxMana;
			else if (GameController.RoundOn)
				dropMana[type] = Mathf.Min(maxMana, dropMana[type] + manaPerSecond * Time.deltaTime);
		}

		if (GameController.RoundOn && GameController.GracePeriodOver && GameController.HasArchitectControls
			&& Time.time - lastGetawayCheckTime >= checkGetawayInterval)
		{
			lastGetawayCheckTime = Time.time;
			if (CheckGetawayHandler != null)
				CheckGetawayHandler();
		}
	}

	/// <summary>
	/// Starts the architect's getaway once: the HUD counts from now and the game mode places it.
	/// </summary>
	public static void SpawnGetaway()
	{
		if (hasSpawnedGetaway)
			return;
		hasSpawnedGetaway = true;
		GameController.archiGetawayStartTime = Time.time;
		if (SpawnGetawayOverride != null)
			SpawnGetawayOverride(me);
	}

	/// <summary>
	/// After getawayResetDelay there is no getaway any more, so a new one can be started.
	/// </summary>
	public IEnumerator DelayResetSpawnedGetaway()
	{
		yield return new WaitForSeconds(getawayResetDelay);
		hasSpawnedGetaway = false;
		GameController.archiGetawayStartTime = float.PositiveInfinity;
	}

	public void SelectDrop(Drop drop)
	{
		if (drop == null)
			return;
		dropSelectedPerType[drop.dropType] = drop;
		dropTypeSelected = drop.dropType;
	}

	/// <summary>
	/// Takes the given track's drops: each type's first drop is chosen; mana already gathered stays.
	/// </summary>
	public void UpdateDrops(int track)
	{
		if (GameController.AllTracksDropsData == null || !GameController.AllTracksDropsData.ContainsKey(track))
			return;
		foreach (KeyValuePair<DROP_TYPE, List<Drop>> pair in GameController.AllTracksDropsData[track])
		{
			if (pair.Value.Count > 0)
				dropSelectedPerType[pair.Key] = pair.Value[0];
			if (!dropMana.ContainsKey(pair.Key))
				dropMana[pair.Key] = usingMana ? 0f : maxMana;
		}
		if (HUDScreen.me != null && GameController.MainPaver != null)
			foreach (SelectDropButton button in HUDScreen.me.dropButtons)
				button.SetupButtonAndMenu(); // the HUD's drop buttons and menus show this track's drops
	}

	bool CanAfford(Drop drop)
	{
		if (drop == null || drop.prefab == null)
			return false;
		if (!usingMana)
			return true;
		return dropMana.ContainsKey(drop.dropType) && dropMana[drop.dropType] >= drop.cost;
	}

	void Spend(Drop drop)
	{
		if (usingMana)
			dropMana[drop.dropType] -= drop.cost;
	}

	/// <summary>
	/// Pressed: looking back, the selected drop is made and held until DropBlock; looking ahead it
	/// goes down on the track under the architect at once.
	/// </summary>
	public void CreateBlock()
	{
		if (heldBlock != null || !dropSelectedPerType.ContainsKey(dropTypeSelected))
			return;
		Drop drop = dropSelectedPerType[dropTypeSelected];
		if (!CanAfford(drop))
			return;

		if (activeCameraDirection == CAMERA_DIRECTION.BACK)
		{
			heldDrop = drop;
			heldBlock = drop.Create();
			if (heldBlock.collider)
				heldBlock.collider.enabled = false;
			heldBlock.position = transform.position;
		}
		else if (GameController.MainPaver != null && GameController.MainPaver.coreSpline != null && GameController.MainPaver.coreSpline.end != null)
		{
			SVertex laid = GameController.MainPaver.coreSpline.end.previous ?? GameController.MainPaver.coreSpline.end; // the track's last laid point, under the architect
			Transform placed = drop.Create();
			placed.position = laid.position;
			placed.rotation = laid.refRotation;
			Spend(drop);
		}
	}

	/// <summary>
	/// Moves the held drop onto the track under the given screen point of the rear camera.
	/// </summary>
	public void HoldBlock(Vector2 screenPosition)
	{
		if (heldBlock == null || GameController.me == null || GameController.me.reverseCamera == null)
			return;
		Ray ray = GameController.me.reverseCamera.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0f));
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, LayerNames.TERRAIN_LAYER_MASK))
		{
			heldBlock.position = hit.point;
			heldBlock.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
		}
	}

	/// <summary>
	/// Lets the held drop go where it is and pays for it.
	/// </summary>
	public void DropBlock()
	{
		if (heldBlock == null)
			return;
		if (heldBlock.collider)
			heldBlock.collider.enabled = true;
		Spend(heldDrop);
		heldBlock = null;
		heldDrop = null;
	}
}
