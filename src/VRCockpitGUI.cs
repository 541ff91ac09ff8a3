/*
 * Drives the cockpit HUD every frame. It picks one of three panels from the local player's type
 * and the game mode and fills that panel's displays from game state. Start caches the player's
 * character, publishes this instance in the static me, and calls Setup to show the matching panel.
 * Update repeats the panel choice with null checks and refreshes the values. The static setters
 * and PointerTarget reach the instance through me, so they need Start to have run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class VRCockpitGUI : MonoBehaviour 
{
	// Runner GUI
	public GameObject runnerGUIGO;
	
	public NumeralDisplay boostLevelsAvailable;
	public FillMeter boostJuiceMeter;
	/// <summary>
	/// Amount of saved speedup that makes one whole boost level. It is both the divisor for the
	/// level count and the modulus for the meter.
	/// </summary>
	public float boostJuiceMeterMaxValue = 50;
	public Guage rSpedometer;
	public PositionBar rPositionBar;
	public IndicatorLight bulletBillAvailable;
	public NumeralDisplay coinsText;
	public NumeralDisplay shieldText;
	public NumeralDisplay livesText;
	
	public Transform pointer;
	[System.NonSerialized]
	public Transform pointerTarget;
	public static Transform PointerTarget { set { me.pointerTarget = value; } }
	
	// ArchiTunnel GUI
	public GameObject archiTunnelGUIGO;
	
	public Guage atSpedometer;
	public PositionBar atPositionBar;
	
	// Snake GUI
	public GameObject archiSnakeGUIGO;
	public NumeralDisplay asSpedometer;
	public NumeralDisplay timeDisplay;
	public NumeralDisplay gasGotten;
	public NumeralDisplay shieldsGotten;
	public TextMesh gasGottenText;
	public TextMesh gasGottenSJText;
	public GameObject genSliderBar;
	public SlideBar knotProgressionSlider;
	public Guage BarrelIndicator;
	public IndicatorLight xrayModeIndicator;
	public IndicatorLight slowModeIndicator;
	public IndicatorLight endGateOpenIndicator;
	public GameObject bangTemplate;
	/// <summary>
	/// One cube per knot of the current snake level. The list is rebuilt whenever its count stops
	/// matching the knot count.
	/// </summary>
	public List<GameObject> knotSliderList = new List<GameObject>();
	public Vector2 knotSliderSizeMultiplier = new Vector2(0.3f, 1.2f);
	private TBChar myCharacter;
	public static VRCockpitGUI me;
	private void Start() {
		myCharacter = GameController.MyPlayer.character;
		me = this;
		Setup();
	}
	void Update()
	{
		// The runner check comes first, so a runner gets the runner panel in any game mode.
		if(GameController.MyPlayer.type == PLAYER_TYPE.RUNNER)
		{
            if (runnerGUIGO)
            {
                runnerGUIGO.SetActive(true);
            }
            if (archiSnakeGUIGO)
            {
                archiSnakeGUIGO.SetActive(false);
            }
            if (archiTunnelGUIGO)
            {
                archiTunnelGUIGO.SetActive(false);
            }
			// Set the Runner GUIs, and leave the others inactive
			if(coinsText)
				coinsText.DisplayNumber = myCharacter.nCoinsCollected;
			if(shieldText)
				shieldText.DisplayNumber = myCharacter.shieldCount;
			if(rSpedometer)
				rSpedometer.currentValue = (int)GameController.MyPlayer.mySC.horizSpeed;
			if(boostLevelsAvailable)
				boostLevelsAvailable.DisplayNumber = (int)(myCharacter.speedupSaved / boostJuiceMeterMaxValue);
			if(boostJuiceMeter)
			{
				if(boostLevelsAvailable.DisplayNumber == 0)
				{
					// Use the current juice as the number given
					boostJuiceMeter.currentValue = myCharacter.speedupSaved;
				}
				else
				{
					// Since we have other boosts available, use the percentage of boost juice left
					boostJuiceMeter.currentValue = myCharacter.speedupSaved % boostJuiceMeterMaxValue;
				}
			}
			// The light is only switched on here. Nothing in this class turns it back off, so it
			// stays lit once the distance passes 1500 while the player has lives.
			if(livesText)
				livesText.DisplayNumber = myCharacter.livesCount;
			// Once the average runner distance is high enough, the indicator is ready to turn on
			if(bulletBillAvailable && ( GameController.MyPlayer.AverageRunnerDist > 1500 &&
										GameController.MyPlayer.AverageRunnerDist != float.PositiveInfinity ) &&
										myCharacter.livesCount > 0 )
			{
				bulletBillAvailable.On = true;
			}
			
		}else if(GameController.gameMode == GAME_MODE.SNAKE || GameController.gameMode == GAME_MODE.SNAKE_JAM)
		{
			
            if (runnerGUIGO)
            {
                runnerGUIGO.SetActive(false);
            }
            if (archiSnakeGUIGO)
            {
                archiSnakeGUIGO.SetActive(true);
            }
            if (archiTunnelGUIGO)
            {
                archiTunnelGUIGO.SetActive(false);
            }
			
			if(BarrelIndicator != null)
			{
				float changeInMeter = .175f;
				// We need to be able to display two things on this meter, 
				// current high/personal high with an abstract value and
				// current value with a percent value
				if(BarrelIndicator.addedObjects.Count > 0)
				{
					BarrelIndicator.currentValue = SnakeJam.PickupsGot;
					BarrelIndicator.UpdateObjectPosition(0, BarrelIndicator.GetPercentFromAbstractValue(SnakeJam.HighPickupsScore), changeInMeter);
					BarrelIndicator.UpdateObjectPosition(1, 0, changeInMeter);
					BarrelIndicator.UpdateObjectPosition(2, 1, changeInMeter);
				}
				else
				{
					// The maximum is set to the level's apple total before the high-score marker
					// is placed by abstract value, so that marker scales against the total.
					BarrelIndicator.maxValue = SnakeLevel.curLevel.nApplesTotal;
					
					// This cube stays in the scene as a template: the last marker is this cube
					// itself, and the ones before it are copies.
					GameObject barPrefab = GameObject.CreatePrimitive(PrimitiveType.Cube);
					barPrefab.transform.localScale = new Vector3(.07f, .015f, .075f);
					
					if(bangTemplate != null)
					{
						GameObject bang = (GameObject)Instantiate(bangTemplate);
						
						BarrelIndicator.AddGameObjectWithAbstractValue(SnakeJam.HighPickupsScore, changeInMeter, new Vector3(0, 180, 180), new Vector3(0, 0, -0.02f), bang);
						bang.transform.localScale = Vector3.one * .05f;
					}
					else
					{
						BarrelIndicator.AddGameObjectWithAbstractValue(SnakeJam.HighPickupsScore, changeInMeter, Vector3.zero, Vector3.zero,((GameObject)Instantiate(barPrefab)));
					}
					
					BarrelIndicator.AddGameObjectWithPercent(0f, changeInMeter, Vector3.zero, Vector3.zero, ((GameObject)Instantiate(barPrefab)));
					BarrelIndicator.AddGameObjectWithPercent(0f, changeInMeter, Vector3.zero, Vector3.zero, barPrefab);					
				}
				
			}
			
			// A change in knot count, including the first frame after the level loads, destroys
			// the old indicators and builds one per knot. Positions are only updated on later
			// frames.
			if(knotSliderList.Count != SnakeLevel.curLevel.knots.Length)
			{
				// clear the knot Slider indicators so that we can set down more accurate ones
				for(int i = 0; i < knotSliderList.Count; i++)
				{
					Destroy(knotSliderList[i]);
				}
				
				knotSliderList.Clear();
				
				// Add the knot slider indicators
				for(int i = 0; i < SnakeLevel.curLevel.knots.Length; i++)
				{
					// For now, these are a scaled object on the CockpitGUI's knotProgressionSlider
					GameObject newKnotSliderObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
					// X and Z both use the multiplier's x and Y uses its y, so the defaults give a
					// cube of .3 by 1.2 by .3.
					newKnotSliderObj.transform.localScale = Vector3.up * knotSliderSizeMultiplier.y + 
															Vector3.right * knotSliderSizeMultiplier.x + 
															Vector3.forward * knotSliderSizeMultiplier.x;
					newKnotSliderObj.transform.parent = knotProgressionSlider.transform;
					newKnotSliderObj.renderer.material.color = SnakeLevel.GetKnotColor(SnakeLevel.curLevel.knots[i]);
					
					knotSliderList.Add(newKnotSliderObj);
				}
			}
			else
			{
				bool endKnotCompleted = false;
				for(int i = 0; i < knotSliderList.Count; i++)
				{
					// The casts keep the division fractional: 3 of 12 apples gives .25. At 0 the
					// indicator is hidden.
					float thisPercent = (float)SnakeLevel.curLevel.knots[i].nApplesCollected / (float)SnakeLevel.curLevel.knots[i].appleOrder.Length;
					if(thisPercent == 0)
						knotSliderList[i].SetActive(false);
					else
						knotSliderList[i].SetActive(true);
					
					// Any single knot at 1 is enough to light the end-gate indicator, and, as with
					// the bullet light, nothing here turns it back off.
					if(thisPercent == 1)
						endKnotCompleted = true;
					
					knotSliderList[i].transform.localPosition = knotProgressionSlider.GetPositionFromPercent(thisPercent);
				}
				
				if(endGateOpenIndicator && endKnotCompleted)
				{
		        	endGateOpenIndicator.On = true;
				}
			}
			
			if(asSpedometer)
				asSpedometer.DisplayNumber = (int)ArchitectBall.me.speed;
			if(timeDisplay){
				// Snake mode shows the time remaining, and snake jam shows the round time.
				timeDisplay.DisplayNumber = GameController.gameMode == GAME_MODE.SNAKE ? SnakeMode.TimeRemaining : GameController.RoundTime;
			}
			// The pointer is shown and aimed only while a target is set through PointerTarget, and
			// hidden otherwise.
			if(pointer){
				if(pointerTarget){
					if(!pointer.gameObject.activeSelf){ pointer.gameObject.SetActive(true); }
					pointer.rotation = Quaternion.LookRotation(pointerTarget.position - pointer.position);
				}else{
					pointer.gameObject.SetActive(false);
				}
			}
		}else if(GameController.gameMode == GAME_MODE.TUNNEL || GameController.gameMode == GAME_MODE.TUNNEL_JAM)
		{
            if (runnerGUIGO)
            {
                runnerGUIGO.SetActive(false);
            }
            if (archiSnakeGUIGO)
            {
                archiSnakeGUIGO.SetActive(false);
            }
            if (archiTunnelGUIGO)
            {
                archiTunnelGUIGO.SetActive(true);
            }
			if(atPositionBar)
			{
				atPositionBar.UpdateBar();
			}
		}
		else
		{
			// Reached when the player is not a runner and the mode is neither a snake nor a tunnel
			// mode, so no panel is changed.
			Debug.LogWarning("How'd you get here?");
		}
	}
	public static void SetPickupsCollectedDisplay(float val)
	{
		me.gasGotten.DisplayNumber = val;
	}
	
	public static void SetShieldsCollectedDisplay(float val)
	{
		me.shieldsGotten.DisplayNumber = val;
	}
	
	/// <summary>
	/// Makes the same panel choice as Update, but without null checks, and in snake modes it also
	/// resets the pickup and shield counters to 0.
	/// </summary>
	public void Setup()
	{
		gameObject.SetActive(true);
		if(GameController.MyPlayer.type == PLAYER_TYPE.RUNNER)
		{
            runnerGUIGO.SetActive(true);
            archiSnakeGUIGO.SetActive(false);
            archiTunnelGUIGO.SetActive(false);
		}
		else if(GameController.gameMode == GAME_MODE.SNAKE || GameController.gameMode == GAME_MODE.SNAKE_JAM)
		{
            runnerGUIGO.SetActive(false);
            archiSnakeGUIGO.SetActive(true);
            archiTunnelGUIGO.SetActive(false);

			SetPickupsCollectedDisplay(0);
			SetShieldsCollectedDisplay(0);
		}
		else
		{
            runnerGUIGO.SetActive(false);
            archiSnakeGUIGO.SetActive(false);
            archiTunnelGUIGO.SetActive(true);
		}
	}
}
