/*
 * Draws a Mute button, in the optional skin, that toggles this object's audio mute.
 */
using UnityEngine;

public class MuteMe : MonoBehaviour {
  public GUISkin skin;

  void OnGUI() {
    if (skin) {
      GUI.skin = skin;
    }

    if (audio != null) {
      if (GUILayout.Button("Mute", GUILayout.Height(70))) {
        audio.mute = !audio.mute;
      }
    }
  }
}
