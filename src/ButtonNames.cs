/*
 * String constants identifying UI buttons. Most values equal their constant's name; the exceptions
 * are the continue, VR and sharing entries.
 */
using UnityEngine;

public class ButtonNames
{
	public const string settings = "settings";
	public const string back = "back";
	public const string startGame = "startGame";
	public const string joinServer = "joinServer";
	public const string replay = "replay";
	public const string giveFeedback = "giveFeedback";
	public const string createTrack = "createTrack";
	public const string playTrack = "playTrack";
	public const string freefly = "freefly";
  public const string tunnel = "tunnel";
  public const string laps = "laps";
  public const string snake = "snake";
  public const string architect = "architect";
  public const string runner = "runner";
  public const string spectator = "spectator";
	public const string allowRemote = "allowRemote";
	public const string exitLobby = "exitLobby";
  public const string dMode_tilt    = "dMode_tilt";
  public const string dMode_kart    = "dMode_kart";
  public const string go = "go";
  public const string next = "next";
  public const string prev = "prev";
  public const string ok = "ok";
  public const string cancel = "cancel";
  public const string again = "again";
  /// <summary>
  /// The constant is named cont because continue is a reserved C# keyword and cannot be a field
  /// name; the value itself is still continue.
  /// </summary>
  public const string cont = "continue";
  public const string viewReplay = "viewReplay";
  public const string exitToMap = "exitToMap";
  /// <summary>
  /// The VR values are capitalised, unlike their constant names, so string comparisons against them
  /// must match that case exactly.
  /// </summary>
  public const string vrMode = "VRMode";
  public const string vrSettings = "VRSettings";
  public const string invertY = "invertY";
  public const string invertRoll = "invertRoll";
  public const string switchLevel = "switchLevel";
  /// <summary>
  /// The sharing values use a share_ prefix with a network suffix, and they differ from the
  /// abbreviated constant names.
  /// </summary>
  public const string shareFB = "share_facebook";
  public const string shareTW = "share_twitter";
  public const string shareGP = "share_g+";
}
