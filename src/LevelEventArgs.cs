/*
 * Raised with MultiplayerController.MP_OnLevelLoad when the game level has loaded; it carries nothing.
 */
using System;

public class LevelEventArgs : EventArgs
{
}
