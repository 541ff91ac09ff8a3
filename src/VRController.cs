/*
 * Switches the player between a VR rig and the flat camera setup, and keeps the VR GUI, cockpit,
 * skybox and cursor placed. Setting the static VRMode runs ToggleVRMode and either GUI setup or
 * GUI teardown. Awake registers the instance and applies the current mode, showing a loading quad
 * while loading is set. In VR, Update recenters the headset on request, repositions the camera and
 * GUI canvas, then places the fake cursor. The cockpit, skybox and cursor are created lazily from
 * StaticShit prefabs.
 */
using UnityEngine;
using System.Linq;
using System;

public class VRController : MonoBehaviour
{
	public bool prefabExists;

	/// <summary>
	/// Set only in Awake. The me and PrefabExists members read it.
	/// </summary>
	private static VRController _me = null;
	private static bool vrMode;

	public GameObject fakeCursor;

	GameObject cockpitGO;
	GameObject _vrSkybox;

	/// <summary>
	/// Cockpit offsets are local to the VR camera's parent. The architect offset is used only in
	/// tunnel modes.
	/// </summary>
	Vector3 archiCockpitOffset = new Vector3(0, 5f, -19);
	Vector3 runnerCockpitOffset = Vector3.zero;

	Vector3 _VrOffset = new Vector3(0, 2.15f, -3.3f);
	/// <summary>
	/// Extra camera offset applied only to the architect in tunnel modes.
	/// </summary>
	Vector3 vrArchiTunnelCamOffset = new Vector3(0, -.75f, 4);

	public Transform ovrCamera;

	public bool loading;

	public static bool PrefabExists
	{
		get
		{
			return me.prefabExists;
		}
	}

	public static VRController me
	{
		get
		{
			if (_me != null)
				return _me;

			return null;
		}
	}

	/// <summary>
	/// Distance from the eye to the GUI canvas and to the fake cursor. A saved "VRguiDepth"
	/// preference overrides it in Awake.
	/// </summary>
	public float VRCameraDepth = 10;

	GameObject fullScreenImage;
	public Texture fullScreenTexture;
	public Material loadingImageMat;

	public static bool VRMode
	{
		get { return vrMode; }
		// Acts only on a real change. vrMode is stored after the calls, so VRMode still reports
		// the old value while they run.
		set
		{
			// If we are changing vr modes...
			if (value != vrMode)
			{
				if (GameController.me.prefabExists)
				{
					me.ToggleVRMode(value);
				}

				if (value)
				{
					me.VRGUISetup(GameController.me.prefabExists);
				}
				else
				{
					me.VRGUIDisable();
				}

			}
			vrMode = value;
		}
	}

	Ray ray;

	public GameObject FakeCursor
	{
		get
		{
			// Returns null until StaticShit has awakened, then instantiates the cursor once and
			// keeps it.
			if (fakeCursor)
			{
				return fakeCursor;
			} else if (StaticShit.hasAwakened)
			{
				fakeCursor = Instantiate(StaticShit.fakeCursor) as GameObject;
				return fakeCursor;
			}
			return null;
		}
	}

	public GameObject Cockpit
	{
		get
		{
			if (cockpitGO)
				return cockpitGO;

			// Unity's object bool test also treats a destroyed cockpit as missing, so one is
			// created again.
			return cockpitGO = Instantiate(StaticShit.cockpit) as GameObject;
		}
	}

	public GameObject VRSkybox
	{
		get
		{
			if (_vrSkybox != null)
				return _vrSkybox;

			return _vrSkybox = Instantiate(StaticShit.vrSkybox) as GameObject;
		}
	}

	public Vector3 VrOffset 
	{
		get { return _VrOffset; }
		set { _VrOffset = value; }
	}

	public void Awake()
	{
		_me = this;
		if (PlayerPrefs.HasKey("VRguiDepth"))
			VRCameraDepth = PlayerPrefs.GetFloat("VRguiDepth");
		//Loading mode is for unity 5. Capture the load screen picture through a seperate camera. Must have the camera looking at a quad. Only doing this in loading mode.
		if (VRMode)
		{
			// vrSetup keeps the full setup from running twice. While loading, only the quad and
			// the VR camera are shown.
			if (!vrSetup)
			{
				if (loading)
				{
					ovrCamera.gameObject.SetActive(true);
					if (fullScreenImage == null)
					{
						fullScreenImage = GameObject.CreatePrimitive(PrimitiveType.Quad);
						fullScreenImage.renderer.material = loadingImageMat;
						fullScreenImage.renderer.material.mainTexture = fullScreenTexture;
						// The quad sits VRCameraDepth × 30 world units ahead, which is 300 units
						// at the default depth of 10. Its scale is the texture's pixel size.
						fullScreenImage.transform.position = (ovrCamera.position + me.VRCameraDepth * 30 * Vector3.forward);
						fullScreenImage.transform.localScale = new Vector3(fullScreenTexture.width, fullScreenTexture.height, 1);
					}


					Camera.main.gameObject.SetActive(false);
				} else
				{
					// The camera toggle comes before GUI setup.
					ToggleVRMode(VRMode);
					VRGUISetup(GameController.me.prefabExists);
					
					vrSetup = true;
				}
			}
		}
		else if (GameController.me && GameController.me.prefabExists && GameController.MyPlayer != null && GameController.MyPlayer.dummy)
			ToggleVRMode(false); // the front camera on this peer's ball, where turning VR off puts it
	}

