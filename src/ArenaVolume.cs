/*
 * The visual of the arena's bounds; ArenaVolumeToggle shows and hides it through me.
 */
using UnityEngine;

public class ArenaVolume : MonoBehaviour
{
	public static ArenaVolume me;

	void Awake()
	{
		me = this;
	}
}
