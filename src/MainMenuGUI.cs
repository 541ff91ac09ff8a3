/*
 * Gives static access to one menu instance and its three buttons. Awake stores the instance in me
 * and starts the main menu theme. The static setters then switch buttons on that instance and do
 * nothing while me is unset. ShowSettings and ShowLogin show the back button in place of the
 * settings or login button and back again. SettingsSpin sets the rotate flag on the settings
 * button's RotateOnRender. Start shows the cursor outside VR mode.
 */
#region

using UnityEngine;

#endregion

/// <summary>
///     Main Menu GUI Monobehavior with buttons.
/// </summary>
public class MainMenuGUI : MonoBehaviour {
  public static MainMenuGUI me = null; // This.
  public static bool netError = false;
  public GameObject backButton;
  public GameObject settingsButton;
  public GameObject loginButton;

  public static bool ShowSettings {
    set {
      if (me) {
        if (value) {
          me.backButton.SetActive(false);
          me.settingsButton.SetActive(true);
        } else {
          me.backButton.SetActive(true);
          me.settingsButton.SetActive(false);
        }
      }
    }
  }

  public static bool ShowLogin {
    set {
      if (me) {
        if (value) {
          me.backButton.SetActive(false);
          me.loginButton.SetActive(true);
        } else {
          me.backButton.SetActive(true);
          me.loginButton.SetActive(false);
        }
      }
    }
  }

  public static bool SettingsSpin {
    set {
      if (me && me.settingsButton && me.settingsButton.GetComponent<RotateOnRender>()) {
        me.settingsButton.GetComponent<RotateOnRender>().rotate = value;
      }
    }
  }

  /// <summary>
  /// Each button is null-checked on its own, so an unassigned field is skipped and the others are
  /// still hidden.
  /// </summary>
  public static void HideEverything() {
    if (me) {
      if (me.settingsButton) {
        me.settingsButton.SetActive(false);
      }
      if (me.loginButton) {
        me.loginButton.SetActive(false);
      }
      if (me.backButton) {
        me.backButton.SetActive(false);
      }
    }
  }

  /// Method Awake
  /// 
  void Awake() {
    // Every Awake overwrites me, so the static setters act on the most recently awakened menu.
    me = this;
    AudioContainer.MainMenuTheme.Play();
  } // End Awake ().

  /// 
  /// Method Start
  /// 

  void Start() {
    if (!VRController.VRMode) {
      Screen.showCursor = true;
    }
  }
}