	bool vrSetup = false;


	public virtual void Update()
	{
		if (VRMode)
		{

			// Recentering is ignored while a text field captures keys.
			if (!TextField.CaptureInput)
				if (Input.GetKeyDown(KeyCode.C) || Input.GetButtonDown("Gamepad_Button_Y_P1"))
				{
					OVRDevice.ResetOrientation();
				}
			
			if (loading)
				return;

			// If this scene contains a GameControler...
			if (GameController.me.prefabExists)
			{
				// In replays, camera placement is skipped.
				if (GameController.replayID == null && GameController.MyPlayer != null)
					VRCamPlacement(!GameController.MyPlayer.IsArchitect);
				VRGUIPlacement(true);
			}

			// Fail gracefully for now
			if (!(
                GUIController.me.VRLeftEye && GUIController.me.VRRightEye
                )
            )
			{
				// Without both eye cameras, the cursor cannot be raycast, so the frame ends here.
				Debug.LogError("VRLeftEye " + GUIController.me.VRLeftEye + ", VRRightEye " + GUIController.me.VRRightEye);

                return;
			}


			// Capture, and place the fake cursor



			PlaceFakeCursor(Input.mousePosition, true);
		}
	}

	/// <summary>
	/// In VR, the eye is chosen by which half of the screen the mouse is on. For example, mouse x
	/// 800 on a 1920-wide screen uses the left eye. Flat mode reads position as a viewport
	/// coordinate. The ray is a field, so with no orthoCam the previous ray is reused.
	/// </summary>
	public void PlaceFakeCursor(Vector3 position, bool vrMode, bool forceVisible = false)
	{
		if (vrMode)
		{
			if (Input.mousePosition.x < Screen.width / 2)
			{
				ray = GUIController.me.VRLeftEye.ScreenPointToRay(position);
			}
			else
			{
				ray = GUIController.me.VRRightEye.ScreenPointToRay(position);
			}
		}
		else
		{
			if (GUIController.me.orthoCam)
			{
				ray = GUIController.me.orthoCam.ViewportPointToRay(position);
			}
		}
		if (FakeCursor)
		{
			// Placed VRCameraDepth along the ray, then shifted by half the collider's width right
			// and half its height down.
			FakeCursor.transform.position = ray.origin + ray.direction.normalized * VRCameraDepth + Vector3.right * (FakeCursor.collider.bounds.size.x / 2) + Vector3.down * (FakeCursor.collider.bounds.size.y / 2);

			FakeCursor.transform.LookAt(ovrCamera);
			// LookAt points the cursor's forward at the camera, and the 180° yaw turns it back
			// around.
			FakeCursor.transform.rotation *= Quaternion.Euler(Vector3.up * 180);


			if (!forceVisible)
			{
				// Hidden on the in-game HUD unless the round is over or forceVisible is set.
				if (GameController.me.prefabExists && GUIController.me.currentScreen == HUDScreen.me && !GameController.RoundOver)
				{
					FakeCursor.renderer.enabled = false;
				} else
				{
					FakeCursor.renderer.enabled = true;
				}
			} else
			{
				FakeCursor.renderer.enabled = true;
			}
		}
	}

