/*
 * Sets up a snake level when it loads. It counts the apples, offsets and resets the architect's
 * paver, and builds one tube curve per knot through that knot's apples. Each curve gets coloured
 * hexagon lights, a start trigger and a material by difficulty, then fades out after a staggered
 * delay. The static dictionaries map apples to their lights and start triggers to their curves for
 * use elsewhere. ActivateGetawayOrb and GetKnotColor work through the static curLevel, so they
 * depend on Awake having run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SnakeLevel : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake; the static methods below read the current level through it.
	/// </summary>
	public static SnakeLevel curLevel;
	public static Dictionary<SnakeKnotNodeGroup, KnotLights> appleToKnotLights;
	public static Dictionary<GameObject, CurveObject> knotStartAppleToCurve;
	
	public int parTime = 120;
	public GameObject getawayOrb;
	public SnakeKnot[] knots;
	public Transform applesRoot;
	
	public bool isLastLevel;
	
	public AudioSource musicLoop;
	public AudioSource musicIntro;
	
	public bool hideInstructions;
	[System.NonSerialized]
	public int nApplesTotal;
	public float mouseOrbitDistance = 230;
	public Vector2 mouseOrbitStartingPosition = new Vector2( 0, -32.5f );
	
	private CurveObject curCurve;
	private List<CurveObject> knotCurves = new List<CurveObject>();
	private string applePrefabName;
	
	void Awake() 
	{	
		curLevel = this;
		// In a replay, setup stops after curLevel is set: no apples are counted and no knots are
		// built.
		if(GameController.replayID != null)
			return;

		Player arch = GameController.TheArchitect;
		arch.paver.transform.position += SnakeJam.me.paverOffset;
		arch.paver.Reset(true);
		CountApples();
		// The dictionaries are recreated before SetupAllKnots, which adds to them.
		appleToKnotLights = new Dictionary<SnakeKnotNodeGroup, KnotLights>();
		knotStartAppleToCurve = new Dictionary<GameObject, CurveObject>();
		SetupAllKnots();
		SnakeJam.me.gameLength = parTime;
	}
		
	void CountApples() 
	{
		applePrefabName = SnakeJam.me.applePrefab.name;
		// Searches applesRoot if one is set, otherwise this object's own hierarchy.
		CountApples_R( (applesRoot == null) ? transform : applesRoot );
	}
	
	/// <summary>
	/// Counts descendants whose name exactly matches the apple prefab's name. It does not descend
	/// into a matching object, so apples nested inside an apple are not counted.
	/// </summary>
	void CountApples_R( Transform t )
	{
		foreach ( Transform child in t )
		{
			if ( child.name == applePrefabName )
				nApplesTotal ++;
			else 
				CountApples_R( child );
		}
	}

	/// <summary>
	/// Builds every knot's curve, lights and start trigger. Curves from an earlier run are
	/// destroyed first, so calling it again does not leave duplicates.
	/// </summary>
	void SetupAllKnots()
	{
		if (knotCurves.Count > 0)
		{
			List<CurveObject> curvesToDestroy = new List<CurveObject>(knotCurves);
			for (int q = 0; q < knotCurves.Count; q++)
				Destroy(curvesToDestroy[q].gameObject);
			knotCurves.Clear();
		}
		
		int knotNum = 0;
		foreach (SnakeKnot knot in knots)
		{
			// loop through nodes! to create lights/curve
			if (!isLastLevel)
				knot.levelToLoadData = SnakeJam.curLevelData.nextLevelPerKnot[knotNum];
			
			KnotCurveVars knotVars = SnakeJam.me.knotCurveVars;
			
			knotCurves.Add(CurveObject.CreateCurve());
			curCurve = knotCurves[knotCurves.Count-1];
			curCurve.meshDisplay = true;
			curCurve.tube = true;
			curCurve.cap = true;
			curCurve.innerRadius = knotVars.innerRadius;
			curCurve.radius = knotVars.radius;
			curCurve.widthDivisions = knotVars.widthDivisions;
			curCurve.subdivisions = knotVars.subdivisions;
			// UV repeat scales with the number of segments. For example, 4 apples give 3 segments
			// and three times the base repeat.
			curCurve.vRepeat = knotVars.vRepeat * (knot.appleOrder.Length - 1);
			curCurve.twist = knotVars.twist;
			curCurve.gameObject.AddComponent<AnimateUVs>().speed = knotVars.animateUVSpeed;

			SnakeKnotNodeGroup appleNodeGroup = null;
			Transform knotIndicator = null;
			// LOOP THROUGH THE NODES
			for (int appleNum = knot.appleOrder.Length-1; appleNum >=0 ; appleNum--) // BACKWARDS!
			{
				Transform curNode = knot.appleOrder[appleNum];
				if ( !curNode)
				{
					Debug.LogError ("Left an apple empty. Might break everything.", this);
					continue;
				}
				appleNodeGroup = curNode.GetComponent<SnakeKnotNodeGroup>();
				// An apple seen for the first time gets a node group and a hexagon indicator. An
				// apple shared with an earlier knot reuses its indicator.
				if (!appleNodeGroup)
				{
					appleNodeGroup = curNode.gameObject.AddComponent<SnakeKnotNodeGroup>();
					
					knotIndicator = ((GameObject)Instantiate(SnakeJam.me.hexagonKnotIndicatorPrefab, curNode.position, curNode.parent.rotation * Quaternion.Euler(new Vector3(90, 0, 30)))).transform;
					knotIndicator.localScale = curNode.parent.localScale*4.5f;
					
					if ( !knotIndicator.GetComponent<KnotLights>() )
						Debug.LogError("Knot lights object is missing KnotLights componenent -- gonna break!", knotIndicator );
					
					KnotLights knotLights = knotIndicator.GetComponent<KnotLights>();
					appleNodeGroup.knotLights = knotLights;
					appleToKnotLights.Add( appleNodeGroup, knotLights );
				}
				else
					knotIndicator = appleNodeGroup.knotLights.transform;
				
				// If one apple appears twice in a knot, only its first visit makes an instance.
				// Because the loop runs backwards, that instance keeps the higher index.
				if ( !appleNodeGroup.knotNodes.ContainsKey( knot ) )
				{
					KnotNodeInst newNodeInstance = new KnotNodeInst() {knotNodeGroup=appleNodeGroup,num=appleNum,knot=knot};
					appleNodeGroup.knotNodes.Add( knot, newNodeInstance );
					knot.appleOrderNodeInstances.Insert( 0, newNodeInstance );
				}
				
				// The first apple is the knot's start. Every knot's instance on that apple is
				// activated, its light is coloured by the next level's difficulty, and a start
				// trigger linked to this curve is placed there.
				if (appleNum == 0)
				{
					foreach ( KnotNodeInst node in appleNodeGroup.knotNodes.Values )
					{
						node.active = true;
					}
					// On the last level the current level's difficulty is used, because
					// levelToLoadData is not set.
					switch  (isLastLevel ? SnakeJam.curLevelData.difficulty : knot.levelToLoadData.difficulty)
					{
						case SnakeLevelData.LevelDifficulty.EASY:
							appleNodeGroup.knotLights.KnotLightColor = KnotLights.LightColor.GREEN;
							break;
						case SnakeLevelData.LevelDifficulty.MEDIUM:
							appleNodeGroup.knotLights.KnotLightColor = KnotLights.LightColor.YELLOW;
							break;
						case SnakeLevelData.LevelDifficulty.HARD:
							appleNodeGroup.knotLights.KnotLightColor = KnotLights.LightColor.RED;
							break;
					}
					SphereCollider startTrigger = new GameObject("Knot '" + knot.levelToLoadData + "' start").AddComponent<SphereCollider>();
					startTrigger.radius = SnakeJam.me.knotStartRadius;
					startTrigger.isTrigger = true;
					startTrigger.transform.position = appleNodeGroup.transform.position;
					startTrigger.transform.localScale = appleNodeGroup.transform.localScale;
					startTrigger.gameObject.layer = LayerNames.KNOT_START_LAYER_NUM;
					knotStartAppleToCurve.Add( startTrigger.gameObject, curCurve );
					
					knot.knotCurve = curCurve;
				}
				Vector3 directionToNode;
				// The first apple looks toward the second, and every other apple looks from its
				// predecessor, so each knot needs at least two apples.
				if (appleNum == 0)
					directionToNode = knot.appleOrder[appleNum + 1].position - curNode.position;
				else
					directionToNode = curNode.position - knot.appleOrder[appleNum - 1].position;
				
				float dot = Vector3.Dot(directionToNode, knotIndicator.forward);
				
				// The handle runs along the indicator's axis, flipped to agree with the travel
				// direction. Its length is roundness, capped at a fifth of the segment. With
				// roundness 20, a 60-unit segment gives 12 and a 150-unit segment gives 20.
				Vector3 playerDirection = ((dot < 0) ? -knotIndicator.forward : knotIndicator.forward) * ((knotVars.roundness*5 < directionToNode.magnitude) ? knotVars.roundness : directionToNode.magnitude/5);

				// Each apple adds three points to the curve: a handle on one side, the apple
				// itself, and a handle on the other side.
				curCurve.AddControlPoint( appleNodeGroup.gameObject.transform.position + playerDirection, false );
				curCurve.curveControlPoints.Add( appleNodeGroup.gameObject );
				curCurve.AddControlPoint( appleNodeGroup.gameObject.transform.position - playerDirection, false );
			}

			curCurve.UpdateCurve();

			switch (isLastLevel ? SnakeJam.curLevelData.difficulty : knot.levelToLoadData.difficulty)
			{
				case SnakeLevelData.LevelDifficulty.EASY:
					curCurve.renderer.material = SnakeJam.me.knotCurveMatEasy;
					break;
				case SnakeLevelData.LevelDifficulty.MEDIUM:
					curCurve.renderer.material = SnakeJam.me.knotCurveMatMedium;
					break;
				case SnakeLevelData.LevelDifficulty.HARD:
					curCurve.renderer.material = SnakeJam.me.knotCurveMatHard;
					break;
			}
			curCurve.UpdateCurve();

			// Fades are staggered by knot. With offset 0.5 and delay 2, knot 0 fades at 2.5
			// seconds and knot 1 at 3.0.
			StartCoroutine(DelayCurveFadeOut(curCurve, knotVars.fadeOffset*(knotNum+1) + knotVars.fadeDelay));
			
			knotNum ++;
		}
	}
	
	IEnumerator DelayCurveFadeOut(CurveObject curve, float delay)
	{
		yield return new WaitForSeconds(delay);
		SnakeJam.FadeCurveOut(curve, false);
	}
	
	/// <summary>
	/// Plays the coin sound, shows the orb and makes sure it has a renderer. Only when no knot is
	/// still active does it also point the player at the orb: a blinking pointer outside VR, or the
	/// cockpit pointer and gate indicator in VR.
	/// </summary>
	public static void ActivateGetawayOrb()
	{
		
		if (!curLevel.getawayOrb)
		{
			Debug.LogWarning("No getaway orb in this level?? How to end the level?", curLevel);
			return;
		}

		AudioContainer.CoinSound.Play();
		
		GameObject orb = curLevel.getawayOrb;
		orb.SetActive (true);
		if (!orb.GetComponent<Renderer>())
		{
			Debug.LogWarning("Getaway Orb needs to have a renderer on it for the PositionIndicator to work! Added one for now, but this should be fixed in the prefab.", orb);
			orb.AddComponent<MeshRenderer>();
		}
		foreach (SnakeKnot knot in curLevel.knots)
			if (knot.KnotActive)
				return;
		
		if (!VRController.VRMode)
		{
			SnakeJam.me.ptr.target = curLevel.getawayOrb.GetComponent<Renderer>();
			Blink blinkAttractor = SnakeJam.me.ptr.GetComponent<Blink>();
			if (!blinkAttractor)
			{
				Debug.LogError ("Pointer missing Blink component! Added it, but we find out why and add it in the build.");
				blinkAttractor = SnakeJam.me.ptr.gameObject.AddComponent<Blink>();
			}

			// The blink runs on the level object, because this method is static.
			curLevel.StartCoroutine(blinkAttractor.DoBlink());
		}
		else
		{
			VRCockpitGUI.PointerTarget = curLevel.getawayOrb.transform;
			if (VRCockpitGUI.me.endGateOpenIndicator != null)
				VRCockpitGUI.me.endGateOpenIndicator.On = true;
		}
	}

	public static Color GetKnotColor(SnakeKnot knot)
	{
		// A knot with no next-level data, as on the last level, falls back to the current level's
		// difficulty. An unmatched value gives white.
		switch ((knot.levelToLoadData != null) ? knot.levelToLoadData.difficulty : SnakeJam.curLevelData.difficulty)
		{
			case SnakeLevelData.LevelDifficulty.EASY:
				return Color.green;
			case SnakeLevelData.LevelDifficulty.MEDIUM:
				return Color.yellow;
			case SnakeLevelData.LevelDifficulty.HARD:
				return Color.red;
			default:
				return Color.white;
		}
	}
}
