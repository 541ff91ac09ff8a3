/*
 * Key strings for the game's PlayerPrefs entries; renaming one loses whatever was saved under the
 * old key.
 */
using UnityEngine;

public class PlayerPrefsKeys : MonoBehaviour
{
   public const string playerName = "PlayerName";
   public const string port = "Port";
   public const string audioMuted = "Muted";
   public const string mouseSensitivity = "MouseSensitivity";
   public const string highScore = "HighScore";
   public const string highPickupsScore = "HighPickupsScore";
   public const string trackDataOverride = "TrackDataOverride";
   public const string invertY = "InvertY";
   public const string invertRoll = "InvertRoll";
   /// <summary>
   /// Stored as int 1 or 0 by UserInfo.remember; email, pass and userID are read back by
   /// UserInfo.LoadFromPlayerPrefs.
   /// </summary>
   public const string remember = "remember";
   public const string email = "email";
   public const string pass = "pass";
   public const string passLength = "passLength";
   public const string userID = "userID";
   public const string showMouseEmulatedJoystick = "showMouseEmulatedJoystick";
}