	/// <summary>
	/// Turning VR on swaps the front camera and its audio listener for the VR rig. It then attaches
	/// the rig to the player's dummy in live play, or to a mouse orbit in replays. Turning it off
	/// reverses this and reparents the front camera to the runner or architect ball with that
	/// role's offset.
	/// </summary>
	public void ToggleVRMode(bool turnVROn)
	{
		if (turnVROn)
		{
			ovrCamera.gameObject.SetActive(true);
			VRGUISetup(true);

			if (GameController.me.prefabExists)
			{

				GameController.me.frontCamera.gameObject.SetActive(false);
				GameController.me.frontCamera.gameObject.GetComponent<AudioListener>().enabled = false;


				// If our player gets replaced, the camera still needs to follow the local player
				if (GameController.me.camFollower != null)
				{
					GameController.me.camFollower.target = ovrCamera.gameObject.transform;
					AudioContainer.me.transform.parent = ovrCamera.gameObject.transform;
				}

				// If we're not watching a replay...
				if (GameController.replayID == null)
				{
					VRCamSetup(GameController.MyPlayer.IsRunner);

					if (!GameController.RoundOver)
						VRDummySwap(true);
					else if (cockpitGO != null)
						cockpitGO.SetActive(false);

					VRCamPlacement(GameController.MyPlayer.IsRunner);
				}
				// Else we may or may not be using a mouseOrbit script...
				else
				{
					if (MouseOrbit.mouseOrbit != null)
					{
						if (MouseOrbit.mouseOrbit != null)
							MouseOrbit.Setup(MouseOrbit.me.target, null, true);

						VRMouseOrbitSetup(MouseOrbit.mouseOrbit.transform, false);
					} else
					{
						// Snake modes start the orbit rig turned 180°.
						VRMouseOrbitSetup(MouseOrbit.Setup(null, null, true).transform, GameController.gameMode == GAME_MODE.SNAKE_JAM || GameController.gameMode == GAME_MODE.SNAKE);
					}
				}
			}

			VRGUIPlacement(GameController.me.prefabExists);

		} else
		{
			if (GameController.me.prefabExists)
			{
				// If our player gets replaced, the camera still needs to follow the local player
				if (GameController.me.camFollower != null)
				{
					GameController.me.camFollower.target = GameController.me.frontCamera.transform;
					AudioContainer.me.transform.parent = GameController.me.frontCamera.transform;
				}


				GameController.me.frontCamera.gameObject.SetActive(true);
				if (GameController.me.frontCamera.gameObject.GetComponent<AudioListener>())
					GameController.me.frontCamera.gameObject.GetComponent<AudioListener>().enabled = true;

			}
			// If we're in a menu, reenable the audio listener
			else if (GUIController.me.camera.gameObject.GetComponent<AudioListener>())
			{
				GUIController.me.camera.gameObject.GetComponent<AudioListener>().enabled = true;
			}

			ovrCamera.gameObject.SetActive(false);

			// If we're not watching a replay...
			if (GameController.replayID == null)
			{
				VRDummySwap(false);
				if (GameController.MyPlayer.IsRunner)
				{
					GameController.me.frontCamera.transform.parent = GameController.MyPlayer.runnerBall.transform;
					GameController.me.frontCamera.transform.localPosition = GameController.me.runnerCamOffset;
				}
				else
				{
					GameController.me.frontCamera.transform.parent = GameController.MyPlayer.archiBall.transform;
					GameController.me.frontCamera.transform.localPosition = GameController.me.archiCamOffset;
				}
			}
			// Else we may or may not be using a mouseOrbit script...
			else if (MouseOrbit.mouseOrbit != null)
			{
				MouseOrbit.Setup(MouseOrbit.me.target, null, false);
			}
		}

		// Runs in both directions, so the skybox is shown or hidden to match.
		VRSkyboxToggle(turnVROn);
	}

	public void VRGUISetup(bool inGame)
	{
		// The cursor is hidden even when there is no VR camera.
		Screen.showCursor = false;

		if (!ovrCamera)
			return;

		if (ovrCamera)
		{
			ovrCamera.gameObject.SetActive(true);
			GUIController.me.perspCam.gameObject.SetActive(false);
			GUIController.me.orthoCam.gameObject.SetActive(false);

			if (!inGame)
				VRGUIPlacement(inGame);

			// Eye cameras are found by child-name substrings, and only when either one is unset.
			if (GUIController.me.VRLeftEye == null || GUIController.me.VRRightEye == null)
			{
				foreach (Transform child in ovrCamera)
				{
					if (child.name.Contains("eft"))
					{
						GUIController.me.VRLeftEye = child.gameObject.GetComponent<Camera>();
					} else if (child.name.Contains("ight"))
					{
						GUIController.me.VRRightEye = child.gameObject.GetComponent<Camera>();
					}
				}

				if (GUIController.me.VRLeftEye == null || GUIController.me.VRRightEye == null)
				{
					Debug.Log("Can't find cams...");
				}
			}
		} else
		{
			Debug.Log("no cam found");
		}

		// The cockpit GUI is set up only while a round is running.
		if (!GameController.RoundOver)
			if (VRCockpitGUI.me)
				VRCockpitGUI.me.Setup();

	}

