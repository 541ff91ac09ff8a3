/*
 * Names each button the menus and game can raise, and declares the parameterless callback used
 * when a button activates.
 */
using UnityEngine;

/// <summary>
/// Values are implicit and numbered from zero in order, so inserting a member renumbers every later
/// one.
/// </summary>
public enum ButtonName
{
    SINGLEPLAYER,
    MULTIPLAYER,
    TUNNELRUNNERSP,
    TUNNELRUNNERMP,
    BACK,
    BEGIN,
    SETUP,
    RUNNER,
    ARCHITECT,
    PAUSE,
    MUTE,
    EXIT,
    FULLSCREEN,
    REVERSECAMERA,
    RUNNERSPEEDUP,
    RUNNERBREAK,
    ARCHIDROP,
    LOADSCENE,
    PLAYERREPRESENTATION,
    SETTINGS,
    ARENABOUNDSTOGGLE,
    MOUSESENSITIVITY,
    RESTART,
    MAINMENU,
    TRACKONE,
    TRACKTWO,
    TRACKTHREE,
    TRACKFOUR,
    TRACKFIVE,
    LAUNCHERS,
    STICKERS,
    SWITCHTRACK,
    STEERINGWHEELMODE,
    ONETOONEMODE,
    CENTER,
    INVERT,
    READY
};

public delegate void ButtonActivate();
