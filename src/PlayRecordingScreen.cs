/*
 * Runs the replay screen for recorded scene objects. TransitionIn lays out the play button, time
 * slider, speed and time text and a backdrop against the screen size, narrowed by VRSideOffset in
 * VR mode. It then starts the replay, shows the GUI for the static ingress value and fills the
 * object list, and TransitionOut calls ReplayRecordings(false). Update starts paving once after
 * loading and keeps the slider and TimeRecordController.globalTime in step in both directions, and
 * DoButtonUp acts on button name strings. As list delegate it supplies rows of save names, with a
 * leading "null" row that detaches the viewer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayRecordingScreen : GUIScreen, IListDelegate {
  public static PlayRecordingScreen me;
  /// <summary>
  /// Records which screen opened the replay; TransitionIn shows the matching ingress GUI object.
  /// </summary>
  public enum REPLAYINGRESS {
    MAINMENU,
    ENDROUND,
    WEB
  }
  /// <summary>
  /// Caps the time that Update seeks to while the slider knob is dragged.
  /// </summary>
  public float timeMax = 60f;
  public float timeSliderXOffset = 2f;
  public int maxSpeedMultiplier = 5;
  public float playTimeSliderSpace = 0.5f;
  public bool clearScreen;
  public Texture playTexture;
  public Texture pauseTexture;
  public SlideBar TimeSlider;
  //Time
  public float currentTime;
  //texts
  public TextMesh timeDisplayText;
  public TextMesh playSpeedDisplay;
  public GameObject backDrop;
  private GameObject backDropTop;
  public Material backDropMat;
  /// <summary>
  /// Static, unlike backDropTop, so a fresh screen may find it already set; TransitionIn also
  /// checks backDropTop for null before relying on it.
  /// </summary>
  private static bool backDropSetup = false;
  //buttons
  public Button playButton;
  public SceneObject currentSceneObject;
  //Object List veiwer
  public ListView list;
  string[] timePieces;
  private float defaultOrbitDistance = 100f;
  private bool beganPaving = false;
  public GameObject speedWrapper;
  public float VRBottomOffset;
  public float VRSideOffset;
  /// <summary>
  /// Null means the entry point is unknown: TransitionIn then only logs a message and shows no
  /// ingress GUI.
  /// </summary>
  public static REPLAYINGRESS? ingress = null;
  public GameObject ingressGUIMainMenu;
  public GameObject ingressGUIEndRound;
  public GameObject ingressGUIWeb;
  public bool loaded = false;
  /// <summary>
  /// The nextLevel button copies this into SnakeJam.nextLevelToLoad before loading the game level.
  /// </summary>
  public static string nextLevelToLoad;


  //IListTableDelegate
  public string[] listItem;
  /// <summary>
  /// CellForRow cuts row labels to this many characters.
  /// </summary>
  public int maxTextLength = 80;

  public override void Awake() {
    base.Awake();
    me = this;
  }

  public override void Start() {
    base.Start();
    if (list) {
      list.owner = this;
      list.Reset();
    } // End if have list set delegate and reset.
  } // End Start ().

  private void Update() {

    // Paving starts once, after TransitionIn has set loaded and the scene's paver has a core
    // spline; beganPaving stops it from starting again.
    if (loaded &&
        SceneController.me.ThePaver != null &&
        SceneController.me.ThePaver.coreSpline != null &&
        !beganPaving) {

      SceneController.me.ThePaver.BeginPaving();
      beganPaving = true;
    }
    if (TimeRecordController.me != null) {
      // Holds playback at the slider's end by seeking back to maxValue whenever global time
      // reaches or passes it.
      if (TimeRecordController.me.globalTime >= TimeSlider.maxValue) {
        TimeRecordController.me.TimeSeek(TimeSlider.maxValue);
      }
      if (timeDisplayText != null) {
        string maxTimeText = "";
        // Times are cut to two decimals as text, not rounded: 12.3456 shows as 12.34, and 7 stays
        // 7.
        if ((TimeSlider.maxValue + "").Contains(".")) {
          timePieces = (TimeSlider.maxValue + "").Split('.');

          if (timePieces[1].Length > 2) {
            maxTimeText = timePieces[0] + "." + timePieces[1].Substring(0, 2);
          } else {
            maxTimeText = timePieces[0] + "." + timePieces[1];
          }
        } else {
          maxTimeText = TimeSlider.maxValue + "";
        }

        if ((TimeRecordController.me.globalTime + "").Contains(".")) {
          timePieces = (TimeRecordController.me.globalTime + "").Split('.');
          //deal with time split
          if (timePieces[1].Length > 2) {
            timeDisplayText.text = timePieces[0] + "." + timePieces[1].Substring(0, 2) + " / " + maxTimeText + "s";
          } else {
            timeDisplayText.text = timePieces[0] + "." + timePieces[1] + " / " + maxTimeText + "s";
          }
        } else {
          timeDisplayText.text = TimeRecordController.me.globalTime + " / " + maxTimeText + "s";
        }
      }
      if (playSpeedDisplay != null) {
        // timeScale is truncated to an int and followed by two zeros, so 3 shows as 300%; the
        // speed buttons only change it in whole steps.
        playSpeedDisplay.text = "Speed: " + ((int)TimeRecordController.me.timeScale) + "00%";
      }

    }
    if (TimeSlider != null && TimeSlider.sliderButton != null) {
      // While the knob is held the slider sets playback time, capped at timeMax; otherwise
      // playback time moves the knob.
      if (TimeSlider.sliderButton.held) {
        float val = TimeSlider.GetAbstractValue();

        if (val > timeMax) {
          TimeRecordController.me.TimeSeek(timeMax);
        } else {
          TimeRecordController.me.TimeSeek(val);
        }
      } else {
        TimeSlider.SetSliderAbstractValue(TimeRecordController.me.globalTime);
      }
    }
    // Running, unpaused and short of the slider's end shows the pause texture, keeps the knob on
    // the current time and seeks to that time each frame; any other state shows the play texture.
    if (TimeRecordController.me.go && !TimeRecordController.me.paused && TimeSlider.maxValue > TimeSlider.GetAbstractValue()) {
      //Running and has not ended
      playButton.buttonBillboard.renderer.material.mainTexture = pauseTexture;
      TimeSlider.SetSliderAbstractValue(TimeRecordController.me.globalTime);
      TimeRecordController.me.TimeSeek(TimeRecordController.me.globalTime);
    } else {
      //not running or ended
      playButton.buttonBillboard.renderer.material.mainTexture = playTexture;
    }
  }

  public override IEnumerator TransitionIn() {
    // loaded is only set when SceneController.me exists, and it holds back the paving start in
    // Update.
    if (SceneController.me != null && !loaded) {
      loaded = true;
    }

    TimeSlider.sliderGO.renderer.material.color = Color.red;
    TimeSlider.minValue = 0f;

    // This is only the starting length; GetListOfSceneObjects raises it to the longest recording
    // of any object.
    TimeSlider.maxValue = SceneController.GetTotalRunTime();
    //Spacing!
    playButton.transform.localPosition =
        new Vector3((playButton.gameObject.GetComponent<BoxCollider>().size.x / 2f) +
                    (-(ScreenWidth - (VRController.VRMode ? VRSideOffset : 0)) / 2f),
                    (playButton.gameObject.GetComponent<BoxCollider>().size.y / 2f) + (VRBottomOffset - ScreenHeight / 2f),
                    10);
    // Position slider...

    float timeSliderXMin = playButton.GetComponent<BoxCollider>().size.x + playTimeSliderSpace +
                        (-(ScreenWidth - (VRController.VRMode ? VRSideOffset : 0)) / 2f);

    // The slider runs from just right of the play button plus playTimeSliderSpace to just left of
    // the speed controls and the time text, all within the usable width.
    float timeSliderXMax = ((ScreenWidth - (VRController.VRMode ? VRSideOffset : 0)) / 2f) -
                        speedWrapper.GetComponent<BoxCollider>().size.x - timeDisplayText.gameObject.GetComponent<BoxCollider>().size.x;

    // Example: usable width 20, button 2 wide and spacing 0.5 give min -7.5; speed controls 3 and
    // time text 2 give max 5; so the width is 12.5 and the center is -1.25.
    float timeSliderXDifference = timeSliderXMax - timeSliderXMin;

    TimeSlider.transform.localPosition = new Vector3(timeSliderXMin + timeSliderXDifference / 2f,
                                                      playButton.transform.localPosition.y,
                                                      10);
    // Only the collider's x size is set to the span; its y and z are kept.
    TimeSlider.GetComponent<BoxCollider>().size = new Vector3(timeSliderXDifference, TimeSlider.GetComponent<BoxCollider>().size.y, TimeSlider.GetComponent<BoxCollider>().size.z);
    // Position speed wrapper stuff.
    speedWrapper.transform.localPosition = new Vector3((ScreenWidth - (VRController.VRMode ? VRSideOffset : 0)) / 2f - speedWrapper.GetComponent<BoxCollider>().size.x / 2f,
                                                        -ScreenHeight / 2f + ((VRController.VRMode ? VRSideOffset : 0) / 2f + speedWrapper.GetComponent<BoxCollider>().size.y / 2f),
                                                        10);
    // Postion time text.
    timeDisplayText.transform.localPosition = new Vector3(speedWrapper.transform.localPosition.x - speedWrapper.GetComponent<BoxCollider>().size.x / 2f - (timeDisplayText.gameObject.GetComponent<BoxCollider>().size.x / 2f), playButton.transform.localPosition.y, 10);

    if (backDrop != null) {
      backDrop.renderer.material = backDropMat;
      backDrop.transform.localPosition = new Vector3( 0,
                                                      -ScreenHeight / 2f + ((VRController.VRMode ? VRSideOffset : 0) / 2f + speedWrapper.GetComponent<BoxCollider>().size.y / 2f),
                                                      12);

      backDrop.transform.localScale = new Vector3(ScreenWidth, speedWrapper.GetComponent<BoxCollider>().size.y, 1f);

      // A new quad is made when the static flag is unset or the stored reference no longer points
      // to a live object.
      if (!backDropSetup || backDropTop == null) {
        backDropTop = GameObject.CreatePrimitive(PrimitiveType.Quad);
        backDropTop.transform.parent = backDrop.transform;
        backDropSetup = true;
      }

      backDropTop.transform.localScale = new Vector3(backDrop.transform.localScale.x / 2f, 0.05f, 1);
      // The offset is Vector3.up divided by half the backdrop height plus the top's world height:
      // a backdrop 2 high gives the top a world height of 0.1, so y = 1/(1+0.1), about 0.91, in
      // the backdrop's space.
      backDropTop.transform.localPosition = Vector3.up / ((backDrop.transform.localScale.y / 2) + backDropTop.transform.lossyScale.y);
    }

    if (TimeRecordController.me != null) {
      // The replay starts unpaused as soon as the screen comes in.
      TimeRecordController.me.ReplayRecordings(true);
      TimeRecordController.me.paused = false;
    }

    if (ingress != null) {
      switch (ingress) {
      case REPLAYINGRESS.ENDROUND:
        ingressGUIEndRound.SetActive(true);
        break;
      case REPLAYINGRESS.MAINMENU:
        ingressGUIMainMenu.SetActive(true);
        break;
      case REPLAYINGRESS.WEB:
        ingressGUIWeb.SetActive(true);
        break;
      }
    } else {
      Debug.Log("Where did you come from?");
    }
    // Runs after the slider setup, so the list can raise maxValue to the longest recording and
    // auto-view the last object.
    GetListOfSceneObjects();
    // The base coroutine is returned rather than iterated, so everything above runs at the call to
    // TransitionIn, before any transition frame.
    return base.TransitionIn();
  }

  public override IEnumerator TransitionOut() {
    if (TimeRecordController.me != null) {
      Debug.Log("set to beginning");
      TimeRecordController.me.ReplayRecordings(false);
    }

    return base.TransitionOut();
  }

  public override void DoButtonUp(Button button, int buttonNum = 0, bool isTouch = false) {
    base.DoButtonUp(button, buttonNum, isTouch);

    // The two rewind cases share these, looking the paver up on the object named Builder.
    GameObject builder = null;
    Paver paver = null;
    switch (button.buttonNameString) {
    case "":
      Debug.Log("no name string , " + buttonNum);
      break;
    case "playAgain":
      // The three navigation cases clear all modes and replayID before loading a level; mainMenu
      // also disconnects UDP with I_LEFT.
      GameController.replayID = null;
      Mode.RemoveAllModes();
      Application.LoadLevel(LevelNames.gameLevel);
      break;
    case "nextLevel":
      Mode.RemoveAllModes();
      GameController.replayID = null;
      SnakeJam.nextLevelToLoad = nextLevelToLoad;
      Application.LoadLevel(LevelNames.gameLevel);
      break;
    case "mainMenu":
      Mode.RemoveAllModes();
      UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
      GameController.replayID = null;
      Application.LoadLevel(LevelNames.mainMenu);
      break;
    // Paving ends and resets, playback stops if unpaused, the recordings go back with
    // ReplayRecordings(false) and the slider returns to 0, then paving begins again.
    case "beginningOfTime":

        builder = GameObject.Find("Builder");
        paver = null;
        if (builder) {            //end paving chill so theres no gaps in levels
          paver = builder.GetComponent<Paver>();
        }
        if (paver) {
          paver.EndPaving();
          paver.Reset(true);
        }
        if (!TimeRecordController.me.paused) {
          TimeRecordController.me.UnPlay();
        }
        TimeRecordController.me.ReplayRecordings(false);
        TimeSlider.SetSliderPercent(0f);
        if (paver) {
          paver.BeginPaving();
        }

      break;
    case "play":
      // At or past the end, play restarts the replay after a paving reset instead of toggling
      // pause.
      if (TimeSlider.maxValue <= TimeSlider.GetAbstractValue()) {
        // The end!
        builder = GameObject.Find("Builder");
        paver = null;
        if (builder) {
          //end paving chill so theres no gaps in levels
          paver = builder.GetComponent<Paver>();
        }
        if (paver) {
          paver.EndPaving();
          paver.Reset(true);
        }
        TimeRecordController.me.ReplayRecordings(true);
        if (paver) {
          paver.BeginPaving();
        }
      } else {
        //Keep Right on to The end
        TimeRecordController.me.paused = !TimeRecordController.me.paused;
        // Otherwise play toggles pause; if the replay is not running when unpaused,
        // ReplayRecordings(true) starts it again.
        if (!TimeRecordController.me.paused) {
          //unpause/pause buttom
          TimeRecordController.me.Play();
          //Play in the mildle of a play/pause
          if (!TimeRecordController.me.go) {
            TimeRecordController.me.ReplayRecordings(true);
          }
        } else {
          TimeRecordController.me.UnPlay();
        }
      }
      break;
    case "setTime":            //set the time
      break;
    case "playBackSpeedPlus":
      // Speed moves in steps of 1 between 1 and maxSpeedMultiplier, so 1 to 5 with the default.
      if (TimeRecordController.me != null && TimeRecordController.me.timeScale < maxSpeedMultiplier) {
        TimeRecordController.me.timeScale += 1;
      }
      break;
    case "playBackSpeedMinus":
      if (TimeRecordController.me != null && TimeRecordController.me.timeScale > 1f) {
        TimeRecordController.me.timeScale -= 1;
      }
      break;
    case "saveRecordings":
      Debug.Log(SceneController.me.SaveObjectRecordings());
      break;
    case "loadRecordings":
      Debug.Log("loading");
      break;
    default:
      break;
    }
  }

  //IListTableDelegate
  public bool CellForRow(int row, Button cell, ListView list) {
    // Returns false for an unbuilt list or an out-of-range row; an accepted row returns true even
    // when no text mesh is found.
    if (listItem == null) {
      return false;
    }    //REset for this

    cell.row = row;
    // Moves this whole screen, not just the cell, to layerNum on every call.
    Utility.SetLayerRecursively(gameObject, layerNum);
    if (row >= 0 && listItem.Length > 0 && row < listItem.Length) {
      TextMesh buttonText = cell.GetComponentInChildren<TextMesh>();
      //Just do!
      if (buttonText == null) {
        buttonText = cell.buttonText;
        if (buttonText == null) {
          Debug.Log("No Button Text...");
          return true;
        }
      }

      buttonText.text = listItem[row];
      // For example, with maxTextLength 80 a 95-character save name keeps its first 80 characters.
      if (buttonText.text.Length > maxTextLength) {
        buttonText.text = buttonText.text.Substring(0, maxTextLength);
      }
      return true;
    }
    return false;
  }

  public void OnToucheCell(Button cell, ListView list) {
    Debug.Log("blah");
    // Row 0 is the "null" entry, which detaches the viewer; any other row picks an object by save
    // name.
    if (cell.row > -1 && cell.row < listItem.Length) {
      Debug.Log("picked number " + cell.row + " in " + listItem[cell.row]);
      switchSceneObjectsViewed(listItem[cell.row]);
    }
  }

  private void switchSceneObjectsViewed(string saveName) {
    // The viewed object's position is added to tOffset before the viewer's object is cleared.
    if (saveName == "null") {
      if (SceneObjectViewer.me.currentSceneObject != null) // none viewed already: the offset is the camera's place
        SceneObjectViewer.me.tOffset += SceneObjectViewer.me.currentSceneObject.transform.position;
      SceneObjectViewer.me.currentSceneObject = null;
    } else {
      // The first non-null object with a matching save name is viewed and orbited at
      // defaultOrbitDistance; if none matches, the view stays as it was.
      foreach (SceneObject so in SceneController.sceneObjects) {
        if (so == null)
          continue;
        if (so.saveName == saveName) {
          SceneObjectViewer.me.currentSceneObject = so;
          MouseOrbit.Setup(so.transform, null, VRController.VRMode).distance = defaultOrbitDistance;
          break;
        }
      }
    }
  }

  private void GetListOfSceneObjects() {
    // One extra slot holds "null" at index 0, so object i goes to i + 1; three objects a, b and c
    // give {"null", a, b, c}, and c is viewed automatically.
    listItem = new string[SceneController.sceneObjects.Count + 1];

    // The loop starts at -1 only to fill the "null" slot, then uses i as an index into
    // sceneObjects.
    for (int i = -1; i < SceneController.sceneObjects.Count; i++) {
      if (i == -1) {
        listItem[i + 1] = "null";
      } else {
        // Max Time
        if (TimeSlider.maxValue < SceneController.sceneObjects[i].myORecord.GetTotalRunTime()) {
          // maxValue only ever grows here, to the longest total run time of any object's
          // recording.
          TimeSlider.maxValue = SceneController.sceneObjects[i].myORecord.GetTotalRunTime();
        }
        // Auto View
        if (i == SceneController.sceneObjects.Count - 1) {
          switchSceneObjectsViewed(SceneController.sceneObjects[i].saveName);
        }
        // Do names for list.
        listItem[i + 1] = SceneController.sceneObjects[i].saveName;
      }
    }
  }

  // number of items
  public int NumItems() {
    if (listItem == null) {
      // -1 means no list has been built yet; once built, the count is at least 1 because of the
      // "null" row.
      return -1;
    }
    return listItem.Length;
  }
}