	public void VRGUIPlacement(bool inGame)
	{
		// In game, the canvas is moved in front of the camera. In menus, the camera is moved
		// VRCameraDepth back along world -Z from the canvas.
		if (inGame)
		{
			// Snap HUDScreen canvas to OVR cam position and rotation

			GUIController.me.gameObject.transform.rotation = ovrCamera.rotation;
			GUIController.me.gameObject.transform.position = ovrCamera.position + ovrCamera.transform.forward.normalized * VRCameraDepth;
			// Snap OVR cam to menu screen canvas
		} else
		{
			ovrCamera.position = GUIController.me.transform.position - Vector3.forward * VRCameraDepth;
		}
	}

	private void VRGUIDisable()
	{
		Screen.showCursor = true;
		GUIController.me.perspCam.gameObject.SetActive(true);
		GUIController.me.orthoCam.gameObject.SetActive(true);
		// Looks the camera up by name when the reference is missing.
		if (!ovrCamera)
			ovrCamera = GameObject.Find("OVRCameraController").transform;
		if (ovrCamera)
			ovrCamera.gameObject.SetActive(false);
		GUIController.me.transform.position = Vector3.zero;
	}
	public void VRCamSetup(bool runner)
	{
		// Architects in tunnel modes face backward, which matches the 180° cockpit yaw in
		// VRDummySwap.
		ovrCamera.parent = MultiplayerController.MyPlayer.dummy.transform;
		ovrCamera.localPosition = Vector3.zero;

		if (!runner && (GameController.gameMode == GAME_MODE.TUNNEL || GameController.gameMode == GAME_MODE.TUNNEL_JAM))
			ovrCamera.localEulerAngles = Vector3.up * 180;
		else
			ovrCamera.localEulerAngles = Vector3.zero;

		ovrCamera.gameObject.GetComponent<OVRCameraController>().FollowOrientation = ovrCamera;
	}

	public void VRMouseOrbitSetup(Transform mouseOrbitTransform, bool snake = false)
	{
		ovrCamera.parent = mouseOrbitTransform;
		ovrCamera.localPosition = Vector3.zero;
		if (snake)
			ovrCamera.localEulerAngles = Vector3.up * 180;
		else
			ovrCamera.localEulerAngles = Vector3.zero;

		ovrCamera.gameObject.GetComponent<OVRCameraController>().FollowOrientation = ovrCamera;
	}

	public void VRSkyboxToggle(bool vrOn)
	{
		VRSkybox.SetActive(vrOn);
		if (vrOn)
		{
			// The constraint is added once and reused. Its flags ask for the camera's position to
			// be tracked but not its rotation.
			ParentConstraint pc = VRSkybox.GetComponent<ParentConstraint>();
			if (pc == null)
			{
				pc = VRSkybox.AddComponent<ParentConstraint>();
			}
			pc.target = ovrCamera;
			pc.mayaFunctionality = true;
			pc.updatePosition = true;
			pc.updateRotation = false;
		}
	}


	public void VRCamPlacement(bool runner)
	{

		// Runner: VrOffset plus a zero cockpit offset gives (0, 2.15, -3.3). Architect in a tunnel
		// mode: (0, 2.15, -3.3) + (0, 5, -19) + (0, -0.75, 4) gives (0, 6.4, -18.3).
		ovrCamera.localPosition = VrOffset + Cockpit.transform.localPosition + ((!runner && (GameController.gameMode == GAME_MODE.TUNNEL || GameController.gameMode == GAME_MODE.TUNNEL_JAM)) ? vrArchiTunnelCamOffset : Vector3.zero);
	}

	void VRDummySwap(bool vrOn)
	{
		// Only the first child whose name contains "Car" is hidden for VR or shown again.
		foreach (Transform child in MultiplayerController.MyPlayer.dummy.transform)
			if (child.name.Contains("Car"))
			{
				child.gameObject.SetActive(!vrOn);
				break;
			}
		Cockpit.SetActive(vrOn);
		if (vrOn)
		{
			// The cockpit shares the VR camera's parent, so both follow the dummy.
			Cockpit.transform.parent = ovrCamera.parent;
			Cockpit.transform.localEulerAngles = Vector3.zero;
			if ((GameController.gameMode == GAME_MODE.SNAKE || GameController.gameMode == GAME_MODE.SNAKE_JAM))
			{
				if (GameController.MyPlayer.IsArchitect)
					Cockpit.transform.localPosition = Vector3.zero;
				else
					Cockpit.transform.localPosition = runnerCockpitOffset;
			} else if (GameController.gameMode == GAME_MODE.TUNNEL || GameController.gameMode == GAME_MODE.TUNNEL_JAM)
			{
				if (GameController.MyPlayer.IsArchitect)
				{
					Cockpit.transform.localPosition = archiCockpitOffset;
					Cockpit.transform.localEulerAngles = Vector3.up * 180;
				}
				else
					Cockpit.transform.localPosition = runnerCockpitOffset;
			} else
				Cockpit.transform.localPosition = runnerCockpitOffset;
		}
	}
}
