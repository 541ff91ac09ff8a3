/*
 * Builds the level-select map. On the first Awake of a session it walks from firstLevel through
 * each level's default and per-knot next levels into levelGraph, where slice n holds the levels
 * reached in n steps. Every Awake then lays out one WorldMapLevelRepresentation per level, in
 * columns on a flat map or along an arc in VR. Mouse clicks on a representation, or VR clicks
 * found by a raycast in Update, go to SetSelectedLevel, which moves the indicator and updates
 * buttons and gamepad indices; RebuildTraveledPath links traveled levels with tube curves.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldMap : MonoBehaviour {

	public static WorldMap me; //hosting the instance of itself
	public static SnakeLevelData selectedLevel; //current level selected on map
	/// <summary>
	/// Reset to 0 in Awake and raised while the map is built; UpdateSelectedButtons compares
	/// against it.
	/// </summary>
	public static int highestUnlockedSlice = 0; //which level slice
	
	/// <summary>
	/// Static, so the graph and its level flags outlive this object; ResetGame clears it to force a
	/// rebuild.
	/// </summary>
	private static bool doneInit = false;
	
	// set in inspector
	public SnakeLevelData firstLevel; //starting game level
	public Vector2 levelRepSpacing = new Vector2(2,3);
	public TraveledPathCurveVars traveledPathCurveVars;
	public SelectedLevelDisplayVars selectedLevelDisplayVars;
	public WorldMapVRVars worldMapVRVars;
	
	public GameObject levelRepPrefab;
	public Transform mapDisplayRoot;
	public float scale = 3f;
	public float levelRepRotationAmount = 20f;
	
	// GUI
	public GameObject continueButton;
	public GameObject switchLevelButton;
	public GameObject bgBlocker;
	
	private static List<WorldMapLevelRepresentation> levelReps;
	private static Transform traveledPathCurvesContainer;
	private static WorldMapLevelRepresentation prevTraveledLevelRep;

	private Vector3 vrCenterPos = Vector3.zero;
	//slices of levels, in order of progression from the first level
	public static List<Set> levelGraph = new List<Set>();
	
	void Awake(){
		me = this;
		
		highestUnlockedSlice = 0;
		
		// scale things
		selectedLevelDisplayVars.selectedLevelIndicator.localScale *= scale;		
		PulseLight pulse = selectedLevelDisplayVars.selectedLevelHalo.gameObject.GetComponent<PulseLight>();
		if(pulse){
			pulse.minSize *= scale;
			pulse.maxSize *= scale;
		}
		RotateOnRender rotate = selectedLevelDisplayVars.selectedLevelIndicator.gameObject.GetComponent<RotateOnRender>();
		if(rotate){
			rotate.rotationSpeed *= scale;
		}
				
		// creating map
		if (!doneInit){
			// Built once per session, so a later Awake keeps the traveled and unlocked flags
			// stored on the level data.
			doneInit = true;
			CreateLevelGraph();
		}
	
		
		if(VRController.VRMode){
			// Each button is turned so its forward axis points away from vrCenterPos, the same
			// rule the VR layout uses for level representations.
			vrCenterPos = this.transform.position - Vector3.forward*10;
			continueButton.transform.rotation = Quaternion.LookRotation(continueButton.transform.position - vrCenterPos);
			switchLevelButton.transform.rotation = Quaternion.LookRotation(switchLevelButton.transform.position - vrCenterPos);	
		}
		
		CreateLevelMapDisplay();
		
	}
	
	private void Start(){
		if(VRController.VRMode){
			for(int i = 0; i < levelReps.Count; i++){
				// Puts every representation on the layer that the VR raycast in Update is masked
				// to.
				levelReps[i].gameObject.layer = LayerNames.WORLDMAP_VR_BUTTON_LAYER_NUM;
			}
		}
	}
	
	private WorldMapLevelRepresentation lastRep;
	
	void Update(){
		if(VRController.VRMode){
			bool clicking = false;
			if(Input.GetMouseButtonDown(0)){
				clicking = true;
			}
			
			RaycastHit hit;
			// Casts from the camera through the fake VR cursor, up to 50 units, hitting only the
			// VR button layer.
			if(Physics.Raycast(
				Camera.main.transform.position,
				VRController.me.FakeCursor.transform.position - Camera.main.transform.position,
				out hit, 50, LayerNames.WORLDMAP_VR_BUTTON_LAYER_MASK)){
				
				WorldMapLevelRepresentation wmlr = hit.collider.GetComponent<WorldMapLevelRepresentation>();
				if(wmlr){
					// A click selects the level; without one, the hovered representation shows its
					// tooltip and the previously hovered one is hidden.
					if(clicking){
						SetSelectedLevel(wmlr.level, wmlr.transform);
					}else{
						
						if(lastRep && lastRep != wmlr){
							lastRep.HideTooltipInfo();
						}
						
						wmlr.ShowTooltipInfo();
						lastRep = wmlr;
					}
					
					if(lastRep && wmlr != lastRep){
						lastRep.HideTooltipInfo();
					}
				}
			}else{
				if(lastRep){
					lastRep.HideTooltipInfo();
					lastRep = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Breadth-first walk: each new slice holds every default or per-knot successor of the previous
	/// slice's levels, and the walk stops at the first empty slice.
	/// </summary>
	private void CreateLevelGraph(){
	
		levelGraph = new List<Set>();
		
		levelGraph.Add(new Set(new object[] { firstLevel }));
		
		while(true){
			Set nextSet = new Set();
			foreach(SnakeLevelData level in levelGraph[levelGraph.Count-1]){
				if(level.defaultNextLevel){
					AddLevelToLevelGraph(nextSet, level.defaultNextLevel );
				}
				if(level.nextLevelPerKnot != null){
					foreach(SnakeLevelData nextLevel in level.nextLevelPerKnot){
						AddLevelToLevelGraph(nextSet, nextLevel);
					}
				}
			}
			
			if(nextSet.Count == 0){
				break;
			}else{
				levelGraph.Add(nextSet);
			}
		}
		
		// first level is unlocked and traveled
		firstLevel.traveled = true;
		firstLevel.unlocked = true;
	}

	/// <summary>
	/// Clears traveled and unlocked on each level it adds, so building the graph wipes progress;
	/// firstLevel is flagged again after the walk.
	/// </summary>
	private void AddLevelToLevelGraph(Set slice, SnakeLevelData level){
		slice.Add(level);
		level.traveled = false;
		level.unlocked = false;
	}
	
	private void CreateLevelMapDisplay(){
	
		levelReps = new List<WorldMapLevelRepresentation>();
	
		// create level reps

		int slice = 0;
		int levelInSlice = 0;
		
		// VR
		float arc;
		Vector3 slicePos = Vector3.zero;
		
		Transform levelRepContainer = new GameObject("Level representations").transform;
		levelRepContainer.parent = mapDisplayRoot;
		levelRepContainer.gameObject.tag = LayerNames.EXLUDE_FROM_METABOUNDS_TAG;
		
		for(int i = 0; i < levelGraph.Count; i++){
			Set curSlice = levelGraph[i];
			
			if(VRController.VRMode){
				// Spreads slices over curveArcAngle degrees centred on forward: with 80 and five
				// slices, slice 0 is at -40/360 of a turn and slice 4 at +40/360, i.e. -40° and
				// +40° once converted to radians.
				arc = ((float)slice/(levelGraph.Count-1) * (worldMapVRVars.curveArcAngle/360) - worldMapVRVars.curveArcAngle/2f/360);
				arc *= 2*Mathf.PI;
				slicePos = new Vector3(
					Mathf.Sin(arc) * worldMapVRVars.radius,
					0,
					Mathf.Cos(arc) * worldMapVRVars.radius)
						+ vrCenterPos + Vector3.forward*worldMapVRVars.forwardDistance;
			}
			
			foreach(SnakeLevelData level in curSlice){
				
				WorldMapLevelRepresentation levelRep = ((GameObject)Instantiate(levelRepPrefab)).GetComponent<WorldMapLevelRepresentation>();
				
				if(!VRController.VRMode){
					// Flat layout: x grows by spacing.x * scale per slice and y centres the
					// column. With spacing (2,3), scale 3 and three levels, y is -9, 0 and 9;
					// slice 2 has x = 12.
					levelRep.transform.position = mapDisplayRoot.position + new Vector3(
						slice * levelRepSpacing.x * scale,
						(levelInSlice * levelRepSpacing.y - (curSlice.Count-1) * 0.5f * levelRepSpacing.y) * scale,
						0);
				}else{
					levelRep.transform.position = slicePos + Vector3.up * 
						((levelInSlice * levelRepSpacing.y - (curSlice.Count-1) * 0.5f * levelRepSpacing.y) * scale);
					
					// Faces outward from vrCenterPos; in VR the sphere collider radius is doubled,
					// enlarging the raycast target.
					levelRep.transform.rotation = Quaternion.LookRotation(levelRep.transform.position - vrCenterPos);
					
					((SphereCollider)levelRep.collider).radius *= 2;
				}

				// Levels in the final slice are marked ultimate, which opens their tooltip to the
				// left.
				if(i == levelGraph.Count-1){
					// last (ultimate) level
					levelRep.ultimate = true;
				}
				
				levelReps.Add(levelRep);
				level.worldMapLevelRepresentation = levelRep;
				
				// The representation and its name text hang under a per-level container, so the
				// scale set next does not scale the text; SetLevel renames this container through
				// transform.parent, so the parenting must come first.
				Transform container = new GameObject(levelRep.name + " container").transform;
				container.position = levelRep.transform.position;
				levelRep.transform.parent = container;
				container.parent = levelRepContainer;
				
				levelRep.nameText.transform.parent = container;
				
				levelRep.transform.localScale = Vector3.one * scale;
				levelRep.SetLevel(level);
				
				
				
				// levelRep art
				if(level.levelRepresentationPrefab != null){
					// The art is placed, scaled and parented onto the representation, whose own
					// renderer is then hidden so only the art draws.
					Transform levelRepArt = ((GameObject)Instantiate(level.levelRepresentationPrefab)).transform;
					levelRepArt.position = levelRep.transform.position;
					levelRepArt.name = levelRep.name + " Art";
					levelRepArt.localScale *= scale;
					levelRepArt.parent = levelRep.transform;
					
					if(level.unlocked){
						ConstantRotateAround rotate = levelRepArt.gameObject.AddComponent<ConstantRotateAround>();
						
						// Random spin axis: x in 0..1, y in 0..1-x, z = 1-x-y, so the absolute
						// components sum to 1 (e.g. 0.5, 0.3, 0.2), then each gets a random sign.
						float x = Random.Range(0,1f); float y = Random.Range(0.0f,1f-x); float z = 1-x-y;
						x *= Random.Range(0,1f) > 0.5f ? 1 : -1;
						y *= Random.Range(0,1f) > 0.5f ? 1 : -1;
						z *= Random.Range(0.0f,1.0f) > 0.5f ? 1 : -1;
						rotate.axis = new Vector3(x,y,z);
						
						rotate.angle = levelRepRotationAmount;
					}
					if(levelRepArt.collider){
						Destroy(levelRepArt.collider);
						Debug.LogWarning("Level rep art for " + level.levelName + " had a collider, and shouldn't! It was removed at runtime, but should be removed in the prefab.", levelRepArt);
					}
					levelRep.renderer.enabled = false;
				}
				
				if(level.unlocked){
					levelRep.lockedDisplay.SetActive(false);
					// Slices are visited in increasing order, so this ends at the last slice
					// holding an unlocked level.
					if(highestUnlockedSlice != slice){
						highestUnlockedSlice = slice;
					}
				}
				
				// Read later by SetSelectedLevel for gamepad indices and by UpdateSelectedButtons.
				level.sliceNum = slice;
				level.levelNumInSlice = levelInSlice;
				levelInSlice++; 
			}
			slice++;
			levelInSlice = 0;
		}
		
		if(!VRController.VRMode){
			// Centres the columns: four slices with spacing 2 and scale 3 sit at x = 0, 6, 12, 18,
			// so the root moves to -9.
			mapDisplayRoot.localPosition = new Vector3((slice-1) * levelRepSpacing.x * scale/-2, -0.5f,0);
		}
	}
	
	/// <summary>
	/// Replaces the curve container and, in slice order, links each traveled level to the next
	/// traveled one with a tube curve. Needs me and each level's worldMapLevelRepresentation, both
	/// set by Awake.
	/// </summary>
	public static void RebuildTraveledPath(){
	
		if(traveledPathCurvesContainer != null){
			Destroy(traveledPathCurvesContainer.gameObject);
		}
		
		traveledPathCurvesContainer = new GameObject("Traveled path curves").transform;
		traveledPathCurvesContainer.parent = me.mapDisplayRoot;
		traveledPathCurvesContainer.localPosition = Vector3.zero;
		traveledPathCurvesContainer.tag = LayerNames.EXLUDE_FROM_METABOUNDS_TAG;
		
		prevTraveledLevelRep = null;
		
		// level curves ---------------
		foreach(Set slice in levelGraph){
			foreach(SnakeLevelData levelItem in slice){
				
				if(levelItem.traveled){
					if(prevTraveledLevelRep != null){
						
						CurveObject curve = CurveObject.CreateCurve();
						curve.name = "Curve from " + prevTraveledLevelRep.name + " to " + levelItem.worldMapLevelRepresentation.name;
						curve.transform.parent = traveledPathCurvesContainer;
						curve.gameObject.layer = LayerNames.ORTHO_HUD_LAYER_NUM;
						
						Transform start = prevTraveledLevelRep.transform;
						Transform end = levelItem.worldMapLevelRepresentation.transform;
						// The two ends plus tangent points pushed along the start's right axis and
						// back along the end's right axis, each tangentSize * scale long.
						curve.AddControlPoint(start.position,false);
						curve.AddControlPoint(start.position 
						+ start.right * me.traveledPathCurveVars.tangentSize * me.scale,false);
						curve.AddControlPoint(end.position 
						- end.transform.right * me.traveledPathCurveVars.tangentSize * me.scale,false);
						curve.AddControlPoint(end.position, false);
						
						curve.tube = true;
						curve.innerRadius = me.traveledPathCurveVars.innerRadius * me.scale;
						curve.radius = me.traveledPathCurveVars.radius * me.scale;
						curve.widthDivisions = me.traveledPathCurveVars.widthDivisions;
						curve.subdivisions = me.traveledPathCurveVars.subdivisions;
						curve.vRepeat = me.traveledPathCurveVars.vRepeat;
						curve.twist = me.traveledPathCurveVars.twist;
						
						AnimateUVs animateUVs = curve.gameObject.AddComponent<AnimateUVs>();
						animateUVs.speed = me.traveledPathCurveVars.animateUVSpeed;
						
						curve.UpdateCurve();
						
						// Material follows the destination level's difficulty.
						switch(levelItem.difficulty){
						case SnakeLevelData.LevelDifficulty.EASY:
							curve.renderer.material = me.traveledPathCurveVars.curveMatEasy;
							break;
						case SnakeLevelData.LevelDifficulty.MEDIUM:
							curve.renderer.material = me.traveledPathCurveVars.curveMatMedium;
							break;
						case SnakeLevelData.LevelDifficulty.HARD:
							curve.renderer.material = me.traveledPathCurveVars.curveMatHard;
							break;
						}
					}
					prevTraveledLevelRep = levelItem.worldMapLevelRepresentation;
				}
			}
		}
		traveledPathCurvesContainer.localPosition += Vector3.forward;
	}
	
	
	public static void SetSelectedLevel(SnakeLevelData level, Transform levelRep = null, bool rebuildTraveledPath = false, bool setGamepadInput = true){
		
		// With no transform given, the representation is looked up by level; if several match, the
		// last one wins.
		if(levelRep == null){
			foreach(WorldMapLevelRepresentation rep in levelReps){
				if(rep.level == level){
					levelRep = rep.transform;
				}
			}
		}
		
		// Compared before overwriting, so the halo pulse below restarts only when the selection
		// really changes.
		bool levelChanged = selectedLevel != level;
		selectedLevel = level;
		
		UpdateSelectedButtons();
		
		SelectedLevelDisplayVars vars = me.selectedLevelDisplayVars;
		
		vars.levelName.text = level.levelName;
		vars.levelName.GetComponent<NineTile>().Reset(true);
		vars.selectedLevelIndicator.gameObject.SetActive(true);
		
		if(levelRep){
			vars.selectedLevelIndicator.position = levelRep.position;
			
			if(VRController.VRMode){
				vars.selectedLevelIndicator.rotation = Quaternion.LookRotation(
					vars.selectedLevelIndicator.position - Camera.main.transform.position);
			}
			
			if(levelChanged){
				vars.selectedLevelHalo.GetComponent<PulseLight>().Reset();
			}
			
			switch(level.difficulty){
			case SnakeLevelData.LevelDifficulty.EASY:
				vars.selectedLevelIndicator.renderer.sharedMaterial = vars.easyMat;
				vars.selectedLevelHalo.color = vars.easyColor;
				break;
			case SnakeLevelData.LevelDifficulty.MEDIUM:
				vars.selectedLevelIndicator.renderer.sharedMaterial = vars.mediumMat;
				vars.selectedLevelHalo.color = vars.mediumColor;
				break;
			case SnakeLevelData.LevelDifficulty.HARD:
				vars.selectedLevelIndicator.renderer.sharedMaterial = vars.hardMat;
				vars.selectedLevelHalo.color = vars.hardColor;
				break;
			}
		}
		
		if(level.unlocked){
			vars.unlockedOptions.SetActive(true);
			vars.lockIcon.SetActive(false);
		}else{
			vars.unlockedOptions.SetActive(false);
			vars.lockIcon.SetActive(true);
		}
		
		if(rebuildTraveledPath){
			RebuildTraveledPath();
		}
		
		if(setGamepadInput){
			WorldMapScreen.gamepadSelectedSlice = level.sliceNum;
			// Both the current and the target gamepad level index take levelNumInSlice.
			WorldMapScreen.gamepadSelectedLevel =
				WorldMapScreen.gamepadTargetSelectedLevel = level.levelNumInSlice;
		}
		
	}
	
	/// <summary>
	/// If the selected level is queued to load next, only Continue shows. Otherwise Switch Level
	/// shows when the level is unlocked and lies in the highest unlocked slice or the current
	/// level's slice; e.g. with highest slice 3 and current slice 2, an unlocked level in slice 1
	/// gets neither button.
	/// </summary>
	public static void UpdateSelectedButtons(){
		if(selectedLevel.levelName != SnakeJam.nextLevelToLoad){
			me.continueButton.SetActive(false);
			me.switchLevelButton.SetActive((highestUnlockedSlice == selectedLevel.sliceNum ||
			                               SnakeJam.curLevelData.sliceNum == selectedLevel.sliceNum)
			                               && selectedLevel.unlocked);
		}else{
			me.continueButton.SetActive(true);
			me.switchLevelButton.SetActive(false);
		}
	}
	
	// lets you start over from the first level
	public static void ResetGame(){
		// With doneInit cleared, the next Awake rebuilds the graph, resetting every level's flags
		// and re-flagging only firstLevel.
		doneInit = false;
		SnakeJam.SetNextLevelToLoad(me.firstLevel);
	}
	
}

[System.Serializable]
public class TraveledPathCurveVars {
	public float tangentSize = 1f;
	public float innerRadius = 0.2f;
	public float radius = 0.22f;
	public int widthDivisions = 6;
	public int subdivisions = 10;
	public float vRepeat = 2f;
	public float twist = 0f;
	public Vector2 animateUVSpeed = new Vector2(0,-0.5f);
	public Material curveMatEasy;
	public Material curveMatMedium;
	public Material curveMatHard;
}

[System.Serializable]
public class SelectedLevelDisplayVars {
	public Transform selectedLevelIndicator;
	public Light selectedLevelHalo;
	public Material easyMat;
	public Material mediumMat;
	public Material hardMat;
	public Color easyColor = Color.green;
	public Color mediumColor = Color.yellow;
	public Color hardColor = Color.red;
	
	public TextMesh levelName;
	
	public GameObject unlockedOptions;
	public GameObject lockIcon;
}

[System.Serializable]
public class WorldMapVRVars {
	public float curveArcAngle = 80f;
	public float radius = 5;
	public float forwardDistance = 3;
}

/// <summary>
/// Marker for one level: holds its level, shows a name tooltip and selects the level on mouse up.
/// </summary>
public class WorldMapLevelRepresentation : MonoBehaviour {
	public TextMesh nameText;
	public GameObject lockedDisplay;
	public float nameXOffset;
	public Vector2 nineTilePadding = Vector2.one * 0.2f;
	public int nineTileSet = 1;
	public float nineTileOverrideScale = 0.01f;
	public float nineTileZOffset = -0.15f;
	public bool ultimate = false;
	
	[System.NonSerialized]
	public SnakeLevelData level;
	
	public void ShowTooltipInfo(){
		nameText.gameObject.SetActive(true);
		// The collider, nine-tile frame and name offset are added only on the first show, since
		// the added NineTile guards this block; later shows just re-enable the text.
		if(!nameText.GetComponent<NineTile>()){
			BoxCollider boxCol = nameText.gameObject.AddComponent<BoxCollider>();
			boxCol.size += new Vector3(nineTilePadding.x, nineTilePadding.y, 0);
			
			NineTile nineTile = nameText.gameObject.AddComponent<NineTile>();
			nineTile.nineTileSetIdx = nineTileSet;
			nineTile.overrideScale = nineTileOverrideScale;
			nineTile.zOffset = nineTileZOffset;
			nineTile.Do9Tile();
			
			// Ultimate levels move their name left by nameXOffset plus the collider width plus one
			// unit; others move right by nameXOffset.
			if(ultimate){
				nameText.transform.position -= Vector3.right * (nameXOffset + boxCol.bounds.size.x + 1);
			}else{
				nameText.transform.position += Vector3.right * nameXOffset;
			}
		}
	}
	
	public void HideTooltipInfo(){
		nameText.gameObject.SetActive(false);
	}
	
	public void SetLevel(SnakeLevelData level){
		this.level = level;
		name = level.levelName + " rep";
		// Needs a parent already, which CreateLevelMapDisplay sets before calling this.
		transform.parent.name = name + " container";
		
		nameText.text = level.levelName;
	}
	
	void OnMouseEnter(){
		// Hover tooltips here are for flat mode only; in VR, WorldMap.Update handles hovering by
		// raycast.
		if(!VRController.VRMode){
			ShowTooltipInfo();
		}
	}

	void OnMouseExit(){
		if(!VRController.VRMode){
			HideTooltipInfo();
		}
	}
	
	void OnMouseUp(){		
		WorldMap.SetSelectedLevel(level, transform);
	}
}
