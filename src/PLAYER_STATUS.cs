/*
 * A connected player's readiness: READY and NOTREADY are toggled on the begin and results screens;
 * IN_RESULT_SCREEN marks a client still looking at the results.
 */
using UnityEngine;

public enum PLAYER_STATUS
{
	NOTREADY,
	READY,
	IN_RESULT_SCREEN
};
