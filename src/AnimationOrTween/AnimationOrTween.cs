/*
 * Defines the triggering event, play direction, and the enable or disable behaviour around
 * animation playback.
 */
using UnityEngine;

namespace AnimationOrTween
{
/// <summary>
/// List of all supported animation triggers.
/// </summary>

public enum Trigger
{
	OnClick,
	OnHover,
	OnPress,
	OnHoverTrue,
	OnHoverFalse,
	OnPressTrue,
	OnPressFalse,
	OnActivate,
	OnActivateTrue,
	OnActivateFalse,
	OnDoubleClick,
	OnSelect,
	OnSelectTrue,
	OnSelectFalse,
}

public enum Direction
{
	/// <summary>
	/// Reverse and Forward are -1 and +1, so casting to int gives the playback sign.
	/// </summary>
	Reverse = -1,
	Toggle = 0,
	Forward = 1,
}

public enum EnableCondition
{
	DoNothing,
	EnableThenPlay,
}

public enum DisableCondition
{
	/// <summary>
	/// Shares the same -1 and +1 signs as Direction for matching after playback.
	/// </summary>
	DisableAfterReverse = -1,
	DoNotDisable = 0,
	DisableAfterForward = 1,
}
};
